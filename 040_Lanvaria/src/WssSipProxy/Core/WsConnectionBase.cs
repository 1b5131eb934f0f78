/*
 * Shared logic for one WebSocket connection, inbound or outbound. Public calls and socket events
 * are each posted to an actor, and the Actor_ methods own the socket and a send queue. Messages
 * are sent one at a time, and each caller's task completes with that send's result. A close or an
 * error fails all pending sends with false and reports a close to the event handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Lanvaria.Common.Logging;
using Lanvaria.Common.Threading;
using WebSocketSharp;

namespace Lanvaria.WssSipProxy.Core
{
	internal class WsConnectionBase : IWsConnection
	{
		/// <summary>
		/// Pairs a queued message with the completion source behind the caller's task.
		/// </summary>
		private class SendMessageTask
		{
			private string m_Data;
			private TaskCompletionSource<bool> m_TaskCompletionSource;

			public string Data
			{
				get
				{
					return m_Data;
				}
				set
				{
					m_Data = value;
				}
			}

			public TaskCompletionSource<bool> TaskCompletionSource
			{
				get
				{
					return m_TaskCompletionSource;
				}
				set
				{
					m_TaskCompletionSource = value;
				}
			}
		}

		private string m_ID;

		/// <summary>
		/// Every Actor_ method runs as a lambda posted here. Within this class, the send queue and
		/// the socket are only touched from those methods.
		/// </summary>
		protected IActor m_Actor = new Actor();
		protected ILog m_Log = null;
		private IWsConnectionEventHandler m_EventHandler = null;
		/// <summary>
		/// The head entry is the message being sent now. It stays queued until its result arrives,
		/// and the other entries wait behind it.
		/// </summary>
		private Queue<SendMessageTask> m_SendQueue = new Queue<SendMessageTask>();
		protected WebSocket m_WebSocket = null;

		public WsConnectionBase(string id, IWsConnectionEventHandler eventHandler, ILog log)
		{
			if (string.IsNullOrEmpty(id)) { throw new ArgumentNullException("id"); }
			if (eventHandler == null) { throw new ArgumentNullException("eventHandler"); }
			if (log == null) { throw new ArgumentNullException("log"); }

			this.ID = id;
			m_EventHandler = eventHandler;
			m_Log = new LogWithPrefix(log, id);
		}

		#region  IWsConnection

		public Task<bool> CloseAsync()
		{
			return m_Actor.Post<bool>(() => Actor_Close());
		}

		public Task<bool> SendMessageAsync(string message)
		{
			if (string.IsNullOrEmpty(message)) { throw new ArgumentNullException("message"); }
			return m_Actor.Post<bool>(() => Actor_SendMessage(message));
		}

		#endregion

		public string ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		private bool Actor_Close()
		{
			try
			{
				m_Log.Write("WsConnectionBase.Actor_Close -- closing ...");

				if (m_WebSocket != null)
				{
					m_WebSocket.CloseAsync();
					m_WebSocket = null;
				}

				m_Log.Write("WsConnectionBase.Actor_Close -- ok.");
				return true;
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_Close -- {0}", e);
			}
			return false;
		}

		/// <summary>
		/// The returned task completes with the send result, not when this method returns. A
		/// missing or non-open socket gives false at once.
		/// </summary>
		private Task<bool> Actor_SendMessage(string message)
		{
			TaskCompletionSource<bool>
			tcs = new TaskCompletionSource<bool>();
			try
			{
				m_Log.Write("WsConnectionBase.Actor_SendMessage -- length: {0} ...", message.Length);

				if (m_WebSocket != null && m_WebSocket.ReadyState == WebSocketState.Open)
				{
					m_SendQueue.Enqueue(new SendMessageTask { Data = message, TaskCompletionSource = tcs });

					// A count of 1 means nothing is in flight, so the message is sent now.
					// Otherwise Actor_SendAsyncResult starts it when its turn comes. For example,
					// if A, B and C are posted in order, only A is sent here; A's result dequeues
					// A and then sends B.
					if (m_SendQueue.Count == 1)
					{
						m_WebSocket.SendAsync(message, SendAsyncResult);
					}
				}
				else
				{
					tcs.TrySetResult(false);
				}
				m_Log.Write("WsConnectionBase.Actor_SendMessage -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_SendMessage -- {0}", e);
				tcs.TrySetResult(false);
			}

			return tcs.Task;
		}

		private void Actor_WebSocket_OnOpen(object sender, EventArgs args)
		{
			try
			{
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnOpen -- ...");
				RaiseOnOpen();
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnOpen -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_WebSocket_OnOpen -- {0}", e);
			}
		}

		private void Actor_WebSocket_OnClose(object sender, CloseEventArgs eventArgs)
		{
			try
			{
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnClose -- ...");
				// Pending sends complete with false. OnClose is raised only while m_WebSocket is
				// still set, so it does not fire again after Actor_Close or the error path has
				// cleared the socket.
				DiscardAllSendingTask();
				if (m_WebSocket != null)
				{
					RaiseOnClose();
					m_WebSocket = null;
				}
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnClose -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_WebSocket_OnClose -- {0}", e);
			}
		}

		private void Actor_WebSocket_OnError(object sender, ErrorEventArgs eventArgs)
		{
			try
			{
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnError -- ...");
				DiscardAllSendingTask();
				if (m_WebSocket != null)
				{
					RaiseOnClose();
					m_WebSocket.CloseAsync();
					m_WebSocket = null;
				}

				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnError -- ok.");

			}
			catch (Exception e)
			{
				m_Log.Error("OutgoingWsConnection.Actor_WebSocket_OnError -- {0}", e);
			}
		}

		private void Actor_WebSocket_OnMessage(object sender, MessageEventArgs eventArgs)
		{
			try
			{
				int length = 0;
				if (eventArgs.IsText)
					length = eventArgs.Data.Length;
				else if (eventArgs.IsBinary)
					length = eventArgs.RawData.Length;
				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnMessage -- type: {0}, length: {1} ...", eventArgs.IsText ? "TEXT" : eventArgs.IsBinary ? "BINARY" : "OTHER", length);

				// Only text frames reach the handler. Binary and other frames are logged with
				// their length and dropped.
				if (eventArgs.IsText)
				{
					RaiseOnMessage(eventArgs.Data);
				}

				m_Log.Write("WsConnectionBase.Actor_WebSocket_OnMessage -- ok.");

			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_WebSocket_OnMessage -- {0}", e);
			}
		}

		private void Actor_SendAsyncResult(bool result)
		{
			try
			{
				m_Log.Write("WsConnectionBase.Actor_SendAsyncResult -- result: {0} ...", result);

				// A result can arrive after DiscardAllSendingTask has emptied the queue on close
				// or error. It is logged and ignored.
				if (m_SendQueue.Count == 0)
				{
					m_Log.Error("WsConnectionBase.Actor_SendAsyncResult -- send queue is empty.");
					return;
				}

				// The head is the message whose send just finished, so it is dequeued and
				// completed. The new head is only peeked, because it stays queued while in flight.
				SendMessageTask task = m_SendQueue.Dequeue();
				task.TaskCompletionSource.TrySetResult(result);

				if (m_SendQueue.Count != 0)
				{
					m_Log.Write("WsConnectionBase.Actor_SendAsyncResult -- sending next message ...");
					task = m_SendQueue.Peek();
					m_WebSocket.SendAsync(task.Data, SendAsyncResult);
				}

				m_Log.Write("WsConnectionBase.Actor_SendAsyncResult -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.Actor_SendAsyncResult -- {0}", e);
			}
		}

		/// <summary>
		/// Receives the library's own log output. Error and Fatal map to Error, Warn to Warning,
		/// and every other level to Write.
		/// </summary>
		protected void WebSocketLog(LogData logData, string text)
		{
			if (logData.Level == LogLevel.Error || logData.Level == LogLevel.Fatal)
			{
				m_Log.Error("WsConnectionBase.WebSocketLog -- {0}", logData.Message);
			}
			else if (logData.Level == LogLevel.Warn)
			{
				m_Log.Warning("WsConnectionBase.WebSocketLog -- {0}", logData.Message);
			}
			else
			{
				m_Log.Write("WsConnectionBase.WebSocketLog -- {0}", logData.Message);
			}
		}

		/// <summary>
		/// These four are the entry points for socket events. Each only posts to the actor, so
		/// events are handled through the same actor as sends and closes.
		/// </summary>
		protected void WebSocket_OnOpen(object sender, EventArgs e)
		{
			m_Actor.Post(() => Actor_WebSocket_OnOpen(sender, e));
		}

		protected void WebSocket_OnClose(object sender, CloseEventArgs e)
		{
			m_Actor.Post(() => Actor_WebSocket_OnClose(sender, e));
		}

		protected void WebSocket_OnError(object sender, ErrorEventArgs e)
		{
			m_Actor.Post(() => Actor_WebSocket_OnError(sender, e));
		}

		protected void WebSocket_OnMessage(object sender, MessageEventArgs e)
		{
			m_Actor.Post(() => Actor_WebSocket_OnMessage(sender, e));
		}

		private void DiscardAllSendingTask()
		{
			while (m_SendQueue.Count != 0)
			{
				SendMessageTask task = m_SendQueue.Dequeue();
				task.TaskCompletionSource.TrySetResult(false);
			}
		}

		/// <summary>
		/// The callback given to SendAsync posts back onto the actor before the queue is touched.
		/// </summary>
		private void SendAsyncResult(bool result)
		{
			m_Actor.Post(() => Actor_SendAsyncResult(result));
		}

		/// <summary>
		/// Any exception from this call is logged, so it does not escape the calling actor method.
		/// </summary>
		private void RaiseOnOpen()
		{
			try
			{
				m_Actor.RunInDefaultSynchronizationContext(() => m_EventHandler.OnOpen(this));
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.RaiseOnOpen -- {0}", e);
			}
		}

		private void RaiseOnClose()
		{
			try
			{
				m_Actor.RunInDefaultSynchronizationContext(() => m_EventHandler.OnClose(this));
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.RaiseOnClose -- {0}", e);
			}
		}

		private void RaiseOnMessage(string message)
		{
			try
			{
				m_Actor.RunInDefaultSynchronizationContext(() => m_EventHandler.OnMessage(this, message));
			}
			catch (Exception e)
			{
				m_Log.Error("WsConnectionBase.RaiseOnMessage -- {0}", e);
			}
		}
	}
}
