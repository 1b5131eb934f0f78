/*
 * Shows a small always-on-top status window with one label while a long job runs, and keeps it
 * open until the code that showed it calls StopShow. SetText changes the message, then resizes the
 * window and moves it to the bottom-right corner of the primary screen's working area. The Closing
 * handler cancels every close request made before StopShow.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra
{
    /// <summary>
    /// Summary description for InstallForm.
    /// </summary>
    public class InstallForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        //------------------------------------------------------------------------------
        public InstallForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stays false until StopShow, so the Closing handler cancels any other close attempt, such
        /// as Alt+F4, while the job runs.
        /// </summary>
        private bool m_CanClose = false;

        //------------------------------------------------------------------------------
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(233, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Идет установка Framework 4.0...";
            // 
            // InstallForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(270, 52);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "InstallForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.InstallForm_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        //------------------------------------------------------------------------------
        public void SetText(string txt)
        {
            this.label1.Text = txt;
            System.Drawing.Rectangle r = this.label1.Bounds;
            // The window is the label plus 34 pixels each way: 16 on each side, matching the
            // label's offset at (16,16), plus 2. For example, a 233x20 label gives a 267x54
            // window.
            Size sz = new Size(label1.Width + 32 + 2, label1.Height + 32 + 2);
            // Anchors the window's bottom-right corner to the working area, which excludes the
            // taskbar. With a working area ending at 1920x1040, the 267x54 window lands at (1653,
            // 986).
            Point loc = new Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - sz.Width, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - sz.Height);
            Location = loc;
            Size = sz;
        }

        //------------------------------------------------------------------------------
        public void StopShow()
        {
            // Must be set before Close, because Close raises Closing and the handler would
            // otherwise cancel it.
            m_CanClose = true;
            Close();
        }

        //------------------------------------------------------------------------------
        private void InstallForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_CanClose)
                e.Cancel = true;
        }
    }
}
