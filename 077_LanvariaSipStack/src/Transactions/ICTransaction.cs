using System;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transport;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;

namespace Lanvaria.SipStack.Transactions
{
    /// <summary>
    /// Клиентская транзакция INVITE
    /// </summary>
    internal class ICTransaction : Transaction
    {
        //Состояния:
        //Calling - получили запрос, отправили его в транспорт
        //Proceeding - прочитали 1xx
        //Completed - отправили ACK
        //Terminated

        private enum EState { IDLE, CALLING, PROCEEDING, COMPLETED, TERMINATED }

        /// <summary>
        /// State drives every handler; IDLE is the default value, so a new transaction accepts
        /// exactly one SendMessage before it moves on.
        /// </summary>
        private EState m_state;

        /// <summary>
        /// Timer B and timer D share this value of 32000 ms. Timer D runs only after a non-2xx
        /// final answer on an unreliable transport.
        /// </summary>
        public const int TIMER_D_INTERVAL = 32000;     //Таймер D. По умолчанию >32с

        private Object m_aTimer = new Object();        //Таймер повторной отправки запроса
        /// <summary>
        /// Each started flag is set and cleared under m_lock. A callback that fires after its Stop
        /// call finds the flag false and does nothing, so a late tick never resends or terminates
        /// twice.
        /// </summary>
        private volatile bool m_aStarted = false;      //Запущен ли таймер A
        private MethodInvokerSimple m_aCallback;

        private Object m_bTimer = new Object();        //Таймер интервала ожидания ответа
        private volatile bool m_bStarted = false;      //Запущен ли таймер B
        private MethodInvokerSimple m_bCallback;

        private Object m_dTimer = new Object();        //Таймер длительности транзакции
        private volatile bool m_dStarted = false;      //Запущен ли таймер D
        private MethodInvokerSimple m_dCallback;

        SipMessage m_ack;        //Строим Ack после получения ответа
        /// <summary>
        /// Doubles on each timer A tick, with no upper cap in this class. Intervals run T1, 2*T1,
        /// 4*T1 and so on until timer B (32000 ms) ends the transaction.
        /// </summary>
        int m_timerKoef = 1;     //Умножаем интервал повторной отправки SIP-сообщения на 2 каждый раз. Здесь множитель

        /// <summary>
        /// Конструктор. Создает транзакцию INVITE
        /// </summary>
        /// <param name="initialRequest">INVITE</param>
        /// <param name="manager">Менеджер транзакций</param>
        public ICTransaction(SipMessage initialRequest, ITransactionManager manager)
        {
            if (initialRequest == null)
                throw new ArgumentNullException("initialRequest");
            if (manager == null)
                throw new ArgumentNullException("manager");

            // The request is stored before the timers can exist, because OnTimerA resends
            // m_request and PrepareAck copies its headers.
            SaveRequest(initialRequest);
            m_TransactionManager = manager;
            m_aCallback = new MethodInvokerSimple(OnTimerA);
            m_bCallback = new MethodInvokerSimple(OnTimerB);
            m_dCallback = new MethodInvokerSimple(OnTimerD);
        }


        /// <summary>
        /// Запустить транзакцию на выполнение.
        /// </summary>
        /// <param name="msg">SIP-сообщение для отправки на удаленный узел</param>
        /// <returns>Флаг успешности инициализации транзакции</returns>
        public override bool SendMessage(SipMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");
            // Only an INVITE can start this transaction. Any other method returns false and leaves
            // the state IDLE.
            if (msg.StartLine.Method != "INVITE")
                return false;
            bool isOk = false;
            lock (m_lock)
            {
                // A second call after the first send does nothing and returns false. The first
                // message is never sent again from this method.
                if (m_state == EState.IDLE)
                {
                    isOk = IdleSendMessage(msg);
                }//idle
            }//lock
            return isOk;
        }


        /// <summary>
        /// Вызывается при получении сообщения, принадлежащего данной транзакции.
        /// </summary>
        /// <param name="msg">Принятое сообщение</param>
        public override void MessageReceived(SipMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");
            if (msg.StartLine.IsRequest)//Клиентская транзакция получает только отклики
                return;
            bool ntSuccess = false;
            bool faultTransport = false;
            ITransactionUser user = null;
            lock (m_lock)
            {
                // The user is captured under the lock, but the callback is made outside it. This
                // keeps owner code from running while m_lock is held, and it still works after
                // Terminate has run.
                user = m_TransactionUser;
                if (m_state == EState.CALLING)
                {
                    faultTransport = ! CallingMessageReceived(msg,out ntSuccess);
                }//Calling
                else if (m_state == EState.PROCEEDING)
                {
                    faultTransport = !ProceedingMessageReceived(msg, out ntSuccess);
                }//Proceeding
                else if (m_state == EState.COMPLETED)
                {
                    faultTransport = !CompletedMessageReceived(msg, out ntSuccess);
                }//Completed
            }//lock
            if (user!=null)
            {
                // A transport error takes priority over delivery. The response that led to the
                // failed ACK is not passed on.
                if (faultTransport)
                    user.Transaction_TransportError(this);
                else if (ntSuccess)
                    user.Transaction_MessageReceived(this, msg);
            }//if !null
        }


