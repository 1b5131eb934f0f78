namespace galriTra.CallCenter.Resources
{
    partial class ResourceAbonentsControl
    {
        private OperAbonentGrid Grid;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private galriTra.Controls.lanvariaLabel lanvariaLabel2;
        private galriTra.Controls.lanvariaComboCheckSet cbxState;
        private System.Windows.Forms.Panel pnlFilter;
        private System.Windows.Forms.Panel pnlTopFilter;
        private galriTra.Controls.lanvariaUpDownButton btnShowHide;
        private galriTra.Controls.lanvariaLabel lblFilter;
        private System.Windows.Forms.Panel pnlShowHide;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel panel1;
        private galriTra.Controls.lanvariaComboBox2 cbxProject;
        private galriTra.Controls.lanvariaComboBox2 cbxTask;
        private galriTra.Controls.lanvariaLabel lblFilter1;
        private galriTra.Controls.lanvariaLabel lblFilter3;
        private galriTra.Controls.lanvariaButton btnShow;
        private galriTra.Controls.lanvariaLabel lblFilter2;
        private galriTra.Controls.lanvariaLabel pnlVert2;
        private galriTra.Controls.lanvariaLabel pnlVert1;

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceAbonentsControl));
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
            this.Grid = new galriTra.CallCenter.Resources.OperAbonentGrid();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
            this.cbxState = new galriTra.Controls.lanvariaComboCheckSet();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxProject = new galriTra.Controls.lanvariaComboBox2();
            this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.cbxTask = new galriTra.Controls.lanvariaComboBox2();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlFilter.SuspendLayout();
            this.pnlTopFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Grid
            // 
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BaseColor = System.Drawing.Color.Green;
            this.Grid.CanDragDrop = false;
            this.Grid.Caption = "";
            this.Grid.CrossValues = ((System.Collections.Hashtable)(resources.GetObject("Grid.CrossValues")));
            this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Grid.Items = ((System.Collections.ArrayList)(resources.GetObject("Grid.Items")));
            this.Grid.Location = new System.Drawing.Point(16, 24);
            this.Grid.Name = "Grid";
            this.Grid.Size = new System.Drawing.Size(720, 301);
            this.Grid.States = ((System.Collections.ArrayList)(resources.GetObject("Grid.States")));
            this.Grid.TabIndex = 7;
            this.Grid.TotalCount = 0;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(54, 13);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Проект:";
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel2.Location = new System.Drawing.Point(16, 8);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(279, 13);
            this.lanvariaLabel2.TabIndex = 5;
            this.lanvariaLabel2.Text = "#Распределение статусов абонентов по операторам:";
            // 
            // lblFilter3
            // 
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter3.Location = new System.Drawing.Point(8, 11);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(59, 13);
            this.lblFilter3.TabIndex = 0;
            this.lblFilter3.Text = "#Статусы:";
            // 
            // cbxState
            // 
            this.cbxState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxState.AutoHeight = true;
            this.cbxState.AutoHeightMinS2 = false;
            this.cbxState.AutoWidth = true;
            this.cbxState.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 18;
            this.cbxState.ButtonRight = controlButton1;
            this.cbxState.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.cbxState.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxState.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxState.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxState.EditValue = "";
            this.cbxState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxState.ForeColor = System.Drawing.Color.Black;
            this.cbxState.Location = new System.Drawing.Point(72, 8);
            this.cbxState.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxState.Name = "cbxState";
            this.cbxState.PopupWindowHeight = 200;
            this.cbxState.ReadOnly = true;
            this.cbxState.SelectionLength = 0;
            this.cbxState.SelectionStart = 0;
            this.cbxState.ShouldUpdateText = true;
            this.cbxState.Size = new System.Drawing.Size(216, 19);
            this.cbxState.TabIndex = 3;
            this.cbxState.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxState.ViewOnly = true;
            // 
            // pnlFilter
            // 
            this.pnlFilter.BackColor = System.Drawing.Color.White;
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(752, 99);
            this.pnlFilter.TabIndex = 41;
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(720, 24);
            this.pnlTopFilter.TabIndex = 26;
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowHide.Location = new System.Drawing.Point(698, 6);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(12, 12);
            this.btnShowHide.TabIndex = 1;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(63, 15);
            this.lblFilter.TabIndex = 0;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(720, 59);
            this.pnlShowHide.TabIndex = 25;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(244)))), ((int)(((byte)(233)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(602, 27);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 23;
            this.btnShow.Text = "#Обновить";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.cbxState);
            this.pnlRight.Controls.Add(this.lblFilter3);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(296, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(296, 59);
            this.pnlRight.TabIndex = 22;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert2.Location = new System.Drawing.Point(294, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 47);
            this.pnlVert2.TabIndex = 40;
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.cbxProject);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.lblFilter2);
            this.pnlLeft.Controls.Add(this.cbxTask);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(296, 59);
            this.pnlLeft.TabIndex = 21;
            // 
            // cbxProject
            // 
            this.cbxProject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxProject.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            this.cbxProject.ButtonRight = controlButton2;
            this.cbxProject.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxProject.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxProject.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxProject.EditValue = "";
            this.cbxProject.ForeColor = System.Drawing.Color.Black;
            this.cbxProject.HighLightColor = System.Drawing.Color.Empty;
            this.cbxProject.Location = new System.Drawing.Point(72, 8);
            this.cbxProject.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxProject.Name = "cbxProject";
            this.cbxProject.ReadOnly = true;
            this.cbxProject.SelectedIndex = -1;
            this.cbxProject.SelectedItem = null;
            this.cbxProject.SelectedText = "";
            this.cbxProject.SelectionLength = 0;
            this.cbxProject.SelectionStart = 0;
            this.cbxProject.Size = new System.Drawing.Size(216, 19);
            this.cbxProject.TabIndex = 37;
            this.cbxProject.UseLeftDots = false;
            this.cbxProject.ViewOnly = true;
            this.cbxProject.SelectedValueChanged += new System.EventHandler(this.cbxProject_SelectedValueChanged);
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert1.Location = new System.Drawing.Point(294, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 47);
            this.pnlVert1.TabIndex = 36;
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter2.Location = new System.Drawing.Point(8, 35);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(53, 13);
            this.lblFilter2.TabIndex = 0;
            this.lblFilter2.Text = "#Задача:";
            // 
            // cbxTask
            // 
            this.cbxTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTask.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
            controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
            controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
            controlButton3.Width = 16;
            this.cbxTask.ButtonRight = controlButton3;
            this.cbxTask.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxTask.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxTask.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxTask.EditValue = "";
            this.cbxTask.ForeColor = System.Drawing.Color.Black;
            this.cbxTask.HighLightColor = System.Drawing.Color.Empty;
            this.cbxTask.Location = new System.Drawing.Point(72, 32);
            this.cbxTask.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxTask.Name = "cbxTask";
            this.cbxTask.ReadOnly = true;
            this.cbxTask.SelectedIndex = -1;
            this.cbxTask.SelectedItem = null;
            this.cbxTask.SelectedText = "";
            this.cbxTask.SelectionLength = 0;
            this.cbxTask.SelectionStart = 0;
            this.cbxTask.Size = new System.Drawing.Size(216, 19);
            this.cbxTask.TabIndex = 37;
            this.cbxTask.UseLeftDots = false;
            this.cbxTask.ViewOnly = true;
            this.cbxTask.SelectedValueChanged += new System.EventHandler(this.cbxTask_SelectedValueChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.Grid);
            this.panel1.Controls.Add(this.lanvariaLabel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 99);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(752, 333);
            this.panel1.TabIndex = 42;
            // 
            // ResourceAbonentsControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlFilter);
            this.Name = "ResourceAbonentsControl";
            this.Size = new System.Drawing.Size(752, 432);
            this.pnlFilter.ResumeLayout(false);
            this.pnlTopFilter.ResumeLayout(false);
            this.pnlTopFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).EndInit();
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlRight.PerformLayout();
            this.pnlLeft.ResumeLayout(false);
            this.pnlLeft.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
