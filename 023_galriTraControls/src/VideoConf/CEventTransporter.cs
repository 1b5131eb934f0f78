using System.Threading;

namespace galriTra.Controls.VideoConf
{
	/// <summary>
	/// Carries the answer of one connection attempt to the thread waiting on its event: the
	/// attempt's result (tag) and whether the waiter has given the event up (disposed).
	/// </summary>
	public class CEventTransporter
	{
		public ManualResetEvent resetevent;
		public object tag;
		public bool disposed;

		public CEventTransporter(ManualResetEvent ev)
		{
			resetevent = ev;
		}
	}
}
