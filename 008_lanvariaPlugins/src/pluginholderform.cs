/*
 * Hosts plugin content behind a gray label that reports display problems, which callers toggle
 * with ShowProblemLabel and HideProblemLabel. Its Closing handler cancels every close unless
 * WndProc has seen WM_QUERYENDSESSION, so the form closes normally only when the session ends.
 * Callers remove it through Close, which destroys the window handle directly. WndProc logs
 * close-related messages and caches the handle for later log lines.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using lanvaria.Objects;

namespace lanvaria.Plugins
{
	/// <summary>
	///  Форма для показа родительских объектов для ActiveX plugin-ов
	/// </summary>
	public class PluginHolderForm : Form
	{
        /// <summary>
        /// Win32 message codes that WndProc matches to log them and to detect a session end.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_QUIT = 0x0012;

		private string      m_LangPref = "cli.modules.ext.";

        private System.IntPtr m_hwnd = System.IntPtr.Zero;

		/// <summary>
		///  Label для отображения сообщения при возникновении проблем при загрузке/показе plugin-а
		/// </summary>
        private Label       lblProblems;

        /// <summary>
        /// Set by WM_QUERYENDSESSION and never cleared; once true, the Closing handler stops
        /// cancelling closes.
        /// </summary>
        private bool        m_SessionEnding;

		public PluginHolderForm()
		{
			InitializeComponent();

            // Reading Handle here creates the window handle if it does not exist yet.
            LogPlugin.Write("PluginHolder constructing (hWnd=" + this.Handle.ToString() + ")");
		}

		private System.ComponentModel.Container components = null;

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

		private void InitializeComponent()
		{
            lblProblems = new Label();
            SuspendLayout();
            // 
            // lblProblems
            // 
            lblProblems.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right);
            lblProblems.ForeColor = Color.Gray;
            lblProblems.Location = new Point(8, 8);
            lblProblems.Name = "lblProblems";
            lblProblems.Size = new Size(272, 248);
            lblProblems.TabIndex = 0;
            lblProblems.Text = "#Проблемы с отображением plugin-формы";
            lblProblems.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // PluginHolderForm
            // 
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(288, 266);
            Controls.Add((Control)lblProblems);
            Name = "PluginHolderForm";
            Text = "PluginHolderForm";
            Closing += new System.ComponentModel.CancelEventHandler(PluginHolderForm_Closing);
            VisibleChanged += new System.EventHandler(PluginHolderForm_VisibleChanged);
            ResumeLayout(false);
        }

		private void SetLanguage()
		{
			lblProblems.Text    = Lang.Get( this.m_LangPref + "problems", "Проблемы с отображением plugin-формы" );
		}

		/// <summary>
		///  Запустить показ информационной надписи о возникновении проблем с отображением формы
		/// </summary>
		public void ShowProblemLabel()
		{
			this.lblProblems.Visible    = true;
		}

		/// <summary>
		///  Скрыть информационную надпись о возникновении проблем с отображением формы
		/// </summary>
		public void HideProblemLabel()
		{
			this.lblProblems.Visible    = false;
		}

        /// <summary>
        /// Declared without override, so it hides Form.Close and runs only through a
        /// PluginHolderForm reference.
        /// </summary>
        public void Close()
        {
            LogPlugin.Write("PluginHolder is destroy-closing (hWnd=" + this.Handle.ToString() + ")");
            this.DestroyHandle();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case WM_QUERYENDSESSION:
                    LogPlugin.Write(this.Name + ": -> WM_QUERYENDSESSION");
                    m_SessionEnding = true;
                    break;

                case WM_CLOSE:
                    LogPlugin.Write(this.Name + ": -> WM_CLOSE");
                    break;

                case WM_QUIT:
                    LogPlugin.Write(this.Name + ": -> WM_QUIT");
                    break;
            }

            // Caches the handle on the first message, so the Closing log can print it without
            // reading Handle again.
            if (m_hwnd == System.IntPtr.Zero)
            {
                m_hwnd = this.Handle;
            }

            base.WndProc(ref m);
        }

        private void PluginHolderForm_Closing(object sender, CancelEventArgs e)
        {
            if (m_SessionEnding)
                return;

            LogPlugin.Write("PluginHolder is try closing (hWnd=" + m_hwnd.ToString() + ")");
            // Cancelling keeps the form alive against ordinary close requests outside a session
            // end.
            e.Cancel = true;
        }

        private void PluginHolderForm_VisibleChanged(object sender, System.EventArgs e)
        {
            LogPlugin.Write("PluginHolder is " + (this.Visible ? "showed" : "hided") + " (hWnd=" + this.Handle.ToString() + ")");
        }

    }
}
