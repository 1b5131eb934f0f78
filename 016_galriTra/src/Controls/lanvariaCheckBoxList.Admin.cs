using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>An item's box was checked or unchecked.</summary>
	public delegate void DoOnItemChecked(ItemInfo item, bool value);
	/// <summary>An item was moved up (its box's up arrow).</summary>
	public delegate void DoOnItemUp(ItemInfo item);
	/// <summary>An item was moved down (its box's down arrow).</summary>
	public delegate void DoOnItemDown(ItemInfo item);

	public partial class ItemInfo
	{
		/// <summary>The item is shown greyed.</summary>
		public bool Gray;

		/// <summary>The object the item stands for (its Value).</summary>
		public object Object
		{
			get { return Value; }
			set { Value = value; }
		}
	}

	public partial class lanvariaCheckBoxList
	{
		public event DoOnItemUp ItemUpClick;
		public event DoOnItemDown ItemDownClick;

		/// <summary>The index of the first item in view; setting it scrolls there.</summary>
		public int FirstVisible
		{
			get
			{
				for (int i = 0; i < m_Panel.Controls.Count; i++)
					if (m_Panel.Controls[i].Bottom > 0) return i;
				return 0;
			}
			set
			{
				if (value >= 0 && value < m_Panel.Controls.Count) m_Panel.ScrollControlIntoView(m_Panel.Controls[value]);
				else m_Panel.AutoScrollPosition = new Point(0, 0);
			}
		}

		/// <summary>The item marked selected (one at a time), or null.</summary>
		public ItemInfo SelectedItem
		{
			get
			{
				for (int i = 0; i < Items.Count; i++)
					if (Items[i].Selected) return Items[i];
				return null;
			}
			set
			{
				for (int i = 0; i < Items.Count; i++) Items[i].Selected = Items[i] == value;
				if (IsHandleCreated) Redraw();
			}
		}
	}
}
