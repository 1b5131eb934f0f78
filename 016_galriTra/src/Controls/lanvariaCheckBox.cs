/*
 * A check box that paints all of itself and handles its own presses in place of the standard
 * CheckBox look and click behaviour. OnPaint draws the background, then the square and its fill,
 * the selection and focus cues, the X mark, optional arrow images, and finally the label with an
 * optional parenthesised gray text. OnMouseDown splits a left press by horizontal zone: toggle the
 * box (or raise OnClick), raise OnClick for the label, or raise OnUp or OnDown for the two arrow
 * slots. A toggle from the mouse goes through base.Checked and raises OnCheck. Setting the public
 * Checked property sets m_IsExtInitializing, so OnCheckedChanged skips OnCheck for changes made in
 * code. The static font settings from SetLongFont only affect Font values assigned after the call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
    public class lanvariaCheckBox : CheckBox
    {
        /// <summary>
        /// Default palette; assigning ColorGroup overwrites every colour field below except none of
        /// the layout values.
        /// </summary>
        private Color m_ArrowsColor = Color.FromArgb(120, 133, 144);
        private Color m_NotCheckedColor = Color.FromArgb(170, 170, 170);
        private Color m_DisabledColor = Color.FromArgb(248, 249, 250);
        private Color m_DisabledBackColor = Color.FromArgb(248, 249, 250);
        private Color m_RectColor = Color.FromArgb(120, 133, 144);
        private Color m_MarkColor = Color.FromArgb(120, 133, 144);
        private Color m_GrayColor = Color.FromArgb(234, 238, 242);
        private Color m_SelColor = Color.FromArgb(185, 197, 207);
        private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
        /// <summary>
        /// Static, so shared by every instance; written by SetLongFont and read only by the Font
        /// setter.
        /// </summary>
        private static FontFamily m_family = null;
        private static float m_sizecoef = 1f;
        public Color ArrowsColor
        {
            get
            {
                return m_ArrowsColor;
            }
            set
            {
                m_ArrowsColor = value;
                Invalidate();
            }
        }
        public Color NotCheckedColor
        {
            get
            {
                return m_NotCheckedColor;
            }
            set
            {
                m_NotCheckedColor = value;
                Invalidate();
            }
        }
        public Color DisabledColor
        {
            get
            {
                return m_DisabledColor;
            }
            set
            {
                m_DisabledColor = value;
                Invalidate();
            }
        }
        public Color DisabledBackColor
        {
            get
            {
                return m_DisabledBackColor;
            }
            set
            {
                m_DisabledBackColor = value;
                Invalidate();
            }
        }
        public Color RectColor
        {
            get
            {
                return m_RectColor;
            }
            set
            {
                m_RectColor = value;
                Invalidate();
            }
        }
        public Color MarkColor
        {
            get
            {
                return m_MarkColor;
            }
            set
            {
                m_MarkColor = value;
                Invalidate();
            }
        }
        public Color GrayColor
        {
            get
            {
                return m_GrayColor;
            }
            set
            {
                m_GrayColor = value;
                Invalidate();
            }
        }
        public Color SelColor
        {
            get
            {
                return m_SelColor;
            }
            set
            {
                m_SelColor = value;
                Invalidate();
            }
        }
        public EColorGroup ColorGroup
        {
            get
            {
                return m_ColorGroup;
            }
            // Indexes the ClientColors tables by the enum's integer value. NotCheckedColor and
            // DisabledBackColor get fixed colours whatever the group. Unlike the other setters
            // this does not call Invalidate, so the new colours appear on the next repaint.
            set
            {
                m_ColorGroup = value;
                m_ArrowsColor = ClientColors.c_MainColor[(int)value];
                m_MarkColor = ClientColors.c_MainColor[(int)value];
                m_RectColor = ClientColors.c_MainColor[(int)value];
                m_NotCheckedColor = Color.Black;
                m_SelColor = ClientColors.c_GridFocusedRowBackColor[(int)value];
                m_GrayColor = ClientColors.c_Shadow[(int)value];
                m_DisabledColor = ClientColors.c_DisabledColor[(int)value];
                m_DisabledBackColor = Color.White;
            }
        }
        /// <summary>
        /// Set by SuspendLayout and cleared by ResumeLayout; while set, OnPaint returns at once.
        /// These methods hide Control's, so they only take effect when called through this type.
        /// ResumeLayout does not invalidate, so a repaint has to come from elsewhere.
        /// </summary>
        bool stopRefresh = false;
        public new void SuspendLayout()
        {
            stopRefresh = true;
        }
        public new void ResumeLayout()
        {
            stopRefresh = false;
        }
        /// <summary>
        /// When set, OnMouseDown widens the toggle zone by the measured width of the label and gray
        /// text.
        /// </summary>
        bool m_CheckByRow = false;
        public bool CheckByRow
        {
            get
            {
                return m_CheckByRow;
            }
            set
            {
                m_CheckByRow = value;
                Invalidate();
            }
        }
        /// <summary>
        /// When set, a press on the box raises OnClick instead of toggling. Changing it does not
        /// repaint, since painting never reads it.
        /// </summary>
        bool m_BlockCheckBoxes = false;
        public bool BlockCheckBoxes
        {
            get
            {
                return m_BlockCheckBoxes;
            }
            set
            {
                m_BlockCheckBoxes = value;
            }
        }
        /// <summary>
        /// Selected takes priority over Gray for the square's fill and also adds dotted lines
        /// across the top and bottom edges.
        /// </summary>
        bool m_Selected = false;
        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                m_Selected = value;
                Invalidate();
            }
        }
        bool m_Gray = false;
        public bool Gray
        {
            get
            {
                return m_Gray;
            }
            set
            {
                m_Gray = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Side of the square in pixels. It also moves the label: top = TopMargin + (RectSize - 13)
        /// / 2, so RectSize 17 with TopMargin 3 puts the text at y = 5.
        /// </summary>
        private int m_RectSize = 13;
        public int RectSize
        {
            get
            {
                return m_RectSize;
            }
            set
            {
                m_RectSize = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Span of the X mark; only half of it (integer division) is drawn, centred in the square.
        /// With RectSize 13 and XSize 13: 13/2 = 6, so each diagonal runs from offset (13-6)/2 =
        /// 3.5 to (13+6)/2 = 9.5.
        /// </summary>
        private int m_XSize = 13;
        [DefaultValue(13)]
        public int XSize
        {
            get
            {
                return m_XSize;
            }
            set
            {
                m_XSize = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Shown as "(GrayText)" after the label, but only when the label is drawn without
        /// truncation.
        /// </summary>
        private string m_GrayText = "";
        public string GrayText
        {
            get
            {
                return m_GrayText;
            }
            set
            {
                m_GrayText = value;
                Invalidate();
            }
        }
        /// <summary>
        /// With ShowUpDown, 2 * ArrowWidth = 28 pixels at the right edge are kept free of text and
        /// reserved for the arrow press zones.
        /// </summary>
        private int ArrowWidth = 14;
        private bool m_ShowUpDown = false;
        public bool ShowUpDown
        {
            get
            {
                return m_ShowUpDown;
            }
            set
            {
                m_ShowUpDown = value;
                Invalidate();
            }
        }
        /// <summary>
        /// LeftMargin and TopMargin give the top-left corner of the square; label and press zones
        /// are measured from it.
        /// </summary>
        private int m_LeftMargin = 3;
        public int LeftMargin
        {
            get
            {
                return m_LeftMargin;
            }
            set
            {
                m_LeftMargin = value;
                Invalidate();
            }
        }
        private int m_TopMargin = 3;
        public int TopMargin
        {
            get
            {
                return m_TopMargin;
            }
            set
            {
                m_TopMargin = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Blocks mouse toggling and OnCheck, but a value set in code still changes Checked.
        /// </summary>
        public bool Readonly = false;

        /// <summary>
        /// Chooses the wrapped or truncated text branch in OnPaint. The setter does not repaint.
        /// </summary>
        private bool m_bWordWrap;
        public bool WordWrap
        {
            get
            {
                return m_bWordWrap;
            }
            set
            {
                m_bWordWrap = value;
            }
        }

        public event EventHandler ColumnChecked;
        /// <summary>
        /// Within this class, ColumnChecked is raised only by this method, which outside code
        /// calls.
        /// </summary>
        public void DoColumnChecked()
        {
            if (ColumnChecked != null)
                ColumnChecked(this, new EventArgs());
        }
        public event DoClick OnClick;
        public event DoCheck OnCheck;
        public event MouseEventHandler CustomMouseDown;
        public event DoUp OnUp;
        public event DoDown OnDown;
        /// <summary>
        /// The font is assigned through the overridden setter, so a SetLongFont call made
        /// beforehand already applies here. With UserMouse the control handles mouse input itself,
        /// which OnMouseDown depends on.
        /// </summary>
        public lanvariaCheckBox()
        {
            Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
            this.SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);
            this.UseMnemonic = false;
        }
        /// <summary>
        /// A zero or negative coefficient falls back to 1. A null family turns substitution off for
        /// later assignments; fonts already assigned are unchanged.
        /// </summary>
        public static void SetLongFont(FontFamily family, float sizecoef)
        {
            m_sizecoef = sizecoef > 0f ? sizecoef : 1f;
            m_family = family;
        }
        [DefaultValue(typeof(System.Drawing.Font), "Microsoft Sans Serif, 11px")]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            // With a family set, the size is scaled and style and unit are kept. For example,
            // coefficient 1.2 and an 11px font give 13.2px in the substituted family.
            set
            {
                if (m_family != null && value != null)
                {
                    base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
                    return;
                }
                base.Font = value;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (stopRefresh)
                return;
            Color bc = this.BackColor;
            lanvariaCheckBoxList obj = this.Parent as lanvariaCheckBoxList;
            // Checked for two levels up so a box hosted inside an intermediate container of a
            // lanvariaCheckBoxList still takes the list's current back colour. This assumes Parent
            // is non-null whenever the first cast fails.
            if (obj == null)
                obj = this.Parent.Parent as lanvariaCheckBoxList;

            if (obj != null)
                bc = obj.CurrentBackColor;

            // Only the clip rectangle is repainted with the background, so a partial invalidation
            // leaves the rest as it was.
            Brush brback = new SolidBrush(bc);
            e.Graphics.FillRectangle(brback, e.ClipRectangle);
            brback.Dispose();

            Brush br;

            // Fill priority is disabled colour, then Selected, then Gray, then white.
            if (this.Enabled)
            {
                if (Selected)
                    br = new SolidBrush(m_SelColor);
                else if (Gray)
                    br = new SolidBrush(m_GrayColor);
                else br = new SolidBrush(Color.White);
            }
            else
                br = new SolidBrush(m_DisabledColor);
            Rectangle rc = new Rectangle(LeftMargin, TopMargin, RectSize, RectSize);
            e.Graphics.FillRectangle(br, rc);
            br.Dispose();

            Pen pn = new Pen(this.m_MarkColor, 1.0f);
            if (Selected)
            {
                pn.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                e.Graphics.DrawLine(pn, new Point(0, 0), new Point(this.Width, 0));
                e.Graphics.DrawLine(pn, new Point(0, this.Height - 1), new Point(this.Width, this.Height - 1));
                pn.Dispose();
            }
            rc = new Rectangle(LeftMargin, TopMargin, RectSize, RectSize);
            pn = new Pen(this.m_RectColor);
            e.Graphics.DrawRectangle(pn, rc);
            // Focus cue is a dotted square inset by 2 pixels, drawn with the border colour
            // lightened twice and without antialiasing so the dots stay crisp.
            if (this.Focused)
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                Pen p = new Pen(ControlPaint.Light(ControlPaint.Light(m_RectColor)), 1.0f);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                e.Graphics.DrawRectangle(p, LeftMargin + 2, TopMargin + 2, RectSize - 4, RectSize - 4);
                p.Dispose();
            }
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Two 2-pixel diagonals form the X, drawn with antialiasing switched on just above.
            if (Checked)
            {
                pn = new Pen(this.m_MarkColor);
                pn.Width = 2;
                e.Graphics.DrawLine(pn, LeftMargin + (m_RectSize - m_XSize / 2) / 2f, TopMargin + (m_RectSize - m_XSize / 2) / 2f, LeftMargin + (m_RectSize + m_XSize / 2) / 2f, TopMargin + (m_RectSize + m_XSize / 2) / 2f);
                e.Graphics.DrawLine(pn, LeftMargin + (m_RectSize - m_XSize / 2) / 2f, TopMargin + (m_RectSize + m_XSize / 2) / 2f, LeftMargin + (m_RectSize + m_XSize / 2) / 2f, TopMargin + (m_RectSize - m_XSize / 2) / 2f);
            }
            pn.Dispose();
            // Only the X and Y of each rectangle are used and the images are drawn at their own
            // size. For Width 200 the images start at x = 182 and x = 172. Both arrows take
            // DisabledColor unless the box is checked or selected.
            if (this.m_ShowUpDown)
            {
                Rectangle rcUp = new Rectangle(this.Width - this.ArrowWidth - 4, TopMargin - 1, this.ArrowWidth, this.Height);
                Rectangle rcDown = new Rectangle(this.Width - this.ArrowWidth * 2, TopMargin, this.ArrowWidth, this.Height);
                Color cl = this.m_ArrowsColor;
                if (!Checked && !m_Selected)
                {
                    cl = this.m_DisabledColor;
                }
                e.Graphics.DrawImage(CGraphic.GetTriangePicture(false, cl), rcUp.X, rcUp.Y);
                e.Graphics.DrawImage(CGraphic.GetTriangePicture(true, cl), rcDown.X, rcDown.Y);
            }
            e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
            br = new SolidBrush(this.ForeColor);
            // In the arrows layout, an unchecked, unselected row draws its text in
            // NotCheckedColor.
            if (!Checked && this.m_ShowUpDown && !m_Selected)
            {
                br = new SolidBrush(m_NotCheckedColor);
            }

            int top = this.TopMargin + (this.RectSize - 13) / 2;
            string strText = this.Text;
            // Available width is Width - RectSize - 3 - LeftMargin, minus 28 with arrows. For
            // example, 200 - 13 - 3 - 3 - 28 = 153.
            if (!WordWrap)
            {
                strText = galriTra.TextFunctions.GetTextInWidth(e.Graphics, strText,
                    this.Font, this.Width - this.RectSize - 3 - this.LeftMargin - (this.m_ShowUpDown ? this.ArrowWidth * 2 : 0));
                SizeF sz = new SizeF();
                sz = e.Graphics.MeasureString(strText, Font);
                e.Graphics.DrawString(strText, this.Font, br, this.LeftMargin + 3 + this.RectSize, top);
                // Comparing to Text detects truncation: a shortened label skips the gray text
                // entirely. Otherwise the gray text starts right after the measured label and is
                // truncated to what remains.
                if (strText == this.Text & this.GrayText != "")
                {
                    br = new SolidBrush(Color.FromArgb(131, 130, 129));
                    if (!Checked && this.m_ShowUpDown && !m_Selected)
                    {
                        br = new SolidBrush(m_NotCheckedColor);
                    }

                    strText = "(" + this.GrayText + ")";
                    strText = galriTra.TextFunctions.GetTextInWidth(e.Graphics, strText, this.Font, this.Width - this.RectSize - 3 - this.LeftMargin - sz.Width - (this.m_ShowUpDown ? this.ArrowWidth * 2 : 0));
                    e.Graphics.DrawString(strText, this.Font, br, this.LeftMargin + 3 + this.RectSize + sz.Width, top);
                }
            }
            else
            {
                // The wrapped text is measured against the width right of the square, then drawn
                // in a rectangle of that measured height.
                SizeF sz = new SizeF();
                sz = e.Graphics.MeasureString(strText, this.Font, this.Width - (this.LeftMargin + 3 + this.RectSize));
                e.Graphics.DrawString(strText, this.Font, br, new Rectangle(LeftMargin + 3 + RectSize, top, this.Width - (LeftMargin + 3 + RectSize), Convert.ToInt32(sz.Height)));
            }
            br.Dispose();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The press is not passed to the base, so no click follows on release (Mono's base clicks while it holds the capture).
            this.Capture = false;
            if (Readonly) return;
            // The measured string always includes the parenthesised GrayText. With CheckByRow, the
            // toggle zone therefore reaches the end of the gray text.
            int gwidth = 0;
            int width = 0;
            bool clickRaised = false;
            SizeF sz = new SizeF();
            Graphics gr = this.CreateGraphics();
            sz = gr.MeasureString(this.Text + " (" + GrayText + ")", this.Font);
            gwidth = (int)sz.Width;
            gr.Dispose();
            if (this.CheckByRow) width = gwidth;
            // Without CheckByRow the toggle zone is strictly between LeftMargin and LeftMargin + 3
            // + RectSize; with defaults that is x from 4 to 18.
            if (e.Button == System.Windows.Forms.MouseButtons.Left & e.X > LeftMargin & e.X < this.RectSize + 3 + this.LeftMargin + width &
            e.Y > 0 & e.Y < this.Height)
            {
                if (!this.BlockCheckBoxes)
                    base.Checked = !base.Checked;
                else if (this.OnClick != null)
                {
                    clickRaised = true;
                    this.OnClick(this);
                }
            }
            // This zone starts where the box zone ends without CheckByRow, so a click on the label
            // can both toggle (with CheckByRow) and raise OnClick; with BlockCheckBoxes the same
            // press raises OnClick only once.
            if (e.Button == System.Windows.Forms.MouseButtons.Left & e.X > this.RectSize + 3 + this.LeftMargin & e.X < this.Width - (this.m_ShowUpDown ? this.ArrowWidth * 2 : 0) &
            e.Y > 0 & e.Y < this.Height)
            {
                if (this.OnClick != null && !clickRaised)
                    this.OnClick(this);
            }
            // The left arrow slot, from Width - 28 to Width - 14 with ArrowWidth 14, raises OnUp;
            // the rightmost 14 pixels raise OnDown. Both overlap nothing in the label zone because
            // that zone stops at Width - 28.
            if (this.m_ShowUpDown)
                if (e.Button == System.Windows.Forms.MouseButtons.Left & e.X > this.Width - ArrowWidth * 2 & e.X < this.Width - ArrowWidth &
                e.Y > 0 & e.Y < this.Height)
                {
                    if (this.OnUp != null)
                        OnUp(this);
                }
            if (this.m_ShowUpDown)
                if (e.Button == System.Windows.Forms.MouseButtons.Left & e.X > this.Width - ArrowWidth & e.X < this.Width &
                e.Y > 0 & e.Y < this.Height)
                {
                    if (this.OnDown != null)
                        OnDown(this);
                }
            // Raised for any mouse button, after the zone handlers, unless Readonly returned
            // earlier.
            if (this.CustomMouseDown != null)
                this.CustomMouseDown(this, e);
        }
        /// <summary>
        /// The base call comes first, so CheckedChanged fires for every change; OnCheck is limited
        /// to mouse toggles on a writable box.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (m_IsExtInitializing)
                return;
            if (Readonly) return;
            if (OnCheck != null)
                OnCheck(this, Checked);
        }
        protected bool m_IsExtInitializing = false;
        /// <summary>
        /// Hides CheckBox.Checked. Code that sets Checked through a CheckBox reference bypasses the
        /// flag and raises OnCheck.
        /// </summary>
        public new bool Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                m_IsExtInitializing = true;
                base.Checked = value;
                m_IsExtInitializing = false;
            }
        }
    }
}
