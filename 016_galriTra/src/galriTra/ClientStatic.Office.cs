using System;
using System.Threading;

namespace galriTra
{
	public static partial class ClientStatic
	{
		#region the statistics' background query
		/// <summary>Taken while the statistics screens start or check their background query (one at a time).</summary>
		public static readonly object StatDbAsync_LockObject = new object();
		/// <summary>The running query's thread, or null.</summary>
		public static Thread StatDbAsync_Thread;
		/// <summary>The control that started the running query.</summary>
		public static Guid StatDbAsync_QueryOwner;
		/// <summary>Set by the query's thread once it runs.</summary>
		public static readonly ManualResetEvent StatDbAsync_ThreadStartEvent = new ManualResetEvent(false);
		/// <summary>The notice about the query shown now.</summary>
		public static Guid StatDbAsync_NotifyId;

		/// <summary>Stops the running query, once it has started; false when none runs.</summary>
		public static bool StatDbAsync_AbortThread()
		{
			Thread t;
			lock (StatDbAsync_LockObject)
			{
				t = StatDbAsync_Thread;
				if (t == null) return false;
				StatDbAsync_Thread = null;
			}
			StatDbAsync_ThreadStartEvent.WaitOne(5000);
			if (t.IsAlive) t.Abort();
			return true;
		}
		#endregion
	}
}
