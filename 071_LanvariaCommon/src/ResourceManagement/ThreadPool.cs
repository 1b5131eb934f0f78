using System;
using System.Collections.Generic;
using System.Threading;

namespace Lanvaria.Common.ResourceManagement
{
	/// <summary>
	/// Pool of CachedThread workers. A job goes to an idle worker when there is one, else to a new
	/// worker; a worker that finished its job parks itself back in the pool.
	/// </summary>
	public class ThreadPool
	{
		private readonly EventPool m_EventPool;
		private readonly Stack<CachedThread> m_Idle = new Stack<CachedThread>();
		private readonly HashSet<Thread> m_Threads = new HashSet<Thread>();
		private readonly object m_Lock = new object();

		public ThreadPool(EventPool eventPool)
		{
			m_EventPool = eventPool;
		}

		public Thread StartThread(ThreadStartInfo info)
		{
			CachedThread worker = null;
			lock (m_Lock)
			{
				if (m_Idle.Count > 0)
					worker = m_Idle.Pop();
			}
			if (worker == null)
				worker = new CachedThread(this, m_EventPool);
			worker.Invoke(info);
			return worker.ObjectThread;
		}

		public Thread StartThread(Delegate invoker, object[] param)
		{
			ThreadStartInfo info = new ThreadStartInfo();
			info.InvokerDelegate = invoker;
			info.InvokerParam = param;
			return StartThread(info);
		}

		/// <summary>
		/// Runs the delegate on a pool thread and returns at once.
		/// </summary>
		public void BeginInvoke(Delegate invoker, params object[] param)
		{
			StartThread(invoker, param);
		}

		internal Thread CreateThread(ThreadStart start)
		{
			Thread t = new Thread(start);
			lock (m_Lock)
				m_Threads.Add(t);
			return t;
		}

		internal void DisposeThread(Thread t)
		{
			lock (m_Lock)
				m_Threads.Remove(t);
		}

		internal void PushThread(CachedThread worker)
		{
			lock (m_Lock)
				m_Idle.Push(worker);
		}

		internal void RemoveThread(CachedThread worker)
		{
			lock (m_Lock)
			{
				if (m_Idle.Contains(worker))
				{
					List<CachedThread> rest = new List<CachedThread>(m_Idle);
					rest.Remove(worker);
					rest.Reverse();
					m_Idle.Clear();
					foreach (CachedThread other in rest)
						m_Idle.Push(other);
				}
			}
		}
	}
}
