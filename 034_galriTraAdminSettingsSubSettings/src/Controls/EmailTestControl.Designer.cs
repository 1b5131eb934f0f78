namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    partial class EmailTestControl
    {
        private System.Windows.Forms.Label lblCaption;
        private galriTra.Controls.lanvariaButton testButton;
        private System.ComponentModel.Container components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblCaption = new System.Windows.Forms.Label();
            this.testButton = new galriTra.Controls.lanvariaButton();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(7, 6);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(148, 16);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "#Проверка настроек E-mail";
            // 
            // testButton
            // 
            this.testButton.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.testButton.BackColor3 = System.Drawing.Color.FromArgb(230, 220, 200);
            this.testButton.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.testButton.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.testButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.testButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.testButton.Image = null;
            this.testButton.Location = new System.Drawing.Point(300, 0);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(200, 24);
            this.testButton.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.testButton.TabIndex = 1;
            this.testButton.Text = "#Отправка тестового сообщения";
            this.testButton.UseColorGroup = false;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // EmailTestControl
            // 
            this.Controls.Add(this.testButton);
            this.Controls.Add(this.lblCaption);
            this.Name = "EmailTestControl";
            this.Size = new System.Drawing.Size(520, 24);
            this.ResumeLayout(false);
        }
    }
}
