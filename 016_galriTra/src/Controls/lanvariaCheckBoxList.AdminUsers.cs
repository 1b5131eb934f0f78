using System;
using System.Drawing;

namespace galriTra.Controls
{
	public delegate void DoOnItemSelected(ItemInfo item);
	public delegate void DoOnItemChecked(ItemInfo item, bool value);
	public delegate void DoOnItemUp(ItemInfo item);
	public delegate void DoOnItemDown(ItemInfo item);

	public partial class ItemInfo
	{
		/// <summary>A mark that is not the item's own (inherited, say): drawn gray.</summary>
		public bool Gray = false;
		/// <summary>The value the item stands for on the network map's pages (a codec, a stream's id).</summary>
		public object Object;
	}

	public partial class lanvariaCheckBoxList
	{
		private ItemInfo m_SelectedItem;

		/// <summary>An item was chosen (clicked).</summary>
		public event DoOnItemSelected ItemSelected;
		/// <summary>An item was moved up or down with its arrows.</summary>
		public event DoOnItemUp ItemUpClick;
		public event DoOnItemDown ItemDownClick;

		/// <summary>The index of the first item in view; setting it scrolls the list there.</summary>
		public int FirstVisible
		{
			get { return Math.Max(0, -m_Panel.AutoScrollPosition.Y / 20); }
			set { m_Panel.AutoScrollPosition = new Point(0, Math.Max(0, value) * 20); }
		}

		/// <summary>The item chosen in the list (shown selected after Redraw).</summary>
		public ItemInfo SelectedItem
		{
			get { return m_SelectedItem; }
			set
			{
				if (m_SelectedItem != null) m_SelectedItem.Selected = false;
				m_SelectedItem = value;
				if (value != null) value.Selected = true;
			}
		}

		/// <summary>Scrolls the list so the chosen item is in view.</summary>
		public void MakeSelectedVisible()
		{
			int i = m_SelectedItem == null ? -1 : Items.IndexOf(m_SelectedItem);
			if (i < 0) return;
			int shown = Math.Max(1, m_Panel.ClientSize.Height / 20);
			if (i < FirstVisible || i >= FirstVisible + shown) FirstVisible = i;
		}

		/// <summary>Every item enabled, unchosen and unchecked.</summary>
		public void EmptyAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Enabled = true;
				Items[i].Selected = false;
				Items[i].Checked = false;
			}
			m_SelectedItem = null;
		}

		public void EnableAll()
		{
			for (int i = 0; i < Items.Count; i++) Items[i].Enabled = true;
		}

		/// <summary>No item drawn gray.</summary>
		public void DegrayAll()
		{
			for (int i = 0; i < Items.Count; i++) Items[i].Gray = false;
		}

		/// <summary>A box of Redraw: gray as its item, a click chooses the item, its arrows tell the move.</summary>
		private void Hook(lanvariaCheckBox box)
		{
			ItemInfo item = (ItemInfo)box.Tag;
			box.Gray = item.Gray;
			box.OnClick += delegate(lanvariaCheckBox s)
			{
				foreach (System.Windows.Forms.Control c in m_Panel.Controls)
					if (c is lanvariaCheckBox) ((lanvariaCheckBox)c).Selected = c == s;
				SelectedItem = item;
				if (ItemSelected != null) ItemSelected(item);
			};
			box.OnUp += delegate { if (ItemUpClick != null) ItemUpClick(item); };
			box.OnDown += delegate { if (ItemDownClick != null) ItemDownClick(item); };
		}
	}
}
