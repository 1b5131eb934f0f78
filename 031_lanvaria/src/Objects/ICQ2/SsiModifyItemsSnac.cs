/*
 * Encodes the family 0x0013, type 9 SNAC, whose payload is a sequence of SsiItem records after the
 * base header. GetByteLength adds each item's size to the header, matching what WriteBytes writes.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class SsiModifyItemsSnac : Snac
	{
		public static ushort SnacFamily = 0x0013;
		public static ushort SnacType = 9;

		private SsiItem[] items;

		public SsiModifyItemsSnac(SsiItem[] items) : base(SnacFamily, SnacType)
		{
			Items = items;
		}

		public SsiModifyItemsSnac(byte[] data) : this(data, 0, data.Length) {}

		public SsiModifyItemsSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// Parsing repeats until the cursor reaches index + count. Each SsiItem sees only the
			// remaining bytes and moves the cursor by its own byte length, so an empty payload
			// yields no items.
			while(start < index + count)
			{
				list.Add(new SsiItem(data, start, count + index - start));
				start += ((SsiItem)(list[list.Count - 1])).GetByteLength();
			}
			items = (SsiItem[])list.ToArray(typeof(SsiItem));
		}

		public override int GetByteLength()
		{
			int result = base.GetByteLength();
			
			foreach(SsiItem item in items)
				result += item.GetByteLength();

			return result;
		}

		public override void WriteBytes(System.IO.Stream stream)
		{
			base.WriteBytes(stream);
			foreach(SsiItem item in items)
				item.WriteBytes(stream);
		}

		public SsiItem[] Items
		{
			get
			{
				return items;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException("items");
				items = value;
			}
		}
	}
}
