using lanvaria.Service;
using Xunit;

namespace SrvLib.Tests
{
	public class LanvariaRWLockTests
	{
		[Fact]
		public void UpgradeWithTwoReaderHoldsGetsWriterLock()
		{
			// A thread holding the reader lock twice upgrades to the writer lock and gets back both
			// reader holds on downgrade.
			LanvariaRWLock rw = new LanvariaRWLock();
			rw.AcquireReaderLock(-1);
			rw.AcquireReaderLock(-1);
			object cookie = rw.UpgradeToWriterLock(2000);
			Assert.True(rw.IsWriterLockHeld);
			rw.DowngradeFromWriterLock(ref cookie);
			Assert.False(rw.IsWriterLockHeld);
			Assert.True(rw.IsReaderLockHeld);
			rw.ReleaseLock();
			Assert.False(rw.IsReaderLockHeld);
		}
	}
}
