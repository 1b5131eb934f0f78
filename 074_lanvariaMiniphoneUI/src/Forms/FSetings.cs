using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.UI.Components;

namespace lanvaria.Miniphone.UI.Forms
{
    /// <summary>
    /// Base of the Miniphone's dialogs: the borderless fading form on a white back, with a close
    /// box in its top right corner while ControlButtons is set. The close box cancels the dialog.
    /// </summary>
    public class FSetings : CBorderForm
    {
        private OButton btnCloseBox;

        public FSetings()
            : base()
        {
            this.BackColor = Color.White;
            this.ShowInTaskbar = false;

            btnCloseBox = new OButton();
            btnCloseBox.Text = "×";
            btnCloseBox.Size = new Size(24, 24);
            btnCloseBox.Location = new Point(this.ClientSize.Width - 30, 6);
            btnCloseBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCloseBox.TabStop = false;
            btnCloseBox.Click += new EventHandler(btnCloseBox_Click);
            this.Controls.Add(btnCloseBox);
        }

        private bool m_ControlButtons = true;
        public bool ControlButtons
        {
            get { return m_ControlButtons; }
            set
            {
                m_ControlButtons = value;
                btnCloseBox.Visible = value;
            }
        }

        private void btnCloseBox_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush back = new SolidBrush(this.BackColor))
                e.Graphics.FillRectangle(back, this.ClientRectangle);
            // While the form fades out, its controls are hidden and drawn from their snapshot.
            DrawControls(e.Graphics);
            base.OnPaint(e);
        }
    }
}
