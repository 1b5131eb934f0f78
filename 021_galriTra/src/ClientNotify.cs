using System;
using System.Threading;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Controls.PopupMessaging;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The client's notices (ClientStatic.Notify): popups (lanvariaPopupForm, placed by
	/// PopupManager) shown from any thread. They run on a thread of their own, so that a notice shows
	/// while the start is busy or a dialog is open.
	/// </summary>
	public class ClientNotify
	{
		private readonly object m_Lock = new object();
		private Thread m_Thread;
		private Control m_Host;
		private ManualResetEvent m_Stop;
		private CommonHandler h_Notify;

		/// <summary>Starts the thread of the popups.</summary>
		public void Start()
		{
			lock (m_Lock)
			{
				if (m_Thread != null) return;
				ManualResetEvent ready = new ManualResetEvent(false);
				ManualResetEvent stop = new ManualResetEvent(false);
				m_Stop = stop;
				m_Thread = new Thread(delegate()
				{
					Control host = new Control();
					host.CreateControl();
					IntPtr h = host.Handle;
					m_Host = host;
					ready.Set();
					// The thread's own message pump, not Application.Run: under Mono a quit message that
					// another thread posts may land in this thread's queue and would end its loop, leaving
					// the host's Invoke calls waiting on a thread that is gone.
					while (!stop.WaitOne(20)) Application.DoEvents();
					PopupManager.DisposeAll();
					host.Dispose();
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
			ManualResetEvent stop;
			lock (m_Lock)
			{
				t = m_Thread;
				stop = m_Stop;
				m_Thread = null;
				m_Host = null;
			}
			if (t == null) return;
			stop.Set();
			t.Join(3000);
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
				Control host = m_Host;
				if (host == null) return new CNotifyLogRecord[0];
				return (CNotifyLogRecord[])host.Invoke(new Func<CNotifyLogRecord[]>(delegate()
				{
					return PopupManager.Shown.ConvertAll(f => f.LogRecord).ToArray();
				}));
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
			host.BeginInvoke(new MethodInvoker(delegate() { PopupManager.Show(rec); }));
			return rec.Id;
		}

		/// <summary>Takes the notice away; an unknown id does nothing.</summary>
		public void Hide(Guid id)
		{
			Control host = m_Host;
			if (host != null) host.BeginInvoke(new MethodInvoker(delegate() { PopupManager.Hide(id); }));
		}
	}
}