        /// <summary>
        /// Безусловно завершает транзакцию.
        /// </summary>
        public override void Terminate()
        {
            lock (m_lock)
            {
                // Terminate is idempotent, and handlers may call it while m_lock is already held.
                // This relies on the re-entrant C# lock.
                if (m_state != EState.TERMINATED)
                {
                    m_state = EState.TERMINATED;
                    StopTimerA();
                    StopTimerB();
                    StopTimerD();
                    //Удаляемся из листов транзакций
                    base.Terminate();
                }//!terminated
            }//lock
        }

        #region Обработка от состояний
        private bool IdleSendMessage(SipMessage msg)
        {
            // If the first send fails, the transaction terminates at once with no timers. The
            // caller sees only the false return.
            if (!SendToTransport(msg))
            {
                Terminate();
                return false;
            }
            else//Отправили, запустили таймеры
            {
                m_state = EState.CALLING;
                // Retransmission is needed only on an unreliable transport. Timer B still bounds
                // the wait in both cases.
                if (!m_reliable)
                    StartTimerA(TIMER_INTERVAL_T1);
                StartTimerB(TIMER_D_INTERVAL);
                return true;
            }
        }

        private bool CallingMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            // Every response in CALLING is saved, so m_response always holds the last one.
            // PrepareAck reads To and the route list from it.
            SaveResponse(msg);
            if (msg.StartLine.Is1xxResponse)//Получили предварительный ответ
            {
                m_state = EState.PROCEEDING;
                StopTimerA();
                // The first 1xx stops both A and B. In PROCEEDING nothing ends the transaction
                // except a final response or Terminate.
                StopTimerB();
            }//1xx
            else if (msg.StartLine.Is2xxResponse)//Получили успешный ответ
            {
                notifyUser = true;
                // A 2xx is not acknowledged here; the transaction just ends.
                Terminate();
            }//2xx
            else//Окончательный отклик
            {
                PrepareAck();
                if (SendToTransport(m_ack))
                {
                    m_state = EState.COMPLETED;
                    StopTimerA();
                    StopTimerB();
                    // A zero interval on a reliable transport makes timer D end the COMPLETED
                    // state almost at once.
                    StartTimerD(m_reliable ? 0 : TIMER_D_INTERVAL);
                }//if send Ok
                else//Что-то не так!!!
                {
                    Terminate();
                    ok = false;
                }//if send !ok
            }//3xx-6xx
            // This overwrites the value set for 2xx, so every CALLING response notifies the user,
            // including a failed ACK send. The caller checks the transport fault first.
            notifyUser = true;
            return ok;
        }



