/*
 * Reads and writes an authorization-request SNAC in family 0x0013, type 0x0018. After the base
 * header come a one-byte screenname length and the screenname, then a two-byte network-order
 * reason length and the reason, then a two-byte trailing field. GetByteLength sums the same parts
 * that WriteBytes emits, so the two must change together.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class AuthorizationRequestSnac : Snac
	{
		public static ushort SnacFamily = 0x0013;
		public static ushort SnacType = 0x0018;

		private string screenname;
		private string reason;
		private ushort unknown;

		/// <summary>
		/// Outgoing packets start with the trailing field at zero, and the property setters reject
		/// a null screenname or reason.
		/// </summary>
		public AuthorizationRequestSnac(string screenname, string reason) : base(SnacFamily, SnacType)
		{
			Screenname = screenname;
			Reason = reason;
			Unknown = 0x0000;
		}

		public AuthorizationRequestSnac(byte[] data) : this(data, 0, data.Length) { }

		public AuthorizationRequestSnac(byte[] data, int index, int count):base(data, index, count)
		{
			// Payload parsing begins right after the base header, whose size base.GetByteLength
			// reports.
			int start = index + base.GetByteLength();
			int end = index + count;
			if(end > data.Length)
				throw new ArgumentException("The packet is shorter than its declared length.", "data");
			
			// Each length prefix and each string is checked against index + count before it is
			// read. Bytes past the trailing field are left unread.
			if(start + 1 > end)
				throw new ArgumentException("The packet is too short for the screenname length.", "data");
			int screennameLength = data[start];
			if(start + 1 + screennameLength > end)
				throw new ArgumentException("The screenname length exceeds the packet.", "data");
			screenname =  Tlv.Encoding.GetString(data, start + 1, screennameLength);
			start += 1 + screennameLength;

			if(start + 2 > end)
				throw new ArgumentException("The packet is too short for the reason length.", "data");
			int reasonLength = NetworkBitConverter.ToUInt16(data, start);
			if(start + 2 + reasonLength > end)
				throw new ArgumentException("The reason length exceeds the packet.", "data");
			reason =  Tlv.Encoding.GetString(data, start + 2, reasonLength);
			start += 2 + reasonLength;

			if(start + 2 > end)
				throw new ArgumentException("The packet is too short for the trailing field.", "data");
			unknown = NetworkBitConverter.ToUInt16(data, start);
			start += 2;
		}

		public override int GetByteLength()
		{
			// For a 3-byte screenname and a 5-byte reason this gives the header plus 1+3+2+5+2 =
			// 13 bytes.
			return base.GetByteLength() + 1 + Tlv.Encoding.GetByteCount(screenname) + 2 + Tlv.Encoding.GetByteCount(reason) + 2;
		}

		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);
			byte[] buffer;

			buffer = Tlv.Encoding.GetBytes(screenname);
			stream.WriteByte((byte)buffer.Length);
			stream.Write(buffer, 0, buffer.Length);

			buffer = Tlv.Encoding.GetBytes(reason);
			stream.Write(NetworkBitConverter.GetBytes((ushort)buffer.Length), 0, 2);
			stream.Write(buffer, 0, buffer.Length);

			stream.Write(NetworkBitConverter.GetBytes(unknown), 0, 2);
		}

		public string Screenname
		{
			get
			{
				return screenname;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("screenname");
				screenname = value;
			}
		}
		public string Reason
		{
			get
			{
				return reason;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("reason");
				reason = value;
			}
		}
		public ushort Unknown
		{
			get
			{
				return unknown;
			}
			set
			{
				unknown = value;
			}
		}
	}
}
