/*
 * A settings panel for a web-client address: the user types a host prefix and a list of server IP
 * addresses, the prefix is checked against a remote HTTP service, and on save it is checked again
 * and registered. The full address lives in m_CurrentUrl. The text box shows only the part before
 * the fixed suffix, which comes from ServiceSettings.s_WebClientAddressFormat or a built-in
 * default. Network calls run on worker threads started through ResourceCounter.StartThread, and
 * their results are posted back with BeginInvoke. SaveData blocks on m_SaveEvent, and only the
 * result handlers set that event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

using lanvaria.SrvLib;
using lanvaria.Tcp;
using EHttpConnectionResult = Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult;
using lanvaria.Objects;
using System.Threading;
using System.Text.RegularExpressions;
using lanvaria.Service;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class WebClient : UserControl, galriTra.Controls.ISettingItem
	{
		private galriTra.Controls.lanvariaLabel lAddr;
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Prefix for every localisation key that SetLanguage passes to Lang.Get.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.settings.sys.webclient.";

		private galriTra.Controls.lanvariaLabel lError;
		private galriTra.Controls.lanvariaTextEdit2 txtDomain;
		private galriTra.Controls.lanvariaLabel lDomain;
		private galriTra.Controls.lanvariaLabel lAddrs;
		private galriTra.Controls.lanvariaTextEdit2 txtIps;

		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Blue;

		#region Text strings

		/// <summary>
		/// Messages filled once by SetLanguage; the check and registration handlers show them.
		/// </summary>
		private string m_TextBusy = "";
		private string m_TextError = "";
		private string m_TextRegDenied = "";
		private string m_TextRegError = "";
		private string m_TextRegSuccess = "";

		#endregion

		/// <summary>
		/// m_IsFilled records whether internal_Refresh has run since the last Refresh request;
		/// m_IsLoaded becomes true on the first Load event.
		/// </summary>
		private bool m_IsFilled = false;
		private bool m_IsLoaded = false;

		/// <summary>
		/// Full address last applied through Url or a successful registration; ExtractDomain and
		/// UpdateAddress derive the prefix from it.
		/// </summary>
		private string m_CurrentUrl = "";
        /// <summary>
        /// Addresses last applied through Ips or a successful registration; SaveData compares the
        /// edited list against this set to detect changes.
        /// </summary>
        private ArrayList m_CurrentIps = new ArrayList();

		/// <summary>
		/// Lower-cased prefix last sent for checking, so leaving the box again with the same text
		/// starts no second request.
		/// </summary>
		private string m_LastCheckedDomain = "";

		/// <summary>
		/// Accepts an ASCII letter first, then letters, digits, dots or hyphens: "office-1" and
		/// "a.b" match, "1office" and "a_b" do not.
		/// </summary>
		private Regex m_DomainRegex = new Regex("^[a-zA-Z]+[a-zA-Z\\.\\-0-9]*$");
		/// <summary>
		/// Written by txtDomain_EditValueChanged and read by SaveData; false blocks saving.
		/// </summary>
		private volatile bool m_TextCorrect = true;

		/// <summary>
		/// Created on the first save that goes ahead, reset before each one, and set by
		/// UpdateCheckAndRegError or UpdateRegError when the attempt ends.
		/// </summary>
		private ManualResetEvent m_SaveEvent = null;

		public WebClient(galriTra.Controls.EColorGroup cg)
		{
			// Controls must exist before SetLanguage writes label texts. UpdateEnableState then
			// replaces the designer text with the prefix of the still-empty m_CurrentUrl, which
			// gives "".
			InitializeComponent();
			SetLanguage();

			m_ColorGroup = cg;

			txtDomain.BackColor = Color.White;
			txtIps.BackColor = Color.White;

			UpdateEnableState();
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
			this.lAddr = new galriTra.Controls.lanvariaLabel();
			this.lError = new galriTra.Controls.lanvariaLabel();
			this.txtDomain = new galriTra.Controls.lanvariaTextEdit2();
			this.lDomain = new galriTra.Controls.lanvariaLabel();
			this.lAddrs = new galriTra.Controls.lanvariaLabel();
			this.txtIps = new galriTra.Controls.lanvariaTextEdit2();
			this.SuspendLayout();
			// 
			// lAddr
			// 
			this.lAddr.AutoSize = true;
			this.lAddr.ForeColor = System.Drawing.Color.Black;
			this.lAddr.Location = new System.Drawing.Point(7, 4);
			this.lAddr.Name = "lAddr";
			this.lAddr.Size = new System.Drawing.Size(198, 13);
			this.lAddr.TabIndex = 11;
			this.lAddr.Text = "#Домен для корпоративного доступа";
			// 
			// lError
			// 
			this.lError.AutoSize = true;
			this.lError.ForeColor = System.Drawing.Color.Red;
			this.lError.Location = new System.Drawing.Point(7, 33);
			this.lError.Name = "lError";
			this.lError.Size = new System.Drawing.Size(337, 13);
			this.lError.TabIndex = 11;
			this.lError.Text = "#Выбранный адрес уже используется. Измените доменное имя.";
			this.lError.Visible = false;
			// 
			// txtDomain
			// 
			this.txtDomain.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.txtDomain.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtDomain.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtDomain.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtDomain.EditValue = null;
			this.txtDomain.Location = new System.Drawing.Point(300, 0);
			this.txtDomain.MainColor = System.Drawing.Color.Black;
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.SelectionLength = 0;
			this.txtDomain.SelectionStart = 0;
			this.txtDomain.Size = new System.Drawing.Size(96, 20);
			this.txtDomain.TabIndex = 12;
			this.txtDomain.Text = "sdfg";
			this.txtDomain.UseColorGroup = false;
			this.txtDomain.EditValueChanged += new System.EventHandler(this.txtDomain_EditValueChanged);
			this.txtDomain.Leave += new System.EventHandler(this.txtDomain_Leave);
			// 
			// lDomain
			// 
			this.lDomain.AutoSize = true;
			this.lDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lDomain.ForeColor = System.Drawing.Color.Black;
			this.lDomain.Location = new System.Drawing.Point(396, 0);
			this.lDomain.Name = "lDomain";
			this.lDomain.Size = new System.Drawing.Size(77, 20);
			this.lDomain.TabIndex = 11;
			this.lDomain.Text = "#.vendor.example";
			// 
			// lAddrs
			// 
			this.lAddrs.AutoSize = true;
			this.lAddrs.ForeColor = System.Drawing.Color.Black;
			this.lAddrs.Location = new System.Drawing.Point(8, 33);
			this.lAddrs.Name = "lAddrs";
			this.lAddrs.Size = new System.Drawing.Size(184, 13);
			this.lAddrs.TabIndex = 11;
			this.lAddrs.Text = "#Список IP-адресов сервера Lanvaria";
			// 
			// txtIps
			// 
			this.txtIps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtIps.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.txtIps.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtIps.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtIps.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtIps.EditValue = null;
			this.txtIps.Location = new System.Drawing.Point(300, 29);
			this.txtIps.MainColor = System.Drawing.Color.Black;
			this.txtIps.Name = "txtIps";
			this.txtIps.SelectionLength = 0;
			this.txtIps.SelectionStart = 0;
			this.txtIps.Size = new System.Drawing.Size(335, 20);
			this.txtIps.TabIndex = 12;
			this.txtIps.UseColorGroup = false;
			// 
			// WebClient
			// 
			this.Controls.Add(this.txtIps);
			this.Controls.Add(this.txtDomain);
			this.Controls.Add(this.lAddr);
			this.Controls.Add(this.lDomain);
			this.Controls.Add(this.lAddrs);
			this.Controls.Add(this.lError);
			this.Name = "WebClient";
			this.Size = new System.Drawing.Size(643, 49);
			this.Load += new System.EventHandler(this.this_Load);
			this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Language
		private void SetLanguage()
		{
			m_TextBusy = Lang.Get(m_LangPref + "checkbusy", "Выбранный адрес уже используется. Измените доменное имя.");
			m_TextError = Lang.Get(m_LangPref + "checkerror", "Не удалось подключиться к серверу vendor.example для проверки доменного имени. Попробуйте позже.");
			m_TextRegDenied = Lang.Get(m_LangPref + "regdenied", "Отказано в регистрации выбранного доменного имени. Попробуйте другое имя, или повторите операцию позже.");
			m_TextRegError = Lang.Get(m_LangPref + "regerror", "Не удалось подключиться к серверу vendor.example для регистрации доменного имени. Попробуйте позже.");
			m_TextRegSuccess = Lang.Get(m_LangPref + "regsuccess", "Регистрация домена {0}.vendor.example успешно проведена.");

			lAddr.Text = Lang.Get(m_LangPref + "laddr", "Адрес web-клиента");
			lAddrs.Text = Lang.Get(m_LangPref + "laddrslist", "Список IP-адресов сервера Lanvaria");

			string format = ServiceSettings.s_WebClientAddressFormat;
			if (format == "")
			{
				format = "{0}.vendor.example";
			}
			// Keeps what follows the first '}': for "{0}.abc", IndexOf gives 2, so three
			// characters are removed and ".abc" remains. A format with no '}' gives IndexOf -1, so
			// nothing is removed.
			lDomain.Text = format.Remove(0, format.IndexOf("}") + 1);
		}

		#endregion
  
		#region M$ Events

		/// <summary>
		/// Fills on first load unless a visibility change already did.
		/// </summary>
		private void this_Load(object sender, EventArgs e)
		{
			m_IsLoaded = true;
			if (!m_IsFilled)
			{
				internal_Refresh();
			}
		}

		private void this_VisibleChanged(object sender, EventArgs e)
		{
			// Also fills when the control is shown after Refresh deferred the work.
			if (!m_IsFilled && Visible)
			{
				internal_Refresh();
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Fills at once when loaded and visible; otherwise clears m_IsFilled so the next Load or
		/// VisibleChanged fills instead.
		/// </summary>
		public void Refresh()
		{
			if (m_IsLoaded && Visible)
			{
				internal_Refresh();
			}else
			{
				m_IsFilled = false;
			}
		}

		#endregion

		#region Internals

		private void internal_Refresh()
		{
			// Only sets the flag that the Load, VisibleChanged and Refresh guards consult.
			m_IsFilled = true;
		}

		#region Update

		/// <summary>
		/// POSTs the licence serial and hardware key, then reads the reply as a JSON object and
		/// takes its "domain" string. That prefix goes through the address format into
		/// m_CurrentUrl. Any failed step returns quietly and leaves m_CurrentUrl unchanged;
		/// exceptions are logged, and the socket is closed in finally when still connected.
		/// </summary>
		private void internal_UpdateDomain()
		{
			TcpConnection tc = new TcpConnection();
			CHttpConnectionInfo hi = new CHttpConnectionInfo();

			try
			{
				#region Prepare

				string strreg = "";
				string strkey = "";
				// Without a licence or registration, both values are sent as empty strings.
				if (ClientStatic.CurrentLic != null &&  ClientStatic.CurrentLic.Registration != null)
				{
					strreg = ClientStatic.CurrentLic.Registration.Serial.ToString();
					// A hardware string shorter than 24 characters makes Substring throw, and the
					// outer catch logs it.
					strkey = ClientStatic.CurrentLic.CurrentHW.Substring(0, 24);
				}


				string st_WebService = "/action/weboktell/apigetdata/";
				hi.HostPage = st_WebService;
				hi.HostDomain = "www.vendor.example";
				hi.HostPort = 80;
				hi.Timeout = 10000;

				EHttpConnectionResult connres = EHttpConnectionResult.Success;
				connres = tc.PrepareConnection(hi);
				if (connres != EHttpConnectionResult.Success)
				{
					return;
				}

				#endregion

				#region Request

				// Header lines for an HTTP/1.0 POST; the body is a URL-encoded form.
				StringCollection hr = new StringCollection();
				hr.Add(string.Format("POST {0} HTTP/1.0", hi.HostPage));
				hr.Add(string.Format("Host: {0}", hi.HostDomain));
				hr.Add(string.Format("User-Agent: {0}", "Lanvaria"));

				string tmpRequest = string.Format("reg={0}&key={1}",
					Crypt.ToUrlEncodeUTF8(strreg),
					Crypt.ToUrlEncodeUTF8(strkey));
				CHttpContent htc = new CHttpContent(Encoding.UTF8.GetBytes(tmpRequest));
				connres = tc.Sock_WriteHttpDataAsync(hi.iSockActive, hr, htc, 10000);
				if (connres != EHttpConnectionResult.Success)
				{
					return;
				}

				#endregion

				#region Response

				CHttpContent hdr = new CHttpContent();
				connres = tc.Sock_ReadHttpDataAsync(hi.iSockActive, 10000, out hr, out hdr);
				if (connres != EHttpConnectionResult.Success)
				{
					return;
				}

				if (!tc.CheckResultHttp(hr, TcpConnection.http_200OK))
				{
					return;
				}

				// Only the first 1000 bytes are decoded, so a longer reply is cut off and will
				// likely fail JSON parsing.
				byte[] data = hdr.GetFirstBytes(1000);
				if (data == null)
				{
					return;
				}

				string strData = Encoding.UTF8.GetString(data);

				object jsonData = null;
				// Parse errors are swallowed and end in the null check below.
				try
				{
					jsonData = ParserJSON.Parse(strData);
				}
				catch
				{
				}

				if (jsonData == null)
				{
					return;
				}

				Hashtable jsonHash = jsonData as Hashtable;
				if (jsonHash == null)
				{
					return;
				}

				object objdomain = jsonHash["domain"];
		
				string strdomain = objdomain as string;
				if (strdomain == null)
				{
					return;
				}

                string format = ServiceSettings.s_WebClientAddressFormat;
                if (format == "")
                {
                    format = "{0}.vendor.example";
                }

				m_CurrentUrl = string.Format(format, strdomain);
				// UpdateAddress writes to txtDomain, so it is queued onto the control's thread.
				BeginInvoke(new MethodInvoker(UpdateAddress));
				#endregion
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				if (hi.iSockActive != null && hi.iSockActive.Connected)
				{
					tc.SocketGracefulClosing1(hi.iSockActive);
				}	
			}
		}

		#endregion

		#region Check

		/// <summary>
		/// Result codes used by every caller: 0 when connecting, sending, reading, a non-200
		/// status, missing data or an exception prevents an answer; 1 when the body equals "ok"
		/// ignoring case; 2 for any other body, e.g. "OK" gives 1 and "busy" gives 2.
		/// </summary>
		private int internal_CheckDomain(string domain)
		{
			TcpConnection tc = new TcpConnection();
			CHttpConnectionInfo hi = new CHttpConnectionInfo();

			try
			{
				#region Prepare

				string strreg = "";
				string strkey = "";
				if (ClientStatic.CurrentLic != null &&  ClientStatic.CurrentLic.Registration != null)
				{
					strreg = ClientStatic.CurrentLic.Registration.Serial.ToString();
					strkey = ClientStatic.CurrentLic.CurrentHW.Substring(0, 24);
				}


				string st_WebService = "/action/weboktell/apicheckdomain/";
				hi.HostPage = st_WebService;
				hi.HostDomain = "www.vendor.example";
				hi.HostPort = 80;
				hi.Timeout = 10000;

				EHttpConnectionResult connres = EHttpConnectionResult.Success;
				connres = tc.PrepareConnection(hi);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				#endregion

				#region Request

				StringCollection hr = new StringCollection();
				hr.Add(string.Format("POST {0} HTTP/1.0", hi.HostPage));
				hr.Add(string.Format("Host: {0}", hi.HostDomain));
				hr.Add(string.Format("User-Agent: {0}", "Lanvaria"));

				// The body carries the prefix and the licence serial.
				string tmpRequest = string.Format("domain={0}&reg={1}",
					Crypt.ToUrlEncodeUTF8(domain),
					Crypt.ToUrlEncodeUTF8(strreg));
				CHttpContent htc = new CHttpContent(Encoding.UTF8.GetBytes(tmpRequest));
				connres = tc.Sock_WriteHttpDataAsync(hi.iSockActive, hr, htc, 10000);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				#endregion

				#region Response

				CHttpContent hdr = new CHttpContent();
				connres = tc.Sock_ReadHttpDataAsync(hi.iSockActive, 10000, out hr, out hdr);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				if (!tc.CheckResultHttp(hr, TcpConnection.http_200OK))
				{
					return 0;
				}

				byte[] data = hdr.GetFirstBytes(1000);
				if (data == null)
				{
					return 0;
				}

				string strData = Encoding.UTF8.GetString(data);
		
                if(strData.ToLower() == "ok")
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
				#endregion
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
				return 0;
			}
			finally
			{
				if (hi.iSockActive != null && hi.iSockActive.Connected)
				{
					tc.SocketGracefulClosing1(hi.iSockActive);
				}	
			}
		}

		/// <summary>
		/// Runs on the worker thread started by txtDomain_Leave; the result code is marshalled to
		/// UpdateCheckError.
		/// </summary>
		private void CheckDomain(string domain)
		{
			int res = internal_CheckDomain(domain);
			BeginInvoke(new Lanvaria.Common.Utils.MethodInvokerInt(UpdateCheckError), res);
		}

        private void UpdateCheckError(int res)
        {
            // Message chosen per code; an unknown code leaves the old text.
            switch (res)
            {
                case 1:
                    lError.Text = "";
                    break;
                case 0:
                    lError.Text = m_TextError;
                    break;
                case 2:
                    lError.Text = m_TextBusy;
                    break;
            }

            // Code 1 hides the error line and keeps the address row at y 29/33. Any other code
            // shows it and moves the row down to 56/60 so the message at y 33 fits.
            switch (res)
            {
                case 1:
                    lError.Visible = false;
                    lAddrs.Top = 33;
                    txtIps.Top = 29;
                    break;

                default:
                    lError.Visible = true;
                    lAddrs.Top = 60;
                    txtIps.Top = 56;
                    break;
            }

            // Height follows the bottom of txtIps: 29+20=49 without an error, 56+20=76 with one.
            Height = txtIps.Bottom;
        }

		#endregion		

		#region Reg

		/// <summary>
		/// Signature for running CheckDomainAndReg on a worker thread with the prefix and
		/// addresses.
		/// </summary>
		private delegate void CheckRegEventHandler(string domain, string[] addrs);
		private void CheckDomainAndReg(string domain, string[] addrs)
		{
			// Runs on the thread started by SaveData; the check must pass before registration is
			// attempted.
			int res = internal_CheckDomain(domain);
			BeginInvoke(new RegEventHandler(UpdateCheckAndRegError), res, domain, addrs);
		}

		private delegate void RegEventHandler(int res, string domain, string[] addrs);
		/// <summary>
		/// Codes 0 and 2 warn and release SaveData through m_SaveEvent. Code 1 returns without
		/// setting the event, because UpdateRegError sets it once registration finishes.
		/// </summary>
		private void UpdateCheckAndRegError(int res, string domain, string[] addrs)
		{
			switch (res)
			{
				case 0:
					ClientStatic.Notify.ShowWarning(m_TextRegError);
					if (m_SaveEvent != null)
					{
						m_SaveEvent.Set();
					}
					break;
				case 1:
					RegisterDomain(domain, addrs);
					return;
				case 2:
					ClientStatic.Notify.ShowWarning(m_TextRegDenied);
					if (m_SaveEvent != null)
					{
						m_SaveEvent.Set();
					}
					break;
			}
		}

		/// <summary>
		/// Called from UpdateCheckAndRegError, so the registration request runs on the control's
		/// thread. UpdateRegError is queued with BeginInvoke and runs after the current message
		/// completes.
		/// </summary>
		private void RegisterDomain(string domain, string[] addrs)
		{
			int res = internal_RegisterDomain(domain, addrs);
			BeginInvoke(new RegEventHandler(UpdateRegError), res, domain, addrs);
		}

		/// <summary>
		/// Same request, reply handling and 0/1/2 codes as internal_CheckDomain. Here the
		/// addresses, serial, hardware key and prefix are packed into one JSON object sent as the
		/// single form field "data".
		/// </summary>
		private int internal_RegisterDomain(string domain, string[] addrs)
		{
			TcpConnection tc = new TcpConnection();
			CHttpConnectionInfo hi = new CHttpConnectionInfo();

			try
			{
				#region Prepare

				string strreg = "";
				string strkey = "";
				if (ClientStatic.CurrentLic != null &&  ClientStatic.CurrentLic.Registration != null)
				{
					strreg = ClientStatic.CurrentLic.Registration.Serial.ToString();
					strkey = ClientStatic.CurrentLic.CurrentHW.Substring(0, 24);
				}


				string st_WebService = "/action/weboktell/apisetdata/";
				hi.HostPage = st_WebService;
				hi.HostDomain = "www.vendor.example";
				hi.HostPort = 80;
				hi.Timeout = 10000;

				EHttpConnectionResult connres = EHttpConnectionResult.Success;
				connres = tc.PrepareConnection(hi);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				#endregion

				#region Request

				StringCollection hr = new StringCollection();
				hr.Add(string.Format("POST {0} HTTP/1.0", hi.HostPage));
				hr.Add(string.Format("Host: {0}", hi.HostDomain));
				hr.Add(string.Format("User-Agent: {0}", "Lanvaria"));

				Hashtable jsonData = new Hashtable();
				jsonData["ips"] = addrs;
				jsonData["reg"] = strreg;
				jsonData["key"] = strkey;
				jsonData["domain"] = domain;

				string tmpRequest = string.Format("data={0}",
					Crypt.ToUrlEncodeUTF8(ParserJSON.GetString(jsonData)));
				CHttpContent htc = new CHttpContent(Encoding.UTF8.GetBytes(tmpRequest));
				connres = tc.Sock_WriteHttpDataAsync(hi.iSockActive, hr, htc, 10000);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				#endregion

				#region Response

				CHttpContent hdr = new CHttpContent();
				connres = tc.Sock_ReadHttpDataAsync(hi.iSockActive, 10000, out hr, out hdr);
				if (connres != EHttpConnectionResult.Success)
				{
					return 0;
				}

				if (!tc.CheckResultHttp(hr, TcpConnection.http_200OK))
				{
					return 0;
				}

				byte[] data = hdr.GetFirstBytes(1000);
				if (data == null)
				{
					return 0;
				}

				string strData = Encoding.UTF8.GetString(data);

				if(strData.ToLower() == "ok")
				{
                    return 1;
				}
				else
				{
                    return 2;
				}
				#endregion
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
				return 0;
			}
			finally
			{
				if (hi.iSockActive != null && hi.iSockActive.Connected)
				{
					tc.SocketGracefulClosing1(hi.iSockActive);
				}	
			}
		}

		

		private void UpdateRegError(int res, string domain, string[] addrs)
		{
			// The finally block sets m_SaveEvent for every code and even if a branch throws, so
			// SaveData cannot stay waiting once this handler runs.
			try
			{
				switch (res)
				{
					case 0:
						ClientStatic.Notify.ShowWarning(m_TextRegError);
						break;
					case 1:
						ClientStatic.Notify.ShowInfo(string.Format(m_TextRegSuccess, domain));

						// Drops the validation colouring, since the typed prefix now equals the
						// saved one.
						txtDomain.BackColor = Color.White;
						txtDomain.ForeColor = m_ColorElementText;

						string format = ServiceSettings.s_WebClientAddressFormat;
						if (format == "")
						{
							format = "{0}.vendor.example";
						}

						m_CurrentUrl = string.Format(format, domain);

						// The addresses are copied into a new list, so m_CurrentIps matches what
						// was registered and the next SaveData sees no change. The addresses text
						// box is left as typed.
						ArrayList aa = new ArrayList();
						for (int i = 0; i < addrs.Length; i++)
						{
							aa.Add(addrs[i]);
						}

						m_CurrentIps = aa;
						break;
					case 2:
						ClientStatic.Notify.ShowWarning(m_TextRegDenied);
						break;
				}
			}
			finally
			{
				if (m_SaveEvent != null)
				{
					m_SaveEvent.Set();
				}
			}
		}

		#endregion

		#endregion Internals

		#region Operations

		/// <summary>
		/// Works on m_CurrentUrl, not on its argument. With format "{0}.abc", "Shop.ABC" ends with
		/// ".abc" ignoring case and yields "Shop"; an empty address or one with another ending
		/// yields "".
		/// </summary>
		private string ExtractDomain(string address)
		{
			string format = ServiceSettings.s_WebClientAddressFormat;
			if (format == "")
			{
				format = "{0}.vendor.example";
			}

			string end = format.Remove(0, format.IndexOf('}') + 1);
			string domain = "";

			if (m_CurrentUrl == "")
			{
				domain = "";
			}else if (m_CurrentUrl.ToLower().EndsWith(end.ToLower()))
			{
				domain = m_CurrentUrl.Substring(0, m_CurrentUrl.Length - end.Length);
			}else
			{
				domain = "";
			}

			return domain;
		}

		/// <summary>
		/// Spaces are removed, the text is split on comma, CR, LF, tab and semicolon, and empty
		/// pieces are dropped: "a, b;;c\r\n" gives a, b, c. The pieces are not validated as
		/// addresses.
		/// </summary>
		private ArrayList ExtractIps(string addrtext)
		{
			ArrayList ips = new ArrayList();

			addrtext = addrtext.Replace(" ", "");
			string[] addrs = addrtext.Split(new char[] {',', '\r', '\n', '\t', ';'});
			for(int i = 0; i < addrs.Length; i ++)
			{
				if (addrs[i].Length > 0)
				{
					ips.Add(addrs[i]);
				}
			}

			return ips;
			
		}

		/// <summary>
		/// Returns false without contacting the server when the box is empty, the prefix failed the
		/// regex, or nothing changed. Otherwise it waits for the check-and-register attempt and
		/// returns true whether or not registration succeeded.
		/// </summary>
		public bool SaveData()
		{
			string curdomain = ExtractDomain(m_CurrentUrl);
			string domain = txtDomain.Text;
			if (domain == "")
			{
				return false;
			}

			if (!m_TextCorrect)
			{
				return false;
			}

			ArrayList ips = ExtractIps(txtIps.Text);

			// Treated as unchanged only when the prefix matches exactly (case-sensitive here), the
			// counts are equal and every new entry is in the old set. Old [a,b] and new [b,a]
			// count as unchanged; old [a,b] and new [a,a] do too.
			if (domain == curdomain && m_CurrentIps.Count == ips.Count)
			{
				Hashtable ht = new Hashtable();
				for (int i = 0; i < m_CurrentIps.Count; i ++)
				{
					ht[(string)m_CurrentIps[i]] = true;
				}

                bool found = false;

                for (int i = 0; i < ips.Count; i++)
                {
                    if (!ht.Contains(ips[i]))
                    {
                        found = true;
                        break;
                    }
                }

				if (!found)
				{
					return false;
				}
			}

			if (m_SaveEvent == null)
			{
				// One event is reused for all saves; Reset makes each wait depend on the current
				// attempt only.
				m_SaveEvent = new ManualResetEvent(false);
			}

			m_SaveEvent.Reset();

			string[] a_ips = ips.ToArray(typeof(string)) as string[];
			CheckRegEventHandler reghandl = new CheckRegEventHandler(CheckDomainAndReg);
			ResourceCounter.StartThread(reghandl, new object[] {domain, a_ips});

			// The wait cursor is restored in finally even if waiting throws.
			Guid oldcursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				ClientStatic.WaitForEvent(m_SaveEvent);
			}
			finally
			{
				ClientStatic.CursorClear(oldcursor);
			}

			return true;
		}

		/// <summary>
		/// Setting the address refreshes the prefix box, forgets the last checked prefix so the
		/// next Leave checks again, and restores the no-error layout through UpdateCheckError(1).
		/// </summary>
		public string Url
		{
			get
			{
				return m_CurrentUrl;
			}
			set
			{
				m_CurrentUrl = value;
				UpdateAddress();
				m_LastCheckedDomain = "";
				UpdateCheckError(1);
			}
		}
        
        public ArrayList Ips
        {
        	get
        	{
        		return m_CurrentIps;
        	}
        	// Null becomes an empty list. Non-empty string entries are joined with ", ", and other
        	// entries stay in the list but are not shown.
        	set
        	{
        		m_CurrentIps = value;
        		if (m_CurrentIps == null)
        		{
        			m_CurrentIps = new ArrayList();
        		}
        		
        		StringBuilder sb = new StringBuilder();
        		for(int i = 0; i < m_CurrentIps.Count; i ++)
        		{
        			string p = m_CurrentIps[i] as string;
        			if (p != null && p != "")
        			{
	        			if (sb.Length > 0)
	        			{
	        				sb.Append(", ");
	        			}
	        			sb.Append(p);
        			}
        		}

				txtIps.Text = sb.ToString();
        	}
        }

		#endregion

		#region UI

		/// <summary>
		/// Resets the prefix from m_CurrentUrl and returns the layout to the no-error rows; both
		/// boxes are always enabled.
		/// </summary>
		private void UpdateEnableState()
		{
            bool enable = true;

			txtDomain.Text = ExtractDomain(m_CurrentUrl);

			lError.Visible = false;
            lAddrs.Top = 33;
            txtIps.Top = 29;
            Height = txtIps.Bottom;

            txtIps.Enabled = enable;
            txtDomain.Enabled = enable;
		}



		#endregion

		/// <summary>
		/// Same suffix test as ExtractDomain, but the result is written straight into txtDomain.
		/// </summary>
		private void UpdateAddress()
		{
			string format = ServiceSettings.s_WebClientAddressFormat;
			if (format == "")
			{
				format = "{0}.vendor.example";
			}
			string end = format.Remove(0, format.IndexOf('}') + 1);

			if (m_CurrentUrl == "")
			{
				txtDomain.Text = "";
			}else if (m_CurrentUrl.ToLower().EndsWith(end.ToLower()))
			{
				txtDomain.Text = m_CurrentUrl.Substring(0, m_CurrentUrl.Length - end.Length);
			}else
			{
				txtDomain.Text = "";
			}
		}

		#region Text Events

		/// <summary>
		/// Starts a background check only for a non-empty prefix that differs, ignoring case, from
		/// both the last checked prefix and the saved one. The regex is not consulted here.
		/// </summary>
		private void txtDomain_Leave(object sender, EventArgs e)
		{
			string domain = txtDomain.Text;
			if (domain == "")
			{
				return;
			}

			if (domain != "" && !domain.ToLower().Equals(m_LastCheckedDomain.ToLower())
				&& !domain.ToLower().Equals(ExtractDomain(m_CurrentUrl).ToLower()))
			{
				m_LastCheckedDomain = domain.ToLower();
				Lanvaria.Common.Utils.MethodInvokerString mis = new Lanvaria.Common.Utils.MethodInvokerString(CheckDomain);
				ResourceCounter.StartThread(mis, new object[] {domain});
			}
		}

		/// <summary>
		/// An empty or unchanged prefix gets the neutral colours and counts as correct; SaveData
		/// still rejects the empty one separately. Any other text is coloured by the regex result,
		/// which also sets m_TextCorrect.
		/// </summary>
		private void txtDomain_EditValueChanged(object sender, System.EventArgs e)
		{
			string domain = txtDomain.Text;
            if (domain == "" || domain.ToLower() == ExtractDomain(m_CurrentUrl).ToLower())
			{
				txtDomain.BackColor = m_ElementBackColor;
				txtDomain.ForeColor = m_ColorElementText;
				m_TextCorrect = true;
			}
			else
			{
				if (m_DomainRegex.IsMatch(domain))
				{
					txtDomain.BackColor = ClientColors.c_CorrectBackground;
					txtDomain.ForeColor = Color.Black;
					m_TextCorrect = true;
				}else
				{
					txtDomain.BackColor = ClientColors.c_IncorrectBackground;
					txtDomain.ForeColor = Color.Black;
					m_TextCorrect = false;
				}
			}
		}


		#endregion

		#region ISettingItem Members

		public event Lanvaria.Common.Utils.MethodInvokerBool WebClientEnabledChanged;

		public event MethodInvoker OnModified;

		/// <summary>
		/// Kept so txtDomain_EditValueChanged can restore the neutral background.
		/// </summary>
		private Color m_ElementBackColor = Color.White;

		public Color ColorElementBack
		{
			set
			{
				m_ElementBackColor = value;

				txtDomain.BackColor = value;
				txtIps.BackColor = value;
			}
		}

		private Color m_LabelColor = Color.Gray;

		public Color ColorLabelText
		{
			set
			{
				m_LabelColor = value;

				lAddr.ForeColor = value;
				lAddrs.ForeColor = value;
				lDomain.ForeColor = value;
			}
		}

		public Color ColorElementDisabledBack
		{
			set
			{
				txtDomain.DisabledBackColor = value;
				txtIps.DisabledBackColor = value;
			}
		}

		public Control MainControl
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Routes through Url, so setting a value refreshes the box and clears the error; a
		/// non-string value fails the cast.
		/// </summary>
		public object Value
		{
			get
			{
				return m_CurrentUrl;
			}
			set
			{
				Url = (string)value;
			}
		}

		public Color ColorBack
		{
			set
			{
				BackColor = value;
			}
		}

		/// <summary>
		/// Always reports true; setting it ignores the value and only reruns UpdateEnableState.
		/// </summary>
		public bool Checked
		{
			get
			{
				return true;
			}
			set
			{
				UpdateEnableState();
			}
		}

		public Color ColorElementBorder
		{
			set
			{
				txtDomain.BorderColor = value;
				txtDomain.DisabledBorderColor = value;
				txtIps.BorderColor = value; 
				txtIps.DisabledBorderColor = value;
			}
		}

		/// <summary>
		/// Kept so the neutral and post-registration states can restore the configured text colour.
		/// </summary>
		Color m_ColorElementText = Color.Black;

		public Color ColorElementText
		{
			set
			{
				m_ColorElementText = value;
				txtDomain.ForeColor = value;
				txtDomain.DisabledForeColor = value;
				txtIps.ForeColor = value;
			}
		}

		#endregion
	}
}
