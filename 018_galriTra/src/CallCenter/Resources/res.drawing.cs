/*
 * Draws the small graphics of a resource panel with GDI+: charge squares with captions, percent
 * progress bars, a colour-graded charge bar, header and column text, and a two-line task cell that
 * ends in either a progress bar or a row of queue squares. Every drawing method is static on
 * CResourceDrawing and shares one palette, one base font and one border pen. InitColors swaps the
 * default palette for the client colours and creates the border pen, so it must run before any
 * method that outlines a rectangle. Fill shades come from blending a base colour toward white
 * according to a 0–100 value.
 */
using System;
using System.Linq;
using System.Drawing;
using lanvaria.Objects;

namespace galriTra.CallCenter.Resources
{
    /// <summary>
    /// Holder of two Guids; the parameterless constructor leaves both as Guid.Empty.
    /// </summary>
    public class CDragResourceHelper
    {
        public Guid Id;
        public Guid SourceId;
        public CDragResourceHelper() { }
        public CDragResourceHelper(Guid id, Guid srcid)
        {
            Id = id;
            SourceId = srcid;
        }
    }
    public class CResourceDrawing
    {
        /// <summary>
        /// Default palette, used until InitColors replaces it. Color is a value type, so the
        /// aliases below copy these values once, which is why InitColors reassigns them as well.
        /// </summary>
        public static Color c_Green = Color.FromArgb(170, 213, 106);
        public static Color c_Blue = Color.FromArgb(78, 156, 205);
        public static Color c_Red = Color.FromArgb(236, 100, 105);
        public static Color c_Yellow = Color.FromArgb(199, 195, 132);

        public static Color c_Queue = c_Red;

        public static Color c_OperatorFill = Color.FromArgb(170, 213, 106);
        public static Color c_LineFill = Color.FromArgb(78, 156, 205);

        /// <summary>
        /// Base colours for the high, middle and low bands of GetColorCharge.
        /// </summary>
        private static Color m_HighColor = c_Red;
        private static Color m_MiddleColor = c_Green;
        private static Color m_LowColor = c_Yellow;

        private static Color c_SqBorder = Color.FromArgb(180, 180, 180);

        /// <summary>
        /// Fixed colour group, used as the index into the ClientColors arrays in DrawTaskText.
        /// </summary>
        private static Controls.EColorGroup m_ColorGroup = Controls.EColorGroup.cgCommon;

        /// <summary>
        /// Stays null until InitColors runs, and every outline drawn here uses it.
        /// </summary>
        static Pen m_BorderPen = null;

        /// <summary>
        /// Band limits in percent: a charge at or above 80 counts as high, at or below 20 as low.
        /// </summary>
        static int m_HighLevel = 80;
        static int m_LowLevel = 20;

        /// <summary>
        /// Private constructor, so the class is used only through its static members.
        /// </summary>
        private CResourceDrawing() { }

        public static void InitColors()
        {
            c_Green = ClientColors.c_ResourcesGreen;
            c_Blue = ClientColors.c_ResourcesBlue;
            c_Red = ClientColors.c_ResourcesRed;
            c_Yellow = ClientColors.c_ResourcesYellow;

            c_Queue = ClientColors.c_ResourcesQueue;

            c_OperatorFill = ClientColors.c_ResourcesOpersInner;
            c_LineFill = ClientColors.c_ResourcesLinesInner;

            m_HighColor = c_Red;
            m_MiddleColor = c_Green;
            m_LowColor = c_Yellow;

            c_SqBorder = ClientColors.c_ResourceSquareBorderT;

            // An existing pen is recoloured rather than replaced, so repeated calls keep a single
            // pen.
            if (m_BorderPen != null)
                m_BorderPen.Color = c_SqBorder;
            else m_BorderPen = new Pen(c_SqBorder);
        }

        /// <summary>
        /// Shared font instance; GetBaseFont hands out this same object, and the drawing methods
        /// never dispose it.
        /// </summary>
        static Font BaseFont = Controls.CGraphic.GetFont(8.25f);
        public static Font GetBaseFont()
        {
            return BaseFont;
        }

