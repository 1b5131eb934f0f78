using Lanvaria.Common.Logging;

namespace Lanvaria.Common.ResourceManagement
{
	/// <summary>
	/// Process-wide holder of the thread pool and the event pool it draws its events from.
	/// </summary>
	public class ResourcePool
	{
		private static readonly ResourcePool m_Instance = new ResourcePool();

		public static ResourcePool Instance
		{
			get { return m_Instance; }
		}

		private ResourcePool()
		{
			EventPool = new EventPool(new DummyLog());
			EventPool.UseEventCache = true;
			ThreadPool = new ThreadPool(EventPool);
		}

		public EventPool EventPool { get; private set; }

		public ThreadPool ThreadPool { get; private set; }
	}
}
