/*
 * Builds a side panel for a preview window with three sections: read-only caller details shown as
 * RTF, an editable notes box, and a host area for a phone control passed in from outside. Each
 * section has a title bar with a collapse/expand button. The control lays itself out by hand: a
 * 50-pixel header at the top and a 58-pixel button strip at the bottom. The phone section sits
 * just above that strip, and MainPanel fills the rest, where the info and comment sections share
 * space across a splitter. Resizes, title-button clicks and phone size changes all go through
 * UpdatePanels, which recomputes heights from the remembered heights and expanded flags and then
 * syncs each button's arrow.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Дополнительная информации об абоненте в окне предпросмотра.
	/// </summary>
	public class FormInfo : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.Container components = null;

        // переменные для понятности кода
        private EColorGroup m_ColorGroup = EColorGroup.cgAdmin;
        /// <summary>
        /// Prefix joined with a short key to form each lookup key that SetLanguage passes to
        /// Lang.Get.
        /// </summary>
        private string m_LangPref = "cli.dialog.forms.";

        private lanvaria.UI.OMultilineEditor m_txtComment;
        private System.Windows.Forms.Panel panelBevel;
        private System.Windows.Forms.RichTextBox rtfInfo;
        private lanvariaUpDownButton UpDownComment;
        private lanvariaUpDownButton UpDownInfo;
        private lanvariaUpDownButton UpDownPhone;
        private PictureBoxMovingForm HeaderBox;
        private System.Windows.Forms.Panel PanelTitleInfo;
        private System.Windows.Forms.Panel PanelTitleComment;
        private lanvariaLabel lblInfo;
        private lanvariaLabel lblComment;
        private System.Windows.Forms.Panel PanelTitlePhone;
        private lanvariaLabel lblPhone;
        private System.Windows.Forms.Panel PanelPhoneIn;
        private System.Windows.Forms.Panel MainPanel;
        private System.Windows.Forms.Panel PanelInfo;
        private System.Windows.Forms.Panel PanelComment;
        private System.Windows.Forms.Panel PanelPhone;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel PanelButton;
        private lanvariaBevel lanvariaBevel1;
        private lanvariaButton btHide;
        /// <summary>
        /// Phone control currently parented into PanelPhoneIn, or null when none is attached; only
        /// SetPhoneControl sets or clears it.
        /// </summary>
        private System.Windows.Forms.Control m_Phone = null;
        /// <summary>
        /// Created once and reused, so the same delegate instance that was subscribed to a phone
        /// control's SizeChanged can later be unsubscribed.
        /// </summary>
        private EventHandler m_PhoneSizeChangedHandler = null;
        /// <summary>
        /// Remembered heights of the info and comment sections, so UpdatePanels can restore them
        /// after a collapse; both start at zero.
        /// </summary>
        private int m_hInfo = 0;
        private int m_hComment = 0;
        /// <summary>
        /// Высоты шапки, в которой перемещается форма. 
        /// Является константной величиной.
        /// </summary>
        public int TitleHeight { get { return HeaderBox.Height; } }

        /// <summary>
        /// Текст, вводимый оператором.
        /// </summary>
        public string Comment
        {
            get { return m_txtComment.MultilineText; }
            set { m_txtComment.MultilineText = value; }
        }

        /// <summary>
        /// Разрешает перемещение формы за шапку.
        /// </summary>
        public bool CanDragForm
        {
            get { return HeaderBox.CanDragForm; }
            set { HeaderBox.CanDragForm = value; }
        }
        /// <summary>
        /// Remembered full height of the phone section, title plus control; it starts at
        /// PanelPhone's designer height. The three flags below are the expanded states that
        /// UpdatePanels reads to decide which sections get content space.
        /// </summary>
        private int m_hPhone = 184;
        private bool b_Info = true;
        private bool b_Comment = true;
        private bool b_Phone = true;

        public FormInfo()
		{
			// Must run before SetLanguage and the colour assignments below, which write to the
			// controls it creates.
			InitializeComponent();

            SetLanguage();

            // The designer turns UseColorGroup off with an office group; here the button is
            // switched to the group held in m_ColorGroup.
            btHide.UseColorGroup = true;
            btHide.ColorGroup = m_ColorGroup;

            // The ClientColors palette replaces the colours set in InitializeComponent.
            this.PanelInfo.BackColor = this.PanelComment.BackColor 
                = this.PanelPhone.BackColor 
                = PanelButton.BackColor
                = ClientColors.c_DialogInfoBack;

            this.splitter1.BackColor = ClientColors.c_DialogInfoBack;

            this.m_txtComment.BorderColor = ClientColors.c_DialogInfoHeader;

            this.PanelTitleInfo.BackColor = this.PanelTitleComment.BackColor
                = this.PanelTitlePhone.BackColor
                = ClientColors.c_DialogInfoHeader;

            UpDownInfo.ButtonColor 
                = UpDownComment.ButtonColor 
                = UpDownPhone.ButtonColor 
                = ClientColors.c_DialogInfoBorder;

            // Runs after the title bars are recoloured above, so the buttons pick up the new
            // header colour rather than the designer one.
            UpDownInfo.BackColor = UpDownComment.BackColor = UpDownPhone.BackColor = PanelTitleInfo.BackColor;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
            this.HeaderBox = new PictureBoxMovingForm();
            this.PanelInfo = new System.Windows.Forms.Panel();
            this.rtfInfo = new System.Windows.Forms.RichTextBox();
            this.PanelTitleInfo = new System.Windows.Forms.Panel();
            this.UpDownInfo = new lanvariaUpDownButton();
            this.lblInfo = new lanvariaLabel();
            this.PanelComment = new System.Windows.Forms.Panel();
            this.panelBevel = new System.Windows.Forms.Panel();
            this.PanelTitleComment = new System.Windows.Forms.Panel();
            this.UpDownComment = new lanvariaUpDownButton();
            this.lblComment = new lanvariaLabel();
            this.m_txtComment = new lanvaria.UI.OMultilineEditor();
            this.PanelPhone = new System.Windows.Forms.Panel();
            this.PanelPhoneIn = new System.Windows.Forms.Panel();
            this.PanelTitlePhone = new System.Windows.Forms.Panel();
            this.UpDownPhone = new lanvariaUpDownButton();
            this.lblPhone = new lanvariaLabel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.PanelButton = new System.Windows.Forms.Panel();
            this.lanvariaBevel1 = new lanvariaBevel();
            this.btHide = new lanvariaButton();
            this.PanelInfo.SuspendLayout();
            this.PanelTitleInfo.SuspendLayout();
            this.PanelComment.SuspendLayout();
            this.PanelTitleComment.SuspendLayout();
            this.PanelPhone.SuspendLayout();
            this.PanelTitlePhone.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.PanelButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderBox
            // 
            this.HeaderBox.BackColor = System.Drawing.Color.SteelBlue;
            this.HeaderBox.CanDragForm = true;
            this.HeaderBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.HeaderBox.Location = new System.Drawing.Point(0, 0);
            this.HeaderBox.Name = "HeaderBox";
            this.HeaderBox.Size = new System.Drawing.Size(288, 50);
            this.HeaderBox.TabIndex = 0;
            this.HeaderBox.TabStop = false;
            this.HeaderBox.SizeChanged += new System.EventHandler(this.HeaderBox_SizeChanged);
            this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderBox_Paint);
            this.HeaderBox.DoubleClick += new System.EventHandler(this.HeaderBox_DoubleClick);
            // 
            // PanelInfo
            // 
            this.PanelInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(226)))));
            this.PanelInfo.Controls.Add(this.rtfInfo);
            this.PanelInfo.Controls.Add(this.PanelTitleInfo);
            this.PanelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelInfo.Location = new System.Drawing.Point(0, 0);
            this.PanelInfo.Name = "PanelInfo";
            this.PanelInfo.Size = new System.Drawing.Size(288, 227);
            this.PanelInfo.TabIndex = 1;
            this.PanelInfo.SizeChanged += new System.EventHandler(this.PanelInfo_SizeChanged);
            // 
            // rtfInfo
            // 
            this.rtfInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rtfInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(226)))));
            this.rtfInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtfInfo.Location = new System.Drawing.Point(8, 32);
            this.rtfInfo.Name = "rtfInfo";
            this.rtfInfo.ReadOnly = true;
            this.rtfInfo.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtfInfo.Size = new System.Drawing.Size(272, 190);
            this.rtfInfo.TabIndex = 5;
            this.rtfInfo.Text = "";
            this.rtfInfo.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rtfInfo_LinkClicked);
            // 
            // PanelTitleInfo
            // 
            this.PanelTitleInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(217)))), ((int)(((byte)(146)))));
            this.PanelTitleInfo.Controls.Add(this.UpDownInfo);
            this.PanelTitleInfo.Controls.Add(this.lblInfo);
            this.PanelTitleInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTitleInfo.Location = new System.Drawing.Point(0, 0);
            this.PanelTitleInfo.Name = "PanelTitleInfo";
            this.PanelTitleInfo.Size = new System.Drawing.Size(288, 24);
            this.PanelTitleInfo.TabIndex = 2;
            // 
            // UpDownInfo
            // 
            this.UpDownInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UpDownInfo.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.UpDownInfo.ButtonType = EUpDownButtonType.Up;
            this.UpDownInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.UpDownInfo.Location = new System.Drawing.Point(264, 0);
            this.UpDownInfo.Name = "UpDownInfo";
            this.UpDownInfo.Size = new System.Drawing.Size(24, 24);
            this.UpDownInfo.TabIndex = 2;
            this.UpDownInfo.TabStop = false;
            this.UpDownInfo.Click += new System.EventHandler(this.UpDownInfo_Click);
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInfo.Location = new System.Drawing.Point(8, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(256, 24);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "#Информация об абоненте:";
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PanelComment
            // 
            this.PanelComment.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
            this.PanelComment.Controls.Add(this.panelBevel);
            this.PanelComment.Controls.Add(this.PanelTitleComment);
            this.PanelComment.Controls.Add(this.m_txtComment);
            this.PanelComment.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelComment.Location = new System.Drawing.Point(0, 230);
            this.PanelComment.Name = "PanelComment";
            this.PanelComment.Size = new System.Drawing.Size(288, 120);
            this.PanelComment.TabIndex = 9;
            this.PanelComment.SizeChanged += new System.EventHandler(this.PanelComment_SizeChanged);
            // 
            // panelBevel
            // 
            this.panelBevel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(226)))));
            this.panelBevel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBevel.Location = new System.Drawing.Point(0, 118);
            this.panelBevel.Name = "panelBevel";
            this.panelBevel.Size = new System.Drawing.Size(288, 2);
            this.panelBevel.TabIndex = 5;
            // 
            // PanelTitleComment
            // 
            this.PanelTitleComment.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(217)))), ((int)(((byte)(146)))));
            this.PanelTitleComment.Controls.Add(this.UpDownComment);
            this.PanelTitleComment.Controls.Add(this.lblComment);
            this.PanelTitleComment.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTitleComment.Location = new System.Drawing.Point(0, 0);
            this.PanelTitleComment.Name = "PanelTitleComment";
            this.PanelTitleComment.Size = new System.Drawing.Size(288, 24);
            this.PanelTitleComment.TabIndex = 1;
            // 
            // UpDownComment
            // 
            this.UpDownComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UpDownComment.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.UpDownComment.ButtonType = EUpDownButtonType.Up;
            this.UpDownComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.UpDownComment.Location = new System.Drawing.Point(264, 0);
            this.UpDownComment.Name = "UpDownComment";
            this.UpDownComment.Size = new System.Drawing.Size(24, 24);
            this.UpDownComment.TabIndex = 2;
            this.UpDownComment.TabStop = false;
            this.UpDownComment.Click += new System.EventHandler(this.UpDownComment_Click);
            // 
            // lblComment
            // 
            this.lblComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lblComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblComment.Location = new System.Drawing.Point(8, 0);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(256, 24);
            this.lblComment.TabIndex = 1;
            this.lblComment.Text = "#Для пометок в ходе разговора:";
            this.lblComment.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_txtComment
            // 
            this.m_txtComment.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_txtComment.MultilineText = "";
            this.m_txtComment.Location = new System.Drawing.Point(8, 32);
            this.m_txtComment.Name = "m_txtComment";
            this.m_txtComment.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(217)))), ((int)(((byte)(146)))));
            this.m_txtComment.Size = new System.Drawing.Size(272, 80);
            this.m_txtComment.TabIndex = 0;
            // 
            // PanelPhone
            // 
            this.PanelPhone.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.PanelPhone.Controls.Add(this.PanelPhoneIn);
            this.PanelPhone.Controls.Add(this.PanelTitlePhone);
            this.PanelPhone.Location = new System.Drawing.Point(0, 428);
            this.PanelPhone.Name = "PanelPhone";
            this.PanelPhone.Size = new System.Drawing.Size(288, 184);
            this.PanelPhone.TabIndex = 10;
            // 
            // PanelPhoneIn
            // 
            this.PanelPhoneIn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelPhoneIn.Location = new System.Drawing.Point(0, 24);
            this.PanelPhoneIn.Name = "PanelPhoneIn";
            this.PanelPhoneIn.Size = new System.Drawing.Size(288, 160);
            this.PanelPhoneIn.TabIndex = 4;
            this.PanelPhoneIn.SizeChanged += new System.EventHandler(this.PanelPhoneIn_SizeChanged);
            // 
            // PanelTitlePhone
            // 
            this.PanelTitlePhone.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(217)))), ((int)(((byte)(146)))));
            this.PanelTitlePhone.Controls.Add(this.UpDownPhone);
            this.PanelTitlePhone.Controls.Add(this.lblPhone);
            this.PanelTitlePhone.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTitlePhone.Location = new System.Drawing.Point(0, 0);
            this.PanelTitlePhone.Name = "PanelTitlePhone";
            this.PanelTitlePhone.Size = new System.Drawing.Size(288, 24);
            this.PanelTitlePhone.TabIndex = 3;
            // 
            // UpDownPhone
            // 
            this.UpDownPhone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UpDownPhone.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.UpDownPhone.ButtonType = EUpDownButtonType.Up;
            this.UpDownPhone.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.UpDownPhone.Location = new System.Drawing.Point(264, 0);
            this.UpDownPhone.Name = "UpDownPhone";
            this.UpDownPhone.Size = new System.Drawing.Size(24, 24);
            this.UpDownPhone.TabIndex = 2;
            this.UpDownPhone.TabStop = false;
            this.UpDownPhone.Click += new System.EventHandler(this.UpDownPhone_Click);
            // 
            // lblPhone
            // 
            this.lblPhone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPhone.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblPhone.Location = new System.Drawing.Point(8, 0);
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.Size = new System.Drawing.Size(256, 24);
            this.lblPhone.TabIndex = 1;
            this.lblPhone.Text = "#Телефон:";
            this.lblPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.PanelInfo);
            this.MainPanel.Controls.Add(this.splitter1);
            this.MainPanel.Controls.Add(this.PanelComment);
            this.MainPanel.Location = new System.Drawing.Point(0, 50);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(288, 350);
            this.MainPanel.TabIndex = 11;
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(226)))));
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 227);
            this.splitter1.MinExtra = 120;
            this.splitter1.MinSize = 120;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(288, 3);
            this.splitter1.TabIndex = 11;
            this.splitter1.TabStop = false;
            // 
            // PanelButton
            // 
            this.PanelButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(244)))), ((int)(((byte)(226)))));
            this.PanelButton.Controls.Add(this.lanvariaBevel1);
            this.PanelButton.Controls.Add(this.btHide);
            this.PanelButton.Location = new System.Drawing.Point(0, 616);
            this.PanelButton.Name = "PanelButton";
            this.PanelButton.Size = new System.Drawing.Size(288, 58);
            this.PanelButton.TabIndex = 12;
            // 
            // lanvariaBevel1
            // 
            this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lanvariaBevel1.BevelType = EBevelType.LineBottom;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.lanvariaBevel1.LineMargin = 0;
            this.lanvariaBevel1.Location = new System.Drawing.Point(0, 0);
            this.lanvariaBevel1.Name = "lanvariaBevel1";
            this.lanvariaBevel1.Size = new System.Drawing.Size(290, 1);
            this.lanvariaBevel1.TabIndex = 4;
            // 
            // btHide
            // 
            this.btHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
            this.btHide.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btHide.BackColor3 = System.Drawing.Color.White;
            this.btHide.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btHide.ColorGroup = EColorGroup.cgOffice;
            this.btHide.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btHide.Image = null;
            this.btHide.Location = new System.Drawing.Point(24, 17);
            this.btHide.Name = "btHide";
            this.btHide.Size = new System.Drawing.Size(144, 24);
            this.btHide.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btHide.TabIndex = 3;
            this.btHide.Text = "#Скрыть информацию";
            this.btHide.UseColorGroup = false;
            this.btHide.Click += new System.EventHandler(this.btHide_Click_1);
            // 
            // FormInfo
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelButton);
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.PanelPhone);
            this.Controls.Add(this.HeaderBox);
            this.Name = "FormInfo";
            this.Size = new System.Drawing.Size(288, 680);
            this.SizeChanged += new System.EventHandler(this.FormInfo_SizeChanged);
            this.PanelInfo.ResumeLayout(false);
            this.PanelTitleInfo.ResumeLayout(false);
            this.PanelComment.ResumeLayout(false);
            this.PanelTitleComment.ResumeLayout(false);
            this.PanelPhone.ResumeLayout(false);
            this.PanelTitlePhone.ResumeLayout(false);
            this.MainPanel.ResumeLayout(false);
            this.PanelButton.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
        /// <summary>
        /// Установка языка для интерфейсной части.
        /// </summary>
        private void SetLanguage()
        {
            // Each Lang.Get call takes a key and a fallback text, and its result replaces the
            // placeholder text the designer put on the label or button.
            this.lblInfo.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblabonentinfo", "Информация об абоненте:");
            this.lblComment.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblcomment", "Для пометок в ходе разговора:");
            this.lblPhone.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "lblphone", "Телефон:");
            this.btHide.Text = lanvaria.Objects.Lang.Get(this.m_LangPref + "btnhideinfo", "Скрыть информацию");
        }

        private void btHide_Click_1(object sender, EventArgs e)
        {
            // Hides only this panel. When the host form implements IFormPreview, its
            // ButtonShowVisible is turned on; other host forms are left as they are.
            this.Hide();

            if (this.ParentForm is IFormPreview)
                (this.ParentForm as IFormPreview).ButtonShowVisible = true;
        }

        private void HeaderBox_Paint(object sender, PaintEventArgs e)
		{
			// Fills a band 54 pixels high, as wide as the whole control, with the header colour,
			// then draws the logo at offset 18,30; the brush is disposed straight after the fill.
			int nTitleHeight = 54;
            Brush brushHeader = new SolidBrush(ClientColors.c_HeaderBack);
			e.Graphics.FillRectangle(brushHeader, 0, 0, this.Width, nTitleHeight);
            brushHeader.Dispose();

            CGraphic.DrawLogo(this.HeaderBox, e.Graphics, 18, 30, -1);
		}

		private void HeaderBox_SizeChanged(object sender, EventArgs e)
		{
			// The painted band depends on the width, so the header is invalidated and repainted at
			// once after a resize instead of waiting for the next paint cycle.
			HeaderBox.Invalidate();
			HeaderBox.Refresh();
		}
        /// <summary>
        /// Double-clicking the header asks the host form, through IFormPreview, to maximize.
        /// </summary>
        private void HeaderBox_DoubleClick(object sender, EventArgs e)
        {
            (this.ParentForm as IFormPreview).Maximize();
        }

        #region AbonentInfo members and functions
        /// <summary>
        /// Получить или установить информацию об абоненте
        /// </summary>
        public ArrayList AbonentInfo
        {
            get { return m_AbonentInfo; }
            set
            {
                // Assigning the list rebuilds the text at once. Editing items in the list returned
                // by the getter does not redraw anything until the list is assigned again.
                m_AbonentInfo = value;
                CreateInfoText();
            }
        }
        /// <summary>
        /// Each element is read by CreateInfoText as an object[] whose index 0 is the caption and
        /// index 1 the value.
        /// </summary>
        private ArrayList m_AbonentInfo = new ArrayList();


        /// <summary>
        /// Clears rtfInfo first and sets the new RTF only at the end. A null list, or any exception
        /// (a non-array element, fewer than two entries, a null entry), therefore leaves the box
        /// empty, and the exception goes to ClientStatic.Log.
        /// </summary>
        private void CreateInfoText()
        {
            try
            {
                rtfInfo.Rtf = "";
                if (m_AbonentInfo == null) return;

                String NameValue = "";
                String HeaderAll = "";

                // установка шрифта в RTF для вывода в окно предпросмотра
                String codepagestring = lanvaria.Objects.Lang.Get("cli.controls.rtfcodepagestring", @"ansi\ansicpg1251\deff0\deflang1049");
                String fontname = "Microsoft Sans Serif";
                // The header declares font f0 with charset 204 and colour-table entry 1 as grey
                // (128,128,128); \fs18 is in half-points, giving 9-point text.
                HeaderAll = @"{\rtf1\" + codepagestring + @"{\fonttbl{\f0\fnil\fcharset204 " + fontname + @";}}" +
                @"{\colortbl ;\red128\green128\blue128;}" +
                @"\viewkind4\uc1\pard\fs18" // размер шрифта - 9
                ;

                for (int i = 0; i < m_AbonentInfo.Count; i++)
                {
                    object[] o = (object[])m_AbonentInfo[i];

                    NameValue += @"\ul\cf1 ";
                    // Data is escaped so braces or backslashes in it cannot close groups or start
                    // control words.
                    NameValue += EscapeRtfText(o[0].ToString());
                    NameValue += @"\par\cf0 \ulnone ";
                    NameValue += EscapeRtfText(o[1].ToString());
                    NameValue += @"\par\par";
                }
                HeaderAll = HeaderAll + NameValue + "}";

                // Runs over the finished document; control words are ASCII, so only non-ASCII
                // characters from the data change.
                HeaderAll = GetRtfUnicodeEscapedString(HeaderAll);
                rtfInfo.Rtf = HeaderAll;
            }
            catch (Exception err)
            {
                ClientStatic.Log(err);
            }
        }
        /// <summary>
        /// Backslashes are doubled first; doing it after the brace replacements would also double
        /// the backslashes just added for { and }.
        /// </summary>
        private static string EscapeRtfText(string text)
        {
            return text.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}");
        }
        private static string GetRtfUnicodeEscapedString(string text)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            char c;
            foreach (char t in text)
            {
                c = t;
                if (c <= 127)
                {
                    sb.Append(c);
                    continue;
                }
                sb.Append(@"\u" + ((int)c).ToString("0000") + @"?");
            }
            return sb.ToString();
        }
        #endregion AbonentInfo members

        #region interface implementation
        /// <summary>
        /// Открывает ссылку на странице сайта.
        /// </summary>
        private void rtfInfo_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Uri uri;
            if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri))
            {
                if (!Uri.TryCreate("http://" + e.LinkText, UriKind.Absolute, out uri))
                    return;
            }
            // Only http and https addresses reach Process.Start, which hands them to the system's
            // default handler.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return;
            Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// Добавляет в окно предпросмотра элемент управления телефона
        /// или убирает его, если передан null.
        /// </summary>
        /// <param name="ctrl"></param>
        public void SetPhoneControl ( Control ctrl )
        {
            if (m_PhoneSizeChangedHandler == null)
                m_PhoneSizeChangedHandler = new EventHandler(Phone_SizeChanged);

            this.SuspendLayout();
            // Attaching gives the control the inner panel's background, reparents it into
            // PanelPhoneIn and tracks its size changes through Phone_SizeChanged.
            if (ctrl != null)
            {
                this.m_Phone = ctrl;
                this.m_Phone.BackColor = PanelPhoneIn.BackColor;
                this.m_Phone.Parent = this.PanelPhoneIn;
                this.m_Phone.SizeChanged += this.m_PhoneSizeChangedHandler;
                // Only an expanded phone section is refitted, to the title plus the control's
                // height. The control is left undocked at 0,0, so its own height drives the
                // section's height rather than the reverse.
                if (b_Phone)
                {
                    m_hPhone = PanelTitlePhone.Height + ctrl.Height;
                    m_Phone.Left = 0;
                    m_Phone.Top = 0;
                    m_Phone.Width = this.PanelPhone.Width;
                    m_Phone.Dock = DockStyle.None;
                    UpdatePanels(3);
                }
                this.m_Phone.Visible = true;
            }
            else
            {
                // Releasing hides and unhooks the old control and moves it to
                // ClientStatic.LoopForm, or to MainForm when LoopForm is null, so it keeps a
                // parent. Passing null when no phone is attached changes nothing.
                if (this.m_Phone != null)
                {
                    this.m_Phone.Visible = false;
                    this.m_Phone.Dock = DockStyle.None;
                    this.m_Phone.SizeChanged -= this.m_PhoneSizeChangedHandler;
                    this.m_Phone.Parent = null;
                    this.m_Phone.Parent = (ClientStatic.LoopForm != null ? ClientStatic.LoopForm : ClientStatic.MainForm);

                    this.m_Phone = ctrl;
                }
            }
            this.ResumeLayout();
        }
        private void Phone_SizeChanged(object sender, EventArgs e)
        {
            // m_hPhone follows the control even while the section is collapsed, so a later expand
            // uses the latest size; branch 3 then refits MainPanel.
            m_hPhone = this.PanelTitlePhone.Height + (sender as Control).Height;
            UpdatePanels(3);
        }

        #endregion
        #region layout functions
        private void PanelComment_SizeChanged(object sender, EventArgs e)
        {
            // Size changes of the info and comment panels, including splitter drags, rerun
            // UpdatePanels with sender 0. That pass leaves those heights alone and only re-pins
            // the phone section and refreshes the arrows.
            UpdatePanels(0);
        }
        private void PanelInfo_SizeChanged(object sender, EventArgs e)
        {
            UpdatePanels(0);
        }

        private void FormInfo_SizeChanged(object sender, EventArgs e)
        {
            this.SuspendLayout();
            // The phone section keeps its current height, and MainPanel gets what is left. For
            // example, a 680-pixel control with a 184-pixel phone section gives MainPanel 680 - 50
            // - 184 - 58 = 388 pixels, starting at y 50.
            int h = 50;
            this.HeaderBox.Left = 0;
            this.HeaderBox.Top = 0;
            this.HeaderBox.Width = this.Width;
            this.HeaderBox.Height = h;

            int hButton = 58;
            this.PanelButton.Left = 0;
            this.PanelButton.Top = this.Height - hButton;
            this.PanelButton.Width = this.Width;
            this.PanelButton.Height = hButton;

            this.PanelPhone.Width = this.Width;
            int hPhone = this.PanelPhone.Height;
            this.PanelPhone.Left = 0;
            this.PanelPhone.Top = this.Height - hButton - hPhone;
            this.PanelPhone.Height = hPhone;

            int hMain = this.Height - h - hPhone - hButton;
            this.MainPanel.Left = 0;
            this.MainPanel.Top = h;
            this.MainPanel.Width = this.Width;
            this.MainPanel.Height = hMain;

            this.ResumeLayout();

            // Heights are remembered only for expanded sections, so a collapsed section keeps the
            // height it had before collapsing.
            if (b_Info)
                m_hInfo = PanelInfo.Height;
            if (b_Comment)
                m_hComment = PanelComment.Height;

            UpdatePanels(0);
        }

        private void PanelPhoneIn_SizeChanged (object sender, EventArgs e)
        {
            this.SuspendLayout();
            // The phone control is undocked, so its width is matched to PanelPhoneIn by hand.
            if (m_Phone != null)
                m_Phone.Width = this.PanelPhoneIn.Width;
            this.ResumeLayout();
        }

        private void UpDownInfo_Click(object sender, EventArgs e)
        {
            // The flag takes whether the button shows Up at the moment of the click. When that
            // gives false, the current height is saved first so a later expand can restore it; the
            // comment and phone buttons below follow the same pattern.
            if ((b_Info = (UpDownInfo.ButtonType == EUpDownButtonType.Up)) == false)
                m_hInfo = PanelInfo.Height;
            UpdatePanels(1);
        }
        private void UpDownComment_Click(object sender, EventArgs e)
        {
            if ((b_Comment = (UpDownComment.ButtonType == EUpDownButtonType.Up)) == false)
                m_hComment = PanelComment.Height;
            UpdatePanels(2);
        }
        private void UpDownPhone_Click(object sender, EventArgs e)
        {
            if ((b_Phone = (UpDownPhone.ButtonType == EUpDownButtonType.Up)) == false)
                m_hPhone = PanelPhone.Height;
            UpdatePanels(3);
        }

        /// <summary>
        /// sender selects the branch: 0 only re-pins the phone section and refreshes the arrows; 1
        /// and 2 redistribute space after an info or comment click; 3 refits MainPanel after the
        /// phone section changed. Setting PanelComment.Height raises SizeChanged on the comment and
        /// info panels, which re-enters with 0. That pass changes no MainPanel heights, so the
        /// nesting stops there.
        /// </summary>
        private void UpdatePanels(int sender/*0-resize, 1-info, 2-comment, 3-phone*/)
        {
            this.SuspendLayout();

            // изменяем размер панели с телефоном
            int hPhone = b_Phone ? Math.Max ( m_hPhone, PanelTitlePhone.Height ) : PanelTitlePhone.Height;

            // A collapsed phone section, or a remembered height smaller than the title, shrinks to
            // the title bar; the section is then pinned just above the button strip.
            PanelPhone.Height = 0;
            PanelPhone.Top = Height - PanelButton.Height - hPhone;
            PanelPhone.Height = hPhone;

            // если оба раскрытых окна свернулись, то раскрываем нажатое
            if (b_Info == false && b_Comment == false)
            {
                // With both flags false, sender 2 turns the info section back on and every other
                // sender turns the comment section on, so UpdatePanels never leaves the two
                // collapsed together.
                if (sender == 2)
                    this.b_Info = true;
                else
                    this.b_Comment = true;
            }

            // получим совокупные размеры основных окон
            int hComment = PanelComment.Height;
            // PanelInfo fills whatever MainPanel leaves after the comment panel and splitter, so
            // its height is derived here. hSum is the content space the two share once both title
            // bars and the splitter are removed; with MainPanel at 350, titles of 24 and a 3-pixel
            // splitter, hSum = 299.
            int hCommentCont = hComment - PanelTitleComment.Height;
            int hInfo = MainPanel.Height - hComment - this.splitter1.Height;
            int hInfoCont = hInfo - PanelTitleInfo.Height;

            int hSum = MainPanel.Height - PanelTitleInfo.Height - PanelTitleComment.Height - this.splitter1.Height;

            int hNew = 0;

            switch ( sender ) // изменение размеров произошло по причине ...
            {
                case 3: // изменение размеров контрола с телефоном
                    {
                        // hSum is recomputed for the refitted MainPanel, but hInfoCont and
                        // hCommentCont still hold the sizes from before the refit, so the comment
                        // content keeps its old share.
                        MainPanel.Height = this.Height - this.HeaderBox.Height - this.PanelButton.Height - this.PanelPhone.Height;
                        MainPanel.Top = this.HeaderBox.Height;

                        hSum =MainPanel.Height - PanelTitleInfo.Height - PanelTitleComment.Height - this.splitter1.Height;

                        hNew = b_Comment ? Math.Min ( m_hComment, hSum + PanelTitleComment.Height ) : PanelTitleComment.Height;
                        if (b_Info && b_Comment)
                        {
                            // Example: contents of 203 and 96 with a new hSum of 249 give 96 * 249
                            // / 299 = 79, plus 24 for the title, so hNew = 103.
                            hNew = hCommentCont * hSum / (hInfoCont + hCommentCont );
                            hNew += PanelTitleComment.Height;
                        }

                        PanelComment.Height = hNew;
                        break;
                    }
                case 2: // изменяем размеры при нажатии кнопки UpDown окна Comment
                    {
                        // Expanding asks for the remembered comment height, capped at the whole
                        // shared space; 120 matches splitter1.MinSize and MinExtra. If info would
                        // keep less than 120, both get half: m_hComment 300 in a 350-pixel panel
                        // leaves info 23, so hNew = 299 / 2 + 24 = 173. A comment below 120 is
                        // raised to 120, and the last clamp keeps info's title visible.
                        hNew = b_Comment ? Math.Min(m_hComment, hSum + PanelTitleComment.Height) : PanelTitleComment.Height;
                        if (b_Info && b_Comment)
                        {
                            if (hSum + PanelTitleComment.Height - hNew < 120)
                                hNew = hSum / 2 + PanelTitleComment.Height;
                            else if (hNew < 120)
                                hNew = 120;

                            if (hNew > MainPanel.Height - PanelTitleInfo.Height - this.splitter1.Height)
                                hNew = MainPanel.Height - PanelTitleInfo.Height - this.splitter1.Height;
                        }
                        PanelComment.Height = hNew;
                        break;
                    }
                case 1: // изменяем размеры при нажатии кнопки UpDown окна Info
                    {
                        // Collapsing info gives the comment section all the shared space plus its
                        // title, leaving info only its 24-pixel title (350 - 323 - 3). Expanding
                        // gives the comment what remains after the remembered info height, for
                        // example 299 + 48 - 227 = 120; the same 120-pixel checks follow.
                        hNew = b_Info
                            ? Math.Max(PanelTitleComment.Height, hSum + PanelTitleComment.Height * 2 - m_hInfo)
                            : (hSum + PanelTitleComment.Height);
                        if (b_Info && b_Comment)
                        {
                            if (hSum + PanelTitleComment.Height - hNew < 120)
                                hNew = hSum / 2 + PanelTitleComment.Height;
                            else if (hNew < 120)
                                hNew = 120;

                            if (hNew > MainPanel.Height - PanelTitleInfo.Height - this.splitter1.Height)
                                hNew = MainPanel.Height - PanelTitleInfo.Height - this.splitter1.Height;
                        }
                        PanelComment.Height = hNew;
                        break;
                    }
            };


            //~~~~~~~~~~~~~~~~~~~~~~~~~~~
            // compute up/down buttons states
            if (PanelInfo.Height > PanelTitleInfo.Height)
            {
                // Arrows follow actual heights, not the flags: Up while a section is taller than
                // its title bar, Down otherwise. Update is called only when the type really
                // changes, so unchanged buttons are not redrawn.
                if (UpDownInfo.ButtonType != EUpDownButtonType.Up)
                {
                    UpDownInfo.ButtonType = EUpDownButtonType.Up;
                    UpDownInfo.Update();
                }
            }
            else
            {
                if (UpDownInfo.ButtonType != EUpDownButtonType.Down)
                {
                    UpDownInfo.ButtonType = EUpDownButtonType.Down;
                    UpDownInfo.Update();
                }
            }
            if (PanelComment.Height > PanelTitleComment.Height)
            {
                if (UpDownComment.ButtonType != EUpDownButtonType.Up)
                {
                    UpDownComment.ButtonType = EUpDownButtonType.Up;
                    UpDownComment.Update();
                }
            }
            else
            {
                if (UpDownComment.ButtonType != EUpDownButtonType.Down)
                {
                    UpDownComment.ButtonType = EUpDownButtonType.Down;
                    UpDownComment.Update();
                }
            }
            if (PanelPhone.Height > PanelTitlePhone.Height)
            {
                if (UpDownPhone.ButtonType != EUpDownButtonType.Up)
                {
                    UpDownPhone.ButtonType = EUpDownButtonType.Up;
                    UpDownPhone.Update();
                }
            }
            else
            {
                if (UpDownPhone.ButtonType != EUpDownButtonType.Down)
                {
                    UpDownPhone.ButtonType = EUpDownButtonType.Down;
                    UpDownPhone.Update();
                }
            }

            this.ResumeLayout();
        }
        #endregion
    }
}
