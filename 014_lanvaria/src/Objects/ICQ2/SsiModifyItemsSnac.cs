using System;
using System.Collections;
using System.IO;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// SNAC 0x13/0x09. The body is a run of SSI items with no count prefix. The item list ends with
	/// the SNAC data.
	/// </summary>
	public sealed class SsiModifyItemsSnac : Snac
	{
		public static ushort SnacFamily = 0x13;
		public static ushort SnacType = 0x09;

		private SsiItem[] items;


		/// <summary>Creates a new instance of SsiModifyItemsSnac</summary>
		public SsiModifyItemsSnac(SsiItem[] items) 
			: base(SnacFamily, SnacType)
		{
			this.Items = items;
		}


		/// <summary>Creates a new instance of SsiModifyItemsSnac</summary>
		public SsiModifyItemsSnac(byte[] data) : this(data, 0, data.Length) 
		{}


		/// <summary>Creates a new instance of SsiModifyItemsSnac</summary>
		public SsiModifyItemsSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int pos = index + base.GetByteLength();
			ArrayList items = new ArrayList();
			// Parsing continues until the bytes given by count are used up. An empty body yields
			// an empty array.
			while(pos < (index + count))
			{
				// Each item gets only the bytes that remain, and pos then moves by the item's own
				// length. That length must agree with what the item consumed.
				items.Add(new SsiItem(data, pos, count + index - pos));
				pos += ((SsiItem)items[items.Count - 1]).GetByteLength();
			}
			this.items = (SsiItem[])items.ToArray( typeof(SsiItem) );
		}


		/// <summary>Returns the length of this object</summary>
		public override int GetByteLength()
		{
			// The length is the header plus the sum of the item lengths, with no count field.
			int length = base.GetByteLength();
			foreach(SsiItem item in items)
				length += item.GetByteLength();

			return length;
		}


		/// <summary>Writes the contents of this object to the specified stream</summary>
		public override void WriteBytes(Stream stream)
		{
			base.WriteBytes(stream);
			foreach(SsiItem item in this.items)
				item.WriteBytes(stream);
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
	}
}
