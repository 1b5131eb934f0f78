/*
 * Holds the text, colors, target rectangle and font used to draw text with links, and answers hit
 * tests against each link's recorded rectangles. Setting Font recomputes the pixel size, line
 * height and top margin derived from it, and IsLink checks the stored links in list order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		public partial class LinkText: IDisposable
		{
			//Win32 for GDI
			[DllImport("gdi32.dll")]
			private static extern int SetBkMode(nint hdc, int iBkMode);

			public Graphics Graphics;
			public nint Hdc = System.IntPtr.Zero;
			public bool HTMLOnly = false;

			private float m_LineHeight;
			private float m_TopMargin;
			private float m_FontSizeInPixels;
			private Font m_Font;

			public Font Font
			{
				get
				{
					return m_Font;
				}

				set
				{
					// Reference comparison means reassigning the same Font object skips
					// recomputation.
					if (m_Font == value)
					{
						return;
					}

					m_Font = value;
					SetFontVars();
				}
			}

			private void SetFontVars() 
			{
				// Points are scaled by 11/8.25, line height is 1.15 times that, and the margin is
				// a tenth of it; e.g. 8.25pt gives 11 px, line height 12.65, margin 1.265.
				m_FontSizeInPixels = m_Font.SizeInPoints*11/8.25f;
				m_LineHeight = m_FontSizeInPixels*1.15f;
				m_TopMargin = m_LineHeight/10;
			}

			public string Text = "";
			public Color ColorDefaultText = Color.Black;
			public Color ColorDefaultLink = Color.DarkBlue;
			public Rectangle Rectangle = new Rectangle(20,20,260,400);

			private bool m_AllowDraw = true;

			//list of link info
			private ArrayList Links = new ArrayList();

			public LinkText()
			{
			}

			/// <summary>
			/// Returns true and the link's href and title if the point lies on a link
			/// </summary>
			public bool IsLink(int x, int y, ref string href, ref string title)
			{
				// Both outputs are cleared first, so a miss returns empty strings; where
				// rectangles overlap, the earlier link in the list wins.
				href = "";
				title = "";

				//loop through all the links
				for(int i = 0; i < Links.Count; i++)
				{
					Link l = Links[i] as Link;
					
					for(int j = 0; j < l.Rectangles.Count; j++)
					{
						if (((RectangleF)l.Rectangles[j]).Contains(x, y)) 
						{
							href = l.Href;
							title = l.Title;
							return true;
						}
					}
				}
				return false;
			}
		}
	}
}
