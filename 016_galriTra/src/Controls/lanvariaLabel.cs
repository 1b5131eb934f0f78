/*
 * Paints a label in one of two ways. Normally it uses the standard Label painting; when NoWrap is
 * set, it makes a single DrawString call with a StringFormat from ClientStatic chosen by
 * TextAlign. The font family and size factor stored by SetLongFont are static, so every instance
 * shares them, and they rewrite each font assigned through Font. The constructor already assigns a
 * font, so SetLongFont must run before construction to affect it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Label with optional single-line drawing.
	/// </summary>
	public class lanvariaLabel : System.Windows.Forms.Label
	{
		/// <summary>
		/// Shared by all instances; while null, the Font setter passes fonts through unchanged.
		/// </summary>
		private static System.Drawing.FontFamily m_family = null;
		private static float m_sizecoef = 1;
		private bool m_NoWrap;
		private TextRenderingHint m_TextRendering = CGraphic.TextRenderingHint;

		public lanvariaLabel()
		{
      this.SetStyle(ControlStyles.UserPaint |
        ControlStyles.Selectable |
        ControlStyles.UserMouse |
        ControlStyles.AllPaintingInWmPaint |
        ControlStyles.DoubleBuffer, true);

			// Assigning through the overridden setter means an active long font also applies to
			// the initial font.
			Font = CGraphic.UpdateFont (Font, CGraphic.DefaultFontSize);
		}

		/// <summary>
		/// Set long line font, call before creating object
		/// </summary>
		/// <param name="family"></param>
		public static void SetLongFont (System.Drawing.FontFamily family, float sizecoef)
		{
      // A zero or negative factor falls back to 1, so scaled sizes stay positive.
      m_sizecoef = sizecoef > 0 ? sizecoef : 1;
			m_family = family;
		}

		/// <summary>
		/// Default font
		/// </summary>
    [DefaultValue (typeof (System.Drawing.Font), "Microsoft Sans Serif, 11px")]
		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				if (m_family != null && value != null)
				{
					// A font derived from the current one already carries the scaled size.
					bool scaled = value.FontFamily.Name == m_family.Name && value.Size == base.Font.Size && value.Unit == base.Font.Unit;
					// Example: with a factor of 1.2 and a current size of 12px, assigning a 10px
					// font gives 12px, while assigning the same-family 12px font keeps 12px
					// instead of growing to 14.4px.
					base.Font = new Font (m_family, scaled ? value.Size : m_sizecoef*value.Size, value.Style, value.Unit);
				}
				else
				{
					base.Font = value;
				}
			}
		}

		protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
		{
			// The hint is set before either branch, so it affects base painting too. Changes to
			// TextRendering or NoWrap show only on the next repaint, since their setters do not
			// invalidate.
			e.Graphics.TextRenderingHint = m_TextRendering;
			if (m_NoWrap)
			{
				// Top-left is the fallback when TextAlign matches no case below.
				StringFormat sf = ClientStatic.SF_NearNear_dots;

				switch (TextAlign)
				{
					case ContentAlignment.TopLeft:
						sf = ClientStatic.SF_NearNear_dots;
						break;
					case ContentAlignment.TopCenter:
						sf = ClientStatic.SF_CenterNear_dots;
						break;
					case ContentAlignment.TopRight:
						sf = ClientStatic.SF_FarNear_dots;
						break;
					case ContentAlignment.MiddleLeft:
						sf = ClientStatic.SF_NearCenter_dots;
						break;
					case ContentAlignment.MiddleCenter:
						sf = ClientStatic.SF_CenterCenter_dots;
						break;
					case ContentAlignment.MiddleRight:
						sf = ClientStatic.SF_FarCenter_dots;
						break;
					case ContentAlignment.BottomLeft:
						sf = ClientStatic.SF_NearFar_dots;
						break;
					case ContentAlignment.BottomCenter:
						sf = ClientStatic.SF_CenterFar_dots;
						break;
					case ContentAlignment.BottomRight:
						sf = ClientStatic.SF_FarFar_dots;
						break;
				}
				Brush b = new SolidBrush (ForeColor);
				e.Graphics.DrawString (this.Text, this.Font, b, this.ClientRectangle, sf);
				b.Dispose ();
			}
			else
			{
				// все-таки некоторые лэйблы оказываются забанены
				if (!Enabled)
				{
					// Disabled text is drawn in ForeColor across the whole client area instead of
					// using the base class's disabled look.
					Brush b = new SolidBrush (ForeColor);
					e.Graphics.DrawString (this.Text, this.Font, b, this.ClientRectangle);
					b.Dispose ();
				}
				else
				{
					base.OnPaint (e);
				}
			}
		}
    [DefaultValue (TextRenderingHint.ClearTypeGridFit)]
    [Category ("Appearance")]
		public TextRenderingHint TextRendering
		{
			get
			{
				return m_TextRendering;
			}
			set
			{
				m_TextRendering = value;
			}
		}

    [Category ("Appearance")]
		[DefaultValue (false)]
		public bool NoWrap
		{
			get
			{
				return m_NoWrap;
			}
			set
			{
				m_NoWrap = value;
			}
		}
	}
}
