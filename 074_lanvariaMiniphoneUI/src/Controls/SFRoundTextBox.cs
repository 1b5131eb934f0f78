/*
 * Draws a text box with a rounded, bevelled frame over the base control's painting. OnPaint fills
 * the corners outside a rounded outline, then lays two one-pixel gradient rings whose colour order
 * flips between inner and outer, with shifted colours while the mouse hovers. Paths and brushes
 * come from a static cache shared by every instance, so equal-sized boxes reuse the same GDI+
 * objects.
 */
using System.Windows.Forms;
using System.Drawing;
using lanvaria.UI;
using lanvaria.UI.Components;
using lanvaria.UI.Classes;
using lanvaria.Miniphone.UI.Classes;
using System.Drawing.Drawing2D;
using System.Collections;

namespace lanvaria.Miniphone.UI.Controls
{
    public class SFRoundTextBox : OTextBox
    {
        public SFRoundTextBox()
            : base()
        {
            AutoSize = false;
            Size = new System.Drawing.Size(192, 21);
            // Goes through base because the override below only stores its value in m_BorderWidth
            // and never passes it on.
            base.BorderWidth = 0;

            Font = lanvaria.UI.Classes.CStatic.GetFont(12f);
        }

        private int m_BorderWidth;
        public override int BorderWidth
        {
            get
            {
                return m_BorderWidth;
            }
            set
            {
                m_BorderWidth = value;
            }
        }

        private Color m_BorderColorLight = Color.FromArgb(150, 180, 180, 180);
        public Color BorderColorLight
        {
            get
            {
                return m_BorderColorLight;
            }
            set
            {
                if (m_BorderColorLight != value)
                {
                    m_BorderColorLight = value;
                    this.Invalidate();
                }
            }
        }

