using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC for family 0x13, type 0x18. After the SNAC header the body holds three fields in order:
	/// a screenname with a one-byte length prefix, a reason with a two-byte network-order length
	/// prefix, and a trailing ushort.
	/// </summary>
	public sealed class AuthorizationRequestSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x18;

		private string screenname;
		private string reason;
		private ushort unknown;


		/// <summary>Creates a new instance of AuthorizationRequestSnac</summary>
		public AuthorizationRequestSnac(string screenname, string reason) : base(SnacFamily, SnacType)
		{
			this.Screenname = screenname;
			this.Reason = reason;
			this.Unknown = 0;
		}


		/// <summary>Creates a new instance of AuthorizationRequestSnac</summary>
		public AuthorizationRequestSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of AuthorizationRequestSnac</summary>
		public AuthorizationRequestSnac(byte[] data, int index, int count) 
			: base(data, index, count)
		{
			// Body fields start right after the SNAC header the base constructor parsed.
			int pos = index + base.GetByteLength();
			
			// The byte at pos is the screenname length, so a screenname can span at most 255
			// bytes.
			this.screenname = Tlv.Encoding.GetString(data, pos + sizeof(Byte), data[pos]);
			pos += sizeof(Byte) + data[pos];

			this.reason = Tlv.Encoding.GetString(data, pos + sizeof(UInt16), NetworkBitConverter.ToUInt16(data, pos));
			// Reads the reason length again to step over the prefix and the text.
			pos += sizeof(UInt16) + NetworkBitConverter.ToUInt16(data, pos);

			this.unknown = NetworkBitConverter.ToUInt16(data, pos);
			pos += sizeof(UInt16);
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			// Must match WriteBytes byte for byte: 1 + screenname bytes + 2 + reason bytes + 2
			// after the header.
			return base.GetByteLength()
				+ sizeof(Byte)
				+ Tlv.Encoding.GetByteCount(screenname)
				+ sizeof(UInt16)
				+ Tlv.Encoding.GetByteCount(reason)
				+ sizeof(UInt16);
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);

			byte[] data = Tlv.Encoding.GetBytes(this.screenname);
			// The length goes out as one byte, so the screenname must encode to at most 255 bytes
			// for the prefix to match the text.
			stream.WriteByte((byte)data.Length);
			stream.Write(data, 0, data.Length);

			data = Tlv.Encoding.GetBytes(this.reason);
			// The reason must encode to at most 65535 bytes to fit its ushort prefix.
			stream.Write(NetworkBitConverter.GetBytes((ushort)data.Length), 0, sizeof(ushort));
			stream.Write(data, 0, data.Length);

			stream.Write(NetworkBitConverter.GetBytes(this.unknown), 0, sizeof(ushort));
		}


		/// <summary>Gets or sets the value of the 'Screenname' field</summary>
		public string Screenname
		{
			get { return this.screenname; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("screenname");

				this.screenname = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'Reason' field</summary>
		public string Reason
		{
			get { return this.reason; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("reason");

				this.reason = value; 
			}
		}


		/// <summary>Gets or sets the value of the 'Unknown' field</summary>
		public ushort Unknown
		{
			get { return this.unknown; }
			set { this.unknown = value; }
		}
	}
}