        /// <summary>
        /// Blends each channel toward white by 0.75 × (1 − percent/100): 100 gives the base colour,
        /// 0 gives three quarters of the way to white. Example: R = 78, percent 40 gives 78 + 177 ×
        /// 0.75 × 0.6 = 157.65, truncated to 157.
        /// </summary>
        static Color GetLighterColor075(Color basecolor, double val)
        {
            double lp = 0.75;

            double percent = val;

            // A value outside 0–100 is logged and treated as 50 instead of producing an
            // out-of-range channel.
            if (percent > 100 || percent < 0)
            {
                ClientStatic.Log(String.Format("Wrong percent value: {0} -> 50", percent));
                percent = 50;
            }

            int nar = (int)(basecolor.R + (255 - basecolor.R) * lp * (1d - percent / 100d));
            int nag = (int)(basecolor.G + (255 - basecolor.G) * lp * (1d - percent / 100d));
            int nab = (int)(basecolor.B + (255 - basecolor.B) * lp * (1d - percent / 100d));

            // Keeps each channel inside the 0–255 range that Color.FromArgb accepts.
            nar = Math.Min(Math.Max(nar, 0), 255);
            nag = Math.Min(Math.Max(nag, 0), 255);
            nab = Math.Min(Math.Max(nab, 0), 255);

            return Color.FromArgb(nar, nag, nab);
        }
        /// <summary>
        /// Same blend with factor 0.5, so the lightest result is halfway to white.
        /// </summary>
        static Color GetLighterColor05(Color basecolor, double val)
        {
            double lp = 0.50;

            double percent = val;

            if (percent > 100 || percent < 0)
            {
                ClientStatic.Log(String.Format("Wrong percent value: {0} -> 50", percent));
                percent = 50;
            }

            int nar = (int)(basecolor.R + (255 - basecolor.R) * lp * (1d - percent / 100d));
            int nag = (int)(basecolor.G + (255 - basecolor.G) * lp * (1d - percent / 100d));
            int nab = (int)(basecolor.B + (255 - basecolor.B) * lp * (1d - percent / 100d));

            nar = Math.Min(Math.Max(nar, 0), 255);
            nag = Math.Min(Math.Max(nag, 0), 255);
            nab = Math.Min(Math.Max(nab, 0), 255);

            return Color.FromArgb(nar, nag, nab);
        }


        /// <summary>
        /// Picks a band colour and rescales the charge to 0–100 within that band, so the colour
        /// deepens toward the band's top. Example: 90 gives 100 × 10/20 = 50 on the high colour, 10
        /// gives 50 on the low colour, and 50 gives 100 × 30/60 = 50 on the middle colour. A charge
        /// above 100 or below 0 rescales out of range and falls back to 50.
        /// </summary>
        static Color GetColorCharge(double charge)
        {
            if (charge >= m_HighLevel)
                return GetLighterColor05(m_HighColor, 100d * (charge - m_HighLevel) / (100 - m_HighLevel));

            if (charge <= m_LowLevel)
                return GetLighterColor05(m_LowColor, 100d * charge / m_LowLevel);


            return GetLighterColor05(m_MiddleColor, 100d * (charge - m_LowLevel) / (m_HighLevel - m_LowLevel));
        }

        /// <summary>
        /// Draws a square filled from the bottom in proportion to charge, outlines it, and writes
        /// the name to its right, shortened with dots when too long.
        /// </summary>
        public static void DrawSquareText(Graphics g, Color basecolor, Point topleft, int width, int rectsize, double charge, string name)
        {
            int left_space = 8;
            int right_space = 4;

            int x = topleft.X + left_space;
            int y = topleft.Y;

            // A negative charge skips the fill, leaving only the outline and the name.
            if (charge >= 0)
            {

                Brush mb = new SolidBrush(GetLighterColor075(basecolor, charge));

                // The cast applies to charge alone before integer division. Example: 37.9 with
                // rectsize 16 gives 37 × 16 / 100 = 5 pixels.
                int cy = (int)charge * rectsize / 100;

                // Adds one pixel to small fills so that even a zero charge shows a 1-pixel strip.
                if (cy < 3) cy++;

                Rectangle rect1 = new Rectangle(x, y + rectsize - cy, rectsize, cy);

                g.FillRectangle(mb, rect1);

                mb.Dispose();

            }
            Rectangle rect = new Rectangle(x, y, rectsize, rectsize);

            g.DrawRectangle(m_BorderPen, rect);

            int left_right_space = 4;

            // The caption gets whatever is left of width after the 8 px left margin, the square, a
            // 4 px gap and a 4 px right margin.
            Rectangle rect3 = new Rectangle(x + rectsize + left_right_space, y + 1, width - left_space - right_space - left_right_space - rectsize, rectsize - 1);

            Font ft2 = Controls.CGraphic.GetFont(8.25f);

            g.DrawString(name, ft2, Brushes.Black, rect3, ClientStatic.SF_NearCenter_dots);

            ft2.Dispose();
        }

