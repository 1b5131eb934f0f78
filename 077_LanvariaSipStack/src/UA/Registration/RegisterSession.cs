/*
 * Base for a registration session that hands account lookup and registration-state saving to an
 * external user object and drives a single reusable timer. Each Begin method raises a
 * per-operation request counter and passes it on with a cached callback. The matching End method
 * runs under a lock on m_Dialog, drops any reply whose id is not the latest, and otherwise
 * forwards to an abstract hook. Timer ticks follow the same pattern with m_TimerId, and are also
 * ignored once the dialog is terminated. Subclasses supply the registration state and the
 * completion and tick handlers.
 */
using System;
using Lanvaria.Common.Logging;
using Lanvaria.SipStack.Transactions;
using Lanvaria.SipStack.Transport;
using Lanvaria.SipStack.UA;
using System.Threading;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Timers;

namespace Lanvaria.SipStack.UA.Registration
{
  public abstract class RegisterSession : Session
  {
    /// <summary>
    /// Set once from the constructor, which rejects null; the Begin methods still check it before
    /// use.
    /// </summary>
    protected IRegisterSessionUser m_User = null;

    /// <summary>
    /// Информация об аккаунте.
    /// </summary>
    protected SipAccount m_Account = null;

    protected bool m_Registered = false;

    /* последний отправленный или полученный запрос */
    protected Protocol.SipMessage m_LastRequest = null;
    
    /* последний ответ, в котором указано время его истечения */
    protected Protocol.SipMessage m_LastResponse = null;

    /// <summary>
    /// Timer generation number. Each StartTimer and StopTimer call increments it, and TimerCallback
    /// acts only when the id a tick carries still equals it.
    /// </summary>
    volatile int m_TimerId = 0;

    /// <summary>
    /// Created once, so every GlobalTimer.StartTimer call gets the same delegate instance.
    /// </summary>
    MethodInvokerInt m_TimerCallback = null;

    /// <summary>
    /// Key passed to GlobalTimer in both StartTimer and StopTimer, so both calls refer to this
    /// session's one timer.
    /// </summary>
    object m_Timer = new object();

    public RegisterSession(Log log, ITransactionManager transactionManager, ITransportManager transportManager, 
      Dialog dialog, IRegisterSessionUser user)
      : base(log, transactionManager, transportManager, dialog)
    {
      if (user == null) throw new ArgumentNullException("user");

      m_User = user;

      // The three callback delegates are built once here and reused for every request and timer
      // start.
      m_TimerCallback = new MethodInvokerInt(TimerCallback);

      m_EndSetRegStateCallback = new EndSetRegStateHanlder(EndSetRegState);
      m_EndGetAccountCallback = new EndGetAccountHandler(EndGetAccount);
    }

    public override void Terminate()
    {
      // Takes the same lock as the End callbacks and TimerCallback, so termination cannot
      // interleave with their hooks.
      lock(m_Dialog)
      {
        m_Log.Write("RegisterSession.Terminate --");

        base.Terminate();
      }
    }
    
    /// <summary>
    /// Public entry through which the user delivers an account result; it goes through the same
    /// request id check as the cached callback.
    /// </summary>
    public void GetAccountResult(bool completed, int requestID, SipAccount account, SipRegistrationState regState)
    {          
      EndGetAccount(completed, requestID, account, regState);
    }

    public void SetRegStateResult(bool completed, int requestID)
    {
      EndSetRegState(completed, requestID);
    }


    /* Registration */

    int m_SetRegStateRequestID = 0;
    EndSetRegStateHanlder m_EndSetRegStateCallback = null;

    protected abstract SipRegistrationState PrepareRegState();

    
    protected void BeginSetRegState()
    {
      m_Log.Write("RegisterSession.BeginSetRegState --");
      
      if (m_User == null)
      {
        m_Log.Error("RegisterSession.BeginSetRegState -- user is null");
        return;
      }

      SipRegistrationState regState = PrepareRegState();
      if (regState == null)
      {
        m_Log.Error("RegisterSession.BeginSetRegState -- PrepareRegState() failed");
        return;
      }

      // Incrementing before the call makes any outstanding request stale. If request 1 is pending
      // when request 2 starts, a later reply with id 1 is dropped by EndSetRegState.
      m_SetRegStateRequestID++;

      m_Log.Write("RegisterSession.BeginSetRegState -- request id = {0}", m_SetRegStateRequestID);

      m_User.RegisterSession_BeginSetRegState(this, m_SetRegStateRequestID, m_Account, regState, m_EndSetRegStateCallback);
    }

    protected abstract void OnSetRegStateCompleted(bool completed);

