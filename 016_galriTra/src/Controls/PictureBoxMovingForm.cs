/*
 * A picture box that lets the user drag the form it sits on by moving the mouse with the left
 * button held over it. When dragging is allowed, each such move releases mouse capture, walks up
 * the parent chain to find a form, and sends that window a message through SendMessage. The base
 * move handling runs in every case.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace galriTra.Controls
{
    public class PictureBoxMovingForm : PictureBox
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern uint SendMessage(IntPtr handle, uint uMsg, uint wParam, uint lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        private bool m_CanDragForm = true;

        public PictureBoxMovingForm()
        {
            Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);

        }

        public bool CanDragForm
        {
            get { return m_CanDragForm; }
            set { m_CanDragForm = value; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if ((e.Button & System.Windows.Forms.MouseButtons.Left) != 0)
            {
                // With dragging turned off, the move is handled as usual and nothing is sent.
                if (!m_CanDragForm)
                {
                    base.OnMouseMove(e);
                    return;
                }

                // Capture is released first, so the box no longer keeps mouse input while the
                // window receiving the message acts on it.
                Capture = false;
                Control parent = this;
                // The walk stops at the first ContainerControl by taking its ParentForm. Otherwise
                // it stops at a Form or at a control with no parent.
                do
                {
                    if (parent is ContainerControl)
                    {
                        parent = (parent as ContainerControl).ParentForm;
                        break;
                    }
                    parent = parent.Parent;
                } while (!(parent is Form) && parent.Parent != null);
                   SendMessage(parent.Handle, 0xA1, 0x02, 0);
            }
            base.OnMouseMove(e);
        }

    }
}
