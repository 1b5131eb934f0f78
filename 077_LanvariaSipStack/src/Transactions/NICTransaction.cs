using System;
using Lanvaria.SipStack.Protocol;
using Lanvaria.SipStack.Transport;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;


namespace Lanvaria.SipStack.Transactions
{
    /// <summary>
    /// Клиентская транзакция неINVITE
    /// </summary>
    internal class NICTransaction : Transaction
    {
        //Состояния:
        //Trying - получили запрос, отправили его в транспорт
        //Proceeding - прочитали 1xx
        //Completed - окончательный ответ = конец транзакции
        //Terminated

        private enum EState { IDLE, TRYING, PROCEEDING, COMPLETED, TERMINATED }

        /// <summary>
        /// There is no handler for COMPLETED, so a retransmitted final answer is ignored until
        /// timer K ends the transaction.
        /// </summary>
        private EState m_state;


        private Object m_eTimer = new Object();        //Таймер повторной отправки запроса
        private volatile bool m_eStarted = false;      //Запущен ли таймер E
        private MethodInvokerSimple m_eCallback;

        private Object m_fTimer = new Object();        //Таймер интервала ожидания ответа
        private volatile bool m_fStarted = false;      //Запущен ли таймер F
        private MethodInvokerSimple m_fCallback;

        /// <summary>
        /// After the final answer, timer K keeps the transaction alive so that late duplicate
        /// responses are still absorbed.
        /// </summary>
        private Object m_kTimer = new Object();        //Таймер длительности транзакции (после завершения транзакции ожидаем если вдруг нас переотправят запрос)
        private volatile bool m_kStarted = false;      //Запущен ли таймер K
        private MethodInvokerSimple m_kCallback;

        int m_timerKoef = 1;     //Умножаем интервал повторной отправки SIP-сообщения на 2 каждый раз. Здесь множитель

        /// <summary>
        /// Конструктор. Создает транзакцию неINVITE
        /// </summary>
        /// <param name="initialRequest">неINVITE</param>
        /// <param name="manager">Менеджер транзакций</param>
        public NICTransaction(SipMessage initialRequest, ITransactionManager manager)
        {
            if (initialRequest == null)
                throw new ArgumentNullException("initialRequest");
            if (manager == null)
                throw new ArgumentNullException("manager");

            SaveRequest(initialRequest);
            m_TransactionManager = manager;
            m_eCallback = new MethodInvokerSimple(OnTimerE);
            m_fCallback = new MethodInvokerSimple(OnTimerF);
            m_kCallback = new MethodInvokerSimple(OnTimerK);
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
            bool ntFault = false;
            ITransactionUser user = null;
            lock (m_lock)
            {
                user = m_TransactionUser;
                if (m_state == EState.TRYING)
                {
                    ntFault = ! TryingMessageReceived(msg,out ntSuccess);
                }//Trying
                else if (m_state == EState.PROCEEDING)
                {
                    ntFault = !ProceedingMessageReceived(msg, out ntSuccess);
                }//Proceeding
            }//lock
            if (user != null)
            {
                if (ntFault)
                    user.Transaction_TransportError(this);
                else if (ntSuccess)
                    user.Transaction_MessageReceived(this, msg);
            }//if !null    
        }


        /// <summary>
        /// Запустить транзакцию на выполнение
        /// </summary>
        /// <param name="msg">Запрос к отправке</param>
        /// <returns>Флаг успешной инициализации транзакции</returns>
        public override bool SendMessage(SipMessage msg)
        {
            if (msg == null)
                throw new ArgumentNullException("msg");
            // Only non-INVITE requests are accepted; responses and INVITE return false.
            if (!msg.StartLine.IsRequest || msg.StartLine.Method=="INVITE")
                return false;
            bool isOk = false;
            lock (m_lock)
            {
                if (m_state == EState.IDLE)
                {
                    if (SendToTransport(msg))
                    {
                        m_state = EState.TRYING;
                        if (!m_reliable)
                            StartTimerE(TIMER_INTERVAL_T1);
                        // Timer F bounds the whole wait at 32000 ms on any transport.
                        StartTimerF(32000);
                        isOk = true;   
                    }
                    else
                    {
                        Terminate();
                        isOk = false;
                    }
                }//idle
            }//lock
            return isOk;
        }//SendMessage


         /// <summary>
        /// Безусловно завершает транзакцию.
        /// </summary>
        public override void Terminate()
        {
            lock (m_lock)
            {
                if (m_state != EState.TERMINATED)
                {
                    m_state = EState.TERMINATED;
                    StopTimerE();
                    StopTimerF();
                    StopTimerK();
                    //Удаляемся из листов транзакций
                    base.Terminate();
                }//!terminated
            }//lock
        }

