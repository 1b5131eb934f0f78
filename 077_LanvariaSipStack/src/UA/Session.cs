using System;
using System.Net;
using System.Text;

namespace Lanvaria.SipStack.UA
{
	/// <summary>
	/// Base for a signalling session bound to one dialog. It dispatches transaction events to the
	/// abstract handlers and fills standard headers from the dialog state.
	/// </summary>
	public abstract class Session : Lanvaria.SipStack.Transactions.ITransactionUser
	{
		#region Protected fields
		/// <summary>
		/// Диалог сессии
		/// </summary>
		protected Dialog m_Dialog;

		/// <summary>
		/// Менеджер транзакций
		/// </summary>
		protected Transactions.ITransactionManager m_TransactionManager;

		/// <summary>
		/// Sends the keep-alive packets.
		/// </summary>
		protected Transport.ITransportManager m_TransportManager;

		/// <summary>
		/// Receives trace and error output from this class.
		/// </summary>
		protected Common.Logging.Log m_Log;

		/// <summary>
		/// Уникальное имя сессии
		/// </summary>
		protected string m_SessionID = "";

		/// <summary>
		/// Флаг запуска КипАлив таймера
		/// </summary>
		private volatile bool m_KeepAliveStarted;

		/// <summary>
		/// Callback handed to the global timer; it runs OnKeepAliveTimer.
		/// </summary>
		private Lanvaria.Common.Utils.MethodInvokerSimple m_KeepAliveTimerCallback;

		/// <summary>
		/// Переназначенная обработка принятого запроса.
		/// В классах-наследниках нужно переопределить этот метод.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="request"></param>
		protected abstract void OnRequestReceived(Transactions.ITransaction transaction, Protocol.SipMessage request);
		/// <summary>
		/// Переназначенная обработка принятого ответа.
		/// В классах-наследниках нужно переопределить этот метод.
		/// </summary>
		protected abstract void OnResponseReceived(Transactions.ITransaction transaction, Protocol.SipMessage response);
		/// <summary>
		/// Переназначеный метод TransportError.
		/// В классах-наследниках нужно переопределить этот метод.
		/// </summary>
		/// <param name="transaction"></param>
		protected abstract void OnTransportError(Transactions.ITransaction transaction);
		/// <summary>
		/// Переназначений метод срабатывания таймера.
		/// В классах-наследниках нужно переопределить этот метод.
		/// </summary>
		/// <param name="transaction"></param>
		protected abstract void OnTransactionTimeout(Transactions.ITransaction transaction);

		/// <summary>
		/// Объект для синхронизации таймера
		/// </summary>
		private object m_KeepAliveTimer = new object();


		#endregion


		#region  Public Methods/Properties
		public Session(Common.Logging.Log log, Transactions.ITransactionManager transactionManager, Transport.ITransportManager transportManager, Dialog dialog)
		{
			// All four dependencies are required. Any null throws before a field is assigned.
			if(log == null)
				throw new ArgumentNullException("log");
			if(transactionManager == null)
				throw new ArgumentNullException("transactionManager");
			if(transportManager == null)
				throw new ArgumentNullException("transportManager");
            if(dialog == null)
                throw new ArgumentNullException("dialog");

			m_Log = log;
			m_TransactionManager = transactionManager;
			m_TransportManager = transportManager;
			m_Dialog = dialog;

			// The delegate is created once, so every start passes the same callback instance.
			m_KeepAliveTimerCallback = new Common.Utils.MethodInvokerSimple(OnKeepAliveTimer);
		}
		/// <summary>
		/// Завершает сессию.
		/// Останавливает таймеры диалога.
		/// </summary>
		public virtual void Terminate()
		{
			// Terminate takes the dialog lock. It stops the keep-alive timer before marking the
			// dialog TERMINATED, so no keep-alive is started from this call after the state
			// change.
			lock(m_Dialog)
			{
				m_Log.Write("Session.Terminate --");
				this.StopKeepAliveTimer();
				m_Dialog.State = Dialog.EDialogState.TERMINATED;
			}
		}
		public void Transaction_MessageReceived(Transactions.ITransaction transaction, Protocol.SipMessage message)
		{
			// A null message is dropped without reaching either handler.
			if(message != null)
			{
				// Requests and responses are told apart only by the start line.
				if(message.StartLine.IsRequest)
					this.OnRequestReceived(transaction, message);
				else
					this.OnResponseReceived(transaction, message);
			}
		}
		public void Transaction_TransportError(Transactions.ITransaction transaction)
		{
			this.OnTransportError(transaction);
		}
		public void Transaction_TimerExpired(Transactions.ITransaction transaction)
		{
			this.OnTransactionTimeout(transaction);
		}

