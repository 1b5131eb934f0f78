using System;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transport;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;

namespace Lanvaria.SipStack.Transactions
{
    /// <summary>
    /// Серверная транзакцию INVITE
    /// </summary>
    internal class ISTransaction : Transaction
    {
        //Состояния:
        //Proceeding - получили INVITE
        //Completed - отправили окончательный ответ
        //Confirmed - получили ACK

        private enum EState { IDLE, PROCEEDING, COMPLETED, CONFIRMED, TERMINATED }

        /// <summary>
        /// Read and written only under m_lock; it starts at IDLE, the enum default.
        /// </summary>
        private EState m_state;

        private Object m_gTimer = new Object();        //Таймер повторной отправки окончательного ответа
        /// <summary>
        /// Each started flag is cleared by its Stop helper and checked first in its callback, so a
        /// timer that fires after being stopped does nothing.
        /// </summary>
        private volatile bool m_gStarted = false;      //Запущен ли таймер G
        private MethodInvokerSimple m_gCallback;

        private Object m_hTimer = new Object();        //Таймер интервала ожидания ответа ACK
        private volatile bool m_hStarted = false;      //Запущен ли таймер H
        private MethodInvokerSimple m_hCallback;

        private Object m_iTimer = new Object();        //Таймер длительности ACK
        private volatile bool m_iStarted = false;      //Запущен ли таймер I
        private MethodInvokerSimple m_iCallback;

        /// <summary>
        /// Starts at 1 and doubles on every resend by timer G, so the resend intervals go T1, 2·T1,
        /// 4·T1 and so on until they are capped at TIMER_INTERVAL_T2.
        /// </summary>
        int m_timerKoef = 1;     //Умножаем интервал повторной отправки SIP-сообщения на 2 каждый раз. Здесь множитель

        /// <summary>
        /// Set once in ProceedingSendMessage; the empty string means no tag has been captured yet.
        /// </summary>
        string m_ResponseToTag = "";

        /// <summary>
        /// Конструктор. Создает транзакцию INVITE
        /// </summary>
        /// <param name="initialRequest">INVITE</param>
        /// <param name="manager">Менеджер транзакций</param>
        public ISTransaction(SipMessage initialRequest, ITransactionManager manager)
        {
            if (initialRequest == null)
                throw new ArgumentNullException("initialRequest");
            if (manager == null)
                throw new ArgumentNullException("manager");

            SaveRequest(initialRequest);
            m_TransactionManager = manager;
            // The delegates are created once, so every StartTimer call for a given timer passes
            // the same callback instance.
            m_gCallback = new MethodInvokerSimple(OnTimerG);
            m_hCallback = new MethodInvokerSimple(OnTimerH);
            m_iCallback = new MethodInvokerSimple(OnTimerI);
        }


        /// <summary>
        /// Вызывается при получении сообщения, принадлежащего данной транзакции.
        /// </summary>
        /// <param name="msg">Принятое сообщение</param>
        public override void MessageReceived(SipMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");
            // Responses are dropped without notice, because this transaction only consumes INVITE
            // and ACK requests.
            if (!msg.StartLine.IsRequest)//Серверная транзакция получает только запросы
                return;
            if (msg.StartLine.Method != "INVITE" && msg.StartLine.Method != "ACK")
                return;//Серверная транзакция получает только INVITE и ACK (если нужны PRACK, то нужна другая транзакция)
            bool faultTransport = false;
            bool notifyUser = false;
            ITransactionUser user = null;
            lock (m_lock)
            {
                user = m_TransactionUser;
                // The first INVITE or ACK moves the transaction to PROCEEDING and is always handed
                // to the user.
                if (m_state == EState.IDLE)
                {
                    faultTransport = !IdleMessageReceived(msg);
                    notifyUser = true;
                }//Idle
                else if (m_state == EState.PROCEEDING)
                {
                    // In PROCEEDING, a repeated request is answered by resending the last saved
                    // response and never reaches the user.
                    faultTransport = !ProceedingMessageReceived(msg);
                    notifyUser = false;
                }//Proceeding
                else if (m_state == EState.COMPLETED)
                {
                    // In COMPLETED, the handler decides notifyUser itself; requests in CONFIRMED
                    // or TERMINATED fall through and are ignored.
                    faultTransport = !CompletedMessageReceived(msg, out notifyUser);
                }//Completed
            }//lock
            // The user captured under the lock is called after the lock is released, so user code
            // never runs while m_lock is held.
            if (user != null)
            {
                // A transport failure takes priority, so the user gets either TransportError or
                // MessageReceived, never both.
                if (faultTransport)
                    user.Transaction_TransportError(this);
                else if (notifyUser)
                    user.Transaction_MessageReceived(this, msg);
            }//if !null
        }


