using System;
using System.Drawing;

namespace galriTra.Controls
{
	public partial class lanvariaCheckBoxList
	{
		private ItemInfo m_SelectedItem;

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
	}
}
