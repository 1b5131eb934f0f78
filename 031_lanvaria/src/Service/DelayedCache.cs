/*
 * Throttles notifications. Each Notify call is posted to a ThreadedQueue, and the queue handler
 * either delivers at once or arms a one-shot GlobalTimer. A shared sentinel object serves as both
 * the timer key and a marker message: when the timer fires, the sentinel is posted back into the
 * same queue, clears the "timer armed" flag and triggers a delivery. While a timer is armed, new
 * messages only accumulate. DelayedNotifierHash merges incoming Hashtables and hands the merged
 * table to PublicInvoker on each delivery.
 */
using System;
using System.Collections;
using System.Threading;

using lanvaria.Objects;

namespace lanvaria.Service {
    /// <summary>
    /// Uses the same timing scheme as DelayedNotifierHash but accepts any non-null object, and its
    /// delivery step only records the time of delivery.
    /// </summary>
    public class DelayedNotifier
	{
		private int m_Timeout = 1000;
		private string m_Name = "";

		private int m_MicroDelay = 0;


		/// <summary>
		/// Tick of the last delivery; Queue_Message compares it with the current tick to work out
		/// how long ago that was.
		/// </summary>
		private volatile uint m_LastNotifyTick;
		/// <summary>
		/// True while a timer is armed; messages arriving in that window are accumulated without
		/// starting another timer.
		/// </summary>
		private volatile bool m_TimerActive  = false;
		/// <summary>
		/// Sentinel used as the GlobalTimer key and as the queue message that marks a timer expiry,
		/// so the handler can tell it apart by reference from caller messages.
		/// </summary>
		private object m_TimerObj;
		/// <summary>
		/// Incremented on each timer start and passed to Timer_Elapsed, which does not use it.
		/// </summary>
		private int m_TimerIndex;

		private MethodInvokerInt h_TimerInvoker;

		private ThreadedQueue m_Queue;

		private ArrayList m_DelayedList = new ArrayList();
		private Hashtable m_DelayedHash = new Hashtable();

		public int Timeout 
		{
			get {return m_Timeout;}
			set {m_Timeout = value;}
		}

		public int MicroDelay 
		{
			get {return m_MicroDelay;}
			set {m_MicroDelay = value;}
		}
		
		public string Name
		{
			get {return m_Name;}
			set {m_Name = value;}
		}



		public DelayedNotifier()
		{
			m_TimerObj = new object();
			h_TimerInvoker = new MethodInvokerInt(this.Timer_Elapsed);

			MethodInvokerObject thandler = new MethodInvokerObject(this.Queue_Message);
			m_Queue = new ThreadedQueue(thandler);
			m_Queue.SetLogInfo("DelayedNotifier", m_Name, false);
		}


		public void Notify(object message)
		{
			if(message == null) return;
			m_Queue.RegisterMessage(message);
		}





		/// <summary>
		/// Runs on the timer callback and only posts the sentinel, so the flag reset and the
		/// delivery happen inside the queue handler, not on the timer's thread.
		/// </summary>
		private void Timer_Elapsed(int index)
		{
			m_Queue.RegisterMessage(m_TimerObj);
		}