        public override bool SendMessage(SipMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");
            //Серверная транзакция отправляет только ответы (кроме ACK)
            if (msg.StartLine.IsRequest )
                return false;
            bool ok = false;
            lock (m_lock)
            {
                // Responses are accepted only in PROCEEDING; before the first request, or after a
                // final response, SendMessage returns false without sending anything.
                if (m_state == EState.PROCEEDING)                    
                {
                    ok = ProceedingSendMessage(msg);
                }//Proceeding
            }//lock
            return ok;

        }//SendMessage


        /// <summary>
        /// Безусловно завершает транзакцию.
        /// </summary>
        public override void Terminate()
        {
            lock (m_lock)
            {
                // The guard makes Terminate idempotent. Handlers and timer callbacks that already
                // hold m_lock also call it, which works because a C# lock is reentrant on the same
                // thread.
                if (m_state != EState.TERMINATED)
                {
                    m_state = EState.TERMINATED;
                    StopTimerG();
                    StopTimerH();
                    StopTimerI();
                    //Удаляемся из листов транзакций
                    base.Terminate();
                }//!terminated
            }//lock
        }

        #region Обработка от состояний

        private bool IdleMessageReceived(SipMessage msg)
        {
            //Было получено первое сообщение, return true для его передачи пользователю
            m_state = EState.PROCEEDING;
            return true;
        }

        private bool ProceedingMessageReceived(SipMessage msg)
        {
            bool ok = true;
            // m_responseReady is set only after a response has actually been sent, so an INVITE
            // repeated before that gets no reply.
            if (m_responseReady)
            {
                if (!SendToTransport(m_response))
                {
                    Terminate();
                    ok = false;
                }
            }//Если можно отправлять
            return ok;
        }

        private bool CompletedMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            notifyUser = false;
            // A repeated INVITE means the final response was lost, so m_response is sent again
            // without restarting any timer.
            if (msg.StartLine.Method=="INVITE")//Переотправляем ответ
            {
                if (!SendToTransport(m_response))
                {
                    Terminate();
                    ok = false;
                }//Не удалось отправить ответ
            }//INVITE
            else if (msg.StartLine.Method == "ACK")
            {
                m_state = EState.CONFIRMED;
                notifyUser = false;
                StopTimerG();
                StopTimerH();
                StartTimerI(m_reliable ? 0 : TIMER_INTERVAL_T4);
            }//ACK
            return ok;
        }

        private bool ProceedingSendMessage(SipMessage msg)
        {
            bool ok = false;
            SaveResponse(msg);
            // Only the first saved response with a To header supplies the tag; later responses do
            // not overwrite it.
            if (m_ResponseToTag == "" && m_response.To != null)
            {
                m_ResponseToTag = m_response.To.HeaderParams["tag"];//Используется в транспортном слое для поиска диалога
            }
            // A provisional response leaves the state at PROCEEDING, so more responses can still
            // follow.
            if (msg.StartLine.Is1xxResponse)
            {
                if (SendToTransport(msg))
                {
                    m_responseReady = true;
                    ok = true;
                }//Отправили
                else
                {
                    Terminate();
                    ok = false;
                }//
            }//1xx
            else if (msg.StartLine.Is2xxResponse)
            {
                if (SendToTransport(msg))
                {
                    SaveResponse(msg);
                    m_responseReady = true;
                    ok = true;
                }//if send Ok
                else
                {
                    ok = false;
                }//
                // A 2xx ends the transaction whether or not it was sent; only the return value
                // tells the caller which happened.
                Terminate();
            }//2xx
            else//Окончательный ответ
            {
                if (SendToTransport(msg))
                {
                    m_responseReady = true;
                    m_state = EState.COMPLETED;
                    // Resending through timer G is needed only over unreliable transport, while
                    // timer H is started in both cases and limits the wait for ACK to 32000 ms.
                    if (!m_reliable)
                        StartTimerG(TIMER_INTERVAL_T1);
                    StartTimerH(32000);
                    ok = true;
                }//if Send
                else//Что-то не так!!!
                {
                    Terminate();
                    ok = false;
                }//
            }//3xx-6xx
            return ok;
        }
        #endregion //Обработка от состояний