		#endregion

 
		#region Public Properties
		public Dialog Dialog
		{
			get{return m_Dialog;}
		}
		/// <summary>
		/// Свойство задает и позволяет получить уникальное имя сессии.
		/// </summary>
		public string SessionID
		{
			get{return m_SessionID;}
			set{m_SessionID = value;}
		}
		#endregion


		#region Protected Methods
		/// <summary>
		/// Заполняет заголовки запроса, передаваемые внтури диалога.
		/// </summary>
		/// <param name="request"></param>
		protected void CreateGeneralRequestInsideDialog(Protocol.SipMessage request)
		{
			//Устанавливаем удаленную точку в запросе
			request.RemotePoint = new IPEndPoint(m_Dialog.RemoteRecvPoint.Address, m_Dialog.RemoteRecvPoint.Port);

			//Устанавливаем локальную точку в запросе
			request.LocalPoint = new IPEndPoint(m_Dialog.LocalSendPoint.Address, m_Dialog.LocalSendPoint.Port);

			//Создаем бранч
			if(request.Via == null)
				request.Via = new Protocol.Via();

			//Заполняем транспортный протокол
			if(request.Via.TransportProtocol == "")
				request.Via.TransportProtocol = m_Dialog.TransportProtocol;

			//Заполняем адрес хоста в Via
			if(request.Via.Host == "")
                request.Via.Host = request.LocalPoint.Address.ToString();

			//Заполняем порт в Via
			if(request.Via.Port == 0)
				request.Via.Port = request.LocalPoint.Port;

			//Все что ниже начинается с z9hG4bK - просто константа
			if(!request.Via.HeaderParams.Contains("branch"))
				request.Via.HeaderParams["branch"] = this.GenerateBranch();
			
			//Создаем заголовок To
			if(request.To == null)
				request.To = new Protocol.To();

			//Устанавливаем в To уже известный URI удаленного участника диалога
			request.To.Uri.CopyFrom(m_Dialog.RemoteURI);
			//и его тэг
			request.To.HeaderParams["tag"] = m_Dialog.RemoteTag;
			
			//Создаем заголовок From
			if(request.From == null)
				request.From = new Protocol.From();

			//В From заносим локальный URI
			request.From.Uri.CopyFrom(m_Dialog.LocalURI);
			//и локальный тэг
			request.From.HeaderParams["tag"] = m_Dialog.LocalTag;
			
			//Если нет заголовка CallID, то создаем его
			if(request.CallID == null)
				request.CallID = new Protocol.SipHeader();

			//Устанавливаем в него идентификатор текущей сессии
			request.CallID.HeaderValue = m_Dialog.CallID;
			
			//Создаем заголовок CSeq
			if(request.CSeq == null)
				request.CSeq = new Protocol.CSeq();

			//Устанавливаем в нем метод, взятый из Request-Line
			request.CSeq.Method = request.StartLine.Method;
			
			//Если метод не ACK и не CANCEL, то увеличиваем
			//локальный CSeq в диалоге, и заносим это значение в заголовок CSeq.
			//Это обеспечивает правильный порядок нумерации CSeq в рамках обной сессии.
			if(request.CSeq.Method != "ACK" && request.CSeq.Method != "CANCEL")
			{
				// Incremented before use, so if LocalCSeq was 5 this request carries 6. ACK and
				// CANCEL keep whatever number the header already has and do not advance the dialog
				// counter.
				m_Dialog.LocalCSeq++;
				request.CSeq.Sequence = m_Dialog.LocalCSeq;
			}

			//В случае, если метод REGISTER используем URI удаленного участника
			if(request.StartLine.Method == "REGISTER")
			{
				// For REGISTER the user part and the port are cleared from the Request-URI. Port 0
				// means unset throughout this file.
				request.StartLine.RequestUri.CopyFrom(m_Dialog.RemoteURI);
				request.StartLine.RequestUri.User = "";
				request.StartLine.RequestUri.Port = 0;
			}
			//В случае, когда обмен идет в рамках сессии, а Route Set пуст,
			//используем Contact удаленного участника диалога
			else if(m_Dialog.RouteSet.Count == 0)
			{
				// With no route set the request goes straight to the remote contact, so any Route
				// headers already on the request are removed.
				request.StartLine.RequestUri.CopyFrom(m_Dialog.RemoteContact);
				//Очищаем Route Set, чтобы не проложить путь не по тому пути
				request.RouteList.Clear();
			}
			//Иначе используем Route Set
			else 
			{
				// Only the first entry decides between the lr rules and the rules without lr.
				Protocol.SipUri top = m_Dialog.RouteSet[0];		//Первая строчка в Route Set для текущего диалога

				//Если первая строчка проходит через lr, то идем по правилам в RFC3261
				if(top.Params.Contains("lr"))
				{
					//RequestURI содержит remote target
					request.StartLine.RequestUri.CopyFrom(m_Dialog.RemoteContact);

					//Route  Set содержит список точек через которые нужно пройти
					for(int i = 0; i < m_Dialog.RouteSet.Count; i++)
					{
						// With lr, every route set entry becomes a Route header in order, and the
						// remote contact stays in the Request-URI.
						Protocol.Route r = new Protocol.Route();
						r.Uri.CopyFrom(m_Dialog.RouteSet[i]);
						request.RouteList.Add(r);
					}
				}
					//А если нет то идем по правилам в RFC2543
				else
				{
					//RequestURI берем из Route Set, а remote target добавляем в конец Route Set.
					request.StartLine.RequestUri.CopyFrom(top);

					// Starts at 1 because entry 0 already went into the Request-URI. Routes A, B,
					// C with no lr give Request-URI A, then Route B, Route C, and finally the
					// remote contact.
					for(int i = 1; i < m_Dialog.RouteSet.Count; i++)
					{
						Protocol.Route r = new Protocol.Route();
						r.Uri.CopyFrom(m_Dialog.RouteSet[i]);
						request.RouteList.Add(r);
					}

					Protocol.Route contactRoute = new Protocol.Route();
					contactRoute.Uri.CopyFrom(m_Dialog.RemoteContact);
					request.RouteList.Add(contactRoute);
				}
			}

			//Создаем заголовок контакт
			if(request.Contact == null)
				request.Contact = new Protocol.Contact();

			//Заполняем URI локального участника сессии
			request.Contact.Uri.CopyFrom(m_Dialog.LocalContact);
		}
		/// <summary>
		/// Заполняет заголовки запроса, передаваемые вне диалога.
		/// </summary>
		/// <param name="request"></param>
		protected void CreateGeneralRequestOutsideDialog(Protocol.SipMessage request)
		{
			//Создаем заголовок To
			if(request.To == null)
				request.To = new Protocol.To();

			//Заполняем в нем схему URI
			if(request.To.Uri.Scheme == "")
				request.To.Uri.Scheme = "sip";

			//Удаляем у To параметр tag, если конечно он есть
			request.To.HeaderParams.Remove("tag");

			
			//Создаем заголовок From
			if(request.From == null)
				request.From = new Protocol.From();

			//Заполняем в нем схему URI
			if(request.From.Uri.Scheme == "")
				request.From.Uri.Scheme = "sip";

			//Если нет тэга From, то генерируем его
			if(!request.From.HeaderParams.Contains("tag"))
				request.From.HeaderParams["tag"] = this.GenerateTag();


			//Заполняем схему RequestUri
			if(request.StartLine.RequestUri.Scheme == "")
				request.StartLine.RequestUri.Scheme = "sip";

			//Если REGISTER, то пользователя в RequestUri надо брать из To
			if(request.StartLine.RequestUri.User == "" && request.StartLine.Method != "REGISTER")
				//Заполняем пользователя в RequestUri
				request.StartLine.RequestUri.User = request.To.Uri.User;

			//Заполняем хост в RequestUri
			if(request.StartLine.RequestUri.Host == "")
				request.StartLine.RequestUri.Host = request.To.Uri.Host;

			//Создаем заголовок CSeq
			if(request.CSeq == null)
				request.CSeq = new Protocol.CSeq();

			//Устанавливаем по-умолчанию значения нумерации
			if(request.CSeq.Sequence == 0)
				request.CSeq.Sequence = 1;

			//Устанавливаем метод в ЦСек
			if(request.CSeq.Method == "")
				request.CSeq.Method = request.StartLine.Method;

			
			//Создаем заголовок CAll-ID, т.к. в нем сгенерится хэш, который будет использоватьтся
			//как иникальное имя диалога.
			if(request.CallID == null)
				request.CallID = new Protocol.SipHeader();


			//Создаем Max-Forwards
			if(request.MaxForwards == null)
				request.MaxForwards = new Protocol.MaxForwards();

			//По умолчанию он равен 70
			if(request.MaxForwards.UintValue == 0)
				request.MaxForwards.UintValue = 70;


			//Создаем заголовок Via
			if(request.Via == null)
				request.Via = new Protocol.Via();

			//Устанавливаем транспортный протокол по умолчанию
			if(request.Via.TransportProtocol == "")
				request.Via.TransportProtocol = "UDP";

			//Устанавливаем хост в Via, если его нет
			if(request.Via.Host == "")
                request.Via.Host = request.LocalPoint.Address.ToString();

			//Устанавливаем порт в Via, если его нет
			if(request.Via.Port == 0)
				request.Via.Port = request.LocalPoint.Port;

			//Все что ниже начинается с z9hG4bK - просто константа
			if(!request.Via.HeaderParams.Contains("branch"))
				request.Via.HeaderParams["branch"] = this.GenerateBranch();


			//Создаем заголовок Contact
			if(request.Contact == null)
				request.Contact = new Protocol.Contact();

			//Заполняем в нем схему
			if(request.Contact.Uri.Scheme == "")
				request.Contact.Uri.Scheme = "sip";

			//Заполняем пользователя
			if(request.Contact.Uri.User == "")
				request.Contact.Uri.User = request.From.Uri.User;

			//Устанавливаем хост в Contact, если его нет
			if(request.Contact.Uri.Host == "")
                request.Contact.Uri.Host = request.LocalPoint.Address.ToString();

			//Устанавливаем порт в Contact, если его нет
			if(request.Contact.Uri.Port == 0)
				request.Contact.Uri.Port = request.LocalPoint.Port;
		}
		/// <summary>
		/// Заполняет заголовки отменяющего запроса.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancel"></param>
		protected void CreateCancelRequest(Protocol.SipMessage request, Protocol.SipMessage cancel)
		{
			//Request-URI
			cancel.StartLine.RequestUri.CopyFrom(request.StartLine.RequestUri);
			cancel.StartLine.Method = "CANCEL";
			//Call-ID
			cancel.CallID = new Protocol.SipHeader();
			// The cancel reuses the request's Call-ID and CSeq number, with the method set to
			// CANCEL.
			cancel.CallID.CopyFrom(request.CallID);
			//CSeq
			cancel.CSeq = new Protocol.CSeq(request.CSeq.Sequence, "CANCEL");
			//From
			cancel.From = new Protocol.From();
			cancel.From.CopyFrom(request.From);
			//To
			cancel.To = new Protocol.To();
			cancel.To.CopyFrom(request.To);
			//Via
			cancel.Via = new Protocol.Via();
			// The Via is copied whole, so the cancel carries the same branch as the request it
			// cancels.
			cancel.Via.CopyFrom(request.Via);
			//RouteList
			foreach(Protocol.Route r in request.RouteList)
			{
				Protocol.Route route = new Protocol.Route();
				route.CopyFrom(r);
				cancel.RouteList.Add(route);
			}
			//ISocketChannel
			cancel.LocalPoint = new IPEndPoint(request.LocalPoint.Address, request.LocalPoint.Port);
			// The cancel is sent from and to the same endpoints as the original request.
			cancel.RemotePoint = new IPEndPoint(request.RemotePoint.Address, request.RemotePoint.Port);
		}
		/// <summary>
		/// Заполняет обязательные заголовки в ответах.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		protected void CreateGeneralResponse(Protocol.SipMessage request, Protocol.SipMessage response)
		{
			//Если нет причины ответа, то следует сгенерить ее на основании кода
			if(response.StartLine.ReasonPhrase == "" && response.StartLine.StatusCode != 0)
				response.StartLine.ReasonPhrase = Protocol.SipTypes.StatusCodeToText(response.StartLine.StatusCode);
			//Для 100 Trying
			if(response.StartLine.StatusCode == Protocol.EStatusCode.CODE_100_TRYING && request.Timestamp != null)
			{
				response.Timestamp = new Protocol.SipHeader();
				response.Timestamp.CopyFrom(request.Timestamp);
			}
			//к From
			if(response.From == null)
				response.From = new Protocol.From();
			// From, Call-ID and CSeq are always overwritten from the request, even when the
			// response already has them.
			response.From.CopyFrom(request.From);
			//к Call-ID
			if(response.CallID == null)
				response.CallID = new Protocol.SipHeader();
			response.CallID.CopyFrom(request.CallID);
			//к CSeq
			if(response.CSeq == null)
				response.CSeq = new Protocol.CSeq();
			response.CSeq.CopyFrom(request.CSeq);
			//все Via, начиная с верхнего
			response.ViaList.Clear();
			// The list is cleared first so Vias are not duplicated. The request's Vias are copied
			// in their original order, top first.
			for(int i = 0; i < request.ViaList.Count; i++)
			{
				Protocol.Via req = request.ViaList[i];
				Protocol.Via resp = new Protocol.Via();
				resp.CopyFrom(req);
				response.ViaList.Add(resp);
			}
			//To
			if(response.To == null)
				response.To = new Protocol.To();
			response.To.CopyFrom(request.To);
			//если не сущ тег То в запросе и ответ не 100 Trying, то создать его и послать в ответе.
			if(!response.To.HeaderParams.Contains("tag") && response.StartLine.StatusCode != Protocol.EStatusCode.CODE_100_TRYING)
			{
				if(m_Dialog.LocalTag == null || m_Dialog.LocalTag == "")
					m_Dialog.LocalTag = this.GenerateTag();
				response.To.HeaderParams["tag"] = m_Dialog.LocalTag;
			}
			//если локальная точка ответа не задана, то берем ее из диалога
			if(response.LocalPoint.Address.Equals(IPAddress.Any) && response.LocalPoint.Port == 0)
			{
                response.LocalPoint = new IPEndPoint(m_Dialog.LocalSendPoint.Address, m_Dialog.LocalSendPoint.Port);
			}
			//если удаленная точка ответа не задана, то берем ее из диалога
			if(response.RemotePoint.Address.Equals(IPAddress.Any) && response.RemotePoint.Port == 0)
			{
				response.RemotePoint = new IPEndPoint(m_Dialog.RemoteRecvPoint.Address, m_Dialog.RemoteRecvPoint.Port);
			}
			//Contact
			if(response.Contact == null)
				response.Contact = new Protocol.Contact();
			if(response.Contact.Uri.Scheme == "")
				response.Contact.Uri.Scheme = response.To.Uri.Scheme;

			//User добавляем
			if(response.Contact.Uri.User == "")
				response.Contact.Uri.User = response.To.Uri.User;

			//Устанавливаем хост в Contact, если его нет
			if(response.Contact.Uri.Host == "")
                response.Contact.Uri.Host = response.LocalPoint.Address.ToString();

			//Устанавливаем порт в Contact, если его нет
			if(response.Contact.Uri.Port == 0)
				response.Contact.Uri.Port = response.LocalPoint.Port;
		}
		/// <summary>
		/// Возвращает сгенерированный бранч (часть Via заголовка)
		/// 
		/// May also contain the mandatory prefix “z9hG4bK plus 32 hexidecimal characters”, to ensure a globally unique branch ID.
		/// This prefix ensures conformity with RFC 3261, which requires that the branch ID be globally unique (since we are still using a
		/// stateless algorithm ala RFC 2543).
		/// </summary>
		/// <returns></returns>
		protected string GenerateBranch()
		{
			StringBuilder gen = new StringBuilder();
			// Each call yields the fixed prefix followed by a new hash string, so every call gives
			// a new branch.
			gen.Append("z9hG4bK");
			gen.Append(Protocol.SipMessage.GenerateHashString());
			return gen.ToString();
		}
		/// <summary>
		/// Возвращает сгенерированный тэг (URI параметр From или To)
		/// </summary>
		/// <returns></returns>
		protected string GenerateTag()
		{
			// Tags and Call-IDs come from the same hash generator as branches, without the prefix.
			return Protocol.SipMessage.GenerateHashString();
		}
		/// <summary>
		/// Возвращает сгенерированный ID диалога (Call-ID)
		/// </summary>
		/// <returns></returns>
		protected string GenerateCallID()
		{
			return Protocol.SipMessage.GenerateHashString();
		}

