namespace galriTra.Admin.Numbers.Sub
{
    partial class InnerNumberEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInnumber = new galriTra.Controls.lanvariaLabel();
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.lblDescription = new galriTra.Controls.lanvariaLabel();
            this.txeNumber = new galriTra.Controls.lanvariaTextEdit2();
            this.txeDescription = new galriTra.Controls.lanvariaTextEdit2();
            this.cbxNumberType = new galriTra.Controls.lanvariaComboBox2();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pntTop = new System.Windows.Forms.Panel();
            this.FormatChangePanel = new System.Windows.Forms.Panel();
            this.chShow = new galriTra.Controls.lanvariaCheckBox();
            this.lblParams = new galriTra.Controls.lanvariaLabel();
            this.bevel = new galriTra.Controls.lanvariaBevel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.txeNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txeDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxNumberType.Properties)).BeginInit();
            this.pntTop.SuspendLayout();
            this.FormatChangePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblInnumber
            // 
            this.lblInnumber.AutoSize = true;
            this.lblInnumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInnumber.ForeColor = System.Drawing.Color.Gray;
            this.lblInnumber.Location = new System.Drawing.Point(24, 35);
            this.lblInnumber.Name = "lblInnumber";
            this.lblInnumber.Size = new System.Drawing.Size(112, 16);
            this.lblInnumber.TabIndex = 0;
            this.lblInnumber.Text = "#Внутренний номер:";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.ForeColor = System.Drawing.Color.Gray;
            this.lblType.Location = new System.Drawing.Point(24, 63);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(33, 16);
            this.lblType.TabIndex = 1;
            this.lblType.Text = "#Тип:";
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescription.ForeColor = System.Drawing.Color.Gray;
            this.lblDescription.Location = new System.Drawing.Point(24, 91);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(66, 16);
            this.lblDescription.TabIndex = 2;
            this.lblDescription.Text = "#Описание:";
            // 
            // txeNumber
            // 
            this.txeNumber.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.txeNumber.EditValue = "";
            this.txeNumber.Location = new System.Drawing.Point(176, 32);
            this.txeNumber.MainColor = System.Drawing.Color.Empty;
            this.txeNumber.Name = "txeNumber";
            this.txeNumber.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txeNumber.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.txeNumber.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txeNumber.Properties.Appearance.Options.UseBackColor = true;
            this.txeNumber.Properties.Appearance.Options.UseBorderColor = true;
            this.txeNumber.Properties.Appearance.Options.UseFont = true;
            this.txeNumber.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.White;
            this.txeNumber.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.txeNumber.Properties.AutoHeight = false;
            this.txeNumber.Size = new System.Drawing.Size(200, 19);
            this.txeNumber.TabIndex = 3;
            this.txeNumber.UseColorGroup = false;
            this.txeNumber.EditValueChanged += new System.EventHandler(this.txeNumber_EditValueChanged);
            // 
            // txeDescription
            // 
            this.txeDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txeDescription.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.txeDescription.EditValue = "";
            this.txeDescription.Location = new System.Drawing.Point(176, 88);
            this.txeDescription.MainColor = System.Drawing.Color.Empty;
            this.txeDescription.Name = "txeDescription";
            this.txeDescription.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txeDescription.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.txeDescription.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txeDescription.Properties.Appearance.Options.UseBackColor = true;
            this.txeDescription.Properties.Appearance.Options.UseBorderColor = true;
            this.txeDescription.Properties.Appearance.Options.UseFont = true;
            this.txeDescription.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.White;
            this.txeDescription.Properties.AppearanceDisabled.ForeColor = System.Drawing.Color.Black;
            this.txeDescription.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.txeDescription.Properties.AppearanceDisabled.Options.UseForeColor = true;
            this.txeDescription.Properties.AutoHeight = false;
            this.txeDescription.Size = new System.Drawing.Size(464, 19);
            this.txeDescription.TabIndex = 4;
            this.txeDescription.UseColorGroup = false;
            this.txeDescription.EditValueChanged += new System.EventHandler(this.txeDescription_EditValueChanged);
            // 
            // cbxNumberType
            // 
            this.cbxNumberType.EditValue = "";
            this.cbxNumberType.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
            this.cbxNumberType.Location = new System.Drawing.Point(176, 60);
            this.cbxNumberType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbxNumberType.Name = "cbxNumberType";
            this.cbxNumberType.Properties.AllowFocused = false;
            this.cbxNumberType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbxNumberType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxNumberType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxNumberType.Properties.Appearance.Options.UseFont = true;
            this.cbxNumberType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxNumberType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbxNumberType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxNumberType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxNumberType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbxNumberType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxNumberType.Properties.AutoHeight = false;
            this.cbxNumberType.Properties.DropDownRows = 20;
            this.cbxNumberType.Properties.Items.AddRange(new object[] {
            "#Стандартный",
            "#Запуск IVR",
            "#Быстрый",
            "#Служебный"});
            this.cbxNumberType.Properties.ShowPopupShadow = false;
            this.cbxNumberType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxNumberType.Size = new System.Drawing.Size(200, 19);
            this.cbxNumberType.TabIndex = 5;
            this.cbxNumberType.UseLeftDots = false;
            this.cbxNumberType.SelectedIndexChanged += new System.EventHandler(this.cbxNumberType_SelectedIndexChanged);
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.BlueColor;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 509);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(656, 59);
            this.ButtonBar.TabIndex = 13;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // pntTop
            // 
            this.pntTop.Controls.Add(this.FormatChangePanel);
            this.pntTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pntTop.Location = new System.Drawing.Point(0, 0);
            this.pntTop.Name = "pntTop";
            this.pntTop.Size = new System.Drawing.Size(656, 148);
            this.pntTop.TabIndex = 14;
            // 
            // FormatChangePanel
            // 
            this.FormatChangePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FormatChangePanel.Controls.Add(this.txeNumber);
            this.FormatChangePanel.Controls.Add(this.lblInnumber);
            this.FormatChangePanel.Controls.Add(this.chShow);
            this.FormatChangePanel.Controls.Add(this.cbxNumberType);
            this.FormatChangePanel.Controls.Add(this.lblParams);
            this.FormatChangePanel.Controls.Add(this.txeDescription);
            this.FormatChangePanel.Controls.Add(this.lblDescription);
            this.FormatChangePanel.Controls.Add(this.lblType);
            this.FormatChangePanel.Location = new System.Drawing.Point(0, 4);
            this.FormatChangePanel.Name = "FormatChangePanel";
            this.FormatChangePanel.Size = new System.Drawing.Size(656, 136);
            this.FormatChangePanel.TabIndex = 8;
            // 
            // chShow
            // 
            this.chShow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chShow.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chShow.BlockCheckBoxes = false;
            this.chShow.CheckByRow = false;
            this.chShow.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chShow.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chShow.ForeColor = System.Drawing.Color.Black;
            this.chShow.Gray = false;
            this.chShow.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chShow.GrayText = "";
            this.chShow.LeftMargin = 3;
            this.chShow.Location = new System.Drawing.Point(173, 114);
            this.chShow.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chShow.Name = "chShow";
            this.chShow.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chShow.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chShow.RectSize = 13;
            this.chShow.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chShow.Selected = false;
            this.chShow.ShowUpDown = false;
            this.chShow.Size = new System.Drawing.Size(467, 20);
            this.chShow.TabIndex = 7;
            this.chShow.Text = "#Отображать на панели «Сотрудники»";
            this.chShow.TopMargin = 3;
            this.chShow.WordWrap = false;
            // 
            // lblParams
            // 
            this.lblParams.AutoSize = true;
            this.lblParams.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblParams.ForeColor = System.Drawing.Color.Black;
            this.lblParams.Location = new System.Drawing.Point(16, 12);
            this.lblParams.Name = "lblParams";
            this.lblParams.Size = new System.Drawing.Size(117, 16);
            this.lblParams.TabIndex = 0;
            this.lblParams.Text = "#Параметры  номера";
            // 
            // bevel
            // 
            this.bevel.BevelType = galriTra.Controls.EBevelType.RUBlack;
            this.bevel.Dock = System.Windows.Forms.DockStyle.Top;
            this.bevel.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel.LineMargin = 16;
            this.bevel.Location = new System.Drawing.Point(0, 148);
            this.bevel.Name = "bevel";
            this.bevel.Size = new System.Drawing.Size(656, 8);
            this.bevel.TabIndex = 15;
            this.bevel.Text = "lanvariaBevel1";
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 156);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(656, 353);
            this.pnlContainer.TabIndex = 16;
            // 
            // InnerNumberEditor
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.bevel);
            this.Controls.Add(this.pntTop);
            this.Controls.Add(this.ButtonBar);
            this.Name = "InnerNumberEditor";
            this.Size = new System.Drawing.Size(656, 568);
            ((System.ComponentModel.ISupportInitialize)(this.txeNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txeDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxNumberType.Properties)).EndInit();
            this.pntTop.ResumeLayout(false);
            this.FormatChangePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private galriTra.Controls.lanvariaLabel lblInnumber;
        private galriTra.Controls.lanvariaLabel lblType;
        private galriTra.Controls.lanvariaLabel lblDescription;
        private galriTra.Controls.lanvariaTextEdit2 txeNumber;
        private galriTra.Controls.lanvariaTextEdit2 txeDescription;
        private galriTra.Controls.lanvariaComboBox2 cbxNumberType;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.Panel pntTop;
        private galriTra.Controls.lanvariaCheckBox chShow;
        private galriTra.Controls.lanvariaLabel lblParams;
        private System.Windows.Forms.Panel FormatChangePanel;
        private galriTra.Controls.lanvariaBevel bevel;
    }
}
