/*
 * Coalesces notifications so that internal_Notify runs at most about once per Timeout, measured in
 * Environment.TickCount ticks. Notify hands non-null messages to a ThreadedQueue, so Queue_Message
 * runs on one worker thread at a time. GlobalTimer callbacks post the private m_TimerObj marker
 * into the same queue; when it arrives, it clears m_TimerActive and triggers the notification.
 * While a timer is pending, new messages are only added to the list.
 */
using System;
using System.Collections;

using System.Threading;
using lanvaria.Objects;
using lanvaria.Service;



namespace lanvaria.Tcp.SMPP
{
	public class DelayedNotifier
	{
		#region Fields

		private int m_Timeout = 1000;
		private int m_MicroDelay = 0;
		private volatile uint m_LastNotifyTick = 0;
		private volatile bool m_TimerActive;
		private object m_TimerObj;
		private int m_TimerIndex;

		private string m_Name = "";

		private ArrayList m_DelayedList = new ArrayList();
		private Hashtable m_DelayedHash = new Hashtable();

		private MethodInvokerInt h_TimerInvoker;

		private ThreadedQueue m_Queue;

		#endregion

		public int Timeout
		{
			get { return m_Timeout; }
			set { m_Timeout = value; }
		}

		public int MicroDelay
		{
			get { return m_MicroDelay; }
			set { m_MicroDelay = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public DelayedNotifier()
		{
			m_TimerObj = new object();
			h_TimerInvoker = new MethodInvokerInt(Timer_Elapsed);
			MethodInvokerObject invoker = new MethodInvokerObject(Queue_Message);
			m_Queue = new ThreadedQueue(invoker);
			m_Queue.SetLogInfo("DelayedNotifier", m_Name, false);
		}

		#region Notify
		public void Notify(object message)
		{
			if (message == null)
				return;

			m_Queue.RegisterMessage(message);
			
		}
		#endregion

		private void Timer_Elapsed(int  index)
		{
			m_Queue.RegisterMessage(m_TimerObj);
		}
		private void Queue_Message(Object message)
		{
			if (message == m_TimerObj)
			{
				m_TimerActive = false;
			}
			else
			{
				AddToList(message);

				if (m_TimerActive)
					return;

				uint CurrentTick = (uint)Environment.TickCount;
				// Unsigned subtraction stays correct across TickCount wraparound. Example: with
				// Timeout 1000, last notify at 5000 and a message at 5300, the delay is 300 and
				// the timer is set to 1000 - 300 + 20 = 720.
				uint NotifyDelay = CurrentTick - m_LastNotifyTick;

				if (NotifyDelay < m_Timeout)
				{
					m_TimerActive = true;
					GlobalTimer.StartTimer(m_TimerObj, m_Timeout - NotifyDelay + 20, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
					return;
				}

				// Outside the Timeout window, a positive MicroDelay still defers the notification
				// briefly; zero notifies at once.
				if (m_MicroDelay > 0)
				{
					m_TimerActive = true;
					GlobalTimer.StartTimer(m_TimerObj, m_MicroDelay, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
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
			m_LastNotifyTick = (uint)Environment.TickCount;
		}

	}
}
