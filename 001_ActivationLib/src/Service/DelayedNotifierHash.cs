/*
 * Collects key/value updates and hands them to PublicInvoker as one merged Hashtable, with
 * deliveries at least Timeout milliseconds apart. Notify posts each table into a ThreadedQueue
 * handled by Queue_Message, which merges it into m_DelayedHash; timer expiry posts the marker
 * m_TimerObj into the same queue. If the last delivery was too recent, or MicroDelay is positive,
 * one GlobalTimer wait is started. Further tables then only merge until the marker arrives and
 * internal_Notify delivers the batch.
 */
using System;
using System.Collections;

using ActivationLib.Objects;

namespace ActivationLib.Service
{
    internal class DelayedNotifierHash
    {
		#region Properties

		/// <summary>
		/// Timeout between notifies
		/// </summary>
		public int Timeout
		{
			set
			{
				m_Timeout=value;
			}
			get
			{
				return m_Timeout;
			}
		}

		/// <summary>
		/// Microdelay
		/// </summary>
		public int MicroDelay
		{
			set
			{
				m_MicroDelay=value;
			}
			get
			{
				return m_MicroDelay;
			}
		}						

		/// <summary>
		/// Public invoker (end point)
		/// </summary>
		public MethodInvokerHash PublicInvoker
		{
			set
			{
				m_PublicInvoker=value;
			}
			get
			{
				return m_PublicInvoker;
			}			
		}
	
		/// <summary>
		/// Name (used in logs)
		/// </summary>
		public string Name
		{
			set
			{
				m_Name=value;
			}
			get
			{
				return m_Name;
			}
		}

		#endregion

		private int              m_MicroDelay;
		private int              m_Timeout=1000;
		private string           m_Name="";
		private volatile uint    m_LastNotifyTick;
		private volatile bool    m_TimerActive;
		private object           m_TimerObj;
		private int              m_TimerIndex;
		/// <summary>
		/// Must be set before the first delivery, since internal_Notify calls it without a null
		/// check.
		/// </summary>
		private MethodInvokerHash m_PublicInvoker;

		public DelayedNotifierHash()
		{
			m_TimerObj=new object();			
				
			h_TimerInvoker=new Objects.MethodInvokerInt(Timer_Elapsed);

			Objects.MethodInvokerObject InvokeMessages=new Objects.MethodInvokerObject(Queue_Message);
			m_Queue=new ThreadedQueue(InvokeMessages);
			m_Queue.SetLogInfo("DelayedNotifier",m_Name,false);			
		}

		#region	Public methods

		/// <summary>
		/// Notify
		/// </summary>
		/// <param name="message">Hashtable or null</param>
		public void Notify(Hashtable message)
		{
			if(message==null) return;//for care
			m_Queue.RegisterMessage(message);			
		}
		
		#endregion

		#region Private methods

		private MethodInvokerInt h_TimerInvoker;
		private void Timer_Elapsed(int index)
		{    
			m_Queue.RegisterMessage(m_TimerObj);			
		}

		private ThreadedQueue     m_Queue;
		private Hashtable         m_DelayedHash=new Hashtable();

		private void Queue_Message(object message)
		{
			if(message==m_TimerObj)
			{
				m_TimerActive=false;
			}
			else
			{
				AddToList(message);

				// A wait is pending; the merged entries go out when its marker arrives.
				if(m_TimerActive) return;

				uint now=(uint)Environment.TickCount;
				// Unsigned subtraction gives the right elapsed time even across a TickCount wrap.
				uint diff=now-m_LastNotifyTick;

				if(diff<m_Timeout)
				{

					m_TimerActive=true;
					GlobalTimer.StartTimer(m_TimerObj,m_Timeout-diff+20,h_TimerInvoker,new object[]{m_TimerIndex++},true);
					return;
				}
				if(m_MicroDelay>0)
				{
					m_TimerActive=true;
					GlobalTimer.StartTimer(m_TimerObj,m_MicroDelay,h_TimerInvoker,new object[]{m_TimerIndex++},true);
					return;
				}
			}
			internal_Notify();
		}

		/// <summary>
		/// Later values win: {a:1} then {a:2,b:3} before delivery gives {a:2,b:3}.
		/// </summary>
		private void AddToList(object message)
		{
			Hashtable hash=message as Hashtable;
			if(hash==null) return;

			foreach(DictionaryEntry pair in hash)
				m_DelayedHash[pair.Key]=pair.Value;
		}

		private void internal_Notify()
		{
			m_LastNotifyTick=(uint)Environment.TickCount;
			m_PublicInvoker.Invoke(m_DelayedHash);
			// A new table replaces the delivered one, so the invoker keeps the old table and later
			// merges do not change it.
			m_DelayedHash=new Hashtable();
		}

		#endregion
	}
}
