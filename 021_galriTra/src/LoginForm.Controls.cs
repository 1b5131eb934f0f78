/*
 * Builds the borderless, top-most login window and prepares it for sign-in. InitializeComponent
 * lays out the server, auth-mode, user and password fields, the OK and Cancel buttons, and a
 * countdown bar. SetLanguage replaces the "#"-prefixed placeholder texts with localized strings,
 * and its header and Cancel caption depend on whether that bar has started. InitAutoLog restores a
 * saved login and passwords from the registry and keeps the decrypted values in fields, while the
 * editor shows only a placeholder. If the mode and stored data allow, it locks the controls and
 * starts a 5-second countdown that ends in bar_Finish.
 */
using System;
using System.Drawing;
using lanvaria;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Classes;
using System.Text;
using galriTra.Controls;

namespace galriTra
{
    /// <summary>
    /// Окно авторизации
    /// </summary>
    public partial class LoginForm : Controls.lanvariaForm, ILogObtainer
    {
        /// <summary>
        /// btnOk and btnCancel are also the form's AcceptButton and CancelButton, so Enter and Esc
        /// close the dialog with OK or Cancel. ConnectionEdit is read-only, so the server can only
        /// be picked from its list.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            this.PasswordEdit = new galriTra.Controls.lanvariaTextEditPass2();
            this.lblUser = new galriTra.Controls.lanvariaLabel();
            this.lblPassword = new galriTra.Controls.lanvariaLabel();
            this.pbKeys = new System.Windows.Forms.PictureBox();
            this.StatusText = new galriTra.Controls.lanvariaLabel();
            this.ServerText = new galriTra.Controls.lanvariaLabel();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.btnCancel = new galriTra.Controls.lanvariaButton();
            this.btnOk = new galriTra.Controls.lanvariaButton();
            this.LoginEdit = new galriTra.Controls.lanvariaComboBox2();
            this.TabPB = new galriTra.Controls.PictureBoxMovingForm();
            this.ConnectionEdit = new galriTra.Controls.lanvariaComboBox2();
            this.lblConnection = new galriTra.Controls.lanvariaLabel();
            this.boxSavePass = new galriTra.Controls.lanvariaCheckBox();
            this.bar = new galriTra.Controls.lanvariaTimerProgressBar();
            this.rAuthWindows = new galriTra.Controls.lanvariaRadioBox();
            this.rAuthLanvaria = new galriTra.Controls.lanvariaRadioBox();
            this.lblAuthMode = new galriTra.Controls.lanvariaLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pbKeys)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TabPB)).BeginInit();
            this.SuspendLayout();
            // 
            // lblUser
            // 
            this.lblUser.Location = new System.Drawing.Point(112, 164);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(98, 19);
            this.lblUser.TabIndex = 5;
            this.lblUser.Text = "#Пользователь:";
            this.lblUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(112, 194);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(98, 19);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "#Пароль:";
            this.lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbKeys
            // 
            this.pbKeys.Location = new System.Drawing.Point(32, 82);
            this.pbKeys.Name = "pbKeys";
            this.pbKeys.Size = new System.Drawing.Size(43, 72);
            this.pbKeys.TabIndex = 7;
            this.pbKeys.TabStop = false;
            // 
            // StatusText
            // 
            this.StatusText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.StatusText.Location = new System.Drawing.Point(16, 258);
            this.StatusText.Name = "StatusText";
            this.StatusText.Size = new System.Drawing.Size(240, 22);
            this.StatusText.TabIndex = 8;
            this.StatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ServerText
            // 
            this.ServerText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ServerText.ForeColor = System.Drawing.Color.Gray;
            this.ServerText.Location = new System.Drawing.Point(16, 249);
            this.ServerText.Name = "ServerText";
            this.ServerText.Size = new System.Drawing.Size(240, 15);
            this.ServerText.TabIndex = 8;
            // 
            // lblHeader
            // 
            this.lblHeader.BackColor = System.Drawing.Color.White;
            this.lblHeader.ForeColor = System.Drawing.Color.Black;
            this.lblHeader.Location = new System.Drawing.Point(112, 74);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(328, 19);
            this.lblHeader.TabIndex = 4;
            this.lblHeader.Text = "#Авторизация. Введите имя пользователя и пароль.";
            this.lblHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ConnectionEdit
            // 
            this.ConnectionEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
            controlButton1.Width = 16;
            this.ConnectionEdit.ButtonRight = controlButton1;
            this.ConnectionEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.ConnectionEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.ConnectionEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.ConnectionEdit.EditValue = null;
            this.ConnectionEdit.ForeColor = System.Drawing.Color.Black;
            this.ConnectionEdit.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(115)))), ((int)(((byte)(187)))), ((int)(((byte)(236)))));
            this.ConnectionEdit.Location = new System.Drawing.Point(216, 104);
            this.ConnectionEdit.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.ConnectionEdit.Name = "ConnectionEdit";
            this.ConnectionEdit.ReadOnly = true;
            this.ConnectionEdit.SelectedIndex = -1;
            this.ConnectionEdit.SelectedItem = null;
            this.ConnectionEdit.SelectedText = "";
            this.ConnectionEdit.SelectionLength = 0;
            this.ConnectionEdit.SelectionStart = 0;
            this.ConnectionEdit.Size = new System.Drawing.Size(224, 19);
            this.ConnectionEdit.TabIndex = 101;
            this.ConnectionEdit.UseLeftDots = false;
            this.ConnectionEdit.ViewOnly = true;
            this.ConnectionEdit.SelectedIndexChanged += new System.EventHandler(this.ConnectionEdit_SelectedIndexChanged);
            // 
            // LoginEdit
            // 
            this.LoginEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
            controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
            controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
            controlButton3.Width = 16;
            this.LoginEdit.ButtonRight = controlButton3;
            this.LoginEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.LoginEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.LoginEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.LoginEdit.EditValue = null;
            this.LoginEdit.ForeColor = System.Drawing.Color.Black;
            this.LoginEdit.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(115)))), ((int)(((byte)(187)))), ((int)(((byte)(236)))));
            this.LoginEdit.Location = new System.Drawing.Point(216, 164);
            this.LoginEdit.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.LoginEdit.Name = "LoginEdit";
            this.LoginEdit.SelectedIndex = -1;
            this.LoginEdit.SelectedItem = null;
            this.LoginEdit.SelectedText = "";
            this.LoginEdit.SelectionLength = 0;
            this.LoginEdit.SelectionStart = 0;
            this.LoginEdit.Size = new System.Drawing.Size(224, 19);
            this.LoginEdit.TabIndex = 102;
            this.LoginEdit.UseLeftDots = false;
            this.LoginEdit.SelectedIndexChanged += new System.EventHandler(this.LoginEdit_SelectedIndexChanged);
            // 
            // PasswordEdit
            // 
            this.PasswordEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton4.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton4.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton4.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton4.Width = 20;
            this.PasswordEdit.ButtonHidePass = controlButton4;
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 0;
            this.PasswordEdit.ButtonRight = controlButton2;
            this.PasswordEdit.ButtonShowPass = controlButton2;
            this.PasswordEdit.ButtonWidth = 0;
            this.PasswordEdit.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.PasswordEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.PasswordEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.PasswordEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.PasswordEdit.EditValue = "";
            this.PasswordEdit.Location = new System.Drawing.Point(216, 194);
            this.PasswordEdit.MainColor = System.Drawing.Color.Empty;
            this.PasswordEdit.Name = "PasswordEdit";
            this.PasswordEdit.SelectionLength = 0;
            this.PasswordEdit.SelectionStart = 0;
            this.PasswordEdit.Size = new System.Drawing.Size(224, 19);
            this.PasswordEdit.TabIndex = 103;
            this.PasswordEdit.UseColorGroup = false;
            this.PasswordEdit.EditValueChanged += new System.EventHandler(this.PasswordEdit_EditValueChanged);
            // 
            // TabPB
            // 
            this.TabPB.BackColor = System.Drawing.Color.RoyalBlue;
            this.TabPB.CanDragForm = true;
            this.TabPB.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TabPB.Location = new System.Drawing.Point(1, 1);
            this.TabPB.Name = "TabPB";
            this.TabPB.Size = new System.Drawing.Size(451, 57);
            this.TabPB.TabIndex = 9;
            this.TabPB.TabStop = false;
            this.TabPB.Paint += new System.Windows.Forms.PaintEventHandler(this.TabPB_Paint);
            // 
            // lblConnection
            // 
            this.lblConnection.Location = new System.Drawing.Point(112, 104);
            this.lblConnection.Name = "lblConnection";
            this.lblConnection.Size = new System.Drawing.Size(98, 19);
            this.lblConnection.TabIndex = 5;
            this.lblConnection.Text = "#Сервер:";
            this.lblConnection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.btnOk.BackColor2 = System.Drawing.Color.White;
            this.btnOk.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.btnOk.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnOk.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnOk.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnOk.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.btnOk.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Image = null;
            this.btnOk.Location = new System.Drawing.Point(256, 258);
            this.btnOk.Name = "btnOk";
            this.btnOk.ShowFocusRect = true;
            this.btnOk.Size = new System.Drawing.Size(88, 22);
            this.btnOk.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnOk.TabIndex = 205;
            this.btnOk.Text = "#ОК";
            this.btnOk.UseColorGroup = false;
            this.btnOk.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
            this.btnCancel.BackColor2 = System.Drawing.Color.White;
            this.btnCancel.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.btnCancel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnCancel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnCancel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
            this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Image = null;
            this.btnCancel.Location = new System.Drawing.Point(352, 258);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.ShowFocusRect = true;
            this.btnCancel.Size = new System.Drawing.Size(88, 22);
            this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnCancel.TabIndex = 206;
            this.btnCancel.Text = "#Отмена";
            this.btnCancel.UseColorGroup = false;
            this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // boxSavePass
            // 
            this.boxSavePass.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.boxSavePass.BackColor = System.Drawing.Color.White;
            this.boxSavePass.BlockCheckBoxes = false;
            this.boxSavePass.CheckByRow = false;
            this.boxSavePass.Checked = true;
            this.boxSavePass.CheckState = System.Windows.Forms.CheckState.Checked;
            this.boxSavePass.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.boxSavePass.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.boxSavePass.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.boxSavePass.Gray = true;
            this.boxSavePass.GrayColor = System.Drawing.Color.WhiteSmoke;
            this.boxSavePass.GrayText = "";
            this.boxSavePass.LeftMargin = 3;
            this.boxSavePass.Location = new System.Drawing.Point(213, 222);
            this.boxSavePass.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.boxSavePass.Name = "boxSavePass";
            this.boxSavePass.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
            this.boxSavePass.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.boxSavePass.RectSize = 13;
            this.boxSavePass.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.boxSavePass.Selected = false;
            this.boxSavePass.ShowUpDown = false;
            this.boxSavePass.Size = new System.Drawing.Size(195, 22);
            this.boxSavePass.TabIndex = 204;
            this.boxSavePass.TabStop = false;
            this.boxSavePass.Text = "#Сохранить пароль";
            this.boxSavePass.TopMargin = 3;
            this.boxSavePass.UseVisualStyleBackColor = false;
            this.boxSavePass.WordWrap = false;
            // 
            // bar
            // 
            this.bar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(139)))), ((int)(((byte)(182)))), ((int)(((byte)(211)))));
            this.bar.Location = new System.Drawing.Point(424, 223);
            this.bar.Milliseconds = 5000;
            this.bar.Name = "bar";
            this.bar.Radius = 7;
            this.bar.Size = new System.Drawing.Size(16, 16);
            this.bar.TabIndex = 301;
            this.bar.TabStop = false;
            this.bar.Text = "lanvariaTimerProgressBar1";
            // 
            // rAuthWindows
            // 
            this.rAuthWindows.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rAuthWindows.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.rAuthWindows.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rAuthWindows.Diameter = 14;
            this.rAuthWindows.DisabledColor = System.Drawing.Color.LightGray;
            this.rAuthWindows.GrayText = "";
            this.rAuthWindows.Location = new System.Drawing.Point(213, 129);
            this.rAuthWindows.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rAuthWindows.Name = "rAuthWindows";
            this.rAuthWindows.Size = new System.Drawing.Size(227, 25);
            this.rAuthWindows.TabIndex = 302;
            this.rAuthWindows.Text = "#по учетной записи Windows";
            this.rAuthWindows.UseColorGroup = false;
            this.rAuthWindows.CheckedChanged += new System.EventHandler(this.rAuth_CheckedChanged);
            // 
            // rAuthLanvaria
            // 
            this.rAuthLanvaria.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rAuthLanvaria.Checked = true;
            this.rAuthLanvaria.CheckState = System.Windows.Forms.CheckState.Checked;
            this.rAuthLanvaria.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.rAuthLanvaria.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rAuthLanvaria.Diameter = 14;
            this.rAuthLanvaria.DisabledColor = System.Drawing.Color.LightGray;
            this.rAuthLanvaria.GrayText = "";
            this.rAuthLanvaria.Location = new System.Drawing.Point(213, 153);
            this.rAuthLanvaria.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rAuthLanvaria.Name = "rAuthLanvaria";
            this.rAuthLanvaria.Size = new System.Drawing.Size(227, 24);
            this.rAuthLanvaria.TabIndex = 303;
            this.rAuthLanvaria.Text = "#по учетной записи Lanvaria";
            this.rAuthLanvaria.UseColorGroup = false;
            this.rAuthLanvaria.CheckedChanged += new System.EventHandler(this.rAuth_CheckedChanged);
            // 
            // lblAuthMode
            // 
            this.lblAuthMode.Location = new System.Drawing.Point(113, 134);
            this.lblAuthMode.Name = "lblAuthMode";
            this.lblAuthMode.Size = new System.Drawing.Size(97, 19);
            this.lblAuthMode.TabIndex = 5;
            this.lblAuthMode.Text = "#Авторизация:";
            this.lblAuthMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnOk;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(453, 292);
            this.Controls.Add(this.rAuthWindows);
            this.Controls.Add(this.rAuthLanvaria);
            this.Controls.Add(this.bar);
            this.Controls.Add(this.boxSavePass);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblAuthMode);
            this.Controls.Add(this.lblConnection);
            this.Controls.Add(this.TabPB);
            this.Controls.Add(this.LoginEdit);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.StatusText);
            this.Controls.Add(this.ServerText);
            this.Controls.Add(this.pbKeys);
            this.Controls.Add(this.PasswordEdit);
            this.Controls.Add(this.ConnectionEdit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "lanvaria";
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.LoginForm_Activated);
            this.Closed += new System.EventHandler(this.LoginForm_Closed);
            this.Load += new System.EventHandler(this.LoginForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbKeys)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TabPB)).EndInit();
            this.ResumeLayout(false);

        }

        private void SetLanguage()
        {
            // While the auto-login countdown runs, the header announces the automatic sign-in and
            // Cancel reads "Отмена". Otherwise Cancel reads "Закрыть".
            if (bar.Started)
            {
                lblHeader.Text = Lang.Get(m_LangPref + "headerautologin", "Авторизация. Автоматический вход в систему...");
                btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
            }
            else
            {
                lblHeader.Text = Lang.Get(m_LangPref + "header", "Авторизация. Введите имя пользователя и пароль.");
                btnCancel.Text = Lang.Get("cli.buttons.close", "Закрыть");
            }
            lblConnection.Text = Lang.Get(m_LangPref + "srv", "Сервер:");
            lblUser.Text = Lang.Get(m_LangPref + "usr", "Пользователь:");
            lblPassword.Text = Lang.Get(m_LangPref + "pwd", "Пароль:");
            boxSavePass.Text = Lang.Get(m_LangPref + "savepassword", "Сохранить пароль");
            lblAuthMode.Text = Lang.Get(m_LangPref + "authmode", "Авторизация:");
            rAuthWindows.Text = Lang.Get(m_LangPref + "authwindows", "по учетной записи Windows");
            rAuthLanvaria.Text = Lang.Get(m_LangPref + "authoktell", "по учетной записи Lanvaria");
            btnOk.Text = Lang.Get("cli.buttons.enter", "Войти");
        }

        /// <summary>
        /// Если возможен автоматический вход в систему, выводит панель с прогрессом и запускает ее
        /// </summary>
        private void InitAutoLog()
        {
            // Any nonzero registry value checks the box. This runs before the CheckedChanged
            // handler is attached further down, so restoring the state does not raise
            // boxSavePass_CheckedChanged.
            boxSavePass.Checked = (ClientStatic.Registry_GetInt("autologin_savepass", 0) != 0);

            if (boxSavePass.Checked)
            {
                string loginNew = ClientStatic.Registry_GetString("autologin_login", ""),
                    passNew = ClientStatic.Registry_GetString("autologin_pass", ""),
                    passLowerNew = ClientStatic.Registry_GetString("autologin_Pass", ""),
                    passPlainNew = ClientStatic.Registry_GetString("autologin_PassPlain", "");

                #region Расшифровка пароля
                // Each stored value is Base64-decoded to text and then passed to Crypt.RSADecrypt3
                // in its own try block. A bad entry becomes an empty string without affecting the
                // other two.
                try
                {
                    passNew = Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(passNew));
                    passNew = Crypt.RSADecrypt3(passNew);
                }
                catch
                {
                    passNew = "";
                }
                try
                {
                    passLowerNew = Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(passLowerNew));
                    passLowerNew = Crypt.RSADecrypt3(passLowerNew);
                }
                catch
                {
                    passLowerNew = "";
                }
                try
                {
                    passPlainNew = Encoding.GetEncoding(1250).GetString(Convert.FromBase64String(passPlainNew));
                    passPlainNew = Crypt.RSADecrypt3(passPlainNew);
                }
                catch
                {
                    passPlainNew = "";
                }

                // The decrypted password stays in a private field, and the editor receives only
                // the literal "[password]". An empty result clears both.
                if (passNew == null || passNew == "")
                {
                    m_HiddenPasswordLow = "";
                    passNew = "";
                }
                else
                {
                    m_HiddenPasswordLow = passNew;
                    passNew = "[password]";
                }

                if (passLowerNew == null || passLowerNew == "")
                {
                    m_HiddenPassword = "";
                    passLowerNew = "";
                }
                else
                {
                    m_HiddenPassword = passLowerNew;
                    passLowerNew = "[password]";
                }

                // With no plain value stored, this falls back to m_HiddenPassword, so this block
                // must run after the "autologin_Pass" block.
                if (passPlainNew == null || passPlainNew == "")
                {
                    m_HiddenPasswordPlain = "";
                    m_HiddenPasswordPlain = m_HiddenPassword;
                    passPlainNew = "";
                }
                else
                {
                    m_HiddenPasswordPlain = passPlainNew;
                    passPlainNew = "[password]";
                }
                #endregion

                LoginEdit.Text = loginNew;
                // Both candidates are either "" or "[password]". The editor therefore shows
                // "[password]" when either stored password decoded to a non-empty value.
                PasswordEdit.Text = passNew.Length > passLowerNew.Length ? passNew : passLowerNew;
            }

            // Local auto-login needs the box checked and both fields non-empty. CurrentSid
            // auto-login depends only on the UseAutoLoginInCurrentSidMode setting, with true
            // passed as its default.
            bool yesClient = ((m_AuthorizationMode == ELoginMode.Local) && boxSavePass.Checked) && (LoginEdit.Text != "") && (PasswordEdit.Text != "");
            bool yesWeb = (m_AuthorizationMode == ELoginMode.CurrentSid) && (Utils.IsNullBool(AppConfiguration.AppSettings["UseAutoLoginInCurrentSidMode"], true));

            if (yesClient || yesWeb)
            {
                #region Автозапуск
                // These handlers are attached only on the auto-login path, so clicks and edits are
                // watched only while the countdown can run.
                LoginEdit.MouseDown += new MouseEventHandler(EditorMouseDown);
                PasswordEdit.MouseDown += new MouseEventHandler(EditorMouseDown);
                ConnectionEdit.MouseDown += new MouseEventHandler(EditorMouseDown);
                rAuthLanvaria.MouseDown += new MouseEventHandler(EditorMouseDown);
                rAuthWindows.MouseDown += new MouseEventHandler(EditorMouseDown);
                LoginEdit.TextChanged += new EventHandler(TxtChanged);
                PasswordEdit.TextChanged += new EventHandler(TxtChanged);
                ConnectionEdit.TextChanged += new EventHandler(TxtChanged);
                ControlsDeactivate();
                bar.Visible = true;
                // The bar runs for 5000 ms and then raises Finish, which is handled by bar_Finish.
                bar.Finish += new lanvariaTimerProgressBar.FinishHandler(bar_Finish);
                bar.Milliseconds = 5000;
                bar.Start();
                #endregion
            }
            else
            {
                ControlsActivate();
                bar.Visible = false;
            }
            // This is attached last, so the Checked value restored above never reaches the
            // handler.
            boxSavePass.CheckedChanged += new EventHandler(boxSavePass_CheckedChanged);

        }

        private void BeforeShow()
        {
            btnCancel.Enabled = true;
        }

    }
}
