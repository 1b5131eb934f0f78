/*
 * Paints a check box itself: a 14-pixel square at the left, vertically centered, holding an
 * X-shaped mark when checked. The caption follows the square, then an optional hint in parentheses
 * drawn in the disabled text color. A click or a Space or Return key press flips Checked and
 * raises OnChecked; setting Checked in code only repaints. OverDown, true while the left button is
 * held over the control, switches the box and the mark to the disabled colors, and so does a
 * disabled state. With AutoSize on, AutoResize sets Width from the measured caption and hint, and
 * PaintMethod repeats the same layout arithmetic when it draws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
    public class OCheckBox : Control
    {
        /// <summary>
        /// Receives the new Checked value after a click or key press has toggled it.
        /// </summary>
        public delegate void CheckedHandler(bool Checked);

        public event CheckedHandler OnChecked;

        private SolidBrush gBrushBack = null;
        private SolidBrush gBrushFore = null;
        private Pen gPenButton = null;
        private Pen gPenFore = null;
        private SolidBrush gBrushButton = null;
        private Pen gPenForeDash = null;
        private StringFormat gSFCenter = new StringFormat();

        private Color m_ButtonColor = Color.FromArgb(023, 107, 167);

        /// <summary>
        /// True while the left button is held with the pointer inside; PaintMethod then draws the
        /// box in the disabled colors as press feedback.
        /// </summary>
        private bool OverDown = false;
        private bool m_Focused = false;
        /// <summary>
        /// Where the last press landed. The value (-1,-1) means no press is pending, and it lies
        /// outside ClientRectangle, so a release without a matching press never toggles.
        /// </summary>
        private Point downPos = new Point(-1, -1);

        private bool m_Checked = false;
        private bool m_AutoSize = true;

        private SolidBrush gBrushDisabled = null;
        private SolidBrush gBrushDisabledFore = null;
        private Pen gPenDisabledFore = null;
        private Color m_DisabledColor = Color.FromArgb(240, 241, 245);
        private Color m_DisabledForeColor = Color.DimGray;

        private string m_HintText = "";

        /// <summary>
        /// Box size in pixels. The drawn square is size - 1 wide, and the caption starts at size +
        /// 5, which is 19.
        /// </summary>
        private int size = 14;

        public OCheckBox()
        {
            // Selectable lets the control take focus, so OnKeyDown can receive Space and Return.
            this.SetStyle(
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            this.ForeColor = Color.FromArgb(56, 52, 49);
            this.Font = new Font("Tahoma", 12, FontStyle.Regular, GraphicsUnit.Pixel);

            // Setting ForeColor above can already run OnForeColorChanged, which creates the fore
            // pen, the fore brush and the dash pen. These null checks keep those objects instead
            // of creating second copies.
            if (this.gBrushDisabled == null)
                this.gBrushDisabled = new SolidBrush(this.m_DisabledColor);
            if (this.gBrushDisabledFore == null)
                this.gBrushDisabledFore = new SolidBrush(this.m_DisabledForeColor);
            if (this.gPenDisabledFore == null)
                this.gPenDisabledFore = new Pen(this.m_DisabledForeColor, 1);
            if (this.gBrushFore == null)
                this.gBrushFore = new SolidBrush(this.ForeColor);
            if (this.gBrushBack == null)
                this.gBrushBack = new SolidBrush(this.BackColor);
            if (this.gPenFore == null)
                this.gPenFore = new Pen(this.ForeColor);
            if (this.gPenButton == null)
                this.gPenButton = new Pen(this.m_ButtonColor);
            if (this.gBrushButton == null)
                this.gBrushButton = new SolidBrush(this.m_ButtonColor);
            if (this.gPenForeDash == null)
                this.gPenForeDash = new Pen(Color.FromArgb(63, this.ForeColor));
            // Set after the checks so the dash pen is dotted whichever path created it.
            this.gPenForeDash.DashStyle = DashStyle.Dot;

            // Only the vertical alignment is centered. Text starts at the left of its rectangle
            // and is cut with an ellipsis instead of wrapping.
            this.gSFCenter.LineAlignment = StringAlignment.Center;
            this.gSFCenter.FormatFlags = StringFormatFlags.NoWrap;
            this.gSFCenter.Trimming = StringTrimming.EllipsisCharacter;
        }

        #region [ Methods ]

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (this.gPenButton != null)
                this.gPenButton.Dispose();
            if (this.gBrushButton != null)
                this.gBrushButton.Dispose();
            if (this.gBrushFore != null)
                this.gBrushFore.Dispose();
            if (this.gBrushBack != null)
                this.gBrushBack.Dispose();
            if (this.gPenFore != null)
                this.gPenFore.Dispose();
            if (this.gPenForeDash != null)
                this.gPenForeDash.Dispose();
            if (this.gSFCenter != null)
                this.gSFCenter.Dispose();

            if (this.gBrushDisabled != null)
                this.gBrushDisabled.Dispose();
            if (this.gBrushDisabledFore != null)
                this.gBrushDisabledFore.Dispose();
            if (this.gPenDisabledFore != null)
                this.gPenDisabledFore.Dispose();
        }

        #endregion

        #region [ EVENTS ]

        protected override void OnPaint(PaintEventArgs e)
        {
            this.PaintMethod(e.Graphics, new Rectangle(0, 0, this.Width, this.Height));
            base.OnPaint(e);
        }
        /// <summary>
        /// Keeps the pen, the brush and the alpha-63 dash pen in step with ForeColor, and creates
        /// any of them that does not exist yet.
        /// </summary>
        protected override void OnForeColorChanged(EventArgs e)
        {
            if (this.gPenFore == null)
                this.gPenFore = new Pen(this.ForeColor);
            else
                this.gPenFore.Color = this.ForeColor;

            if (this.gBrushFore == null)
                this.gBrushFore = new SolidBrush(this.ForeColor);
            else
                this.gBrushFore.Color = this.ForeColor;

            if (this.gPenForeDash == null)
                this.gPenForeDash = new Pen(Color.FromArgb(63, this.ForeColor));
            else
                this.gPenForeDash.Color = Color.FromArgb(63, this.ForeColor);

            this.Invalidate();
            base.OnForeColorChanged(e);
        }
        protected override void OnBackColorChanged(EventArgs e)
        {
            if (this.gBrushBack == null)
                this.gBrushBack = new SolidBrush(this.BackColor);
            else
                this.gBrushBack.Color = this.BackColor;

            this.Invalidate();
            base.OnBackColorChanged(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.downPos = new Point(e.X, e.Y);

            if (!this.OverDown)
            {
                this.OverDown = true;
                this.Invalidate();
            }

            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Rectangle ClientRect = this.ClientRectangle;
            // Toggles only when both the press and the release fall inside the control, so
            // pressing and then dragging out cancels the click.
            if (ClientRect.Contains(this.downPos.X, this.downPos.Y))
            {
                if (this.ClientRectangle.Contains(e.X, e.Y))
                {
                    this.Checked = !this.Checked;
                    this.Invalidate();

                    if (this.OnChecked != null)
                        this.OnChecked(this.Checked);
                }
            }
            // Clears the recorded press, so a later release with no press before it cannot toggle.
            this.downPos = new Point(-1, -1);

            if (this.OverDown)
            {
                this.OverDown = false;
                this.Invalidate();
            }

            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Space and Return toggle the same way a click does, OnChecked callback included.
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                this.Checked = !this.Checked;
                this.Invalidate();

                if (this.OnChecked != null)
                    this.OnChecked(this.Checked);
            }

            base.OnKeyDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // True only while the left button is held and the pointer is inside. Moving out while
            // the button is held drops the pressed look, and moving back in restores it.
            bool OverDownMove = this.ClientRectangle.Contains(e.X, e.Y) &&
                                (MouseButtons & MouseButtons.Left) != 0;
            if (this.OverDown != OverDownMove)
            {
                this.OverDown = OverDownMove;
                this.Invalidate();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (this.OverDown)
            {
                this.OverDown = false;
                this.Invalidate();
            }

            base.OnMouseLeave(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            this.Invalidate();
            base.OnTextChanged(e);
        }
        protected override void OnEnabledChanged(EventArgs e)
        {
            this.Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (this.m_Focused)
            {
                this.m_Focused = false;
                this.Invalidate();
            }
            base.OnLostFocus(e);
        }
        protected override void OnGotFocus(EventArgs e)
        {
            if (!this.m_Focused)
            {
                this.m_Focused = true;
                this.Invalidate();
            }
            base.OnGotFocus(e);
        }
        protected override void OnFontChanged(EventArgs e)
        {
            // A font change alters the measured text width, so the width is worked out again.
            this.AutoResize();
            base.OnFontChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // AutoResize can set Width, which raises OnResize again; the second pass finds the
            // width already correct and stops.
            this.AutoResize();
            base.OnResize(e);
        }

        #endregion

        #region [ Properties ]

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                this.AutoResize();
            }
        }

        /// <summary>
        /// Width is the box offset plus the measured caption and hint, each rounded up and padded
        /// by one pixel. For a caption measuring 40.2 and a hint measuring 60.5, the width is 19 +
        /// 42 + 62 = 123. Height is left unchanged.
        /// </summary>
        private void AutoResize()
        {
            if (this.m_AutoSize)
            {
                Rectangle tickRect = new Rectangle(0, 0, 0, 0);
                int textLeft = (tickRect.Left + 5) + this.size;

                // A throwaway 1 by 1 bitmap supplies a Graphics for measuring outside a paint. It
                // uses the same ClearType hint as PaintMethod, so both compute the same widths.
                Bitmap bmp = new Bitmap(1, 1);
                Graphics g = Graphics.FromImage(bmp);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                string drawText = this.Text;
                string drawHintText = this.GetHintText();

                SizeF strSizeF = g.MeasureString(drawText, this.Font);
                int textWidth = (int)Math.Ceiling(strSizeF.Width) + 1;
                int hintWidth = (int)Math.Ceiling(g.MeasureString(drawHintText, this.Font).Width) + 1;
                g.Dispose();
                bmp.Dispose();

                int newWidth = textLeft + textWidth + hintWidth;
                // Assigning only on a change avoids a needless resize event and ends the OnResize
                // round trip.
                if (this.Width != newWidth)
                    this.Width = newWidth;
            }
        }

        public bool AutoSize
        {
            get { return this.m_AutoSize; }
            set
            {
                if (this.m_AutoSize != value)
                {
                    this.m_AutoSize = value;
                    this.AutoResize();
                }
            }
        }

        private bool EllipceContaints(Rectangle rect, float x, float y)
        {
            float width = (rect.Width / 2f);
            float height = (rect.Height / 2f);

            float cx = rect.Left + width;
            float cy = rect.Top + height;

            return Math.Pow((x - cx) / width, 2) + Math.Pow((y - cy) / height, 2) <= 1;
        }

        [Category("Appearance")]
        [DefaultValue(false)]
        public Color ButtonColor
        {
            get { return this.m_ButtonColor; }
            set
            {
                this.m_ButtonColor = value;

                if (this.gPenButton == null)
                    this.gPenButton = new Pen(this.m_ButtonColor);
                else
                    this.gPenButton.Color = this.m_ButtonColor;
                if (this.gBrushButton == null)
                    this.gBrushButton = new SolidBrush(this.m_ButtonColor);
                else
                    this.gBrushButton.Color = this.m_ButtonColor;

                this.Invalidate();
            }
        }

        [DefaultValue(false)]
        [Category("Appearance")]
        public virtual bool Checked
        {
            get { return this.m_Checked; }
            set
            {
                this.m_Checked = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The disabled colors also serve as the pressed look, and DisabledForeColor is always the
        /// color of the hint text.
        /// </summary>
        [Category("Appearance")]
        public Color DisabledColor
        {
            get { return this.m_DisabledColor; }
            set
            {
                this.gBrushDisabled.Color = this.m_DisabledColor = value;
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public Color DisabledForeColor
        {
            get { return this.m_DisabledForeColor; }
            set
            {
                this.gPenDisabledFore.Color = this.gBrushDisabledFore.Color = this.m_DisabledForeColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Setting the hint neither repaints nor resizes; the new value appears at the next paint
        /// or AutoResize.
        /// </summary>
        [Category("Appearance")]
        public string HintText
        {
            get { return this.m_HintText; }
            set { this.m_HintText = value; }
        }

        /// <summary>
        /// A null, empty or whitespace-only hint yields an empty string. Anything else is wrapped
        /// as it stands, so "optional" becomes "(optional)".
        /// </summary>
        private string GetHintText()
        {
            if (this.m_HintText == null || this.m_HintText.Trim() == "")
                return "";
            return "(" + this.m_HintText + ")";
        }

        private void PaintMethod(Graphics g, Rectangle client)
        {
            // The background fill uses gBrushBack, which OnBackColorChanged keeps in step with
            // BackColor.
            g.SmoothingMode = SmoothingMode.None;
            g.FillRectangle(this.gBrushBack, client);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // glyphRect is all zeros, so its terms drop out. The box top is (Height - 15) / 2 with
            // integer division, for example 2 at a height of 20, and the box is 13 by 13 at the
            // left edge.
            Rectangle glyphRect = new Rectangle(0, 0, 0, 0);

            // calculate tick vertical
            int tickTop = (client.Top + glyphRect.Top) + (client.Height - glyphRect.Top - this.size - 1) / 2;

            // tick rect
            Rectangle tickRect = new Rectangle(client.Left + glyphRect.Left, tickTop, this.size - 1, this.size - 1);
            // Pressed or disabled uses the disabled fill; otherwise the box is white.
            if (this.OverDown || !this.Enabled)
                g.FillRectangle(this.gBrushDisabled, tickRect);
            else
                g.FillRectangle(Brushes.White, tickRect);
            g.DrawRectangle(this.gPenButton, tickRect);

            // The mark is an X drawn as one closed outline. Each arm runs from a corner inset by
            // mw toward the center, and its two sides lie lw apart.
            if (this.Checked)
            {
                // calculate tick path
                float left = tickRect.Left,
                    top = tickRect.Top,
                    lw = 1,
                    mw = 3.5f,
                    size = this.size - 1;

                // At the default size, size is 13, delta is about 0.707 and the arm step (size -
                // 2*mw - delta)/2 is about 2.65. Every arm therefore meets the others at 3.5 +
                // 0.354 + 2.65 = 6.5, the middle of the box.
                GraphicsPath gpath = new GraphicsPath();
                // delta is the offset on each axis that sets the two sides of a diagonal arm lw
                // apart: (delta, -delta) has length delta times the square root of 2, which equals
                // lw.
                float delta = lw/(float) Math.Sqrt(2);
                gpath.Reset();
                gpath.AddLine(left + mw - delta/2f, top + mw + delta/2f, left + mw + delta/2f, top + mw - delta/2f);
                gpath.AddLine(left + mw + delta/2f, top + mw - delta/2f, left + mw + delta/2f + (size - 2*mw - delta)/2f,
                              top + mw - delta/2f + (size - 2*mw - delta)/2f);
                gpath.AddLine(left + size - mw - delta/2f, top + mw - delta/2f, left + size - mw + delta/2f,
                              top + mw + delta/2f);
                gpath.AddLine(left + size - mw + delta/2f, top + mw + delta/2f, left + size - mw + delta/2f - (size - 2*mw - delta)/2f,
                              top + mw + delta/2f + (size - 2*mw - delta)/2f);
                gpath.AddLine(left + size - mw + delta/2f, top + size - mw - delta/2f, left + size - mw - delta/2f, top + size - mw + delta/2f);
                gpath.AddLine(left + size - mw - delta/2f, top + size - mw + delta/2f, left + mw + delta/2f + (size - 2*mw - delta)/2f,
                              top + size - mw + delta/2f - (size - 2*mw - delta)/2f);
                gpath.AddLine(left + mw + delta/2f, top + size - mw + delta/2f, left + mw - delta/2f, top + size - mw - delta/2f);
                gpath.AddLine(left + mw - delta/2f, top + size - mw - delta/2f, left + mw - delta/2f + (size - 2*mw - delta)/2f,
                              top + mw + delta/2f + (size - 2*mw - delta)/2f);
                gpath.CloseFigure();

                // The mark is both filled and stroked with a one-pixel pen, so it shows thicker
                // than lw.
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (this.OverDown || !this.Enabled)
                {
                    g.FillPath(this.gBrushDisabledFore, gpath);
                    g.DrawPath(this.gPenDisabledFore, gpath);
                }
                else
                {
                    g.FillPath(this.gBrushButton, gpath);
                    g.DrawPath(this.gPenButton, gpath);
                }
            }

            // Calculate text rectangle
            int textLeft = (glyphRect.Left + 5) + this.size;
            string drawText = this.Text;
            string drawHintText = this.GetHintText();
            // The text rectangle starts to the right of the box, sits one pixel above the top and
            // fills the remaining width.
            Rectangle textRect = new Rectangle(client.Left + textLeft, client.Top - 1, client.Width - textLeft,
                client.Height);

            // Measured with the same calls as AutoResize, so the hint position here matches the
            // width that AutoResize reserved.
            SizeF strSizeF = g.MeasureString(drawText, this.Font);
            int textWidth = (int)Math.Ceiling(strSizeF.Width) + 1;
            int hintWidth = (int)Math.Ceiling(g.MeasureString(drawHintText, this.Font).Width) + 1;

            // Draw text
            if (this.Enabled)
            {
                g.DrawString(drawText, this.Font, this.gBrushFore, textRect, this.gSFCenter);
            }
            else
            {
                g.DrawString(drawText, this.Font, this.gBrushDisabledFore, textRect,
                             this.gSFCenter);
            }

            // The hint is drawn only if the space left after the caption is at least the hint's
            // width, or at least 30 pixels when the hint is wider. At width 123, with textLeft 19
            // and textWidth 42, 62 pixels remain, enough for a 62-pixel hint.
            if (client.Width - textRect.Left - textWidth >= Math.Min(30, hintWidth))
            {
                textRect = new Rectangle(textRect.Left + textWidth, textRect.Top,
                        client.Width - textRect.Left - textWidth, textRect.Height);
                // The hint uses the disabled text brush in both the enabled and the disabled
                // state.
                g.DrawString(drawHintText, this.Font, this.gBrushDisabledFore, textRect,
                             this.gSFCenter);
            }
        }

        #endregion
    }
}
