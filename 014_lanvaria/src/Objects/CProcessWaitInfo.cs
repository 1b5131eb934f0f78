/*
 * Bundles what a waiting thread needs for one started process: the start settings, console I/O
 * flags, the Process being waited on, a stop flag, and callbacks for output and completion.
 */
using System;
using System.Diagnostics;

namespace lanvaria.Objects
{
    [Serializable()]
    public class CProcessWaitInfo
    {
        #region ** members **
        public CStartProcessInfo StartInfo;

        // flags
        public volatile bool ConsoleInput;
        public volatile bool ConsoleOutput;

        public Process WaitProcess;

        // cancel ...
        public volatile bool StopFlag;

        public MethodInvokerString OutputInvoker;
        #endregion

        #region ** finished **
        // finished invoker methods 
        public Delegate FinishedInvoker;
        public Object[] FinishedParams;
        #endregion
    }
}
