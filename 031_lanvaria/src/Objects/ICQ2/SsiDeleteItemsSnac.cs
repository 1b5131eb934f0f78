/*
 * Encodes the family 0x0013, type 10 SNAC, which holds a run of SsiItem records after the base
 * header. Its length and its written bytes both follow the array order: the header first, then
 * each item in turn.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class SsiDeleteItemsSnac : Snac
	{
		public static ushort SnacFamily = 0x0013;
		public static ushort SnacType = 10;

		private SsiItem[] items;

		public SsiDeleteItemsSnac(SsiItem[] items) : base(SnacFamily, SnacType)
		{
			Items = items;
		}

		public SsiDeleteItemsSnac(byte[] data) : this(data, 0, data.Length) {}

		public SsiDeleteItemsSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// Items are read one after another, each given the bytes still left, with the cursor
			// moved by each item's GetByteLength. No bytes after the header means no items.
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
