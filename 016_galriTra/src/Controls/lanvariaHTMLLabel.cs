using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using galriTra;

namespace galriTra.Controls
{
		/// <summary>
		/// Link label
		/// </summary>
		public class lanvariaHTMLLabel : System.Windows.Forms.UserControl
		{
				#region Nested
				/// <summary>
				/// Link click event handler type
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="e"></param>
				public delegate void LinkClickHandler (object sender, LinkEventArgs e);
				#region LinkEventargs
				/// <summary>
				/// Link click event arguments
				/// </summary>
				public class LinkEventArgs
				{
						/// <summary>
						/// Click point X
						/// </summary>
						public int X;
						/// <summary>
						/// Click point Y
						/// </summary>
						public int Y;
						/// <summary>
						/// Link URL
						/// </summary>
						public string Href = "";
						/// <summary>
						/// Link title
						/// </summary>
						public string Title = "";
				}
				#endregion				
				#endregion
				#region Fields
				private Container components;
				private System.Windows.Forms.ToolTip hint;
				event LinkClickHandler dv;
				private CGraphic.LinkText lt = new CGraphic.LinkText ();

				string hintTitle = "";
				bool m_AutoHeight;

				private static System.Drawing.FontFamily m_family = null;
				private static float m_sizecoef = 1;
				#endregion

				/// <summary>
				/// Link click event
				/// </summary>
				public event LinkClickHandler LinkClick
				{
						add
						{
								// Handlers are kept in dv. OnClick calls it only when it is
								// non-null and the click hits a link.
								this.dv = (LinkClickHandler)Delegate.Combine(this.dv, value);
						}
						remove
						{
								this.dv = (LinkClickHandler)Delegate.Remove(this.dv, value);
						}
				}