		/// <summary>
		/// A sentinel clears the armed flag and falls through to delivery. Any other message is
		/// first accumulated, then one of three things happens: it waits for an armed timer, a
		/// timer is started for the rest of the Timeout window, or it is delivered immediately.
		/// </summary>
		private void Queue_Message(object message)
		{
			if(message == m_TimerObj) 
			{
				m_TimerActive = false;
			}
			else 
			{
				AddToList(message);
				if(m_TimerActive)  return;


				// Unsigned subtraction keeps the elapsed value correct across a TickCount wrap: a
				// last tick of 4294967000 and a current tick of 300 (both as uint) give 596.
				uint curtick = (uint)System.Environment.TickCount;
				uint elapsed = curtick - m_LastNotifyTick;
				if(elapsed < m_Timeout) 
				{
					m_TimerActive = true;
					// The extra 20 ms places the flush just past the window. With Timeout 1000 and
					// a last delivery 700 ms ago, the timer is set for 1000 - 700 + 20 = 320 ms.
					GlobalTimer.StartTimer(m_TimerObj, m_Timeout - elapsed + 20, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
					return;
				}
				else if(m_MicroDelay > 0) 
				{
					m_TimerActive = true;
					GlobalTimer.StartTimer(m_TimerObj, m_MicroDelay, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
					return;
				}

			}
			// Reached either by the sentinel or by a message that arrived outside the window with
			// MicroDelay at 0.
			this.internal_Notify();
		}
		

		private void AddToList (object message)
		{
		}

		private void internal_Notify()
		{
			m_LastNotifyTick = (uint)System.Environment.TickCount;
		}



	}


	/// <summary>
	/// Batches Hashtable updates and passes the merged result to PublicInvoker, at most about once
	/// per Timeout.
	/// </summary>
	public class DelayedNotifierHash
	{
		private int m_Timeout = 1000;
		private string m_Name = "";

		private int m_MicroDelay = 0;


		private volatile uint m_LastNotifyTick;
		private volatile bool m_TimerActive  = false;
		private object m_TimerObj;
		private int m_TimerIndex;

		private MethodInvokerInt h_TimerInvoker;

		private ThreadedQueue m_Queue;

		/// <summary>
		/// Receives each merged table; it must be set before the first delivery because
		/// internal_Notify calls it without a null check.
		/// </summary>
		private MethodInvokerHash m_PublicInvoker;

		private Hashtable m_DelayedHash = new Hashtable();

		public int Timeout 
		{
			get {return m_Timeout;}
			set {m_Timeout = value;}
		}

		public int MicroDelay 
		{
			get {return m_MicroDelay;}
			set {m_MicroDelay = value;}
		}

		public MethodInvokerHash PublicInvoker 
		{
			get {return m_PublicInvoker;}
			set {m_PublicInvoker = value;}
		}

		public string Name
		{
			get {return m_Name;}
			set {m_Name = value;}
		}

	

		public DelayedNotifierHash()
		{
			m_TimerObj = new object();
			h_TimerInvoker = new MethodInvokerInt(this.Timer_Elapsed);

			MethodInvokerObject thandler = new MethodInvokerObject(this.Queue_Message);
			m_Queue = new ThreadedQueue(thandler);
			m_Queue.SetLogInfo("DelayedNotifier", m_Name, false);
		}


		/// <summary>
		/// A null table is dropped; anything else is merged on the queue's side, not on the
		/// caller's thread.
		/// </summary>
		public void Notify(Hashtable message)
		{
			if(message == null) return;
			m_Queue.RegisterMessage(message);
		}



		

		private void Timer_Elapsed(int index)
		{
			m_Queue.RegisterMessage(m_TimerObj);
		}

		private void Queue_Message(object message)
		{
			if(message == m_TimerObj) 
			{
				m_TimerActive = false;
			}
			else 
			{
				AddToList(message);
				if(m_TimerActive)  return;


				uint curtick = (uint)System.Environment.TickCount;
				uint elapsed = curtick - m_LastNotifyTick;
				if(elapsed < m_Timeout) 
				{
					m_TimerActive = true;
					GlobalTimer.StartTimer(m_TimerObj, m_Timeout - elapsed + 20, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
					return;
				}
				else if(m_MicroDelay > 0) 
				{
					m_TimerActive = true;
					GlobalTimer.StartTimer(m_TimerObj, m_MicroDelay, h_TimerInvoker, new object[] { m_TimerIndex++ }, true);
					return;
				}

			}
			this.internal_Notify();
		}
		

		/// <summary>
		/// Copies entries into the pending table, with later values replacing earlier ones for the
		/// same key. For example, {a:1} followed by {a:2, b:3} yields {a:2, b:3}. A non-Hashtable
		/// message is ignored.
		/// </summary>
		private void AddToList (object message)
		{
			Hashtable ht = message as Hashtable;
			if(ht == null) return;
			foreach(DictionaryEntry de in ht) 
			{
				m_DelayedHash[de.Key] = de.Value;
			}
		}

		/// <summary>
		/// Records the delivery time first so that Queue_Message measures the next window from
		/// here.
		/// </summary>
		private void internal_Notify()
		{
			m_LastNotifyTick = (uint)System.Environment.TickCount;
			m_PublicInvoker.Invoke(m_DelayedHash);
			// A fresh table replaces the one just delivered, so the receiver can keep the
			// delivered table without later merges changing it.
			m_DelayedHash = new Hashtable();
		}



	}
}
