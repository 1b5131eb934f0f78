using System;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x06. The body holds a version byte, a network-order ushort item count, the items,
	/// and a 4-byte timestamp in seconds after Tlv.NullDate.
	/// </summary>
	public sealed class SsiDataSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x06;

		private Byte version;
		private SsiItem[] items;
		private DateTime lastModification;


		/// <summary>Creates a new instance of SsiDataSnac</summary>
		public SsiDataSnac(SsiItem[] items, DateTime lastModification) 
			: base(SnacFamily, SnacType)
		{
			this.Version = 0;
			this.Items = items;
			this.LastModification = lastModification;
		}


		/// <summary>Creates a new instance of SsiDataSnac</summary>
		public SsiDataSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of SsiDataSnac</summary>
		public SsiDataSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int pos = index + base.GetByteLength();

			this.version = data[pos++];

			// The array is sized from the count on the wire, not from the remaining bytes.
			this.items = new SsiItem[NetworkBitConverter.ToUInt16(data, pos)];
			pos += sizeof(UInt16);

			for(int i = 0; i < this.items.Length; i++) 
			{
				// Each item may read only the bytes that remain. pos then advances by that item's
				// length, and the timestamp is read right after the last item.
				this.items[i] = new SsiItem(data, pos, count + index - pos);
				pos += this.items[i].GetByteLength();
			}

			// Converted to local time. WriteBytes converts it back to UTC.
			this.lastModification = Tlv.NullDate.AddSeconds(
				NetworkBitConverter.ToUInt32(data, pos)).ToLocalTime();
			pos += sizeof(UInt32);
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			// The fixed part is 1 + 2 + 4 = 7 bytes after the header, plus each item's own length.
			int length = base.GetByteLength() 
				+ sizeof(Byte)
				+ sizeof(UInt16)
				+ sizeof(UInt32);
			
			foreach(SsiItem item in items)
				length += item.GetByteLength();

			return length;
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			
			stream.WriteByte(this.version);

			// The count is written as a ushort, so at most 65535 items fit.
			stream.Write(NetworkBitConverter.GetBytes((ushort)this.items.Length), 0, sizeof(ushort));
			foreach(SsiItem item in this.items)
				item.WriteBytes(stream);

			// Fractional seconds are truncated when written.
			stream.Write(NetworkBitConverter.GetBytes((int)lastModification.ToUniversalTime().Subtract(Tlv.NullDate).TotalSeconds), 0, sizeof(uint));
		}


		/// <summary>Gets or sets the value of the 'Version' field</summary>
		public byte Version
		{
			get { return this.version; }
			set { this.version = value; }
		}
	

		/// <summary>Gets or sets the value of the 'Items' field</summary>
		public SsiItem[] Items
		{
			get { return this.items; }
			set 
			{
				if(value == null)
					throw new System.ArgumentNullException("items");

				this.items = value; 
			}
		}
	

		/// <summary>Gets or sets the value of the 'LastModification' field</summary>
		public DateTime LastModification
		{
			get { return this.lastModification; }
			set { this.lastModification = value; }
		}
	}
}
