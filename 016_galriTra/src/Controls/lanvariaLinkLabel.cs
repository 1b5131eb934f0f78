/*
 * A LinkLabel that, when NoWrap is set, replaces the base link painting with one DrawString call
 * in ForeColor, using a ClientStatic StringFormat chosen by TextAlign. Otherwise it defers to
 * LinkLabel, with the TextRendering hint applied to the Graphics on both paths.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace galriTra.Controls
{
		/// <summary>
		/// Link label with optional single-line drawing.
		/// </summary>
		public class lanvariaLinkLabel : System.Windows.Forms.LinkLabel
		{
				private bool m_NoWrap;
				private TextRenderingHint m_TextRendering = CGraphic.TextRenderingHint;

				public lanvariaLinkLabel ()
				{
						this.SetStyle(ControlStyles.UserPaint |
								ControlStyles.Selectable |
								ControlStyles.UserMouse |
								ControlStyles.AllPaintingInWmPaint |
								ControlStyles.DoubleBuffer, true);

						// The result is assigned as is, because this class has no long-font
						// scaling in its Font property.
						this.Font = CGraphic.UpdateFont (this.Font, CGraphic.DefaultFontSize);
				}

				protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
				{
						e.Graphics.TextRenderingHint = m_TextRendering;
						// In this mode the whole Text, links included, is drawn in ForeColor, so
						// the base class's link colors are not shown.
						if (m_NoWrap)
						{
								// Top-left is the fallback when TextAlign matches no case below.
								StringFormat sf = ClientStatic.SF_NearNear_dots;

								switch (this.TextAlign)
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
								base.OnPaint (e);
						}
				}
        [Category("Appearance")]
				[DefaultValue (TextRenderingHint.ClearTypeGridFit)]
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
						// The setter does not invalidate, so the new mode appears at the next
						// repaint.
						set
						{
								m_NoWrap = value;
						}
				}
		}
}
