namespace galriTra.CallCenter.Tasks
{
    partial class TaskCreationForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.rCallOut = new galriTra.Controls.lanvariaRadioBox();
            this.rCallIn = new galriTra.Controls.lanvariaRadioBox();
            this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.rSmsOut = new galriTra.Controls.lanvariaRadioBox();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.rSmsIn = new galriTra.Controls.lanvariaRadioBox();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(326, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(-24, 264);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(128, 264);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(24, 256);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(88, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.rCallOut);
            this.MainPanel.Controls.Add(this.lblType);
            this.MainPanel.Controls.Add(this.rCallIn);
            this.MainPanel.Controls.Add(this.NameEdit);
            this.MainPanel.Controls.Add(this.rSmsOut);
            this.MainPanel.Controls.Add(this.lblName);
            this.MainPanel.Controls.Add(this.rSmsIn);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(326, 190);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(326, 302);
            this.FormPanelMain.Paint += new System.Windows.Forms.PaintEventHandler(this.FormPanelMain_Paint);
            // 
            // lblType
            // 
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.Location = new System.Drawing.Point(40, 24);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(88, 16);
            this.lblType.TabIndex = 1;
            this.lblType.Text = "#Тип задачи:";
            // 
            // rCallOut
            // 
            this.rCallOut.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rCallOut.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rCallOut.Diameter = 13;
            this.rCallOut.DisabledColor = System.Drawing.Color.LightGray;
            this.rCallOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rCallOut.GrayText = "";
            this.rCallOut.Location = new System.Drawing.Point(72, 48);
            this.rCallOut.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rCallOut.Name = "rCallOut";
            this.rCallOut.Size = new System.Drawing.Size(240, 24);
            this.rCallOut.TabIndex = 2;
            this.rCallOut.Text = "#Исходящее голосовое оповещение";
            this.rCallOut.UseColorGroup = false;
            this.rCallOut.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // rCallIn
            // 
            this.rCallIn.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rCallIn.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rCallIn.Diameter = 13;
            this.rCallIn.DisabledColor = System.Drawing.Color.LightGray;
            this.rCallIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rCallIn.GrayText = "";
            this.rCallIn.Location = new System.Drawing.Point(72, 72);
            this.rCallIn.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rCallIn.Name = "rCallIn";
            this.rCallIn.Size = new System.Drawing.Size(240, 24);
            this.rCallIn.TabIndex = 2;
            this.rCallIn.Text = "#Прием звонков";
            this.rCallIn.UseColorGroup = false;
            this.rCallIn.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // NameEdit
            // 
            this.NameEdit.AutoSize = false;
            this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.NameEdit.EditValue = "";
            this.NameEdit.Location = new System.Drawing.Point(70, 184);
            this.NameEdit.MainColor = new System.Drawing.Color();
            this.NameEdit.Name = "NameEdit";
            this.NameEdit.SelectionLength = 0;
            this.NameEdit.SelectionStart = 0;
            this.NameEdit.Size = new System.Drawing.Size(320, 19);
            this.NameEdit.TabIndex = 0;
            this.NameEdit.UseColorGroup = false;
            this.NameEdit.EditValueChanged += new System.EventHandler(this.NameEdit_EditValueChanged);
            // 
            // rSmsOut
            // 
            this.rSmsOut.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rSmsOut.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rSmsOut.Diameter = 13;
            this.rSmsOut.DisabledColor = System.Drawing.Color.LightGray;
            this.rSmsOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rSmsOut.GrayText = "";
            this.rSmsOut.Location = new System.Drawing.Point(72, 96);
            this.rSmsOut.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rSmsOut.Name = "rSmsOut";
            this.rSmsOut.Size = new System.Drawing.Size(248, 24);
            this.rSmsOut.TabIndex = 2;
            this.rSmsOut.Text = "#Рассылка текстовых сообщений";
            this.rSmsOut.UseColorGroup = false;
            this.rSmsOut.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.Location = new System.Drawing.Point(48, 160);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(184, 16);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "#Наименование задачи:";
            // 
            // rSmsIn
            // 
            this.rSmsIn.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.rSmsIn.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rSmsIn.Diameter = 13;
            this.rSmsIn.DisabledColor = System.Drawing.Color.LightGray;
            this.rSmsIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rSmsIn.GrayText = "";
            this.rSmsIn.Location = new System.Drawing.Point(72, 120);
            this.rSmsIn.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rSmsIn.Name = "rSmsIn";
            this.rSmsIn.Size = new System.Drawing.Size(248, 24);
            this.rSmsIn.TabIndex = 2;
            this.rSmsIn.Text = "#Прием текстовых сообщений";
            this.rSmsIn.UseColorGroup = false;
            this.rSmsIn.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // TaskCreationForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(422, 350);
            this.Name = "TaskCreationForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Controls.lanvariaRadioBox rCallOut;
        private Controls.lanvariaRadioBox rCallIn;
        private Controls.lanvariaRadioBox rSmsOut;
        private Controls.lanvariaRadioBox rSmsIn;
        private Controls.lanvariaLabel lblType;
        private Controls.lanvariaLabel lblName;
        private Controls.lanvariaTextEdit2 NameEdit;

    }
}
