/*
 * Encodes the SNAC of family 0x0013, type 14, which carries a list of SsiAckSnacResult codes. Each
 * code is written and read as a two-byte network-order value after the base header.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class SsiAckSnac : Snac
	{
		public static ushort SnacFamily = 0x0013;
		public static ushort SnacType = 14;

		private SsiAckSnacResult[] results;

		public SsiAckSnac(SsiAckSnacResult[] results) : base(SnacFamily, SnacType)
		{
			Results = results;
		}

		public SsiAckSnac(byte[] data) : this(data, 0, data.Length) {}

		public SsiAckSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			// The code count is the payload length halved with integer division. A 7-byte payload
			// therefore yields three codes, and its last byte is left unread.
			results = new SsiAckSnacResult[(count + index - start) / 2];
			for(int i = 0 ; i < results.Length ; i++)
			{
				results[i] = (SsiAckSnacResult)NetworkBitConverter.ToUInt16(data, start);
				start += 2;
			}
		}

		public override int GetByteLength()
		{
			return base.GetByteLength() + results.Length * 2;
		}

		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);
			foreach(SsiAckSnacResult item in results)
				stream.Write(NetworkBitConverter.GetBytes((ushort)item), 0, 2);
		}

		public SsiAckSnacResult[] Results
		{
			get
			{
				return results;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("results");
				results = value;
			}
		}
	}
}
