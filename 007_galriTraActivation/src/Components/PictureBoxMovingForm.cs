using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
    /// <summary>
    /// Picture box that, while the left button is held and dragged over it, moves the window that
    /// holds it.
    /// </summary>
    public class PictureBoxMovingForm : PictureBox
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet=CharSet.Unicode)]
        private static extern uint SendMessage(IntPtr handle, uint uMsg, uint wParam, uint lParam);

        bool m_CanDragForm = true;
        public PictureBoxMovingForm()
            : base()
        {
            // Converts 8.25 points to pixels at 96 DPI, 8.25 * 96 / 72 = 11, so the font size does
            // not follow the system DPI setting.
            float fontSize = (float)8.25;
            string fontFamily = "Microsoft Sans Serif";
            this.Font = new System.Drawing.Font(fontFamily, (fontSize * 96) / 72, System.Drawing.GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Поведение при нажатии на левую кнопку мыши на области данного компонента.
        /// Если true, то при нажатии на клиентскую область зажатии левой кнопки
        /// произойдет перенос формы по действию мыши. Если false - перенос формы невозможен.
        /// По умолчанию true.
        /// </summary>
        public bool CanDragForm
        {
            get { return m_CanDragForm; }
            set { m_CanDragForm = value; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0)
            {
                if(!m_CanDragForm)
                {
                    base.OnMouseMove(e);
                    return;
                }

                // Mouse capture has to be released before the window takes over the drag loop,
                // otherwise the move message has no effect.
                Capture = false;

                Control c = this;
                do
                {
                    // A ContainerControl jumps straight to its ParentForm; otherwise the walk
                    // climbs parents until it reaches a Form or the top control.
                    if(c is ContainerControl)
                    {
                        c = (c as ContainerControl).ParentForm;
                        break;
                    }
                    c = c.Parent;
                } while (!(c is Form) && c.Parent != null);

                // 161 is WM_NCLBUTTONDOWN and 2 is HTCAPTION: Windows treats the press as a click
                // on the title bar and drags the window.
                SendMessage(c.Handle, 161, 2u, 0u);
            }
            base.OnMouseMove(e);
        }
    }
}