        /// <summary>
        /// Same square as DrawSquareText, with a caller-chosen left offset and no skip for negative
        /// charge, followed by text1 in black and text2 in grey parentheses.
        /// </summary>
        public static void DrawSquareText2(Graphics g, Color basecolor, Point topleft, int offs, int width, int rectsize, double charge, string text1, string text2)
        {

            int left_space = offs;
            int right_space = 4;

            int x = topleft.X + left_space;
            int y = topleft.Y;

            Brush mb = new SolidBrush(GetLighterColor075(basecolor, charge));

            int cy = (int)charge * rectsize / 100;

            if (cy < 3) cy++;

            Rectangle rect1 = new Rectangle(x, y + rectsize - cy, rectsize, cy);

            g.FillRectangle(mb, rect1);

            mb.Dispose();

            Rectangle rect = new Rectangle(x, y, rectsize, rectsize);

            g.DrawRectangle(m_BorderPen, rect);

            int left_right_space = 4;

            Rectangle rect3 = new Rectangle(x + rectsize + left_right_space, y + 1, width - left_space - right_space - left_right_space - rectsize, rectsize - 1);

            Font ft2 = Controls.CGraphic.GetFont(8.25f);

            // text1 is measured so that the grey suffix can start at its measured right edge.
            SizeF sz2 = g.MeasureString(text1, ft2, width - left_space - right_space - left_right_space - rectsize, ClientStatic.SF_NearCenter_dots);

            g.DrawString(text1, ft2, Brushes.Black, rect3, ClientStatic.SF_NearCenter_dots);

            ft2.Dispose();

            Rectangle rect4 = new Rectangle(x + rectsize + left_right_space + (int)Math.Ceiling(sz2.Width), y + 1, width - left_space - right_space - left_right_space - rectsize, rectsize - 1);

            Font ft3 = Controls.CGraphic.GetFont(8.25f);

            String extr = " (" + text2 + ")";

            // The suffix is drawn only when that rectangle is wider than 20 pixels.
            if (rect4.Width > 20)
                g.DrawString(extr, ft3, Brushes.Gray, rect4, ClientStatic.SF_NearCenter_dots);

            ft3.Dispose();
        }

        /// <summary>
        /// Draws a 10 px high bar centred vertically in height, filled in proportion to val, with
        /// the whole percent written after it in basecolor.
        /// </summary>
        public static void DrawProgress(Graphics g, Color basecolor, Point topleft, int offs, int width, int height, double val)
        {
            int hgt = 10;

            int x = topleft.X + offs;
            int y = topleft.Y + (height - hgt) / 2;

            // 40 px on the right are kept for the percent label, and 2 px more as a margin.
            int fullwidth = width - offs - 2 - 40;

            Brush mb = new SolidBrush(GetLighterColor075(basecolor, val));

            // Example: val 62.8 with fullwidth 150 gives 62 × 150 / 100 = 93 pixels.
            Rectangle rect1 = new Rectangle(x, y, (int)val * fullwidth / 100, hgt);

            g.FillRectangle(mb, rect1);

            mb.Dispose();

            Rectangle rect2 = new Rectangle(x, y, fullwidth, hgt);
            g.DrawRectangle(m_BorderPen, rect2);

            String extr="" + (int)val + "%";

            SizeF sz2 = g.MeasureString(extr, BaseFont, 40);

            Rectangle rect3 = new Rectangle(x + fullwidth + 4, y - 1, (int)sz2.Width + 1, (int)sz2.Height + 1);

            Brush mb2 = new SolidBrush(basecolor);
            g.DrawString(extr, BaseFont, mb2, rect3);

            mb2.Dispose();
        }

