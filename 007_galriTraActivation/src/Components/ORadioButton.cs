/*
 * Draws a radio button itself: a circle on the left with a filled dot when checked, followed by
 * the text and an optional gray hint in parentheses. Checking one instance through the Checked
 * setter unchecks every other ORadioButton in the same parent. A click raises CheckedChanged only
 * when it turns an unchecked button on. GDI pens and brushes are created in the constructor, kept
 * in step with the colour properties and disposed together. With AutoSize on, the width is
 * recomputed from the measured text and hint whenever the text, hint, font or size changes, using
 * the same measuring rules as PaintMethod.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace galriTra.Activation.Components
{
    public class ORadioButton : Control
    {
        #region Event
        /// <summary>
        /// Backing delegate for CheckedChanged; OnMouseUp is the only place that invokes it.
        /// </summary>
        EventHandler h;
        ///<summary>
        /// Происходит при переключении CheckedChanged
        ///</summary>
        public event EventHandler CheckedChanged
        {
            // Combines the handler into a copy and publishes it with CompareExchange, retrying if
            // another thread replaced h in between, so concurrent subscriptions are not lost.
            add
            {
                EventHandler prevHandler;
                EventHandler t = h;
                do
                {
                    prevHandler = t;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    t = System.Threading.Interlocked.CompareExchange(ref h, newHandler, prevHandler);
                } 
                while (t != prevHandler);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler prevHandler;
                EventHandler t = h;
                do
                {
                    prevHandler = t;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    t = System.Threading.Interlocked.CompareExchange(ref h, newHandler, prevHandler);
                }
                while (t != prevHandler);
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// These are static, so SetLongFont affects every ORadioButton whose Font is set
        /// afterwards, including the font set in the constructor.
        /// </summary>
        static FontFamily m_family = null;
        static float m_sizecoef = 1;
        /// <summary>
        /// A non-positive coefficient falls back to 1.
        /// </summary>
        public static void SetLongFont(FontFamily family, float sizecoef)
        {
            m_sizecoef = sizecoef > 0 ? sizecoef : 1;
            m_family = family;
        }
        #endregion

        #region Public Properties
        [System.ComponentModel.DefaultValue(typeof(System.Drawing.Font), "Microsoft Sans Serif, 11px")]
        public override Font Font
        {
            get
            {
                return base.Font;
                }
            set
            {
                // With a family set, the requested font is rebuilt in that family and scaled while
                // keeping its style and unit, e.g. a 12 px font with coefficient 1.25 becomes 15
                // px.
                if(m_family != null && value != null)
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                else base.Font = value;
            }
        }
        #endregion

        #region GDI
        //variables
        Point downPos = new Point(-1,-1);
        /// <summary>
        /// The drawn circle is size - 1 pixels wide, and the text begins 5 pixels past size.
        /// </summary>
        bool m_AutoSize = true; int size = 14;
        //colors
        Color m_ButtonColor = Color.FromArgb(23, 107, 167);
        Color m_DisabledColor = Color.FromArgb(240,241,245);
        Color m_DisabledForeColor = Color.DimGray;
        //brush
        SolidBrush gBrushDisabled;
        SolidBrush gBrushDisabledFore;
        Pen gPenDisabledFore;
        //foreground
        Pen gPenFore;
        SolidBrush gBrushFore;
        //button
        Pen gPenButton;
        SolidBrush gBrushButton;
        //background
        SolidBrush gBrushBack;

        /// <summary>
        /// True while the left button is held with the pointer over the control; the circle then
        /// takes the disabled colours as a pressed look.
        /// </summary>
        bool OverDown;

        bool m_FillBackColor = true;
        bool m_Checked;
        #endregion

        #region .ctor
        public ORadioButton()
        {
            this.SetStyle(ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer, true);

            // Setting ForeColor here raises OnForeColorChanged, which already creates gPenFore and
            // gBrushFore, so the null checks below skip them.
            ForeColor = Color.FromArgb(56, 52, 49);
            // Goes through the Font setter, so a family set earlier with SetLongFont applies, and
            // OnFontChanged runs AutoResize.
            Font = new Font("Tahoma", 12f, FontStyle.Regular, GraphicsUnit.Pixel);

	        gBrushDisabled = new SolidBrush(m_DisabledColor);
			gBrushDisabledFore = new SolidBrush(m_DisabledForeColor);
        	gPenDisabledFore = new Pen(m_DisabledForeColor);
			if(gPenFore == null)
				gPenFore = new Pen(ForeColor);
			if(gBrushFore == null)
				gBrushFore = new SolidBrush(ForeColor);
			if(gPenButton == null)
				gPenButton = new Pen(m_ButtonColor);
			if(gBrushButton == null)
				gBrushButton = new SolidBrush(m_ButtonColor);
			if(gBrushBack == null)
				gBrushBack = new SolidBrush(BackColor);

            gPenDisabledFore.Width = 1f;
            // Shared format for the text and the hint: vertically centred, kept to a single line,
            // and cut with an ellipsis when too wide.
            gSFCenter.LineAlignment = StringAlignment.Center;
            gSFCenter.FormatFlags = StringFormatFlags.NoWrap;
            gSFCenter.Trimming = StringTrimming.EllipsisCharacter;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// All pens, brushes and the StringFormat are disposed after the base control, whatever the
        /// disposing flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

			if(gPenFore != null)
				gPenFore.Dispose();
			if(gBrushFore != null)
				gBrushFore.Dispose();
            if(gPenButton != null)
				gPenButton.Dispose();
			if(gBrushButton != null)
				gBrushButton.Dispose();
            if(gBrushBack != null)
               gBrushBack.Dispose();
            if(gSFCenter != null)
                gSFCenter.Dispose();
            if(gBrushDisabled != null)
                gBrushDisabled.Dispose();
            if(gBrushDisabledFore != null)
                gBrushDisabledFore.Dispose();
            if(gPenDisabledFore != null)
                gPenDisabledFore.Dispose();
        }
        #endregion

        #region Paint
        protected override void OnPaint(PaintEventArgs e)
        {
            PaintMethod(e.Graphics, new Rectangle(0,0,Width,Height));

            base.OnPaint(e); // генерация сообщения для делегата
        }
        #endregion

        #region OnForeColorChanged
        protected override void OnForeColorChanged(EventArgs e)
        {
            if (gPenFore == null)
                gPenFore = new Pen(ForeColor);
            else
                gPenFore.Color = ForeColor;
            if (gBrushFore == null)
                gBrushFore = new SolidBrush(ForeColor);
            else
                gBrushFore.Color = ForeColor;
            
            Invalidate();
            base.OnForeColorChanged(e);
        }
        #endregion

        #region OnBackColorChanged
        protected override void OnBackColorChanged(EventArgs e)
        {
            if (gBrushBack == null)
                gBrushBack = new SolidBrush(BackColor);
            else
                gBrushBack.Color = BackColor;

            Invalidate();
            base.OnBackColorChanged(e);
        }
        #endregion

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The press position is kept so that OnMouseUp can require the click to start inside
            // the control.
            downPos = new Point(e.X,e.Y);

            if (!OverDown)
            {
                OverDown = true;
                Invalidate();
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Clicking an already checked button does nothing, so a click never turns a radio
            // button off.
            if (Checked == false)
            {
                Rectangle r = ClientRectangle;

                // Both press and release must be inside ClientRectangle. The (-1,-1) reset value
                // never lies inside it, so a release without a recorded press is ignored.
                if (r.Contains(downPos.X, downPos.Y))
                {
                    if (ClientRectangle.Contains(e.X, e.Y))
                    {
                        // The setter unchecks siblings but raises nothing. The event is raised
                        // only here, with the MouseEventArgs as its args, and the unchecked
                        // siblings raise none.
                        Checked = true;
                        Invalidate();
                        if (h != null)
                            h(this, e);
                    }
                }
            }

            downPos = new Point(-1,-1);
            if (OverDown)
            {
                OverDown = false;
                Invalidate();
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The pressed look follows the pointer: it drops when the pointer is dragged out with
            // the button held and returns when dragged back in.
            bool o = this.ClientRectangle.Contains(e.X, e.Y)
                  && ((Control.MouseButtons & MouseButtons.Left) != 0);
            if (OverDown != o)
            {
                OverDown = o;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (OverDown)
            {
                OverDown = false;
                Invalidate();
            }

            base.OnMouseLeave(e);
        }
        #endregion

        #region Text
        protected override void OnTextChanged(EventArgs e)
        {
            AutoResize();
            Invalidate();
            base.OnTextChanged(e);
        }
        #endregion

        #region Enabled
        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();

            base.OnEnabledChanged(e);
        }
        #endregion

        #region Parent
        protected override void OnParentChanged(EventArgs e)
        {
            // A checked button joining a parent that already holds a checked ORadioButton unchecks
            // itself, so the button already there keeps its state.
            if (m_Checked && Parent != null)
            {
                Control.ControlCollection c = this.Parent.Controls;
                for (int i = c.Count - 1; i >= 0; i--)
                {
                    ORadioButton r = c[i] as ORadioButton;

                    if (r != this && r != null && r.Checked)
                    {
                        // Setting false skips the sibling loop, so this does not cascade.
                        this.Checked = false;
                        break;
                    }
                }
            }
            base.OnParentChanged(e);
        }
        #endregion

        #region AutoResize
        protected override void OnFontChanged(EventArgs e)
        {
            AutoResize();
            base.OnFontChanged(e);
        }
        /// <summary>
        /// Any width set from outside is overwritten again while AutoSize is on.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            AutoResize();
            base.OnResize(e);
        }
        /// <summary>
        /// Width = 5 + size + text width + hint width, where each measured width is rounded up and
        /// then increased by 1; e.g. a text width of 50.2 gives 19 + 52 + hint width. Only Width
        /// changes. Setting it re-enters through OnResize, which finds the width already equal and
        /// stops.
        /// </summary>
        private void AutoResize()
        {
            if (m_AutoSize)
            {
                Rectangle r = new Rectangle(0, 0, 0, 0);
                int left = r.Left + 5 + size;

                // A 1x1 bitmap provides a Graphics for measuring outside painting. The text
                // rendering hint matches PaintMethod, so both get the same widths.
                using (Bitmap b = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                    string t = this.Text;
                    // This local h is the hint string and hides the CheckedChanged delegate field
                    // of the same name.
                    string h = this.GetHintText();

                    int tw, hw;
                    {
                        SizeF s;
                        s = g.MeasureString(t, Font);
                        tw = (int)Math.Ceiling(s.Width) + 1;
                        hw = (int)Math.Ceiling(g.MeasureString(h, Font).Width) + 1;
                    }

                    //находим результ. ширину
                    int cw = left + tw + hw;
                    if (Width != cw)
                        Width = cw;
                }
            }
        }

        /// <summary>
        /// Turning AutoSize on resizes at once; turning it off keeps the current width.
        /// </summary>
        public bool AutoSize
        {
            get { return m_AutoSize; }
            set 
            {
                if (m_AutoSize != value)
                {
                    m_AutoSize = value;
                    AutoResize();
                }
            }
        }
        #endregion

        #region Appearance
        [Category("Appearance")]
        public Color ButtonColor
        {
            get
            {
                return m_ButtonColor;
            }
            set
            {
                m_ButtonColor = value;

                if (gPenButton == null)
                    gPenButton = new Pen(m_ButtonColor);
                else
                    gPenButton.Color = m_ButtonColor;

                if (gBrushButton == null)
                    gBrushButton = new SolidBrush(m_ButtonColor);
                else
                    gBrushButton.Color = m_ButtonColor;

                Invalidate();
            }
        }

        [Category("Appearance"), DefaultValue(false)]
        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                m_Checked = value;

                // Unchecks every other checked ORadioButton in the same parent. A button without a
                // parent is checked on its own, and OnParentChanged settles the conflict when it
                // is added.
                if (m_Checked && Parent != null)
                {
                    Control.ControlCollection c = this.Parent.Controls;
                    for (int i = c.Count - 1; i >= 0; i-- )
                    {
                        ORadioButton r = c[i] as ORadioButton;
                        
                        // Each nested setter call receives false, so it does not loop again.
                        if (r != this && r != null && r.Checked)
                            r.Checked = false;
                    }
                }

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
                this.gBrushDisabled.Color = m_DisabledColor = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        public Color DisabledForeColor
        {
            get
            {
                return m_DisabledForeColor;
            }
            set
            {
                this.gPenDisabledFore.Color = this.gBrushDisabledFore.Color = m_DisabledForeColor = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        public bool FillBackColor
        {
            get { return m_FillBackColor; }
            set
            {
                if (m_FillBackColor != value)
                {
                    m_FillBackColor = value;
                    Invalidate();
                }
            }
        }

        private string m_HintText = "";
        [Category("Appearance")]
        public string HintText
        {
            get { return m_HintText; }
            set
            {
                if (m_HintText != value)
                {
                    m_HintText = value;
                    this.AutoResize();
                    this.Invalidate();
                }
            }
        }
        /// <summary>
        /// A null or whitespace-only hint gives an empty string, so no parentheses are drawn or
        /// measured; otherwise the hint is wrapped, e.g. "optional" becomes "(optional)".
        /// </summary>
        private string GetHintText()
        {
            if (m_HintText == null || m_HintText.Trim() == "")
                return "";

            return "(" + m_HintText + ")";
        }
        #endregion

        #region GridFit
        StringFormat gSFCenter = new StringFormat();
        #endregion

        #region Paint
        private void PaintMethod(Graphics g, Rectangle client)
        {
            // сглаживать не нужно, paint будет делать все сам
            g.SmoothingMode = SmoothingMode.None;
			// The background is filled over the whole client rectangle before anything else is
			// drawn.
			g.FillRectangle(gBrushBack, client);
			
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // рисуем "переключалку"
            Rectangle r = new Rectangle();
            // r is empty, so its offsets are zero. This centres the circle vertically with integer
            // division, e.g. Height 20 gives (20 - 15) / 2 - 1 = 1, so the 13x13 circle sits at y
            // 1.
            float tb = client.Top + r.Top + (client.Height - r.Top - size - 1) / 2 - 1;

            RectangleF rr = new RectangleF(client.Left + r.Left, tb, size - 1, size - 1);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // A pressed or disabled button gets the disabled fill; otherwise the fill is white.
            if (OverDown || !Enabled)
                g.FillEllipse(gBrushDisabled, rr);
            else
                g.FillEllipse(Brushes.White, rr);

            if (Enabled)
                g.DrawEllipse(gPenButton, rr);
            else
                g.DrawEllipse(gPenDisabledFore, rr);

            if (Checked)
            {
                // Shrinking by 4 on each side leaves a 5x5 dot inside the 13x13 circle.
                rr.Inflate(-4f,-4f);
                if (OverDown || !Enabled)
                {
                    g.DrawEllipse(gPenDisabledFore, rr);
                    g.FillEllipse(gBrushDisabledFore, rr);
                }
                else
                {
                    g.DrawEllipse(gPenButton, rr);
                    g.FillEllipse(gBrushButton, rr);
                }
            }


            // The text starts 19 pixels in, the same offset AutoResize adds.
            int left = r.Left + 5 + size;

            string t = this.Text;
            string h = this.GetHintText();

            // The text box is raised one pixel and spans the rest of the width; gSFCenter centres
            // the text vertically in it.
            Rectangle clientr = new Rectangle(client.Left + left, client.Top - 1, client.Width - left, client.Height);

            int tw, hw;
            {
                SizeF s = g.MeasureString(t, Font);
                tw = (int)Math.Ceiling(s.Width) + 1;
                hw = (int)Math.Ceiling(g.MeasureString(h, Font).Width) + 1;
            }

            if (Enabled)
                g.DrawString(t, Font, gBrushFore, clientr, gSFCenter);
            else
                g.DrawString(t, Font, gBrushDisabledFore, clientr, gSFCenter);

            // The hint is drawn only if the space right of the text is at least its width or 30
            // pixels, whichever is smaller. For example, width 120, left 19 and text 52 leave 49
            // pixels, which is enough for any hint, and a longer hint is then cut with an
            // ellipsis.
            if (client.Width - clientr.Left - tw >= Math.Min(30, hw))
            {
                // The hint rectangle begins right after the measured text width.
                clientr = new Rectangle(clientr.Left + tw, clientr.Top,
                    client.Width - clientr.Left - tw, clientr.Height);

                g.DrawString(h, Font, Brushes.Gray, clientr, gSFCenter);
            }

        }
        #endregion
    }
}
