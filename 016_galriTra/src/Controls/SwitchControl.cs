using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The two-state switch of an operator's card (DialogFormCommon, the web form preview) for the
	/// card's task: pressed, it turns on or off; drawn in its colour group's button colours.
	/// </summary>
	public class SwitchControl : UserControl
	{
		private bool m_bChecked;

		public SwitchControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			Size = new Size(100, 24);
		}

		public EColorGroup ColorGroup { get; set; }

		public bool UseColorGroup { get; set; }

		/// <summary>The task whose card the switch belongs to.</summary>
		public Guid TaskId { get; set; }

		public bool Checked
		{
			get { return m_bChecked; }
			set
			{
				if (m_bChecked == value) return;
				m_bChecked = value;
				Invalidate();
				if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler CheckedChanged;

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (Enabled) Checked = !Checked;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			int g = (int)ColorGroup;
			Color border = UseColorGroup && g >= 0 && g < ClientColors.c_ButtonBorderColor.Length ? ClientColors.c_ButtonBorderColor[g] : SystemColors.ControlDark;
			Color back = Enabled ? (m_bChecked ? border : BackColor) : SystemColors.Control;
			Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
			using (Brush b = new SolidBrush(back)) e.Graphics.FillRectangle(b, r);
			using (Pen p = new Pen(border)) e.Graphics.DrawRectangle(p, r);
			int knob = Height - 6;
			Rectangle k = new Rectangle(m_bChecked ? Width - knob - 3 : 3, 3, knob, knob);
			using (Brush b = new SolidBrush(Enabled ? Color.White : SystemColors.ControlDark)) e.Graphics.FillEllipse(b, k);
			using (Pen p = new Pen(border)) e.Graphics.DrawEllipse(p, k);
		}
	}
}
