using System;
using System.Threading;

namespace lanvaria.Service.ThreadPools
{
	/// <summary>
	/// A pool that runs a delegate with its parameters on one of its threads; MyThreadPoolConcurrent,
	/// MyThreadPoolBlocking and MyThreadPoolBasic implement it and can run on top of another pool.
	/// </summary>
	public interface IThreadPool
	{
		bool StartThread(Delegate invoker, object[] param);
		bool StartThread(Delegate invoker, object[] param, ThreadPriority priority);
		int MaxThreadCount { get; }
	}
}
