/*
 * Static GDI+ painting helpers that draw fill-level squares, progress bars, charge bars and text
 * cells into a Graphics the caller supplies. The palette, the border pen and a base font are
 * shared static state. InitColors reloads the palette from ClientColors and creates the pen, so it
 * has to run before any framed shape is drawn. Fill colours come from GetLighterColor075 and
 * GetLighterColor05, which blend a base colour toward white as a percentage falls; GetColorCharge
 * picks the base colour by threshold band. DrawTaskText combines the rest: an optional
 * DrawChargeBar, two text lines, then either a progress bar or a queue strip.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using lanvaria.Objects;
using lanvariaComponents.ResourceOutput;
using galriTra.Controls;


namespace galriTra.CallCenter.Resources
{
    public class CResourceDrawing
    {
        private CResourceDrawing() { }

        public static Color c_Green = Color.FromArgb(170, 213, 106);
        public static Color c_Blue = Color.FromArgb(78, 156, 205);
        public static Color c_Red = Color.FromArgb(236, 100, 105);
        public static Color c_Yellow = Color.FromArgb(199, 195, 132);
        public static Color c_Queue = c_Red;
        /// <summary>
        /// High, middle and low band colours used by GetColorCharge; they are copied from c_Red,
        /// c_Green and c_Yellow when the class initialises, so InitColors must copy them again
        /// after it replaces those colours.
        /// </summary>
        private static Color m_HighColor = c_Red;
        private static Color m_MiddleColor = c_Green;
        private static Color m_LowColor = c_Yellow;

        public static Color c_OperatorFill = Color.FromArgb(170, 213, 106);
        public static Color c_LineFill = Color.FromArgb(78, 156, 205);

        private static Color c_SqBorder = Color.FromArgb(180, 180, 180);

        public static void InitColors()
        {
            // Each colour is replaced from ClientColors; the band colours are copied again below,
            // because they still hold the values they took during static initialisation.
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
            // The pen is reused and recoloured rather than recreated, so repeated calls create it
            // only once.
            if (m_BorderPen != null)
            {
                m_BorderPen.Color = c_SqBorder;
            }
            else
            {
                m_BorderPen = new Pen(c_SqBorder);
            }
        }

        /// <summary>
        /// Always Dark here; it is used as an index into the ClientColors per-group colour arrays.
        /// </summary>
        private static EColorGroup m_ColorGroup = EColorGroup.Dark;

        /// <summary>
        /// Starts null and is created only by InitColors; every method that draws a frame strokes
        /// it with this pen.
        /// </summary>
        private static Pen m_BorderPen = null;
        /// <summary>
        /// One shared instance; GetBaseFont hands out this same object, so disposing it would break
        /// every method here that draws with BaseFont.
        /// </summary>
        private static Font BaseFont = CGraphic.GetFont(8.25f);
        /// <summary>
        /// Charge thresholds in percent that split GetColorCharge into three bands; they must stay
        /// 0 &lt; m_LowLevel &lt; m_HighLevel &lt; 100 or a band divides by zero.
        /// </summary>
        private static Int32 m_HighLevel = 80;
        private static Int32 m_LowLevel = 20;

        public static Font GetBaseFont()
        {
            return BaseFont;
        }

        private static Color GetLighterColor075(Color basecolor, double val)
        {
            // Each channel moves toward 255 by (255 - channel) * 0.75 * (1 - Val/100): at Val 100
            // the base colour is returned unchanged, and at Val 0 it is lightened by three
            // quarters of its distance to white.
            double Coef = 0.75;
            double Val = val;
            // A percentage outside 0..100 is logged and replaced by 50 instead of throwing.
            if (Val > 100 || Val < 0)
            {
                ClientStatic.Log(String.Format("Wrong percent value: {0} -> 50", Val));
                Val = 50;
            }

            int R = (int)(basecolor.R + (255 - basecolor.R) * Coef * (1 - Val / 100));
            int G = (int)(basecolor.G + (255 - basecolor.G) * Coef * (1 - Val / 100));
            int B = (int)(basecolor.B + (255 - basecolor.B) * Coef * (1 - Val / 100));
            // The result already lies within 0..255 once Val is in range; the clamp only guards
            // the cast to int.
            R = Math.Min(Math.Max(R, 0), 255);
            G = Math.Min(Math.Max(G, 0), 255);
            B = Math.Min(Math.Max(B, 0), 255);

            return Color.FromArgb(R, G, B);
        }

        private static Color GetLighterColor05(Color basecolor, double val)
        {
            // Same blend with a factor of 0.5: base R 236 at Val 0 gives 236 + 19 * 0.5 = 245.5,
            // which truncates to 245.
            double Coef = 0.50;
            double Val = val;
            if (Val > 100 || Val < 0)
            {
                ClientStatic.Log(String.Format("Wrong percent value: {0} -> 50", Val));
                Val = 50;
            }

            int R = (int)(basecolor.R + (255 - basecolor.R) * Coef * (1 - Val / 100));
            int G = (int)(basecolor.G + (255 - basecolor.G) * Coef * (1 - Val / 100));
            int B = (int)(basecolor.B + (255 - basecolor.B) * Coef * (1 - Val / 100));
            R = Math.Min(Math.Max(R, 0), 255);
            G = Math.Min(Math.Max(G, 0), 255);
            B = Math.Min(Math.Max(B, 0), 255);

            return Color.FromArgb(R, G, B);
        }

        private static Color GetColorCharge(double charge)
        {
            // Rescales the charge to 0..100 within its band. For example, 90 in the high band
            // gives 50, and 50 in the middle band gives (50-20)/60*100 = 50. A charge above 100 or
            // below 0 yields a value outside 0..100, which GetLighterColor05 logs and replaces
            // with 50.
            if (charge >= m_HighLevel)
            {
                return GetLighterColor05(m_HighColor, 100.0 * (charge - m_HighLevel) / (100 - m_HighLevel));
            }
            else if (charge <= m_LowLevel)
            {
                return GetLighterColor05(m_LowColor, 100.0 * (charge) / m_LowLevel);
            }
            else return GetLighterColor05(m_MiddleColor, 100.0 * (charge - m_LowLevel) / (m_HighLevel - m_LowLevel));
        }

        public static void DrawSquareText(Graphics g, Color basecolor, Point topleft, Int32 width, Int32 rectsize, double charge, String name)
        {
            //отступ от левого края
            int Offs = 8;
            int Offs2 = 4;

            // закрашиваем квадрат светлым оттенком общего цвета
            int XX = topleft.X + Offs;
            int YY = topleft.Y;
            Rectangle Rect;

            // A negative charge skips the fill entirely, so only the empty frame and the name are
            // drawn.
            if (charge >= 0)
            {
                Brush br = new SolidBrush(GetLighterColor075(basecolor, charge));

                // The cast binds to charge before the multiplication, so the arithmetic is
                // integer: charge 55.7 with rectsize 14 gives 55*14/100 = 7.
                int h = (int)charge * rectsize / 100;
                // минимальная высота
                if (h < 3) h += 1;
                Rect = new Rectangle(XX, YY + rectsize - h, rectsize, h);
                g.FillRectangle(br, Rect);
                br.Dispose();
            }
            Rect = new Rectangle(XX, YY, rectsize, rectsize);
            g.DrawRectangle(m_BorderPen, Rect);

            int Offs3 = 4;
            // The text takes whatever width is left after both margins, the square and the gap:
            // width 150 and rectsize 12 leave 150-8-4-4-12 = 122 pixels.
            Rect = new Rectangle(XX + rectsize + Offs3, YY + 1, width - Offs - Offs2 - Offs3 - rectsize, rectsize - 1);
            Font f = CGraphic.GetFont(8.25f);
            g.DrawString(name, f, Brushes.Black, Rect, ClientStatic.SF_NearCenter_dots);
            f.Dispose();
        }

        public static void DrawSquareText2(Graphics g, Color basecolor, Point topleft, Int32 offs, Int32 width, Int32 rectsize, double charge, String text1, String text2)
        {
            //отступ от левого края
            int Offs = offs;
            int Offs2 = 4;

            // закрашиваем квадрат светлым оттенком общего цвета
            int XX = topleft.X + Offs;
            int YY = topleft.Y;
            Rectangle Rect;

            // Unlike DrawSquareText, the fill is always drawn here, whatever the sign of charge.
            Brush brush = new SolidBrush(GetLighterColor075(basecolor, charge));
            int h = (int)charge * rectsize / 100;
            // минимальная высота
            if (h < 3) h += 1;
            Rect = new Rectangle(XX, YY + rectsize - h, rectsize, h);
            g.FillRectangle(brush, Rect);
            brush.Dispose();

            Rect = new Rectangle(XX, YY, rectsize, rectsize);
            g.DrawRectangle(m_BorderPen, Rect);

            int Offs3 = 4;
            Rect = new Rectangle(XX + rectsize + Offs3, YY + 1, width - Offs - Offs2 - Offs3 - rectsize, rectsize - 1);
            Font f = CGraphic.GetFont(8.25f);
            // text1 is measured with the same width limit and format it is drawn with, so
            // Size2.Width gives the point where the gray suffix starts.
            var Size2 = g.MeasureString(text1, f, width - Offs - Offs2 - Offs3 - rectsize, ClientStatic.SF_NearCenter_dots);
            g.DrawString(text1, f, Brushes.Black, Rect, ClientStatic.SF_NearCenter_dots);
            f.Dispose();

            Rect = new Rectangle(XX + rectsize + Offs3 + (int)Math.Ceiling(Size2.Width), YY + 1, width - Offs - Offs2 - Offs3 - rectsize, rectsize - 1);
            f = CGraphic.GetFont(8.25f);
            var T = " (" + text2 + ")";
            // The suffix is dropped when its rectangle is 20 pixels wide or less. That width comes
            // from the same formula as text1's rectangle and does not shrink by text1's length.
            if (Rect.Width > 20) g.DrawString(T, f, Brushes.Gray, Rect, ClientStatic.SF_NearCenter_dots);
            f.Dispose();
        }

        public static void DrawProgress(Graphics g, Color basecolor, Point topleft, Int32 offs, Int32 width, Int32 height, double val)
        {
            int Offs = offs;
            int Height = 10;

            int XX = topleft.X + Offs;
            int YY = topleft.Y + (height - Height) / 2;

            // 40 pixels on the right are kept for the percentage label, which is measured with a
            // maximum width of 40; width 200 with offs 8 leaves a 150-pixel bar.
            int Width = width - Offs - 2 - 40;

            Brush brush = new SolidBrush(GetLighterColor075(basecolor, val));
            // val is truncated before scaling: val 60.9 on a 150-pixel bar fills 60*150/100 = 90
            // pixels.
            Rectangle Rect = new Rectangle(XX, YY, (int)val * Width / 100, Height);
            g.FillRectangle(brush, Rect);
            brush.Dispose();
            Rect = new Rectangle(XX, YY, Width, Height);
            g.DrawRectangle(m_BorderPen, Rect);

            String percent = ((int)val) + "%";
            var size = g.MeasureString(percent, BaseFont, 40);
            Rect = new Rectangle(XX + Width + 4, YY - 1, (int)size.Width + 1, (int)size.Height + 1);
            Brush brush2 = new SolidBrush(basecolor);
            g.DrawString(percent, BaseFont, brush2, Rect);
            brush2.Dispose();
        }

        public static void DrawChargeBar(Graphics g, Point pt, Int32 size, double chargeval, float fontsize)
        {
            int YY = pt.Y;
            int XX = pt.X;
            int Size = size;

            // The colour uses the raw value, while the height below uses the value clamped to
            // 0..100.
            Brush brush = new SolidBrush(GetColorCharge(chargeval));

            double cV = Math.Min(Math.Max(0, chargeval), 100);
            
            // Size 26 at charge 30 gives a bar of round(7.8) = 8 pixels.
            Int32 H = (Int32)Math.Round(Size * cV / 100, 0);
            // минимальная высота
            if (H < 3) H += 1;
            Rectangle Rect = new Rectangle(XX, YY + Size - H, Size, H);
            g.FillRectangle(brush, Rect);
            brush.Dispose();

            Brush text_brush = Brushes.White;
            // Если заряд мал, выводим текст серым над столбиком
            if (cV < 50)
            {
                Rect = new Rectangle(XX, YY, Size, Size - H);
                text_brush = Brushes.Gray;
            }


            String percent = ((Int32)Math.Round(cV, 0)) + "%";
            StringFormat sf = new StringFormat();
            // The label is centred both ways, either inside the bar or in the space above it.
            sf.Alignment = sf.LineAlignment = StringAlignment.Center;
            Font f = CGraphic.GetFont(fontsize);
            g.DrawString(percent, f, text_brush, Rect, sf);
            sf.Dispose();
            f.Dispose();

            // Рамку рисуем в любом случае
            Rect = new Rectangle(XX, YY, Size, Size);
            g.DrawRectangle(m_BorderPen, Rect);

        }

        public static void DrawHeaderText(Graphics g, Point topleft, Int32 offs, Int32 width, String text)
        {
            int YY = topleft.Y;
            int Offs = offs;
            int ChargeW = 0;

            // ChargeW is fixed at 0; the rectangle is inset by offs on both sides and is always 22
            // pixels tall.
            Rectangle Rect = new Rectangle(topleft.X + Offs + ChargeW, YY, width - Offs * 2 - ChargeW, 22);
            
            // An underlined copy of BaseFont, disposed after use so the shared font is left
            // untouched.
            Font f = new Font(BaseFont, FontStyle.Underline);

            g.DrawString(text, f, Brushes.Black, Rect, ClientStatic.SF_NearCenter_dots);
            f.Dispose();
        }

        public static void DrawMainColumnText(Graphics g, Point topleft, Int32 offs, int rectsize, Int32 width, String text)
        {
            int YY = topleft.Y;
            int Offs = offs;
            int ChargeW = 0;

            Rectangle Rect = new Rectangle(topleft.X + Offs + ChargeW, YY, width - Offs * 2 - ChargeW, rectsize);

            g.DrawString(text, BaseFont, Brushes.Black, Rect, ClientStatic.SF_NearCenter_dots);
        }

        public static void DrawTaskText(Graphics g, Point topleft, Int32 offs, String project, String task, int done, int queue,
                                        Boolean isoutput, Int32 width, Boolean drawcharge, double charge)
        {
            int YY = topleft.Y;

            int Offs = offs;
            int ChargeW = 0;

            // Нарисовать график заряда доступных операторов
            if (drawcharge)
            {
                int w = 26;
                DrawChargeBar(g, new Point(topleft.X + Offs, YY), w, charge, 7f);
                ChargeW = w + 4;
            }


            // Нарисовать название проекта
            var Size = g.MeasureString("JgpyI", BaseFont, width - Offs * 2 - ChargeW);

            Rectangle Rect = new Rectangle(topleft.X + Offs + ChargeW, YY, width - Offs * 2 - ChargeW, (int)Size.Height + 1);
            g.DrawString(project, BaseFont, Brushes.Black, Rect, ClientStatic.SF_NearNear_dots);

            YY += (int)Size.Height + 1;

            // Нарисовать название задачи
            Size = g.MeasureString("JgpyI", BaseFont, width - Offs * 2 - ChargeW);
            Rect = new Rectangle(topleft.X + Offs + ChargeW, YY, width - Offs * 2 - ChargeW, (int)Size.Height + 1);
            g.DrawString(task, BaseFont, Brushes.Gray, Rect, ClientStatic.SF_NearNear_dots);

            YY += (int)Size.Height + 1 + 3;

            Brush b, b1;
            // Нарисовать прогресс-бар выполнения исходящей задачи
            Int32 Width = width - Offs - 2 - 40;
            Int32 Height = 10;
            String percent = "";

            if (isoutput)
            {
                // Without a charge bar, the progress bar moves 2 pixels right.
                int ofss = drawcharge ? 0 : 2;
                
                b = new SolidBrush(GetLighterColor075(ClientColors.c_MainColor[(int)m_ColorGroup], done));
                // done is an integer percentage, so done * Width / 100 is integer division: 45
                // percent of 150 is 67.
                Rect = new Rectangle(topleft.X + Offs + ofss, YY, done * Width / 100, Height);
                g.FillRectangle(b, Rect);
                b.Dispose();
                Rect = new Rectangle(topleft.X + Offs + ofss, YY, Width, Height);
                g.DrawRectangle(m_BorderPen, Rect);

                percent = done.ToString() + "%";
                Size = g.MeasureString(percent, BaseFont, 40);
                Rect = new Rectangle(topleft.X + Offs + ofss + Width + 4, YY - 1, (int)Size.Width + 1, (int)Size.Height + 1);
                b1 = new SolidBrush(ClientColors.c_MainColor[(int)m_ColorGroup]);
                g.DrawString(percent, BaseFont, b1, Rect);
                b1.Dispose();

                // Advances the cursor past the percentage label; YY is not read again in this
                // branch.
                YY += Rect.Height - 1;
            }
            else
            {
                percent = lanvaria.Objects.Lang.Get("cli.modules.cc.resources.label.queue", "Очередь:");
                Font f = CGraphic.GetFont(6f);
                Size = g.MeasureString(percent, f, 50);
                Rect = new Rectangle(topleft.X + Offs + 1, YY + 2, (int)Size.Width + 1, (int)Size.Height + 1);
                g.DrawString(percent, f, Brushes.LightGray, Rect);
                f.Dispose();

                YY += 2;
                int XX = topleft.X + Offs + (int)Size.Width + 3;
                b = new SolidBrush(c_Queue);
                Height = 7;
                // Each queue square takes a stride of 11 pixels (7 pixels plus a 4-pixel gap);
                // ColsAvai counts how many strides fit between XX and the right edge of the cell.
                int ColsAvai = (width + topleft.X - XX) / (Height + 4);
                // Only a queue strictly shorter than the space is drawn square by square. When
                // ColsAvai equals queue, the else branch runs and also draws the count label.
                if (ColsAvai > queue)
                {
                    for (int I = 0; I < queue; I++)
                    {
                        g.FillRectangle(b, XX + (Height + 4) * I, YY, Height, Height);
                    }
                }
                else
                {
                    for (int I = 0; I < ColsAvai; I++)
                    {
                        g.FillRectangle(b, XX + (Height + 4) * I, YY, Height, Height);
                    }
                    // Вывести текстом, что есть еще несколько...
                    f = CGraphic.GetFont(6.5f);
                    percent = "..." + queue + "...";
                    Size = g.MeasureString(percent, f, 60);
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    // The label box starts 4 pixels before the third square and spans three
                    // strides plus 4 pixels. With queue 12 and ColsAvai 8, all 8 squares are drawn
                    // and "...12..." covers part of them.
                    Rect = new Rectangle(XX + 2 * (Height + 4) - 4, YY - 2, 3 * (Height + 4) + 4, (int)Size.Height + 1);

                    // An alpha of 230 lets the grid background almost hide the squares beneath the
                    // count text.
                    Brush bb1 = new SolidBrush(Color.FromArgb(230, ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup]));
                    g.FillRectangle(bb1, Rect);
                    bb1.Dispose();

                    g.DrawString(percent, f, b, Rect, sf);
                    f.Dispose();
                }
            }

            // Disposes the brush created by whichever branch ran.
            b.Dispose();

        }
    }
}