        #region Обработка от состояний
        private bool TryingMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            SaveResponse(msg);
            if (msg.StartLine.Is1xxResponse)//Получили предварительный ответ
            {
                // On a 1xx, timers E and F keep running, so the request is still retransmitted and
                // can still time out.
                m_state = EState.PROCEEDING;
            }//1xx
            else//Окончательный отклик
            {
                m_state = EState.COMPLETED;
                StopTimerE();
                StopTimerF();
                StartTimerK(m_reliable ? 0 : TIMER_INTERVAL_T4);
            }//3xx-6xx
            // Every response in TRYING is delivered, including the first 1xx.
            notifyUser = true;
            return ok;
        }


        private bool ProceedingMessageReceived(SipMessage msg, out bool notifyUser)
        {
            bool ok = true;
            notifyUser = false;
            if (msg.StartLine.Is1xxResponse)//Получили предварительный ответ
            {
                //Только если он отличается от уже принятого
                if (m_response.StartLine.StatusCode != msg.StartLine.StatusCode)
                {
                    SaveResponse(msg);
                    notifyUser = true;
                }//Если отличается
            }//1xx
            else//Окончательный отклик
            {
                SaveResponse(msg);
                m_state = EState.COMPLETED;
                notifyUser = true;
                StopTimerE();
                StopTimerF();
                StartTimerK(m_reliable ? 0 : TIMER_INTERVAL_T4);
            }//3xx-6xx
            return ok;
        }
        #endregion //Обработка от состояний

        #region Обработка от таймеров
        private void OnTimerE()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                if (m_eStarted)
                {
                    m_eStarted = false;
                    if (m_state == EState.TRYING)
                    {
                        if (SendToTransport(m_request))
                        {
                            // The multiplier is not reset when the state changes; PROCEEDING
                            // ignores it and uses a fixed T2.
                            m_timerKoef *= 2;
                            //Когда управляет таймерами потока, ограничиваем
                            int interval = Math.Min(m_timerKoef * TIMER_INTERVAL_T1, TIMER_INTERVAL_T2);
                            StartTimerE(interval);
                        }//if send Ok
                        else
                        {
                            user = m_TransactionUser;
                            Terminate();
                        }//!SendOk
                    }//Trying
                    else if (m_state == EState.PROCEEDING)
                    {
                        if (SendToTransport(m_request))
                        {
                            // In PROCEEDING the retransmit interval is fixed at T2.
                            StartTimerE(TIMER_INTERVAL_T2);
                        }//if send Ok
                        else
                        {
                            user = m_TransactionUser;
                            Terminate();
                        }//!SendOk
                    }//Proceeding
                }//started
            }//lock
            if (user != null)
                user.Transaction_TransportError(this);
        }//On timer E


        private void OnTimerF()
        {
            ITransactionUser user = null;
            lock (m_lock)
            {
                if (m_fStarted)
                {
                    m_fStarted = false;
                    //Как бы уведомление TimerExpired. При уведомлении пользователя транзакция уже позабыта
                    user = m_TransactionUser;
                    Terminate();
                }//started
            }//lock
            if (user != null)
                user.Transaction_TimerExpired(this);
        }//OnTimer F 


        private void OnTimerK()
        {
            lock (m_lock)
            {
                if (m_kStarted)
                {
                    m_kStarted = false;
                    Terminate();
                }//started
            }//lock
        }


        private void StartTimerE(int interval)
        {
            if (!m_eStarted)
            {
                GlobalTimer.StartTimer(m_eTimer, interval, m_eCallback);
                m_eStarted = true;
            }//if !started
        }

        private void StopTimerE()
        {
            if (m_eStarted)
            {
                GlobalTimer.StopTimer(m_eTimer);
                m_eStarted = false;
            }//if started
        }

        private void StartTimerF(int interval)
        {
            if (!m_fStarted)
            {
                GlobalTimer.StartTimer(m_fTimer, interval, m_fCallback);
                m_fStarted = true;
            }//if !started
        }

        private void StopTimerF()
        {
            if (m_fStarted)
            {
                GlobalTimer.StopTimer(m_fTimer);
                m_fStarted = false;
            }//if started
        }

        private void StartTimerK(int interval)
        {
            if (!m_kStarted)
            {
                GlobalTimer.StartTimer(m_kTimer, interval, m_kCallback);
                m_kStarted = true;
            }//if !started
        }

        private void StopTimerK()
        {
            if (m_kStarted)
            {
                GlobalTimer.StopTimer(m_kTimer);
                m_kStarted = false;
            }//if started
        }
        #endregion //таймеры



    }//class
}
