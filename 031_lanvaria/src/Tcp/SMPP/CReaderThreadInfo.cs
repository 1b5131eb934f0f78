/*
 * Per-reader-thread state for SMPP packet dispatch: a queue of incoming PDUs, its event, and flags
 * telling whether its manager thread runs or must stop.
 */
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace lanvaria.Tcp.SMPP
{
	public class CReaderThreadInfo
	{
		public CReaderThreadInfo()
		{

		}

		public Queue iManagerQueue;
		public ManualResetEvent iManagerEvent;
		public volatile bool iManagerThreadIsRunning;
		public volatile bool iManagerAbort;
	}
}
