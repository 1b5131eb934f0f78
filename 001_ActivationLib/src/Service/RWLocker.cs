/*
 * State holders: RWPortion pairs writer, thread-count and activation fields with a
 * ManualResetEvent released by Dispose, and RWUpgradeCookie carries a read-lock count.
 */
using System.Threading;

namespace ActivationLib.Service {
    internal class RWPortion {
        public bool isWriter;
        public ManualResetEvent waitHandle;
        public int threadCount;

        public bool isActivated;

        public void Dispose() {
            if (waitHandle != null) ResourceCounter.DisposeEvent(ref waitHandle);
        }
    }

    internal class RWUpgradeCookie {
        public int rlockcount;
    }
}
