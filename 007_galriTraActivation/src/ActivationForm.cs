using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Tcp;
using galriTra.Activation.Components;
using galriTra.Activation.Controls;
using EHttpConnectionResult = Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult;

namespace galriTra.Activation
{
	/// <summary>
	/// Окно активации: мастер, проводящий пользователя по страницам L01-L13 и выполняющий запрос к
	/// серверу активаций. Результат ShowDialog: OK - активация проведена, Cancel - отказ.
	/// Адрес сервера активаций берётся из настроек ActivationServerDomain, ActivationServerPort и
	/// ActivationServerPage.
	/// </summary>
	public class ActivationForm : Form
	{
		private Panel pnlHeader;
		private OLabel lblHeader;
		private Panel pnlPage;
		private Panel pnlButtons;
		private OBevel bvlButtons;
		private OButton btnBack;
		private OButton btnNext;
		private OButton btnCancel;
		private System.ComponentModel.Container components = null;

		private L01_Product l01;
		private L02_AttachMode l02;
		private L03_OperationMode l03;
		private L04_ActivationMode l04;
		private L05_AutoFields l05;
		private L06_AutoConnectionMode l06;
		private L07_AutoWait l07;
		private L08_AutoInetErr l08;
		private L09_AutoSrvErr l09;
		private L10_ManualFields l10;
		private L11_ManualError l11;
		private L12_Exception l12;
		private L13_Success l13;

		private string m_LangPref = "activation.label.form.";

		private EAMode m_Mode = EAMode.None;
		/// <summary>
		/// Pages passed on the way here, for the Back button. The wait page is never kept.
		/// </summary>
		private Stack<EAMode> m_History = new Stack<EAMode>();
		private Dictionary<EAMode, UserControl> m_Pages = new Dictionary<EAMode, UserControl>();
		private Dictionary<EAMode, bool> m_CanProceed = new Dictionary<EAMode, bool>();

		private AProductInfo m_Product;
		private ARegInfo m_RegInfo = new ARegInfo();
		private AInetConnection m_Connection = new AInetConnection();
		private AAsyncStateObject m_LastRequest;

		public ActivationForm()
		{
			InitializeComponent();
			CreatePages();
			SetLanguage();

			lblHeader.Font = CGraphicA.GetFont("Tahoma", 10, FontStyle.Bold);
			pnlHeader.BackColor = CGraphicA.ColorMain;
			lblHeader.ForeColor = Color.White;
			bvlButtons.LineColor = Color.LightGray;

			l01.SubProductsInfo = GetProducts();
			// L03's own first text describes a renewal, so the renewal is the choice it opens with.
			l03.SelectedOperationMode = 2;
			ShowPage(EAMode.L01_Product);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pnlHeader = new Panel();
			this.lblHeader = new OLabel();
			this.pnlPage = new Panel();
			this.pnlButtons = new Panel();
			this.bvlButtons = new OBevel();
			this.btnBack = new OButton();
			this.btnNext = new OButton();
			this.btnCancel = new OButton();
			this.pnlHeader.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();

			this.pnlHeader.Dock = DockStyle.Top;
			this.pnlHeader.Height = 48;
			this.pnlHeader.Name = "pnlHeader";
			this.pnlHeader.Controls.Add(this.lblHeader);

			this.lblHeader.Location = new Point(16, 14);
			this.lblHeader.Size = new Size(496, 20);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Text = "#Активация";

			this.pnlPage.Dock = DockStyle.Fill;
			this.pnlPage.BackColor = Color.White;
			this.pnlPage.Name = "pnlPage";

			this.pnlButtons.Dock = DockStyle.Bottom;
			this.pnlButtons.Height = 48;
			this.pnlButtons.BackColor = Color.White;
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Controls.Add(this.bvlButtons);
			this.pnlButtons.Controls.Add(this.btnBack);
			this.pnlButtons.Controls.Add(this.btnNext);
			this.pnlButtons.Controls.Add(this.btnCancel);

			this.bvlButtons.BevelType = EBevelType.LineTop;
			this.bvlButtons.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			this.bvlButtons.LineMargin = 0;
			this.bvlButtons.Location = new Point(8, 0);
			this.bvlButtons.Size = new Size(512, 8);
			this.bvlButtons.Name = "bvlButtons";

			int x = 208;
			foreach (OButton b in new OButton[] { btnBack, btnNext, btnCancel })
			{
				b.BorderColor = Color.Gray;
				b.Color1 = Color.FromArgb(255, 255, 255);
				b.Color2 = Color.FromArgb(232, 236, 239);
				b.HoverColor1 = Color.FromArgb(255, 255, 238);
				b.HoverColor2 = Color.FromArgb(233, 237, 223);
				b.ForeColor = Color.FromArgb(56, 52, 49);
				b.Location = new Point(x, 14);
				b.Size = new Size(96, 24);
				x += 104;
			}
			this.btnBack.Name = "btnBack";
			this.btnBack.TabIndex = 1;
			this.btnBack.Text = "#< Назад";
			this.btnBack.Click += new EventHandler(btnBack_Click);
			this.btnNext.Name = "btnNext";
			this.btnNext.TabIndex = 2;
			this.btnNext.Text = "#Далее >";
			this.btnNext.Click += new EventHandler(btnNext_Click);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "#Отмена";
			this.btnCancel.Click += new EventHandler(btnCancel_Click);

			this.ClientSize = new Size(528, 528);
			this.Controls.Add(this.pnlPage);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlHeader);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ActivationForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "#Активация";
			this.pnlHeader.ResumeLayout(false);
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			this.Text = Lang.Get(m_LangPref + "caption", "Активация");
			lblHeader.Text = Lang.Get(m_LangPref + "header", "Мастер активации");
			btnBack.Text = Lang.Get(m_LangPref + "back", "< Назад");
			btnNext.Text = Lang.Get(m_LangPref + "next", "Далее >");
			btnCancel.Text = Lang.Get(m_LangPref + "cancel", "Отмена");
		}

