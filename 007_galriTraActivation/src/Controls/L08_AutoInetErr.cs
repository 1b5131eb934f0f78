/*
 * Shows the page for an automatic activation that failed for lack of a connection: three labels
 * hold a header, a reason line and an HTML list of possible causes. The constructor builds the
 * layout, loads the localized header and wires the info label's link clicks to lblInfo_LinkClick.
 * A caller then passes connection results to SetReason, which picks the reason text and the cause
 * list. lblInfo_LinkClick turns a clicked href into either an OnManualMode notification or an
 * OnLinkClicked call with a normalized address, and both events live in delegate fields updated
 * without locks.
 */
namespace galriTra.Activation.Controls {
	public class L08_AutoInetErr : System.Windows.Forms.UserControl {
		private galriTra.Activation.Components.LinkClickInvoker m_LinkClicked;
		private System.Windows.Forms.MethodInvoker m_ManualMode;
		private galriTra.Activation.Components.OLabelHtml lblInfo;
		private galriTra.Activation.Components.OLabel lblH1;
		private galriTra.Activation.Components.OLabel lblReason;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Each accessor reads the current delegate, builds a new combined one and swaps it in with
		/// CompareExchange only if the field still holds what was read. If another thread changed
		/// the field meanwhile, the loop retries with the newer value, so no subscription is lost.
		/// </summary>
		public event galriTra.Activation.Components.LinkClickInvoker OnLinkClicked {
			add {
				galriTra.Activation.Components.LinkClickInvoker c = m_LinkClicked;
				galriTra.Activation.Components.LinkClickInvoker e;
				do {
					e = c;
					galriTra.Activation.Components.LinkClickInvoker g = (galriTra.Activation.Components.LinkClickInvoker)(object)System.Delegate.Combine(e, value);
					c = System.Threading.Interlocked.CompareExchange<galriTra.Activation.Components.LinkClickInvoker> (ref m_LinkClicked, g, e);
				} while ((object)c != (object)e);
			}
			// Same retry loop as add; Delegate.Remove yields null once the last handler is taken
			// off, which the link handler checks before invoking.
			remove {
				galriTra.Activation.Components.LinkClickInvoker c = m_LinkClicked;
				galriTra.Activation.Components.LinkClickInvoker e;
				do {
					e = c;
					galriTra.Activation.Components.LinkClickInvoker g = (galriTra.Activation.Components.LinkClickInvoker)(object)System.Delegate.Remove(e, value);
					c = System.Threading.Interlocked.CompareExchange<galriTra.Activation.Components.LinkClickInvoker> (ref m_LinkClicked, g, e);
				} while ((object)c != (object)e);
			}
		}
		/// <summary>
		/// Raised instead of OnLinkClicked when the clicked link is the manual-activation one; it
		/// uses the same lock-free add and remove loop.
		/// </summary>
		public event System.Windows.Forms.MethodInvoker OnManualMode {
			add {
				System.Windows.Forms.MethodInvoker c = m_ManualMode;
				System.Windows.Forms.MethodInvoker e;
				do {
					e = c;
					System.Windows.Forms.MethodInvoker g = (System.Windows.Forms.MethodInvoker)(object)System.Delegate.Combine(e, value);
					c = System.Threading.Interlocked.CompareExchange<System.Windows.Forms.MethodInvoker> (ref m_ManualMode, g, e);
				} while ((object)c != (object)e);
			}
			remove {
				System.Windows.Forms.MethodInvoker c = m_ManualMode;
				System.Windows.Forms.MethodInvoker e;
				do {
					e = c;
					System.Windows.Forms.MethodInvoker g = (System.Windows.Forms.MethodInvoker)(object)System.Delegate.Remove(e, value);
					c = System.Threading.Interlocked.CompareExchange<System.Windows.Forms.MethodInvoker> (ref m_ManualMode, g, e);
				} while ((object)c != (object)e);
			}
		}
		/// <summary>
		/// Prefix for every localization key of this page; for example "header" becomes
		/// "activation.label.l08.header".
		/// </summary>
		private string m_LangPref = "activation.label.l08.";
		/// <summary>
		/// InitializeComponent must run first, because SetLanguage and the font and colour lines
		/// write to labels it creates. The fonts and the Blue link colour set here replace the ones
		/// set in InitializeComponent.
		/// </summary>
		public L08_AutoInetErr() {
			this.InitializeComponent();
			this.SetLanguage();
			lblH1.Font = CGraphicA.GetFont("Tahoma", 9f, System.Drawing.FontStyle.Bold);
			lblReason.Font = CGraphicA.GetFont(8.25f);
			lblInfo.Font = CGraphicA.GetFont(8.25f);
			// Without this subscription, clicks in lblInfo raise neither event of this control.
			lblInfo.LinkClick += new galriTra.Activation.Components.OLabelHtml.LinkClickHandler(lblInfo_LinkClick);
			lblInfo.LinkColor = System.Drawing.Color.Blue;
			lblH1.ForeColor = System.Drawing.Color.Black;
			lblReason.ForeColor = System.Drawing.Color.Black;
			lblInfo.ForeColor = System.Drawing.Color.Black;
		}
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds the three labels at fixed positions inside a 528 by 432 control, with layout
		/// suspended so the settings apply in one pass. The texts marked with # are design-time
		/// values that SetLanguage and SetReason overwrite.
		/// </summary>
		private void InitializeComponent() {
			lblInfo = new galriTra.Activation.Components.OLabelHtml();
			lblH1 = new galriTra.Activation.Components.OLabel();
			lblReason = new galriTra.Activation.Components.OLabel();
			base.SuspendLayout();
			lblInfo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			lblInfo.AutoHeight = false;
			lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			lblInfo.LinkColor = System.Drawing.Color.DarkBlue;
			lblInfo.Location = new System.Drawing.Point(8, 136);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new System.Drawing.Size(496, 224);
			lblInfo.TabIndex = 9;
			lblInfo.TabStop = false;
			lblInfo.Text = "#Активация Lanvaria не произведена:";
			lblH1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			lblH1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			lblH1.Location = new System.Drawing.Point(8, 24);
			lblH1.Name = "lblH1";
			lblH1.Size = new System.Drawing.Size(496, 23);
			lblH1.TabIndex = 7;
			lblH1.Text = "#Активация в ручном режиме";
			lblReason.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			lblReason.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			lblReason.Location = new System.Drawing.Point(8, 56);
			lblReason.Name = "lblReason";
			lblReason.Size = new System.Drawing.Size(496, 48);
			lblReason.TabIndex = 7;
			lblReason.Text = "#Отсутствует доступ к интернету";
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(lblInfo);
			this.Controls.Add(lblH1);
			this.Controls.Add(lblReason);
			this.Name = "L08_AutoInetErr";
			this.Size = new System.Drawing.Size(528, 432);
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Fills only the header; the reason and info labels keep their design-time texts until
		/// SetReason is called.
		/// </summary>
		private void SetLanguage() {
			string defaultValue = "Активация в автоматическом режиме";
			lblH1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", defaultValue);
		}
		/// <summary>
		/// There are three cases. If result is null there are no connection details, so a generic
		/// internet message is shown. If resGoogle is not Success, the general internet check
		/// failed and its text goes into the reason. Otherwise the internet works and only the
		/// activation server failed, which is reported with resLanvariaStr. A null info is treated
		/// as NoProxy.
		/// </summary>
		public void SetReason(lanvaria.Objects.CAServerConnectInfo result, galriTra.Activation.Components.AInetConnection info) {
			// lblReason gets plain text while lblInfo gets HTML: causes are joined with <br>, and
			// the closing action text carries an anchor with href "manual", which
			// lblInfo_LinkClick routes to OnManualMode.
			string str = "";
			if (result == null) {
				str = "Отсутствует доступ к интернету.";
				str = lanvaria.Objects.Lang.Get(m_LangPref + "reasoninetsimple", str);
				lblReason.Text = str;
				string reasons = lanvaria.Objects.Lang.Get(m_LangPref + "possiblereasons", "Возможные причины:");
				reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iNoConnection", "Отсутствует соединение с интернетом.");
				reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iFirewall", "Брандмауэр (firewall) закрывает доступ к интернету.");
				// With no proxy in use, one proxy hint is added, giving three causes; any other
				// proxy mode adds four proxy hints instead, giving six.
				if (info == null || info.ProxyMode == galriTra.Activation.Components.EInetProxyType.NoProxy) {
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iNoProxy", "Не указан прокси-сервер в случае его использования.");
				} else{
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyAddress", "Неверно указан адрес прокси-сервера.");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyPort", "Неверно указан порт прокси-сервера.");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyAuth", "Неверно указаны авторизационные данные прокси-сервера.");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iProxyUnreach", "Прокси-сервер недоступен.");
				}
				// The three leading <br> tags leave space between the cause list and the action
				// text; a translation under the "action" key replaces the whole string, anchor
				// included.
				str = "<br><br><br>Пожалуйста, исправьте ошибки и повторите попытку. В случае невозможности устранения или идентификации проблемы воспользуйтесь <a href=\"manual\">ручным способом активации</a>.";
				str = lanvaria.Objects.Lang.Get(m_LangPref + "action", str);
				reasons += str;
				lblInfo.Text = reasons;
			} else{
				if (result.resGoogle != Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult.Success) {
					str = "Отсутствует доступ к интернету.\nПодробно: {0}.";
					str = lanvaria.Objects.Lang.Get(m_LangPref + "reasoninet", str);
					// The localized text should use only the {0} placeholder: a translation with
					// {1} makes string.Format throw FormatException, and one without {0} drops the
					// details text.
					str = string.Format(str, result.resGoogleStr);
					lblReason.Text = str;
					string reasons = lanvaria.Objects.Lang.Get(m_LangPref + "possiblereasons", "Возможные причины:");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iNoConnection", "Отсутствует соединение с интернетом.");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iFirewall", "Брандмауэр (firewall) закрывает доступ к интернету.");
					if (info == null || info.ProxyMode == galriTra.Activation.Components.EInetProxyType.NoProxy) {
						reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iNoProxy", "Не указан прокси-сервер в случае его использования.");
					} else{
						reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyAddress", "Неверно указан адрес прокси-сервера.");
						reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyPort", "Неверно указан порт прокси-сервера.");
						reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iWrongProxyAuth", "Неверно указаны авторизационные данные прокси-сервера.");
						reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "iProxyUnreach", "Прокси-сервер недоступен.");
					}
					str = "<br><br><br>Пожалуйста, исправьте ошибки и повторите попытку. В случае невозможности устранения или идентификации проблемы воспользуйтесь <a href=\"manual\">ручным способом активации</a>.";
					str = lanvaria.Objects.Lang.Get(m_LangPref + "action", str);
					reasons += str;
					lblInfo.Text = reasons;
				} else{
					str = "Отсутствует доступ к серверу активаций.#\n#Подробно: {0}.";
					str = lanvaria.Objects.Lang.Get(m_LangPref + "reasonsrv", str);
					// Here info is not read, and the cause list names only server blocking and
					// temporary unavailability, two items with no proxy hints.
					str = string.Format(str, result.resLanvariaStr);
					lblReason.Text = str;
					string reasons = lanvaria.Objects.Lang.Get(m_LangPref + "possiblereasons", "Возможные причины:");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "sFirewall", "Брандмауэр (firewall) блокирует доступ к серверу vendor.example.");
					reasons = reasons + "<br>— " + lanvaria.Objects.Lang.Get(m_LangPref + "sSrvTempUnavailable", "Сервер активаций временно недоступен, повторите позже.");
					str = "<br><br><br>Пожалуйста, исправьте ошибки и повторите попытку. В случае невозможности устранения или идентификации проблемы воспользуйтесь <a href=\"manual\">ручным способом активации</a>.";
					str = lanvaria.Objects.Lang.Get(m_LangPref + "action", str);
					reasons += str;
					lblInfo.Text = reasons;
				}
			}
		}
		/// <summary>
		/// Matching uses the lowercased Href, so "Manual" and "MANUAL" both open manual mode; a
		/// null Href would throw on ToLower.
		/// </summary>
		private void lblInfo_LinkClick(object sender, galriTra.Activation.Components.OLabelHtml.LinkEventArgs e) {
			string str = "www.vendor.example";
			System.Windows.Forms.MethodInvoker method;
			switch (e.Href.ToLower()) {
				// Unknown hrefs pass through with their original case, not the lowercased form.
				default:
					str = e.Href;
					break;
				// Numeric and bare-host aliases map to the same full http address, so subscribers
				// get one form per destination.
				case "1":
				case "activate.vendor.example":
				case "http://activate.vendor.example":
					str = "http://activate.vendor.example";
					break;
				case "2":
				case "www.vendor.example":
				case "http://www.vendor.example":
					str = "http://www.vendor.example";
					break;
				case "3":
				case "r.vendor.example":
				case "http://r.vendor.example":
					str = "http://r.vendor.example";
					break;
				// Manual mode returns before OnLinkClicked, so that event is not raised for this
				// link.
				case "manual":
				case "4":
					method = this.m_ManualMode;
					if (method != null) {
						method();
					}
					return;
			}
			// The delegate is copied to a local before the null check, so a concurrent unsubscribe
			// cannot null it between the check and the call.
			galriTra.Activation.Components.LinkClickInvoker linkClickInvoker = this.m_LinkClicked;
			if (linkClickInvoker != null) {
				linkClickInvoker(str);
			}
		}
	}
}
