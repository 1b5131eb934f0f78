/*
 * A custom-painted edit field that hosts a borderless TextBox on its left and draws a 16-pixel
 * button with three dots at its right edge. Text, font, length, read-only, multiline and password
 * settings pass straight through to the inner box. The inner box's text changes, focus loss and
 * key presses are raised again as this control's own events. Mouse handlers track hover and press
 * over the button rectangle and raise OnButtonPressed when the button is released. When the
 * control is hidden and DrawInvisible is set, it subscribes to its parent's Paint and draws its
 * frame onto the parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Summary description for OButtonEdit.
	/// </summary>
	public class OButtonEdit : Control
	{
		#region	Events
		/// <summary>
		/// Raised from OnMouseUp when the left button was last seen held over the button rectangle.
		/// The sender is this control and the args are the release's MouseEventArgs.
		/// </summary>
		public event EventHandler OnButtonPressed;
		#endregion

		#region	Поля
		/// <summary>
		/// Insets of the inner TextBox inside the one-pixel border. The right inset is added to the
		/// 16-pixel button width.
		/// </summary>
		private int LeftMargin = 2;
		private int TopMargin = 2;
		private int RightMargin = 2;
		private int BottomMargin = 1;
		System.Windows.Forms.TextBox txt;
		private Color m_BorderColor = Color.Black;
		private Color m_DisabledColor = Color.FromArgb(240, 241, 245);
		
		private Color m_Color1 = Color.FromArgb(255, 255, 255);
		private Color m_Color2 = Color.FromArgb(232, 236, 239);
		private Color m_HoverColor1 = Color.FromArgb(255, 255, 238);
		private Color m_HoverColor2 = Color.FromArgb(233, 237, 223);
		#endregion
		public OButtonEdit()
		{
			txt = new System.Windows.Forms.TextBox();
			// UserPaint with AllPaintingInWmPaint and double buffering lets PaintMethod draw the
			// frame and the button without a separate background erase.
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			this.Size = new Size(100, 20);
			BackColor = Color.White;
			txt.Text = Text;
			txt.BorderStyle = BorderStyle.None;
			// At the default 100x20 size the box sits at (3,3) and is 78x15. The width is
			// 100-2-2-2-16 and the height is 20-2-2-1, which leaves the right 16 pixels free for
			// the button.
			txt.Bounds = new Rectangle(1 + LeftMargin, 1 + TopMargin, Width - 2 - LeftMargin - RightMargin - 16, Height - 2 - TopMargin - BottomMargin);
			txt.BackColor = BackColor;
			txt.Parent = this;
			txt.Visible = true;
			txt.TextChanged += new EventHandler(txt_TextChanged);
			txt.LostFocus += new EventHandler(txt_LostFocus);
			txt.KeyDown += new KeyEventHandler(txt_KeyDown);
			txt.TabStop = true;
			// This is set after the inner box is parented, so the inner box has no font of its own
			// and takes this one from its parent.
			Font = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintMethod(e.Graphics, ClientRectangle);
			base.OnPaint (e);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			txt.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Repeats the constructor's layout so the inner box stays clear of the button at every
			// size.
			txt.Bounds = new Rectangle(1 + LeftMargin, 1 + TopMargin, Width - 2 - LeftMargin - RightMargin - 16, Height - 2 - TopMargin - BottomMargin);
			Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			// Keeps the inner box background the same as the filled client area so it blends in.
			txt.BackColor = BackColor;
			Invalidate();
			base.OnBackColorChanged (e);
		}
		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged (e);
			txt.ForeColor = ForeColor;
		}
		/// <summary>
		/// The text lives only in the inner box, and a null assignment is stored as an empty
		/// string.
		/// </summary>
		public override string Text
		{
			get
			{
				return txt.Text;
			}
			set
			{
				if (value != null)
				{
					txt.Text = value;
				}
				else
				{
					txt.Text = "";
				}
			}
		}
		/// <summary>
		/// Font of the inner box alone, separate from Font. Assigning null falls back to
		/// CGraphicA.GetFont(8.25f).
		/// </summary>
		public System.Drawing.Font UsedFont
		{
			get
			{
				return txt.Font;
			}
			set
			{
				if (value != null)
				{
					txt.Font = value;
				}
				else
				{
					txt.Font = CGraphicA.GetFont(8.25f);
				}
			}
		}
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// Passes focus on to the inner box so keyboard input lands there.
			txt.Focus();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Hides the inner box while disabled, so the DisabledColor fill painted by PaintMethod
			// covers the whole field.
			txt.Visible = Enabled;
			Invalidate();
			base.OnEnabledChanged (e);
		}
		[Category("Behavior")]
		public int MaxLengths
		{
			get
			{
				return txt.MaxLength;
			}
			set
			{
				txt.MaxLength = value;
			}
		}
		public void SelectAll()
		{
			txt.SelectAll();
		}
		public void Select(int start, int length)
		{
			txt.Select(start, length);
		}
		[Category("Behavior")]
		public bool ReadOnly
		{
			get
			{
				return txt.ReadOnly;
			}
			set
			{
				txt.ReadOnly = value;
			}
		}
		[Category("Appearance")]
		public Color BorderColor
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				m_BorderColor = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color DisabledColor
		{
			get
			{
				return m_DisabledColor;
			}
			set
			{
				m_DisabledColor = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color Color1
		{
			get
			{
				return m_Color1;
			}
			set
			{
				m_Color1 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color Color2
		{
			get
			{
				return m_Color2;
			}
			set
			{
				m_Color2 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color HoverColor1
		{
			get
			{
				return m_HoverColor1;
			}
			set
			{
				m_HoverColor1 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public Color HoverColor2
		{
			get
			{
				return m_HoverColor2;
			}
			set
			{
				m_HoverColor2 = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		public bool Multiline
		{
			get
			{
				return txt.Multiline;
			}
			set
			{
				txt.Multiline = value;
			}
		}
		[Category("Behavior")]
		public char PasswordChar
		{
			get
			{
				return txt.PasswordChar;
			}
			set
			{
				txt.PasswordChar = value;
			}
		}

		private void PaintMethod(Graphics g, Rectangle client)
		{
			g.SmoothingMode = SmoothingMode.None;
			Brush b;
			Pen p;
			if (Enabled)
			{
				b = new SolidBrush(BackColor);
				p = new Pen(m_BorderColor);
			}
			else
			{
				b = new SolidBrush(DisabledColor);
				// The disabled border keeps its own RGB but takes the alpha of DisabledColor.
				p = new Pen(Color.FromArgb(DisabledColor.A, m_BorderColor));
			}
			g.FillRectangle(b, new Rectangle(client.Left, client.Top, client.Width, client.Height));
			g.DrawRectangle(p, client.Left, client.Top, client.Width - 1, client.Height - 1);
			p.Dispose();
			b.Dispose();

			Rectangle r = GetButtonRect();
			Brush brb = null;
			// The pressed state swaps Color2 and Color1 so the gradient runs upside down. Every
			// gradient spans the full control height, from y=0 to Height.
			if (m_IsMouseDown)
			{
				brb = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), Color2, Color1);
				g.FillRectangle(brb, r);
			}
			else if (m_IsHovered)
			{
				brb = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), HoverColor1, HoverColor2);
				g.FillRectangle(brb, r);
			}
			else
			{
				brb = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), Color1, Color2);
				g.FillRectangle(brb, r);
			}
			brb.Dispose();
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Brush pt = new SolidBrush(m_BorderColor);
			// Draws three 3x3 dots 6 pixels below the button's top, at x offsets 2, 6 and 10 from
			// its left edge (2(i+1)+2i for i = 0, 1, 2).
			for (int i = 0; i < 3; i++)
			{
				g.FillEllipse(pt, r.Left + 2 * (i + 1) + 2 * i, r.Top + 6, 3, 3);
			}
			pt.Dispose();
			g.SmoothingMode = SmoothingMode.Default;
		}

		#region Плющка паренту

		bool m_DrawInvisible = false;

		private PaintEventHandler m_ParentPaintDelegate;
		/// <summary>
		/// Created once and cached, so the handler added to a parent and later removed from it is
		/// the same delegate instance.
		/// </summary>
		private PaintEventHandler parentPaintDelegate
		{
			get
			{
				if (m_ParentPaintDelegate == null)
				{
					m_ParentPaintDelegate = new PaintEventHandler(ParentPaint);
				}
				return m_ParentPaintDelegate;
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		public bool DrawInvisible
		{
			get
			{
				return m_DrawInvisible;
			}
			set
			{
				m_DrawInvisible = value;
				Invalidate();
			}
		}
		Control prevParent;
		/// <summary>
		/// Moves the Paint subscription from the old parent to the new one. prevParent remembers
		/// which parent to unsubscribe from.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			if (prevParent != null)
			{
				prevParent.Paint -= parentPaintDelegate;
			}
			prevParent = Parent;
			if (prevParent != null)
			{
				prevParent.Paint += parentPaintDelegate;
			}
			base.OnParentChanged (e);
		}
		private void ParentPaint(object sender, PaintEventArgs e)
		{
			Rectangle inRect = new Rectangle(Left, Top, Width, Height);
			bool intersect = Rectangle.Intersect(e.ClipRectangle, inRect) != Rectangle.Empty;

			// A control draws itself on the parent only when it is hidden, DrawInvisible is set,
			// and the parent's clip area overlaps the control's bounds.
			if (DrawInvisible && !Visible)
			{
				if (intersect)
				{
					GraphicsState state = e.Graphics.Save();
					// Shifts the origin to the control's location so PaintMethod can draw in
					// client coordinates. Save and Restore undo the shift before the parent does
					// its own drawing.
					e.Graphics.TranslateTransform(Left, Top);
					PaintMethod(e.Graphics, ClientRectangle);
					e.Graphics.Restore(state);
				}
			}
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			Invalidate();
			// Asks the parent to repaint so the drawing made by ParentPaint follows the control to
			// its new place.
			if (DrawInvisible && !Visible && prevParent != null)
			{
				prevParent.Refresh();
			}
			base.OnLocationChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if (DrawInvisible && !Visible && prevParent != null)
			{
				prevParent.Refresh();
			}
			base.OnSizeChanged (e);
		}

		/// <summary>
		/// Raises the inner box's events again on this control, so handlers attached to the outer
		/// control see edits, focus loss and keys.
		/// </summary>
		private void txt_TextChanged(object sender, EventArgs e)
		{
			OnTextChanged(e);
		}

		private void txt_LostFocus(object sender, EventArgs e)
		{
			OnLostFocus(e);
		}

		private void txt_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
		}


		#endregion
		#region Button

		/// <summary>
		/// For a 100x20 client area the button sits at (83,1) and is 16x18, inside the one-pixel
		/// border on the right, top and bottom.
		/// </summary>
		private Rectangle GetButtonRect()
		{
			Rectangle inRect = ClientRectangle;
			return new Rectangle(inRect.Width - 1 - 16, inRect.Top + 1, 16, inRect.Height - 2);
		}

		/// <summary>
		/// Works out hover and press from the pointer position. A press counts only while the left
		/// button is held over the button rectangle, and the control repaints only when one of the
		/// two flags changes.
		/// </summary>
		private void CheckMouseOnButton(Point pt)
		{
			var rect = GetButtonRect();
			var mouseOnButton = rect.Contains(pt);
			var mouseDown = (MouseButtons & MouseButtons.Left) != 0 && mouseOnButton;

			if (m_IsMouseDown != mouseDown || m_IsHovered != mouseOnButton)
			{
				m_IsMouseDown = mouseDown;
				m_IsHovered = mouseOnButton;
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (Enabled)
			{
				if (e.Button == MouseButtons.Left)
				{
					var rect = GetButtonRect();
					var mpt = new Point(e.X, e.Y);
					if (rect.Contains(mpt))
						CheckMouseOnButton(new Point(e.X, e.Y));

				}
				// Any left or right click, on the button or elsewhere, moves focus into the inner
				// box.
				Focus();
				txt.Focus();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_IsMouseDown)
			{
				// The event fires before the pressed flag is cleared and the button is repainted.
				if (OnButtonPressed != null)
					OnButtonPressed(this, e);
				m_IsMouseDown = false;
				Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			CheckMouseOnButton(new Point(e.X, e.Y));
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Leaving the control drops both states so the button does not stay highlighted.
			if (m_IsMouseDown || m_IsHovered)
			{
				m_IsMouseDown = false;
				m_IsHovered = false;
				Invalidate();
			}
		}

		/// <summary>
		/// Button state read by PaintMethod, kept up to date by CheckMouseOnButton, OnMouseUp and
		/// OnMouseLeave.
		/// </summary>
		private bool m_IsMouseDown = false;
		private bool m_IsHovered = false;

		#endregion
	}
}
