/*
 * A picture box that can take focus and raises its own wheel event from the raw window message.
 * Handlers live in one delegate field that is changed only by compare-and-swap loops. WndProc
 * reads that field when a wheel message arrives, builds mouse event args from the message, invokes
 * the handlers, then still hands the message to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls
{
    public class PictureBoxMouseWheel : PictureBox
    {
        private int WM_MOUSEWHEEL = 0x020A;
        public PictureBoxMouseWheel()
        {
            // Selectable lets the box hold focus, and wheel messages are delivered to the focused
            // window.
            SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);
        }

        private MouseEventHandler eh;

        public event MouseEventHandler MouseWheelCustom
        {
            add
            {
                MouseEventHandler current = eh;
                MouseEventHandler expected;
                do
                {
                    expected = current;
                    MouseEventHandler combined = (MouseEventHandler)System.Delegate.Combine(expected, value);
                    // The swap succeeds only if no other thread changed the field since it was
                    // read; otherwise the loop retries with the newer delegate, so concurrent
                    // subscriptions are not lost.
                    current = System.Threading.Interlocked.CompareExchange(ref eh, combined, expected);
                } while (current != expected);
            }
            remove
            {
                MouseEventHandler current = eh;
                MouseEventHandler expected;
                do
                {
                    expected = current;
                    MouseEventHandler removed = (MouseEventHandler)System.Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref eh, removed, expected);
                } while (current != expected);
            }
        }


        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEWHEEL)
            {
                // Determining delta in a x64 and x32 compilable manner:
                int iDelta = IntPtr.Size == 8 ? (int)m.WParam.ToInt64() >> 16 : m.WParam.ToInt32() >> 16;
                // The Point constructor takes the low 16 bits of LParam as X and the high 16 bits
                // as Y; for this message they are screen coordinates.
                Point pp = new Point((int)m.LParam.ToInt64());

                // The delta is the signed high word of WParam, e.g. 0x00780000 gives 120 for one
                // notch up, and Clicks is fixed at 0.
                MouseEventArgs mea = new MouseEventArgs(MouseButtons.None, 0, pp.X, pp.Y, iDelta);
                if (eh != null)
                    eh(this, mea);
            }
            // The base call runs after the handlers, so default wheel handling still happens.
            base.WndProc(ref m);
        }
    }
}
