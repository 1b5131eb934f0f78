using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>An item of lanvariaCheckBoxList.</summary>
	public partial class ItemInfo
	{
		public Guid ID = Guid.Empty;
		public string Text = "";
		public string SubText = "";
		public bool Checked = false;
		public bool Selected = false;
		public bool Enabled = true;
		public object Tag = null;

		/// <summary>The value the item stands for (an id, a code); items with a value are equal when their values are.</summary>
		public object Value = null;

		public ItemInfo()
		{
		}

		public ItemInfo(object value) : this(value, "")
		{
		}

		/// <summary>An item for the value with the text; a Guid value is also the item's ID.</summary>
		public ItemInfo(object value, string text)
		{
			Value = value;
			Text = text;
			if (value is Guid) ID = (Guid)value;
		}

		public override string ToString()
		{
			return Text;
		}

		public override bool Equals(object obj)
		{
			ItemInfo other = obj as ItemInfo;
			if (other == null || Value == null || other.Value == null) return ReferenceEquals(this, obj);
			return Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return Value == null ? base.GetHashCode() : Value.GetHashCode();
		}
	}

	public class ItemInfoCollection : CollectionBase
	{
		public ItemInfo this[int index] { get { return (ItemInfo)List[index]; } set { List[index] = value; } }
		public int Add(ItemInfo item) { return List.Add(item); }
		public void Insert(int index, ItemInfo item) { List.Insert(index, item); }
		public void Remove(ItemInfo item) { List.Remove(item); }
		public int IndexOf(ItemInfo item) { return List.IndexOf(item); }
		public bool Contains(ItemInfo item) { return List.Contains(item); }
		/// <summary>The item of the ID, or null.</summary>
		public ItemInfo GetById(Guid id)
		{
			foreach (ItemInfo i in List) if (i.ID == id) return i;
			return null;
		}

		/// <summary>Sorts the items by their text.</summary>
		public void SortByName()
		{
			Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>Sorts the items by their tag (those without one last), then by their text.</summary>
		public void SortByTagAndName()
		{
			Sort((a, b) =>
			{
				IComparable ta = a.Tag as IComparable;
				if (ta != null && b.Tag != null && ta.GetType() == b.Tag.GetType())
				{
					int c = ta.CompareTo(b.Tag);
					if (c != 0) return c;
				}
				else if ((a.Tag == null) != (b.Tag == null)) return a.Tag == null ? 1 : -1;
				return string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
			});
		}

		private void Sort(Comparison<ItemInfo> comparison)
		{
			System.Collections.Generic.List<ItemInfo> l = new System.Collections.Generic.List<ItemInfo>();
			foreach (ItemInfo i in List) l.Add(i);
			l.Sort(comparison);
			InnerList.Clear();
			foreach (ItemInfo i in l) InnerList.Add(i);
		}
	}

	/// <summary>
	/// A scrolling list of check boxes, one per item of Items; Redraw shows the items, a click
	/// checks them, and with ShowUpDown the arrows of a box move its item up or down.
	/// </summary>
	public partial class lanvariaCheckBoxList : UserControl
	{
		public ItemInfoCollection Items = new ItemInfoCollection();
		private readonly Panel m_Panel = new Panel();
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private bool m_UseColorGroup = false;

		public Color BorderColor = Color.Gray;
		public Color MarkColor = Color.Gray;
		public Color RectColor = Color.Gray;
		public Color SelColor = Color.Gray;
		public Color GrayColor = Color.LightGray;
		public Color DisabledColor = Color.WhiteSmoke;
		public Color DisabledBackColor = Color.WhiteSmoke;
		public Color ColorScrollArrow = Color.Gray;
		public Color ColorScrollBar = Color.Gray;
		public Color ColorScrollEmpty = Color.White;
		private bool m_BlockCheckBoxes = false;
		private bool m_ShowUpDown = false;

		public event DoOnItemChecked ItemChecked;

		/// <summary>A click on a box only chooses its item (the box reports it through OnClick); the boxes shown take it (and ShowUpDown) at once.</summary>
		public bool BlockCheckBoxes { get { return m_BlockCheckBoxes; } set { m_BlockCheckBoxes = value; foreach (Control c in m_Panel.Controls) ((lanvariaCheckBox)c).BlockCheckBoxes = value; } }
		public bool ShowUpDown { get { return m_ShowUpDown; } set { m_ShowUpDown = value; foreach (Control c in m_Panel.Controls) ((lanvariaCheckBox)c).ShowUpDown = value; } }

		public lanvariaCheckBoxList()
		{
			BackColor = Color.White;
			Padding = new Padding(1);
			m_Panel.Dock = DockStyle.Fill;
			m_Panel.AutoScroll = true;
			m_Panel.BackColor = Color.White;
			Controls.Add(m_Panel);
		}

		public EColorGroup ColorGroup { get { return m_ColorGroup; } set { m_ColorGroup = value; ApplyColorGroup(); } }
		public bool UseColorGroup { get { return m_UseColorGroup; } set { m_UseColorGroup = value; ApplyColorGroup(); } }

		private void ApplyColorGroup()
		{
			if (!m_UseColorGroup) return;
			Color c = ClientColors.c_MainColor[(int)m_ColorGroup];
			BorderColor = MarkColor = RectColor = SelColor = ColorScrollArrow = ColorScrollBar = c;
			Redraw();
		}

		/// <summary>The back colour the boxes paint with.</summary>
		public Color CurrentBackColor { get { return Enabled ? m_Panel.BackColor : DisabledBackColor; } }

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			using (SolidBrush b = new SolidBrush(BorderColor)) e.Graphics.FillRectangle(b, ClientRectangle);
		}

		/// <summary>Unchecks every item (Redraw shows it).</summary>
		public void DecheckAll()
		{
			for (int i = 0; i < Items.Count; i++) Items[i].Checked = false;
		}

		/// <summary>Shows the boxes for the items as they are now.</summary>
		public void Redraw()
		{
			m_Panel.SuspendLayout();
			Control[] old = new Control[m_Panel.Controls.Count];
			m_Panel.Controls.CopyTo(old, 0);
			foreach (Control c in old) c.Dispose();
			m_Panel.Controls.Clear();
			for (int i = 0; i < Items.Count; i++)
			{
				ItemInfo item = Items[i];
				lanvariaCheckBox box = new lanvariaCheckBox();
				box.Text = item.Text;
				box.GrayText = item.SubText;
				box.Checked = item.Checked;
				box.Enabled = item.Enabled;
				box.BlockCheckBoxes = BlockCheckBoxes;
				box.Selected = item.Selected;
				box.ShowUpDown = ShowUpDown;
				box.MarkColor = MarkColor; box.RectColor = RectColor; box.SelColor = SelColor;
				box.GrayColor = GrayColor; box.DisabledColor = DisabledColor;
				box.Tag = item;
				box.Bounds = new Rectangle(2, 2 + i * 20, Math.Max(10, m_Panel.ClientSize.Width - 4), 20);
				box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				box.CheckedChanged += Box_CheckedChanged;
				box.OnUp += delegate(lanvariaCheckBox s) { Move((ItemInfo)s.Tag, -1); };
				box.OnDown += delegate(lanvariaCheckBox s) { Move((ItemInfo)s.Tag, 1); };
				Hook(box);
				m_Panel.Controls.Add(box);
			}
			m_Panel.ResumeLayout();
		}

		private void Box_CheckedChanged(object sender, EventArgs e)
		{
			lanvariaCheckBox box = (lanvariaCheckBox)sender;
			((ItemInfo)box.Tag).Checked = box.Checked;
			if (ItemChecked != null) ItemChecked((ItemInfo)box.Tag, box.Checked);
		}

		private void Move(ItemInfo item, int step)
		{
			int i = Items.IndexOf(item), j = i + step;
			if (i < 0 || j < 0 || j >= Items.Count) return;
			Items.RemoveAt(i);
			Items.Insert(j, item);
			BeginInvoke(new MethodInvoker(Redraw));
		}
	}
}