		private void CreatePages()
		{
			l01 = new L01_Product();
			l02 = new L02_AttachMode();
			l03 = new L03_OperationMode();
			l04 = new L04_ActivationMode();
			l05 = new L05_AutoFields();
			l06 = new L06_AutoConnectionMode();
			l07 = new L07_AutoWait();
			l08 = new L08_AutoInetErr();
			l09 = new L09_AutoSrvErr();
			l10 = new L10_ManualFields();
			l11 = new L11_ManualError();
			l12 = new L12_Exception();
			l13 = new L13_Success();
			AddPage(EAMode.L01_Product, l01, false);
			AddPage(EAMode.L02_AttachMode, l02, false);
			AddPage(EAMode.L03_OperationMode, l03, true);
			AddPage(EAMode.L04_ActivationMode, l04, true);
			AddPage(EAMode.L05_AutoFields, l05, false);
			AddPage(EAMode.L06_AutoConnectionMode, l06, true);
			AddPage(EAMode.L07_AutoWait, l07, false);
			AddPage(EAMode.L08_AutoInetError, l08, false);
			AddPage(EAMode.L09_AutoSrvError, l09, false);
			AddPage(EAMode.L10_ManualFields, l10, false);
			AddPage(EAMode.L11_ManualError, l11, false);
			AddPage(EAMode.L12_Exception, l12, false);
			AddPage(EAMode.L13_Success, l13, true);

			l01.OnTypeSelected += new EventHandler(Page_CanProceed);
			l02.OnTypeSelected += new EventHandler(Page_CanProceed);
			l02.OnDongleRefresh += new CheckDongleInvoker(CheckDongle);
			l02.OnLinkClicked += new LinkClickInvoker(Statics.BrowseWeb);
			l04.OnTypeSelected += new EventHandler(Page_CanProceed);
			l05.OnFilled += new EventHandler(Page_CanProceed);
			l06.OnFilled += new EventHandler(Page_CanProceed);
			l08.OnLinkClicked += new LinkClickInvoker(Statics.BrowseWeb);
			l08.OnManualMode += new MethodInvoker(GoManual);
			l09.OnLinkClicked += new LinkClickInvoker(Statics.BrowseWeb);
			l09.OnManualMode += new MethodInvoker(GoManual);
			l10.OnFilled += new EventHandler(Page_CanProceed);
			l10.OnCheckFile += new CheckFileInvoker(CheckLicenseFile);
			l10.OnLinkClicked += new LinkClickInvoker(Statics.BrowseWeb);
			l13.OnManualMode += new MethodInvoker(GoManual);
		}