        private bool ProceedingMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            notifyUser = false;
            if (msg.StartLine.Is1xxResponse)//Получили предварительный ответ
            {
                //Только если он отличается от уже принятого или содержит тело
                if (m_response.StartLine.StatusCode != msg.StartLine.StatusCode || msg.StartLine.StatusCode == EStatusCode.CODE_183_SESSION_PROGRESS)//Уведомляем, если отличается или есть тело. Пункт 17.1.1.2
                {
                    SaveResponse(msg);
                    notifyUser = true;
                }//Если отличается или содержит тело (183)
            }//1xx
            else if (msg.StartLine.Is2xxResponse)//Получили успешный ответ
            {
                SaveResponse(msg);
                notifyUser = true;
                Terminate();
            }//2xx
            else//Окончательный отклик
            {
                SaveResponse(msg);
                PrepareAck();
                if (SendToTransport(m_ack))
                {
                    m_state = EState.COMPLETED;
                    notifyUser = true;
                    StopTimerA();
                    StopTimerB();
                    StartTimerD(m_reliable ? 0 : TIMER_D_INTERVAL);
                }//if send Ok
                else//Что-то не так!!!
                {
                    Terminate();
                    ok = false;
                }//if send !ok
            }//3xx-6xx
            return ok;
        }

        private bool CompletedMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            // A repeated non-2xx final answer causes the same cached ACK to be resent. 1xx and 2xx
            // are ignored here, and the user is never notified in COMPLETED.
            if (!msg.StartLine.Is1xxResponse && !msg.StartLine.Is2xxResponse)
            {
                //Нужно переотправить Ack
                if (!SendToTransport(m_ack))
                {
                    Terminate();
                    ok = false;
                }
            }
            notifyUser = false;
            return ok;
        }
        #endregion //Обработка от состояний

        #region Обработка от таймеров
        private void OnTimerA()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                // Checking the flag discards a tick that raced with StopTimerA. The flag is
                // cleared before restart so that StartTimerA is not skipped.
                if (m_aStarted)
                {
                    m_aStarted = false;
                    if (SendToTransport(m_request))
                    {
                        // Example: with the multiplier at 1, the next interval is 2*T1, then 4*T1,
                        // then 8*T1.
                        m_timerKoef *= 2;
                        StartTimerA(m_timerKoef * TIMER_INTERVAL_T1);
                    }//if send Ok
                    else
                    {
                        user = m_TransactionUser;
                        Terminate();
                    }//!SendOk
                }//started
            }//lock
            if (user != null)
                user.Transaction_TransportError(this);
        }//On timer A


        private void OnTimerB()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                if (m_bStarted)
                {
                    m_bStarted = false;
                    user = m_TransactionUser;
                    Terminate();
                }//started
            }//lock
            // The timeout is reported only after Terminate, so the transaction has already left
            // the manager's lists when the owner sees it.
            if (user != null)
                user.Transaction_TimerExpired(this);
        }//OnTimer B 


        private void OnTimerD()
        {
            lock (m_lock)
            {
                if (m_dStarted)
                {
                    m_dStarted = false;
                    Terminate();
                }//started
            }//lock

        }


        private void StartTimerA(int interval)
        {
            // A start while the timer is already running is ignored. The interval of the running
            // timer is not replaced.
            if (!m_aStarted)
            {
                GlobalTimer.StartTimer(m_aTimer, interval, m_aCallback);
                m_aStarted = true;
            }//if !started
        }

        private void StopTimerA()
        {
            if (m_aStarted)
            {
                GlobalTimer.StopTimer(m_aTimer);
                m_aStarted = false;
            }//if started
        }

        private void StartTimerB(int interval)
        {
            if (!m_bStarted)
            {
                GlobalTimer.StartTimer(m_bTimer, interval, m_bCallback);
                m_bStarted = true;
            }//if !started
        }

        private void StopTimerB()
        {
            if (m_bStarted)
            {
                GlobalTimer.StopTimer(m_bTimer);
                m_bStarted = false;
            }//if started
        }

        private void StartTimerD(int interval)
        {
            if (!m_dStarted)
            {
                GlobalTimer.StartTimer(m_dTimer, interval, m_dCallback);
                m_dStarted = true;
            }//if !started
        }

        private void StopTimerD()
        {
            if (m_dStarted)
            {
                GlobalTimer.StopTimer(m_dTimer);
                m_dStarted = false;
            }//if started
        }
        #endregion //таймеры

        /// <summary>
        /// Построить ACK
        /// <para>Также поправит LocalPoint и RemotePoint</para>
        /// </summary>
        private void PrepareAck()
        {
            // The ACK is built once and reused for every retransmission in COMPLETED.
            if (m_ack != null)
                return;

            m_ack = new SipMessage();
            m_ack.StartLine.Method = "ACK";
            if (m_request.CallID != null)
            {
                SipHeader hdr = new SipHeader();
                hdr.CopyFrom(m_request.CallID);
                m_ack.CallID = hdr;
            }//if CallID!=null
            if (m_request.From != null)
            {
                From hdr = new From();
                hdr.CopyFrom(m_request.From);
                m_ack.From = hdr;
            }//if From!=null
            m_ack.StartLine.RequestUri.CopyFrom(m_request.StartLine.RequestUri);
            if (m_request.To != null)
            {
                To hdr = new To();
                // To is copied from the response, not the request, so it carries the tag the
                // remote side added. The request's To is only checked for null.
                hdr.CopyFrom(m_response.To);
                m_ack.To = hdr;
            }//if To!=null
            if (m_request.Via != null)
            {
                Via hdr = new Via();
                hdr.CopyFrom(m_request.Via);
                m_ack.Via = hdr;
            }//if !null
            if (m_request.CSeq != null)
            {
                // The ACK keeps the INVITE's sequence number with the method changed to ACK.
                m_ack.CSeq = new CSeq(m_request.CSeq.Sequence, "ACK");
            }//
            for (int i = 0; i < m_response.RouteList.Count; i++)
            {
                Route r = new Route();
                r.CopyFrom(m_response.RouteList[i]);
                m_ack.RouteList.Add(r);
            }//for rl
            //Точка отправки будет такойже
            m_ack.LocalPoint = m_request.LocalPoint;
            // The ACK goes out through the same local and remote endpoints as the INVITE.
            m_ack.RemotePoint = m_request.RemotePoint;
        }//PrepareAck
    }//class
}