        /// <summary>
        /// Draws a size × size square filled from the bottom, coloured by charge band and labelled
        /// with the rounded percent.
        /// </summary>
        public static void DrawChargeBar(Graphics g, Point pt, int size, double chargeval, float fontsize)
        {
            int y = pt.Y;
            int x = pt.X;
            int hgt = size;

            // The colour uses the unclamped value, while the fill height and the label use the
            // clamped one.
            Brush mb = new SolidBrush(GetColorCharge(chargeval));

            double cargeval_n = Math.Min(Math.Max(0, chargeval), 100);

            int dw = (int)Math.Round(hgt * cargeval_n / 100, 0);

            // Small fills get one extra pixel so they stay visible.
            if (dw < 3) dw++;

            Rectangle rect1 = new Rectangle(x, y + hgt - dw, hgt, dw);

            g.FillRectangle(mb, rect1);

            mb.Dispose();

            Brush ib = Brushes.White;

            // At 50% or more, the label is white and centred on the filled part; below that, it is
            // grey and centred on the empty part above it. Example: size 26 and charge 30 give a
            // fill of round(7.8) = 8, so the label sits in the top 18 pixels.
            if (cargeval_n < 50)
            {
                rect1 = new Rectangle(x, y, hgt, hgt - dw);
                ib = Brushes.Gray;
            }

            String strcharge = "" + (int)Math.Round(cargeval_n, 0) + "%";

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            Font ftchrg = Controls.CGraphic.GetFont(fontsize);
            g.DrawString(strcharge, ftchrg, ib, rect1, sf);
            sf.Dispose();
            ftchrg.Dispose();

            Rectangle rect2 = new Rectangle(x, y, hgt, hgt);
            g.DrawRectangle(m_BorderPen, rect2);
        }

        /// <summary>
        /// Writes underlined text in a 22 px high row, indented by offs on both sides.
        /// </summary>
        public static void DrawHeaderText(Graphics g, Point topleft, int offs, int width, string text)
        {
            int y = topleft.Y;
            int x = topleft.X + offs;

            int left_right_space = 0;

            Rectangle rectname = new Rectangle(x + left_right_space, y, width - offs * 2 - left_right_space, 22);

            Font ft2 = new Font(BaseFont, FontStyle.Underline);
            g.DrawString(text, ft2, Brushes.Black, rectname, ClientStatic.SF_NearCenter_dots);

            ft2.Dispose();
        }

        public static void DrawMainColumnText(Graphics g, Point topleft, int offs, int rectsize, int width, string text)
        {
            int y = topleft.Y;
            int x = topleft.X + offs;

            int left_right_space = 0;

            Rectangle rectname = new Rectangle(x + left_right_space, y, width - offs * 2 - left_right_space, rectsize);
            g.DrawString(text, BaseFont, Brushes.Black, rectname, ClientStatic.SF_NearCenter_dots);
        }

