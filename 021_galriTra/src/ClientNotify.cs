using System;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Controls.PopupMessaging;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The client's notices (ClientStatic.Notify): popups (lanvariaPopupForm, placed by
	/// PopupManager) shown from any thread. They live on the thread that starts them (the start's
	/// window thread, which runs the login window and the main window); other threads hand them over.
	/// </summary>
	public class ClientNotify
	{
		private readonly object m_Lock = new object();
		private Control m_Host;
		private CommonHandler h_Notify;

		/// <summary>Makes the calling thread the one of the popups.</summary>
		public void Start()
		{
			lock (m_Lock)
			{
				if (m_Host != null) return;
				Control host = new Control();
				host.CreateControl();
				IntPtr h = host.Handle;
				m_Host = host;
			}
		}

		/// <summary>Closes every popup.</summary>
		public void Stop()
		{
			Control host;
			lock (m_Lock)
			{
				host = m_Host;
				m_Host = null;
			}
			if (host == null) return;
			MethodInvoker close = delegate()
			{
				PopupManager.DisposeAll();
				host.Dispose();
			};
			try
			{
				if (host.InvokeRequired) host.BeginInvoke(close);
				else close();
			}
			catch (Exception ex) { ClientStatic.Log(ex); }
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
			Control host = m_Host;
			if (host == null) return rec.Id;
			if (host.InvokeRequired) host.BeginInvoke(new MethodInvoker(delegate() { PopupManager.Show(rec); }));
			else PopupManager.Show(rec);
			return rec.Id;
		}

		/// <summary>Takes the notice away; an unknown id does nothing.</summary>
		public void Hide(Guid id)
		{
			Control host = m_Host;
			if (host == null) return;
			if (host.InvokeRequired) host.BeginInvoke(new MethodInvoker(delegate() { PopupManager.Hide(id); }));
			else PopupManager.Hide(id);
		}
	}
}
