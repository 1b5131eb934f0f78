using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The client's radio button: a circle (Diameter, CyrcleColor) with a MarkColor dot when
	/// checked, the text and an optional grey text after it. Checking one unchecks the other radio
	/// boxes of its parent.
	/// </summary>
	public class lanvariaRadioBox : Control
	{
		private bool m_Checked = false;
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private bool m_UseColorGroup = false;
		private Color m_CyrcleColor = Color.Gray;
		private Color m_MarkColor = Color.Gray;
		private Color m_DisabledColor = Color.LightGray;
		private int m_Diameter = 13;
		private string m_GrayText = "";

		public event EventHandler CheckedChanged;

		public lanvariaRadioBox()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);
			Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
			Size = new Size(120, 20);
		}

		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if (m_Checked == value) return;
				m_Checked = value;
				if (value && Parent != null)
					foreach (Control c in Parent.Controls)
						if (c != this && c is lanvariaRadioBox) ((lanvariaRadioBox)c).Checked = false;
				Invalidate();
				if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
			}
		}

		public CheckState CheckState
		{
			get { return Checked ? CheckState.Checked : CheckState.Unchecked; }
			set { Checked = value != CheckState.Unchecked; }
		}

		public EColorGroup ColorGroup { get { return m_ColorGroup; } set { m_ColorGroup = value; ApplyColorGroup(); } }
		public bool UseColorGroup { get { return m_UseColorGroup; } set { m_UseColorGroup = value; ApplyColorGroup(); } }
		public Color CyrcleColor { get { return m_CyrcleColor; } set { m_CyrcleColor = value; Invalidate(); } }
		public Color MarkColor { get { return m_MarkColor; } set { m_MarkColor = value; Invalidate(); } }
		public Color DisabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; Invalidate(); } }
		public int Diameter { get { return m_Diameter; } set { m_Diameter = Math.Max(4, value); Invalidate(); } }
		public string GrayText { get { return m_GrayText; } set { m_GrayText = value ?? ""; Invalidate(); } }

		private void ApplyColorGroup()
		{
			if (m_UseColorGroup) m_CyrcleColor = m_MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			int top = (Height - m_Diameter) / 2;
			Rectangle circle = new Rectangle(1, top, m_Diameter - 1, m_Diameter - 1);
			using (SolidBrush back = new SolidBrush(Enabled ? Color.White : m_DisabledColor)) g.FillEllipse(back, circle);
			using (Pen pen = new Pen(m_CyrcleColor)) g.DrawEllipse(pen, circle);
			if (m_Checked)
			{
				Rectangle dot = Rectangle.Inflate(circle, -3, -3);
				using (SolidBrush mark = new SolidBrush(m_MarkColor)) g.FillEllipse(mark, dot);
			}
			int x = m_Diameter + 5;
			using (SolidBrush fore = new SolidBrush(Enabled ? ForeColor : Color.Gray))
				g.DrawString(Text, Font, fore, x, (Height - Font.Height) / 2);
			if (m_GrayText != "")
			{
				float w = g.MeasureString(Text, Font).Width;
				using (SolidBrush gray = new SolidBrush(ClientColors.c_GrayTextColor))
					g.DrawString(m_GrayText, Font, gray, x + w + 4, (Height - Font.Height) / 2);
			}
			base.OnPaint(e);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (Enabled) Checked = true;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}
	}
}
