/*
 * Holds a queue, an event and two volatile flags, shared as public fields between threads.
 */
using System.Net.Sockets;
using System.Threading;
using System.Collections;


namespace lanvaria.Tcp.SMPP
{
	public class CReaderThreadInfo
	{

		public Queue iManagerQueue;

		public ManualResetEvent iManagerEvent;

		public volatile bool iManagerThreadIsRunning = false;
		public volatile bool iManagerAbort = false;
	}
}
