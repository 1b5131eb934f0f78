using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// The FLAP channels of the OSCAR protocol (byte 1 of every FLAP header).
	/// </summary>
	public enum FlapChannel : byte
	{
		Login = 0x01,
		Snac = 0x02,
		ConnectionClose = 0x04,
		KeepAlive = 0x05
	}

	/// <summary>
	/// One FLAP frame as read from the stream: its channel, sequence number and data.
	/// </summary>
	public sealed class Flap
	{
		FlapChannel channel;
		ushort sequence;
		byte[] data;

		public Flap(FlapChannel channel, ushort sequence, byte[] data)
		{
			this.channel = channel;
			this.sequence = sequence;
			this.data = data;
		}

		public FlapChannel Channel
		{
			get { return this.channel; }
		}

		public byte[] Data
		{
			get { return this.data; }
		}
	}

	public class FlapEventArgs : EventArgs
	{
		Flap flap;

		public FlapEventArgs(Flap flap)
		{
			this.flap = flap;
		}

		public Flap Flap
		{
			get { return this.flap; }
		}
	}

	public delegate void FlapEventHandler(object sender, FlapEventArgs e);
}
