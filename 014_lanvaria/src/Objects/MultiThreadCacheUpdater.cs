/*
 * Caches one delegate result for many threads and refreshes it once it is at least UpdateSpan
 * milliseconds old by Environment.TickCount. The first caller to find it stale claims the refresh
 * under m_UpdateCheckLock by setting m_IsUpdatingNow. It then calls the invoker with its own param
 * under m_UpdateLock, and all callers get that result. Meanwhile the others return the old value,
 * or, once ForceUpdateSpan has also passed, wait for the refresh to end.
 */
using System;
using System.Threading;

namespace lanvaria.Objects
{
	public class MultiThreadCacheUpdater
	{
		public int UpdateSpan
		{
			get
			{
				return m_UpdateSpan;
			}
			set
			{
				m_UpdateSpan=value;
			}
		}

		public uint ForceUpdateSpan
		{
			get
			{
				return m_ForceUpdateSpan;
			}
			set
			{
				m_ForceUpdateSpan=value;
			}
		}
		readonly Object m_UpdateLock=new Object();
		readonly Object m_UpdateCheckLock=new Object();
		private MethodInvokerObjectEx m_Invoker;
		private int m_UpdateSpan=5000;
		private uint m_ForceUpdateSpan=UInt32.MaxValue;
		private volatile uint m_LastUpdateTick;
		private volatile bool m_IsUpdatingNow;
		private object m_CachedData;
		public MultiThreadCacheUpdater(MethodInvokerObjectEx invoker, int updatespan)
		{
			m_Invoker=invoker;
			m_UpdateSpan=updatespan;
		}

		public object GetData(object param)
		{
			// Unsigned subtraction keeps the age right across a TickCount wrap: last 4294967290
			// and now 10 give 16.
			uint ut=unchecked((uint)Environment.TickCount-m_LastUpdateTick);
			if(ut<m_UpdateSpan)
			{
				return m_CachedData;
			}
			if(ut<m_ForceUpdateSpan)
			{
				if(m_IsUpdatingNow)
				{
					return m_CachedData;
				}
			}

			bool bDoUpdate=false;
			lock(m_UpdateCheckLock)
			{
				
				// Checked again under the lock, since another thread may have finished a refresh
				// after the first, unlocked check.
				ut=unchecked((uint)Environment.TickCount-m_LastUpdateTick);
				if(m_IsUpdatingNow)
				{
					if(ut<m_ForceUpdateSpan)
					{
						return m_CachedData;
					}
				}
				else
				{
					if(ut<m_UpdateSpan)
					{
						return m_CachedData;
					}
					m_IsUpdatingNow=true;
					bDoUpdate=true;
				}
			}
			if(bDoUpdate==true)
			{
				try
				{
					lock(m_UpdateLock)
					{
						// If the invoker throws, the updating flag is cleared and the exception
						// passes on to the caller, so a later call can try the refresh again.
						m_CachedData=m_Invoker(param);
					}
				}
				catch
				{
					lock(m_UpdateCheckLock)
					{
						m_IsUpdatingNow=false;
					}
					throw;
				}

				lock(m_UpdateCheckLock)
				{
					m_LastUpdateTick=unchecked((uint)Environment.TickCount);
					m_IsUpdatingNow=false;
				}
			}
			else
			{
				//обновление выполняет другой поток, ждём его завершения
				while(m_IsUpdatingNow==true)
				{
					// Blocks while the invoker still runs under m_UpdateLock.
					lock(m_UpdateLock)
					{
					}
					Thread.Sleep(2);
				}
			}
			return m_CachedData;

		}



	}

}
