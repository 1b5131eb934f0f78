/*
 * Edits a CJabberUserSettings object in a dialog. Assigning Selected loads the object into the
 * controls through UpdateView. Reading Selected writes the control values back into that same
 * object and returns it. The combo box index maps to EProxyType with an offset of one, and the JID
 * detail panel is shown only when the chosen type is Special. Captions come from Lang lookups
 * keyed under m_LangPref, and the constructor tints the controls by the given color group.
 */
#region

using System;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;

#endregion

namespace galriTra.Management.ScriptRedactors.Common {
	public class JabberUserSettingsForm : PropertyForm {
		private Container components;
		private Panel ProxyPanel;
		private lanvariaLabel lblType;
		private lanvariaLabel lblLogin;
		private lanvariaLabel lblPassword;
		private lanvariaTextEdit2 txtJID;
		private lanvariaTextEdit2 txtJIDPassword;
		private lanvariaComboBox2 cbJIDType;
		private lanvariaLabel lblServerAddress;
		private lanvariaTextEdit2 txtServerAddress;
		private lanvariaSpinEdit2 spServerPort;
		private lanvariaLabel lblServerPort;
		private Panel JIDPanel;

		public CJabberUserSettings Selected {
			get {
				// Index 0 becomes enum value 1 and index 1 becomes 2. With no selection, index -1
				// yields 0.
				m_Selected.JIDType = (EProxyType)(cbJIDType.SelectedIndex + 1);
				m_Selected.JID = txtJID.Text;
				m_Selected.JIDPassword = txtJIDPassword.Text;
				m_Selected.ServerAddress = txtServerAddress.Text;
				m_Selected.ServerPort = Convert.ToInt32(spServerPort.Value);
				return m_Selected;
			}
			set {
				m_Selected = value;
				// A null value is replaced by a fresh settings object, so the getter never
				// dereferences null after a set.
				if (m_Selected == null) {
					m_Selected = new CJabberUserSettings();
				}
				UpdateView();
			}
		}

