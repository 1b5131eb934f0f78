/*
 * Windows Forms host window for plugins that turns down ordinary close requests. WndProc logs
 * close, quit and end-of-session messages and sets a flag on WM_QUERYENDSESSION. The Closing
 * handler cancels every close unless that flag is set. The public Close method gets around this by
 * destroying the window handle directly. A gray, centered label about display problems fills the
 * client area, and callers can show or hide it.
 */
using System;

namespace lanvaria.Plugins
{

	/// <summary>
	/// Form class supporting API's plugins
	/// </summary>
	public class PluginHolderForm : System.Windows.Forms.Form
	{
		#region Windows messages
		const int WM_CLOSE = 0x0010;
		const int WM_QUERYENDSESSION = 0x0011;
		const int WM_QUIT = 0x0012;
		#endregion

		#region Form variables
		private System.Windows.Forms.Label lblProblems;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Other variables
		/// <summary>
		/// Set only in WndProc when Windows asks to end the session; the Closing handler reads it
		/// to let the form close.
		/// </summary>
		private bool m_SessionEnding = false;
		private string m_LangPref = "cli.modules.ext.";
		/// <summary>
		/// Handle cached on the first message so the Closing handler can log it.
		/// </summary>
		private IntPtr m_hwnd = IntPtr.Zero;
		#endregion

		#region Constructors
		public PluginHolderForm()
		{
			InitializeComponent();
			// Reading Handle here forces the window handle to be created during construction.
			LogPlugin.Write("PluginHolder constructing (hWnd="+this.Handle.ToString()+")");
		}
		#endregion

		#region Overridded functions
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Other functions
		private void InitializeComponent()
		{
			this.lblProblems = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblProblems
			// 
			this.lblProblems.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lblProblems.ForeColor = System.Drawing.Color.Gray;
			this.lblProblems.Location = new System.Drawing.Point(8, 8);
			this.lblProblems.Name = "lblProblems";
			this.lblProblems.Size = new System.Drawing.Size(272, 248);
			this.lblProblems.TabIndex = 0;
			this.lblProblems.Text = "#Проблемы с отображением plugin-формы";
			this.lblProblems.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// PluginHolderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 266);
			this.Controls.Add(this.lblProblems);
			this.Name = "PluginHolderForm";
			this.Text = "PluginHolderForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PluginHolderForm_Closing);
			this.VisibleChanged += new System.EventHandler(this.PluginHolderForm_VisibleChanged);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Все строки с языком быть установлены (нет поддержки PluginServer)
		/// </summary>
		private void SetLanguage()
		{
			this.lblProblems.Text = lanvaria.Objects.Lang.Get(m_LangPref+"problems", "Проблемы с отображением plugin-формы");
		}
		/// <summary>
		/// Показать метку о проблемах формы
		/// </summary>
		public void ShowProblemLabel() { this.lblProblems.Visible=true; }
		/// <summary>
		/// Спрятать метку о проблемах формы
		/// </summary>
		public void HideProblemLabel() { this.lblProblems.Visible=false; }
		/// <summary>
		/// Закывает форму при необходимости не вызывая при этом Closing (событие закрытия в подклассе формы)
		/// </summary>
		public void Close()
		{
			LogPlugin.Write("PluginHolder is destroy-closing (hWnd="+this.Handle.ToString()+")");
            this.DestroyHandle();
		}
		#endregion

		#region Override WndProc
		/// <summary>
		/// Обработчик событий формы для суб-класса требуется для корректного взаимодействия с 
		/// системой запущенных приложений
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch(m.Msg)
			{
				case WM_QUERYENDSESSION:
					LogPlugin.Write(this.Name+": -> WM_QUERYENDSESSION"); 
					m_SessionEnding=true;
					break;

				case WM_CLOSE:
					LogPlugin.Write(this.Name+": -> WM_CLOSE"); 
					break;

				case WM_QUIT:
					LogPlugin.Write(this.Name+": -> WM_QUIT"); 
					break;
			}
			if(m_hwnd==IntPtr.Zero) {
				m_hwnd = this.Handle;
			}
			// Every message, WM_CLOSE included, still reaches the base handler, so the Closing
			// event fires and decides whether to cancel.
			base.WndProc(ref m);
		}
		#endregion

		#region Events
		private void PluginHolderForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Not cancelling during session end lets Windows log off or shut down.
			if(m_SessionEnding) return;
			LogPlugin.Write("PluginHolder is try closing (hWnd="+m_hwnd.ToString()+")");
			// Any other close request, such as from the title bar, is cancelled, so only Close can
			// remove the window.
			e.Cancel=true;
		}

		private void PluginHolderForm_VisibleChanged(object sender, System.EventArgs e)
		{
			LogPlugin.Write("PluginHolder is "+(this.Visible ? "showed":"hided")+" (hWnd="+this.Handle.ToString()+")");
		}
		#endregion
	}
}