		private void AddPage(EAMode mode, UserControl page, bool canproceed)
		{
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			pnlPage.Controls.Add(page);
			m_Pages[mode] = page;
			m_CanProceed[mode] = canproceed;
		}

		/// <summary>
		/// Рабочий каталог клиента
		/// </summary>
		public void SetWorkDir(string workdir)
		{
			Statics.WorkDir = workdir;
		}

		/// <summary>
		/// Текущая страница мастера
		/// </summary>
		public EAMode Mode
		{
			get { return m_Mode; }
		}

		/// <summary>
		/// Последний запрос к серверу активаций
		/// </summary>
		public AAsyncStateObject LastRequest
		{
			get { return m_LastRequest; }
		}

		/// <summary>
		/// The licensing variants of the installed product, from its product code (settings
		/// ProductCode, 101 when not set).
		/// </summary>
		private AProductInfo[] GetProducts()
		{
			int productcode = Utils.IsNullInt(LanvariaApp.AppSettings["ProductCode"], 101);
			int producttype = 1;
			string productname = LanvariaApp.AppSettings["ProductName"];
			ProductUtil.GetProductClientDefault(ref productcode, ref producttype, ref productname);
			List<CProductInfo> list = new List<CProductInfo>();
			ProductUtil.GetProductInfo(productcode, productname, "", list, null);
			AProductInfo[] res = new AProductInfo[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				res[i] = new AProductInfo(list[i], productname);
			}
			return res;
		}

		private void ShowPage(EAMode mode)
		{
			m_Mode = mode;
			foreach (KeyValuePair<EAMode, UserControl> kv in m_Pages)
			{
				kv.Value.Visible = kv.Key == mode;
			}
			bool waiting = mode == EAMode.L07_AutoWait;
			btnBack.Enabled = !waiting && m_History.Count > 0 && mode != EAMode.L13_Success;
			btnNext.Enabled = m_CanProceed[mode];
			btnNext.Text = mode == EAMode.L13_Success ? Lang.Get(m_LangPref + "finish", "Готово") : Lang.Get(m_LangPref + "next", "Далее >");
			btnCancel.Enabled = !waiting;
		}

		private void Page_CanProceed(object sender, EventArgs e)
		{
			EventArgsCanProceed ea = e as EventArgsCanProceed;
			foreach (KeyValuePair<EAMode, UserControl> kv in m_Pages)
			{
				if (kv.Value == sender)
				{
					m_CanProceed[kv.Key] = ea != null && ea.CanProceed;
					if (kv.Key == m_Mode)
						btnNext.Enabled = m_CanProceed[kv.Key];
				}
			}
		}

		private void GoTo(EAMode mode)
		{
			if (m_Mode != EAMode.L07_AutoWait)
				m_History.Push(m_Mode);
			ShowPage(mode);
		}

