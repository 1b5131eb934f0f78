/*
 * A vertical DevExpress scroll bar with the same three colors as the horizontal one. Each color
 * setter here also builds a SolidBrush and keeps it in a private field before requesting a
 * repaint. The constructor sets a default size of 17 by 200 pixels and applies the same paint
 * styles and font update.
 */
using DevExpress.XtraEditors;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Timers;

namespace galriTra.Controls
{
    public class lanvariaScroll : DevExpress.XtraEditors.VScrollBar
    {
        public EColorGroup ColorGroup
        {
            get { return m_ColorGroup; }
            // Writes the backing fields directly, so the brush fields are not rebuilt and
            // Invalidate is not called. There is no cgCommon branch, so the arrow color is always
            // white.
            set
            {
                m_ColorGroup = value;
                m_ArrowColor = Color.White;
                m_BarColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

                m_EmptyColor = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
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
                // The brush is rebuilt from the new color before Invalidate is called.
                ArrowBrush = new SolidBrush(m_ArrowColor);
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
                BarBrush = new SolidBrush(m_BarColor);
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
                // Reads the EmptyColor property, which returns the value stored one line above.
                BackBrush = new SolidBrush(EmptyColor);
                Invalidate();
            }
        }
        /// <summary>
        /// These stay null until the matching color property is assigned, because the field
        /// initializers set only colors.
        /// </summary>
        Brush BackBrush;
        Brush BarBrush;
        Brush ArrowBrush;

        public lanvariaScroll()
            : base()
        {
            Width = 17;
            Height = 200;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
        }
    }
}
