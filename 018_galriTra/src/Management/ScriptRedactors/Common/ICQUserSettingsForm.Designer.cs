using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Management.ScriptRedactors.Common
{
	public class ICQUserSettingsForm : PropertyForm
	{
		private IContainer components;

		private Panel ProxyPanel;

		private lanvariaLabel lblType;

		private lanvariaTextEdit2 txtEdit;

		private lanvariaLabel lanvariaLabel2;

		private lanvariaLabel lanvariaLabel3;

		private lanvariaLabel lanvariaLabel4;

		private lanvariaLabel lanvariaLabel5;

		private lanvariaTextEdit2 lanvariaTextEdit2;

		private lanvariaTextEdit2 lanvariaTextEdit3;

		private lanvariaLabel lblLogin;

		private lanvariaLabel lblPassword;

		private lanvariaTextEdit2 txtUIN;

		private lanvariaTextEdit2 txtUINPassword;

		private lanvariaComboBox2 cbUINType;

		private Panel UINDetPanel;

		private CICQUserSettings m_Selected;

		private bool m_bUseSendTypeMailClient;

		protected EColorGroup m_ColorGroup;

		public CICQUserSettings Selected
		{
			get
			{
				m_Selected.UINType = (EProxyType)(cbUINType.SelectedIndex + 1);
				m_Selected.UIN = txtUIN.Text;
				m_Selected.UINPassword = txtUINPassword.Text;
				return m_Selected;
			}
			set
			{
				m_Selected = value;
				if (m_Selected == null)
				{
					m_Selected = new CICQUserSettings();
				}
				UpdateView();
			}
		}

		public bool UseSendTypeMailClient
		{
			set
			{
				m_bUseSendTypeMailClient = value;
			}
		}

		private string m_LangPref = "cli.modules.admin.scripts.forms.icq.";

		public ICQUserSettingsForm(EColorGroup cg)
		{
			InitializeComponent();
			SetLanguage();
			Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "headeruin", "Настройки учетной записи");
			m_ColorGroup = cg;
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.UseColorGroup = true;
			BtnOk.ColorGroup = m_ColorGroup;
			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup = m_ColorGroup;
			txtUIN.UseColorGroup = true;
			txtUIN.ColorGroup = m_ColorGroup;
			txtUINPassword.UseColorGroup = true;
			txtUINPassword.ColorGroup = m_ColorGroup;
			cbUINType.UseColorGroup = true;
			cbUINType.ColorGroup = m_ColorGroup;
			UpdateSizes();
			string element = "";
			element = lanvaria.Objects.Lang.Get(m_LangPref + "uintype.common", "Общий (из настроек комплекса)");
			cbUINType.Properties.Items.Add(element);
			element = lanvaria.Objects.Lang.Get(m_LangPref + "uintype.special", "Отдельный");
			cbUINType.Properties.Items.Add(element);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ProxyPanel = new System.Windows.Forms.Panel();
			this.UINDetPanel = new System.Windows.Forms.Panel();
			this.lblLogin = new galriTra.Controls.lanvariaLabel();
			this.lblPassword = new galriTra.Controls.lanvariaLabel();
			this.txtUIN = new galriTra.Controls.lanvariaTextEdit2();
			this.txtUINPassword = new galriTra.Controls.lanvariaTextEdit2();
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.cbUINType = new galriTra.Controls.lanvariaComboBox2();
			this.txtEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel4 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel5 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaTextEdit2 = new galriTra.Controls.lanvariaTextEdit2();
			this.lanvariaTextEdit3 = new galriTra.Controls.lanvariaTextEdit2();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.ProxyPanel.SuspendLayout();
			this.UINDetPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtUIN.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtUINPassword.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbUINType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lanvariaTextEdit2.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lanvariaTextEdit3.Properties)).BeginInit();
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 48);
			this.BtnOk.Location = new System.Drawing.Point(263, 305);
			this.BtnOk.Name = "BtnOk";
			this.BtnCancel.Location = new System.Drawing.Point(375, 305);
			this.BtnCancel.Name = "BtnCancel";
			this.BVL.Location = new System.Drawing.Point(20, 281);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(465, 2);
			this.MainPanel.Controls.Add(this.ProxyPanel);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(506, 233);
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(510, 374);
			this.ProxyPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.ProxyPanel.Controls.Add(this.UINDetPanel);
			this.ProxyPanel.Controls.Add(this.lblType);
			this.ProxyPanel.Controls.Add(this.cbUINType);
			this.ProxyPanel.Location = new System.Drawing.Point(16, 0);
			this.ProxyPanel.Name = "ProxyPanel";
			this.ProxyPanel.Size = new System.Drawing.Size(474, 192);
			this.ProxyPanel.TabIndex = 3;
			this.UINDetPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.UINDetPanel.Controls.Add(this.lblLogin);
			this.UINDetPanel.Controls.Add(this.lblPassword);
			this.UINDetPanel.Controls.Add(this.txtUIN);
			this.UINDetPanel.Controls.Add(this.txtUINPassword);
			this.UINDetPanel.Location = new System.Drawing.Point(8, 56);
			this.UINDetPanel.Name = "UINDetPanel";
			this.UINDetPanel.Size = new System.Drawing.Size(459, 120);
			this.UINDetPanel.TabIndex = 5;
			this.lblLogin.BackColor = System.Drawing.Color.White;
			this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblLogin.Location = new System.Drawing.Point(12, 8);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(116, 16);
			this.lblLogin.TabIndex = 9;
			this.lblLogin.Text = "#UIN:";
			this.lblPassword.BackColor = System.Drawing.Color.White;
			this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPassword.ForeColor = System.Drawing.Color.Gray;
			this.lblPassword.Location = new System.Drawing.Point(12, 32);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(116, 13);
			this.lblPassword.TabIndex = 8;
			this.lblPassword.Text = "#Пароль UIN:";
			this.txtUIN.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtUIN.ColorGroup = galriTra.Controls.EColorGroup.Base;
			this.txtUIN.EditValue = "123";
			this.txtUIN.Location = new System.Drawing.Point(128, 5);
			this.txtUIN.MainColor = System.Drawing.Color.Empty;
			this.txtUIN.Name = "txtUIN";
			this.txtUIN.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtUIN.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
			this.txtUIN.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txtUIN.Properties.Appearance.Options.UseBackColor = true;
			this.txtUIN.Properties.Appearance.Options.UseBorderColor = true;
			this.txtUIN.Properties.Appearance.Options.UseFont = true;
			this.txtUIN.Properties.AutoHeight = false;
			this.txtUIN.Size = new System.Drawing.Size(240, 19);
			this.txtUIN.TabIndex = 13;
			this.txtUIN.UseColorGroup = false;
			this.txtUINPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtUINPassword.ColorGroup = galriTra.Controls.EColorGroup.Base;
			this.txtUINPassword.EditValue = "123";
			this.txtUINPassword.Location = new System.Drawing.Point(128, 29);
			this.txtUINPassword.MainColor = System.Drawing.Color.Empty;
			this.txtUINPassword.Name = "txtUINPassword";
			this.txtUINPassword.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtUINPassword.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
			this.txtUINPassword.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txtUINPassword.Properties.Appearance.Options.UseBackColor = true;
			this.txtUINPassword.Properties.Appearance.Options.UseBorderColor = true;
			this.txtUINPassword.Properties.Appearance.Options.UseFont = true;
			this.txtUINPassword.Properties.AutoHeight = false;
			this.txtUINPassword.Size = new System.Drawing.Size(240, 19);
			this.txtUINPassword.TabIndex = 14;
			this.txtUINPassword.UseColorGroup = false;
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblType.ForeColor = System.Drawing.Color.Black;
			this.lblType.Location = new System.Drawing.Point(8, 24);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(128, 15);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "#Тип учетной записи:";
			this.cbUINType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.cbUINType.EditValue = "123";
			this.cbUINType.HighLightColor = System.Drawing.Color.Empty;
			this.cbUINType.Location = new System.Drawing.Point(136, 21);
			this.cbUINType.MainColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.cbUINType.Name = "cbUINType";
			this.cbUINType.Properties.AllowFocused = false;
			this.cbUINType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.cbUINType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbUINType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbUINType.Properties.Appearance.Options.UseFont = true;
			this.cbUINType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
			this.cbUINType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.cbUINType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbUINType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbUINType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.cbUINType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbUINType.Properties.AutoHeight = false;
			this.cbUINType.Properties.DropDownRows = 20;
			this.cbUINType.Properties.ShowPopupShadow = false;
			this.cbUINType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbUINType.Size = new System.Drawing.Size(328, 19);
			this.cbUINType.TabIndex = 3;
			this.cbUINType.UseLeftDots = false;
			this.cbUINType.SelectedIndexChanged += new System.EventHandler(cbProxyType_SelectedIndexChanged);
			this.txtEdit.ColorGroup = galriTra.Controls.EColorGroup.Base;
			this.txtEdit.Location = new System.Drawing.Point(0, 0);
			this.txtEdit.MainColor = System.Drawing.Color.Empty;
			this.txtEdit.Name = "txtEdit";
			this.txtEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.txtEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txtEdit.Properties.Appearance.Options.UseBackColor = true;
			this.txtEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.txtEdit.Properties.Appearance.Options.UseFont = true;
			this.txtEdit.Properties.AutoHeight = false;
			this.txtEdit.TabIndex = 0;
			this.txtEdit.UseColorGroup = false;
			this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel2.Location = new System.Drawing.Point(0, 0);
			this.lanvariaLabel2.Name = "lanvariaLabel2";
			this.lanvariaLabel2.TabIndex = 0;
			this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel3.Location = new System.Drawing.Point(0, 0);
			this.lanvariaLabel3.Name = "lanvariaLabel3";
			this.lanvariaLabel3.TabIndex = 0;
			this.lanvariaLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel4.Location = new System.Drawing.Point(0, 0);
			this.lanvariaLabel4.Name = "lanvariaLabel4";
			this.lanvariaLabel4.TabIndex = 0;
			this.lanvariaLabel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel5.Location = new System.Drawing.Point(0, 0);
			this.lanvariaLabel5.Name = "lanvariaLabel5";
			this.lanvariaLabel5.TabIndex = 0;
			this.lanvariaTextEdit2.ColorGroup = galriTra.Controls.EColorGroup.Base;
			this.lanvariaTextEdit2.Location = new System.Drawing.Point(0, 0);
			this.lanvariaTextEdit2.MainColor = System.Drawing.Color.Empty;
			this.lanvariaTextEdit2.Name = "lanvariaTextEdit2";
			this.lanvariaTextEdit2.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.lanvariaTextEdit2.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.lanvariaTextEdit2.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaTextEdit2.Properties.Appearance.Options.UseBackColor = true;
			this.lanvariaTextEdit2.Properties.Appearance.Options.UseBorderColor = true;
			this.lanvariaTextEdit2.Properties.Appearance.Options.UseFont = true;
			this.lanvariaTextEdit2.Properties.AutoHeight = false;
			this.lanvariaTextEdit2.TabIndex = 0;
			this.lanvariaTextEdit2.UseColorGroup = false;
			this.lanvariaTextEdit3.ColorGroup = galriTra.Controls.EColorGroup.Base;
			this.lanvariaTextEdit3.Location = new System.Drawing.Point(0, 0);
			this.lanvariaTextEdit3.MainColor = System.Drawing.Color.Empty;
			this.lanvariaTextEdit3.Name = "lanvariaTextEdit3";
			this.lanvariaTextEdit3.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.lanvariaTextEdit3.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.lanvariaTextEdit3.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaTextEdit3.Properties.Appearance.Options.UseBackColor = true;
			this.lanvariaTextEdit3.Properties.Appearance.Options.UseBorderColor = true;
			this.lanvariaTextEdit3.Properties.Appearance.Options.UseFont = true;
			this.lanvariaTextEdit3.Properties.AutoHeight = false;
			this.lanvariaTextEdit3.TabIndex = 0;
			this.lanvariaTextEdit3.UseColorGroup = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(510, 374);
			base.Name = "ICQUserSettingsForm";
			this.MainPanel.ResumeLayout(false);
			base.FormPanelMain.ResumeLayout(false);
			this.ProxyPanel.ResumeLayout(false);
			this.UINDetPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.txtUIN.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtUINPassword.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbUINType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lanvariaTextEdit2.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lanvariaTextEdit3.Properties)).EndInit();
		}

		private void SetLanguage()
		{
			lblLogin.Text = lanvaria.Objects.Lang.Get(m_LangPref + "uin", "UIN:");
			lblPassword.Text = lanvaria.Objects.Lang.Get(m_LangPref + "password", "Пароль UIN:");
			lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "type", "Тип учетной записи:");
		}

		private void UpdateView()
		{
			cbUINType.SelectedIndex = (int)(m_Selected.UINType - 1);
			txtUIN.Text = m_Selected.UIN;
			txtUINPassword.Text = m_Selected.UINPassword;
			UINDetPanel.Visible = m_Selected.UINType == EProxyType.PROXY_ICQ;
		}

		private void cbProxyType_SelectedIndexChanged(object sender, EventArgs e)
		{
			UINDetPanel.Visible = cbUINType.SelectedIndex + 1 == (int)EProxyType.PROXY_ICQ;
		}
	}
}