		/// <summary>
		/// Assign Selected only after construction, because UpdateView selects an index among the
		/// two items added at the end of this constructor.
		/// </summary>
		public JabberUserSettingsForm(EColorGroup cg) {
			InitializeComponent();
			SetLanguage();
			Tab.Caption = Lang.Get(m_LangPref + "headeruin", "Настройки учетной записи");

			m_ColorGroup = cg;
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.UseColorGroup = true;
			BtnOk.ColorGroup = m_ColorGroup;
			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup = m_ColorGroup;

			txtJID.UseColorGroup = true;
			txtJID.ColorGroup = m_ColorGroup;
			txtJIDPassword.UseColorGroup = true;
			txtJIDPassword.ColorGroup = m_ColorGroup;
			cbJIDType.UseColorGroup = true;
			cbJIDType.ColorGroup = m_ColorGroup;
			txtServerAddress.UseColorGroup = true;
			txtServerAddress.ColorGroup = m_ColorGroup;
			spServerPort.UseColorGroup = true;
			spServerPort.ColorGroup = m_ColorGroup;
			UpdateSizes();

			// The order of these items must match the enum values minus one, as used by Selected,
			// UpdateView and the selection handler.
			string str = "";
			str = Lang.Get(m_LangPref + "jidtype.common", "Общий (из настроек комплекса)");
			cbJIDType.Properties.Items.Add(str);
			str = Lang.Get(m_LangPref + "jidtype.special", "Отдельный");
			cbJIDType.Properties.Items.Add(str);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.ProxyPanel = new System.Windows.Forms.Panel();
			this.JIDPanel = new System.Windows.Forms.Panel();
			this.spServerPort = new galriTra.Controls.lanvariaSpinEdit2();
			this.lblLogin = new galriTra.Controls.lanvariaLabel();
			this.lblPassword = new galriTra.Controls.lanvariaLabel();
			this.txtJID = new galriTra.Controls.lanvariaTextEdit2();
			this.txtJIDPassword = new galriTra.Controls.lanvariaTextEdit2();
			this.txtServerAddress = new galriTra.Controls.lanvariaTextEdit2();
			this.lblServerAddress = new galriTra.Controls.lanvariaLabel();
			this.lblServerPort = new galriTra.Controls.lanvariaLabel();
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.cbJIDType = new galriTra.Controls.lanvariaComboBox2();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.ProxyPanel.SuspendLayout();
			this.JIDPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.spServerPort.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtJID.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtJIDPassword.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtServerAddress.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbJIDType.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(247, 336);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(359, 336);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(20, 320);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(449, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.ProxyPanel);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(510, 262);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(510, 374);
			// 
			// ProxyPanel
			// 
			this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ProxyPanel.Controls.Add(this.JIDPanel);
			this.ProxyPanel.Controls.Add(this.lblType);
			this.ProxyPanel.Controls.Add(this.cbJIDType);
			this.ProxyPanel.Location = new System.Drawing.Point(16, 0);
			this.ProxyPanel.Name = "ProxyPanel";
			this.ProxyPanel.Size = new System.Drawing.Size(458, 192);
			this.ProxyPanel.TabIndex = 3;
			// 
			// JIDPanel
			// 
			this.JIDPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.JIDPanel.Controls.Add(this.spServerPort);
			this.JIDPanel.Controls.Add(this.lblLogin);
			this.JIDPanel.Controls.Add(this.lblPassword);
			this.JIDPanel.Controls.Add(this.txtJID);
			this.JIDPanel.Controls.Add(this.txtJIDPassword);
			this.JIDPanel.Controls.Add(this.txtServerAddress);
			this.JIDPanel.Controls.Add(this.lblServerAddress);
			this.JIDPanel.Controls.Add(this.lblServerPort);
			this.JIDPanel.Location = new System.Drawing.Point(8, 56);
			this.JIDPanel.Name = "JIDPanel";
			this.JIDPanel.Size = new System.Drawing.Size(443, 120);
			this.JIDPanel.TabIndex = 5;
			// 
			// spServerPort
			// 
			this.spServerPort.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.spServerPort.EditValue = 0;
			this.spServerPort.Location = new System.Drawing.Point(128, 88);
			this.spServerPort.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.spServerPort.Name = "spServerPort";
			this.spServerPort.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.spServerPort.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.spServerPort.Properties.Appearance.Options.UseBorderColor = true;
			this.spServerPort.Properties.Appearance.Options.UseFont = true;
			this.spServerPort.MinValue = 1;
			this.spServerPort.MaxValue = 65535;
			this.spServerPort.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.spServerPort.Size = new System.Drawing.Size(100, 19);
			this.spServerPort.TabIndex = 15;
			this.spServerPort.UseColorGroup = false;
			// 
			// lblLogin
			// 
			this.lblLogin.BackColor = System.Drawing.Color.White;
			this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblLogin.Location = new System.Drawing.Point(12, 8);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(116, 16);
			this.lblLogin.TabIndex = 9;
			this.lblLogin.Text = "#JID:";
			// 
			// lblPassword
			// 
			this.lblPassword.BackColor = System.Drawing.Color.White;
			this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblPassword.ForeColor = System.Drawing.Color.Gray;
			this.lblPassword.Location = new System.Drawing.Point(12, 32);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(116, 13);
			this.lblPassword.TabIndex = 8;
			this.lblPassword.Text = "#Пароль:";
			// 
			// txtJID
			// 
			this.txtJID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtJID.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.txtJID.EditValue = "123";
			this.txtJID.Location = new System.Drawing.Point(128, 5);
			this.txtJID.MainColor = System.Drawing.Color.Empty;
			this.txtJID.Name = "txtJID";
			this.txtJID.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtJID.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
			this.txtJID.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txtJID.Properties.Appearance.Options.UseBackColor = true;
			this.txtJID.Properties.Appearance.Options.UseBorderColor = true;
			this.txtJID.Properties.Appearance.Options.UseFont = true;
			this.txtJID.Properties.AutoHeight = false;
			this.txtJID.Size = new System.Drawing.Size(224, 19);
			this.txtJID.TabIndex = 13;
			this.txtJID.UseColorGroup = false;
			// 
			// txtJIDPassword
			// 
			this.txtJIDPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtJIDPassword.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.txtJIDPassword.EditValue = "123";
			this.txtJIDPassword.Location = new System.Drawing.Point(128, 29);
			this.txtJIDPassword.MainColor = System.Drawing.Color.Empty;
			this.txtJIDPassword.Name = "txtJIDPassword";
			this.txtJIDPassword.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtJIDPassword.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
			this.txtJIDPassword.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txtJIDPassword.Properties.Appearance.Options.UseBackColor = true;
			this.txtJIDPassword.Properties.Appearance.Options.UseBorderColor = true;
			this.txtJIDPassword.Properties.Appearance.Options.UseFont = true;
			this.txtJIDPassword.Properties.AutoHeight = false;
			this.txtJIDPassword.Size = new System.Drawing.Size(224, 19);
			this.txtJIDPassword.TabIndex = 14;
			this.txtJIDPassword.UseColorGroup = false;
			// 
			// txtServerAddress
			// 
			this.txtServerAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtServerAddress.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.txtServerAddress.EditValue = "123";
			this.txtServerAddress.Location = new System.Drawing.Point(128, 64);
			this.txtServerAddress.MainColor = System.Drawing.Color.Empty;
			this.txtServerAddress.Name = "txtServerAddress";
			this.txtServerAddress.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtServerAddress.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
			this.txtServerAddress.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txtServerAddress.Properties.Appearance.Options.UseBackColor = true;
			this.txtServerAddress.Properties.Appearance.Options.UseBorderColor = true;
			this.txtServerAddress.Properties.Appearance.Options.UseFont = true;
			this.txtServerAddress.Properties.AutoHeight = false;
			this.txtServerAddress.Size = new System.Drawing.Size(224, 19);
			this.txtServerAddress.TabIndex = 14;
			this.txtServerAddress.UseColorGroup = false;
			// 
			// lblServerAddress
			// 
			this.lblServerAddress.BackColor = System.Drawing.Color.White;
			this.lblServerAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblServerAddress.ForeColor = System.Drawing.Color.Gray;
			this.lblServerAddress.Location = new System.Drawing.Point(12, 67);
			this.lblServerAddress.Name = "lblServerAddress";
			this.lblServerAddress.Size = new System.Drawing.Size(116, 13);
			this.lblServerAddress.TabIndex = 8;
			this.lblServerAddress.Text = "#Адрес сервера:";
			// 
			// lblServerPort
			// 
			this.lblServerPort.BackColor = System.Drawing.Color.White;
			this.lblServerPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblServerPort.ForeColor = System.Drawing.Color.Gray;
			this.lblServerPort.Location = new System.Drawing.Point(12, 91);
			this.lblServerPort.Name = "lblServerPort";
			this.lblServerPort.Size = new System.Drawing.Size(116, 13);
			this.lblServerPort.TabIndex = 8;
			this.lblServerPort.Text = "#Порт:";
			// 
			// lblType
			// 
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblType.ForeColor = System.Drawing.Color.Black;
			this.lblType.Location = new System.Drawing.Point(8, 24);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(128, 15);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "#Тип учетной записи:";
			// 
			// cbJIDType
			// 
			this.cbJIDType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbJIDType.EditValue = "123";
			this.cbJIDType.HighLightColor = System.Drawing.Color.Empty;
			this.cbJIDType.Location = new System.Drawing.Point(136, 21);
			this.cbJIDType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbJIDType.Name = "cbJIDType";
			this.cbJIDType.Properties.AllowFocused = false;
			this.cbJIDType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbJIDType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.cbJIDType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbJIDType.Properties.Appearance.Options.UseFont = true;
			this.cbJIDType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbJIDType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbJIDType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbJIDType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbJIDType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbJIDType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbJIDType.Properties.AutoHeight = false;
			this.cbJIDType.Properties.DropDownRows = 20;
			this.cbJIDType.Properties.ShowPopupShadow = false;
			this.cbJIDType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbJIDType.Size = new System.Drawing.Size(312, 19);
			this.cbJIDType.TabIndex = 3;
			this.cbJIDType.UseLeftDots = false;
			this.cbJIDType.SelectedIndexChanged += new System.EventHandler(this.cbProxyType_SelectedIndexChanged);
			// 
			// JabberUserSettingsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 374);
			this.Name = "JabberUserSettingsForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			this.ProxyPanel.ResumeLayout(false);
			this.JIDPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.spServerPort.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtJID.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtJIDPassword.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtServerAddress.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbJIDType.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Replaces the "#"-prefixed designer captions with looked-up text. The second argument is
		/// the fallback.
		/// </summary>
		private void SetLanguage() {
			lblLogin.Text = Lang.Get(m_LangPref + "jid", "JID:");
			lblPassword.Text = Lang.Get(m_LangPref + "password", "Пароль JID:");
			lblType.Text = Lang.Get(m_LangPref + "type", "Тип учетной записи:");
			lblServerAddress.Text = Lang.Get(m_LangPref + "serveraddress", "Адрес сервера:");
			lblServerPort.Text = Lang.Get(m_LangPref + "serverport", "Порт:");
		}

		private void UpdateView() {
			// This is the inverse of the getter's mapping: a JIDType of 2 selects index 1.
			cbJIDType.SelectedIndex = (int)m_Selected.JIDType - 1;
			txtJID.Text = m_Selected.JID;
			txtJIDPassword.Text = m_Selected.JIDPassword;
			txtServerAddress.Text = m_Selected.ServerAddress;
			spServerPort.Value = m_Selected.ServerPort;
			JIDPanel.Visible = m_Selected.JIDType == EProxyType.Special;
		}

		private CJabberUserSettings m_Selected;
		/// <summary>
		/// Keeps the panel's visibility in step with the user's choice, using the same offset as
		/// UpdateView.
		/// </summary>
		private void cbProxyType_SelectedIndexChanged(object sender, EventArgs e) {
		    JIDPanel.Visible = cbJIDType.SelectedIndex + 1 == (int) EProxyType.Special;
		}

		private string m_LangPref = "cli.modules.admin.scripts.forms.jabber.";
        protected EColorGroup m_ColorGroup;
	}
}
