using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>A small flat button showing a triangle pointing up or down (ButtonType) in ButtonColor.</summary>
	public partial class lanvariaUpDownButton : Control
	{
		private EUpDownButtonType m_ButtonType = EUpDownButtonType.Up;
		private Color m_ButtonColor = Color.DimGray;

		public lanvariaUpDownButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
			Size = new Size(16, 16);
			Cursor = Cursors.Hand;
		}

		public EUpDownButtonType ButtonType { get { return m_ButtonType; } set { m_ButtonType = value; Invalidate(); } }
		public Color ButtonColor { get { return m_ButtonColor; } set { m_ButtonColor = value; Invalidate(); } }

		protected override void OnPaint(PaintEventArgs e)
		{
			Image img = CGraphic.GetTriangePicture(m_ButtonType == EUpDownButtonType.Up, Enabled ? m_ButtonColor : Color.LightGray);
			e.Graphics.DrawImage(img, (Width - img.Width) / 2, (Height - img.Height) / 2);
			base.OnPaint(e);
		}
	}
}
