/*
 * Merges hashtables passed to Notify into one pending table and hands it to PublicInvoker at most
 * about once per Timeout. Messages go through a ThreadedQueue, and Queue_Message merges each one,
 * then either flushes at once or starts a GlobalTimer. When the timer fires it enqueues the
 * m_TimerObj sentinel, whose handling clears m_TimerActive and flushes everything gathered
 * meanwhile. PublicInvoker must be set before the first flush.
 */
using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Service
{
	public class DelayedNotifierHash
	{
		public int	Timeout
		{
			set {m_Timeout = value;}
			get {return m_Timeout;}
		}
		private int		m_Timeout = 1000;
		public int	MicroDelay
		{
			set {m_MicroDelay = value;}
			get {return m_MicroDelay;}
		}
		private int		m_MicroDelay;
		public MethodInvokerHash	PublicInvoker
		{
			set {m_PublicInvoker = value;}
			get {return m_PublicInvoker;}
		}
		public string	Name
		{
			set {m_Name = value;}
			get {return m_Name;}
		}
		private string	m_Name = "";
		private volatile uint	m_LastNotifyTick;
		private volatile bool	m_TimerActive;
		private object			m_TimerObj;
		private int				m_TimerIndex;
		private Hashtable	m_DelayedHash = new Hashtable();
		private MethodInvokerInt	h_TimerInvoker;
		private ThreadedQueue			m_Queue;
		private MethodInvokerHash		m_PublicInvoker;
		//----------
		
		//----------
		public DelayedNotifierHash()
		{
			m_TimerObj		= new object();
			h_TimerInvoker	= new MethodInvokerInt(Timer_Elapsed);
			
			MethodInvokerObject queueInvoker = new MethodInvokerObject(Queue_Message);
			m_Queue = new ThreadedQueue(queueInvoker);
			
			m_Queue.SetLogInfo("DelayedNotifier",m_Name,false);
		}
		//----------
		
		//----------
		public void Notify(Hashtable message)
		{
			if (message == null) return;
			m_Queue.RegisterMessage(message);
		}
		
		//----------
		private void Timer_Elapsed(int index)
		{
			m_Queue.RegisterMessage(m_TimerObj);
		}
		//----------
		
		//----------
		private void Queue_Message(object message)
		{
			// The sentinel from Timer_Elapsed; it falls through to the flush.
			if (message == m_TimerObj)
			{
				m_TimerActive = false;
			}
			else
			{
				AddToList(message);
				// A pending timer will flush this message with the rest.
				if (m_TimerActive) return;
				
				// Unsigned subtraction keeps the delta right across a TickCount wrap. Example:
				// with Timeout 1000 and the last flush 300 ms ago, the timer below runs 720 ms.
				uint timeDelta = (uint)Environment.TickCount - m_LastNotifyTick;
				if (timeDelta < m_Timeout)
				{
					// Запускаем таймер 
					m_TimerActive = true;
					GlobalTimer.StartTimer(
						m_TimerObj,
						1.0*(m_Timeout - timeDelta) + 20,
						h_TimerInvoker,
						new object[] {m_TimerIndex++},
						true);
					return;
				}
				else
				if (m_MicroDelay > 0)
				{
					// Запускаем микроскопическую задержку
					m_TimerActive = true;
					GlobalTimer.StartTimer(
						m_TimerObj,
						1.0*m_MicroDelay,
						h_TimerInvoker,
						new object[] {m_TimerIndex++},
						true);
					return;
				}
			}
			
			internal_Notify();
		}
		//----------
		
		//----------
		private void AddToList(object message)
		{
			Hashtable h = message as Hashtable;
			if (h == null) return;
			
			foreach(DictionaryEntry entry in h)
			{
				// Later values for the same key overwrite earlier ones.
				m_DelayedHash[entry.Key] = entry.Value;
			}
		}
		//----------
		
		//----------
		private	void internal_Notify()
		{
			m_LastNotifyTick = (uint)Environment.TickCount;
			// The table is then replaced, not cleared, so the invoker may keep the table it
			// received.
			m_PublicInvoker(m_DelayedHash);
			
			m_DelayedHash = new Hashtable();
		}
		//----------
	}
}
