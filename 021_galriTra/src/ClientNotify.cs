using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The client's notices (ClientStatic.Notify): small popups stacked at the bottom right of the
	/// screen, shown from any thread. They run on a thread of their own, so that a notice shows
	/// while the start is busy or a dialog is open. A notice that hides itself goes after 7 s.
	/// </summary>
	public class ClientNotify
	{
		private const int AutoHideMs = 7000;
		private readonly Hashtable m_Popups = Hashtable.Synchronized(new Hashtable());
		private readonly object m_Lock = new object();
		private Thread m_Thread;
		private Control m_Host;
		private ApplicationContext m_Context;
		private CommonHandler h_Notify;

		/// <summary>Starts the thread of the popups.</summary>
		public void Start()
		{
			lock (m_Lock)
			{
				if (m_Thread != null) return;
				ManualResetEvent ready = new ManualResetEvent(false);
				ApplicationContext context = new ApplicationContext();
				m_Context = context;
				m_Thread = new Thread(delegate()
				{
					m_Host = new Control();
					m_Host.CreateControl();
					IntPtr h = m_Host.Handle;
					ready.Set();
					Application.Run(context);
				});
				m_Thread.Name = "Notify thread";
				m_Thread.IsBackground = true;
				m_Thread.SetApartmentState(ApartmentState.STA);
				m_Thread.Start();
				ready.WaitOne();
			}
		}

		/// <summary>Closes every popup and ends the thread.</summary>
		public void Stop()
		{
			Thread t;
			Control host;
			ApplicationContext context;
			lock (m_Lock)
			{
				t = m_Thread;
				host = m_Host;
				context = m_Context;
				m_Thread = null;
				m_Host = null;
			}
			if (t == null) return;
			try
			{
				host.BeginInvoke(new MethodInvoker(delegate()
				{
					foreach (Form f in new ArrayList(m_Popups.Values)) f.Close();
					context.ExitThread();
				}));
				t.Join(3000);
			}
			catch (Exception ex) { ClientStatic.Log(ex); }
			m_Popups.Clear();
			if (h_Notify != null && ClientStatic.Callback != null)
			{
				try { ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.Notify, h_Notify); }
				catch (Exception ex) { ClientStatic.Log(ex); }
			}
			h_Notify = null;
		}

		/// <summary>Shows the notices the server sends to this client.</summary>
		public void HandleEvent()
		{
			h_Notify = new CommonHandler(Server_Notify);
			ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.Notify, h_Notify);
		}

		private void Server_Notify(object[] param)
		{
			if (param == null || param.Length == 0) return;
			if (param[0] is CNotifyLogRecord) Show((CNotifyLogRecord)param[0]);
			else if (param[0] != null) ShowInfo(param[0].ToString());
		}

		/// <summary>The notices shown now.</summary>
		public CNotifyLogRecord[] Records
		{
			get
			{
				ArrayList res = new ArrayList();
				foreach (Form f in new ArrayList(m_Popups.Values)) res.Add(f.Tag);
				return (CNotifyLogRecord[])res.ToArray(typeof(CNotifyLogRecord));
			}
		}

		public Guid ShowInfo(string text) { return ShowInfo(text, true); }
		public Guid ShowInfo(string text, bool autohide) { return Show(text, ENotifyLogType.nltApplicationInfo, autohide); }
		public Guid ShowWarning(string text) { return ShowWarning(text, true); }
		public Guid ShowWarning(string text, bool autohide) { return Show(text, ENotifyLogType.nltApplicationWarn, autohide); }
		public Guid ShowError(string text) { return ShowError(text, true); }
		public Guid ShowError(string text, bool autohide) { return Show(text, ENotifyLogType.nltApplicationErr, autohide); }
		/// <summary>A quiet notice (no alarm colour), such as "waiting for the server".</summary>
		public Guid ShowMild(string text) { return ShowMild(text, true); }
		public Guid ShowMild(string text, bool autohide) { return Show(text, ENotifyLogType.nltApplication, autohide); }

		private Guid Show(string text, ENotifyLogType type, bool autohide)
		{
			CNotifyLogRecord rec = new CNotifyLogRecord();
			rec.Id = Guid.NewGuid();
			rec.TextInfo = text;
			rec.TextSender = CGraphic.GetAppName();
			rec.LogType = type;
			rec.AutoHide = autohide;
			rec.NotifyDateTime = DateTime.Now;
			return Show(rec);
		}

		/// <summary>Shows the notice; returns its id, by which Hide takes it away.</summary>
		public Guid Show(CNotifyLogRecord rec)
		{
			if (rec.Id == Guid.Empty) rec.Id = Guid.NewGuid();
			ClientStatic.Log("Notify: " + rec.TextInfo);
			Start();
			Control host = m_Host;
			if (host == null) return rec.Id;
			host.BeginInvoke(new MethodInvoker(delegate() { ShowPopup(rec); }));
			return rec.Id;
		}

		/// <summary>Takes the notice away; an unknown id does nothing.</summary>
		public void Hide(Guid id)
		{
			Form f = m_Popups[id] as Form;
			if (f == null) return;
			m_Popups.Remove(id);
			try { f.BeginInvoke(new MethodInvoker(f.Close)); }
			catch (InvalidOperationException) { }
		}

		private void ShowPopup(CNotifyLogRecord rec)
		{
			Form f = new Form();
			f.Tag = rec;
			f.FormBorderStyle = FormBorderStyle.None;
			f.ShowInTaskbar = false;
			f.TopMost = true;
			f.StartPosition = FormStartPosition.Manual;
			f.Size = new Size(300, 80);
			f.BackColor = ClientColors.c_HeaderBack;
			switch (rec.LogType)
			{
				case ENotifyLogType.nltApplicationErr: f.BackColor = Color.FromArgb(186, 74, 67); break;
				case ENotifyLogType.nltApplicationWarn: f.BackColor = Color.FromArgb(191, 146, 51); break;
				case ENotifyLogType.nltApplication: f.BackColor = Color.FromArgb(120, 133, 144); break;
			}
			Label l = new Label();
			l.Dock = DockStyle.Fill;
			l.Padding = new Padding(8);
			l.ForeColor = Color.White;
			l.Font = CGraphic.GetFont(9);
			l.Text = (rec.TextSender == "" ? "" : rec.TextSender + "\r\n") + rec.TextInfo.Trim();
			l.Click += delegate { Hide(rec.Id); };
			f.Controls.Add(l);
			Rectangle wa = Screen.PrimaryScreen.WorkingArea;
			f.Location = new Point(wa.Right - f.Width - 4, wa.Bottom - (f.Height + 4) * (m_Popups.Count + 1));
			f.FormClosed += delegate { m_Popups.Remove(rec.Id); };
			m_Popups[rec.Id] = f;
			if (rec.AutoHide)
			{
				System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
				t.Interval = AutoHideMs;
				t.Tick += delegate { t.Stop(); t.Dispose(); Hide(rec.Id); };
				t.Start();
			}
			f.Show();
		}
	}
}