				/// <summary>
				/// Link label
				/// </summary>
				public lanvariaHTMLLabel ()
				{
						// This call is required by the Windows.Forms Designer.
						InitializeComponent ();

						// Assigned through the Font override, so a family set earlier by
						// SetLongFont replaces this one. Must come before lt.Font is assigned
						// below.
						this.Font = new Font ("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            this.TabStop = false;
            // All drawing goes through OnPaint and the lt renderer. Double buffering avoids
            // flicker on resize.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

						lt.HTMLOnly = true;
						lt.Font = this.Font;
						// A short delay so the link title tip appears almost as soon as the
						// pointer reaches the link.
						this.hint.InitialDelay = 50;
				}

				/// <summary>
				/// Clean up any resources being used
				/// </summary>
				protected override void Dispose (bool disposing)
				{
						if (disposing)
						{
								if (components != null) 
								{
										components.Dispose ();
								}
						}
						base.Dispose (disposing);
				}

				#region Component Designer generated code
				/// <summary>
				/// Required method for Designer support - do not modify 
				/// the contents of this method with the code editor.
				/// </summary>
				private void InitializeComponent ()
				{
						this.components = new System.ComponentModel.Container();
						this.hint = new System.Windows.Forms.ToolTip(this.components);
						// 
						// lanvariaHTMLLabel
						// 
						this.Name = "lanvariaHTMLLabel";
						this.Size = new System.Drawing.Size(272, 96);
				}
				#endregion
	
				/// <summary>
				/// Link caption
				/// </summary>
				[Browsable (true)]
	      [DesignerSerializationVisibilityAttribute (DesignerSerializationVisibility.Visible)]
				public override string Text
				{
						get
						{
								return base.Text;
						}
						set
						{
								// Setting Height below raises OnResize, which refits lt.Rectangle
								// before the repaint.
								base.Text = value;
								lt.Text = value;

								// The cast truncates, while RealHeight rounds up. A text height of
								// 30.4 gives Height 30 and RealHeight 31.
								if (m_AutoHeight) Height = (int) lt.TextHeight ();

								Invalidate ();
						}
				}

				/// <summary>
				/// Set long line font, call before creating object
				/// </summary>
				/// <param name="family"></param>
				public static void SetLongFont (System.Drawing.FontFamily family, float sizecoef)
				{
						// Zero or negative coefficients fall back to 1. This is static and shared
						// by every instance, so it affects only fonts assigned after the call.
						m_sizecoef = sizecoef > 0 ? sizecoef : 1;
						m_family = family;
				}

				/// <summary>
				/// Font of object
				/// </summary>
	      [DesignerSerializationVisibilityAttribute (DesignerSerializationVisibility.Visible)]
        [DefaultValue (typeof (System.Drawing.Font), "Microsoft Sans Serif, 11px")]
				[Browsable (true)]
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
										// Keeps size, style and unit, scaled by the coefficient.
										// An 11px font with coef 1.2 becomes 13.2px in m_family.
										base.Font = new Font (m_family, m_sizecoef * value.Size, value.Style, value.Unit);
								}
								else
								{
										base.Font = value;
								}
								lt.Font = base.Font;
								Invalidate ();
						}
				}

				/// <summary>
				/// Control can change its height to fit text
				/// </summary>
				public bool AutoHeight
				{
					get
					{
						return m_AutoHeight;
					}
					set
					{
						// Turning AutoHeight off keeps the current height; only turning it on
						// refits to the text.
						if (m_AutoHeight == value) return;
						m_AutoHeight = value;
						if (m_AutoHeight) Height = (int) lt.TextHeight ();
						if (m_AutoHeight) Invalidate ();
					}
				}
				
				/// <summary>
				/// Text color
				/// </summary>
				public override Color ForeColor
				{
						get
						{
								return base.ForeColor;
						}
						set
						{
								base.ForeColor = value;
								lt.ColorDefaultText = value;
								Invalidate ();
						}
				}
				/// <summary>
				/// Default color of links - overridden by colors in tags
				/// </summary>
				[Category ("Appearance")]
				public Color LinkColor
				{
						get
						{
								return lt.ColorDefaultLink;
						}
						set
						{
								lt.ColorDefaultLink = value;
								Invalidate ();
						}
				}
				/// <summary>
				/// Real height of label in screen pixels
				/// </summary>
				public int RealHeight
				{
						get
						{
								return (int) Math.Ceiling (lt.TextHeight ());
						}
				}
				
				/// <summary>
				/// Resize event
				/// </summary>
				/// <param name="e"></param>
				protected override void OnResize(EventArgs e)
				{
						base.OnResize(e);
						// Leaves a 1-pixel margin on each side. At 272x96 the text area is
						// (1,1,270,94).
						lt.Rectangle = new Rectangle (1, 1, Width - 2, Height - 2);
				}

				/// <summary>
				/// Paint event
				/// </summary>
				/// <param name="e"></param>
				protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
				{
						// The Graphics is valid only during this paint, so lt holds it only for
						// the Draw call.
						lt.Graphics = e.Graphics;
						// Errors from Draw are swallowed so painting continues, and the Graphics
						// is still cleared below.
						try
						{
								lt.Draw ();
						}
						catch
						{}

						lt.Graphics = null;
				}

				/// <summary>
				/// Display hint when mouse over link
				/// </summary>
				/// <param name="e"></param>
				protected override void OnMouseMove (System.Windows.Forms.MouseEventArgs e)
				{
						base.OnMouseMove (e);
						string href = "", title = "";
						if (lt.IsLink (e.X, e.Y, ref href, ref title))
						{
								// The tip is reset only when the title changes, not on every move.
								// A link with an empty title still gets the hand cursor.
								if (title != "" && hintTitle != title)
								{
										hintTitle = title;
										hint.SetToolTip (this, title);
										hint.Active = true;
								}
								ClientStatic.CursorSetToControl (System.Windows.Forms.Cursors.Hand, this);
						}
						else
						{
								// Clearing hintTitle lets the same link's tip show again when the
								// pointer returns.
								hintTitle = "";
								hint.Active = false;
								ClientStatic.CursorClearToControl (this);
						}
				}
				/// <summary>
				/// Send click event
				/// </summary>
				/// <param name="e"></param>
				protected override void OnClick (EventArgs e)
				{
						base.OnClick (e);
						string href = "", title = "";
						// Click args carry no position, so the cursor is mapped into client
						// coordinates.
						Point pnt = PointToClient (Cursor.Position);
						if (lt.IsLink (pnt.X, pnt.Y, ref href, ref title))
						{
								// Hides the tip on click; the cleared title lets it reappear on
								// the next move.
								hintTitle = "";
								hint.Active = false;

								if (dv != null)
								{
										LinkEventArgs ev = new LinkEventArgs();
										ev.X = pnt.X;
										ev.Y = pnt.Y;
										ev.Href = href;
										ev.Title = title;

										dv (this, ev);
								}
						}
				}
		}
}
