using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The full main window (administrators, and users with the right "ExtWP"): a header with the
	/// user and the window buttons, and the places of the screens by the user's rights, the
	/// administration included. The screens' own headers change the window through IStateMainForm.
	/// The server's Shutdown event closes it: with restart the start ends with code 1.
	/// </summary>
	public partial class lanvariaMainForm : lanvariaForm, IoktellMainForm, IStateMainForm
	{
		protected readonly ScreenPlaces Places;
		private readonly Panel m_Header = new Panel();
		private CommonHandler h_Shutdown;

		public event MethodInvoker ApplicationStarted;
		public int ReturnCode { get; set; }

		public lanvariaMainForm() : this(true, new Size(1024, 700))
		{
		}

		protected lanvariaMainForm(bool admin, Size size)
		{
			KeyPreview = true;
			ShowInTaskbar = true;
			Size = size;
			Icon = CGraphic.GetAppIcon();
			CUser u = ClientStatic.User;
			string user = u == null ? "" : u.NonEmptyName;
			SetCaption(CGraphic.GetAppName() + " :: " + user);

			m_Header.Dock = DockStyle.Top;
			m_Header.Height = 28;
			m_Header.BackColor = ClientColors.c_HeaderBack;
			m_Header.Width = ClientSize.Width;
			Label caption = new Label();
			caption.Text = Text;
			caption.ForeColor = Color.White;
			caption.AutoSize = false;
			caption.Location = new Point(8, 6);
			caption.Size = new Size(600, 18);
			m_Header.Controls.Add(caption);
			AddHeaderButton("×", 0, delegate { CloseApp(); });
			AddHeaderButton("[ ]", 1, delegate { Maximize(); });
			AddHeaderButton("–", 2, delegate { Minimize(); });

			Places = new ScreenPlaces(admin, EColorGroup.cgCommon);
			Places.Dock = DockStyle.Fill;
			Controls.Add(Places);
			AddPhonePanel();
			Controls.Add(m_Header);

			if (ClientStatic.Callback != null)
			{
				h_Shutdown = new CommonHandler(Server_Shutdown);
				ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Shutdown, h_Shutdown);
			}
		}

		private void AddHeaderButton(string text, int pos, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.FlatStyle = FlatStyle.Flat;
			b.ForeColor = Color.White;
			b.Size = new Size(24, 22);
			b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			b.Location = new Point(m_Header.Width - (pos + 1) * 26 - 2, 3);
			b.Click += click;
			m_Header.Controls.Add(b);
		}

		/// <summary>The places of the screens in this window.</summary>
		public ScreenPlaces ScreenPlaces { get { return Places; } }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			MethodInvoker h = ApplicationStarted;
			if (h != null) h();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Places.HideCurrent();
			if (h_Shutdown != null && ClientStatic.Callback != null)
			{
				try { ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.Shutdown, h_Shutdown); }
				catch (Exception ex) { ClientStatic.Log(ex); }
			}
			base.OnFormClosed(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			Places.KeyDownFromMainForm(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			Places.KeyUpFromMainForm(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			Places.MouseWheelFromMainForm(e);
		}

		/// <summary>The server goes down (args: restart); the window closes.</summary>
		private void Server_Shutdown(object[] param)
		{
			bool restart = param != null && param.Length > 0 && param[0] is bool && (bool)param[0];
			ClientStatic.Log("Server shutdown command, restart = " + restart);
			BeginInvoke(new MethodInvoker(delegate()
			{
				ReturnCode = restart ? 1 : 0;
				CloseApp();
			}));
		}

		#region IStateMainForm
		public void CloseApp()
		{
			Close();
		}

		/// <summary>Maximized, or back to normal when it is.</summary>
		public void Maximize()
		{
			WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
		}

		public void Minimize()
		{
			WindowState = FormWindowState.Minimized;
		}

		/// <summary>The whole screen, over the task bar.</summary>
		public bool MakeLarge()
		{
			WindowState = FormWindowState.Normal;
			Bounds = Screen.FromControl(this).Bounds;
			return true;
		}

		/// <summary>The screen's working area.</summary>
		public bool MakeSmallToField()
		{
			WindowState = FormWindowState.Normal;
			Bounds = Screen.FromControl(this).WorkingArea;
			return false;
		}
		#endregion
	}
}
