/*
 * Paints a Button itself: a vertical gradient inside a rounded outline, a second gradient while
 * the pointer hovers, and the first gradient reversed while it is pressed. It also draws an inset
 * focus rectangle and centered text that shifts one pixel when pressed. AfterResize runs GDIUpdate
 * to rebuild the brushes, then rebuilds both the clipping Region and the rounded path for the
 * current size; OnResize calls it, and so does the constructor. The mouse handlers keep the
 * mouseHover and mouseDown flags that OnPaint reads to pick a fill. Disabling the button redraws
 * every color at alpha 100.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace galriTra.Activation.Components
{
    public class OButton : Button
    {
        /// <summary>
        /// Reused for two shapes in AfterResize: first the polygon that becomes Region, then the
        /// rounded outline that OnPaint fills and strokes.
        /// </summary>
        private GraphicsPath gPath = new GraphicsPath();

        private LinearGradientBrush gBrushButton = null;
        private LinearGradientBrush gBrushHoverButton = null;
        private LinearGradientBrush gBrushButtonDown = null;
        private StringFormat gSFCenter = null;
        private SolidBrush gBrushFore = null;
        private SolidBrush gBrushBack = null;
        private Pen gPenBorder = null;
        private Pen gPenForeDash = null;

        /// <summary>
        /// Color1 is the top and Color2 the bottom of the normal gradient, and the pressed state
        /// swaps them. HoverColor1 and HoverColor2 play the same roles while the pointer is over
        /// the button.
        /// </summary>
        private Color m_Color1 = Color.FromArgb(255, 255, 255);
        private Color m_Color2 = Color.FromArgb(232, 236, 239);
        private Color m_HoverColor1 = Color.FromArgb(255, 255, 238);
        private Color m_HoverColor2 = Color.FromArgb(233, 237, 223);
        private Color m_BorderColor = Color.Gray;

        /// <summary>
        /// Set by the mouse handlers and read only by OnPaint, where mouseDown wins over mouseHover
        /// when the fill is chosen.
        /// </summary>
        private bool mouseHover = false;
        private bool mouseDown = false;
        private bool m_Focused = false;

        protected bool m_ShowFocusRect = true;

        public OButton()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Size = new Size(88, 24);
            this.ForeColor = Color.FromArgb(56, 52, 49);
            this.Font = new Font("Tahoma", 12, FontStyle.Regular, GraphicsUnit.Pixel);

            this.gSFCenter = new StringFormat();
            this.gSFCenter.Alignment = StringAlignment.Center;
            this.gSFCenter.LineAlignment = StringAlignment.Center;
            this.gSFCenter.FormatFlags = StringFormatFlags.NoWrap;
            this.gSFCenter.Trimming = StringTrimming.EllipsisCharacter;
            this.gBrushBack = new SolidBrush(this.BackColor);

            // Builds the brushes and paths right away so the first OnPaint has everything it draws
            // with.
            this.AfterResize();
        }

        protected override void Dispose(bool disposing)
        {
            if (this.gPenBorder != null)
                this.gPenBorder.Dispose();
            if (this.gBrushBack != null)
                this.gBrushBack.Dispose();
            if (this.gPath != null)
                this.gPath.Dispose();
            if (this.gBrushButton != null)
                this.gBrushButton.Dispose();
            if (this.gBrushFore != null)
                this.gBrushFore.Dispose();
            if (this.gSFCenter != null)
                this.gSFCenter.Dispose();
            if (this.gPenForeDash != null)
                this.gPenForeDash.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The gradient brushes are rebuilt on every call, because their endpoints span the current
        /// Height and their colors come from the properties. The border pen and text brush are
        /// created once and afterwards only recolored. When disabled, every color gets alpha 100
        /// out of 255, and the hover brush takes the normal colors, so hovering shows no change.
        /// </summary>
        private void GDIUpdate()
        {
            if (this.gBrushButton != null)
                this.gBrushButton.Dispose();
            if (this.gBrushButtonDown != null)
                this.gBrushButtonDown.Dispose();
            if (this.gBrushHoverButton != null)
                this.gBrushHoverButton.Dispose();

            if (this.gPenBorder == null)
                this.gPenBorder = new Pen(this.m_BorderColor, 1);
            if (this.gBrushFore == null)
                this.gBrushFore = new SolidBrush(this.ForeColor);
            if (this.gPenForeDash == null)
            {
                this.gPenForeDash = new Pen(Color.FromArgb(63, this.ForeColor));
                this.gPenForeDash.DashStyle = DashStyle.Dot;
            }

            if (this.Enabled)
            {
                // The gradient runs straight down from y 0 to y Height, so at the default 24-pixel
                // height Color1 sits at the top edge and Color2 at the bottom.
                this.gBrushButton = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height), this.Color1,
                    this.Color2);
                this.gBrushHoverButton = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height),
                    this.HoverColor1, this.HoverColor2);
                this.gBrushButtonDown = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height), this.Color2,
                    this.Color1);

                this.gPenBorder.Color = this.m_BorderColor;
                this.gBrushFore.Color = this.ForeColor;
            }
            else
            {
                this.gBrushButton = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height),
                    Color.FromArgb(100, this.Color1), Color.FromArgb(100, this.Color2));
                this.gBrushHoverButton = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height),
                    Color.FromArgb(100, this.Color1), Color.FromArgb(100, this.Color2));
                this.gBrushButtonDown = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height),
                    Color.FromArgb(100, this.Color2), Color.FromArgb(100, this.Color1));

                this.gPenBorder.Color = Color.FromArgb(100, this.m_BorderColor);
                this.gBrushFore.Color = Color.FromArgb(100, this.ForeColor);
            }
        }

        /// <summary>
        /// Region clips the control's window to the shape. OnResize calls this method before
        /// invalidating, so the repaint already uses the new shapes.
        /// </summary>
        private void AfterResize()
        {
            this.GDIUpdate();

            int width = this.Width;
            int height = this.Height;
            // An octagon that trims each corner by one or two pixels. For 88 by 24 the points are
            // (1,0), (87,0), (88,1), (88,22), (86,24), (2,24), (0,22), (0,1).
            Point[] edge = {
                                        new Point(1, 0),
                                        new Point(width - 1, 0),
                                        new Point(width, 1),
                                        new Point(width, height - 2),
                                        new Point(width - 2, height),
                                        new Point(2, height),
                                        new Point(0, height - 2),
                                        new Point(0, 1)
                                    };

            this.gPath.Reset();
            this.gPath.AddLines(edge);
            this.gPath.CloseFigure();

            this.Region = new Region(this.gPath);

            // Arc radius for the drawn outline. At 88 by 24 the top arcs are 5.2 across and start
            // at x 0 and x 81.8. The bottom arcs are 6.2 across and start at y 16.8, so the curves
            // end at pixels 87 and 23, inside the clipped region.
            float d = 2.6f;

            this.gPath.Reset();
            this.gPath.AddArc(0, 0, d * 2, d * 2, 180, 90);
            this.gPath.AddArc(width - 2 * d - 1, 0, d * 2, d * 2, 270, 90);
            this.gPath.AddArc(width - 2 * d - 2, height - 2 * d - 2, d * 2 + 1, d * 2 + 1, 0, 90);
            this.gPath.AddArc(0, height - 2 * d - 2, d * 2 + 1, d * 2 + 1, 90, 90);
            this.gPath.CloseFigure();
        }

        #region [ EVENTS ]

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clearing with smoothing off paints the whole background; antialiasing is then
            // switched on only for the rounded fill and its border.
            e.Graphics.SmoothingMode = SmoothingMode.None;
            e.Graphics.Clear(BackColor);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            if (this.mouseDown)
            {
                e.Graphics.FillPath(this.gBrushButtonDown, this.gPath);
            }
            else if (this.mouseHover)
            {
                e.Graphics.FillPath(this.gBrushHoverButton, this.gPath);
            }
            else
            {
                e.Graphics.FillPath(this.gBrushButton, this.gPath);
            }
            e.Graphics.DrawPath(this.gPenBorder, this.gPath);

            e.Graphics.SmoothingMode = SmoothingMode.None;

            if (this.m_Focused)
            {
                // Inset two pixels. The start at 2 plus a width of Width - 5 puts the right edge
                // at Width - 3, since DrawRectangle also covers the pixel at x + width.
                Rectangle rect = new Rectangle(2, 2, this.ClientRectangle.Width - 5, this.ClientRectangle.Height - 5);
                e.Graphics.DrawRectangle(this.gPenForeDash, rect);
            }

            e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Moving the text rectangle from (1,1) to (2,2) while pressed nudges the label down
            // and to the right, which gives the pushed look.
            if (this.mouseDown)
            {
                e.Graphics.DrawString(this.Text, this.Font, this.gBrushFore, new Rectangle(2, 2, this.Width - 2, this.Height - 2),
                    this.gSFCenter);
            }
            else
            {
                e.Graphics.DrawString(this.Text, this.Font, this.gBrushFore, new Rectangle(1, 1, this.Width - 2, this.Height - 2),
                    this.gSFCenter);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            this.AfterResize();
            this.Invalidate();
            base.OnResize(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // Reuses OnMouseMove to work out mouseDown and mouseHover from the press position and
            // the buttons now held, so pressing and dragging follow one rule.
            this.OnMouseMove(mevent);

            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (this.mouseDown)
            {
                this.mouseDown = false;
                this.Invalidate();
            }
            base.OnMouseUp(mevent);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            bool mh = this.ClientRectangle.Contains(mevent.X, mevent.Y);
            // Counts as pressed only while the left button is held and the pointer is inside;
            // dragging out of the button clears mouseDown without a release.
            bool md = (MouseButtons & MouseButtons.Left) != 0 ? mh : false;

            // Invalidates only when a flag changes, so plain movement inside the button causes no
            // repaint.
            if (this.mouseDown != md || this.mouseHover != mh)
            {
                this.mouseDown = md;
                this.mouseHover = mh;
                this.Invalidate();
            }

            base.OnMouseMove(mevent);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (this.mouseDown || this.mouseHover)
            {
                this.mouseDown = false;
                this.mouseHover = false;
                this.Invalidate();
            }

            base.OnMouseLeave(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            // The null check covers a ForeColor change that arrives before GDIUpdate has created
            // gBrushFore. The dash pen gets the new color at alpha 63, about a quarter of full
            // opacity.
            if (this.gBrushFore != null)
            {
                this.gBrushFore.Color = this.ForeColor;
                this.Invalidate();
            }

            if (this.gPenForeDash == null)
            {
                this.gPenForeDash = new Pen(Color.FromArgb(63, this.ForeColor));
            }
            else
            {
                this.gPenForeDash.Color = Color.FromArgb(63, this.ForeColor);
            }

            base.OnForeColorChanged(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (this.gBrushBack == null)
            {
                this.gBrushBack = new SolidBrush(this.BackColor);
            }
            else
            {
                this.gBrushBack.Color = this.BackColor;
            }
            this.Invalidate();
            base.OnBackColorChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Rebuilds the brushes with or without the alpha-100 disabled tint before repainting.
            this.GDIUpdate();
            this.Invalidate();
            base.OnEnabledChanged(e);
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Each color setter rebuilds the brushes through GDIUpdate, since a gradient brush takes
        /// its colors when it is created.
        /// </summary>
        [Category("Appearance")]
        public Color Color1
        {
            get { return this.m_Color1; }
            set
            {
                this.m_Color1 = value;
                this.GDIUpdate();
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public Color Color2
        {
            get { return this.m_Color2; }
            set
            {
                this.m_Color2 = value;
                this.GDIUpdate();
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public Color HoverColor1
        {
            get { return this.m_HoverColor1; }
            set
            {
                this.m_HoverColor1 = value;
                this.GDIUpdate();
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public Color HoverColor2
        {
            get { return this.m_HoverColor2; }
            set
            {
                this.m_HoverColor2 = value;
                this.GDIUpdate();
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public Color BorderColor
        {
            get { return this.m_BorderColor; }
            set
            {
                this.m_BorderColor = value;
                this.GDIUpdate();
                this.Invalidate();
            }
        }

        [Category("Appearance")]
        public bool ShowFocusRect
        {
            get { return this.m_ShowFocusRect; }
            set { this.m_ShowFocusRect = value; }
        }

        #endregion

        /// <summary>
        /// m_Focused decides whether OnPaint draws the inset focus rectangle.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            this.m_Focused = true;
            this.Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.m_Focused = false;
            this.Invalidate();
            base.OnLostFocus(e);
        }
    }
}
