using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// A SNAC of a family and subtype that <see cref="SnacFactory"/> has no class for; it keeps its
	/// data bytes as received.
	/// </summary>
	[Serializable]
	public class DataSnac : Snac
	{
		byte[] data;

		public DataSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int length = base.GetByteLength();
			this.data = new byte[count - length];
			Array.Copy(data, index + length, this.data, 0, this.data.Length);
		}

		public override int GetByteLength()
		{
			return base.GetByteLength() + this.data.Length;
		}

		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			stream.Write(this.data, 0, this.data.Length);
		}
	}
}