        private Color m_BorderColorDark = Color.FromArgb(150, 80, 80, 80);
        public Color BorderColorDark
        {
            get
            {
                return m_BorderColorDark;
            }
            set
            {
                if (m_BorderColorDark != value)
                {
                    m_BorderColorDark = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Shared by all instances, keyed by strings built from the rectangle (plus colours for
        /// brushes); entries are never removed, so each distinct size and colour pair stays for the
        /// process lifetime.
        /// </summary>
        private static Hashtable grHash = new Hashtable();
        /// <summary>
        /// Builds the full rectangle plus a rounded outline one pixel inside it; under
        /// GraphicsPath's default alternate fill mode, filling this covers only the corner areas
        /// between the two.
        /// </summary>
        private static GraphicsPath GetPath1(RectangleF rect, float diameter)
        {
            string strKey = "GetPath1 " + rect.ToString();
            GraphicsPath pth = grHash[strKey] as GraphicsPath;
            if (pth == null)
            {
                pth = new GraphicsPath();

                rect.Offset(-0.5f, -0.5f);
                pth.AddRectangle(rect);

                rect.Inflate(-1, -1);
                pth.AddArc(rect.Left, rect.Top, diameter, diameter, -180, 90);

                pth.AddArc(rect.Right - diameter - 0, rect.Top - 0, diameter, diameter + 1, -90, 90);
                pth.AddArc(rect.Right - diameter - 1, rect.Bottom - diameter - 1, diameter + 1, diameter + 1, 0, 90);

                pth.AddArc(rect.Left - 0, rect.Bottom - diameter, diameter + 1, diameter, 90, 90);

                pth.CloseFigure();

                grHash[strKey] = pth;
            }
            return pth;
        }

        private static GraphicsPath GetPath2(RectangleF rect, float diameter, float inflatex, float inflatey)
        {
            // A non-zero inflate is applied first and the call repeats with zero, so the cache key
            // holds the final rectangle; a 192x21 client with -1,-1 is keyed as (1,1,190,19).
            if (inflatex != 0 || inflatey != 0)
            {
                rect.Inflate(inflatex, inflatey);
                return GetPath2(rect, diameter, 0, 0);
            }

            string strKey = "GetPath2 " + rect.ToString();
            GraphicsPath pth = grHash[strKey] as GraphicsPath;
            if (pth == null)
            {
                pth = new GraphicsPath();

                rect.Offset(-0.5f, -0.5f);
                pth.AddArc(rect.Left, rect.Top, diameter, diameter, -180, 90);

                pth.AddArc(rect.Right - diameter - 0, rect.Top - 0, diameter, diameter + 1, -90, 90);
                pth.AddArc(rect.Right - diameter - 1, rect.Bottom - diameter - 1, diameter + 1, diameter + 1, 0, 90);

                pth.AddArc(rect.Left - 0, rect.Bottom - diameter, diameter + 1, diameter, 90, 90);

                pth.CloseFigure();

                // The second outline is one pixel in and two smaller in diameter; with alternate
                // filling, the pair fills as a one-pixel ring rather than a solid shape.
                rect.Inflate(-1, -1);
                diameter -= 2;

                pth.AddArc(rect.Left, rect.Top, diameter, diameter, -180, 90);

                pth.AddArc(rect.Right - diameter - 0, rect.Top - 0, diameter, diameter + 1, -90, 90);
                pth.AddArc(rect.Right - diameter - 1, rect.Bottom - diameter - 1, diameter + 1, diameter + 1, 0, 90);

                pth.AddArc(rect.Left - 0, rect.Bottom - diameter, diameter + 1, diameter, 90, 90);

                pth.CloseFigure();

                grHash[strKey] = pth;
            }
            return pth;
        }

        /// <summary>
        /// Vertical gradient from color1 at the top to color2 at the bottom, cached per rectangle
        /// and colour pair, so hover and normal brushes are separate entries.
        /// </summary>
        private static LinearGradientBrush GetGradientBrush(RectangleF rect, Color color1, Color color2)
        {
            string strKey = "" + rect.ToString() + color1 + color2;
            LinearGradientBrush pth = grHash[strKey] as LinearGradientBrush;
            if (pth == null)
            {

                // Widened by half a pixel so the gradient bounds cover the half-pixel-shifted path
                // edges.
                rect.Inflate(0.5f, 0.5f);
                pth = new LinearGradientBrush(rect, color1, color2, LinearGradientMode.Vertical);

                grHash[strKey] = pth;
            }
            return pth;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            SFStatics.SetGraphicsMode(e.Graphics);
            // Hands the corner-only path from GetPath1 to FillBackground, so only the area outside
            // the rounded outline is affected.
            SFStatics.FillBackground(this, e.Graphics, GetPath1(this.ClientRectangle, 6));

            if (this.IsMouseHover)
            {
                // Inner ring, inset one pixel, runs light at the top to dark at the bottom; on
                // hover both colours are shifted through the CStatic helpers.
                e.Graphics.FillPath(GetGradientBrush(this.ClientRectangle, CStatic.ColorLight(m_BorderColorLight, 0.1f), CStatic.ColorDark(m_BorderColorDark, 0.4f)), GetPath2(this.ClientRectangle, 5, -1, -1));
            }
            else
            {
                e.Graphics.FillPath(GetGradientBrush(this.ClientRectangle, m_BorderColorLight, m_BorderColorDark), GetPath2(this.ClientRectangle, 5, -1, -1));
            }

            if (this.IsMouseHover)
            {
                // Outer ring at the client edge with the colours reversed, dark on top and light
                // below, so the two rings read as a bevel.
                e.Graphics.FillPath(GetGradientBrush(this.ClientRectangle, CStatic.ColorDark(m_BorderColorDark, 0.4f), CStatic.ColorLight(m_BorderColorLight, 0.1f)), GetPath2(this.ClientRectangle, 7, 0, 0));
            }
            else
            {
                e.Graphics.FillPath(GetGradientBrush(this.ClientRectangle, m_BorderColorDark, m_BorderColorLight), GetPath2(this.ClientRectangle, 7, 0, 0));
            }
        }
    }
}
