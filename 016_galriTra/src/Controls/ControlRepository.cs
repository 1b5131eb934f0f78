/*
 * Three in-place editors (a single-line text box, a multiline memo and a combo box) each expose
 * one value to a host through IRepositoryItem. Each keeps a snapshot of its value. The snapshot is
 * taken when the editor is shown or focused, and again after each commit. A commit stores the
 * current value and raises ValueChanged. It happens on Enter (Ctrl+Enter only for the memo), or on
 * losing focus with a changed value. Escape writes the snapshot back. The explicit IRepositoryItem
 * members just forward to the matching inherited Control members.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class ORepositoryItemTextBox : lanvaria.UI.OTextBox, IRepositoryItem
	{
		public event EventHandler ValueChanged;
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		
		public ORepositoryItemTextBox()
		{
			AutoSize = false;
			BorderWidth = 1;
			// The size is given in pixels rather than points, so the glyph height stays 11 pixels
			// whatever the screen DPI.
			Font = new Font("Microsoft Sans Serif", 11f, GraphicsUnit.Pixel);
		}

		public object Value 
		{
			get {return Text;}
			set 
			{
				// Any non-string value, including null, clears the box. The setter then commits,
				// so setting Value from code also raises ValueChanged.
				Text = (value is string) ? (string)value : "";
				SaveEdit();
				return;
			}
		}

		public EColorGroup ColorGroup
		{
			get {return m_ColorGroup;}
			set {m_ColorGroup = value;}
		}

		/// <summary>
		/// Holds the last committed or snapshotted text. CancelEdit restores it and OnLostFocus
		/// compares against it.
		/// </summary>
		private string m_SavedValue = "";
		protected void SaveEdit()
		{
			m_SavedValue = Text;
			if (ValueChanged!=null) ValueChanged(this, new EventArgs());
		}
		protected void CancelEdit()
		{
			Text = m_SavedValue;
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			m_SavedValue = Text;
			base.OnVisibleChanged(e);
		}
		protected override void OnGotFocus(EventArgs e)
		{
			m_SavedValue = Text;
			base.OnGotFocus (e);
		}
		protected override void OnLostFocus(EventArgs e)
		{
			// Only commits when the text differs from the snapshot. Leaving the field without
			// editing raises no ValueChanged.
			if (m_SavedValue!=Text) SaveEdit();
			base.OnLostFocus (e);
		}

		
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
			case Keys.Return:
			case Keys.Control|Keys.Return:
				SaveEdit();
				// Returning true marks the key as handled, so it is not passed on to the base
				// control or the parent form.
				return true;
			case Keys.Escape:
				CancelEdit();
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
		#region IRepositoryItem Members

		Rectangle IRepositoryItem.Bounds
		{
			set
			{
				Bounds = value;
			}
		}

		bool IRepositoryItem.Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		Control IRepositoryItem.Parent
		{
			get
			{
				return base.Parent;
			}
			set
			{
				base.Parent = value;
			}
		}

		bool IRepositoryItem.Focus()
		{
			return base.Focus();
		}

		event KeyEventHandler IRepositoryItem.KeyDown
		{
			add
			{
				KeyDown += value;
			}
			remove
			{
				KeyDown -= value;
			}
		}

		string IRepositoryItem.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		#endregion
	}
	public class ORepositoryItemMemoEdit : lanvaria.UI.OMultilineEditor, IRepositoryItem
	{
		/// <summary>
		/// Stays Rectangle.Empty unless a caller sets it. With height 0, OnPaint then fills
		/// nothing.
		/// </summary>
		public Rectangle PrimaryBounds = Rectangle.Empty;
		public event EventHandler ValueChanged;

		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;

		public ORepositoryItemMemoEdit()
		{
			BorderWidth = 1;
			Font = new Font("Microsoft Sans Serif", 11f, GraphicsUnit.Pixel);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// Рисует боковые линии не на первом экране
			using (SolidBrush sb = new SolidBrush(BackColor))
			{
				// Paints over the left and right 1-pixel columns with the back colour, in the band
				// PrimaryBounds covers, converted to client coordinates by subtracting Top. For
				// example, Top = 100, PrimaryBounds.Top = 120 and height 20 fill rows 20 to 39 at
				// x = 0 and x = Width - 1.
				e.Graphics.FillRectangle(sb, new Rectangle(0, PrimaryBounds.Top-Top, 1, PrimaryBounds.Height));
				e.Graphics.FillRectangle(sb, new Rectangle(Width-1, PrimaryBounds.Top-Top, 1, PrimaryBounds.Height));
			}
			
		}

		#region IRepositoryItem
		/// <summary>
		/// Routes Text through MultilineText, so CancelEdit's Text assignment restores the
		/// multiline content.
		/// </summary>
		public override string Text
		{
			get
			{
				return MultilineText;
			}
			set
			{
				MultilineText = value;
			}
		}

		public object Value 
		{
			get {return MultilineText;}
			set 
			{
				MultilineText = (value is string) ? (string)value : "";
				SaveEdit();
				return;
			}
		}

		/// <summary>
		/// Hides the inherited SelectAll with a method that does nothing.
		/// </summary>
		public new void SelectAll()
		{
			;
		}
		#endregion
		#region Color Group
		public EColorGroup ColorGroup
		{
			get {return m_ColorGroup;}
			set {m_ColorGroup = value;}
		}
		#endregion

		private string m_SavedValue = "";
		protected void SaveEdit()
		{
			m_SavedValue = MultilineText;
			if (ValueChanged!=null) ValueChanged(this, new EventArgs());
		}
		protected void CancelEdit()
		{
			Text = m_SavedValue;
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			m_SavedValue = MultilineText;
			base.OnVisibleChanged(e);
		}
		protected override void OnGotFocus(EventArgs e)
		{
			m_SavedValue = MultilineText;
			base.OnGotFocus (e);
		}
		protected override void OnLostFocus(EventArgs e)
		{
			if (m_SavedValue!=MultilineText) SaveEdit();
			base.OnLostFocus (e);
		}
		
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
				// Plain Return is not intercepted here and falls through to the base handling.
				// Only Ctrl+Enter commits.
				case Keys.Control|Keys.Return:
					SaveEdit();
					return true;
				case Keys.Escape:
					CancelEdit();
					return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		#region IRepositoryItem Members

		Rectangle IRepositoryItem.Bounds
		{
			set
			{
				Bounds = value;
			}
		}

		bool IRepositoryItem.Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		Control IRepositoryItem.Parent
		{
			get
			{
				return base.Parent;
			}
			set
			{
				base.Parent = value;
			}
		}

		bool IRepositoryItem.Focus()
		{
			return base.Focus();
		}

		event KeyEventHandler IRepositoryItem.KeyDown
		{
			add
			{
				KeyDown += value;
			}
			remove
			{
				KeyDown -= value;
			}
		}

		string IRepositoryItem.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		#endregion
	}
	public class ORepositoryItemComboBox : lanvariaComboBox2, IRepositoryItem
	{
		public event EventHandler ValueChanged;
		public ORepositoryItemComboBox()
		{
			BorderWidth = 0;
			ReadOnly = true;
			ViewOnly = true;

			// Each selection change updates the snapshot and raises ValueChanged at once, without
			// waiting for Enter or loss of focus.
			this.SelectedIndexChanged += new EventHandler(RepositoryItemComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// Reads and writes SelectedItem, while the snapshot and the change check use EditValue.
		/// </summary>
		public object Value
		{
			get {return SelectedItem;}
			set {SelectedItem = value;}
		}
		private void RepositoryItemComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_SavedValue = EditValue;
			if (ValueChanged!=null) ValueChanged(this, new EventArgs());
		}

		private object m_SavedValue = "";
		protected void SaveEdit()
		{
			m_SavedValue = EditValue;
			if (ValueChanged!=null) ValueChanged(this, new EventArgs());
		}
		protected void CancelEdit()
		{
			// Restores the snapshot through the Value setter, which assigns SelectedItem.
			Value = m_SavedValue;
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			m_SavedValue = EditValue;
			base.OnVisibleChanged(e);
		}
		protected override void OnGotFocus(EventArgs e)
		{
			m_SavedValue = EditValue;
			base.OnGotFocus (e);
		}
		protected override void OnLostFocus(EventArgs e)
		{
			// The operands are of type object, so != compares references, not contents.
			if (m_SavedValue!=EditValue) SaveEdit();
			base.OnLostFocus (e);
		}


		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Return:
				case Keys.Control|Keys.Return:
					SaveEdit();
					return true;
				case Keys.Escape:
					CancelEdit();
					return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
		#region IRepositoryItem Members

		Rectangle IRepositoryItem.Bounds
		{
			set
			{
				Bounds = value;
			}
		}

		bool IRepositoryItem.Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		Control IRepositoryItem.Parent
		{
			get
			{
				return base.Parent;
			}
			set
			{
				base.Parent = value;
			}
		}

		bool IRepositoryItem.Focus()
		{
			return base.Focus();
		}

		event KeyEventHandler IRepositoryItem.KeyDown
		{
			add
			{
				KeyDown += value;
			}
			remove
			{
				KeyDown -= value;
			}
		}

		string IRepositoryItem.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		#endregion
	}
}
