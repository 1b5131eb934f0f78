namespace galriTra.Admin.Workplaces.PropertyPages
{
    partial class PropertyRegion
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;       

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
            this.InfoLabel = new galriTra.Controls.lanvariaLabel();
            this.TypeLabel = new galriTra.Controls.lanvariaLabel();
            this.NameLabel = new galriTra.Controls.lanvariaLabel();
            this.DescriptionLabel = new galriTra.Controls.lanvariaLabel();
            this.ColorLabel = new galriTra.Controls.lanvariaLabel();
            this.TypeLabel2 = new galriTra.Controls.lanvariaLabel();
            this.ColorEdit = new galriTra.Controls.lanvariaButtonEdit2();
            this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.DescriptionEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.Preview = new galriTra.Controls.lanvariaLabel();
            this.PreviewBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ColorEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DescriptionEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 445);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(704, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.Load += new System.EventHandler(this.ButtonBar_Load);
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(20, 144);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(664, 8);
            this.lanvariaBevel1.TabIndex = 1;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // InfoLabel
            // 
            this.InfoLabel.AutoSize = true;
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.InfoLabel.Location = new System.Drawing.Point(16, 16);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(150, 16);
            this.InfoLabel.TabIndex = 2;
            this.InfoLabel.Text = "#Информация об элементе";
            // 
            // TypeLabel
            // 
            this.TypeLabel.AutoSize = true;
            this.TypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TypeLabel.ForeColor = System.Drawing.Color.Gray;
            this.TypeLabel.Location = new System.Drawing.Point(28, 39);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new System.Drawing.Size(87, 16);
            this.TypeLabel.TabIndex = 2;
            this.TypeLabel.Text = "#Тип элемента:";
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.NameLabel.ForeColor = System.Drawing.Color.Gray;
            this.NameLabel.Location = new System.Drawing.Point(28, 67);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(65, 16);
            this.NameLabel.TabIndex = 2;
            this.NameLabel.Text = "#Название:";
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.AutoSize = true;
            this.DescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DescriptionLabel.ForeColor = System.Drawing.Color.Gray;
            this.DescriptionLabel.Location = new System.Drawing.Point(28, 95);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(66, 16);
            this.DescriptionLabel.TabIndex = 2;
            this.DescriptionLabel.Text = "#Описание:";
            // 
            // ColorLabel
            // 
            this.ColorLabel.AutoSize = true;
            this.ColorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ColorLabel.ForeColor = System.Drawing.Color.Gray;
            this.ColorLabel.Location = new System.Drawing.Point(28, 123);
            this.ColorLabel.Name = "ColorLabel";
            this.ColorLabel.Size = new System.Drawing.Size(40, 16);
            this.ColorLabel.TabIndex = 2;
            this.ColorLabel.Text = "#Цвет:";
            // 
            // TypeLabel2
            // 
            this.TypeLabel2.AutoSize = true;
            this.TypeLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TypeLabel2.ForeColor = System.Drawing.Color.Gray;
            this.TypeLabel2.Location = new System.Drawing.Point(224, 39);
            this.TypeLabel2.Name = "TypeLabel2";
            this.TypeLabel2.Size = new System.Drawing.Size(48, 16);
            this.TypeLabel2.TabIndex = 2;
            this.TypeLabel2.Text = "#Регион";
            // 
            // ColorEdit
            // 
            this.ColorEdit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ColorEdit.EditValue = "";
            this.ColorEdit.Location = new System.Drawing.Point(224, 120);
            this.ColorEdit.Name = "ColorEdit";
            this.ColorEdit.Properties.AllowFocused = false;
            this.ColorEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.ColorEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.ColorEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ColorEdit.Properties.Appearance.Options.UseBackColor = true;
            this.ColorEdit.Properties.Appearance.Options.UseBorderColor = true;
            this.ColorEdit.Properties.Appearance.Options.UseFont = true;
            this.ColorEdit.Properties.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ColorEdit.Properties.UseColorGroup = true;
            this.ColorEdit.Properties.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.ColorEdit_Properties_ButtonPressed);
            this.ColorEdit.Size = new System.Drawing.Size(256, 19);
            this.ColorEdit.TabIndex = 3;
            this.ColorEdit.UseColorGroup = true;
            this.ColorEdit.EditValueChanged += new System.EventHandler(this.ColorEdit_EditValueChanged);
            // 
            // NameEdit
            // 
            this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.NameEdit.EditValue = "";
            this.NameEdit.Location = new System.Drawing.Point(224, 64);
            this.NameEdit.MainColor = System.Drawing.Color.Empty;
            this.NameEdit.Name = "NameEdit";
            this.NameEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.NameEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.NameEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.NameEdit.Properties.Appearance.Options.UseBackColor = true;
            this.NameEdit.Properties.Appearance.Options.UseBorderColor = true;
            this.NameEdit.Properties.Appearance.Options.UseFont = true;
            this.NameEdit.Properties.AutoHeight = false;
            this.NameEdit.Size = new System.Drawing.Size(256, 19);
            this.NameEdit.TabIndex = 4;
            this.NameEdit.UseColorGroup = false;
            this.NameEdit.EditValueChanged += new System.EventHandler(this.NameEdit_EditValueChanged);
            // 
            // DescriptionEdit
            // 
            this.DescriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DescriptionEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.DescriptionEdit.EditValue = "";
            this.DescriptionEdit.Location = new System.Drawing.Point(224, 92);
            this.DescriptionEdit.MainColor = System.Drawing.Color.Empty;
            this.DescriptionEdit.Name = "DescriptionEdit";
            this.DescriptionEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.DescriptionEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.DescriptionEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.DescriptionEdit.Properties.Appearance.Options.UseBackColor = true;
            this.DescriptionEdit.Properties.Appearance.Options.UseBorderColor = true;
            this.DescriptionEdit.Properties.Appearance.Options.UseFont = true;
            this.DescriptionEdit.Properties.AutoHeight = false;
            this.DescriptionEdit.Size = new System.Drawing.Size(448, 19);
            this.DescriptionEdit.TabIndex = 4;
            this.DescriptionEdit.UseColorGroup = false;
            // 
            // Preview
            // 
            this.Preview.AutoSize = true;
            this.Preview.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Preview.Location = new System.Drawing.Point(16, 164);
            this.Preview.Name = "Preview";
            this.Preview.Size = new System.Drawing.Size(63, 16);
            this.Preview.TabIndex = 2;
            this.Preview.Text = "#Просмотр";
            // 
            // PreviewBox
            // 
            this.PreviewBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviewBox.Location = new System.Drawing.Point(128, 192);
            this.PreviewBox.Name = "PreviewBox";
            this.PreviewBox.Size = new System.Drawing.Size(448, 192);
            this.PreviewBox.TabIndex = 5;
            this.PreviewBox.TabStop = false;
            this.PreviewBox.Paint += new System.Windows.Forms.PaintEventHandler(this.PreviewBox_Paint);
            // 
            // PropertyRegion
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PreviewBox);
            this.Controls.Add(this.NameEdit);
            this.Controls.Add(this.InfoLabel);
            this.Controls.Add(this.lanvariaBevel1);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.TypeLabel);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.ColorLabel);
            this.Controls.Add(this.TypeLabel2);
            this.Controls.Add(this.ColorEdit);
            this.Controls.Add(this.DescriptionEdit);
            this.Controls.Add(this.Preview);
            this.Name = "PropertyRegion";
            this.Size = new System.Drawing.Size(704, 504);
            this.Load += new System.EventHandler(this.PropertyRegion_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ColorEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DescriptionEdit.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaBevel lanvariaBevel1;
        private galriTra.Controls.lanvariaLabel InfoLabel;
        private galriTra.Controls.lanvariaLabel TypeLabel;
        private galriTra.Controls.lanvariaLabel NameLabel;
        private galriTra.Controls.lanvariaLabel DescriptionLabel;
        private galriTra.Controls.lanvariaLabel ColorLabel;
        private galriTra.Controls.lanvariaLabel TypeLabel2;
        private galriTra.Controls.lanvariaButtonEdit2 ColorEdit;
        private galriTra.Controls.lanvariaTextEdit2 NameEdit;
        private galriTra.Controls.lanvariaTextEdit2 DescriptionEdit;
        private galriTra.Controls.lanvariaLabel Preview;
        private System.Windows.Forms.PictureBox PreviewBox;
    }
}
