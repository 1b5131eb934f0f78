using System;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x05. The body holds a 4-byte network-order timestamp followed by a ushort item
	/// count.
	/// </summary>
	public sealed class SsiDataCheckSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x05;
		
		private DateTime lastModification;
		private ushort itemCount;


		/// <summary>Creates a new instance of SsiDataCheckSnac</summary>
		public SsiDataCheckSnac(DateTime lastModification, ushort itemCount) 
			: base(SnacFamily, SnacType)
		{
			this.LastModification = lastModification;
			this.ItemCount = itemCount;
		}


		/// <summary>Creates a new instance of SsiDataCheckSnac</summary>
		public SsiDataCheckSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of SsiDataCheckSnac</summary>
		public SsiDataCheckSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int pos = index + base.GetByteLength();

			// The timestamp counts seconds after Tlv.NullDate. It is turned into local time here
			// and back to UTC when written.
			this.lastModification = Tlv.NullDate.AddSeconds(
				NetworkBitConverter.ToUInt32(data, pos)).ToLocalTime();
			pos += sizeof(UInt32);

			this.itemCount = NetworkBitConverter.ToUInt16(data, pos);
			pos += sizeof(UInt16);
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			return base.GetByteLength() 
				+ sizeof(UInt32)
				+ sizeof(UInt16);
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);

			// The seconds are truncated to an int. Example: a time 90.7 seconds after NullDate is
			// written as 90, so any fraction is lost in a round trip.
			stream.Write(NetworkBitConverter.GetBytes((int)lastModification.ToUniversalTime().Subtract(Tlv.NullDate).TotalSeconds), 0, sizeof(uint));
			stream.Write(NetworkBitConverter.GetBytes(itemCount), 0, sizeof(ushort));
		}


		/// <summary>Gets or sets the value of the 'LastModification' field</summary>
		public DateTime LastModification
		{
			get { return this.lastModification; }
			set { this.lastModification = value; }
		}
	

		/// <summary>Gets or sets the value of the 'ItemCount' field</summary>
		public ushort ItemCount
		{
			get { return this.itemCount; }
			set { this.itemCount = value; }
		}
	}
}
