namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    partial class CertX509
    {
        private System.ComponentModel.Container components = null;

        private galriTra.Controls.lanvariaButton btnFile;
        private galriTra.Controls.lanvariaTextEditPass2 txtPass;
        private galriTra.Controls.lanvariaLabel lblCertificate;
        private galriTra.Controls.lanvariaLabel lblCert;
        private galriTra.Controls.lanvariaLabel lblPass;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertX509));
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            this.btnFile = new galriTra.Controls.lanvariaButton();
            this.txtPass = new galriTra.Controls.lanvariaTextEditPass2();
            this.lblCertificate = new galriTra.Controls.lanvariaLabel();
            this.lblCert = new galriTra.Controls.lanvariaLabel();
            this.lblPass = new galriTra.Controls.lanvariaLabel();
            this.SuspendLayout();
            // 
            // btnFile
            // 
            this.btnFile.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btnFile.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnFile.BackColor3 = System.Drawing.Color.White;
            this.btnFile.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnFile.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnFile.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnFile.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnFile.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.btnFile.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnFile.Image = null;
            this.btnFile.Location = new System.Drawing.Point(465, 0);
            this.btnFile.Name = "btnFile";
            this.btnFile.ShowFocusRect = true;
            this.btnFile.Size = new System.Drawing.Size(85, 20);
            this.btnFile.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnFile.TabIndex = 20;
            this.btnFile.Text = "#Изменить";
            this.btnFile.UseColorGroup = false;
            this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
            // 
            // txtPass
            // 
            this.txtPass.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 20;
            this.txtPass.ButtonHidePass = controlButton1;
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 20;
            this.txtPass.ButtonRight = controlButton2;
            this.txtPass.ButtonShowPass = controlButton2;
            this.txtPass.ButtonWidth = 20;
            this.txtPass.ColorGroup = galriTra.Controls.EColorGroup.Orange;
            this.txtPass.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtPass.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtPass.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtPass.EditValue = null;
            this.txtPass.Location = new System.Drawing.Point(300, 29);
            this.txtPass.MainColor = System.Drawing.Color.Black;
            this.txtPass.Name = "txtPass";
            this.txtPass.ReadOnly = true;
            this.txtPass.SelectionLength = 0;
            this.txtPass.SelectionStart = 0;
            this.txtPass.Size = new System.Drawing.Size(250, 20);
            this.txtPass.TabIndex = 19;
            this.txtPass.UseColorGroup = false;
            // 
            // lblCertificate
            // 
            this.lblCertificate.AutoSize = true;
            this.lblCertificate.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblCertificate.ForeColor = System.Drawing.Color.Black;
            this.lblCertificate.Location = new System.Drawing.Point(296, -2);
            this.lblCertificate.Name = "lblCertificate";
            this.lblCertificate.Size = new System.Drawing.Size(103, 20);
            this.lblCertificate.TabIndex = 18;
            this.lblCertificate.Text = "certificate.pfx";
            // 
            // lblCert
            // 
            this.lblCert.AutoSize = true;
            this.lblCert.ForeColor = System.Drawing.Color.Black;
            this.lblCert.Location = new System.Drawing.Point(7, 3);
            this.lblCert.Name = "lblCert";
            this.lblCert.Size = new System.Drawing.Size(106, 13);
            this.lblCert.TabIndex = 17;
            this.lblCert.Text = "#Сертификат X.509";
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.ForeColor = System.Drawing.Color.Black;
            this.lblPass.Location = new System.Drawing.Point(7, 32);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(113, 13);
            this.lblPass.TabIndex = 16;
            this.lblPass.Text = "#Пароль (private key)";
            // 
            // CertX509
            // 
            this.Controls.Add(this.btnFile);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.lblCertificate);
            this.Controls.Add(this.lblCert);
            this.Controls.Add(this.lblPass);
            this.Name = "CertX509";
            this.Size = new System.Drawing.Size(643, 49);
            this.Load += new System.EventHandler(this.this_Load);
            this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
