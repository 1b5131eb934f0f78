using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A group of radio choices, one under the other (the kit's radio boxes): the items hold a value
	/// and a caption; the chosen one is SelectedIndex, its value EditValue.
	/// </summary>
	public class ORadioGroup : Control
	{
		/// <summary>A choice of the group: its value and its caption.</summary>
		public class CRadioGroupItem
		{
			private string m_Description = "";
			internal ORadioGroup Owner;

			public CRadioGroupItem(object value, string description)
			{
				Value = value;
				m_Description = description ?? "";
			}

			public object Value { get; set; }

			public string Description
			{
				get { return m_Description; }
				set { m_Description = value ?? ""; if (Owner != null) Owner.BuildBoxes(); }
			}
		}

		/// <summary>The choices of a group.</summary>
		public class CRadioGrupItemCollection : CollectionBase
		{
			private readonly ORadioGroup m_Owner;

			public CRadioGrupItemCollection(ORadioGroup owner)
			{
				m_Owner = owner;
			}

			public CRadioGroupItem this[int index] { get { return (CRadioGroupItem)List[index]; } }

			public int Add(CRadioGroupItem item)
			{
				item.Owner = m_Owner;
				int i = List.Add(item);
				m_Owner.BuildBoxes();
				return i;
			}

			public void AddRange(CRadioGroupItem[] items)
			{
				foreach (CRadioGroupItem i in items) { i.Owner = m_Owner; List.Add(i); }
				m_Owner.BuildBoxes();
			}

			protected override void OnClearComplete()
			{
				m_Owner.BuildBoxes();
			}
		}

		private readonly CRadioGrupItemCollection m_Items;
		private readonly ArrayList m_Boxes = new ArrayList();
		private int m_SelectedIndex = -1;
		private object m_PendingValue;

		public event EventHandler SelectedIndexChanged;

		public ORadioGroup()
		{
			m_Items = new CRadioGrupItemCollection(this);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}

		public CRadioGrupItemCollection Items { get { return m_Items; } }

		public int SelectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				if (value < -1 || value >= m_Items.Count) value = -1;
				if (m_SelectedIndex == value) return;
				m_SelectedIndex = value;
				for (int i = 0; i < m_Boxes.Count; i++) ((lanvariaRadioBox)m_Boxes[i]).Checked = i == value;
				if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>The value of the chosen item (null for none); setting it chooses the item of that value.</summary>
		public object EditValue
		{
			get { return m_SelectedIndex < 0 ? null : m_Items[m_SelectedIndex].Value; }
			set
			{
				m_PendingValue = value;
				for (int i = 0; i < m_Items.Count; i++)
					if (Equals(m_Items[i].Value, value)) { SelectedIndex = i; return; }
			}
		}

		internal void BuildBoxes()
		{
			SuspendLayout();
			foreach (Control c in m_Boxes) { Controls.Remove(c); c.Dispose(); }
			m_Boxes.Clear();
			int h = Math.Max(20, m_Items.Count == 0 ? 20 : Height / Math.Max(1, m_Items.Count));
			for (int i = 0; i < m_Items.Count; i++)
			{
				lanvariaRadioBox rb = new lanvariaRadioBox();
				rb.Text = m_Items[i].Description.TrimStart('#');
				rb.SetBounds(0, i * h, Width, Math.Min(h, 22));
				rb.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
				int index = i;
				rb.Click += delegate { SelectedIndex = index; };
				m_Boxes.Add(rb);
				Controls.Add(rb);
			}
			ResumeLayout(false);
			int sel = m_SelectedIndex;
			m_SelectedIndex = -2;
			if (sel < 0 && m_PendingValue != null) EditValue = m_PendingValue;
			else
			{
				m_SelectedIndex = sel < m_Items.Count ? sel : -1;
				for (int i = 0; i < m_Boxes.Count; i++) ((lanvariaRadioBox)m_Boxes[i]).Checked = i == m_SelectedIndex;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (m_Items != null && m_Items.Count > 0) BuildBoxes();
		}
	}
}
