/*
 * Holds one server-side list item and converts it to and from its byte form. The parsing
 * constructor and WriteBytes share one layout: a 16-bit name length, the name in Tlv.Encoding,
 * then 16-bit group id, buddy id, type and data length, all through NetworkBitConverter, followed
 * by the TLV chain. GetByteLength counts the same fields. SsiItemEventArgs carries one item to
 * event handlers.
 */
using System;
using System.IO;
using System.Text;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Summary description for SsiItem.
	/// </summary>
	public class SsiItem : IByteConvertible
	{
		private string name;
		private ushort groupID;
		private ushort buddyID;
		private SsiItemType type;
		private TlvChain data;
		
		public SsiItem(string name, ushort groupID, ushort buddyID, SsiItemType type)
		{
			this.buddyID = buddyID;
			this.groupID = groupID;
			this.name = name;
			this.type = type;
			this.data = new TlvChain();
		}

		/// <summary>
		/// count is not read; the embedded lengths decide the parse. Example: name "ab" puts the
		/// group id at index+4, buddy id at +6, type at +8, data length at +10 and the TLVs from
		/// +12.
		/// </summary>
		public SsiItem(byte[] data, int index, int count)
		{
			int i = index;
			ushort length = NetworkBitConverter.ToUInt16(data, i);
			i += 2;
			this.name = Tlv.Encoding.GetString(data, i, length);
			i += length;

			this.groupID = NetworkBitConverter.ToUInt16(data, i);
			i += 2;
			this.buddyID = NetworkBitConverter.ToUInt16(data, i);
			i += 2;
			this.type = (SsiItemType)NetworkBitConverter.ToUInt16(data, i);
			i += 2;

			length = NetworkBitConverter.ToUInt16(data, i);
			this.data = new TlvChain(data, i + 2, length);
		}

		public string Name
		{
			get { return name; }
			internal set { name = value; }
		}

		public ushort GroupID
		{
			get { return groupID; }
		}

		public ushort BuddyID
		{
			get { return buddyID; }
		}

		public SsiItemType Type
		{
			get { return type; }
		}

		public TlvChain Data
		{
			get { return data; }
		}

		#region IByteConvertible Members

		public int GetByteLength()
		{
			// 2 is the name length prefix; 8 covers group id, buddy id, type and the data length
			// prefix.
			return 2 + Tlv.Encoding.GetByteCount(name) + 8 + data.GetByteLength();
		}

		public void WriteBytes(Stream stream)
		{
			byte[] array = Tlv.Encoding.GetBytes(name);
			stream.Write(NetworkBitConverter.GetBytes((ushort)array.Length), 0, 2);
			stream.Write(array, 0, array.Length);
			stream.Write(NetworkBitConverter.GetBytes(this.groupID), 0, 2);
			stream.Write(NetworkBitConverter.GetBytes(this.buddyID), 0, 2);
			stream.Write(NetworkBitConverter.GetBytes((ushort)this.type), 0, 2);
			stream.Write(NetworkBitConverter.GetBytes((ushort)this.data.GetByteLength()), 0, 2);
			this.data.WriteBytes(stream);
		}

		#endregion

		public override string ToString()
		{
			// gid shows groupID through {1} and id shows buddyID through {0}.
			return string.Format("[SsiItem: gid={1}, id={0}, type={3}, name='{2}']", buddyID, groupID, name, type);
		}
	}

	public class SsiItemEventArgs : EventArgs
	{
		private SsiItem item;
		public SsiItem Item { get { return item; } }

		public SsiItemEventArgs(SsiItem item)
		{
			this.item = item;
		}
	}
}
