using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A borderless form whose content sits in FormPanelMain, inset by BorderWidth; dragging that
	/// outer strip shows a frame of the new size, which the form takes when the mouse is released.
	/// ShouldMaximize fills the working area of the screen; the Size* methods tell subclasses the
	/// state the window has taken.
	/// </summary>
	/// <summary>The sides a frame drag may move.</summary>
	public enum EResizeDirection { Both, Horizontal, Vertical }

	public partial class lanvariaResizableFormByFrame : lanvariaForm
	{
		/// <summary>Colour of the strip round FormPanelMain (the form's back colour when empty) and of the border.</summary>
		protected Color cResize = Color.Empty;
		protected Color cBorder = ClientColors.c_FormBorder;
		/// <summary>Whether a drag shows a frame of the new size (else the form follows the mouse).</summary>
		public bool ShowResizeFrame = true;
		public EResizeDirection ResizeDirection = EResizeDirection.Both;
		protected int m_BorderWidth = 3;
		protected int m_CornerSize = 12;
		protected bool m_CanResize = true;
		protected Panel FormPanelMain;
		/// <summary>Whether a one-pixel frame in ClientColors.c_FormBorder is drawn round the form.</summary>
		protected bool m_DrawBorder = true;
		/// <summary>Whether the form may be made as small as its MinimumSize alone allows.</summary>
		protected bool m_SetDefaultToZero = false;

		private bool m_IsMaximized = false;
		private Rectangle m_NormalBounds;
		private AnchorStyles m_Drag = AnchorStyles.None;
		private Point m_DragStart;
		private Rectangle m_DragBounds;
		private Rectangle m_Frame;

		public lanvariaResizableFormByFrame()
		{
			FormPanelMain = new Panel();
			FormPanelMain.BackColor = Color.White;
			FormPanelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			BackColor = Color.Gainsboro;
			ClientSize = new Size(584, 398);
			Controls.Add(FormPanelMain);
			BorderWidth = 3;
			Icon = CGraphic.GetAppIcon();
		}

		public int BorderWidth
		{
			get { return m_BorderWidth; }
			set
			{
				m_BorderWidth = value;
				FormPanelMain.Bounds = new Rectangle(value, value, Width - value * 2, Height - value * 2);
			}
		}

		public int CornerSize
		{
			get { return m_CornerSize; }
			set { m_CornerSize = value; }
		}

		/// <summary>Whether the frame can be dragged to resize the form.</summary>
		public virtual bool CanResize
		{
			get { return m_CanResize; }
			set { m_CanResize = value; }
		}

		public bool DrawBorder
		{
			get { return m_DrawBorder; }
			set { m_DrawBorder = value; Invalidate(); }
		}

		public bool IsMaximized
		{
			get { return m_IsMaximized; }
		}

		#region States
		/// <summary>Fills the working area of the form's screen.</summary>
		protected void ShouldMaximize()
		{
			if (!m_IsMaximized) m_NormalBounds = Bounds;
			m_IsMaximized = true;
			Bounds = Screen.FromControl(this).WorkingArea;
			SizeMaximized();
		}

		/// <summary>Back to the bounds the form had before ShouldMaximize.</summary>
		protected void ShouldNormalize()
		{
			if (!m_IsMaximized) return;
			m_IsMaximized = false;
			Bounds = m_NormalBounds;
			SizeNormalized();
		}

		protected virtual void SizeMaximized() { }
		protected virtual void SizeMinimized() { }
		protected virtual void SizeNormalized() { }

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (WindowState == FormWindowState.Minimized) SizeMinimized();
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (cResize != Color.Empty)
				using (Brush b = new SolidBrush(cResize)) e.Graphics.FillRectangle(b, ClientRectangle);
			if (m_DrawBorder)
				using (Pen pen = new Pen(cBorder)) e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}

		#region Resizing by the frame
		private AnchorStyles GetDirection(Point p)
		{
			AnchorStyles a = AnchorStyles.None;
			if (p.X < m_BorderWidth || (p.X < m_CornerSize && (p.Y < m_BorderWidth || p.Y > Height - m_BorderWidth))) a |= AnchorStyles.Left;
			if (p.X > Width - m_BorderWidth || (p.X > Width - m_CornerSize && (p.Y < m_BorderWidth || p.Y > Height - m_BorderWidth))) a |= AnchorStyles.Right;
			if (p.Y < m_BorderWidth || (p.Y < m_CornerSize && (p.X < m_BorderWidth || p.X > Width - m_BorderWidth))) a |= AnchorStyles.Top;
			if (p.Y > Height - m_BorderWidth || (p.Y > Height - m_CornerSize && (p.X < m_BorderWidth || p.X > Width - m_BorderWidth))) a |= AnchorStyles.Bottom;
			if (ResizeDirection == EResizeDirection.Vertical) a &= AnchorStyles.Top | AnchorStyles.Bottom;
			if (ResizeDirection == EResizeDirection.Horizontal) a &= AnchorStyles.Left | AnchorStyles.Right;
			return a;
		}

		private static Cursor CursorFor(AnchorStyles a)
		{
			bool l = (a & AnchorStyles.Left) != 0, r = (a & AnchorStyles.Right) != 0;
			bool t = (a & AnchorStyles.Top) != 0, b = (a & AnchorStyles.Bottom) != 0;
			if ((l && t) || (r && b)) return Cursors.SizeNWSE;
			if ((r && t) || (l && b)) return Cursors.SizeNESW;
			if (l || r) return Cursors.SizeWE;
			if (t || b) return Cursors.SizeNS;
			return Cursors.Default;
		}

		private Rectangle FrameFor(Point screen)
		{
			Rectangle r = m_DragBounds;
			int dx = screen.X - m_DragStart.X, dy = screen.Y - m_DragStart.Y;
			int least = m_SetDefaultToZero ? 0 : m_CornerSize * 2;
			int minW = Math.Max(MinimumSize.Width, least), minH = Math.Max(MinimumSize.Height, least);
			if ((m_Drag & AnchorStyles.Left) != 0) { int w = Math.Max(minW, r.Width - dx); r.X = r.Right - w; r.Width = w; }
			if ((m_Drag & AnchorStyles.Right) != 0) r.Width = Math.Max(minW, r.Width + dx);
			if ((m_Drag & AnchorStyles.Top) != 0) { int h = Math.Max(minH, r.Height - dy); r.Y = r.Bottom - h; r.Height = h; }
			if ((m_Drag & AnchorStyles.Bottom) != 0) r.Height = Math.Max(minH, r.Height + dy);
			return r;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!m_CanResize || m_IsMaximized || e.Button != MouseButtons.Left) return;
			m_Drag = GetDirection(e.Location);
			if (m_Drag == AnchorStyles.None) return;
			m_DragStart = Cursor.Position;
			m_DragBounds = Bounds;
			m_Frame = Bounds;
			if (ShowResizeFrame) ControlPaint.DrawReversibleFrame(m_Frame, Color.Gray, FrameStyle.Thick);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (m_Drag == AnchorStyles.None)
			{
				Cursor = m_CanResize && !m_IsMaximized ? CursorFor(GetDirection(e.Location)) : Cursors.Default;
				return;
			}
			if (!ShowResizeFrame) { Bounds = FrameFor(Cursor.Position); return; }
			ControlPaint.DrawReversibleFrame(m_Frame, Color.Gray, FrameStyle.Thick);
			m_Frame = FrameFor(Cursor.Position);
			ControlPaint.DrawReversibleFrame(m_Frame, Color.Gray, FrameStyle.Thick);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_Drag == AnchorStyles.None) return;
			if (ShowResizeFrame) ControlPaint.DrawReversibleFrame(m_Frame, Color.Gray, FrameStyle.Thick);
			Bounds = FrameFor(Cursor.Position);
			m_Drag = AnchorStyles.None;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (m_Drag == AnchorStyles.None) Cursor = Cursors.Default;
		}
		#endregion
	}
}
