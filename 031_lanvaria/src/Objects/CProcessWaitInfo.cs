/*
 * Serializable holder tying a process start request to the running Process, with console-I/O
 * flags, a volatile stop flag, and output and completion callbacks with their arguments.
 */
using System;
using System.Diagnostics;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	[Serializable]
	public class CProcessWaitInfo
	{
		public CStartProcessInfo StartInfo;
		public volatile bool ConsoleInput;
		public volatile bool ConsoleOutput;
		public System.Diagnostics.Process WaitProcess = null;
		public volatile bool StopFlag = false;
		public Action<CProcessWaitInfo, int, string> OutputInvoker = null;
		public string OutputString = null;
		public Delegate FinishedInvoker;
		public object[] FinishedParams;
		public CProcessWaitInfo()
		{
		}
	}
}
