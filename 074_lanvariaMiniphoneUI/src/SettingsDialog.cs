using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Miniphone.UI.Controls;
using lanvaria.UI.Components;

namespace lanvaria.Miniphone.UI
{
    /// <summary>
    /// The Miniphone's account settings: SIP login, password, server and port. OK closes with
    /// DialogResult.OK and is enabled only while the port is a number; the caller reads the
    /// values back and stores them.
    /// </summary>
    public class SettingsDialog : Forms.FSetings
    {
        private MLabel lblTitle;
        private SFRoundTextBox txtLogin;
        private SFRoundPassBox txtPassword;
        private SFRoundTextBox txtServer;
        private SFRoundTextBox txtPort;
        private OButton btnOK;
        private OButton btnCancel;

        public SettingsDialog()
        {
            this.Text = "Настройки";
            this.ClientSize = new Size(520, 330);
            this.KeyPreview = true;

            lblTitle = new MLabel();
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Segoe UI", 20F, FontStyle.Regular, GraphicsUnit.Pixel);
            lblTitle.ForeColor = Color.FromArgb(51, 51, 51);
            lblTitle.Location = new Point(27, 24);
            lblTitle.Text = this.Text;
            this.Controls.Add(lblTitle);

            txtLogin = AddField("Логин", new SFRoundTextBox(), 70, 463);
            txtPassword = AddField("Пароль", new SFRoundPassBox(), 124, 463);
            txtServer = AddField("Сервер", new SFRoundTextBox(), 178, 340);
            txtPort = AddField("Порт", new SFRoundTextBox(), 178, 110);
            txtPort.Left = 28 + 463 - 110;
            // The port's label stands over its own box.
            Controls[Controls.Count - 2].Left = txtPort.Left;
            txtPort.TextChanged += new EventHandler(txtPort_TextChanged);

            btnCancel = AddButton("Отмена", 392);
            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnOK = AddButton("OK", 284);
            btnOK.Click += new EventHandler(btnOK_Click);
            this.AcceptButton = null;
        }

        private T AddField<T>(string caption, T box, int top, int width) where T : SFRoundTextBox
        {
            MLabel label = new MLabel();
            label.AutoSize = true;
            label.Font = new Font("Segoe UI", 13F, FontStyle.Regular, GraphicsUnit.Pixel);
            label.ForeColor = Color.DimGray;
            label.Location = new Point(28, top);
            label.Text = caption;
            this.Controls.Add(label);

            box.Font = new Font("Segoe UI", 16F, FontStyle.Regular, GraphicsUnit.Pixel);
            box.Location = new Point(28, top + 20);
            box.Size = new Size(width, 30);
            box.TabIndex = this.Controls.Count;
            this.Controls.Add(box);
            return box;
        }

        private OButton AddButton(string text, int left)
        {
            OButton button = new OButton();
            button.Text = text;
            button.Font = new Font("Segoe UI", 13F, FontStyle.Regular, GraphicsUnit.Pixel);
            button.Location = new Point(left, 280);
            button.Size = new Size(100, 29);
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button.TabIndex = 100 + this.Controls.Count;
            this.Controls.Add(button);
            return button;
        }

        public string Login
        {
            get { return txtLogin.Text; }
            set { txtLogin.Text = value; }
        }

        public string Password
        {
            get { return txtPassword.Text; }
            set { txtPassword.Text = value; }
        }

        public string Server
        {
            get { return txtServer.Text; }
            set { txtServer.Text = value; }
        }

        /// <summary>
        /// The port box read as a number; reading it while the box holds no number throws, which
        /// OK never does since it is disabled then.
        /// </summary>
        public uint Port
        {
            get { return uint.Parse(txtPort.Text.Trim()); }
            set { txtPort.Text = value.ToString(); }
        }

        private void txtPort_TextChanged(object sender, EventArgs e)
        {
            uint port;
            btnOK.Enabled = uint.TryParse(txtPort.Text.Trim(), out port);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
                btnCancel_Click(btnCancel, EventArgs.Empty);
            else if (e.KeyCode == Keys.Return && btnOK.Enabled)
                btnOK_Click(btnOK, EventArgs.Empty);
        }
    }
}
