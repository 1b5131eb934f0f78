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

		[Fact]
		public void ReaderLockUnderWriterLockIsReleased()
		{
			// A thread holding the writer lock takes and releases the reader lock; after it
			// releases the writer lock, another thread gets the writer lock.
			LanvariaRWLock rw = new LanvariaRWLock();
			rw.AcquireWriterLock(-1);
			rw.AcquireReaderLock(-1);
			rw.ReleaseReaderLock();
			rw.ReleaseWriterLock();
			Assert.False(rw.IsWriterLockHeld);

			bool got = false;
			System.Threading.Thread t = new System.Threading.Thread(() =>
			{
				try
				{
					rw.AcquireWriterLock(2000);
					got = rw.IsWriterLockHeld;
					rw.ReleaseWriterLock();
				}
				catch { }
			});
			t.Start();
			Assert.True(t.Join(5000));
			Assert.True(got);
		}
	}
}
