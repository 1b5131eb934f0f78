/*
 * Limits how many calls may run at once to a number stored in an activation license. Start creates
 * the license object the first time it runs. The license's "linecount" integer then becomes the
 * maximum of a small counter that callers raise when a call begins and lower when it ends. The
 * maximum is reread on Start, after each activation attempt, whenever the license raises its
 * update event, and once an hour by a global timer. All access to the license goes through
 * m_LockLicense, while the counter has its own lock, so counting calls never waits on license
 * work. Activate needs Start to have created the license first.
 */
using System;
using Lanvaria.Common.Logging;
using Lanvaria.Common.Utils;

namespace Lanvaria.AntiRobot.Core
{
    public class ActivationManager
    {
        /// <summary>
        /// Guards m_License and every call into it; CheckLicenseState takes it again while Start
        /// and Activate already hold it, which works because a C# lock is reentrant on the same
        /// thread.
        /// </summary>
        private object m_LockLicense = new object();
        private Log m_Log = null;
        private ActivationLib.License m_License = null;
        private LicenseLimit m_LicenseLimit = null;
        /// <summary>
        /// Identifies the hourly timer to GlobalTimer; null means no timer is running, so repeated
        /// StartTimer or StopTimer calls do nothing.
        /// </summary>
        private object m_TimerContext = null;
        /// <summary>
        /// One delegate instance, shared by the hourly timer and by the thread-pool dispatch in
        /// m_License_LicenseUpdate.
        /// </summary>
        private MethodInvokerSimple m_CheckLicenseStateDelegate = null;

        public ActivationManager(Log log)
        {
            if (log == null) { throw new ArgumentNullException("log"); }
            m_Log = log;
            m_CheckLicenseStateDelegate = new MethodInvokerSimple(this.CheckLicenseState);
            m_LicenseLimit = new LicenseLimit(log);
        }

        public void Start()
        {
            // Clears the maximum and the running count first, so IncrementCallCount refuses every
            // call until CheckLicenseState below sets a new maximum.
            m_LicenseLimit.Reset();

            lock (m_LockLicense)
            {
                // The license is built and subscribed to only once; a second Start after Stop
                // reuses it and just rereads its state.
                if (m_License == null)
                {
                    m_License = new ActivationLib.License();
                    m_License.LicenseUpdate += new System.Threading.ThreadStart(m_License_LicenseUpdate);
                    m_License.SetupProduct(108);
                    m_License.Init();
                }
                CheckLicenseState();
            }

            // 60 * 60 * 1000 ms is one hour between rereads of the license limit.
            this.StartTimer();
        }

        public void Stop()
        {
            // The license object and its event handler stay in place, so a LicenseUpdate event
            // after Stop can still set a new maximum; only the timer stops.
            this.StopTimer();
            // The count drops to zero here, so DecrementCallCount calls for calls still in
            // progress stop at zero instead of going negative.
            m_LicenseLimit.Reset();
        }

        /// <summary>
        /// Returns true and takes one slot only while the count is below the license maximum. For
        /// example, with a maximum of 2 and two calls counted, a third call gets false and the
        /// count stays 2. Each true result should be matched by one DecrementCallCount.
        /// </summary>
        public bool IncrementCallCount()
        {
            return m_LicenseLimit.IncrementCurrent();
        }

        public void DecrementCallCount()
        {
            m_LicenseLimit.DecrementCurrent();
        }

        /// <summary>
        /// Both values come from one locked read, so current and max belong to the same moment.
        /// </summary>
        public void GetCurrentCallCount(ref int current, ref int max)
        {
            m_LicenseLimit.GetCurrent(ref current, ref max);
        }

        /// <summary>
        /// Returns false until Start has created the license.
        /// </summary>
        public bool IsActivated()
        {
            lock (m_LockLicense)
            {
                if (m_License == null)
                {
                    return false;
                }
                return m_License.License_IsActivated();
            }
        }

        /// <summary>
        /// Returns an empty string until Start has created the license; after that the code comes
        /// from the license library.
        /// </summary>
        public string GenerateActivationNumber()
        {
            lock (m_LockLicense)
            {
                if (m_License == null)
                {
                    return "";
                }
                return m_License.ActivationCode_Generate();
            }
        }

