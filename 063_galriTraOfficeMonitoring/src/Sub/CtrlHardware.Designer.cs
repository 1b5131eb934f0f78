namespace galriTra.Office.Monitoring.Sub
{
    partial class CtrlHardware
    {
        private System.ComponentModel.Container components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.bPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Office;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 357);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(576, 59);
            this.ButtonBar.TabIndex = 5;
            // 
            // bPanel
            // 
            this.bPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bPanel.Location = new System.Drawing.Point(0, 0);
            this.bPanel.Name = "bPanel";
            this.bPanel.Size = new System.Drawing.Size(576, 357);
            this.bPanel.TabIndex = 6;
            // 
            // CtrlHardware
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "CtrlHardware";
            this.Size = new System.Drawing.Size(576, 416);
            this.ResumeLayout(false);
        }

        #endregion

        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Panel bPanel;
    }
}
