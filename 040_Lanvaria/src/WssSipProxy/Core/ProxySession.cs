using System;
using System.Collections.Generic;
using System.Linq;
using Lanvaria.Common.Logging;
using Lanvaria.Common.Threading;
using Lanvaria.SipStack.Protocol;

namespace Lanvaria.WssSipProxy.Core
{
	/// <summary>
	/// Pairs one incoming and one outgoing WebSocket connection and forwards each SIP message to
	/// the opposite side. The Via transport is rewritten from WSS to WS on requests and restored on
	/// the matching response.
	/// </summary>
	internal class ProxySession
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="id">Идентификатор сессии.</param>
		/// <param name="incomingConnection">Входящее соединение.</param>
		/// <param name="outgoingConnection">Исходящее соединение.</param>
		public ProxySession(
			string id,
			ILog log,
			ILog trnLog,
			IncomingWsConnection incomingConnection,
			OutgoingWsConnection outgoingConnection)
		{
			// An empty id is rejected as well as null, because the id is also used as the log
			// prefix.
			if (string.IsNullOrEmpty(id)) { throw new ArgumentNullException("id"); }
			if (log == null) { throw new ArgumentNullException("log"); }
			if (trnLog == null) { throw new ArgumentNullException("trnLog"); }
			if (incomingConnection == null) { throw new ArgumentNullException("incomingConnection"); }
			if (outgoingConnection == null) { throw new ArgumentNullException("outgoingConnection"); }

			this.ID = id;
			// Every general log line from this session carries the session id as its prefix.
			m_Log = new LogWithPrefix(log, id);
			// Full message texts go to this separate log, not the prefixed session log.
			m_TrnLog = trnLog;
			this.IncomingConnection = incomingConnection;
			this.OutgoingConnection = outgoingConnection;
		}
		ILog m_Log = null;
		ILog m_TrnLog = null;

		/// <summary>
		/// Обрабатывает событие открытия соединения.
		/// </summary>
		public void OnConnectionOpen(IWsConnection connection)
		{
			if (connection == null) { throw new ArgumentNullException("connection"); }

			// All public handlers only post work to the actor. Flags, queue and transaction tables
			// are touched only inside posted actions, so the actor's ordering governs all session
			// state.
			m_Actor.Post(() => Actor_OnConnectionOpen(connection));
		}

		/// <summary>
		/// Обрабатывает событие получения сообщения по соединению.
		/// </summary>
		/// <param name="connection">Соединение, по которому получено сообщение.</param>
		/// <param name="message">Полученное сообщение.</param>
		public void OnConnectionMessage(IWsConnection connection, string message)
		{
			if (connection == null) { throw new ArgumentNullException("connection"); }
			// Empty messages are rejected before posting, so the actor never sees them.
			if (string.IsNullOrEmpty(message)) { throw new ArgumentNullException("message"); }

			m_Actor.Post(() => Actor_OnConnectionMessage(connection, message));
		}

		/// <summary>
		/// Обрабатывает событие закрытия соединения.
		/// </summary>
		public void OnConnectionClose(IWsConnection connection)
		{
			if (connection == null) { throw new ArgumentNullException("connection"); }

			m_Actor.Post(() => Actor_OnConnectionClose(connection));
		}