        #region Обработка от таймеров
        private void OnTimerG()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                if (m_gStarted)
                {
                    // The flag is cleared before resending so that StartTimerG's guard lets the
                    // next interval be scheduled.
                    m_gStarted = false;
                    // Resends only while the state is still COMPLETED; if an ACK has already moved
                    // the state on, a late firing lets the timer lapse.
                    if (m_state == EState.COMPLETED)//Переотправляем окончательный ответ
                    {
                        if (SendToTransport(m_response))
                        {
                            m_timerKoef *= 2;
                            //Когда управляет таймерами потока, ограничиваем
                            int interval = Math.Min(m_timerKoef * TIMER_INTERVAL_T1, TIMER_INTERVAL_T2);
                            StartTimerG(interval);
                        }//if send
                        else
                        {
                            // The user is captured only on failure, so TransportError is raised
                            // once, outside the lock.
                            user = m_TransactionUser;
                            Terminate();
                        }//!send
                    }//Completed
                }//started
            }//lock
            if (user != null)
                user.Transaction_TransportError(this);
        }//OnTimer G


        private void OnTimerH()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                if (m_hStarted)
                {
                    m_hStarted = false;
                    // No ACK arrived in time, so the transaction ends and the user hears
                    // TimerExpired after the lock is released.
                    user = m_TransactionUser;//notifyUser
                    Terminate();
                }//started
            }//lock
            if (user != null)
                user.Transaction_TimerExpired(this);
        }//OnTimer H 


        private void OnTimerI()
        {
            lock (m_lock)
            {
                if (m_iStarted)
                {
                    m_iStarted = false;
                    Terminate();
                }//started
            }//lock

        }


        /// <summary>
        /// Start helpers ignore a call while their timer is already running, and the interval
        /// passed in that call is lost; every caller holds m_lock.
        /// </summary>
        private void StartTimerG(int interval)
        {
            if (!m_gStarted)
            {
                GlobalTimer.StartTimer(m_gTimer, interval, m_gCallback);
                m_gStarted = true;
            }//if !started
        }

        /// <summary>
        /// Stop helpers do nothing when their timer is not running, which lets Terminate stop all
        /// three timers unconditionally.
        /// </summary>
        private void StopTimerG()
        {
            if (m_gStarted)
            {
                GlobalTimer.StopTimer(m_gTimer);
                m_gStarted = false;
            }//if started
        }

        private void StartTimerH(int interval)
        {
            if (!m_hStarted)
            {
                GlobalTimer.StartTimer(m_hTimer, interval, m_hCallback);
                m_hStarted = true;
            }//if !started
        }

        private void StopTimerH()
        {
            if (m_hStarted)
            {
                GlobalTimer.StopTimer(m_hTimer);
                m_hStarted = false;
            }//if started
        }

        private void StartTimerI(int interval)
        {
            if (!m_iStarted)
            {
                GlobalTimer.StartTimer(m_iTimer, interval, m_iCallback);
                m_iStarted = true;
            }//if !started
        }

        private void StopTimerI()
        {
            if (m_iStarted)
            {
                GlobalTimer.StopTimer(m_iTimer);
                m_iStarted = false;
            }//if started
        }
        #endregion //таймеры


        /// <summary>
        /// Returns the To tag recorded when the first response was sent through SendMessage, or the
        /// empty string before then.
        /// </summary>
        public string ResponseToTag
        {
            get { return m_ResponseToTag; }
        }//prop ResponseToTag


    }//class ISTransaction
}
