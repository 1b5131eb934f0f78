/*
 * A horizontal DevExpress scroll bar that stores three colors: arrow, bar and empty. They can be
 * set one at a time or all together from a color group. The ColorGroup setter looks up the bar and
 * empty colors in the ClientColors tables by the group's integer value, while each single-color
 * setter stores its value and calls Invalidate. The constructor turns on user painting and double
 * buffering and resizes the font through CGraphic.
 */
using DevExpress.XtraEditors;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Timers;

namespace galriTra.Controls
{
    public class lanvariaHScroll : DevExpress.XtraEditors.HScrollBar
    {
        public EColorGroup ColorGroup
        {
            get { return m_ColorGroup; }
            // The enum value indexes both ClientColors tables, so it must lie within their bounds.
            set
            {
                m_ColorGroup = value;
                m_ArrowColor = Color.White;
                m_BarColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

                m_EmptyColor = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];

                // For cgCommon, the arrow takes the empty color instead of white, so the two
                // colors end up equal.
                if (m_ColorGroup == EColorGroup.cgCommon)
                {
                    m_ArrowColor = m_EmptyColor;
                }
            }
        }
        EColorGroup m_ColorGroup;
        Color m_ArrowColor = Color.FromArgb(235, 240, 220);
        public Color ArrowColor
        {
            get
            {
                return m_ArrowColor;
            }
            set
            {
                m_ArrowColor = value;
                Invalidate();
            }
        }
        Color m_BarColor = Color.FromArgb(186, 74, 67);
        public Color BarColor
        {
            get
            {
                return m_BarColor;
            }
            set
            {
                m_BarColor = value;
                Invalidate();
            }
        }
        Color m_EmptyColor = Color.FromArgb(186, 74, 67);
        public Color EmptyColor
        {
            get
            {
                return m_EmptyColor;
            }
            set
            {
                m_EmptyColor = value;
                Invalidate();
            }
        }
        public lanvariaHScroll()
            : base()
        {
            // UserPaint, AllPaintingInWmPaint and DoubleBuffer together route painting through
            // WM_PAINT into an off-screen buffer.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
        }
    }
}
