/*
 * Shows a password prompt built on the shared property dialog, with a password box, a
 * keep-for-session checkbox and OK relabelled as unlock. The base constructor builds and lays out
 * the common controls first; this constructor then adds one tab, recolours everything from one
 * colour group and overrides the size and button positions. Each time visibility changes, the
 * typed password is moved out of the box into a one-read buffer, so callers read EnteredText after
 * the dialog hides.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
    /// <summary>
    /// Summary description for BlockAdminForm.
	/// </summary>
	public class BlockAdminForm : galriTra.Controls.PropertyForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private lanvariaTextEditPass2 txtPass;
		private lanvariaLabel lHeader1;
        private lanvariaCheckBox cbSeanse;
        private lanvariaLabel lHeader2;
        private System.Windows.Forms.PictureBox img;

        /// <summary>
        /// Reads and writes the checkbox directly, so callers can preset it before showing and read
        /// it afterwards.
        /// </summary>
        public bool CheckedSeanse
        {
            get { return cbSeanse.Checked; }
            set { cbSeanse.Checked = value; }
        }

        public string EnteredText
        {
            // Read-once: returns the buffered text and resets the buffer to "", so a second read
            // without another visibility change yields "".
            get { string res = m_EnteredText; m_EnteredText = ""; return res; }
            set { m_EnteredText = value; }
        }
        private string m_EnteredText = "";


        /// <summary>
        /// Drives every colour set below; Tab.BackColor indexes ClientColors.c_MainColor by this
        /// enum's integer value.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.cgCommon; //цветовая гамма "по умолчанию" - серо-зеленая
        private string m_LangPref = "cli.blockadmin.";

        public BlockAdminForm()
        {
            InitializeComponent();
            // This class's own private SetLanguage, not the base one; the base constructor has
            // already set OK and Cancel texts, and this replaces the OK text.
            SetLanguage();
            Tab.DrawLogo = true;
            Tab.Caption = "";

            string title = lanvaria.Objects.Lang.Get(m_LangPref + "tabaccess", "Доступ к администрированию");
            Tab.AddTab(title);
            Tab.ActiveTabIndex = 0;

            //--- Устанавливаем цвета контролов
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            //--- Кнопка ОК
            BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;
            //--- Кнопка Отмена
            BtnCancel.UseColorGroup = true;
            BtnCancel.ColorGroup = m_ColorGroup;
            //--- Поле пароля
            txtPass.UseColorGroup = true;
            txtPass.ColorGroup = m_ColorGroup;
            //--- CheckBox "Сохранить пароль на всё время сеанса"
            cbSeanse.ColorGroup = m_ColorGroup;

            lHeader1.ForeColor = Color.Black;
            lHeader2.ForeColor = Color.Black;

            // Must run before the Size assignment below, because UpdateSizes ends by setting the
            // form to PropertyDefaultSize.
            UpdateSizes();

            Size = new System.Drawing.Size(512, 280);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            int w = FormPanelMain.Width;
            int h = FormPanelMain.Height;
            // Wider 120-pixel buttons than the base layout: with a 510-wide panel, OK spans
            // 228–348 and Cancel 364–484, leaving a 16-pixel gap.
            BtnOk.Left = w - 282;
            BtnOk.Top = h - 43;
            BtnOk.Size = new System.Drawing.Size(120, 24);
            BtnCancel.Left = w - 146;
            BtnCancel.Top = h - 43;
            BtnCancel.Size = new System.Drawing.Size(120, 24);

            Closing += new CancelEventHandler(BlockAdminForm_Closing);
            VisibleChanged += new EventHandler(BlockAdminForm_VisibleChanged);
        }

        void SetLanguage()
        {
            lHeader1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "title", "Администрирование заблокировано в общих настройках.");
            lHeader2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "enterpass", "Для проведения действия введите пароль доступа:");
            cbSeanse.Text = lanvaria.Objects.Lang.Get(m_LangPref + "seanse", "Сохранить пароль на всё время сеанса");
            BtnOk.Text = lanvaria.Objects.Lang.Get(m_LangPref + "unlock", "Разблокировать");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlockAdminForm));
            this.txtPass = new lanvariaTextEditPass2();
            this.cbSeanse = new lanvariaCheckBox();
            this.lHeader1 = new lanvariaLabel();
            this.lHeader2 = new lanvariaLabel();
            this.img = new System.Windows.Forms.PictureBox();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.img)).BeginInit();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Size = new System.Drawing.Size(510, 54);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(276, 232);
            this.BtnOk.Size = new System.Drawing.Size(96, 26);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(388, 232);
            this.BtnCancel.Size = new System.Drawing.Size(96, 26);
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(0, 213);
            this.BVL.Size = new System.Drawing.Size(510, 1);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.img);
            this.MainPanel.Controls.Add(this.txtPass);
            this.MainPanel.Controls.Add(this.cbSeanse);
            this.MainPanel.Controls.Add(this.lHeader1);
            this.MainPanel.Controls.Add(this.lHeader2);
            this.MainPanel.Location = new System.Drawing.Point(0, 54);
            this.MainPanel.Size = new System.Drawing.Size(510, 157);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Size = new System.Drawing.Size(510, 278);
            // 
            // txtPass
            // 
            this.txtPass.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 20;
            this.txtPass.ButtonHidePass = controlButton1;
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 20;
            this.txtPass.ButtonRight = controlButton2;
            this.txtPass.ButtonShowPass = controlButton2;
            this.txtPass.ButtonWidth = 20;
            this.txtPass.ColorGroup = EColorGroup.cgOffice;
            this.txtPass.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtPass.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtPass.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtPass.EditValue = "0";
            this.txtPass.ForeColor = System.Drawing.Color.Black;
            this.txtPass.Location = new System.Drawing.Point(144, 78);
            this.txtPass.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.txtPass.Name = "txtPass";
            this.txtPass.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.txtPass.SelectionLength = 0;
            this.txtPass.SelectionStart = 0;
            this.txtPass.Size = new System.Drawing.Size(200, 20);
            this.txtPass.TabIndex = 13;
            this.txtPass.Text = "0";
            this.txtPass.UseColorGroup = false;
            // 
            // cbSeanse
            // 
            this.cbSeanse.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSeanse.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.cbSeanse.BlockCheckBoxes = false;
            this.cbSeanse.CheckByRow = false;
            this.cbSeanse.ColorGroup = EColorGroup.cgCommon;
            this.cbSeanse.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.cbSeanse.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.cbSeanse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbSeanse.Gray = false;
            this.cbSeanse.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
            this.cbSeanse.GrayText = "";
            this.cbSeanse.LeftMargin = 0;
            this.cbSeanse.Location = new System.Drawing.Point(144, 112);
            this.cbSeanse.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.cbSeanse.Name = "cbSeanse";
            this.cbSeanse.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
            this.cbSeanse.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.cbSeanse.RectSize = 15;
            this.cbSeanse.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
            this.cbSeanse.Selected = false;
            this.cbSeanse.ShowUpDown = false;
            this.cbSeanse.Size = new System.Drawing.Size(318, 26);
            this.cbSeanse.TabIndex = 12;
            this.cbSeanse.Text = "#Сохранить пароль на всё время сеанса";
            this.cbSeanse.TopMargin = 2;
            this.cbSeanse.WordWrap = false;
            // 
            // lHeader1
            // 
            this.lHeader1.AutoSize = true;
            this.lHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lHeader1.ForeColor = System.Drawing.Color.Black;
            this.lHeader1.Location = new System.Drawing.Point(144, 34);
            this.lHeader1.Name = "lHeader1";
            this.lHeader1.Size = new System.Drawing.Size(307, 13);
            this.lHeader1.TabIndex = 11;
            this.lHeader1.Text = "#Администрирование заблокировано в общих настройках.";
            // 
            // lHeader2
            // 
            this.lHeader2.AutoSize = true;
            this.lHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lHeader2.ForeColor = System.Drawing.Color.Black;
            this.lHeader2.Location = new System.Drawing.Point(144, 52);
            this.lHeader2.Name = "lHeader2";
            this.lHeader2.Size = new System.Drawing.Size(277, 13);
            this.lHeader2.TabIndex = 11;
            this.lHeader2.Text = "#Для проведения действий введите пароль доступа:";
            // 
            // img
            // 
            this.img.Image = ((System.Drawing.Image)(resources.GetObject("img.Image")));
            this.img.Location = new System.Drawing.Point(32, 34);
            this.img.Name = "img";
            this.img.Size = new System.Drawing.Size(88, 95);
            this.img.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.img.TabIndex = 14;
            this.img.TabStop = false;
            // 
            // BlockAdminForm
            // 
            this.ClientSize = new System.Drawing.Size(510, 278);
            this.MinimumSize = new System.Drawing.Size(300, 215);
            this.Name = "BlockAdminForm";
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            this.FormPanelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.img)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Fires on both show and hide. On hide it captures what was typed; on show it captures
        /// whatever the box held, first the designer's "0", later "" since the previous hide
        /// cleared it.
        /// </summary>
        private void BlockAdminForm_VisibleChanged(object sender, EventArgs e)
        {
            m_EnteredText = txtPass.Text;
            txtPass.Text = "";
        }

        private void BlockAdminForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
	}
}
