/*
 * Draws one straight line along a single edge of an otherwise empty control. BevelType picks the
 * edge, and LineMargin pulls both ends of the line inward. The line is stroked with one Pen that
 * the control creates, recolors and restyles through LineColor and LineDashStyle, and later
 * disposes. Every property setter invalidates, so the next OnPaint redraws with the new settings.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
    public class OBevel : Control
    {
        private EBevelType m_BevelType = EBevelType.LineBottom;
        /// <summary>
        /// Owned by this control: LineColor and LineDashStyle change this pen in place rather than
        /// replacing it, and Dispose releases it.
        /// </summary>
        private Pen m_LinePen = null;
        private int m_LineMargin = 0;

        public OBevel()
        {
            // ResizeRedraw makes any size change repaint the whole control, so the line follows
            // the new bottom or right edge.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Size = new Size(100, 100);

            this.m_LinePen = new Pen(Color.Black);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Coordinates stop at Width - 1 and Height - 1 because those are the last pixel column
            // and row. For a control 100 wide with LineMargin 5, LineBottom runs from x 5 to x 94.
            // A BevelType value not listed in this switch draws nothing.
            switch (this.m_BevelType)
            {
                case EBevelType.LineBottom:
                    e.Graphics.DrawLine(this.m_LinePen, this.m_LineMargin, this.Height - 1, this.Width - 1 - this.m_LineMargin,
                        this.Height - 1);
                    break;
                case EBevelType.LineTop:
                    e.Graphics.DrawLine(this.m_LinePen, this.m_LineMargin, 0, this.Width - 1 - this.m_LineMargin, 0);
                    break;
                case EBevelType.LineRight:
                    e.Graphics.DrawLine(this.m_LinePen, this.Width - 1, this.m_LineMargin, this.Width - 1,
                        this.Height - 1 - this.m_LineMargin);
                    break;
                case EBevelType.LineLeft:
                    e.Graphics.DrawLine(this.m_LinePen, 0, this.m_LineMargin, 0, this.Height - 1 - this.m_LineMargin);
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.m_LinePen.Dispose();

            base.Dispose(disposing);
        }

        #region [ Properties ]

        public EBevelType BevelType
        {
            get { return this.m_BevelType; }
            set
            {
                this.m_BevelType = value;
                this.Invalidate();
            }
        }

        public Color LineColor
        {
            get { return this.m_LinePen.Color; }
            set
            {
                this.m_LinePen.Color = value;
                this.Invalidate();
            }
        }

        public DashStyle LineDashStyle
        {
            get { return this.m_LinePen.DashStyle; }
            set
            {
                // Custom is stored as Solid, so reading LineDashStyle after assigning Custom
                // returns Solid.
                if (value == DashStyle.Custom)
                    this.m_LinePen.DashStyle = DashStyle.Solid;
                else
                    this.m_LinePen.DashStyle = value;

                this.Invalidate();
            }
        }

        public int LineMargin
        {
            get { return this.m_LineMargin; }
            set
            {
                this.m_LineMargin = value;
                this.Invalidate();
            }
        }

        #endregion
    }
}