		/// <summary>
		/// Следующая страница, как по кнопке «Далее»
		/// </summary>
		public void GoNext()
		{
			if (!m_CanProceed[m_Mode]) return;
			switch (m_Mode)
			{
				case EAMode.L01_Product:
					m_Product = l01.SelectedProduct;
					// L02 forgets its binding when given a product, so only a changed product is
					// handed on, and the binding must be chosen again.
					if (l02.ActivatedProductInfo != m_Product)
					{
						l02.ActivatedProductInfo = m_Product;
						m_CanProceed[EAMode.L02_AttachMode] = false;
					}
					GoTo(EAMode.L02_AttachMode);
					break;
				case EAMode.L02_AttachMode:
					GoTo(EAMode.L03_OperationMode);
					break;
				case EAMode.L03_OperationMode:
					l04.ActivatedProductInfo = m_Product;
					GoTo(EAMode.L04_ActivationMode);
					break;
				case EAMode.L04_ActivationMode:
					if (l04.SelectedActivationType == EAActivationType.Manual)
					{
						GoTo(EAMode.L10_ManualFields);
					}
					else if (l03.SelectedOperationMode == 2)
					{
						// A renewal needs no registration data: the current registration is renewed.
						GoTo(EAMode.L06_AutoConnectionMode);
					}
					else
					{
						l05.ActivatedProductInfo = m_Product;
						l05.SelectedRegInfo = m_RegInfo;
						GoTo(EAMode.L05_AutoFields);
					}
					break;
				case EAMode.L05_AutoFields:
					m_RegInfo = l05.SelectedRegInfo;
					GoTo(EAMode.L06_AutoConnectionMode);
					break;
				case EAMode.L06_AutoConnectionMode:
					m_Connection = l06.SelectedConnection;
					GoTo(EAMode.L07_AutoWait);
					StartRequest();
					break;
				case EAMode.L10_ManualFields:
					if (l10.CheckResult == "")
					{
						l13.SetInfo(Lang.Get(m_LangPref + "manualsuccess", "Файл лицензии принят."));
						GoTo(EAMode.L13_Success);
					}
					else
					{
						l11.SetReason(l10.CheckResult);
						GoTo(EAMode.L11_ManualError);
					}
					break;
				case EAMode.L13_Success:
					DialogResult = DialogResult.OK;
					Close();
					break;
			}
		}

		/// <summary>
		/// Предыдущая страница, как по кнопке «Назад»
		/// </summary>
		public void GoBack()
		{
			if (m_History.Count == 0 || m_Mode == EAMode.L07_AutoWait) return;
			ShowPage(m_History.Pop());
		}

