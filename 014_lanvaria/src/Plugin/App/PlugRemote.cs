/*
 * Hosts a plugin loader and forwards each call to it in one of three ways, chosen by
 * m_UseQueueThread. Calls run directly on the caller's thread, through a queue drained by a
 * dedicated STA worker thread (mode 1), or through Control.Invoke on a hidden form whose message
 * loop runs on its own STA thread (mode 2). The constructor starts the marshaling thread before it
 * creates the RemotePluginLoader. Queued calls are wrapped in CInvoker objects, and the caller
 * blocks on each one's event until the worker has run it. Queries raised by the loader go out
 * through the registered TcpSocketProtocol, and MyPing and IsPingTimeout track how long ago the
 * last ping arrived.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using lanvaria.Tcp;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.LogServer;
using lanvaria.Plugins;

namespace lanvaria.Plugin.App
{
    /// <summary>
    /// Because it derives from MarshalByRefObject, callers in another application domain reach an
    /// instance through a proxy, so its methods run in the domain that created it.
    /// </summary>
    [Serializable]
    public class PlugRemote : MarshalByRefObject, IRemotePluginLoader
    {
        /// <summary>
        /// Created in the constructor on the constructing thread; every forwarding method below
        /// targets it.
        /// </summary>
        RemotePluginLoader remoteLoader = null;
        /// <summary>
        /// Optional; Exit signals it only when RegisterMyStopEvent has supplied one.
        /// </summary>
        ManualResetEvent m_StopProcess;
        TcpSocketProtocol m_TcpManager = null;
        /// <summary>
        /// Holds 0 until the first MyPing, which affects IsPingTimeout as traced there.
        /// </summary>
        uint m_LastPingTick;

        public PlugRemote(string asmpath, string appfolder)
        {
            // Different mode to use this class
            int mode = m_UseQueueThread;
            // Field initializers run before the constructor body, so mode holds the value given
            // where m_UseQueueThread is declared (2), which takes the hidden-form branch.
            switch(mode)
            {
                case 1:
                    // The list and event must exist before the worker starts, because
                    // ThreadFuncQueue locks m_List as soon as it runs.
                    m_List = new ArrayList();
                    m_Event = new ManualResetEvent(false);
                    Thread thr = new Thread(ThreadFuncQueue);
                    // Background threads do not keep the process alive once its foreground threads
                    // have ended.
                    thr.IsBackground = true;
                    // Windows Forms needs a single-threaded apartment, and the apartment can only
                    // be chosen before Start.
                    thr.SetApartmentState(ApartmentState.STA);
                    thr.Start();
                    break;
                case 2:
                    Thread thr2 = new Thread(ThreadFuncControl);
                    thr2.IsBackground = true;
                    thr2.SetApartmentState(ApartmentState.STA);
                    thr2.Start();
                    LogPlugin.Write("Waiting for form creation");
                    int m_Counter = 0;
                    // Polls until the other thread has created the form and its window handle,
                    // because Control.Invoke needs a handle to marshal calls. Each check sleeps 10
                    // ms, so the wait gives up after roughly 100 × 10 ms = 1 second, and
                    // construction continues either way.
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        m_Counter++;
                        if (m_Counter > 100)
                        {
                            LogPlugin.Write("Abandon waiting after 100 check cycles");
                            break;
                        }
                    }
                    break;
            }

            // Created after the marshaling thread is running; the three setup calls below go to it
            // directly on the constructing thread, whatever the mode.
            remoteLoader = new RemotePluginLoader();

            LogPlugin.Write("--------- Creating object in application domain ---------");
            LogPlugin.Write("Base domain directory is: " + AppDomain.CurrentDomain.BaseDirectory);
            LogPlugin.Write("Plugin asm: " + asmpath);
            LogPlugin.Write("Relative search path is: " + AppDomain.CurrentDomain.RelativeSearchPath);
            LogPlugin.Write("---------------------------------------------");

            remoteLoader.SetAssemblyPath(asmpath);
            remoteLoader.HandleExceptions(true);
            // Queries raised by the loader are answered by mapper_OnQuery, which passes them on
            // over TCP.
            remoteLoader.OnQuery += new PluginQueryInvoker(mapper_OnQuery);
        }

        public void RegisterMyStopEvent(ManualResetEvent stop)
        {
            m_StopProcess = stop;
        }

        /// <summary>
        /// Must be called before the loader raises a query, since mapper_OnQuery uses the manager
        /// without a null check.
        /// </summary>
        public void RegisterTcpManager(TcpSocketProtocol manager)
        {
            m_TcpManager = manager;
        }

        public bool IsPingTimeout
        {
            get
            {
                // Unsigned subtraction keeps the difference right across the wrap of
                // Environment.TickCount: a last tick of 4294967000 and a current tick of 500 give
                // 796 ms. Before any MyPing the mark is 0, so the result is the whole uint tick
                // count since system start.
                uint passed = (uint)Environment.TickCount - m_LastPingTick;
                // Если прошло более 1.5 минуты без опроса, то он умрет
                if (passed > 90000u)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Called by Ping and can also be called directly; IsPingTimeout measures from the tick
        /// stored here.
        /// </summary>
        public void MyPing()
        {
            m_LastPingTick = (uint)Environment.TickCount;
        }

        public void Exit()
        {
            // The stop event is signalled first, then Application.Exit tells the message loops of
            // this process to end.
            if (m_StopProcess != null)
                m_StopProcess.Set();
            Application.Exit();
        }

        public void CloseAllForms()
        {
            // Mode 1: the call is queued for ThreadFuncQueue, and this thread blocks on the
            // invoker's event until the worker has run it. The same pattern repeats in every
            // forwarding method below.
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.CloseAllForms);
                inv.param = null;
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                // Released by the worker's finally block, so this returns even when the loader
                // throws; the worker only logs that exception and does not pass it back here.
                inv.mre.WaitOne();
                // The event is detached from the invoker and handed to ResourceCounter only after
                // the wait is over.
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.CloseAllForms);
                inv.param = null;
                // Mode 2: Control.Invoke runs the delegate on the hidden form's thread, blocks
                // until it finishes and rethrows any exception on this thread.
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.CloseAllForms();
        }

        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtrRect(remoteLoader.SetInnerFormBounds);
                // Arguments are boxed into an array in the delegate's parameter order, which is
                // how DynamicInvoke and Control.Invoke receive them.
                inv.param = new object[] { handle, l, t, w, h };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtrRect(remoteLoader.SetInnerFormBounds);
                inv.param = new object[] { handle, l, t, w, h };
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.SetInnerFormBounds(handle, l, t, w, h);
        }

        /// <summary>
        /// One queued call: the worker invokes d with param, stores the return value in result
        /// (null for void delegates or when the call throws) and then sets mre.
        /// </summary>
        public class CInvoker
        {
            public Delegate d;
            public object[] param;
            public object result;
            public ManualResetEvent mre;
        }

        public bool LoadAssembly(string assemblyname)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringRetBool(remoteLoader.LoadAssembly);
                inv.param = new object[] { assemblyname };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                // Unboxes the value the worker stored from the bool-returning delegate.
                return (bool)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringRetBool(remoteLoader.LoadAssembly);
                inv.param = new object[] { assemblyname };
                // Control.Invoke returns the delegate's return value as object, which is unboxed
                // here.
                return (bool)m_Frm.Invoke(inv.d, inv.param);
            }
            else
                return remoteLoader.LoadAssembly(assemblyname);
        }

        public bool CheckAssembly()
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRetBool(remoteLoader.CheckAssembly);
                inv.param = null;
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                return (bool)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRetBool(remoteLoader.CheckAssembly);
                inv.param = null;
                return (bool)m_Frm.Invoke(inv.d, inv.param);
            }
            else
                return remoteLoader.CheckAssembly();
        }

        public void SetDomainFlag()
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.SetDomainFlag);
                inv.param = null;
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.SetDomainFlag);
                inv.param = null;
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.SetDomainFlag();
        }

        /// <summary>
        /// In modes 1 and 2, any form the loader creates for this call is created on the marshaling
        /// thread rather than on the caller's thread.
        /// </summary>
        public IntPtr ShowFormWithControl(string xmlparam)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringRetPtr(remoteLoader.ShowFormWithControl);
                inv.param = new object[] { xmlparam };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                return (IntPtr)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringRetPtr(remoteLoader.ShowFormWithControl);
                inv.param = new object[] { xmlparam };
                return (IntPtr)m_Frm.Invoke(inv.d, inv.param);
            }
            else
                return remoteLoader.ShowFormWithControl(xmlparam);
        }

        public void HandleExceptions(bool onlyresolve)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerBool(remoteLoader.HandleExceptions);
                inv.param = new object[] { onlyresolve };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerBool(remoteLoader.HandleExceptions);
                inv.param = new object[] { onlyresolve };
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.HandleExceptions(onlyresolve);
        }

        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtrRetBool(remoteLoader.CheckWindowHandleRegistered);
                inv.param = new object[] { handle };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                return (bool)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtrRetBool(remoteLoader.CheckWindowHandleRegistered);
                inv.param = new object[] { handle };
                return (bool)m_Frm.Invoke(inv.d, inv.param);
            }
            else
                return remoteLoader.CheckWindowHandleRegistered(handle);
        }

        /// <summary>
        /// In modes 1 and 2, map is passed inside an object array, and the loader's update is
        /// copied back from it. Only the direct call hands the variable itself to the loader by ref.
        /// </summary>
        public int CheckAssemblyState(ref string map)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRefStrRetInt(remoteLoader.CheckAssemblyState);
                inv.param = new object[] { map };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                map = (string)inv.param[0];
                return (int)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRefStrRetInt(remoteLoader.CheckAssemblyState);
                inv.param = new object[] { map };
                int state = (int)m_Frm.Invoke(inv.d, inv.param);
                map = (string)inv.param[0];
                return state;
            }
            else
                return remoteLoader.CheckAssemblyState(ref map);
        }

        /// <summary>
        /// Not marshaled in any mode: the mark is set and the loader pinged on the caller's thread,
        /// so the ping does not wait behind queued calls.
        /// </summary>
        public void Ping()
        {
            // Ставим метку, что plugremote живой
            MyPing();
            remoteLoader.Ping();
        }

        public void CloseFormWithControl(IntPtr handle)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtr(remoteLoader.CloseFormWithControl);
                inv.param = new object[] { handle };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerPtr(remoteLoader.CloseFormWithControl);
                inv.param = new object[] { handle };
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.CloseFormWithControl(handle);
        }

        public event PluginQueryInvoker OnQuery;

        // to call methods of derived classes
        public object InvokeMethod(string methodname, object[] parameters)
        {
            // "GetId" bypasses marshaling and runs on the caller's thread in every mode; any other
            // name follows the mode.
            switch (methodname)
            {
                case "GetId":
                    return remoteLoader.InvokeMethod(methodname, parameters);
                default:
                    if (m_UseQueueThread == 1)
                    {
                        CInvoker inv = new CInvoker();
                        inv.d = new MethodInvokerStringParams(remoteLoader.InvokeMethod);
                        // Two arguments, the name and the parameter array; the array arrives as
                        // the loader's object[] parameter rather than being spread out.
                        inv.param = new object[] { methodname, parameters };
                        inv.mre = ResourceCounter.CreateEvent(false);
                        RegisterEventQueue(inv);
                        inv.mre.WaitOne();
                        ManualResetEvent local = inv.mre;
                        inv.mre = null;
                        ResourceCounter.DisposeEvent(ref local);
                        return inv.result;
                    }
                    else if (m_UseQueueThread == 2)
                    {
                        CInvoker inv = new CInvoker();
                        inv.d = new MethodInvokerStringParams(remoteLoader.InvokeMethod);
                        inv.param = new object[] { methodname, parameters };
                        return m_Frm.Invoke(inv.d, inv.param);
                    }
                    else
                        return remoteLoader.InvokeMethod(methodname, parameters);
            }
        }

        /// <summary>
        /// Each forwarding method picks the signature that matches the loader method it wraps,
        /// because Control.Invoke and DynamicInvoke take a Delegate, and a method group needs a
        /// concrete delegate type to become one.
        /// </summary>
        public delegate object MethodInvokerStringParams(string s, object[] param);
        public delegate IntPtr MethodInvokerStringRetPtr(string s);
        public delegate bool MethodInvokerPtrRetBool(IntPtr ptr);
        public delegate int MethodInvokerRefStrRetInt(ref string s);
        public delegate void MethodInvokerPtr(IntPtr ptr);
        public delegate bool MethodInvokerStringRetBool(string s);
        public delegate bool MethodInvokerRetBool();
        public delegate void MethodInvokerPtrRect(IntPtr ptr, int l, int t, int w, int h);
        public delegate string MethodInvokerRetString();

        public Control CreateControl(string xmlparam)
        {
            // Not marshaled in any mode, so the control is created on whichever thread calls this.
            return remoteLoader.CreateControl(xmlparam);
        }

        public void Unhandle()
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.Unhandle);
                inv.param = null;
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.Unhandle);
                inv.param = null;
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.Unhandle();
        }

        public string GetDescription()
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRetString(remoteLoader.GetDescription);
                inv.param = null;
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
                return (string)inv.result;
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRetString(remoteLoader.GetDescription);
                inv.param = null;
                return (string)m_Frm.Invoke(inv.d, inv.param);
            }
            else
                return remoteLoader.GetDescription();
        }

        public void SetAssemblyPath(string asmpath)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerString(remoteLoader.SetAssemblyPath);
                inv.param = new object[] { asmpath };
                inv.mre = ResourceCounter.CreateEvent(false);
                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                ManualResetEvent local = inv.mre;
                inv.mre = null;
                ResourceCounter.DisposeEvent(ref local);
            }
            else if (m_UseQueueThread == 2)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerString(remoteLoader.SetAssemblyPath);
                inv.param = new object[] { asmpath };
                m_Frm.Invoke(inv.d, inv.param);
            }
            else
                remoteLoader.SetAssemblyPath(asmpath);
        }

        public string mapper_OnQuery(string xml)
        {
            // Чтобы вернуть результат с данными, используется этот метод.
            object res = m_TcpManager.ExecRemoteMethod("mapper_OnQuery", new object[] { xml }, m_TcpManager.GetFirstConnection(),true);
            // Any non-string reply, including null, is returned to the loader as null.
            if (res is string)
                return (string)res;
            return null;
        }

        /// <summary>
        /// FIFO of CInvoker items for mode 1; created only in that mode and guarded by its
        /// SyncRoot.
        /// </summary>
        ArrayList m_List = null;
        /// <summary>
        /// Set while m_List has items, and reset by the worker, under the same lock, when it finds
        /// the list empty.
        /// </summary>
        ManualResetEvent m_Event = null;
        /// <summary>
        /// Hidden form whose thread runs mode 2 calls; it is assigned on that thread and read by
        /// the constructor's wait loop.
        /// </summary>
        Form m_Frm = null;
        /// <summary>
        /// Selects the mode: 1 is the queue thread, 2 is the hidden form, and anything else means
        /// direct calls. It is read in the constructor and again on every forwarding call, so it
        /// must keep the same value after construction; only the chosen mode's list, event or form
        /// is created.
        /// </summary>
        int m_UseQueueThread = 2;

        [STAThread]
        void ThreadFuncQueue()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        object ocall = null;
                        // Taking the head and resetting the event happen under the same lock as
                        // RegisterEventQueue's Add and Set. An item added after the list was seen
                        // empty therefore sets the event again, and the WaitOne below cannot miss
                        // it.
                        lock (m_List.SyncRoot)
                        {
                            if (m_List.Count > 0)
                            {
                                // Taking from the front means calls run in the order they were
                                // registered.
                                ocall = m_List[0];
                                m_List.RemoveAt(0);
                            }
                            else
                                m_Event.Reset();
                        }

                        if (ocall != null)
                        {
                            CInvoker c = ocall as CInvoker;
                            try
                            {
                                // A null param suits the parameterless delegates; for the
                                // ref-string delegate, the loader's new value is written back into
                                // c.param[0].
                                c.result = c.d.DynamicInvoke(c.param);
                            }
                            finally
                            {
                                // Set even when the call throws, so the blocked caller is
                                // released; the exception then reaches the catch below and is
                                // logged, and result stays null.
                                c.mre.Set();
                            }
                        }
                        else
                            m_Event.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        // Logging here keeps the loop running after a failed item.
                        Log.Write(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Queues the item and wakes the worker; the caller then waits on the item's own event.
        /// </summary>
        void RegisterEventQueue(object message)
        {
            lock (m_List.SyncRoot)
            {
                m_List.Add(message);
                m_Event.Set();
            }
        }

        [STAThread]
        void ThreadFuncControl()
        {
            try
            {
                // Created on this STA thread, so the form's handle, and every call Invoked through
                // it, belongs to this thread.
                m_Frm = new Form();
                // Placed far off screen at 30×30 and kept out of the taskbar, so the form stays
                // unseen even while shown.
                m_Frm.Bounds = new Rectangle(-10000, -10000, 30, 30);
                m_Frm.Visible = false;
                m_Frm.FormBorderStyle = FormBorderStyle.None;
                m_Frm.StartPosition = FormStartPosition.Manual;
                m_Frm.ShowInTaskbar = false;
                m_Frm.ControlBox = false;
                m_Frm.Closing += new CancelEventHandler(Frm_Closing);
                m_Frm.HandleCreated += new EventHandler(Frm_HandleCreated);
                // Runs the message loop that processes Control.Invoke requests; it returns only
                // when that loop ends.
                Application.Run(m_Frm);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        void Frm_HandleCreated(object sender, EventArgs e)
        {
            // Application.Run shows its form, so visibility and the off-screen bounds are applied
            // again once the handle exists.
            m_Frm.Visible = false;
            m_Frm.Bounds = new Rectangle(-10000, -10000, 30, 30);
        }

        void Frm_Closing(object sender, CancelEventArgs e)
        {
            // Cancels every close request, so the form, and with it the mode 2 message loop, stays
            // alive.
            e.Cancel = true;
        }
    }
}
