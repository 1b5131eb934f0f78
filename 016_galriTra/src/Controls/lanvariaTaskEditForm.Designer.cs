using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Controls
{
    public class lanvariaTaskEditForm : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private lanvariaCheckBox lanvariaCheckBox1;

        private lanvariaButton SaveButton;
        private lanvariaButton CancelButton;
        private lanvariaButton CloseButton;

        private lanvariaTextEdit2 TitleEdit;

        #region Windows Form Designer generated code

        private EColorGroup m_ColorGroup;
        private bool _Canceled, _DefaultCanceled;
        private int _DefaultDoneProcess;
        private string _DefaultComments;
        private bool _DefaultDone;
        private string _DefaultTitle;

        private byte _DefaultPriority;

        /// <summary>	///
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.TitleEdit = new lanvariaTextEdit2();
            this.lanvariaCheckBox1 = new lanvariaCheckBox();
            this.SaveButton = new lanvariaButton();
            this.CancelButton = new lanvariaButton();
            this.lanvariaSlider1 = new lanvariaSlider();
            this.label17 = new lanvariaLabel();
            this.label16 = new lanvariaLabel();
            this.lanvariaBevel3 = new lanvariaBevel();
            this.CloseButton = new lanvariaButton();
            this.lanvariaBevel2 = new lanvariaBevel();
            this.lanvariaBevel1 = new lanvariaBevel();
            this.lanvariaRichEdit1 = new lanvariaRichEdit();
            this.label15 = new lanvariaLabel();
            this.RemainMyLabel = new lanvariaLabel();
            this.LenghtMyLabel = new lanvariaLabel();
            this.EndMyLabel = new lanvariaLabel();
            this.BeginMyLabel = new lanvariaLabel();
            this.RemainLabel = new lanvariaLabel();
            this.LenghtLabel = new lanvariaLabel();
            this.EndLabel = new lanvariaLabel();
            this.BeginLabel = new lanvariaLabel();
            this.RemainTitleLabel = new lanvariaLabel();
            this.LenghtTitleLabel = new lanvariaLabel();
            this.EndTitleLabel = new lanvariaLabel();
            this.BeginTitleLabel = new lanvariaLabel();
            this.TitleLabel2 = new lanvariaLabel();
            this.TitleLabel = new lanvariaLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TitleEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.panel1.Controls.Add(this.TitleEdit);
            this.panel1.Controls.Add(this.lanvariaCheckBox1);
            this.panel1.Controls.Add(this.SaveButton);
            this.panel1.Controls.Add(this.CancelButton);
            this.panel1.Controls.Add(this.lanvariaSlider1);
            this.panel1.Controls.Add(this.label17);
            this.panel1.Controls.Add(this.label16);
            this.panel1.Controls.Add(this.lanvariaBevel3);
            this.panel1.Controls.Add(this.CloseButton);
            this.panel1.Controls.Add(this.lanvariaBevel2);
            this.panel1.Controls.Add(this.lanvariaBevel1);
            this.panel1.Controls.Add(this.lanvariaRichEdit1);
            this.panel1.Controls.Add(this.label15);
            this.panel1.Controls.Add(this.RemainMyLabel);
            this.panel1.Controls.Add(this.LenghtMyLabel);
            this.panel1.Controls.Add(this.EndMyLabel);
            this.panel1.Controls.Add(this.BeginMyLabel);
            this.panel1.Controls.Add(this.RemainLabel);
            this.panel1.Controls.Add(this.LenghtLabel);
            this.panel1.Controls.Add(this.EndLabel);
            this.panel1.Controls.Add(this.BeginLabel);
            this.panel1.Controls.Add(this.RemainTitleLabel);
            this.panel1.Controls.Add(this.LenghtTitleLabel);
            this.panel1.Controls.Add(this.EndTitleLabel);
            this.panel1.Controls.Add(this.BeginTitleLabel);
            this.panel1.Controls.Add(this.TitleLabel2);
            this.panel1.Controls.Add(this.TitleLabel);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(484, 394);
            this.panel1.TabIndex = 0;
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            // 
            // TitleEdit
            // 
            this.TitleEdit.ColorGroup = EColorGroup.cgOffice;
            this.TitleEdit.EditValue = "#Заголовок задачи";
            this.TitleEdit.Location = new System.Drawing.Point(42, 7);
            this.TitleEdit.MainColor = System.Drawing.Color.Black;
            this.TitleEdit.Name = "TitleEdit";
            this.TitleEdit.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.TitleEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.TitleEdit.Properties.Appearance.Font = new System.Drawing.Font("MS Reference Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TitleEdit.Properties.Appearance.Options.UseBackColor = true;
            this.TitleEdit.Properties.Appearance.Options.UseBorderColor = true;
            this.TitleEdit.Properties.Appearance.Options.UseFont = true;
            this.TitleEdit.Properties.AutoHeight = false;
            this.TitleEdit.Size = new System.Drawing.Size(430, 24);
            this.TitleEdit.TabIndex = 33;
            this.TitleEdit.UseColorGroup = false;
            this.TitleEdit.Visible = false;
            this.TitleEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lanvariaTextEdit1_KeyDown);
            // 
            // lanvariaCheckBox1
            // 
            this.lanvariaCheckBox1.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.lanvariaCheckBox1.BlockCheckBoxes = false;
            this.lanvariaCheckBox1.CheckByRow = false;
            this.lanvariaCheckBox1.Checked = true;
            this.lanvariaCheckBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lanvariaCheckBox1.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.lanvariaCheckBox1.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lanvariaCheckBox1.Gray = false;
            this.lanvariaCheckBox1.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.lanvariaCheckBox1.GrayText = "";
            this.lanvariaCheckBox1.LeftMargin = 3;
            this.lanvariaCheckBox1.Location = new System.Drawing.Point(9, 319);
            this.lanvariaCheckBox1.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.lanvariaCheckBox1.Name = "lanvariaCheckBox1";
            this.lanvariaCheckBox1.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lanvariaCheckBox1.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.lanvariaCheckBox1.RectSize = 13;
            this.lanvariaCheckBox1.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.lanvariaCheckBox1.Selected = false;
            this.lanvariaCheckBox1.ShowUpDown = false;
            this.lanvariaCheckBox1.Size = new System.Drawing.Size(199, 24);
            this.lanvariaCheckBox1.TabIndex = 29;
            this.lanvariaCheckBox1.Text = "#Пометить как выполненное";
            this.lanvariaCheckBox1.TopMargin = 3;
            this.lanvariaCheckBox1.WordWrap = false;
            this.lanvariaCheckBox1.OnCheck += new DoCheck(this.lanvariaCheckBox1_OnCheck);
            // 
            // SaveButton
            // 
            this.SaveButton.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.SaveButton.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(220)))), ((int)(((byte)(200)))));
            this.SaveButton.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.SaveButton.ColorGroup = EColorGroup.cgOffice;
            this.SaveButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.SaveButton.Enabled = false;
            this.SaveButton.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.SaveButton.Image = null;
            this.SaveButton.Location = new System.Drawing.Point(312, 356);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(78, 24);
            this.SaveButton.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.SaveButton.TabIndex = 31;
            this.SaveButton.Text = "#Сохранить";
            this.SaveButton.UseColorGroup = false;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.CancelButton.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(220)))), ((int)(((byte)(200)))));
            this.CancelButton.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.CancelButton.ColorGroup = EColorGroup.cgOffice;
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.CancelButton.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CancelButton.Image = null;
            this.CancelButton.Location = new System.Drawing.Point(12, 356);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(132, 24);
            this.CancelButton.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.CancelButton.TabIndex = 30;
            this.CancelButton.Text = "#Отменить задание";
            this.CancelButton.UseColorGroup = false;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // lanvariaSlider1
            // 
            this.lanvariaSlider1.ColorBar = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.lanvariaSlider1.ColorSlider = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(171)))), ((int)(((byte)(180)))));
            this.lanvariaSlider1.ColorText = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(171)))), ((int)(((byte)(180)))));
            this.lanvariaSlider1.Current = 5;
            this.lanvariaSlider1.CurrentLabelText = "%";
            this.lanvariaSlider1.Enable = true;
            this.lanvariaSlider1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaSlider1.Location = new System.Drawing.Point(12, 277);
            this.lanvariaSlider1.Max = 100;
            this.lanvariaSlider1.MaxLabelText = "100 %";
            this.lanvariaSlider1.Min = 0;
            this.lanvariaSlider1.MinLabelText = "#Процент выполненной работы:";
            this.lanvariaSlider1.Name = "lanvariaSlider1";
            this.lanvariaSlider1.Size = new System.Drawing.Size(460, 35);
            this.lanvariaSlider1.Soft = true;
            this.lanvariaSlider1.TabIndex = 29;
            this.lanvariaSlider1.ValueChanged += new Lanvaria.Common.Utils.MethodInvokerInt(this.lanvariaSlider1_ValueChanged);
            this.lanvariaSlider1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lanvariaSlider1_MouseDown);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label17.Location = new System.Drawing.Point(332, 61);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(88, 19);
            this.label17.TabIndex = 28;
            this.label17.Text = "#Мой график";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label16.Location = new System.Drawing.Point(162, 61);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(130, 19);
            this.label16.TabIndex = 27;
            this.label16.Text = "#Плановый график";
            // 
            // lanvariaBevel3
            // 
            this.lanvariaBevel3.BevelType = EBevelType.LineBottom;
            this.lanvariaBevel3.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel3.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lanvariaBevel3.LineMargin = 0;
            this.lanvariaBevel3.Location = new System.Drawing.Point(12, 169);
            this.lanvariaBevel3.Name = "lanvariaBevel3";
            this.lanvariaBevel3.Size = new System.Drawing.Size(460, 1);
            this.lanvariaBevel3.TabIndex = 26;
            this.lanvariaBevel3.TabStop = false;
            this.lanvariaBevel3.Text = "lanvariaBevel3";
            // 
            // CloseButton
            // 
            this.CloseButton.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(211)))));
            this.CloseButton.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(211)))));
            this.CloseButton.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.CloseButton.ColorGroup = EColorGroup.cgOffice;
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.CloseButton.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CloseButton.Image = null;
            this.CloseButton.Location = new System.Drawing.Point(400, 356);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(72, 24);
            this.CloseButton.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.CloseButton.TabIndex = 32;
            this.CloseButton.Text = "#Закрыть";
            this.CloseButton.UseColorGroup = false;
            this.CloseButton.Click += new System.EventHandler(this.lanvariaButton1_Click);
            // 
            // lanvariaBevel2
            // 
            this.lanvariaBevel2.BevelType = EBevelType.LineBottom;
            this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lanvariaBevel2.LineMargin = 0;
            this.lanvariaBevel2.Location = new System.Drawing.Point(12, 343);
            this.lanvariaBevel2.Name = "lanvariaBevel2";
            this.lanvariaBevel2.Size = new System.Drawing.Size(460, 1);
            this.lanvariaBevel2.TabIndex = 23;
            this.lanvariaBevel2.TabStop = false;
            this.lanvariaBevel2.Text = "lanvariaBevel2";
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.BevelType = EBevelType.LineBottom;
            this.lanvariaBevel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(12, 52);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(460, 1);
            this.lanvariaBevel1.TabIndex = 22;
            this.lanvariaBevel1.TabStop = false;
            this.lanvariaBevel1.Text = "lanvariaBevel1";
            // 
            // lanvariaRichEdit1
            // 
            this.lanvariaRichEdit1.ColorGroup = EColorGroup.cgOffice;
            this.lanvariaRichEdit1.Location = new System.Drawing.Point(12, 192);
            this.lanvariaRichEdit1.MainColor = System.Drawing.Color.Empty;
            this.lanvariaRichEdit1.Name = "lanvariaRichEdit1";
            this.lanvariaRichEdit1.Size = new System.Drawing.Size(460, 72);
            this.lanvariaRichEdit1.TabIndex = 28;
            this.lanvariaRichEdit1.UseColorGroup = false;
            this.lanvariaRichEdit1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lanvariaRichEdit1_KeyUp);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.BackColor = System.Drawing.Color.Transparent;
            this.label15.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label15.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label15.Location = new System.Drawing.Point(12, 175);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(88, 17);
            this.label15.TabIndex = 19;
            this.label15.Text = "#Комментарии:";
            // 
            // RemainMyLabel
            // 
            this.RemainMyLabel.AutoSize = true;
            this.RemainMyLabel.BackColor = System.Drawing.Color.Transparent;
            this.RemainMyLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RemainMyLabel.ForeColor = System.Drawing.Color.IndianRed;
            this.RemainMyLabel.Location = new System.Drawing.Point(332, 145);
            this.RemainMyLabel.Name = "RemainMyLabel";
            this.RemainMyLabel.Size = new System.Drawing.Size(97, 17);
            this.RemainMyLabel.TabIndex = 18;
            this.RemainMyLabel.Text = "4 дня и 23 часа";
            // 
            // LenghtMyLabel
            // 
            this.LenghtMyLabel.AutoSize = true;
            this.LenghtMyLabel.BackColor = System.Drawing.Color.Transparent;
            this.LenghtMyLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LenghtMyLabel.Location = new System.Drawing.Point(332, 125);
            this.LenghtMyLabel.Name = "LenghtMyLabel";
            this.LenghtMyLabel.Size = new System.Drawing.Size(44, 17);
            this.LenghtMyLabel.TabIndex = 17;
            this.LenghtMyLabel.Text = "5 дней";
            // 
            // EndMyLabel
            // 
            this.EndMyLabel.AutoSize = true;
            this.EndMyLabel.BackColor = System.Drawing.Color.Transparent;
            this.EndMyLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.EndMyLabel.Location = new System.Drawing.Point(332, 105);
            this.EndMyLabel.Name = "EndMyLabel";
            this.EndMyLabel.Size = new System.Drawing.Size(135, 17);
            this.EndMyLabel.TabIndex = 16;
            this.EndMyLabel.Text = "27 ноября 2007 10:00";
            // 
            // BeginMyLabel
            // 
            this.BeginMyLabel.AutoSize = true;
            this.BeginMyLabel.BackColor = System.Drawing.Color.Transparent;
            this.BeginMyLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.BeginMyLabel.Location = new System.Drawing.Point(332, 85);
            this.BeginMyLabel.Name = "BeginMyLabel";
            this.BeginMyLabel.Size = new System.Drawing.Size(135, 17);
            this.BeginMyLabel.TabIndex = 15;
            this.BeginMyLabel.Text = "20 ноября 2007 10:00";
            // 
            // RemainLabel
            // 
            this.RemainLabel.AutoSize = true;
            this.RemainLabel.BackColor = System.Drawing.Color.Transparent;
            this.RemainLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RemainLabel.ForeColor = System.Drawing.Color.IndianRed;
            this.RemainLabel.Location = new System.Drawing.Point(162, 145);
            this.RemainLabel.Name = "RemainLabel";
            this.RemainLabel.Size = new System.Drawing.Size(97, 17);
            this.RemainLabel.TabIndex = 14;
            this.RemainLabel.Text = "4 дня и 23 часа";
            // 
            // LenghtLabel
            // 
            this.LenghtLabel.AutoSize = true;
            this.LenghtLabel.BackColor = System.Drawing.Color.Transparent;
            this.LenghtLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LenghtLabel.Location = new System.Drawing.Point(162, 125);
            this.LenghtLabel.Name = "LenghtLabel";
            this.LenghtLabel.Size = new System.Drawing.Size(44, 17);
            this.LenghtLabel.TabIndex = 13;
            this.LenghtLabel.Text = "5 дней";
            // 
            // EndLabel
            // 
            this.EndLabel.AutoSize = true;
            this.EndLabel.BackColor = System.Drawing.Color.Transparent;
            this.EndLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.EndLabel.Location = new System.Drawing.Point(162, 105);
            this.EndLabel.Name = "EndLabel";
            this.EndLabel.Size = new System.Drawing.Size(135, 17);
            this.EndLabel.TabIndex = 12;
            this.EndLabel.Text = "27 ноября 2007 10:00";
            // 
            // BeginLabel
            // 
            this.BeginLabel.AutoSize = true;
            this.BeginLabel.BackColor = System.Drawing.Color.Transparent;
            this.BeginLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.BeginLabel.Location = new System.Drawing.Point(162, 85);
            this.BeginLabel.Name = "BeginLabel";
            this.BeginLabel.Size = new System.Drawing.Size(135, 17);
            this.BeginLabel.TabIndex = 11;
            this.BeginLabel.Text = "20 ноября 2007 10:00";
            // 
            // RemainTitleLabel
            // 
            this.RemainTitleLabel.AutoSize = true;
            this.RemainTitleLabel.BackColor = System.Drawing.Color.Transparent;
            this.RemainTitleLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RemainTitleLabel.Location = new System.Drawing.Point(12, 145);
            this.RemainTitleLabel.Name = "RemainTitleLabel";
            this.RemainTitleLabel.Size = new System.Drawing.Size(63, 17);
            this.RemainTitleLabel.TabIndex = 9;
            this.RemainTitleLabel.Text = "#Осталось:";
            // 
            // LenghtTitleLabel
            // 
            this.LenghtTitleLabel.AutoSize = true;
            this.LenghtTitleLabel.BackColor = System.Drawing.Color.Transparent;
            this.LenghtTitleLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LenghtTitleLabel.Location = new System.Drawing.Point(12, 125);
            this.LenghtTitleLabel.Name = "LenghtTitleLabel";
            this.LenghtTitleLabel.Size = new System.Drawing.Size(127, 17);
            this.LenghtTitleLabel.TabIndex = 8;
            this.LenghtTitleLabel.Text = "#Продолжительность:";
            // 
            // EndTitleLabel
            // 
            this.EndTitleLabel.AutoSize = true;
            this.EndTitleLabel.BackColor = System.Drawing.Color.Transparent;
            this.EndTitleLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.EndTitleLabel.Location = new System.Drawing.Point(12, 105);
            this.EndTitleLabel.Name = "EndTitleLabel";
            this.EndTitleLabel.Size = new System.Drawing.Size(76, 17);
            this.EndTitleLabel.TabIndex = 7;
            this.EndTitleLabel.Text = "#Срок сдачи:";
            // 
            // BeginTitleLabel
            // 
            this.BeginTitleLabel.AutoSize = true;
            this.BeginTitleLabel.BackColor = System.Drawing.Color.Transparent;
            this.BeginTitleLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.BeginTitleLabel.Location = new System.Drawing.Point(12, 85);
            this.BeginTitleLabel.Name = "BeginTitleLabel";
            this.BeginTitleLabel.Size = new System.Drawing.Size(82, 17);
            this.BeginTitleLabel.TabIndex = 6;
            this.BeginTitleLabel.Text = "#Дата начала:";
            // 
            // TitleLabel2
            // 
            this.TitleLabel2.AutoSize = true;
            this.TitleLabel2.BackColor = System.Drawing.Color.Transparent;
            this.TitleLabel2.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TitleLabel2.Location = new System.Drawing.Point(42, 28);
            this.TitleLabel2.Name = "TitleLabel2";
            this.TitleLabel2.Size = new System.Drawing.Size(95, 19);
            this.TitleLabel2.TabIndex = 4;
            this.TitleLabel2.Text = "#Исполнитель";
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("MS Reference Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TitleLabel.Location = new System.Drawing.Point(42, 10);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(430, 23);
            this.TitleLabel.TabIndex = 3;
            this.TitleLabel.Text = "#Заголовок задачи";
            this.TitleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseDown);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(11, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(27, 27);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            // 
            // lanvariaTaskEditForm
            // 
            this.BackColor = System.Drawing.Color.Silver;
            this.Controls.Add(this.panel1);
            this.Name = "lanvariaTaskEditForm";
            this.Size = new System.Drawing.Size(486, 396);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TitleEdit.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Locale variables and functions

        private void SetLanguage()
        {
            // Устанавливаем Edit
            this.TitleEdit.EditValue = Lang.Get(m_LangPref + "lbltaskheader", "Заголовок задачи");

            // Устанавливаем "Пометить как выполненное"
            this.lanvariaCheckBox1.Text = Lang.Get(m_LangPref + "lblmarkdone", "Пометить как выполненное");

            // Устанавливаем кнопку save
            this.SaveButton.Text = Lang.Get(m_LangPref + "btnsave", "Сохранить");

            // Устанавливаем кнопку Cancel
            this.CancelButton.Text = Lang.Get(m_LangPref + "btncancel", "Отменить задание");

            // Устанавливаем кнопку % выполненной работы
            this.lanvariaSlider1.MinLabelText = Lang.Get(m_LangPref + "lblpercentdone", "Процент выполненной работы:");

            // Устанавливаем метку "Мой график"
            this.label17.Text = Lang.Get(m_LangPref + "lblmyworksheet", "Мой график");

            // Устанавливаем метку "Плановый график"
            this.label16.Text = Lang.Get(m_LangPref + "lblplanworksheet", "Плановый график");

            // Устанавливаем кнопку close
            this.CloseButton.Text = Lang.Get(m_LangPref + "btnclose", "Закрыть");

            // Устанавливаем метку Комментарии
            this.label15.Text = Lang.Get(m_LangPref + "lblcomment", "Комментарии:");

            // Устанавливаем метку осталось
            this.RemainTitleLabel.Text = Lang.Get(m_LangPref + "lblremain", "Осталось:");

            // Устанавливаем метку продолжительность
            this.LenghtTitleLabel.Text = Lang.Get(m_LangPref + "lblduration", "Продолжительность:");

            // Устанавливаем метку Срок сдачи
            this.EndTitleLabel.Text = Lang.Get(m_LangPref + "lbltermdate", "Срок сдачи:");

            // Устанавливаем метку дата начала
            this.BeginTitleLabel.Text = Lang.Get(m_LangPref + "lblstartdate", "Дата начала:");

            // Устанавливаем метку исполнитель
            this.TitleLabel2.Text = Lang.Get(m_LangPref + "lblexecutor", "Исполнитель");

            // Устанавливаем метку заголовок
            this.TitleLabel.Text = Lang.Get(m_LangPref + "lbltaskheader", "Заголовок задачи");

        }

        public void SetFields(lanvariaScheduler Scheduler, int index)
        {
            _index      = index;
            _Scheduler  = Scheduler;

            this.TitleEdit.Text                 = this.TitleLabel.Text              = _DefaultTitle = _Scheduler.TaskList[index].Title;
            this.TitleLabel2.Text               = _Scheduler.TaskList[index].Executor.Name;
            this.BeginLabel.Text                = _Scheduler.TaskList[index].Start.ToString("dd.MM.yyyy HH:mm");
            this.EndLabel.Text                  = _Scheduler.TaskList[index].Stop.ToString("dd.MM.yyyy HH:mm");
            this.BeginMyLabel.Text              = _Scheduler.TaskList[index].MyStart.ToString("dd.MM.yyyy HH:mm");
            this.EndMyLabel.Text                = _Scheduler.TaskList[index].MyStop.ToString("dd.MM.yyyy HH:mm");
            this.LenghtLabel.Text               = ClientSchedule.TaskLen(_Scheduler.TaskList[_index].Start, _Scheduler.TaskList[_index].Stop);
            this.LenghtMyLabel.Text             = ClientSchedule.TaskLen(_Scheduler.TaskList[_index].MyStart, _Scheduler.TaskList[_index].MyStop);

            if (_Scheduler.TaskList[index].Done)
                this.RemainLabel.Text = Lang.Get(m_LangPref + "lblRemainDone", "Выполнено");
            else if (_Scheduler.TaskList[index].Canceled)
                this.RemainLabel.Text = Lang.Get(m_LangPref + "lblRemainCancelled", "Отменено");
            else if (_Scheduler.TaskList[index].Stop < DateTime.Now)
                this.RemainLabel.Text = Lang.Get(m_LangPref + "lblRemainExpired", "Просрочено");
            else
                this.RemainLabel.Text = ClientSchedule.TaskLen(DateTime.Now, _Scheduler.TaskList[_index].Stop);

            if (_Scheduler.TaskList[index].Done)
                this.RemainMyLabel.Text = Lang.Get(m_LangPref + "lblRemainDone", "Выполнено");
            else if (_Scheduler.TaskList[index].Canceled)
                this.RemainMyLabel.Text = Lang.Get(m_LangPref + "lblRemainCancelled", "Отменено");
            else if (_Scheduler.TaskList[index].MyStop < DateTime.Now)
                this.RemainMyLabel.Text = Lang.Get(m_LangPref + "lblRemainExpired", "Просрочено");
            else
                this.RemainMyLabel.Text = ClientSchedule.TaskLen(DateTime.Now, _Scheduler.TaskList[_index].MyStop);

            this.lanvariaRichEdit1.Editor.Text    = _DefaultComments =  _Scheduler.TaskList[index].Comment;
            this.lanvariaSlider1.Current          = _DefaultDoneProcess = _Scheduler.TaskList[index].DoneProcess;
            this.lanvariaCheckBox1.Checked        = _DefaultDone = _Scheduler.TaskList[index].Done;
            this._Canceled = _DefaultCanceled   = _Scheduler.TaskList[index].Canceled;
            this._Priority = _DefaultPriority   = _Scheduler.TaskList[index].Priority;

            lanvariaSlider1.Enabled               = !_Canceled;
            lanvariaRichEdit1.Enabled             = !_Canceled;
            pictureBox1.Enabled                 = !_Canceled;
            TitleLabel.Enabled                  = !_Canceled;

            Draw(_Priority);

            this.lanvariaCheckBox1.Enabled = !_Canceled;

            if (_Canceled)
                this.CancelButton.Text = Lang.Get(m_LangPref + "btnrestore", "Восстановить");
            else
                this.CancelButton.Text = Lang.Get(m_LangPref + "btncancel", "Отменить задание");

            bool isSupervisor = (_Scheduler.TaskList[index].Director.Id == ((CUserGroup)ClientStatic.User).ID);

            for (int i = 0; i < ClientStatic.User.ControlledByMeGuids.Count; i++)
            {
                Guid tempGuid = (Guid)ClientStatic.User.ControlledByMeGuids[i];
                isSupervisor = isSupervisor || (_Scheduler.TaskList[_index].Director.Id == tempGuid);
            }

            isSupervisor = isSupervisor && !lanvariaCheckBox1.Checked;
            CancelButton.Enabled = isSupervisor;

            lanvariaRichEdit1.Focus();            
        }

        private bool Modifed
        {
            get
            {
                return !_DefaultTitle.Equals(TitleLabel.Text) ||
                    _DefaultDoneProcess != lanvariaSlider1.Current ||
                    !_DefaultComments.Equals(lanvariaRichEdit1.Editor.Text) ||
                    _DefaultPriority != _Priority ||
                    _DefaultCanceled != _Canceled ||
                    _DefaultDone != lanvariaCheckBox1.Checked;
            }
            set 
            {
                if (value == false)
                {
                    _DefaultTitle       = TitleLabel.Text;
                    _DefaultDoneProcess = lanvariaSlider1.Current;
                    _DefaultComments    = lanvariaRichEdit1.Editor.Text;
                    _DefaultDone        = lanvariaCheckBox1.Checked;
                    _DefaultPriority    = _Priority;
                    _DefaultCanceled    = _Canceled;
                }
            }
        }

        int PosY;
        bool Down;

        System.Drawing.Color _ColorPriorityHight = Color.FromArgb(230, 120, 110);
        System.Drawing.Color _ColorPriorityMedium = Color.FromArgb(170, 200, 125);
        System.Drawing.Color _ColorPriorityLow = Color.FromArgb(130, 190, 220);

        private byte _Priority = 1;

        Bitmap bmp;
        Graphics g;

        SolidBrush BrushHight, BrushMedium, BrushLow;

        private Color ColorMix(Color color1, Color color2, float k)
        {
            k = Math.Max(0.0f, Math.Min(1.0f, k));

            return Color.FromArgb((int)(k * color1.A + (1 - k) * color2.A),
                (int)(k * color1.R + (1 - k) * color2.R),
                (int)(k * color1.G + (1 - k) * color2.G),
                (int)(k * color1.B + (1 - k) * color2.B));
        }

        private void Draw(byte _Priority)
        {
            if (bmp != null)
                bmp.Dispose();

            if (g != null)
                g.Dispose();

            bmp = new Bitmap(pictureBox1.Width, pictureBox1.Height);

            g = Graphics.FromImage(bmp);

            int X = 0, Y = 0, Width = bmp.Width - 1, Height = bmp.Width - 1;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            float d = 4;

            // upper left corner:

            path.AddArc(X, Y, 2 * d, 2 * d, 180, 90);

            // upper right corner:

            path.AddArc(X + Width - 2 * d, Y, 2 * d, 2 * d, 270, 90);

            // lower right corner:

            path.AddArc(X + Width - 2 * d, Y + Height - 2 * d, 2 * d, 2 * d, 0, 90);

            // lower left corner:

            path.AddArc(X, Y + Height - 2 * d, 2 * d, 2 * d, 90, 90);

            StringFormat MyStringFormat = new StringFormat();
            MyStringFormat.Alignment = StringAlignment.Center;

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            SolidBrush TempBrush;

            if (_Priority < 6)
                TempBrush = new SolidBrush(ColorMix(_ColorPriorityLow, _ColorPriorityMedium, (float)(5 - _Priority) / 4));
            else
                TempBrush = new SolidBrush(ColorMix(_ColorPriorityMedium, _ColorPriorityHight, (float)(9 - _Priority) / 4));

            g.FillPath(TempBrush, path);

            TempBrush.Dispose();
            g.DrawString(_Priority.ToString(), CGraphic.GetFont(14), Brushes.White, Width / 2, 2, MyStringFormat);
            MyStringFormat.Dispose();

            path.Dispose();
            g.Dispose();

            pictureBox1.Image = bmp;
        }

        [System.ComponentModel.DefaultValue(typeof(Color), "230, 120, 110")]
        [System.ComponentModel.Category("TaskList")]
        public Color ColorPriorityHight
        {
            get { return _ColorPriorityHight; }
            set 
            { 

                _ColorPriorityHight = value;

                BrushHight.Color = value; 
            }
        }

        [System.ComponentModel.DefaultValue(typeof(Color), "170, 200, 125")]
        [System.ComponentModel.Category("TaskList")]
        public Color ColorPriorityMedium
        {
            get { return _ColorPriorityMedium; }
            set 
            {
                _ColorPriorityMedium = value;

                BrushMedium.Color = value; 
            }
        }

        [System.ComponentModel.DefaultValue(typeof(Color), "130, 190, 220")]
        [System.ComponentModel.Category("TaskList")]
        public Color ColorPriorityLow
        {
            get { return _ColorPriorityLow; }
            set 
            {
                _ColorPriorityLow = value;

                BrushLow.Color = value; 
            }
        }

        private string m_LangPref = "cli.controls.scheduler.formedit.";


        private lanvariaScheduler _Scheduler;

        private int     _index;

        #endregion
        #region Controls

        private System.Windows.Forms.Panel      panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private lanvariaLabel      label15;
        private lanvariaRichEdit   lanvariaRichEdit1;
        private lanvariaBevel      lanvariaBevel1;
        private lanvariaBevel      lanvariaBevel2;
        private lanvariaBevel      lanvariaBevel3;
        private lanvariaLabel      label16;
        private lanvariaLabel      label17;
        private lanvariaLabel      EndTitleLabel;
        private lanvariaLabel      BeginTitleLabel;
        private lanvariaLabel      TitleLabel;
        private lanvariaLabel      RemainMyLabel;
        private lanvariaLabel      EndMyLabel;
        private lanvariaLabel      BeginMyLabel;
        private lanvariaLabel      RemainLabel;
        private lanvariaLabel      EndLabel;
        private lanvariaLabel      BeginLabel;
        private lanvariaLabel      RemainTitleLabel;
        private lanvariaLabel      TitleLabel2;
        private lanvariaLabel      LenghtTitleLabel;
        private lanvariaLabel      LenghtMyLabel;
        private lanvariaLabel      LenghtLabel;
        private lanvariaSlider     lanvariaSlider1;

        #endregion

        #region Public function
        public lanvariaTaskEditForm()
        {
            // Необходимый вызов для поддержки конструктора форм Windows Forms

            InitializeComponent();

            this.SetLanguage();

            this.SaveButton.BorderColor     = ClientColors.c_MainColor[0];
            this.CancelButton.BorderColor   = ClientColors.c_MainColor[0];
            this.CloseButton.BorderColor    = ClientColors.c_MainColor[0];

            lanvariaRichEdit1.BackColor       = ClientColors.c_MainColor[0];

            this.lanvariaBevel1.LineColor     = ClientColors.c_MainColor[0];
            this.lanvariaBevel2.LineColor     = ClientColors.c_MainColor[0];
            this.lanvariaBevel3.LineColor     = ClientColors.c_MainColor[0];

            // METOD CHANGE COLOU TO TIT LABEL
            this.lanvariaSlider1.ColorText    = this.TitleLabel2.ForeColor = this.BeginTitleLabel.ForeColor = this.EndTitleLabel.ForeColor = this.LenghtTitleLabel.ForeColor = this.RemainTitleLabel.ForeColor = this.BeginLabel.ForeColor = this.EndLabel.ForeColor = this.LenghtLabel.ForeColor = this.BeginMyLabel.ForeColor = this.EndMyLabel.ForeColor = this.LenghtMyLabel.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaSlider1.ColorSlider  = ClientColors.c_MainColor[0];
            this.lanvariaSlider1.ColorBar     = ClientColors.c_ButtonBackColor[0];

            // change font to main text
            this.lanvariaRichEdit1.Font = CGraphic.GetFont(9);

            // setting control panel button to client theme
            this.CancelButton.UseColorGroup = false;
            this.CancelButton.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.CancelButton.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

            this.CancelButton.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.CancelButton.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

            // setting save button to client theme
            this.SaveButton.UseColorGroup = false;
            this.SaveButton.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.SaveButton.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

            this.SaveButton.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.SaveButton.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

            // setting close button to client theme
            this.CloseButton.UseColorGroup = false;
            this.CloseButton.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.CloseButton.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];

            this.CloseButton.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.CloseButton.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

            BrushHight = new SolidBrush(_ColorPriorityHight);
            BrushMedium = new SolidBrush(_ColorPriorityMedium);
            BrushLow = new SolidBrush(_ColorPriorityLow);

            Draw(_Priority);
        }

        protected override void Dispose(bool disposing)
        {
            BrushHight.Dispose();
            BrushMedium.Dispose();
            BrushLow.Dispose();

            if (bmp != null)
                bmp.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            pictureBox1.Image = bmp;
        }

        private void lanvariaButton1_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (ClientStatic.CursorCheckControl(Cursors.Default, this) == false)
                ClientStatic.CursorClearToControl(this);
        }

        private void lanvariaSlider1_ValueChanged(int iparam)
        {
            SaveButton.Enabled = Modifed;
            SaveButton.Focus();
        }

        private void Save()
        {
            _Scheduler.BeginUpdate();

            if (TitleEdit.Visible)
            {
                TitleLabel.Text = TitleEdit.Text;

                TitleLabel.Visible = true;
                TitleEdit.Visible = false;
            }

            _Scheduler.TaskList[_index].Title = TitleLabel.Text;
            _Scheduler.TaskList[_index].Comment = lanvariaRichEdit1.Editor.Text;
            _Scheduler.TaskList[_index].DoneProcess = (byte)lanvariaSlider1.Current;
            _Scheduler.TaskList[_index].Done = lanvariaCheckBox1.Checked;
            _Scheduler.TaskList[_index].Priority = _Priority;
            _Scheduler.TaskList[_index].Canceled = _Canceled;

            ClientStatic.CP.OfficeScheduler_TaskSave(_Scheduler.TaskList[_index]);
            SaveButton.Enabled = Modifed = false;

            _Scheduler.TaskList.Relocate();
            _Scheduler.EndUpdate();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            Save();
            this.Hide();
        }

        private void lanvariaRichEdit1_KeyUp(object sender, KeyEventArgs e)
        {
            SaveButton.Enabled = Modifed;
        }

        private void lanvariaCheckBox1_OnCheck(lanvariaCheckBox s, bool Value)
        {
            SaveButton.Enabled = Modifed;
                        
            bool isSupervisor = (_Scheduler.TaskList[_index].Director.Id == ((CUserGroup)ClientStatic.User).ID);

            for(int i = 0; i < ClientStatic.User.ControlledByMeGuids.Count; i++)
            {
                Guid tempGuid = (Guid)ClientStatic.User.ControlledByMeGuids[i];
                isSupervisor = isSupervisor || (_Scheduler.TaskList[_index].Director.Id == tempGuid);
            }

            isSupervisor = isSupervisor && !lanvariaCheckBox1.Checked;
            CancelButton.Enabled = isSupervisor;

            SaveButton.Focus();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            _Canceled = !_Canceled;

            if (_Canceled)
            {
                Save();
                this.Hide();
            }
            else
            {
                lanvariaSlider1.Enabled = !_Canceled;
                lanvariaRichEdit1.Enabled = !_Canceled;
                pictureBox1.Enabled = !_Canceled;
                TitleLabel.Enabled = !_Canceled;
                lanvariaCheckBox1.Enabled = !_Canceled;
                
                CancelButton.Text = Lang.Get(m_LangPref + "btncancel", "Отменить задание");

                SaveButton.Enabled = Modifed;
                SaveButton.Focus();
            }          
        }

        private void lanvariaTextEdit1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                TitleLabel.Text = TitleEdit.Text;

                TitleLabel.Visible = true;
                TitleEdit.Visible = false;

                SaveButton.Enabled = Modifed;
                SaveButton.Focus();
            }

            if (e.KeyCode == Keys.Escape)
            {
                TitleEdit.Text = TitleLabel.Text;

                TitleLabel.Visible = true;
                TitleEdit.Visible = false;

                SaveButton.Enabled = Modifed;
                SaveButton.Focus();
            }
        }

        private void TitleLabel_MouseDown(object sender, MouseEventArgs e)
        {
            TitleEdit.Text = TitleLabel.Text;

            TitleLabel.Visible = false;
            TitleEdit.Visible = true;
            TitleEdit.Select();
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (Down)
            {
                // Вверх - увеличиваем, вниз - уменьшаем
                if (e.Y <= (PosY - 40))
                {
                    int i = (PosY - e.Y) / 40;

                    byte TempPriority = (byte)Math.Min(_Priority + i, 9);

                    if (TempPriority < 9)
                    {
                        PosY -= i * 40;
                    }
                    else
                    {
                        PosY = e.Y;
                    }

                    if (_Priority != TempPriority)
                    {
                        _Priority = TempPriority;
                        Draw(_Priority);
                    }
                    
                }
                else if (e.Y >= (PosY + 40))
                {
                    int i = (e.Y - PosY) / 40;

                    byte TempPriority = (byte)Math.Max(_Priority - i, 1);

                    if (TempPriority > 1)
                    {
                        PosY += i * 40;
                    }
                    else
                    {
                        PosY = e.Y;
                    }

                    if (_Priority != TempPriority)
                    {
                        _Priority = TempPriority;
                        Draw(_Priority);
                    }
                }

                SaveButton.Enabled = Modifed;
                SaveButton.Focus();
            }
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                PosY = e.Y;
                Down = true;

                SaveButton.Focus();
            }
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
             if (e.Button == System.Windows.Forms.MouseButtons.Left)
                 Down = false;
        }

        private void lanvariaSlider1_MouseDown(object sender, MouseEventArgs e)
        {
            SaveButton.Focus();
        }
    }
}
