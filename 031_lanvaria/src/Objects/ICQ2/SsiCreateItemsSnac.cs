/*
 * Encodes the family 0x0013, type 8 SNAC, which carries SsiItem records back to back after the
 * base header. Its byte length is the header plus each item's length, in the order WriteBytes
 * emits them.
 */
namespace lanvaria.Objects.ICQ2
{
	using System;

	public sealed class SsiCreateItemsSnac : Snac
	{
		public static ushort SnacFamily = 0x0013;
		public static ushort SnacType = 8;

		private SsiItem[] items;

		public SsiCreateItemsSnac(SsiItem[] items) : base(SnacFamily, SnacType)
		{
			Items = items;
		}

		public SsiCreateItemsSnac(byte[] data) : this(data, 0, data.Length) {}

		public SsiCreateItemsSnac(byte[] data, int index, int count) : base(data, index, count)
		{
			int start = index + base.GetByteLength();
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// Each item is parsed from the remaining bytes, and the cursor advances by that item's
			// own length until index + count is reached. An empty payload gives an empty array.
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