        /// <summary>
        /// Draws a task cell: an optional charge bar on the left, the project line in black, the
        /// task line in grey, and then either a progress bar for done or a row of queue squares.
        /// </summary>
        public static void DrawTaskText(Graphics g, Point topleft, int offs, string project, string task, int done, int queue, bool isoutput, int width, bool drawcharge, double charge)
        {
            int y = topleft.Y;
            int x = topleft.X + offs;

            int left_right_space = 0;

            if (drawcharge)
            {
                int size = 22 + 4;
                DrawChargeBar(g, new Point(x, y), size, charge, 7f);
                // The text is shifted past the 26 px bar plus a 4 px gap.
                left_right_space = size + 4;
            }

            // The sample contains tall and descending letters, so its measured height covers a
            // full text line.
            SizeF sz1 = g.MeasureString("JgpyI", BaseFont, width - offs * 2 - left_right_space);

            Rectangle rectname = new Rectangle(x + left_right_space, y, width - offs * 2 - left_right_space, (int)sz1.Height + 1);
            g.DrawString(project, BaseFont, Brushes.Black, rectname, ClientStatic.SF_NearNear_dots);
            y += (int)sz1.Height + 1;

            SizeF sz2 = g.MeasureString("JgpyI", BaseFont, width - offs * 2 - left_right_space);

            Rectangle recttask = new Rectangle(x + left_right_space, y, width - offs * 2 - left_right_space, (int)sz2.Height + 1);
            g.DrawString(task, BaseFont, Brushes.Gray, recttask, ClientStatic.SF_NearNear_dots);
            y += (int)sz2.Height + 1 + 3;

            Brush mb;

            // As in DrawProgress, 40 px are kept for the percent label.
            int pw = width - offs - 2 - 40;

            int qsz = 10;
            String text;

            if (isoutput)
            {
                // Without a charge bar the progress bar moves 2 px to the right.
                int wshift = (drawcharge) ? 0 : 2;

                mb = new SolidBrush(GetLighterColor075(ClientColors.c_MainColor[(int)m_ColorGroup], done));

                Rectangle rect1 = new Rectangle(x + wshift, y, done * pw / 100, qsz);
                g.FillRectangle(mb, rect1);
                mb.Dispose();

                Rectangle rect2 = new Rectangle(x + wshift, y, pw, qsz);
                g.DrawRectangle(m_BorderPen, rect2);

                text = "" + done + "%";

                SizeF sz3 = g.MeasureString(text, BaseFont, 40);

                Rectangle rect3 = new Rectangle(x + wshift + pw + 4, y - 1, (int)sz3.Width + 1, (int)sz3.Height + 1);

                mb = new SolidBrush(ClientColors.c_MainColor[(int)m_ColorGroup]);

                g.DrawString(text, BaseFont, mb, rect3);
                mb.Dispose();

                y += rect3.Height - 1;
            }
            else
            {
                // Queue caption from the localisation table, with a built-in fallback, in a small
                // light-grey font.
                text = lanvaria.Objects.Lang.Get("cli.modules.cc.resources.label.queue", "Очередь:");
                Font ft2 = Controls.CGraphic.GetFont(6f);
                SizeF sz3 = g.MeasureString(text, ft2, 50);
                Rectangle rect1 = new Rectangle(x + 1, y + 2, (int)sz3.Width + 1, (int)sz3.Height + 1);
                g.DrawString(text, ft2, Brushes.LightGray, rect1);
                ft2.Dispose();
                y += 2;


                int qsz2 = qsz - 3;

                int x2 = x + (int)sz3.Width + 3;

                mb = new SolidBrush(c_Queue);

                // Counts how many 7 px squares with 4 px gaps fit between x2 and the cell's right
                // edge. Example: a width of 200 from X 0 with x2 = 50 gives 150 / 11 = 13.
                int maxqueueshow = (width + topleft.X - x2) / (qsz2 + 4);

                qsz = 7;

                // When the queue fits, exactly queue squares are drawn. Otherwise the row is
                // filled to capacity and the count is written over it.
                if (maxqueueshow > queue)
                {
                    for (int i = 0; i < queue; i++)
                        g.FillRectangle(mb, x2 + (qsz + 4) * i, y, qsz, qsz);
                }
                else
                {
                    int i;
                    for (i = 0; i < maxqueueshow; i++)
                        g.FillRectangle(mb, x2 + (qsz + 4) * i, y, qsz, qsz);

                    ft2 = Controls.CGraphic.GetFont(6.5f);

                    text = "..." + queue + "...";

                    sz3 = g.MeasureString(text, ft2, 60);

                    StringFormat sf2 = new StringFormat();
                    sf2.Alignment = StringAlignment.Center;
                    // Covers three slots starting near the third square with a nearly opaque
                    // background, then centres "...N..." on it in the queue colour, so the count
                    // stays readable over the squares.
                    rect1 = new Rectangle(x2 + 2 * (qsz + 4) - 4, y - 2, 3 * (qsz + 4) + 4, (int)sz3.Height + 1);
                    Brush mb2 = new SolidBrush(Color.FromArgb(230, ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup]));
                    g.FillRectangle(mb2, rect1);
                    mb2.Dispose();
                    g.DrawString(text, ft2, mb, rect1, sf2);

                    ft2.Dispose();
                }

                mb.Dispose();

            }
        }

    }
}
