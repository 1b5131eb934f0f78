/*
 * Holds what a wait on a started process needs: its start settings, the process, volatile console
 * and stop flags, and a completion delegate with its arguments.
 */
using System;
using Lanvaria.Common.Objects;
using System.Diagnostics;



namespace Lanvaria.WebServerLibrary.Objects
{
	[Serializable]
	public class CProcessWaitInfo
	{
		public CStartProcessInfo StartInfo;
		public volatile bool ConsoleInput;
		public volatile bool ConsoleOutput;
		public Process WaitProcess;
		public volatile bool StopFlag;
		public Delegate FinishedInvoker;
		public object[] FinishedParams;
	}
}