		/// <summary>
		/// Возвращает или устанавливает идентификатор сессии.
		/// </summary>
		public string ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}
		string m_ID = null;

		/// <summary>
		/// Возвращает или устанавливает входящее соединение.
		/// </summary>
		public IWsConnection IncomingConnection
		{
			get { return m_IncomingConnection; }
			private set { m_IncomingConnection = value; }
		}
		IWsConnection m_IncomingConnection = null;

		/// <summary>
		/// Возвращает или устанавливает исходящее соединение.
		/// </summary>
		public IWsConnection OutgoingConnection
		{
			get { return m_OutgoingConnection; }
			private set { m_OutgoingConnection = value; }
		}
		IWsConnection m_OutgoingConnection = null;

		IActor m_Actor = new Actor();
		bool m_IncomingConnected = false;
		bool m_OutgoingConnected = false;

		/// <summary>
		/// Активный транзакции с входящей стороны, ключами являются Branch сообщений.
		/// </summary>
		Dictionary<string, Transaction> m_IncomingToOutgoingTransactions = new Dictionary<string, Transaction>();

		/// <summary>
		/// Активный транзакции с исходящей стороны, ключами являются Branch сообщений.
		/// </summary>
		Dictionary<string, Transaction> m_OutgoingToIncomingTransactions = new Dictionary<string, Transaction>();

		/// <summary>
		/// Принятые сообщения, ожидающие соединения цепочки коннекторов. 
		/// </summary>
		Queue<Tuple<IWsConnection, string>> m_ReceivedMessages = new Queue<Tuple<IWsConnection, string>>();

		/// <summary>
		/// Обрабатывает событие открытия соединения.
		/// </summary>
		private void Actor_OnConnectionOpen(IWsConnection connection)
		{
			// Exceptions are logged and not rethrown, so a failure ends only the handling of this
			// event.
			try
			{
				m_Log.Write("ProxySession.Actor_OnConnectionOpen -- connection: '{0}' ...", connection.ID);

				if (connection == IncomingConnection)
				{
					m_IncomingConnected = true;
				}
				else if (connection == OutgoingConnection)
				{
					m_OutgoingConnected = true;
				}

				// Если соединения цепочки коннекторов открыты
				if (m_IncomingConnected && m_OutgoingConnected)
				{
					// Необходимо отправить полученные сообщения от входящего коннектора
					while (m_ReceivedMessages.Count != 0)
					{
						var receivedMessage = m_ReceivedMessages.Dequeue();
						Actor_OnConnectionMessage(receivedMessage.Item1, receivedMessage.Item2);
					}
				}

				m_Log.Write("ProxySession.Actor_OnConnectionOpen -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("ProxySession.Actor_OnConnectionOpen -- {0}", e);
			}
		}

		/// <summary>
		/// Обрабатывает событие получения сообщения по соединению сессии.
		/// </summary>
		/// <param name="connection">Соединение, по которому получено сообщение.</param>
		private void Actor_OnConnectionMessage(IWsConnection connection, string message)
		{
			try
			{
				m_Log.Write("ProxySession.Actor_OnConnectionMessage -- connection: '{0}', length: {1} ...", connection.ID, message.Length);

				// A message that arrives before the incoming side is open is dropped, not queued.
				if (m_IncomingConnected == false)
				{
					m_Log.Warning("ProxySession.Actor_OnConnectionMessage -- incoming connection not connected.");
					return;
				}

				// While only the incoming side is open, messages are held and replayed once the
				// outgoing side opens.
				if (m_OutgoingConnected == false)
				{
					m_Log.Warning("ProxySession.Actor_OnConnectionMessage -- outgoing connection not connected.");
					m_ReceivedMessages.Enqueue(new Tuple<IWsConnection, string>(connection, message));
					return;
				}

				// Text that cannot be parsed is dropped and is not written to the transaction log.
				SipMessage parsedMessage = TryParseSipMessage(message);
				if (parsedMessage == null)
				{
					m_Log.Warning("ProxySession.Actor_OnConnectionMessage -- TryParseSipMessage() failed.");
					return;
				}

				// The received message is logged before it is modified, so the log shows the
				// transport exactly as it arrived.
				LogReceivedMessage(connection, parsedMessage);

				HandleSipMessage(connection, parsedMessage);

				m_Log.Write("ProxySession.Actor_OnConnectionMessage -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("ProxySession.Actor_OnConnectionMessage -- {0}", e);
			}
		}

		/// <summary>
		/// Обрабатывает событие закрытия соединений сессии.
		/// </summary>
		/// <param name="connection">Закрытое соединение сессии.</param>
		private void Actor_OnConnectionClose(IWsConnection connection)
		{
			try
			{
				m_Log.Write("ProxySession.Actor_OnConnectionClose -- connection: '{0}' ...", connection.ID);

				// Closing either connection marks both sides closed. Every later message is then
				// dropped at the incoming check.
				m_IncomingConnected = false;
				m_OutgoingConnected = false;

				m_Log.Write("ProxySession.Actor_OnConnectionClose -- ok.");
			}
			catch (Exception e)
			{
				m_Log.Error("ProxySession.Actor_OnConnectionClose -- {0}", e);
			}
		}

		/// <summary>
		/// Пытается прочитать SIP-сообщение из заданного текста.
		/// </summary>
		/// <param name="text">Текст сообщения.</param>
		/// <returns>SipMessage или null</returns>
		private SipMessage TryParseSipMessage(string text)
		{
			try
			{
				SipMessage parsedMessage = new SipMessage();
				// A false result from Parse and an exception both yield null.
				if (parsedMessage.Parse(text)) { return parsedMessage; }
			}
			catch (Exception e)
			{
				m_Log.Error("ProxySession.TryParseSipMessage -- {0}", e);
			}

			return null;
		}

		/// <summary>
		/// Обрабатывает заданное SIP-сообщение.
		/// </summary>
		/// <param name="connection">Соединение, по которому получено сообщение.</param>
		/// <param name="message">SIP-сообщение.</param>
		private void HandleSipMessage(IWsConnection connection, SipMessage message)
		{
			// Это запрос или ответ?
			if (message.IsRequest)
			{
				if (connection == IncomingConnection)
				{
					PrepareRequestFromIncomingToOutgoing(message);
				}
				else // outgoingConnection
				{
					PrepareRequestFromOutgoingToIncoming(message);
				}
			}
			else // is response
			{
				if (connection == IncomingConnection)
				{
					PrepareResponseFromIncomingToOutgoing(message);
				}
				else // outgoingConnection
				{
					PrepareResponseFromOutgoingToIncoming(message);
				}
			}

			string modifiedMessageText = message.ToString();
			// Any connection other than IncomingConnection is treated as the outgoing one.
			IWsConnection destConnection = (connection == IncomingConnection) ? OutgoingConnection : IncomingConnection;
			// The sent message is logged after modification, so the log shows the rewritten
			// transport.
			LogSendingMessage(destConnection, message);
			// The send is not awaited. A false result is only logged, and the transaction entry
			// made for this message stays in place.
			destConnection.SendMessageAsync(modifiedMessageText).ContinueWith(task =>
			{
				if (task.Result == false)
				{
					m_Log.Warning("ProxySession.HandleSipMessage -- connection.SendMessageAsync() failed.");
				}
			});
		}

		/// <summary>
		/// Подготавливает запрос с входящей стороны для отправки.
		/// </summary>
		/// <param name="request">Запрос</param>
		private void PrepareRequestFromIncomingToOutgoing(SipMessage request)
		{
			SipMessage originalRequest = null;
			// The copy is taken before the transport rewrite, so it keeps the sender's value (e.g.
			// WSS) for the later restore. ACK gets no response, so no copy or transaction is kept
			// for it.
			if (IsAck(request) == false)
			{
				originalRequest = new SipMessage();
				originalRequest.CopyFrom(request);
			}

			// Only the exact value "WSS" is rewritten. Any other transport passes through
			// unchanged.
			if (request.Via.TransportProtocol == "WSS")
			{
				request.Via.TransportProtocol = "WS";
			}

			// ACK is forwarded with the rewritten Via but is not tracked.
			if (IsAck(request)) { return; }

			Transaction transaction = new Transaction();
			transaction.ID = GetBranch(request);
			transaction.OriginalRequest = originalRequest;
			transaction.ModifiedRequest = new SipMessage();
			transaction.ModifiedRequest.CopyFrom(request);
			// Dictionary.Add throws on a repeated branch. The exception is caught and logged in
			// Actor_OnConnectionMessage, and that request is not forwarded.
			m_IncomingToOutgoingTransactions.Add(transaction.ID, transaction);
		}

		/// <summary>
		/// Подготавливает запрос с исходящей стороны для отправки.
		/// </summary>
		/// <param name="request">Запрос</param>
		private void PrepareRequestFromOutgoingToIncoming(SipMessage request)
		{
			SipMessage originalRequest = null;
			if (IsAck(request) == false)
			{
				originalRequest = new SipMessage();
				originalRequest.CopyFrom(request);
			}

			if (request.Via.TransportProtocol == "WSS")
			{
				request.Via.TransportProtocol = "WS";
			}

			if (IsAck(request)) { return; }

			Transaction transaction = new Transaction();
			transaction.ID = GetBranch(request);
			transaction.OriginalRequest = originalRequest;
			transaction.ModifiedRequest = new SipMessage();
			transaction.ModifiedRequest.CopyFrom(request);
			m_OutgoingToIncomingTransactions.Add(transaction.ID, transaction);
		}

		/// <summary>
		/// Подготавливает ответ с входящей стороны для отправки.
		/// </summary>
		/// <param name="response">Ответ</param>
		private void PrepareResponseFromIncomingToOutgoing(SipMessage response)
		{
			Transaction transaction = null;
			// A response is matched to a request from the other side by the Via branch. If there
			// is no match, the response is still forwarded, with its Via untouched.
			if (m_OutgoingToIncomingTransactions.TryGetValue(GetBranch(response), out transaction) == false)
			{
				m_Log.Warning("ProxySession.PrepareResponseFromIncomingToOutgoing -- transaction not found.");
				return;
			}

			// The entry is removed on the first final response that matches. A later response with the
			// same branch finds no transaction and keeps its transport.
			if (!response.Is1xxResponse) { m_OutgoingToIncomingTransactions.Remove(transaction.ID); }
			// Restores the value seen on the original request. Example: a request arrives with WSS
			// and is sent on as WS. The reply carries WS and is returned with WSS.
			response.Via.TransportProtocol = transaction.OriginalRequest.Via.TransportProtocol;
		}

		/// <summary>
		/// Подготавливает ответ с исходящей стороны для отправки.
		/// </summary>
		/// <param name="response">Ответ</param>
		private void PrepareResponseFromOutgoingToIncoming(SipMessage response)
		{
			Transaction transaction = null;
			// Requests from the incoming side are looked up here, because their responses come
			// back over the outgoing connection.
			if (m_IncomingToOutgoingTransactions.TryGetValue(GetBranch(response), out transaction) == false)
			{
				m_Log.Warning("ProxySession.PrepareResponseFromOutgoingToIncoming -- transaction not found.");
				return;
			}

			if (!response.Is1xxResponse) { m_IncomingToOutgoingTransactions.Remove(transaction.ID); }
			response.Via.TransportProtocol = transaction.OriginalRequest.Via.TransportProtocol;
		}

		/// <summary>
		/// Возвращает Branch сообщения.
		/// </summary>
		private string GetBranch(SipMessage message)
		{
			// Uses the branch of the Via header that the message exposes. Transactions in both
			// tables are keyed by this value.
			return message.Via.HeaderParams["branch"];
		}

		/// <summary>
		/// Возвращает значение указывающие, что сообщение является подтверждением.
		/// </summary>
		private bool IsAck(SipMessage message)
		{
			// Method comparison is exact and case-sensitive.
			return (message.IsRequest && (message.StartLine.Method == "ACK"));
		}

		/// <summary>
		/// Транзакция с одной из строн  прокси.
		/// </summary>
		private class Transaction
		{
			/// <summary>
			/// Branch транзакции.
			/// </summary>
			public string ID
			{
				get { return m_ID; }
				set { m_ID = value; }
			}
			string m_ID = null;

			/// <summary>
			/// Исходный запрос, отправленный от одной из сторон прокси.
			/// </summary>
			public SipMessage OriginalRequest
			{
				get { return m_OriginalResuest; }
				set { m_OriginalResuest = value; }
			}
			SipMessage m_OriginalResuest = null;

			/// <summary>
			/// Модифицированный  запрос, который должен отправиться на другую сторону прокси.
			/// </summary>
			public SipMessage ModifiedRequest
			{
				get { return m_ModifiedResuest; }
				set { m_ModifiedResuest = value; }
			}
			SipMessage m_ModifiedResuest = null;
		}

		/// <summary>
		/// Выполняет логгирование передачи SIP-сообщения.
		/// </summary>
		private void LogSendingMessage(IWsConnection connection, SipMessage message)
		{
			string connectionType = ((connection == IncomingConnection) ? "INCOMING" : "OUTGOING");
			// The whole message text is written after the separator line.
			m_TrnLog.Write("SENDING to {0} connection:\n--------------------------------------------------------------------------------\n{1}", connectionType, message.ToString());
		}

		/// <summary>
		/// Выполняет логгирование приёма SIP-сообщения.
		/// </summary>
		private void LogReceivedMessage(IWsConnection connection, SipMessage message)
		{
			string connectionType = ((connection == IncomingConnection) ? "INCOMING" : "OUTGOING");
			m_TrnLog.Write("RECEIVED from {0} connection:\n--------------------------------------------------------------------------------\n{1}", connectionType, message.ToString());
		}
	}
}
