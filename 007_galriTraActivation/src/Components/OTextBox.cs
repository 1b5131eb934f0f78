/*
 * A custom-painted text field in which a borderless TextBox sits inside a one-pixel frame drawn by
 * the control itself. The frame uses BorderColor while enabled and the DisabledColor fill while
 * disabled. Most text-box settings pass straight through to the inner box, and its text changes,
 * focus loss and key presses are raised again on this control. A static font family and size
 * factor, set through SetLongFont, replace the family and scale the size of every later Font
 * assignment on any instance. While hidden with DrawInvisible set, the control paints its frame
 * directly on its parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Summary description for OTextBox.
	/// </summary>
	public class OTextBox : Control
	{

		#region Статический шрифт для японцев
		/// <summary>
		/// Shared by all instances. While the family is null, Font assignments are kept as given.
		/// </summary>
		private static FontFamily m_family = null;
		private static float m_sizecoef = 1;
		/// <summary>
		/// Affects only Font assignments made after the call, on every instance. A size factor of
		/// zero or below is stored as 1.
		/// </summary>
		public static void SetLongFont(FontFamily family, float sizecoef)
		{
			m_sizecoef = sizecoef > 0 ? sizecoef : 1;
			m_family = family;
		}
		[DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				// For example, after SetLongFont(family, 1.2f), assigning an 11-pixel font gives a
				// 13.2-pixel font in that family with the same style and unit.
				if (m_family != null && value != null)
				{
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
				}
				else
				{
					base.Font = value;
				}
			}
		}
		#endregion

		private int LeftMargin = 2;
		private int TopMargin = 2;
		private int RightMargin = 2;
		private int BottomMargin = 1;
		System.Windows.Forms.TextBox txt;
		private Color m_BorderColor = Color.Black;
		private Color m_DisabledColor = Color.FromArgb(240, 241, 245);
		public OTextBox()
		{
			txt = new System.Windows.Forms.TextBox();
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			this.Size = new Size(100, 20);
			BackColor = Color.White;
			txt.Text = Text;
			txt.BorderStyle = BorderStyle.None;
			// At the default 100x20 size the inner box sits at (3,3) and is 94x15: 100-2-2-2 wide
			// and 20-2-2-1 high.
			txt.Bounds = new Rectangle(1 + LeftMargin, 1 + TopMargin, Width - 2 - LeftMargin - RightMargin, Height - 2 - TopMargin - BottomMargin);
			txt.BackColor = BackColor;
			txt.Parent = this;
			txt.Visible = true;
			txt.TextChanged += new EventHandler(txt_TextChanged);
			txt.LostFocus += new EventHandler(txt_LostFocus);
			// Goes through the overridden Font setter, so a family already set by SetLongFont
			// applies to new instances as well.
			Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
			txt.KeyDown += new KeyEventHandler(txt_KeyDown);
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
			// Repeats the constructor's layout so the inner box keeps inside the frame at every
			// size.
			txt.Bounds = new Rectangle(1 + LeftMargin, 1 + TopMargin, Width - 2 - LeftMargin - RightMargin, Height - 2 - TopMargin - BottomMargin);
			Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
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
					// A null font falls back to CGraphicA.GetFont(8.25f) and does not go through
					// the SetLongFont substitution.
					txt.Font = CGraphicA.GetFont(8.25f);
				}
			}
		}
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			txt.Focus();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Hides the inner box while disabled so the DisabledColor fill covers the whole field.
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
				g.FillRectangle(b, new Rectangle(client.Left, client.Top, client.Width, client.Height));
				g.DrawRectangle(p, client.Left, client.Top, client.Width - 1, client.Height - 1);
				p.Dispose();
				b.Dispose();
			}
			else
			{
				b = new SolidBrush(DisabledColor);
				// The disabled border keeps its own RGB but takes the alpha of DisabledColor.
				p = new Pen(Color.FromArgb(DisabledColor.A, m_BorderColor));
				g.FillRectangle(b, new Rectangle(client.Left, client.Top, client.Width, client.Height));
				g.DrawRectangle(p, client.Left, client.Top, client.Width - 1, client.Height - 1);
				p.Dispose();
				b.Dispose();
			}
		}

		#region Плющка паренту

		bool m_DrawInvisible = false;

		private PaintEventHandler m_ParentPaintDelegate;
		/// <summary>
		/// Cached so the same delegate instance is added to a parent and later removed from it.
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

			if (DrawInvisible && !Visible)
			{
				if (intersect)
				{
					// Passes the control's bounds in parent coordinates, so the frame is drawn
					// where the control sits on the parent without moving the origin.
					PaintMethod(e.Graphics, inRect);
				}
			}
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			Invalidate();
			// Asks the parent to repaint so the frame drawn by ParentPaint follows the control to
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
	}
}