		protected void StartKeepAliveTimer(int interval)
		{
			// A second start while the timer is running does nothing, so the first interval is
			// kept.
			if(!m_KeepAliveStarted)
			{
				m_Log.Write("Session.StartKeepAliveTimer -- interval = {0}", interval);

				// The timer is keyed by the m_KeepAliveTimer object, and StopTimer uses the same
				// object to find it.
				GlobalTimer.StartTimer(m_KeepAliveTimer, interval, m_KeepAliveTimerCallback, false);
				m_KeepAliveStarted = true;
			}
		}
		protected void StopKeepAliveTimer()
		{
			if(m_KeepAliveStarted)
			{
				m_Log.Write("Session.StopKeepAliveTimer --");

				// Stopping when the timer was never started does nothing.
				GlobalTimer.StopTimer(m_KeepAliveTimer);
				m_KeepAliveStarted = false;
			}
		}
		private void OnKeepAliveTimer()
		{
			try
			{
				// The flag is checked again on each tick because a tick may already be running
				// when StopKeepAliveTimer clears it. The field is volatile so the timer thread
				// sees the cleared value.
				if(m_KeepAliveStarted == true)
				{
					double delay;
					// The delay output is not used. The same static bytes go from the dialog's
					// local send point to its remote receive point on every tick.
					m_TransportManager.SendMessage(m_KeepAliveDate, m_Dialog.LocalSendPoint, m_Dialog.RemoteRecvPoint, out delay);
				}
			}
			catch(System.Exception exc)
			{
				// Send failures are only logged and are not passed on to the timer.
				m_Log.Error("Session.OnKeepAliveTimer -- {0}", exc);
			}
		}
		#endregion

		#region Data constants
		/// <summary>
		/// Shared by all sessions and sent unchanged on every keep-alive tick.
		/// </summary>
		static byte[] m_KeepAliveDate = new byte[] {0x0D, 0x0A, 0x0D, 0x0A};
		#endregion
	}
}