    /// <summary>
    /// Проверяет id запроса и передаёт обработку завершения в OnSetRegStateCompleted
    /// </summary>
    private void EndSetRegState(bool completed, int requestId)
    {
      lock (m_Dialog)
      {
        m_Log.Write("RegisterSession.EndSetRegState -- completed = {0}, id = {1}", completed, requestId);

        // Only the reply to the most recent BeginSetRegState reaches OnSetRegStateCompleted.
        if (requestId != m_SetRegStateRequestID)
        {
          m_Log.Warning("RegisterSession.EndSetRegState -- invalid id. current id = {0}", m_SetRegStateRequestID);
          return;
        }

        OnSetRegStateCompleted(completed);
      }
    }

    /* GetAccount */
    
    int m_GetAccountRequestID = 0;
    EndGetAccountHandler m_EndGetAccountCallback = null;

    /// <summary>
    /// Запрос информации об аккаунте.
    /// </summary>
    protected void BeginGetAccount(Protocol.SipUri toUri)
    {
      if (m_User == null)
      {
        m_Log.Error("RegisterSession.BeginGetAccount -- user is null");
        return;
      }

      // Same staleness rule as for registration state: only a reply carrying the latest id reaches
      // OnGetAccountCompleted.
      m_GetAccountRequestID++;

      m_Log.Write("RegisterSession.BeginGetAccount -- id = {0}", m_GetAccountRequestID);

      m_User.RegisterSession_BeginGetAccount(this, m_GetAccountRequestID, toUri, m_EndGetAccountCallback);
    }

    /// <summary>
    /// Обработка информации об аккаунте.
    /// </summary>
    /// <param name="completed">Завершилось ли успешно выполнение запроса</param>
    /// <param name="requestID">id запроса на выполнение данной операции</param>
    /// <param name="account">Информация об аккаунте.</param>
    /// <param name="regState">состояние регистрации</param>
    private void EndGetAccount(bool completed, int requestID, SipAccount account, SipRegistrationState regState)
    {
      lock (m_Dialog)
      {
        m_Log.Write("RegisterSession.EndGetAccount -- completed = {0}, id = {1}", completed, requestID);

        if (requestID != m_GetAccountRequestID)
        {
          m_Log.Write("RegisterSession.EndGetAccount -- invalid id. current id = {0}", m_GetAccountRequestID);
          return;
        }

        OnGetAccountCompleted(completed, account, regState);
      }
    }
    
    protected abstract void OnGetAccountCompleted(bool completed, SipAccount account, SipRegistrationState regState);


    /// <summary>
    /// Запуск таймера с указанным интервалом. При этом останавливается предыдущий таймер.
    /// Это т.е. для того, чтобы можно было запускать один таймер, но с разными интервалами.
    /// </summary>
    protected void StartTimer(int interval)
    {
      // Incrementing before starting makes a tick from an earlier start stale. For example,
      // StartTimer(30000) gets id 3, and a later StartTimer(5000) gets id 4. If the first timer
      // still fires, its tick carries 3 and is ignored.
      m_TimerId++;
      m_Log.Write("RegisterSession.StartTimer -- interval = {0}, index = {1}", interval, m_TimerId);
      GlobalTimer.StartTimer(m_Timer, interval, m_TimerCallback, m_TimerId);
    }

    /// <summary>
    /// Остановка таймера. Даже если таймер уже сработал, инкрементим номер таймера, чтобы
    /// нивелировать возможные проблемы, связанные с неэффективной реализацией таймера.
    /// </summary>
    protected void StopTimer()
    {
      m_Log.Write("RegisterSession.StopTimer --");
      // Incrementing here means a tick that was already queued before the stop no longer matches
      // and is ignored.
      m_TimerId++;
      GlobalTimer.StopTimer(m_Timer);
    }

    private void TimerCallback(int timerId)
    {
      lock (m_Dialog)
      {
        m_Log.Write("RegisterSession.TimerCallback -- id = {0}", timerId);

        // This check comes before the id check, so no hook runs after termination even when the
        // tick's id is current.
        if (m_Dialog.State == Dialog.EDialogState.TERMINATED)
        {
          m_Log.Warning("RegisterSession.TimerCallback -- dialog terminated");
          return;
        }

        // A mismatch means StartTimer or StopTimer was called after this tick's timer was started.
        if (timerId != m_TimerId)
        {
          m_Log.Warning("RegisterSession.TimerCallback -- invalid id. current id = {0}", m_TimerId);
          return;
        }

        OnTimerTick();
      }
    }

    protected abstract void OnTimerTick();
  }
}
