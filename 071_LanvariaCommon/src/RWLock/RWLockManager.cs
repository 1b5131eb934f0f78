using System.Threading;

namespace Lanvaria.Common.RWLock
{
	/// <summary>
	/// Reader/writer lock that ResourceCounter can release on behalf of a pool thread which ended
	/// while still holding it. Built on the framework ReaderWriterLock.
	/// </summary>
	public class RWLockManager
	{
		private ReaderWriterLock m_RW0 = new ReaderWriterLock();

		public void AcquireReaderLock(int timeout)
		{
			m_RW0.AcquireReaderLock(timeout);
		}

		public void ReleaseReaderLock()
		{
			m_RW0.ReleaseReaderLock();
		}

		public void AcquireWriterLock(int timeout)
		{
			m_RW0.AcquireWriterLock(timeout);
		}

		public void ReleaseWriterLock()
		{
			m_RW0.ReleaseWriterLock();
		}

		public bool IsReaderLockHeld
		{
			get { return m_RW0.IsReaderLockHeld; }
		}

		public bool IsWriterLockHeld
		{
			get { return m_RW0.IsWriterLockHeld; }
		}

		/// <summary>
		/// Releases every reader or writer hold of the current thread.
		/// </summary>
		public void ReleaseLock()
		{
			m_RW0.ReleaseLock();
		}
	}
}
