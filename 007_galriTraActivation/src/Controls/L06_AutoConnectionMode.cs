using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница выбора способа подключения к интернету (напрямую или через прокси-сервер) для
	/// автоматической активации. Сообщает окну через OnFilled, верно ли заполнены поля.
	/// </summary>
	public class L06_AutoConnectionMode : UserControl
	{
		public event EventHandler OnFilled;

		private OLabel lblH1;
		private OLabel lblDescr;
		private ORadioButton rDirect;
		private ORadioButton rProxy;
		private Panel pnlProxy;
		private ORadioButton rHttp;
		private ORadioButton rSocks5;
		private OLabel lblAddress;
		private OTextBox txtAddress;
		private OLabel lblPort;
		private OTextBox txtPort;
		private OCheckBox chkAuth;
		private OLabel lblLogin;
		private OTextBox txtLogin;
		private OLabel lblPass;
		private OTextBox txtPass;
		private System.ComponentModel.Container components = null;

		private string m_LangPref = "activation.label.l06.";
		private bool m_IsSelfChange = false;

		public L06_AutoConnectionMode()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblH1.ForeColor = Color.Black;
			lblDescr.ForeColor = Color.Black;
			foreach (ORadioButton rb in new ORadioButton[] { rDirect, rProxy, rHttp, rSocks5 })
			{
				rb.Font = CGraphicA.GetFont(8.25f);
				rb.ButtonColor = CGraphicA.ColorBorder;
				rb.ForeColor = CGraphicA.ColorFore;
				rb.DisabledColor = Color.Gray;
			}
			foreach (OTextBox tb in new OTextBox[] { txtAddress, txtPort, txtLogin, txtPass })
			{
				tb.UsedFont = CGraphicA.GetFont(8.25f);
				tb.BorderColor = CGraphicA.ColorBorder;
			}
			chkAuth.ButtonColor = CGraphicA.ColorBorder;

			rDirect.Checked = true;
			rHttp.Checked = true;
			txtPort.Text = "3128";
			UpdateEnabled();
		}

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
			this.lblH1 = new OLabel();
			this.lblDescr = new OLabel();
			this.rDirect = new ORadioButton();
			this.rProxy = new ORadioButton();
			this.pnlProxy = new Panel();
			this.rHttp = new ORadioButton();
			this.rSocks5 = new ORadioButton();
			this.lblAddress = new OLabel();
			this.txtAddress = new OTextBox();
			this.lblPort = new OLabel();
			this.txtPort = new OTextBox();
			this.chkAuth = new OCheckBox();
			this.lblLogin = new OLabel();
			this.txtLogin = new OTextBox();
			this.lblPass = new OLabel();
			this.txtPass = new OTextBox();
			this.pnlProxy.SuspendLayout();
			this.SuspendLayout();

			this.lblH1.Location = new Point(8, 24);
			this.lblH1.Size = new Size(360, 16);
			this.lblH1.Name = "lblH1";
			this.lblH1.Text = "#Подключение к интернету";

			this.lblDescr.Location = new Point(8, 48);
			this.lblDescr.Size = new Size(360, 40);
			this.lblDescr.Name = "lblDescr";
			this.lblDescr.Text = "#Укажите способ подключения к интернету";

			this.rDirect.Location = new Point(10, 88);
			this.rDirect.Size = new Size(340, 24);
			this.rDirect.Name = "rDirect";
			this.rDirect.TabIndex = 101;
			this.rDirect.Text = "#Прямое подключение";
			this.rDirect.CheckedChanged += new EventHandler(r_CheckedChanged);

			this.rProxy.Location = new Point(10, 112);
			this.rProxy.Size = new Size(340, 24);
			this.rProxy.Name = "rProxy";
			this.rProxy.TabIndex = 102;
			this.rProxy.Text = "#Через прокси-сервер";
			this.rProxy.CheckedChanged += new EventHandler(r_CheckedChanged);

			this.pnlProxy.Location = new Point(24, 144);
			this.pnlProxy.Size = new Size(344, 224);
			this.pnlProxy.Name = "pnlProxy";
			this.pnlProxy.TabIndex = 200;
			this.pnlProxy.Controls.Add(this.rHttp);
			this.pnlProxy.Controls.Add(this.rSocks5);
			this.pnlProxy.Controls.Add(this.lblAddress);
			this.pnlProxy.Controls.Add(this.txtAddress);
			this.pnlProxy.Controls.Add(this.lblPort);
			this.pnlProxy.Controls.Add(this.txtPort);
			this.pnlProxy.Controls.Add(this.chkAuth);
			this.pnlProxy.Controls.Add(this.lblLogin);
			this.pnlProxy.Controls.Add(this.txtLogin);
			this.pnlProxy.Controls.Add(this.lblPass);
			this.pnlProxy.Controls.Add(this.txtPass);

			this.rHttp.Location = new Point(0, 0);
			this.rHttp.Size = new Size(120, 24);
			this.rHttp.Name = "rHttp";
			this.rHttp.TabIndex = 201;
			this.rHttp.Text = "HTTP";
			this.rHttp.CheckedChanged += new EventHandler(r_CheckedChanged);

			this.rSocks5.Location = new Point(128, 0);
			this.rSocks5.Size = new Size(120, 24);
			this.rSocks5.Name = "rSocks5";
			this.rSocks5.TabIndex = 202;
			this.rSocks5.Text = "SOCKS5";
			this.rSocks5.CheckedChanged += new EventHandler(r_CheckedChanged);

			this.lblAddress.Location = new Point(0, 35);
			this.lblAddress.Size = new Size(136, 16);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Text = "#Адрес:";
			this.txtAddress.Location = new Point(144, 32);
			this.txtAddress.Size = new Size(192, 19);
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.TabIndex = 211;
			this.txtAddress.TextChanged += new EventHandler(txt_TextChanged);

			this.lblPort.Location = new Point(0, 67);
			this.lblPort.Size = new Size(136, 16);
			this.lblPort.Name = "lblPort";
			this.lblPort.Text = "#Порт:";
			this.txtPort.Location = new Point(144, 64);
			this.txtPort.Size = new Size(64, 19);
			this.txtPort.Name = "txtPort";
			this.txtPort.TabIndex = 212;
			this.txtPort.TextChanged += new EventHandler(txt_TextChanged);

			this.chkAuth.Location = new Point(0, 96);
			this.chkAuth.Size = new Size(336, 24);
			this.chkAuth.Name = "chkAuth";
			this.chkAuth.TabIndex = 213;
			this.chkAuth.Text = "#Авторизация на прокси-сервере";
			this.chkAuth.OnChecked += new OCheckBox.CheckedHandler(chkAuth_OnChecked);

			this.lblLogin.Location = new Point(0, 131);
			this.lblLogin.Size = new Size(136, 16);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Text = "#Логин:";
			this.txtLogin.Location = new Point(144, 128);
			this.txtLogin.Size = new Size(192, 19);
			this.txtLogin.Name = "txtLogin";
			this.txtLogin.TabIndex = 214;

			this.lblPass.Location = new Point(0, 163);
			this.lblPass.Size = new Size(136, 16);
			this.lblPass.Name = "lblPass";
			this.lblPass.Text = "#Пароль:";
			this.txtPass.Location = new Point(144, 160);
			this.txtPass.Size = new Size(192, 19);
			this.txtPass.Name = "txtPass";
			this.txtPass.PasswordChar = '*';
			this.txtPass.TabIndex = 215;

			this.BackColor = Color.White;
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.lblDescr);
			this.Controls.Add(this.rDirect);
			this.Controls.Add(this.rProxy);
			this.Controls.Add(this.pnlProxy);
			this.Name = "L06_AutoConnectionMode";
			this.Size = new Size(384, 392);
			this.pnlProxy.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			lblH1.Text = Lang.Get(m_LangPref + "header", "Подключение к интернету");
			lblDescr.Text = Lang.Get(m_LangPref + "description", "Для автоматической активации необходимо соединение с сервером активаций через интернет. Укажите способ подключения:");
			rDirect.Text = Lang.Get(m_LangPref + "rdirect", "Прямое подключение");
			rProxy.Text = Lang.Get(m_LangPref + "rproxy", "Через прокси-сервер");
			lblAddress.Text = Lang.Get(m_LangPref + "address", "Адрес прокси-сервера:");
			lblPort.Text = Lang.Get(m_LangPref + "port", "Порт:");
			chkAuth.Text = Lang.Get(m_LangPref + "auth", "Авторизация на прокси-сервере");
			lblLogin.Text = Lang.Get(m_LangPref + "login", "Логин:");
			lblPass.Text = Lang.Get(m_LangPref + "password", "Пароль:");
		}

		/// <summary>
		/// Выбранный способ подключения
		/// </summary>
		public AInetConnection SelectedConnection
		{
			get
			{
				AInetConnection info = new AInetConnection();
				if (rProxy.Checked)
				{
					info.ProxyMode = rSocks5.Checked ? EInetProxyType.Socks5 : EInetProxyType.Http;
				}
				info.ProxyAddress = txtAddress.Text.Trim();
				int port;
				if (int.TryParse(txtPort.Text.Trim(), out port))
					info.ProxyPort = port;
				info.ProxyUseAuth = chkAuth.Checked;
				info.ProxyLogin = txtLogin.Text;
				info.ProxyPassword = txtPass.Text;
				return info;
			}
			set
			{
				if (value == null) return;
				txtAddress.Text = value.ProxyAddress;
				txtPort.Text = value.ProxyPort.ToString();
				txtLogin.Text = value.ProxyLogin;
				txtPass.Text = value.ProxyPassword;
				chkAuth.Checked = value.ProxyUseAuth;
				if (value.ProxyMode == EInetProxyType.Socks5) rSocks5.Checked = true;
				else rHttp.Checked = true;
				if (value.ProxyMode == EInetProxyType.NoProxy) rDirect.Checked = true;
				else rProxy.Checked = true;
				UpdateEnabled();
			}
		}

		/// <summary>
		/// Без прокси можно продолжать всегда; с прокси нужен адрес и порт от 1 до 65535.
		/// </summary>
		public bool CanProceed
		{
			get
			{
				if (!rProxy.Checked) return true;
				int port;
				return txtAddress.Text.Trim() != "" && int.TryParse(txtPort.Text.Trim(), out port) && port > 0 && port < 65536;
			}
		}

		private void r_CheckedChanged(object sender, EventArgs e)
		{
			if (m_IsSelfChange) return;
			m_IsSelfChange = true;
			ORadioButton radioButton = sender as ORadioButton;
			// Only the buttons beside the sender are unchecked: the page's pair and the panel's
			// pair are two separate choices.
			if (radioButton != null && radioButton.Parent != null)
			{
				foreach (Control c in radioButton.Parent.Controls)
				{
					ORadioButton r = c as ORadioButton;
					if (r != null && r != radioButton)
						r.Checked = false;
				}
			}
			m_IsSelfChange = false;
			UpdateEnabled();
			AfterChanged();
		}

		private void chkAuth_OnChecked(bool Checked)
		{
			UpdateEnabled();
		}

		private void txt_TextChanged(object sender, EventArgs e)
		{
			AfterChanged();
		}

		private void UpdateEnabled()
		{
			pnlProxy.Enabled = rProxy.Checked;
			txtLogin.Enabled = chkAuth.Checked;
			txtPass.Enabled = chkAuth.Checked;
		}

		private void AfterChanged()
		{
			if (OnFilled != null)
			{
				EventArgsCanProceed ea = new EventArgsCanProceed();
				ea.CanProceed = CanProceed;
				OnFilled(this, ea);
			}
		}
	}
}
