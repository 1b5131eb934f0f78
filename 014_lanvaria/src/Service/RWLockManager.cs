/*
 * Wraps two reader/writer lock implementations behind one set of calls and routes each call to the
 * one the constructor picked. Callers pair acquire and release calls as they would with the
 * framework lock. They pass the object from UpgradeToWriterLock back to DowngradeFromWriterLock.
 * They can also read holder and queue counters, which only the second lock supplies.
 */
using System;
using System.Collections;
using System.Threading;

using lanvaria.LogServer;
using lanvaria.Classes;

namespace lanvaria.Service
{
	/// <summary>
	/// Forwards to one of two reader/writer locks, chosen once from the RWLockType setting: 0
	/// selects ReaderWriterLock and 1 selects LanvariaRWLock.
	/// </summary>
	public class RWLockManager
	{
		private ReaderWriterLock		m_RW0 = new ReaderWriterLock();
		private LanvariaRWLock		m_RW1 = new LanvariaRWLock();

		/// <summary>
		/// After construction this is always 0 or 1, so the fallback returns after each switch are
		/// not reached.
		/// </summary>
		private int					m_Type = 0;
		private int					m_DefaultMode = 0;


		public RWLockManager()
		{
			m_RW0 = new ReaderWriterLock();
			m_RW1 = new LanvariaRWLock();

			m_Type = m_DefaultMode;
			string s = AppConfiguration.AppSettings["RWLockType"];
			try
			{
				// A missing or empty setting keeps the default. A value like "abc" makes int.Parse
				// throw, which is swallowed, and an out-of-range value such as 2 is reset, so each
				// of these cases ends at type 0.
				if (s != null && s != "") m_Type = int.Parse(s);
				if (m_Type < 0 || m_Type > 1) m_Type = m_DefaultMode;
			}
			catch{}

			string sdesc = "";
			switch(m_Type)
			{
				case 0: sdesc = "FW-non-queued"; break;
				case 1: sdesc = "Lanvaria-single-queued"; break;
			}
			Log.Write(String.Format("RWLock type {0}: {1}",m_Type, sdesc));
		}

		public void AcquireReaderLock(int timeout)
		{
			switch(m_Type)
			{
				case 0:
					m_RW0.AcquireReaderLock(timeout);
					break;
				case 1:
					m_RW1.AcquireReaderLock(timeout);
					break;
			}
		}
		public void ReleaseReaderLock()
		{
			switch(m_Type)
			{
				case 0:
					m_RW0.ReleaseReaderLock();
					break;
				case 1:
					m_RW1.ReleaseReaderLock();
					break;
			}
		}
		public bool IsReaderLockHeld
		{
			get 
			{
				switch(m_Type)
				{
					case 0:
						return m_RW0.IsReaderLockHeld;
					case 1:
						return m_RW1.IsReaderLockHeld;
				}

				return false;
			}
		}

		public void AcquireWriterLock(int timeout)
		{
			switch(m_Type)
			{
				case 0:
					m_RW0.AcquireWriterLock(timeout);
					break;
				case 1:
					m_RW1.AcquireWriterLock(timeout);
					break;
			}
		}
		public void ReleaseWriterLock()
		{
			switch(m_Type)
			{
				case 0:
					m_RW0.ReleaseWriterLock();
					break;
				case 1:
					m_RW1.ReleaseWriterLock();
					break;
			}
		}
		public bool IsWriterLockHeld
		{
			get 
			{
				switch(m_Type)
				{
					case 0:
						return m_RW0.IsWriterLockHeld;
					case 1:
						return m_RW1.IsWriterLockHeld;
				}

				return false;
			}
		}

		/// <summary>
		/// For type 0 this releases every nested hold at once, as ReaderWriterLock.ReleaseLock
		/// does; the cookie it returns is dropped.
		/// </summary>
		public void ReleaseLock()
		{
			switch(m_Type)
			{
				case 0:
					m_RW0.ReleaseLock();
					break;
				case 1:
					m_RW1.ReleaseLock();
					break;
			}
		}

		/// <summary>
		/// For type 0 the result is the framework's LockCookie boxed as an object; hand it back
		/// unchanged to DowngradeFromWriterLock.
		/// </summary>
		public object UpgradeToWriterLock(int timeout)
		{
			switch(m_Type)
			{
				case 0:
					return m_RW0.UpgradeToWriterLock(timeout);
				case 1:
					return m_RW1.UpgradeToWriterLock(timeout);
			}

			return null;
		}
		public void DowngradeFromWriterLock(ref object lc)
		{
			switch(m_Type)
			{
				case 0:
					// Only a boxed LockCookie can restore the earlier reader lock; any other
					// object makes this release the writer lock instead.
					if (lc is LockCookie)
					{
						LockCookie _lc = (LockCookie)lc;
						m_RW0.DowngradeFromWriterLock(ref _lc);
					}
					else m_RW0.ReleaseWriterLock();
					break;
				case 1:
					m_RW1.DowngradeFromWriterLock(ref lc);
					break;
			}
		}

		/// <summary>
		/// For type 0 this is the framework's writer sequence number, which changes each time a
		/// writer lock is granted.
		/// </summary>
		public int WriterSeqNum
		{
			get
			{
				switch(m_Type)
				{
					case 0:
						return m_RW0.WriterSeqNum;
					case 1:
						return m_RW1.WriterSeqNum;
				}

				return 0;
			}
		}


		/// <summary>
		/// The framework lock exposes no such counter, so type 0 reports -1. The Get methods below
		/// follow the same pattern and return empty lists for the handle lists.
		/// </summary>
		public int GetCurrentR()
		{
			switch(m_Type)
			{
				case 0:
					return -1;
				case 1:
					return m_RW1.GetCurrentR();
			}

			return 0;
		}
		public int GetCurrentW()
		{
			switch(m_Type)
			{
				case 0:
					return -1;
				case 1:
					return m_RW1.GetCurrentW();
			}

			return 0;
		}
		public int GetCurrentQ()
		{
			switch(m_Type)
			{
				case 0:
					return -1;
				case 1:
					return m_RW1.GetCurrentQ();
			}

			return 0;
		}
		public int GetCurrentTR()
		{
			switch(m_Type)
			{
				case 0:
					return -1;
				case 1:
					return m_RW1.GetCurrentTR();
			}

			return 0;
		}
		public int GetCurrentTW()
		{
			switch(m_Type)
			{
				case 0:
					return -1;
				case 1:
					return m_RW1.GetCurrentTW();
			}

			return 0;
		}
		public ArrayList GetTRHandles()
		{
			switch(m_Type)
			{
				case 0:
					return new ArrayList();
				case 1:
					return m_RW1.GetTRHandles();
			}

			return new ArrayList();
		}
		public ArrayList GetTWHandles()
		{
			switch(m_Type)
			{
				case 0:
					return new ArrayList();
				case 1:
					return m_RW1.GetTWHandles();
			}

			return new ArrayList();
		}
	}
}
