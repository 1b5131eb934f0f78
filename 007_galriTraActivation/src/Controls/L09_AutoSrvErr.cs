/*
 * Shows the page for an automatic activation whose server connection returned an error: a header,
 * the server's error text and a fixed help text with links. The layout, the header and the link
 * handling match the internet-error page, and the same lock-free event accessors keep
 * OnLinkClicked and OnManualMode. SetReason fills the two lower labels from the server result, and
 * clicks on the help text's links reach subscribers through lblInfo_LinkClick.
 */
namespace galriTra.Activation.Controls {
	public class L09_AutoSrvErr : System.Windows.Forms.UserControl {
		private galriTra.Activation.Components.LinkClickInvoker m_LinkClicked;
		private System.Windows.Forms.MethodInvoker m_ManualMode;
		private galriTra.Activation.Components.OLabelHtml lblInfo;
		private galriTra.Activation.Components.OLabel lblH1;
		private galriTra.Activation.Components.OLabel lblReason;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Lock-free add and remove: CompareExchange is retried until the field still holds the
		/// value the new delegate was built from.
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
		/// Key prefix for this page; for example "srverror" becomes
		/// "activation.label.l09.srverror".
		/// </summary>
		private string m_LangPref = "activation.label.l09.";
		/// <summary>
		/// Labels must exist before the header text, fonts and colours are set, so
		/// InitializeComponent comes first.
		/// </summary>
		public L09_AutoSrvErr() {
			this.InitializeComponent();
			this.SetLanguage();
			lblH1.Font = CGraphicA.GetFont("Tahoma", 9f, System.Drawing.FontStyle.Bold);
			lblReason.Font = CGraphicA.GetFont(8.25f);
			lblInfo.Font = CGraphicA.GetFont(8.25f);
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
		/// lblInfo starts at y 104 and is 256 high, so its bottom edge sits at 360, the same as on
		/// the internet-error page, where it starts at 136 with height 224.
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
			lblInfo.Location = new System.Drawing.Point(8, 104);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new System.Drawing.Size(496, 256);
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
			this.Name = "L09_AutoSrvErr";
			this.Size = new System.Drawing.Size(528, 432);
			base.ResumeLayout(false);
		}
		private void SetLanguage() {
			string defaultValue = "Активация в автоматическом режиме";
			lblH1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", defaultValue);
		}
		/// <summary>
		/// result must not be null, since srvErrorStr is read without a check. With the default
		/// format "{0}.", an error text such as "Key blocked" becomes "Key blocked."; a translation
		/// using any index above 0 makes string.Format throw FormatException.
		/// </summary>
		public void SetReason(lanvaria.Objects.CAServerConnectInfo result) {
			string str;
			str = "{0}.";
			str = lanvaria.Objects.Lang.Get(m_LangPref + "srverror", str);
			str = string.Format(str, result.srvErrorStr);
			lblReason.Text = str;
			// The help text's anchors carry full http addresses, which lblInfo_LinkClick
			// normalizes through its cases 2 and 3. No manual link is offered here, so
			// OnManualMode is raised only if a translation adds a "manual" or "4" href.
			str = "Если вы уверены в правильности своих действий, обратитесь в службу технической поддержки по реквизитам, указанным на сайте компании «Пример Софт» (<a href=\"http://www.vendor.example\" title=\"Переход на страницу http://www.vendor.example\">www.vendor.example</a>) или воспользуйтесь веб-сервисом <a href=\"http://r.vendor.example\" title=\"Переход на страницу http://r.vendor.example\">Reception</a>.";
			str = lanvaria.Objects.Lang.Get(m_LangPref + "action", str);
			lblInfo.Text = str;
		}
		/// <summary>
		/// Same routing as the internet-error page: lowercased matching, aliases mapped to one
		/// address each, manual mode raised without OnLinkClicked, and unknown hrefs passed on
		/// unchanged.
		/// </summary>
		private void lblInfo_LinkClick(object sender, galriTra.Activation.Components.OLabelHtml.LinkEventArgs e) {
			string str = "www.vendor.example";
			System.Windows.Forms.MethodInvoker method;
			switch (e.Href.ToLower()) {
				default:
					str = e.Href;
					break;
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
				case "manual":
				case "4":
					method = this.m_ManualMode;
					if (method != null) {
						method();
					}
					return;
			}
			// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			galriTra.Activation.Components.LinkClickInvoker linkClickInvoker = this.m_LinkClicked;
			if (linkClickInvoker != null) {
				linkClickInvoker(str);
			}
		}
	}
}