        /// <summary>
        /// Result of Activate; Error also covers a registration number that is not an integer and
        /// any library result not mapped below.
        /// </summary>
        public enum EActivationError
        {
            None = 0,
            NetworkUnavailable = 1,
            ServiceUnavailable = 2,
            Error = 3,
        }
        /// <summary>
        /// registrationNumber must parse as an Int32, e.g. "12345"; text such as "12a" returns
        /// Error before the license is touched.
        /// </summary>
        public EActivationError Activate(string registrationNumber, string registrationPassword)
        {
            int validationNumber = 0;
            if (!int.TryParse(registrationNumber, out validationNumber))
            {
                return EActivationError.Error;
            }

            ActivationLib.OperationResult result = ActivationLib.OperationResult.Success;
            lock (m_LockLicense)
            {
                result = m_License.TryActivate(validationNumber, registrationPassword);
                // Rereads the call limit whatever the outcome, so a successful activation takes
                // effect at once without waiting for the hourly timer.
                this.CheckLicenseState();
            }

            if (result == ActivationLib.OperationResult.Success)
            {
                return EActivationError.None;
            }
            if (result == ActivationLib.OperationResult.NoNetwork)
            {
                return EActivationError.NetworkUnavailable;
            }
            if (result == ActivationLib.OperationResult.NoService)
            {
                return EActivationError.ServiceUnavailable;
            }
            return EActivationError.Error;
        }





        private void StartTimer()
        {
            if (m_TimerContext == null)
            {
                m_TimerContext = new object();
                GlobalTimer.StartTimer(m_TimerContext, 60 * 60 * 1000, m_CheckLicenseStateDelegate, false);
            }
        }

        private void StopTimer()
        {
            if (m_TimerContext != null)
            {
                GlobalTimer.StopTimer(m_TimerContext);
                m_TimerContext = null;
            }
        }

        private void TimerCallback()
        {
            this.CheckLicenseState();
        }

        

        /// <summary>
        /// Runs the check on a pool thread instead of the thread that raised the event, so the
        /// handler returns without waiting on m_LockLicense.
        /// </summary>
        private void m_License_LicenseUpdate()
        {
            Common.ResourceManagement.ResourcePool.Instance.ThreadPool.StartThread(m_CheckLicenseStateDelegate, new object[0]);
        }

        
        /// <summary>
        /// Sets the call maximum to the license's "linecount" integer, read with 0 as the default,
        /// or to 0 when the license is not activated. Lowering the maximum does not drop calls
        /// already counted; new calls are refused until the count falls below it.
        /// </summary>
        private void CheckLicenseState()
        {
            lock (m_LockLicense)
            {
                if (m_License.License_IsActivated())
                {
                    int linecount = m_License.License_GetInteger("linecount", 0);
                    m_LicenseLimit.SetMax(linecount);
                }
                else
                {
                    m_LicenseLimit.SetMax(0);
                }
            }
        }





        /// <summary>
        /// Counts calls in progress up to a maximum; every read and write happens under m_Lock, so
        /// the count and the maximum always change as a pair.
        /// </summary>
        private class LicenseLimit
        {
            private object m_Lock = new object();
            private Log m_Log = null;
            private volatile int m_Max = 0;
            private volatile int m_Current = 0;

            public LicenseLimit(Log log)
            {
                if (log == null) { throw new ArgumentNullException("log"); }
                m_Log = log;
            }

            public void Reset()
            {
                lock (m_Lock)
                {
                    m_Max = 0;
                    m_Current = 0;
                }
            }

            public void SetMax(int count)
            {
                lock (m_Lock)
                {
                    if (m_Max != count)
                    {
                        // Logs only when the value changes, so the hourly recheck writes nothing
                        // when the limit is unchanged.
                        m_Log.Write("SetMax -- {0}", count);
                    }
                    m_Max = count;
                }
            }

            public bool IncrementCurrent()
            {
                lock (m_Lock)
                {
                    if (m_Current < m_Max)
                    {
                        m_Current++;
                        return true;
                    }
                    return false;
                }
            }

            public void DecrementCurrent()
            {
                lock (m_Lock)
                {
                    // Stops at zero, so extra decrements, for example after Reset, cannot make the
                    // count negative.
                    if (m_Current > 0)
                    {
                        m_Current--;
                    }
                }
            }

            public void GetCurrent(ref int current, ref int max)
            {
                current = 0;
                max = 0;
                lock (m_Lock)
                {
                    current = m_Current;
                    max = m_Max;
                }
            }
        }
    }
}
