/*
 * A settings panel for a CRM link that edits the connection mode, WebSocket protocol version,
 * remote address:port or URL, local listening port, auth mode, a combined login:password and the
 * data format. The values live in private fields behind plain properties. RefreshView copies those
 * fields into the controls. RefreshFields reads the controls back into the fields and writes
 * normalized text back into the boxes. UpdateVisible shows only the rows that fit the selected
 * connection and auth modes and stacks them, resizing the panel. The constructor must fill the
 * combo lists before RefreshView runs, because RefreshView looks up each selection in those lists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.UI;
using lanvaria.Tcp;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class WebCrmSettings : System.Windows.Forms.UserControl, galriTra.Controls.ISettingItem
	{
		#region Локализация

		/// <summary>
		/// Every localization key is this prefix plus a suffix; the second argument of Lang.Get is
		/// the Russian fallback text.
		/// </summary>
		static string m_LangPref = "cli.modules.admin.settings.sys.websockcrm.";

		/// <summary>
		/// Each list is cleared before it is filled, so calling this again does not duplicate
		/// items. Each item pairs an enum value with its display text in a CObjectString, and
		/// RefreshView later finds items by IndexOf with a CObjectString that carries only the enum
		/// value. The two certificate warning texts are stored here for
		/// cbxConnectionMode_SelectedIndexChanged.
		/// </summary>
		void SetLanguage()
		{
			m_TextSecureServer = Lang.Get(m_LangPref + "notifycertsrv", "ВНИМАНИЕ!\r\nВыбранный режим работы требует наличие сертификата X.509 TLS/SSL c private-ключом.");
			m_TextSecureClient = Lang.Get(m_LangPref + "notifycertcli", "ВНИМАНИЕ!\r\nВыбранный режим работы требует наличие сертификата X.509 TLS/SSL.");
			//
			lbl1ConnectionMode.Text = Lang.Get(m_LangPref + "connmode", "Способ соединения с сервером CRM");
			lbl2Version.Text = Lang.Get(m_LangPref + "wsversion", "Версия протокола WebSocket");
			lbl3AddressPort.Text = Lang.Get(m_LangPref + "crmaddrport", "Адрес:порт CRM-сервера");
			lbl3Url.Text = Lang.Get(m_LangPref + "crmurl", "URL CRM-сервера");
			lbl4LocalPort.Text = Lang.Get(m_LangPref + "localport", "Порт WebSocket Lanvaria для CRM");
			lbl5AuthMode.Text = Lang.Get(m_LangPref + "authmode", "Авторизация");
			lbl6AuthLoginPass.Text = Lang.Get(m_LangPref + "authloginpass", "Логин:пароль для базовой авторизации");
			lbl7DataFormat.Text = Lang.Get(m_LangPref + "dataformat", "Формат обмена данными");

			String sTemp = "";

			cbxConnectionMode.Properties.Items.Clear();
			sTemp = Lang.Get(m_LangPref + "connmode_none", "Не использовать");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eNone, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_outhttp", "Lanvaria к CRM (HTTP)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eOutHttp, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_outhttps", "Lanvaria к CRM (HTTPS)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eOutHttps, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_outws", "Lanvaria к CRM (WebSocket)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eOutWS, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_outwss", "Lanvaria к CRM (WebSocketSecure)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eOutWSS, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_inws", "CRM к Lanvaria (WebSocket)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eInWS, sTemp));
			sTemp = Lang.Get(m_LangPref + "connmode_inwss", "CRM к Lanvaria (WebSocketSecure)");
			cbxConnectionMode.Properties.Items.Add(new CObjectString(EWebSockCRMConnectionMode.eInWSS, sTemp));

			cbxVersion.Properties.Items.Clear();
			sTemp = Lang.Get(m_LangPref + "wsversion_75", "v75");
			cbxVersion.Properties.Items.Add(new CObjectString(lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver75, sTemp));
			sTemp = Lang.Get(m_LangPref + "wsversion_76", "v76");
			cbxVersion.Properties.Items.Add(new CObjectString(lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver76, sTemp));
			sTemp = Lang.Get(m_LangPref + "wsversion_07", "v7");
			cbxVersion.Properties.Items.Add(new CObjectString(lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver07, sTemp));
			sTemp = Lang.Get(m_LangPref + "wsversion_08", "v8");
			cbxVersion.Properties.Items.Add(new CObjectString(lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver08, sTemp));
			sTemp = Lang.Get(m_LangPref + "wsversion_13", "v13 (rfc6455)");
			cbxVersion.Properties.Items.Add(new CObjectString(lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver13, sTemp));

			cbxAuthMode.Properties.Items.Clear();
			sTemp = Lang.Get(m_LangPref + "authmode_none", "Без авторизации");
			cbxAuthMode.Properties.Items.Add(new CObjectString(EHttpAuthType.None, sTemp));
			sTemp = Lang.Get(m_LangPref + "authmode_basic", "Basic");
			cbxAuthMode.Properties.Items.Add(new CObjectString(EHttpAuthType.Basic, sTemp));
			sTemp = Lang.Get(m_LangPref + "authmode_digest", "Digest");
			cbxAuthMode.Properties.Items.Add(new CObjectString(EHttpAuthType.Digest, sTemp));

			cbxDataFormat.Properties.Items.Clear();
			sTemp = Lang.Get(m_LangPref + "dataformat_json", "JSON");
			cbxDataFormat.Properties.Items.Add(new CObjectString(EWebSockFormat.Json, sTemp));
			sTemp = Lang.Get(m_LangPref + "dataformat_xml", "XML");
			cbxDataFormat.Properties.Items.Add(new CObjectString(EWebSockFormat.XML, sTemp));
		}
		#endregion

		private galriTra.Controls.lanvariaLabel lbl2Version;
		private System.ComponentModel.Container components = null;

		#region Interface
		/// <summary>
		/// Default colour group, replaced by the constructor argument before it is applied to the
		/// editors.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Secondary;

		private galriTra.Controls.lanvariaTextEdit2 txtAddressPort;
		private galriTra.Controls.lanvariaTextEdit2 txtUrl;
		private galriTra.Controls.lanvariaLabel lbl1ConnectionMode;
		private galriTra.Controls.lanvariaComboBox2 cbxConnectionMode;
		private galriTra.Controls.lanvariaLabel lbl3AddressPort;
		private galriTra.Controls.lanvariaLabel lbl3Url;
		private galriTra.Controls.lanvariaComboBox2 cbxVersion;
		private galriTra.Controls.lanvariaLabel lbl4LocalPort;
		private galriTra.Controls.lanvariaSpinEdit2 spinLocalPort;
		private galriTra.Controls.lanvariaLabel lbl5AuthMode;
		private galriTra.Controls.lanvariaComboBox2 cbxAuthMode;
		private galriTra.Controls.lanvariaLabel lbl6AuthLoginPass;
		private galriTra.Controls.lanvariaLabel lbl7DataFormat;
		private galriTra.Controls.lanvariaComboBox2 cbxDataFormat;

		private galriTra.Controls.lanvariaTextEditPass2 txtAuthLoginPass;

		// Val
		private EWebSockCRMConnectionMode m_ConnectionMode;
		private lanvaria.Tcp.WebSocket.EWebSocketProtoVersion m_ProtoVersion;
		/// <summary>
		/// Kept as "address:port"; RefreshFields always writes it in that form, adding a default
		/// port when none is usable.
		/// </summary>
		private string m_CrmAddressPort;
		private string m_CrmUrl;
		private int m_LocalPort;
		private EHttpAuthType m_AuthMode;
		/// <summary>
		/// Username and password are edited together in one "login:password" box and split apart by
		/// RefreshFields.
		/// </summary>
		private string m_AuthUsername;
		private string m_AuthPassword;
		private EWebSockFormat m_DataFormat;

		#endregion

		/// <summary>
		/// InitializeComponent must run first because SetLanguage fills controls it creates. The
		/// designer sets UseColorGroup to false on the editors, so the group passed in is switched
		/// on here for each of them.
		/// </summary>
		public WebCrmSettings(galriTra.Controls.EColorGroup cg)
		{
			InitializeComponent();

			SetLanguage();
			//
			m_ColorGroup = cg;
			//
			cbxConnectionMode.UseColorGroup = true;
			cbxConnectionMode.ColorGroup = m_ColorGroup;
			cbxVersion.UseColorGroup = true;
			cbxVersion.ColorGroup = m_ColorGroup;
			//
			txtAddressPort.UseColorGroup = true;
			txtAddressPort.ColorGroup = m_ColorGroup;
			txtUrl.UseColorGroup = true;
			txtUrl.ColorGroup = m_ColorGroup;
			//
			spinLocalPort.UseColorGroup = true;
			spinLocalPort.ColorGroup = m_ColorGroup;
			//
			cbxAuthMode.UseColorGroup = true;
			cbxAuthMode.ColorGroup = m_ColorGroup;
			txtAuthLoginPass.UseColorGroup = true;
			txtAuthLoginPass.ColorGroup = m_ColorGroup;
			//
			cbxDataFormat.UseColorGroup = true;
			cbxDataFormat.ColorGroup = m_ColorGroup;
			//
			spinLocalPort.MinValue = 1;
			spinLocalPort.MaxValue = 0xFFFF;
			//
			cbxConnectionMode.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			cbxVersion.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			cbxAuthMode.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			cbxDataFormat.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			//
			cbxConnectionMode.SelectedIndexChanged += cbxConnectionMode_SelectedIndexChanged;
			cbxAuthMode.SelectedIndexChanged += cbx_SelectedChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Address:port and URL share one location, as do their labels, because only one pair is
		/// visible at a time and UpdateVisible moves every visible row anyway. The button bitmaps
		/// come from the control's resource file.
		/// </summary>
		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton _buttonConnectionMode = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebCrmSettings));
			lanvaria.UI.ControlButton _buttonVersion = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton _buttonLocalPort = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton _buttonAuthMode = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton _buttonDataFormat = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton _buttonHidePass = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton _buttonShowPass = new lanvaria.UI.ControlButton();
			this.lbl2Version = new galriTra.Controls.lanvariaLabel();
			this.txtAddressPort = new galriTra.Controls.lanvariaTextEdit2();
			this.txtUrl = new galriTra.Controls.lanvariaTextEdit2();
			this.lbl1ConnectionMode = new galriTra.Controls.lanvariaLabel();
			this.cbxConnectionMode = new galriTra.Controls.lanvariaComboBox2();
			this.lbl3AddressPort = new galriTra.Controls.lanvariaLabel();
			this.lbl3Url = new galriTra.Controls.lanvariaLabel();
			this.cbxVersion = new galriTra.Controls.lanvariaComboBox2();
			this.lbl4LocalPort = new galriTra.Controls.lanvariaLabel();
			this.spinLocalPort = new galriTra.Controls.lanvariaSpinEdit2();
			this.lbl5AuthMode = new galriTra.Controls.lanvariaLabel();
			this.cbxAuthMode = new galriTra.Controls.lanvariaComboBox2();
			this.lbl6AuthLoginPass = new galriTra.Controls.lanvariaLabel();
			this.lbl7DataFormat = new galriTra.Controls.lanvariaLabel();
			this.cbxDataFormat = new galriTra.Controls.lanvariaComboBox2();
			this.txtAuthLoginPass = new galriTra.Controls.lanvariaTextEditPass2();
			this.SuspendLayout();
			// 
			// lbl2Version
			// 
			this.lbl2Version.AutoSize = true;
			this.lbl2Version.ForeColor = System.Drawing.Color.Black;
			this.lbl2Version.Location = new System.Drawing.Point(7, 32);
			this.lbl2Version.Name = "lbl2Version";
			this.lbl2Version.Size = new System.Drawing.Size(167, 13);
			this.lbl2Version.TabIndex = 11;
			this.lbl2Version.Text = "#Версия протокола WebSocket";
			// 
			// txtAddressPort
			// 
			this.txtAddressPort.ColorGroup = galriTra.Controls.EColorGroup.Primary;
			this.txtAddressPort.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtAddressPort.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtAddressPort.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtAddressPort.EditValue = null;
			this.txtAddressPort.Location = new System.Drawing.Point(300, 58);
			this.txtAddressPort.MainColor = System.Drawing.Color.Black;
			this.txtAddressPort.Name = "txtAddressPort";
			this.txtAddressPort.SelectionLength = 0;
			this.txtAddressPort.SelectionStart = 0;
			this.txtAddressPort.Size = new System.Drawing.Size(250, 20);
			this.txtAddressPort.TabIndex = 12;
			this.txtAddressPort.UseColorGroup = false;
			// 
			// txtUrl
			// 
			this.txtUrl.ColorGroup = galriTra.Controls.EColorGroup.Primary;
			this.txtUrl.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtUrl.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtUrl.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtUrl.EditValue = null;
			this.txtUrl.Location = new System.Drawing.Point(300, 58);
			this.txtUrl.MainColor = System.Drawing.Color.Black;
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.SelectionLength = 0;
			this.txtUrl.SelectionStart = 0;
			this.txtUrl.Size = new System.Drawing.Size(250, 20);
			this.txtUrl.TabIndex = 12;
			this.txtUrl.UseColorGroup = false;
			// 
			// lbl1ConnectionMode
			// 
			this.lbl1ConnectionMode.AutoSize = true;
			this.lbl1ConnectionMode.ForeColor = System.Drawing.Color.Black;
			this.lbl1ConnectionMode.Location = new System.Drawing.Point(7, 3);
			this.lbl1ConnectionMode.Name = "lbl1ConnectionMode";
			this.lbl1ConnectionMode.Size = new System.Drawing.Size(203, 13);
			this.lbl1ConnectionMode.TabIndex = 11;
			this.lbl1ConnectionMode.Text = "#Способ соединения с сервером CRM";
			// 
			// cbxConnectionMode
			// 
			_buttonConnectionMode.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			_buttonConnectionMode.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			_buttonConnectionMode.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			_buttonConnectionMode.Width = 16;
			this.cbxConnectionMode.ButtonRight = _buttonConnectionMode;
			this.cbxConnectionMode.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxConnectionMode.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxConnectionMode.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxConnectionMode.EditValue = "";
			this.cbxConnectionMode.HighLightColor = System.Drawing.Color.Black;
			this.cbxConnectionMode.Location = new System.Drawing.Point(300, 0);
			this.cbxConnectionMode.MainColor = System.Drawing.Color.Black;
			this.cbxConnectionMode.Name = "cbxConnectionMode";
			this.cbxConnectionMode.SelectedIndex = -1;
			this.cbxConnectionMode.SelectedItem = "";
			this.cbxConnectionMode.SelectedText = "";
			this.cbxConnectionMode.SelectionLength = 0;
			this.cbxConnectionMode.SelectionStart = 0;
			this.cbxConnectionMode.Size = new System.Drawing.Size(250, 19);
			this.cbxConnectionMode.TabIndex = 14;
			this.cbxConnectionMode.UseLeftDots = false;
			// 
			// lbl3AddressPort
			// 
			this.lbl3AddressPort.AutoSize = true;
			this.lbl3AddressPort.ForeColor = System.Drawing.Color.Black;
			this.lbl3AddressPort.Location = new System.Drawing.Point(7, 61);
			this.lbl3AddressPort.Name = "lbl3AddressPort";
			this.lbl3AddressPort.Size = new System.Drawing.Size(143, 13);
			this.lbl3AddressPort.TabIndex = 11;
			this.lbl3AddressPort.Text = "#Адрес:порт CRM-сервера";
			// 
			// lbl3Url
			// 
			this.lbl3Url.AutoSize = true;
			this.lbl3Url.ForeColor = System.Drawing.Color.Black;
			this.lbl3Url.Location = new System.Drawing.Point(7, 61);
			this.lbl3Url.Name = "lbl3Url";
			this.lbl3Url.Size = new System.Drawing.Size(143, 13);
			this.lbl3Url.TabIndex = 11;
			this.lbl3Url.Text = "#URL CRM-сервера";
			// 
			// cbxVersion
			// 
			_buttonVersion.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			_buttonVersion.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			_buttonVersion.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			_buttonVersion.Width = 16;
			this.cbxVersion.ButtonRight = _buttonVersion;
			this.cbxVersion.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxVersion.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxVersion.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxVersion.EditValue = "";
			this.cbxVersion.HighLightColor = System.Drawing.Color.Black;
			this.cbxVersion.Location = new System.Drawing.Point(300, 29);
			this.cbxVersion.MainColor = System.Drawing.Color.Black;
			this.cbxVersion.Name = "cbxVersion";
			this.cbxVersion.SelectedIndex = -1;
			this.cbxVersion.SelectedItem = "";
			this.cbxVersion.SelectedText = "";
			this.cbxVersion.SelectionLength = 0;
			this.cbxVersion.SelectionStart = 0;
			this.cbxVersion.Size = new System.Drawing.Size(250, 19);
			this.cbxVersion.TabIndex = 14;
			this.cbxVersion.UseLeftDots = false;
			// 
			// lbl4LocalPort
			// 
			this.lbl4LocalPort.AutoSize = true;
			this.lbl4LocalPort.ForeColor = System.Drawing.Color.Black;
			this.lbl4LocalPort.Location = new System.Drawing.Point(7, 90);
			this.lbl4LocalPort.Name = "lbl4LocalPort";
			this.lbl4LocalPort.Size = new System.Drawing.Size(177, 13);
			this.lbl4LocalPort.TabIndex = 11;
			this.lbl4LocalPort.Text = "#Порт WebSocket Lanvaria для CRM";
			// 
			// spinLocalPort
			// 
			_buttonLocalPort.ButtonDown = null;
			_buttonLocalPort.ButtonHover = null;
			_buttonLocalPort.ButtonUp = null;
			_buttonLocalPort.Width = 20;
			this.spinLocalPort.ButtonRight = _buttonLocalPort;
			this.spinLocalPort.ColorGroup = galriTra.Controls.EColorGroup.Primary;
			this.spinLocalPort.DisabledBackColor = System.Drawing.Color.Empty;
			this.spinLocalPort.DisabledBorderColor = System.Drawing.Color.Empty;
			this.spinLocalPort.DisabledForeColor = System.Drawing.Color.Empty;
			this.spinLocalPort.EditValue = null;
			this.spinLocalPort.Increment = 1;
			this.spinLocalPort.IsFloatValue = false;
			this.spinLocalPort.Location = new System.Drawing.Point(300, 87);
			this.spinLocalPort.MainColor = System.Drawing.Color.Black;
			this.spinLocalPort.MaxValue = 1;
			this.spinLocalPort.MinValue = 0;
			this.spinLocalPort.Name = "spinLocalPort";
			this.spinLocalPort.SelectionLength = 0;
			this.spinLocalPort.SelectionStart = 0;
			this.spinLocalPort.Size = new System.Drawing.Size(100, 19);
			this.spinLocalPort.TabIndex = 15;
			this.spinLocalPort.Text = "0";
			this.spinLocalPort.UseColorGroup = false;
			this.spinLocalPort.Value = 0;
			// 
			// lbl5AuthMode
			// 
			this.lbl5AuthMode.AutoSize = true;
			this.lbl5AuthMode.ForeColor = System.Drawing.Color.Black;
			this.lbl5AuthMode.Location = new System.Drawing.Point(7, 119);
			this.lbl5AuthMode.Name = "lbl5AuthMode";
			this.lbl5AuthMode.Size = new System.Drawing.Size(80, 13);
			this.lbl5AuthMode.TabIndex = 11;
			this.lbl5AuthMode.Text = "#Авторизация";
			// 
			// cbxAuthMode
			// 
			_buttonAuthMode.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
			_buttonAuthMode.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
			_buttonAuthMode.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
			_buttonAuthMode.Width = 16;
			this.cbxAuthMode.ButtonRight = _buttonAuthMode;
			this.cbxAuthMode.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxAuthMode.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxAuthMode.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxAuthMode.EditValue = "";
			this.cbxAuthMode.HighLightColor = System.Drawing.Color.Black;
			this.cbxAuthMode.Location = new System.Drawing.Point(300, 116);
			this.cbxAuthMode.MainColor = System.Drawing.Color.Black;
			this.cbxAuthMode.Name = "cbxAuthMode";
			this.cbxAuthMode.SelectedIndex = -1;
			this.cbxAuthMode.SelectedItem = "";
			this.cbxAuthMode.SelectedText = "";
			this.cbxAuthMode.SelectionLength = 0;
			this.cbxAuthMode.SelectionStart = 0;
			this.cbxAuthMode.Size = new System.Drawing.Size(250, 19);
			this.cbxAuthMode.TabIndex = 14;
			this.cbxAuthMode.UseLeftDots = false;
			// 
			// lbl6AuthLoginPass
			// 
			this.lbl6AuthLoginPass.AutoSize = true;
			this.lbl6AuthLoginPass.ForeColor = System.Drawing.Color.Black;
			this.lbl6AuthLoginPass.Location = new System.Drawing.Point(7, 148);
			this.lbl6AuthLoginPass.Name = "lbl6AuthLoginPass";
			this.lbl6AuthLoginPass.Size = new System.Drawing.Size(173, 13);
			this.lbl6AuthLoginPass.TabIndex = 11;
			this.lbl6AuthLoginPass.Text = "#Логин:пароль для базовой авторизации";
			// 
			// lbl7DataFormat
			// 
			this.lbl7DataFormat.AutoSize = true;
			this.lbl7DataFormat.ForeColor = System.Drawing.Color.Black;
			this.lbl7DataFormat.Location = new System.Drawing.Point(7, 177);
			this.lbl7DataFormat.Name = "lbl7DataFormat";
			this.lbl7DataFormat.Size = new System.Drawing.Size(146, 13);
			this.lbl7DataFormat.TabIndex = 11;
			this.lbl7DataFormat.Text = "#Формат обмена данными";
			// 
			// cbxDataFormat
			// 
			_buttonDataFormat.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonDown")));
			_buttonDataFormat.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonHover")));
			_buttonDataFormat.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonUp")));
			_buttonDataFormat.Width = 16;
			this.cbxDataFormat.ButtonRight = _buttonDataFormat;
			this.cbxDataFormat.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxDataFormat.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxDataFormat.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxDataFormat.EditValue = "";
			this.cbxDataFormat.HighLightColor = System.Drawing.Color.Black;
			this.cbxDataFormat.Location = new System.Drawing.Point(300, 174);
			this.cbxDataFormat.MainColor = System.Drawing.Color.Black;
			this.cbxDataFormat.Name = "cbxDataFormat";
			this.cbxDataFormat.SelectedIndex = -1;
			this.cbxDataFormat.SelectedItem = "";
			this.cbxDataFormat.SelectedText = "";
			this.cbxDataFormat.SelectionLength = 0;
			this.cbxDataFormat.SelectionStart = 0;
			this.cbxDataFormat.Size = new System.Drawing.Size(250, 19);
			this.cbxDataFormat.TabIndex = 14;
			this.cbxDataFormat.UseLeftDots = false;
			// 
			// txtAuthLoginPass
			// 
			this.txtAuthLoginPass.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			_buttonHidePass.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonDown")));
			_buttonHidePass.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonHover")));
			_buttonHidePass.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonUp")));
			_buttonHidePass.Width = 20;
			this.txtAuthLoginPass.ButtonHidePass = _buttonHidePass;
			_buttonShowPass.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton7.ButtonDown")));
			_buttonShowPass.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton7.ButtonHover")));
			_buttonShowPass.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton7.ButtonUp")));
			_buttonShowPass.Width = 20;
			this.txtAuthLoginPass.ButtonRight = _buttonShowPass;
			this.txtAuthLoginPass.ButtonShowPass = _buttonShowPass;
			this.txtAuthLoginPass.ButtonWidth = 20;
			this.txtAuthLoginPass.ColorGroup = galriTra.Controls.EColorGroup.Primary;
			this.txtAuthLoginPass.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtAuthLoginPass.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtAuthLoginPass.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtAuthLoginPass.EditValue = "";
			this.txtAuthLoginPass.Location = new System.Drawing.Point(300, 145);
			this.txtAuthLoginPass.MainColor = System.Drawing.Color.Black;
			this.txtAuthLoginPass.Name = "txtAuthLoginPass";
			this.txtAuthLoginPass.SelectionLength = 0;
			this.txtAuthLoginPass.SelectionStart = 0;
			this.txtAuthLoginPass.Size = new System.Drawing.Size(250, 19);
			this.txtAuthLoginPass.TabIndex = 16;
			this.txtAuthLoginPass.UseColorGroup = false;
			// 
			// WebCrmSettings
			// 
			this.Controls.Add(this.txtAuthLoginPass);
			this.Controls.Add(this.spinLocalPort);
			this.Controls.Add(this.cbxVersion);
			this.Controls.Add(this.cbxDataFormat);
			this.Controls.Add(this.cbxAuthMode);
			this.Controls.Add(this.cbxConnectionMode);
			this.Controls.Add(this.txtAddressPort);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.lbl7DataFormat);
			this.Controls.Add(this.lbl5AuthMode);
			this.Controls.Add(this.lbl1ConnectionMode);
			this.Controls.Add(this.lbl6AuthLoginPass);
			this.Controls.Add(this.lbl4LocalPort);
			this.Controls.Add(this.lbl3AddressPort);
			this.Controls.Add(this.lbl3Url);
			this.Controls.Add(this.lbl2Version);
			this.Name = "WebCrmSettings";
			this.Size = new System.Drawing.Size(560, 193);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Свойства

		/// <summary>
		/// These are plain storage: setting them does not touch the controls until RefreshView, and
		/// editing the controls does not change them until RefreshFields.
		/// </summary>
		public EWebSockCRMConnectionMode ConnectionMode { get { return m_ConnectionMode; } set { m_ConnectionMode = value; } }
		public lanvaria.Tcp.WebSocket.EWebSocketProtoVersion ProtoVersion { get { return m_ProtoVersion; } set { m_ProtoVersion = value; } }
		public string CrmAddressPort { get { return m_CrmAddressPort; } set { m_CrmAddressPort = value; } }
		public string CrmUrl { get { return m_CrmUrl; } set { m_CrmUrl = value; } }
		public int LocalPort { get { return m_LocalPort; } set { m_LocalPort = value; } }
		public EHttpAuthType AuthMode { get { return m_AuthMode; } set { m_AuthMode = value; } }
		public string AuthUsername { get { return m_AuthUsername; } set { m_AuthUsername = value; } }
		public string AuthPassword { get { return m_AuthPassword; } set { m_AuthPassword = value; } }
		public EWebSockFormat DataFormat { get { return m_DataFormat; } set { m_DataFormat = value; } }
		#endregion

		#region Функции

		/// <summary>
		/// True while RefreshView sets selections from code, so the connection mode handler shows
		/// no certificate warning for values the user did not pick.
		/// </summary>
		bool m_IsRefreshingView = false;
		/// <summary>
		/// If a stored enum value has no matching item, IndexOf gives -1 and the combo is left with
		/// no selection. The try/finally clears the refresh flag even if a control throws, so later
		/// user changes still raise warnings.
		/// </summary>
		public void RefreshView()
		{
			try
			{
				m_IsRefreshingView = true;

				// Режим соединения
				CObjectString _objConnectionMode = null;
				int _indexConnectionMode = -1;

				_objConnectionMode = new CObjectString(m_ConnectionMode, "");
				_indexConnectionMode = this.cbxConnectionMode.Properties.Items.IndexOf(_objConnectionMode);
				cbxConnectionMode.SelectedIndex = _indexConnectionMode;

				// Версия протокола
				CObjectString _objVersion = null;
				int _indexVersion = -1;

				_objVersion = new CObjectString(m_ProtoVersion, "");
				_indexVersion = this.cbxVersion.Properties.Items.IndexOf(_objVersion);
				cbxVersion.SelectedIndex = _indexVersion;

				// Адрес:Порт
				txtAddressPort.Text = m_CrmAddressPort;
				// URL
				txtUrl.Text = m_CrmUrl;

				// Порт
				spinLocalPort.Value = m_LocalPort;

				// Авторизация
				CObjectString _objAuthMode = null;
				int _indexAuthMode = -1;

				_objAuthMode = new CObjectString(m_AuthMode, "");
				_indexAuthMode = this.cbxAuthMode.Properties.Items.IndexOf(_objAuthMode);
				cbxAuthMode.SelectedIndex = _indexAuthMode;

				// User:Pass
				txtAuthLoginPass.Text = String.Format("{0}:{1}", m_AuthUsername, m_AuthPassword);

				// DataFormat
				CObjectString _objDataFormat = null;
				int _indexDataFormat = -1;

				_objDataFormat = new CObjectString(m_DataFormat, "");
				_indexDataFormat = this.cbxDataFormat.Properties.Items.IndexOf(_objDataFormat);
				cbxDataFormat.SelectedIndex = _indexDataFormat;

				//
				UpdateVisible();
			}
			finally
			{
				m_IsRefreshingView = false;
			}
		}

		/// <summary>
		/// When nothing is selected, the connection mode and auth mode fall back to enum value 0,
		/// the protocol version to Ver13 and the data format to enum value 1. The address and login
		/// boxes are rewritten with the normalized text, so the user sees what was stored.
		/// </summary>
		public void RefreshFields()
		{
			CObjectString _obj = null;

			// ConnectionMode
			_obj = this.cbxConnectionMode.SelectedItem as CObjectString;
			m_ConnectionMode = (lanvaria.Objects.EWebSockCRMConnectionMode)(_obj != null ? _obj.ObjIndex : 0);

			// ProtoVersion
			_obj = this.cbxVersion.SelectedItem as CObjectString;
			m_ProtoVersion = (lanvaria.Tcp.WebSocket.EWebSocketProtoVersion)(_obj != null ? _obj.ObjIndex : lanvaria.Tcp.WebSocket.EWebSocketProtoVersion.Ver13);

			// CrmAddressPort
			String _sDefPort = "80";
			switch (m_ConnectionMode)
			{
				case EWebSockCRMConnectionMode.eOutWSS:
				case EWebSockCRMConnectionMode.eOutHttps:
					_sDefPort = "443";
					break;
			}
			//
			String[] _arrAddrPort = this.txtAddressPort.Text.Split(new char[] { ':' });
			String _sAddr = _arrAddrPort[0].Trim();
			String _sPort = ((_arrAddrPort.Length >= 2) ? _arrAddrPort[1].Trim() : _sDefPort);
			int _iPortTemp = 0;
			// The port text is kept as typed once it parses, so "host:08080" stays "host:08080",
			// and no range check is applied.
			m_CrmAddressPort = String.Format("{0}:{1}", _sAddr, int.TryParse(_sPort, out _iPortTemp) ? _sPort : _sDefPort);
			//
			txtAddressPort.Text = m_CrmAddressPort;

			// LocalPort
			m_LocalPort = (int)spinLocalPort.Value;

			// CrmUrl
			m_CrmUrl = lanvaria.Tcp.CUrlData.ParseUrl(this.txtUrl.Text.Trim()).BuildUrl();

			// AuthMode
			_obj = this.cbxAuthMode.SelectedItem as CObjectString;
			m_AuthMode = (lanvaria.Objects.EHttpAuthType)(_obj != null ? _obj.ObjIndex : 0);

			// AuthUsername/Password
			String[] _arrAuthUserPass = this.txtAuthLoginPass.Text.Split(new char[] { ':' }, 2);
			m_AuthUsername = _arrAuthUserPass[0].Trim();
			m_AuthPassword = ((_arrAuthUserPass.Length >= 2) ? _arrAuthUserPass[1].Trim() : "");
			//
			txtAuthLoginPass.Text = String.Format("{0}:{1}", m_AuthUsername, m_AuthPassword);

			// DataFormat
			_obj = this.cbxDataFormat.SelectedItem as CObjectString;
			m_DataFormat = (lanvaria.Objects.EWebSockFormat)(_obj != null ? _obj.ObjIndex : 1);

		}
		#endregion

		#region Видимость по режимам
		/// <summary>
		/// The layout is updated first, then, only for changes not made by RefreshView, any earlier
		/// certificate warning is hidden by its id so that at most one stays on screen. eInWSS
		/// shows the server text, which mentions a private key. eOutWSS and eOutHttps show the
		/// client text. Other modes only hide the old warning and leave the stored id as it was.
		/// </summary>
		private void cbxConnectionMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			cbx_SelectedChanged(sender, e);
			if (!m_IsRefreshingView)
			{
				CObjectString _obj = this.cbxConnectionMode.SelectedItem as CObjectString;
				EWebSockCRMConnectionMode _connMode = (EWebSockCRMConnectionMode)(_obj != null ? _obj.ObjIndex : 0);
				//
				ClientStatic.Notify.Hide(m_LastCertNotifyId);
				switch (_connMode)
				{
					case EWebSockCRMConnectionMode.eInWSS:
						m_LastCertNotifyId = ClientStatic.Notify.ShowWarning(m_TextSecureServer);
						break;
					case EWebSockCRMConnectionMode.eOutWSS:
					case EWebSockCRMConnectionMode.eOutHttps:
						m_LastCertNotifyId = ClientStatic.Notify.ShowWarning(m_TextSecureClient);
						break;
				}
			}
		}

		private void cbx_SelectedChanged(object sender, EventArgs e)
		{
			UpdateVisible();
		}

		/// <summary>
		/// Filled by SetLanguage with the localized warnings shown on a secure mode choice.
		/// </summary>
		string m_TextSecureServer = "";
		string m_TextSecureClient = "";

		/// <summary>
		/// Id of the last warning shown, so it can be hidden before the next one appears.
		/// </summary>
		Guid m_LastCertNotifyId = Guid.Empty;

		/// <summary>
		/// Each visible row is placed 29 px below the previous one, with its label 3 px lower to
		/// line up with the editor text; hidden rows take no space. The panel height becomes the
		/// bottom of the last visible editor. Example for eOutWS: rows at 0, 29, 58, 87 and 116 for
		/// mode, version, address, login and format, so the height is 116 + 19 = 135. For eInWS
		/// with Basic: rows at 0, 29, 58 and 87, so the height is 106. For eNone only the mode row
		/// remains and the height is 19.
		/// </summary>
		public void UpdateVisible()
		{
			CObjectString _obj = null;
			// Режим соединения
			_obj = this.cbxConnectionMode.SelectedItem as CObjectString;
			EWebSockCRMConnectionMode _connMode = (EWebSockCRMConnectionMode)(_obj != null ? _obj.ObjIndex : 0);
			// Авторизация
			_obj = this.cbxAuthMode.SelectedItem as CObjectString;
			EHttpAuthType _authMode = (EHttpAuthType)(_obj != null ? _obj.ObjIndex : 0);
			//
			int _yTop = 0;

			//
			cbxConnectionMode.Top = _yTop;
			lbl1ConnectionMode.Top = _yTop + 3;
			_yTop += 29;
			// Read after Top is set, so Bottom reflects the new position.
			int _maxBottom = cbxConnectionMode.Bottom;

			bool _bEnabled;

			// Version and address:port apply only to outgoing WebSocket modes; outgoing HTTP modes
			// use the URL row instead.
			_bEnabled = _connMode == EWebSockCRMConnectionMode.eOutWS || _connMode == EWebSockCRMConnectionMode.eOutWSS;
			lbl2Version.Visible = cbxVersion.Visible = _bEnabled;
			if (_bEnabled)
			{
				cbxVersion.Top = _yTop;
				lbl2Version.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = cbxVersion.Bottom;
			}

			_bEnabled = _connMode == EWebSockCRMConnectionMode.eOutWS || _connMode == EWebSockCRMConnectionMode.eOutWSS;
			lbl3AddressPort.Visible = txtAddressPort.Visible = _bEnabled;
			if (_bEnabled)
			{
				txtAddressPort.Top = _yTop;
				lbl3AddressPort.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = txtAddressPort.Bottom;
			}

			_bEnabled = _connMode == EWebSockCRMConnectionMode.eOutHttp || _connMode == EWebSockCRMConnectionMode.eOutHttps;
			lbl3Url.Visible = txtUrl.Visible = _bEnabled;
			if (_bEnabled)
			{
				txtUrl.Top = _yTop;
				lbl3Url.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = txtUrl.Bottom;
			}

			// Local port and auth mode apply only to incoming modes, where the CRM connects to
			// this side.
			_bEnabled = _connMode == EWebSockCRMConnectionMode.eInWS || _connMode == EWebSockCRMConnectionMode.eInWSS;
			lbl4LocalPort.Visible = spinLocalPort.Visible = _bEnabled;
			if (_bEnabled)
			{
				spinLocalPort.Top = _yTop;
				lbl4LocalPort.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = spinLocalPort.Bottom;
			}

			_bEnabled = _connMode == EWebSockCRMConnectionMode.eInWS || _connMode == EWebSockCRMConnectionMode.eInWSS;
			lbl5AuthMode.Visible = cbxAuthMode.Visible = _bEnabled;
			if (_bEnabled)
			{
				cbxAuthMode.Top = _yTop;
				lbl5AuthMode.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = cbxAuthMode.Bottom;
			}

			// The login row shows for every outgoing mode whatever the auth combo holds, and for
			// incoming modes only with Basic or Digest selected. eNone hides it even if an auth
			// mode is still selected.
			_bEnabled = _connMode == EWebSockCRMConnectionMode.eOutWS ||
							_connMode == EWebSockCRMConnectionMode.eOutWSS ||
							_connMode == EWebSockCRMConnectionMode.eOutHttp ||
							_connMode == EWebSockCRMConnectionMode.eOutHttps ||
							(_connMode != EWebSockCRMConnectionMode.eNone && (_authMode == EHttpAuthType.Basic || _authMode == EHttpAuthType.Digest));
			lbl6AuthLoginPass.Visible = txtAuthLoginPass.Visible = _bEnabled;
			if (_bEnabled)
			{
				txtAuthLoginPass.Top = _yTop;
				lbl6AuthLoginPass.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = txtAuthLoginPass.Bottom;
			}

			// The data format row applies to outgoing modes only.
			_bEnabled = _connMode == EWebSockCRMConnectionMode.eOutWS ||
							_connMode == EWebSockCRMConnectionMode.eOutWSS ||
							_connMode == EWebSockCRMConnectionMode.eOutHttp ||
							_connMode == EWebSockCRMConnectionMode.eOutHttps;
			lbl7DataFormat.Visible = cbxDataFormat.Visible = _bEnabled;
			if (_bEnabled)
			{
				cbxDataFormat.Top = _yTop;
				lbl7DataFormat.Top = _yTop + 3;
				_yTop += 29;
				_maxBottom = cbxDataFormat.Bottom;
			}

			this.Height = _maxBottom;
		}

		#endregion

		#region Цвета
		private System.Drawing.Color m_ElementBackColor = System.Drawing.Color.White;
		private System.Drawing.Color m_LabelColor = System.Drawing.Color.Gray;

		public event System.Windows.Forms.MethodInvoker OnModified;

		/// <summary>
		/// The element background is applied to all eight editors, including the ones hidden by the
		/// current mode, so a later mode switch needs no recolouring.
		/// </summary>
		public System.Drawing.Color ColorElementBack
		{
			set
			{
				m_ElementBackColor = value;

				this.cbxConnectionMode.BackColor = value;
				this.cbxVersion.BackColor = value;

				this.txtAddressPort.BackColor = value;
				this.txtUrl.BackColor = value;

				this.spinLocalPort.BackColor = value;

				this.cbxAuthMode.BackColor = value;
				this.txtAuthLoginPass.BackColor = value;

				this.cbxDataFormat.BackColor = value;
			}
		}
		public System.Drawing.Color ColorLabelText
		{
			set
			{
				this.lbl1ConnectionMode.ForeColor = value;
				this.lbl2Version.ForeColor = value;

				this.lbl3AddressPort.ForeColor = value;
				this.lbl3Url.ForeColor = value;

				this.lbl4LocalPort.ForeColor = value;

				this.lbl5AuthMode.ForeColor = value;
				this.lbl6AuthLoginPass.ForeColor = value;

				this.lbl7DataFormat.ForeColor = value;
			}
		}
		public System.Drawing.Color ColorElementDisabledBack
		{
			set
			{
				this.cbxConnectionMode.DisabledBackColor = value;
				this.cbxVersion.DisabledBackColor = value;

				this.txtAddressPort.DisabledBackColor = value;
				this.txtUrl.DisabledBackColor = value;

				this.spinLocalPort.DisabledBackColor = value;

				this.cbxAuthMode.DisabledBackColor = value;
				this.txtAuthLoginPass.DisabledBackColor = value;

				this.cbxDataFormat.DisabledBackColor = value;
			}
		}
		#endregion

		#region ISettingItem Members

		/// <summary>
		/// The connection mode combo serves as the setting's main control.
		/// </summary>
		public Control MainControl
		{
			get { return cbxConnectionMode; }
		}

		/// <summary>
		/// Returns the selected connection mode item; assignments are ignored, so values are set
		/// through the typed properties and RefreshView.
		/// </summary>
		public object Value
		{
			get
			{
				return cbxConnectionMode.SelectedItem;
			}
			set
			{
			}
		}

		public Color ColorBack
		{
			set
			{
				this.BackColor = value;
			}
		}

		/// <summary>
		/// Reports true; assignments are ignored.
		/// </summary>
		public bool Checked { get { return true; } set { } }

		/// <summary>
		/// The same colour is used for normal and disabled borders, so a disabled editor keeps its
		/// border colour.
		/// </summary>
		public Color ColorElementBorder
		{
			set
			{
				this.cbxConnectionMode.BorderColor = value;
				this.cbxConnectionMode.DisabledBorderColor = value;
				this.cbxVersion.BorderColor = value;
				this.cbxVersion.DisabledBorderColor = value;

				this.txtAddressPort.BorderColor = value;
				this.txtAddressPort.DisabledBorderColor = value;
				this.txtUrl.BorderColor = value;
				this.txtUrl.DisabledBorderColor = value;

				this.spinLocalPort.BorderColor = value;
				this.spinLocalPort.DisabledBorderColor = value;

				this.cbxAuthMode.BorderColor = value;
				this.cbxAuthMode.DisabledBorderColor = value;
				this.txtAuthLoginPass.BorderColor = value;
				this.txtAuthLoginPass.DisabledBorderColor = value;

				this.cbxDataFormat.BorderColor = value;
				this.cbxDataFormat.DisabledBorderColor = value;
			}
		}

		/// <summary>
		/// Normal and disabled text share one colour, as with the borders.
		/// </summary>
		public Color ColorElementText
		{
			set
			{
				this.cbxConnectionMode.ForeColor = value;
				this.cbxConnectionMode.DisabledForeColor = value;
				this.cbxVersion.ForeColor = value;
				this.cbxVersion.DisabledForeColor = value;

				this.txtAddressPort.ForeColor = value;
				this.txtAddressPort.DisabledForeColor = value;
				this.txtUrl.ForeColor = value;
				this.txtUrl.DisabledForeColor = value;

				this.spinLocalPort.ForeColor = value;
				this.spinLocalPort.DisabledForeColor = value;

				this.cbxAuthMode.ForeColor = value;
				this.cbxAuthMode.DisabledForeColor = value;
				this.txtAuthLoginPass.ForeColor = value;
				this.txtAuthLoginPass.DisabledForeColor = value;

				this.cbxDataFormat.ForeColor = value;
				this.cbxDataFormat.DisabledForeColor = value;
			}
		}

		#endregion
	}
}
