/*
 * Draws a row of image buttons right-aligned along the top edge of the control and raises
 * OnButtonClick with the ControlButton that was pressed and released. Buttons[0] sits at the right
 * edge, and each later entry is placed one ButtonSize plus ButtonMargin further left. The mouse
 * handlers keep two indices, the hovered button and the pressed button, with -1 meaning none, and
 * call Invalidate. OnPaint then chooses each button's bitmap from those indices. ButtonNumber is
 * the shared hit test used by painting and by the move, press and release handlers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace galriTra.Controls
{
    public class lanvariaControlBox : Control
    {
        /// <summary>
        /// Обработчик событий
        /// </summary>
        public event EventHandler OnButtonClick;

        /// <summary>
        /// ButtonUp is the fallback for the other two states, and a button that has no ButtonUp is
        /// not drawn while at rest.
        /// </summary>
        public class ControlButton
        {
            public Bitmap ButtonUp;
            public Bitmap ButtonOver;
            public Bitmap ButtonDown;
            public string Hint = "";
            public object Tag;
            #region Методы
            public ControlButton()
            {
            }
            #endregion
        }

        /// <summary>
        /// Подсказка
        /// </summary>
        private ToolTip tool = new ToolTip();
        /// <summary>
        /// Assigning a new array does not repaint; call Invalidate afterwards so the new images
        /// appear.
        /// </summary>
        public ControlButton[] Buttons = new ControlButton[0];
        private int m_ButtonSize = 14;
        public int ButtonSize
        {
            get { return m_ButtonSize; }
            // The control's own size is not adjusted here, so buttons that no longer fit in Width
            // are drawn partly or wholly left of the visible area.
            set { if (m_ButtonSize != value) { m_ButtonSize = value; Invalidate(); } }
        }
        private int m_ButtonMargin = 1;
        public int ButtonMargin
        {
            get { return m_ButtonMargin; }
            set { if (m_ButtonMargin != value) { m_ButtonMargin = value; Invalidate(); } }
        }
        /// <summary>
        /// Index of the button under the pointer, or -1.
        /// </summary>
        private int m_MouseOver = -1;
        /// <summary>
        /// Index of the button on which the left mouse button went down, or -1 when none is held.
        /// </summary>
        private int m_MouseDown = -1;

        public lanvariaControlBox()
            : base()
        {
            // Starts as a one-button square; the owner must widen it to show more buttons, because
            // every position is measured from Width.
            this.Bounds = new Rectangle(new Point(0, 0), 
                new Size(m_ButtonSize, m_ButtonSize));
            // Anchoring to the right keeps the right-aligned buttons in place when the parent
            // resizes.
            this.Anchor = AnchorStyles.Right | AnchorStyles.Top;

            // ResizeRedraw is needed because every button position depends on Width; the buffering
            // flags stop flicker during the frequent hover repaints.
            this.SetStyle(ControlStyles.UserPaint
                    | ControlStyles.ResizeRedraw
                    | ControlStyles.AllPaintingInWmPaint
                    | ControlStyles.DoubleBuffer, true);
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
                tool.Dispose();
            }
            catch { }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (this.Buttons != null)
                {
                    Bitmap bmp = null;
                    // The pointer position is read again here, and m_MouseOver is cleared if the
                    // pointer has left the buttons.
                    Point Position = this.PointToClient(Control.MousePosition);
                    int MyPos = this.ButtonNumber(Position.X, Position.Y);
                    if (MyPos == -1) m_MouseOver = -1;
                    for (int i = 0; i < this.Buttons.Length; i++)
                    {
                        if (i == m_MouseDown)
                        {
                            // A pressed button shows its down image, falling back to over and then
                            // up, only while the pointer is still over it; once the pointer is
                            // dragged off, it looks released.
                            if (m_MouseDown == m_MouseOver)
                            {
                                bmp = Buttons[i].ButtonDown;
                                if(bmp == null) bmp = Buttons[i].ButtonOver;
                                if(bmp == null) bmp = Buttons[i].ButtonUp;
                            }
                            else
                                bmp = Buttons[i].ButtonUp;
                        }
                        else if (i == m_MouseOver && m_MouseDown == -1)
                        {
                            // Hover images show only while no button is held, so dragging across
                            // other buttons does not light them.
                            bmp = Buttons[i].ButtonOver;
                            if (bmp == null) bmp = Buttons[i].ButtonUp;
                        }
                        else
                            bmp = Buttons[i].ButtonUp;


                        // Button i starts at x = Width - (i + 1) * ButtonSize - i * ButtonMargin;
                        // with Width 60, size 14 and margin 1, button 0 covers 46 to 59 and button
                        // 1 covers 31 to 44.
                        if (bmp != null)
                            CGraphic.DrawResourceImage(e.Graphics, bmp,
                                new Rectangle(this.Width - (i + 1) * m_ButtonSize - (i) * m_ButtonMargin, 0, m_ButtonSize, m_ButtonSize));
                    }
                }
            }
            catch (Exception _ex)
            {
                _ex.ToString();
            }
        }

        /// <summary>
        /// With Width 60, size 14, margin 1 and three buttons, x = 44 gives n = (60 - 44 - 1) / 15
        /// = 1 and passes x &gt;= 31. x = 45 gives n = 0 but fails x &gt;= 46, so it returns -1.
        /// Any y outside 0 to 13 also returns -1.
        /// </summary>
        private int ButtonNumber(int MouseX, int MouseY)
        {
            int n;
            if (MouseY >= 0 && MouseY < m_ButtonSize
                && MouseX < this.Width && MouseX >= (this.Width - this.Buttons.Length * m_ButtonSize - (this.Buttons.Length - 1) * m_ButtonMargin))
                n = (this.Width - MouseX - 1) / (m_ButtonSize + m_ButtonMargin);
            else n = -1;
            // Rejects points in the margin between two buttons, which the division alone would map
            // to the button on their right.
            if (MouseX >= (this.Width - (n + 1) * m_ButtonSize - n * m_ButtonMargin))
                return n;
            else return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int Tmp = this.ButtonNumber(e.X, e.Y);
            // The pressed index is dropped whenever the left mouse button is not held, so later
            // hovering is drawn normally.
            if ((MouseButtons & MouseButtons.Left) == 0) m_MouseDown = -1;
            if (m_MouseOver != Tmp)
            {
                // Toggling Active hides any tooltip still showing for the previous button before
                // the new hint is set.
                this.tool.Active = false;
                this.tool.Active = true;
                if (Tmp != -1 && Buttons[Tmp].Hint != null && Buttons[Tmp].Hint != "")
                    this.tool.SetToolTip(this, Buttons[Tmp].Hint);
                this.m_MouseOver = Tmp;
                this.Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_MouseOver != -1)
            {
                this.m_MouseOver = -1;
                this.Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            int Tmp = this.ButtonNumber(e.X, e.Y);
            // Stored even when it is -1, so a press outside the buttons clears any earlier pressed
            // index.
            this.m_MouseDown = Tmp;
            if (Tmp != -1) Invalidate();
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left) return;
            int Tmp = this.ButtonNumber(e.X, e.Y);
            if (m_MouseDown != -1)
            {
                // A click counts only when the release happens over the same button that was
                // pressed; a release elsewhere just cancels the pressed look.
                if (m_MouseDown == Tmp)
                {
                    // Both indices are reset before the event is raised, so handlers find no
                    // button marked as pressed or hovered.
                    this.m_MouseOver = -1;
                    m_MouseDown = -1;
                    this.Invalidate();
                    // The sender is the clicked ControlButton rather than this control, so
                    // handlers tell buttons apart by its identity or its Tag.
                    if (OnButtonClick != null)
                        OnButtonClick(Buttons[Tmp], new EventArgs());
                }
                else
                {
                    m_MouseDown = -1;
                    this.Invalidate();
                }
            }
        }
    }
}
