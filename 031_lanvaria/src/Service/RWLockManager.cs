/*
 * Puts two reader-writer locks behind one set of methods: the system ReaderWriterLock as type 0
 * and LanvariaRWLock as type 1. The constructor picks the type once from the RWLockType setting
 * and logs it. After that every method switches on m_Type and forwards to that lock alone, so
 * acquire, upgrade, downgrade and release must all go through the same instance. The diagnostic
 * counts and handle lists have real values only for type 1.
 */
using System.Collections;
using System.Threading;

namespace lanvaria.Service
{
    public  class RWLockManager
    {
        /// <summary>
        /// m_Type is set only in the constructor and is always 0 or 1 afterwards, so each switch
        /// below reaches one of its two cases.
        /// </summary>
        private int m_Type = 0;

        private const int RWLockType_FWQueued = 0;

        private const int RWLockType_OwnOkQueued = 1;

        private int m_DefaultMode = RWLockType_FWQueued;

        /// <summary>
        /// Both lock objects exist on every instance, but only the one matching m_Type ever
        /// receives calls.
        /// </summary>
        private ReaderWriterLock m_RW0 = new ReaderWriterLock();
        private LanvariaRWLock m_RW1 = new LanvariaRWLock();

        public RWLockManager()
        {
            m_RW0 = new ReaderWriterLock();
            m_RW1 = new LanvariaRWLock();
            m_Type = m_DefaultMode;

            // RWLockType in app settings: 0 selects ReaderWriterLock, 1 selects LanvariaRWLock. A
            // missing or empty value keeps the default of 0.
            string rwtype = Classes.AppConfiguration.AppSettings["RWLockType"];
            try
            {
                if (rwtype != null && rwtype != "")
                {
                    m_Type = int.Parse(rwtype);
                }
                // An out-of-range number such as 7 falls back to the default. Text that int.Parse
                // rejects, such as abc, leaves the default already set, because the exception is
                // swallowed.
                if (m_Type < RWLockType_FWQueued || m_Type > RWLockType_OwnOkQueued)
                {
                    m_Type = m_DefaultMode;
                }
            }
            catch
            {
            }
            string strtype = "";
            switch ( m_Type ) {
                case RWLockType_FWQueued:
                    strtype = "FW-non-queued";
                    break;
                case RWLockType_OwnOkQueued:
                    strtype = "Lanvaria-single-queued";
                    break;
            }
            // Logs a line such as RWLock type 1: Lanvaria-single-queued, so the chosen lock can be
            // checked in the log.
            LogServer.Log.Write(string.Format("RWLock type {0}: {1}", m_Type, strtype));
        }
        /// <summary>
        /// For type 0 the timeout is in milliseconds, and running out of time throws
        /// ApplicationException, as ReaderWriterLock itself does.
        /// </summary>
        public void AcquireReaderLock(int timeout)
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    m_RW0.AcquireReaderLock(timeout);
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.AcquireReaderLock(timeout);
                    break;
            }
        }
        public void ReleaseReaderLock()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    m_RW0.ReleaseReaderLock();
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.ReleaseReaderLock();
                    break;
            }
        }
        /// <summary>
        /// For type 0 this reports only on the calling thread, as ReaderWriterLock.IsReaderLockHeld
        /// does.
        /// </summary>
        public bool IsReaderLockHeld
        {
            get 
            {
                switch (m_Type)
                {
                    case RWLockType_FWQueued:
                        return m_RW0.IsReaderLockHeld;
                    case RWLockType_OwnOkQueued:
                        return m_RW1.IsReaderLockHeld;
                }
                return false;
            }
        }
        public void AcquireWriterLock(int timeout)
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    m_RW0.AcquireWriterLock(timeout);
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.AcquireWriterLock(timeout);
                    break;
            }
        }
        public void ReleaseWriterLock()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    m_RW0.ReleaseWriterLock();
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.ReleaseWriterLock();
                    break;
            }
        }
        public bool IsWriterLockHeld
        {
            get
            {
                switch (m_Type)
                {
                    case RWLockType_FWQueued:
                        return m_RW0.IsWriterLockHeld;
                    case RWLockType_OwnOkQueued:
                        return m_RW1.IsWriterLockHeld;
                }
                return false;
            }
        }
        /// <summary>
        /// For type 0, ReaderWriterLock.ReleaseLock drops every reader or writer hold of the
        /// calling thread at once, whatever the nesting count. The LockCookie it returns is
        /// discarded, so those holds cannot be restored.
        /// </summary>
        public void ReleaseLock()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    m_RW0.ReleaseLock();
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.ReleaseLock();
                    break;
            }
        }
        /// <summary>
        /// Returns a LockCookie boxed as object for type 0, or whatever LanvariaRWLock returns for
        /// type 1. Pass the same object back unchanged to DowngradeFromWriterLock.
        /// </summary>
        public object UpgradeToWriterLock(int timeout)
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return m_RW0.UpgradeToWriterLock(timeout);
                case RWLockType_OwnOkQueued:
                    return m_RW1.UpgradeToWriterLock(timeout);
            }
            return null;
        }
        /// <summary>
        /// For type 0, a LockCookie from UpgradeToWriterLock restores the reader lock that was held
        /// before the upgrade; any other object, null included, just releases the writer lock. The
        /// cookie is unboxed into a local copy, so lc itself is not changed for type 0. Type 1
        /// passes lc through by reference.
        /// </summary>
        public void DowngradeFromWriterLock(ref object lc)
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    if (lc is System.Threading.LockCookie)
                    {
                        System.Threading.LockCookie sysLC = (System.Threading.LockCookie)lc;
                        m_RW0.DowngradeFromWriterLock(ref sysLC);
                        break;
                    }
                    else
                    {
                        m_RW0.ReleaseWriterLock();
                    }
                    break;
                case RWLockType_OwnOkQueued:
                    m_RW1.DowngradeFromWriterLock(ref lc);
                    break;
            }
        }
        /// <summary>
        /// For type 0, comparing this number before and after a piece of work tells whether any
        /// writer took the lock in between.
        /// </summary>
        public int WriterSeqNum
        {
            get
            {
                switch (m_Type)
                {
                    case RWLockType_FWQueued:
                        return m_RW0.WriterSeqNum;
                    case RWLockType_OwnOkQueued:
                        return m_RW1.WriterSeqNum;
                }
                return 0;
            }
        }
        /// <summary>
        /// The diagnostic counters below come only from LanvariaRWLock. For type 0 they return -1,
        /// which means "not available" and is not a real count.
        /// </summary>
        public int GetCurrentR()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return (-1);
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetCurrentR();
            }
            return 0;
        }
        public int GetCurrentW()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return (-1);
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetCurrentW();
            }
            return 0;
        }
        public int GetCurrentQ()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return (-1);
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetCurrentQ();
            }
            return 0;
        }

        public int GetCurrentTR()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return (-1);
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetCurrentTR();
            }
            return 0;
        }
        public int GetCurrentTW()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return (-1);
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetCurrentTW();
            }
            return 0;
        }
        /// <summary>
        /// Type 0 has no handle lists and returns a new empty ArrayList on each call, so callers
        /// can iterate the result without a null check.
        /// </summary>
        public ArrayList GetTRHandles()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return new ArrayList();
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetTRHandles();
            }
            return new ArrayList();
        }
        public ArrayList GetTWHandles()
        {
            switch (m_Type)
            {
                case RWLockType_FWQueued:
                    return new ArrayList();
                case RWLockType_OwnOkQueued:
                    return m_RW1.GetTWHandles();
            }
            return new ArrayList();
        }
    }
}
