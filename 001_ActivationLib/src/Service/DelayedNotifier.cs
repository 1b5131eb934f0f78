/*
 * Spaces notifications at least Timeout milliseconds apart. Notify and timer expiry both post into
 * one ThreadedQueue handled by Queue_Message, so messages and the timer marker m_TimerObj go
 * through the same handler. A message that comes too soon, or any message while MicroDelay is
 * positive, starts one GlobalTimer wait instead of notifying. The marker ends that wait and
 * triggers internal_Notify, which records the notify time.
 */
using System;
using System.Collections;

namespace ActivationLib.Service
{
    internal class DelayedNotifier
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

		private ArrayList        m_DelayedList=new ArrayList();

		private int              m_MicroDelay;
		private int              m_Timeout=1000;
		private string           m_Name="";
		private volatile uint    m_LastNotifyTick;
		private volatile bool    m_TimerActive;
		/// <summary>
		/// Posted by Timer_Elapsed and compared by reference in Queue_Message, which is how a timer
		/// expiry is told apart from a message.
		/// </summary>
		private object           m_TimerObj;
		private int              m_TimerIndex;
		
		public DelayedNotifier()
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
		/// <param name="message">String, Hashtable or null</param>
		public void Notify(object message)
		{
			if(message==null) return;//for care
			m_Queue.RegisterMessage(message);			
		}
		
		#endregion

		#region Private methods

		private Objects.MethodInvokerInt h_TimerInvoker;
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

				// A wait is already pending, so this message is covered by the notify that ends
				// it.
				if(m_TimerActive) return;

				uint now=(uint)Environment.TickCount;
				uint diff=now-m_LastNotifyTick;

				if(diff<m_Timeout)
				{

					m_TimerActive=true;
					// Example: Timeout 1000, last notify at tick 5000, message at 5300: diff 300,
					// wait 1000-300+20 = 720 ms. Unsigned subtraction keeps diff right when
					// TickCount wraps.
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

		private void AddToList(object message)
		{
		}

		private void internal_Notify()
		{
			m_LastNotifyTick=(uint)Environment.TickCount;			
		}

		#endregion			
	}
}
