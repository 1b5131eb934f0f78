namespace galriTra.CallCenter.Events.Controls
{
    partial class PropsCommon
    {
        private galriTra.Controls.lanvariaLabel lblHeader1;
        private galriTra.Controls.lanvariaLabel lblCaption11;
        private galriTra.Controls.lanvariaLabel lblCaption13;
        private galriTra.Controls.lanvariaBevel bevel1;
        private galriTra.Controls.lanvariaBevel bevel2;
        private galriTra.Controls.lanvariaTextEdit2 txtCaption;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.ComponentModel.Container components;
        private galriTra.Controls.lanvariaComboBox2 cbxType;
        private System.Windows.Forms.Panel pnlParams;
        private System.Windows.Forms.Panel pnlActions;
        private galriTra.Controls.lanvariaCheckBox chkSupervisorNotify;
        private galriTra.Controls.lanvariaTreeSimple treeUsers;
        private galriTra.Controls.lanvariaLabel lblHeader3;
        private galriTra.Controls.lanvariaComboBox2 cbxSvcScript;
        private galriTra.Controls.lanvariaCheckBox chkUserNotify;
        private galriTra.Controls.lanvariaCheckBox chkServiceScript;
        private galriTra.Controls.lanvariaLabel lblParams;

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
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropsCommon));
            galriTra.Controls.TreeSimpleItemInfo treeSimpleItemInfo1 = new galriTra.Controls.TreeSimpleItemInfo();
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            this.lblHeader1 = new galriTra.Controls.lanvariaLabel();
            this.lblCaption11 = new galriTra.Controls.lanvariaLabel();
            this.lblCaption13 = new galriTra.Controls.lanvariaLabel();
            this.bevel1 = new galriTra.Controls.lanvariaBevel();
            this.bevel2 = new galriTra.Controls.lanvariaBevel();
            this.txtCaption = new galriTra.Controls.lanvariaTextEdit2();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.cbxType = new galriTra.Controls.lanvariaComboBox2();
            this.pnlParams = new System.Windows.Forms.Panel();
            this.pnlActions = new System.Windows.Forms.Panel();
            this.chkSupervisorNotify = new galriTra.Controls.lanvariaCheckBox();
            this.treeUsers = new galriTra.Controls.lanvariaTreeSimple();
            this.lblHeader3 = new galriTra.Controls.lanvariaLabel();
            this.cbxSvcScript = new galriTra.Controls.lanvariaComboBox2();
            this.chkUserNotify = new galriTra.Controls.lanvariaCheckBox();
            this.chkServiceScript = new galriTra.Controls.lanvariaCheckBox();
            this.lblParams = new galriTra.Controls.lanvariaLabel();
            this.pnlActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeader1
            // 
            this.lblHeader1.AutoSize = true;
            this.lblHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader1.ForeColor = System.Drawing.Color.Black;
            this.lblHeader1.Location = new System.Drawing.Point(16, 16);
            this.lblHeader1.Name = "lblHeader1";
            this.lblHeader1.Size = new System.Drawing.Size(219, 13);
            this.lblHeader1.TabIndex = 0;
            this.lblHeader1.Text = "#Характеристики контрольного события:";
            // 
            // lblCaption11
            // 
            this.lblCaption11.AutoSize = true;
            this.lblCaption11.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblCaption11.ForeColor = System.Drawing.Color.Gray;
            this.lblCaption11.Location = new System.Drawing.Point(28, 43);
            this.lblCaption11.Name = "lblCaption11";
            this.lblCaption11.Size = new System.Drawing.Size(113, 13);
            this.lblCaption11.TabIndex = 1;
            this.lblCaption11.Text = "#Название события:";
            // 
            // lblCaption13
            // 
            this.lblCaption13.AutoSize = true;
            this.lblCaption13.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblCaption13.ForeColor = System.Drawing.Color.Gray;
            this.lblCaption13.Location = new System.Drawing.Point(28, 71);
            this.lblCaption13.Name = "lblCaption13";
            this.lblCaption13.Size = new System.Drawing.Size(129, 13);
            this.lblCaption13.TabIndex = 1;
            this.lblCaption13.Text = "#Контрольное событие:";
            // 
            // bevel1
            // 
            this.bevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevel1.BevelType = galriTra.Controls.EBevelType.LineTop;
            this.bevel1.LineColor = System.Drawing.Color.Black;
            this.bevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel1.LineMargin = 0;
            this.bevel1.Location = new System.Drawing.Point(16, 104);
            this.bevel1.Name = "bevel1";
            this.bevel1.Size = new System.Drawing.Size(608, 4);
            this.bevel1.TabIndex = 2;
            this.bevel1.Text = "lanvariaBevel1";
            // 
            // bevel2
            // 
            this.bevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevel2.BevelType = galriTra.Controls.EBevelType.LineTop;
            this.bevel2.LineColor = System.Drawing.Color.Black;
            this.bevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel2.LineMargin = 0;
            this.bevel2.Location = new System.Drawing.Point(16, 232);
            this.bevel2.Name = "bevel2";
            this.bevel2.Size = new System.Drawing.Size(608, 4);
            this.bevel2.TabIndex = 2;
            this.bevel2.Text = "lanvariaBevel1";
            // 
            // txtCaption
            // 
            this.txtCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCaption.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.txtCaption.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.txtCaption.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtCaption.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtCaption.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtCaption.EditValue = "";
            this.txtCaption.Location = new System.Drawing.Point(248, 40);
            this.txtCaption.MainColor = System.Drawing.Color.Empty;
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.SelectionLength = 0;
            this.txtCaption.SelectionStart = 0;
            this.txtCaption.Size = new System.Drawing.Size(376, 19);
            this.txtCaption.TabIndex = 3;
            this.txtCaption.UseColorGroup = false;
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 461);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 8;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // cbxType
            // 
            this.cbxType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxType.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxType.ButtonRight = controlButton1;
            this.cbxType.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxType.EditValue = "";
            this.cbxType.ForeColor = System.Drawing.Color.Black;
            this.cbxType.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbxType.Location = new System.Drawing.Point(248, 68);
            this.cbxType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxType.Name = "cbxType";
            this.cbxType.ReadOnly = true;
            this.cbxType.SelectedIndex = -1;
            this.cbxType.SelectedItem = null;
            this.cbxType.SelectedText = "";
            this.cbxType.SelectionLength = 0;
            this.cbxType.SelectionStart = 0;
            this.cbxType.Size = new System.Drawing.Size(376, 19);
            this.cbxType.TabIndex = 10;
            this.cbxType.UseLeftDots = false;
            this.cbxType.ViewOnly = true;
            this.cbxType.SelectedIndexChanged += new System.EventHandler(this.cbxType_SelectedIndexChanged);
            // 
            // pnlParams
            // 
            this.pnlParams.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlParams.Location = new System.Drawing.Point(0, 144);
            this.pnlParams.Name = "pnlParams";
            this.pnlParams.Size = new System.Drawing.Size(640, 88);
            this.pnlParams.TabIndex = 12;
            // 
            // pnlActions
            // 
            this.pnlActions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlActions.Controls.Add(this.chkSupervisorNotify);
            this.pnlActions.Controls.Add(this.treeUsers);
            this.pnlActions.Controls.Add(this.lblHeader3);
            this.pnlActions.Controls.Add(this.cbxSvcScript);
            this.pnlActions.Controls.Add(this.chkUserNotify);
            this.pnlActions.Controls.Add(this.chkServiceScript);
            this.pnlActions.Location = new System.Drawing.Point(0, 248);
            this.pnlActions.Name = "pnlActions";
            this.pnlActions.Size = new System.Drawing.Size(640, 208);
            this.pnlActions.TabIndex = 13;
            // 
            // chkSupervisorNotify
            // 
            this.chkSupervisorNotify.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkSupervisorNotify.BlockCheckBoxes = false;
            this.chkSupervisorNotify.CheckByRow = false;
            this.chkSupervisorNotify.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.chkSupervisorNotify.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkSupervisorNotify.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkSupervisorNotify.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chkSupervisorNotify.ForeColor = System.Drawing.Color.Gray;
            this.chkSupervisorNotify.Gray = false;
            this.chkSupervisorNotify.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chkSupervisorNotify.GrayText = "";
            this.chkSupervisorNotify.LeftMargin = 3;
            this.chkSupervisorNotify.Location = new System.Drawing.Point(28, 33);
            this.chkSupervisorNotify.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkSupervisorNotify.Name = "chkSupervisorNotify";
            this.chkSupervisorNotify.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chkSupervisorNotify.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkSupervisorNotify.RectSize = 13;
            this.chkSupervisorNotify.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chkSupervisorNotify.Selected = false;
            this.chkSupervisorNotify.ShowUpDown = false;
            this.chkSupervisorNotify.Size = new System.Drawing.Size(344, 24);
            this.chkSupervisorNotify.TabIndex = 17;
            this.chkSupervisorNotify.Text = "#Уведомление супервизорам соответствующей задачи";
            this.chkSupervisorNotify.TopMargin = 3;
            this.chkSupervisorNotify.WordWrap = false;
            // 
            // treeUsers
            // 
            this.treeUsers.AllowRangeSelection = true;
            this.treeUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeUsers.AutoCheckParent = false;
            this.treeUsers.AutoCheckSelection = true;
            this.treeUsers.BackColor = System.Drawing.Color.White;
            this.treeUsers.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeUsers.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.treeUsers.DrawCheckBoxes = true;
            this.treeUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.treeUsers.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
            this.treeUsers.ItemHeight = 20;
            this.treeUsers.Location = new System.Drawing.Point(248, 90);
            this.treeUsers.MainColor = System.Drawing.Color.Empty;
            this.treeUsers.MultiSelect = false;
            this.treeUsers.Name = "treeUsers";
            this.treeUsers.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.treeUsers.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
            this.treeUsers.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            treeSimpleItemInfo1.Gray = false;
            this.treeUsers.SelectedItem = treeSimpleItemInfo1;
            this.treeUsers.Size = new System.Drawing.Size(376, 115);
            this.treeUsers.TabIndex = 14;
            this.treeUsers.UniqueStepSize = 24;
            this.treeUsers.UseUniqueStepSize = false;
            // 
            // lblHeader3
            // 
            this.lblHeader3.AutoSize = true;
            this.lblHeader3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader3.ForeColor = System.Drawing.Color.Black;
            this.lblHeader3.Location = new System.Drawing.Point(16, 6);
            this.lblHeader3.Name = "lblHeader3";
            this.lblHeader3.Size = new System.Drawing.Size(210, 13);
            this.lblHeader3.TabIndex = 12;
            this.lblHeader3.Text = "#Действие при срабатывании события:";
            // 
            // cbxSvcScript
            // 
            this.cbxSvcScript.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSvcScript.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            this.cbxSvcScript.ButtonRight = controlButton2;
            this.cbxSvcScript.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxSvcScript.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxSvcScript.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxSvcScript.EditValue = "";
            this.cbxSvcScript.ForeColor = System.Drawing.Color.Black;
            this.cbxSvcScript.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbxSvcScript.Location = new System.Drawing.Point(248, 58);
            this.cbxSvcScript.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxSvcScript.Name = "cbxSvcScript";
            this.cbxSvcScript.SelectedIndex = -1;
            this.cbxSvcScript.SelectedItem = null;
            this.cbxSvcScript.SelectedText = "";
            this.cbxSvcScript.SelectionLength = 0;
            this.cbxSvcScript.SelectionStart = 0;
            this.cbxSvcScript.Size = new System.Drawing.Size(376, 19);
            this.cbxSvcScript.TabIndex = 13;
            this.cbxSvcScript.UseLeftDots = false;
            // 
            // chkUserNotify
            // 
            this.chkUserNotify.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkUserNotify.BlockCheckBoxes = false;
            this.chkUserNotify.CheckByRow = false;
            this.chkUserNotify.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.chkUserNotify.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkUserNotify.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkUserNotify.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chkUserNotify.ForeColor = System.Drawing.Color.Gray;
            this.chkUserNotify.Gray = false;
            this.chkUserNotify.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chkUserNotify.GrayText = "";
            this.chkUserNotify.LeftMargin = 3;
            this.chkUserNotify.Location = new System.Drawing.Point(28, 89);
            this.chkUserNotify.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkUserNotify.Name = "chkUserNotify";
            this.chkUserNotify.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chkUserNotify.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkUserNotify.RectSize = 13;
            this.chkUserNotify.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chkUserNotify.Selected = false;
            this.chkUserNotify.ShowUpDown = false;
            this.chkUserNotify.Size = new System.Drawing.Size(192, 24);
            this.chkUserNotify.TabIndex = 16;
            this.chkUserNotify.Text = "#Уведомление пользователям:";
            this.chkUserNotify.TopMargin = 3;
            this.chkUserNotify.WordWrap = false;
            this.chkUserNotify.CheckedChanged += new System.EventHandler(this.chkUserNotify_CheckedChanged);
            // 
            // chkServiceScript
            // 
            this.chkServiceScript.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkServiceScript.BlockCheckBoxes = false;
            this.chkServiceScript.CheckByRow = false;
            this.chkServiceScript.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.chkServiceScript.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkServiceScript.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chkServiceScript.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chkServiceScript.ForeColor = System.Drawing.Color.Gray;
            this.chkServiceScript.Gray = false;
            this.chkServiceScript.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chkServiceScript.GrayText = "";
            this.chkServiceScript.LeftMargin = 3;
            this.chkServiceScript.Location = new System.Drawing.Point(28, 61);
            this.chkServiceScript.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkServiceScript.Name = "chkServiceScript";
            this.chkServiceScript.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chkServiceScript.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chkServiceScript.RectSize = 13;
            this.chkServiceScript.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chkServiceScript.Selected = false;
            this.chkServiceScript.ShowUpDown = false;
            this.chkServiceScript.Size = new System.Drawing.Size(156, 24);
            this.chkServiceScript.TabIndex = 15;
            this.chkServiceScript.Text = "#Служебный сценарий:";
            this.chkServiceScript.TopMargin = 3;
            this.chkServiceScript.WordWrap = false;
            this.chkServiceScript.CheckedChanged += new System.EventHandler(this.chkServiceScript_CheckedChanged);
            // 
            // lblParams
            // 
            this.lblParams.AutoSize = true;
            this.lblParams.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblParams.ForeColor = System.Drawing.Color.Black;
            this.lblParams.Location = new System.Drawing.Point(16, 120);
            this.lblParams.Name = "lblParams";
            this.lblParams.Size = new System.Drawing.Size(195, 13);
            this.lblParams.TabIndex = 14;
            this.lblParams.Text = "#Параметры контрольного события:";
            // 
            // PropsCommon
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblParams);
            this.Controls.Add(this.pnlActions);
            this.Controls.Add(this.pnlParams);
            this.Controls.Add(this.cbxType);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.txtCaption);
            this.Controls.Add(this.bevel1);
            this.Controls.Add(this.lblCaption11);
            this.Controls.Add(this.lblHeader1);
            this.Controls.Add(this.lblCaption13);
            this.Controls.Add(this.bevel2);
            this.Name = "PropsCommon";
            this.Size = new System.Drawing.Size(640, 520);
            this.SizeChanged += new System.EventHandler(this.PropsCommon_SizeChanged);
            this.pnlActions.ResumeLayout(false);
            this.pnlActions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
