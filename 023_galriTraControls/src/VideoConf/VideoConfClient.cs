/*
 * Joins video conferences for the client by probing the servers offered for a conference and
 * handing the first one that answers to a VideoConfClientImpl, whose events it re-raises. Start
 * creates that implementation once and subscribes to its events and to the server's
 * FaceTimeUserOut callback. Stop undoes both and drops the implementation, so other calls do
 * nothing until the next Start. EnterConference only queues a request: QueueFunc asks the server
 * for endpoints and runs one TryConnectServer thread per endpoint, and the first success fixes the
 * local interface used for incoming messages.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.VideoConf.Cli;
using lanvaria.VideoConf.Cli.HALWrapper;
using lanvaria.VideoConf.Common;
using lanvaria.Tcp;
using lanvaria.LogServer;
using MethodInvokerObject = Lanvaria.Common.Utils.MethodInvokerObject;
using EHttpConnectionResult = Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult;

namespace galriTra.Controls.VideoConf
{
	public class VideoConfClient
	{
		#region Event handlers

		public delegate void SendMessageHandler(string conferenceId, string userId, string message);
		public event SendMessageHandler SendMessage;

		public delegate void EnterConferenceOkHandler(string conferenceId, HALVideoChannel outputChannel);
		public event EnterConferenceOkHandler EnterConferenceOk;

		public delegate void EnterConferenceFailedHandler(string conferenceId, string error);
		public event EnterConferenceFailedHandler EnterConferenceFailed;
		public event EnterConferenceFailedHandler ExitConferenceOk;

		public delegate void UserAddedHandler(string conferenceId, string userId, HALVideoChannel inputChannel);
		public event UserAddedHandler UserAdded;

		public delegate void UserChangeHandler(string conferenceId, string userId);
		public event UserChangeHandler UserRemoved;
		public event UserChangeHandler UserMuted;
		public event UserChangeHandler UserUnmuted;

		public delegate void ErrorHandler(string error);
		public event ErrorHandler Error;

		#endregion

		#region Private members

		/// <summary>
		/// Hands each message registered by EnterConference to QueueFunc.
		/// </summary>
		private ThreadedQueue m_Queue;

		/// <summary>
		/// Kept so UnhandleEvent can remove the same delegate instance that HandleEvent registered.
		/// </summary>
		CommonHandler h_FaceTime = null;

		/// <summary>
		/// Local address of the socket that reached the chosen server. It is null until a
		/// conference entry succeeds and is passed with every server-relayed message to the
		/// implementation.
		/// </summary>
		private IPAddress m_CurrentLocalInterface = null;

		private VideoConfClientImpl m_videoClientImpl = null;

		#endregion

		#region Construction

		public VideoConfClient()
		{
			MethodInvokerObject queueFunc = new MethodInvokerObject(QueueFunc);
			m_Queue = new ThreadedQueue(queueFunc);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Валидация Start/Stop VideoConfClient, которые из-за асинхронности зачастую
		/// выполняются противоположным образом.
		/// </summary>
		public bool Start(string logPath, string traceFlags, bool copyFlagsToHal)
		{
			// The implementation and its subscriptions are created only once per Start/Stop cycle;
			// repeated Start calls reuse it and only call its Start again.
			if (m_videoClientImpl == null)
			{
				m_videoClientImpl = new VideoConfClientImpl();
				m_videoClientImpl.EnterConferenceFailed += 
					new VideoConfClientImpl.EnterConferenceFailedHandler(m_videoClientImpl_EnterConferenceFailed);
				m_videoClientImpl.EnterConferenceOk +=
					new VideoConfClientImpl.EnterConferenceOkHandler(m_videoClientImpl_EnterConferenceOk);
				m_videoClientImpl.Error +=
					new VideoConfClientImpl.ErrorHandler(m_videoClientImpl_Error);
				m_videoClientImpl.ExitConferenceOk +=
					new VideoConfClientImpl.EnterConferenceFailedHandler(m_videoClientImpl_ExitConferenceOk);
				m_videoClientImpl.SendMessage +=
					new VideoConfBaseObject.SendMessageHandler(m_videoClientImpl_SendMessage);
				m_videoClientImpl.UserAdded +=
					new VideoConfClientImpl.UserAddedHandler(m_videoClientImpl_UserAdded);
				m_videoClientImpl.UserMuted +=
					new VideoConfClientImpl.UserChangeHandler(m_videoClientImpl_UserMuted);
				m_videoClientImpl.UserRemoved +=
					new VideoConfClientImpl.UserChangeHandler(m_videoClientImpl_UserRemoved);
				m_videoClientImpl.UserUnmuted +=
					new VideoConfClientImpl.UserChangeHandler(m_videoClientImpl_UserUnmuted);

				// Server callbacks are hooked only together with a new implementation, so Stop has
				// exactly one registration to undo.
				HandleEvent();
			}
			return m_videoClientImpl.Start(logPath, traceFlags, copyFlagsToHal);			
		}

		public void Stop()
		{
			if (m_videoClientImpl != null)
			{
				// Once the reference is cleared, every forwarding method and setter does nothing
				// and getters return empty defaults until Start builds a new implementation.
				UnhandleEvent();
				m_videoClientImpl.Stop();
				m_videoClientImpl = null;
			}
		}

		public void MessageReceived(string message, IPAddress recvAddress)
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.MessageReceived(message, recvAddress);
		}

		/// <summary>
		/// Accepts only object[] messages of at least two items whose first item is a command
		/// string. Only "EnterConference" is handled, and anything else is ignored silently.
		/// </summary>
		void QueueFunc(object param)
		{
			object[] pList = param as object[];
			if (pList == null) return;
			if (pList.Length < 2) return;

			string msg = pList[0] as string;
			if (msg == null) return;

			switch (msg)
			{
				case "EnterConference":
				{
					#region Conference entering   |
				
					string conference = pList[1] as string;
					if (conference == null) return;

					bool ret = false;
					string error = "";
					IPEndPoint[] iAddr = null;
					Guid key = Guid.Empty;
					// The conference id must be a GUID string, since new Guid throws otherwise. On
					// success the server supplies candidate endpoints and the key each candidate
					// must accept in TestConnect.
					ret = ClientStatic.CP.FaceTime_Connect(new Guid(conference), out error, out iAddr, out key);
					if (ret == false)
					{
						if (EnterConferenceFailed != null)
							EnterConferenceFailed.Invoke(conference, error);
						return;
					}

					CommonLog.Write("FaceTime", String.Format("Server's list: {{{0}}}", String.Join(", ", iAddr.Select(x => x.ToString()))));

					// Each entry is {endpoint, transport, event transporter, key}. It is the same
					// array handed to its TryConnectServer thread, so the worker and this loop
					// share one CEventTransporter.
					ArrayList alConnections = new ArrayList();
					for (int i = 0; i < iAddr.Length; i++)
					{					
						IPEndPoint currentAddress = iAddr[i];
						TcpSocketProtocol transport = new TcpSocketProtocol();
						ManualResetEvent resetEvent = ResourceCounter.CreateEvent(false);
						CEventTransporter ev = new CEventTransporter(resetEvent);
						CommonHandler methodInvoke = new CommonHandler(TryConnectServer);
						object[] param2 = new object[] { currentAddress, transport, ev, key };
						alConnections.Add(param2);
						ResourceCounter.StartThread(methodInvoke, param2);
					}
					// Handles probes in completion order. Example with endpoints A and B: if B
					// fails first, WaitAny returns B's index, B is dropped, its error is ignored,
					// and the next pass waits on A alone. If A then succeeds, the conference is
					// entered on A.
					while (alConnections.Count > 0)
					{
						// Rebuilt each pass from the list in its current order, so the index
						// WaitAny returns also indexes alConnections.
						WaitHandle[] whArray = new WaitHandle[alConnections.Count];
						for (int i = 0; i < alConnections.Count; i++)
							whArray[i] = ((alConnections[i] as object[])[2] as CEventTransporter).resetevent;

						int whaIndex = WaitHandle.WaitAny(whArray);
						object[] conn = alConnections[whaIndex] as object[];
						IPEndPoint currentAddress = (IPEndPoint)conn[0];
						CEventTransporter ev = (CEventTransporter)conn[2];
						alConnections.RemoveAt(whaIndex);
						// The signalled worker has already set its event and does not touch it
						// again, so it can be released here.
						ResourceCounter.DisposeEvent(ref ev.resetevent);

						if (ev.tag is object[])
						{
							object[] objres = ev.tag as object[];
							// The first item is an error flag: false means the endpoint connected
							// and passed TestConnect.
							bool bres = (bool)objres[0];
							string status = (string)objres[1];
							if (bres == false)
							{
								// Нашелся живой сервер, закрываем все прочие подключения

								for (int i = 0; i < alConnections.Count; i++)
								{
									object[] objArray = alConnections[i] as object[];
									CEventTransporter ev2 = objArray[2] as CEventTransporter;
									// Marking disposed under the same lock the worker takes before
									// signalling stops a late probe from calling Set on an event
									// released here.
									lock (ev2)
									{
										ev2.disposed = true;
										ManualResetEvent reset2 = ev2.resetevent;
										ResourceCounter.DisposeEvent(ref reset2);
									}
								}

								IPEndPoint selfAddress = (IPEndPoint)objres[2]; // Адрес текущего интерфейса, по которому прошло подключение
								m_CurrentLocalInterface = selfAddress.Address;
								var serverAddress = currentAddress.Address;
								CommonLog.Write("FaceTime", String.Format("Server's connection binded: {0} -> {1}", m_CurrentLocalInterface, serverAddress));
								
								if (m_videoClientImpl != null)
									m_videoClientImpl.EnterConference(conference, serverAddress);

								return;
							}
						}
					}

					// Reached only when no endpoint succeeded, including when the endpoint list
					// was empty.
					if (EnterConferenceFailed != null)
						EnterConferenceFailed.Invoke(conference, "Error connecting to videoserver");
					#endregion
					break;
				}
			}
		}

		/// <summary>
		/// Runs on its own thread per endpoint. It connects, records the local endpoint, and asks
		/// the server to confirm the conference key for the current user. The outcome is reported
		/// as {error flag, status text, local endpoint} through the shared CEventTransporter.
		/// </summary>
		void TryConnectServer(object[] param)
		{
			IPEndPoint ep = (IPEndPoint)param[0];
			TcpSocketProtocol transport = (TcpSocketProtocol)param[1];
			CEventTransporter ev = (CEventTransporter)param[2];
			Guid idConference = (Guid)param[3];

			CHttpConnectionInfo httpInfo = new CHttpConnectionInfo();
			httpInfo.HostDomain = ep.Address.ToString();
			httpInfo.HostPort = (ushort)ep.Port;
			httpInfo.Timeout = 10000;

			// Any result other than Success counts as a failed probe, including this initial
			// Aborted if ConnectToServer leaves it unchanged.
			EHttpConnectionResult eresult = EHttpConnectionResult.Aborted;
			transport.ConnectToServer(httpInfo, this, ref eresult);
			bool brest = false;
			string serr = "";
			IPEndPoint selfAddress = null;
			if (eresult != EHttpConnectionResult.Success)
			{
				brest = true;
				serr = "Test connect error";
			}
			else
				try
				{
					// Captured before the test call so the caller learns which local interface
					// routes to this server.
					selfAddress = (IPEndPoint)httpInfo.iSockActive.LocalEndPoint;

					// Only a boolean true passes. A null result, a non-boolean result, false and
					// an exception each produce their own status text.
					object objRes = transport.ExecRemoteMethod("TestConnect", new object[] { idConference, ClientStatic.User.ID }, 
						transport.GetFirstConnection(), true);
					if (objRes == null)
					{
						brest = true;
						serr = "Test execution error";
					}
					else if (objRes is bool == false)
					{
						brest = true;
						serr = "Test execution error 2";
					}
					else
					{
						bool bres = (bool)objRes;

						if (bres == false)
						{
							brest = true;
							serr = "Unknown server, key check error";
						}
					}
				}
				catch (Exception x)
				{
					brest = true;
					serr = "Test execution exception: " + x.Message;
				}

			// Skips reporting when the waiting loop has already picked another server and released
			// this event.
			lock(ev)
				if (ev.disposed == false)
				{
					ev.tag = new object[] { brest, serr, selfAddress };
					ev.resetevent.Set();
				}

			// The probe connection is closed whatever the outcome. Shutdown errors are ignored
			// because the result has already been reported.
			if (httpInfo.iSockActive != null && httpInfo.iSockActive.Connected)
				try
				{
					transport.ShutdownConnection(httpInfo.iSockActive);
				}
				catch { }
		}

		/// <summary>
		/// Returns at once. The outcome arrives later, either as EnterConferenceFailed from
		/// QueueFunc or through the implementation's own events after it is handed the server.
		/// </summary>
		public void EnterConference(string conferenceId)
		{
			m_Queue.RegisterMessage(new object[] { "EnterConference", conferenceId });
		}

		public void ExitConference()
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.ExitConference();
		}

		public void Mute()
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.Mute();
		}

		public void Unmute()
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.Unmute();
		}

		public void SetUserVisible(string userId)
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.SetUserVisible(userId);
		}

		public void SetUserInvisible(string userId)
		{
			if (m_videoClientImpl != null)
				m_videoClientImpl.SetUserInvisible(userId);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// A value set before Start or after Stop is discarded, as with the other properties below.
		/// </summary>
		public string UserID
		{
			get
			{
				if (m_videoClientImpl != null)
					return m_videoClientImpl.UserID;
				return "";
			}
			set
			{
				if (m_videoClientImpl != null)
					m_videoClientImpl.UserID = value;
			}
		}

		public int OutputVideoBitrate
		{
			get
			{
				if (m_videoClientImpl != null)
					return m_videoClientImpl.OutputVideoBitrate;
				return 0;
			}
			set
			{
				if (m_videoClientImpl != null)
					m_videoClientImpl.OutputVideoBitrate = value;
			}
		}

		public int OutputVideoFramerate
		{
			get
			{
				if (m_videoClientImpl != null)
					return m_videoClientImpl.OutputVideoFramerate;
				return 0;
			}
			set
			{
				if (m_videoClientImpl != null)
					m_videoClientImpl.OutputVideoFramerate = value;
			}
		}

		#endregion

		#region Private helper methods

		void HandleEvent()
		{
			h_FaceTime = new CommonHandler(CP_OnFaceTimeEvent);
			ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.FaceTimeUserOut, h_FaceTime);
		}

		void UnhandleEvent()
		{
			ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.FaceTimeUserOut, h_FaceTime);
		}

		/// <summary>
		/// Relays the text carried by a FaceTimeUserOut callback to the implementation, together
		/// with the interface chosen during conference entry. Payloads that are not strings are
		/// dropped.
		/// </summary>
		void CP_OnFaceTimeEvent(object[] p)
		{
			string buff = p[0] as string;
			if (buff != null)
				m_videoClientImpl.MessageReceived(buff, m_CurrentLocalInterface);
		}

		#endregion

		#region Event handlers

		void m_videoClientImpl_EnterConferenceFailed(string conferenceId, string error)
		{
			if (EnterConferenceFailed != null)
				EnterConferenceFailed.Invoke(conferenceId, error);
		}

		void m_videoClientImpl_EnterConferenceOk(string conferenceId, lanvaria.VideoConf.Cli.HALWrapper.HALVideoChannel outputChannel)
		{
			if (EnterConferenceOk != null)
				EnterConferenceOk.Invoke(conferenceId, outputChannel);
		}

		void m_videoClientImpl_Error(string error)
		{
			if (Error != null)
				Error.Invoke(error);
		}

		void m_videoClientImpl_ExitConferenceOk(string conferenceId, string error)
		{
			if (ExitConferenceOk != null)
				ExitConferenceOk(conferenceId, error);
		}

		/// <summary>
		/// Sends outgoing messages from the implementation through the server connection for the
		/// conference. userId is not used, and conferenceId must parse as a GUID.
		/// </summary>
		void m_videoClientImpl_SendMessage(string conferenceId, string userId, string message)
		{
			ClientStatic.CP.FaceTime_SendMessage(new Guid(conferenceId), message);
		}

		void m_videoClientImpl_UserAdded(string conferenceId, string userId, HALVideoChannel inputChannel)
		{
			if (UserAdded != null)
				UserAdded.Invoke(conferenceId, userId, inputChannel);
		}

		void m_videoClientImpl_UserMuted(string conferenceId, string userId)
		{
			if (UserMuted != null)
				UserMuted.Invoke(conferenceId, userId);
		}

		void m_videoClientImpl_UserRemoved(string conferenceId, string userId)
		{
			if (UserRemoved != null)
				UserRemoved.Invoke(conferenceId, userId);
		}

		void m_videoClientImpl_UserUnmuted(string conferenceId, string userId)
		{
			if (UserUnmuted != null)
				UserUnmuted.Invoke(conferenceId, userId);
		}

		#endregion
	}
}
