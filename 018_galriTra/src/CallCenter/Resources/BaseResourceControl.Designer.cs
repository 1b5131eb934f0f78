namespace galriTra.CallCenter.Resources
{
    partial class BaseResourceControl
    {
        private System.ComponentModel.Container components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.BackPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.Caption = "#Ресурсы";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(496, 84);
            this.Tab.TabIndex = 0;
            // 
            // BackPanel
            // 
            this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackPanel.Location = new System.Drawing.Point(0, 84);
            this.BackPanel.Name = "BackPanel";
            this.BackPanel.Size = new System.Drawing.Size(496, 244);
            this.BackPanel.TabIndex = 1;
            // 
            // BaseResourceControl
            // 
            this.Controls.Add(this.BackPanel);
            this.Controls.Add(this.Tab);
            this.Name = "BaseResourceControl";
            this.Size = new System.Drawing.Size(496, 328);
            this.ResumeLayout(false);
        }

        #endregion

        private galriTra.Controls.lanvariaTabPanel Tab;
        private System.Windows.Forms.Panel BackPanel;
    }
}