		private void GoManual()
		{
			GoTo(EAMode.L10_ManualFields);
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			GoNext();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			GoBack();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// The USB dongle sits at the computer of the server part, which reads it; this window has
		/// no dongle reader, so it finds none.
		/// </summary>
		private int CheckDongle()
		{
			return 0;
		}

		#region Запрос к серверу активаций

		/// <summary>
		/// Builds the request from the pages and runs it on a pool thread; the answer is shown on
		/// the window's thread by ShowResult.
		/// </summary>
		private void StartRequest()
		{
			AAsyncStateObject asObj = new AAsyncStateObject();
			asObj.Connection = m_Connection;
			asObj.Query["_operationmode"] = l03.SelectedOperationMode.ToString();
			asObj.Query["_productcode"] = m_Product.Code.ToString();
			asObj.Query["_producttype"] = m_Product.Type.ToString();
			asObj.Query["_hwmode"] = ((int)l02.SelectedRegType).ToString();
			asObj.Query["_dongle"] = l02.SelectedDongleId9.ToString();
			if (l03.SelectedOperationMode != 2)
			{
				if (m_Product.Type == 1 || m_Product.Type == 3)
				{
					asObj.Query["_reg"] = m_RegInfo.RegNum;
					asObj.Query["_password"] = m_RegInfo.RegPassword;
				}
				if (m_Product.Type == 2 || m_Product.Type == 3)
				{
					asObj.Query["_companyname"] = m_RegInfo.Name;
					asObj.Query["_companycity"] = m_RegInfo.City;
					asObj.Query["_companyphone"] = m_RegInfo.Phone;
					asObj.Query["_companyemail"] = m_RegInfo.Email;
				}
			}
			m_LastRequest = asObj;
			ConnectAServerInvoker invoker = new ConnectAServerInvoker(ConnectAServer);
			invoker.BeginInvoke(asObj, new AsyncCallback(ConnectAServer_Done), invoker);
		}

		private void ConnectAServer_Done(IAsyncResult ar)
		{
			((ConnectAServerInvoker)ar.AsyncState).EndInvoke(ar);
			AAsyncStateObject asObj = m_LastRequest;
			if (!IsDisposed)
				BeginInvoke(new MethodInvoker(delegate { ShowResult(asObj); }));
		}

		private void ShowResult(AAsyncStateObject asObj)
		{
			if (asObj.Error != null)
			{
				l12.SetException(asObj.Error);
				GoTo(EAMode.L12_Exception);
			}
			else if (asObj.Result.TotalSuccess)
			{
				l13.SetInfo(asObj.Result.License);
				GoTo(EAMode.L13_Success);
			}
			else if (asObj.Result.resLanvaria == EHttpConnectionResult.Success)
			{
				l09.SetReason(asObj.Result);
				GoTo(EAMode.L09_AutoSrvError);
			}
			else
			{
				l08.SetReason(asObj.Result, asObj.Connection);
				GoTo(EAMode.L08_AutoInetError);
			}
		}

		/// <summary>
		/// Выполнить запрос к серверу активаций (ConnectAServerInvoker)
		/// </summary>
		public static void ConnectAServer(AAsyncStateObject asObj)
		{
			try
			{
				asObj.Result = TryConnectAServer(asObj.Query, asObj.Connection);
			}
			catch (Exception e)
			{
				asObj.Error = e;
			}
		}

		/// <summary>
		/// Posts the query to the activation server. When the server cannot be reached, a check of
		/// an ordinary web site (setting InetCheckDomain) tells a missing internet connection
		/// from an unreachable activation server.
		/// </summary>
		private static CAServerConnectInfo TryConnectAServer(Hashtable query, AInetConnection connection)
		{
			CAServerConnectInfo nret = new CAServerConnectInfo();
			StringBuilder sb = new StringBuilder();
			sb.Append("_dt=" + ToUrlB64(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")));
			foreach (DictionaryEntry de in query)
			{
				sb.Append("&" + de.Key + "=" + ToUrlB64(de.Value.ToString()));
			}
			byte[] content = Encoding.UTF8.GetBytes(sb.ToString());

			CHttpConnectionInfo conn = new CHttpConnectionInfo();
			if (connection != null && connection.ProxyMode != EInetProxyType.NoProxy)
			{
				conn.ProxyMode = (CHttpConnectionInfo.EProxyMode)(int)connection.GetProxyMode();
				conn.ProxyDomain = connection.ProxyAddress;
				conn.ProxyPort = (ushort)connection.ProxyPort;
				conn.ProxyLogin = connection.ProxyUseAuth ? connection.ProxyLogin : "";
				conn.ProxyPass = connection.ProxyUseAuth ? connection.ProxyPassword : "";
			}
			conn.HostDomain = GetSetting("ActivationServerDomain", "activate.vendor.example");
			conn.HostPort = (ushort)Utils.IsNullInt(LanvariaApp.AppSettings["ActivationServerPort"], 80);
			conn.HostPage = GetSetting("ActivationServerPage", "/gate");

			byte[] response;
			nret.resLanvaria = HttpExchange(conn, "POST", content, out response);
			nret.resLanvariaStr = GetConnectionText(nret.resLanvaria);
			if (nret.resLanvaria != EHttpConnectionResult.Success)
			{
				CHttpConnectionInfo check = conn.GetClone();
				check.HostDomain = GetSetting("InetCheckDomain", "www.google.com");
				check.HostPort = 80;
				check.HostPage = "/";
				byte[] dummy;
				nret.resGoogle = HttpExchange(check, "GET", null, out dummy);
				nret.resGoogleStr = GetConnectionText(nret.resGoogle);
				return nret;
			}
			nret.resGoogle = EHttpConnectionResult.Success;
			nret.Content = response;

			string responseStr = Encoding.UTF8.GetString(response);
			if (responseStr.StartsWith("_error"))
			{
				// "_error&_errorcode=<code>&_..." - the server refused, with its reason code.
				string errstr = "_errorcode=";
				int pos = responseStr.IndexOf(errstr);
				string code = pos < 0 ? "" : responseStr.Substring(pos + errstr.Length);
				pos = code.IndexOf("&");
				if (pos >= 0) code = code.Substring(0, pos);
				int id = Utils.IsNullInt(FromUrlB64(code), (int)EActivationServerError.ServerError);
				nret.srvError = (EActivationServerError)id;
				nret.srvErrorStr = GetServerErrorText(nret.srvError);
			}
			else if (responseStr.StartsWith("ERROR"))
			{
				nret.srvError = EActivationServerError.GateError;
				nret.srvErrorStr = GetServerErrorText(nret.srvError) + ": " + (responseStr.Length > 100 ? responseStr.Substring(0, 50) + "..." : responseStr);
			}
			else
			{
				string err = CheckLicenseFile(response);
				if (err == "")
				{
					nret.srvError = EActivationServerError.Success;
					nret.IsUnpacked = true;
					nret.TotalSuccess = true;
					nret.License = Lang.Get("activation.label.form.autosuccess", "Лицензия получена.");
				}
				else
				{
					nret.srvError = EActivationServerError.ResultError;
					nret.srvErrorStr = GetServerErrorText(nret.srvError) + ": " + err;
				}
			}
			return nret;
		}

		/// <summary>
		/// One HTTP exchange through lanvaria.Tcp.TcpConnection (directly or through the proxy of
		/// conn). Success only for a "200" answer.
		/// </summary>
		private static EHttpConnectionResult HttpExchange(CHttpConnectionInfo conn, string method, byte[] content, out byte[] response)
		{
			response = new byte[0];
			TcpConnection tcp = new TcpConnection();
			EHttpConnectionResult ret = tcp.PrepareConnection(conn);
			if (ret != EHttpConnectionResult.Success)
				return ret;
			ISocketLike sock = conn.iSockActive;
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("{0} {1} HTTP/1.0\r\n", method, conn.HostPage);
				sb.AppendFormat("Host: {0}\r\n", conn.HostDomain);
				sb.Append("User-Agent: Lanvaria\r\n");
				if (content != null)
				{
					sb.Append("Content-Type: application/x-www-form-urlencoded\r\n");
					sb.AppendFormat("Content-Length: {0}\r\n", content.Length);
				}
				sb.Append("\r\n");
				byte[] head = Encoding.ASCII.GetBytes(sb.ToString());
				try
				{
					sock.Send(head);
					if (content != null)
						sock.Send(content);
				}
				catch (Exception)
				{
					return EHttpConnectionResult.SendError;
				}
				StringCollection headers;
				CHttpContent body;
				ret = tcp.Sock_ReadHttpDataAsync(sock, conn.Timeout, out headers, out body);
				if (ret != EHttpConnectionResult.Success)
					return ret;
				if (body != null)
					response = body.ContentBytes ?? new byte[0];
				string[] status = headers.Count > 0 ? headers[0].Split(' ') : new string[0];
				if (status.Length < 2 || status[1] != "200")
					return EHttpConnectionResult.HostResponseError;
				return EHttpConnectionResult.Success;
			}
			finally
			{
				tcp.SocketClosing(sock);
			}
		}

		/// <summary>
		/// Проверить файл лицензии. Пустая строка - файл принят, иначе причина отказа.
		/// </summary>
		private static string CheckLicenseFile(byte[] bytes)
		{
			ELRes res;
			try
			{
				LXmlFile lf = new LXmlFile();
				res = lf.LoadFromArray(bytes, "", "");
			}
			catch (Exception)
			{
				res = ELRes.ErrorFile;
			}
			if (res == ELRes.Success)
				return "";
			return Lang.Get("activation.lres." + res.ToString(), "Файл лицензии повреждён или не подходит") + " (" + res.ToString() + ")";
		}

		private static string GetSetting(string key, string def)
		{
			string val = LanvariaApp.AppSettings[key];
			return string.IsNullOrEmpty(val) ? def : val;
		}

		private static string GetConnectionText(EHttpConnectionResult res)
		{
			return Lang.Get("activation.connection." + res.ToString(), "Ошибка соединения") + " (" + res.ToString() + ")";
		}

		private static string GetServerErrorText(EActivationServerError err)
		{
			return Lang.Get("activation.srverror." + err.ToString(), "Сервер активаций отказал в активации") + " (" + err.ToString() + ", " + (int)err + ")";
		}

		/// <summary>
		/// base64url without padding, of the UTF-8 bytes of the value
		/// </summary>
		private static string ToUrlB64(string value)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private static string FromUrlB64(string value)
		{
			try
			{
				string s = value.Replace('-', '+').Replace('_', '/');
				s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
				return Encoding.UTF8.GetString(Convert.FromBase64String(s));
			}
			catch (FormatException)
			{
				return "";
			}
		}

		#endregion
	}
}
