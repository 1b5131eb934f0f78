/*
 * Exposes a RemotePluginLoader through a MarshalByRefObject and sends nearly every call to one
 * dedicated STA thread, chosen by m_UseQueueThread. Mode 0 calls the loader directly. Mode 1 adds
 * a CInvoker to a list that a background thread drains, and the caller blocks on that item's own
 * event. Mode 2 marshals the call with Control.Invoke onto a hidden form whose message loop runs
 * on its own thread. The constructor starts the chosen thread before it creates the loader, then
 * points the loader at the plugin assembly and routes its queries through mapper_OnQuery to the
 * registered TCP manager. Ping, CreateControl and the GetId method run on the caller's thread, and
 * a ping timestamp lets the host detect 90 seconds without a ping.
 */
using System;
using System.Collections;
using System.Threading;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Plugins;
using lanvaria.Service;
using lanvaria.Tcp;

namespace lanvaria.Plugin.App
{
    /// <summary>
    /// Because it derives from MarshalByRefObject, callers in another application domain hold a
    /// proxy, and each call runs in this object's domain on the calling thread, which then waits
    /// while the selected mode executes the loader call.
    /// </summary>
    [Serializable]
    public class PlugRemote : MarshalByRefObject, IRemotePluginLoader
    {
        /// <summary>
        /// The wrapped loader; in modes 1 and 2 its methods run on the dedicated thread, except
        /// Ping, CreateControl and GetId.
        /// </summary>
        RemotePluginLoader remoteLoader;

        /// <summary>
        /// Null until RegisterMyStopEvent is called; Exit sets it only when it is registered, so
        /// Exit works without one.
        /// </summary>
        ManualResetEvent m_StopProcess = null;

        /// <summary>
        /// Null until RegisterTcpManager is called; mapper_OnQuery dereferences it, so it has to be
        /// registered before the loader raises its first query.
        /// </summary>
        TcpSocketProtocol m_TcpManager = null;


        /// <summary>
        /// asmpath is logged and handed to the loader; appfolder is not read in this constructor.
        /// </summary>
        public PlugRemote(String asmpath, string appfolder)
        {
            // use queue thread because some objects are bound to the SyncronizationContext of the thread they're created in
            //   different plugin invokations are called from different threads
            switch (m_UseQueueThread)
            {
                case 0:
                    // nothing else to init
                    break;
                case 1:
                    {
                        // The list and its wake-up event exist only in mode 1; RegisterEventQueue
                        // and ThreadFuncQueue dereference them, so the queue path works only when
                        // this branch ran.
                        m_List = new ArrayList();
                        m_Event = new ManualResetEvent(false);
                        Thread t = new Thread(new ThreadStart(this.ThreadFuncQueue));
                        t.IsBackground = true;
                        // Apartment state can only be set before Start, and Windows Forms objects
                        // created on this thread need a single-threaded apartment.
                        t.SetApartmentState(ApartmentState.STA); // mandatory
                        t.Start();
                        break;
                    }
                case 2:
                    {
                        // This thread creates the hidden form, assigns m_Frm and runs its message
                        // loop, so m_Frm is written on a thread other than this one.
                        Thread t = new Thread(new ThreadStart(this.ThreadFuncControl));
                        t.IsBackground = true;
                        t.SetApartmentState(ApartmentState.STA); // mandatory
                        t.Start();
                        LogPlugin.Write("Waiting for form creation");
                        int cnt = 0;
                        // Control.Invoke needs a window handle, so this polls every 10 ms until
                        // the handle exists; cnt passes 100 after 101 sleeps, so the wait gives up
                        // after about one second and construction continues regardless.
                        while (m_Frm == null || !m_Frm.IsHandleCreated)
                        {
                            Thread.Sleep(10);
                            cnt++;
                            if (cnt > 100)
                            {
                                LogPlugin.Write("Abandon waiting after 100 check cycles");
                                break;
                            }
                        }
                        break;
                    }
            };

            // must be created in user's thread if m_UseQueueThread==0
            remoteLoader = new RemotePluginLoader();

            LogPlugin.Write("--------- Creating object in application domain ---------");
            LogPlugin.Write("Base domain directory is: " + AppDomain.CurrentDomain.BaseDirectory);
            LogPlugin.Write("Plugin asm: " + asmpath);
            LogPlugin.Write("Relative search path is: " + AppDomain.CurrentDomain.RelativeSearchPath);
            LogPlugin.Write("---------------------------------------------");


            // These three calls go straight to the loader on the constructing thread, not through
            // this class's mode-dispatching wrappers.
            remoteLoader.SetAssemblyPath(asmpath);
            remoteLoader.HandleExceptions(true); // enough to resolve assembly load problems
            // Queries raised by the loader are answered by mapper_OnQuery, which forwards them
            // over TCP.
            remoteLoader.OnQuery += new PluginQueryInvoker(mapper_OnQuery);


        }

        public void RegisterMyStopEvent(ManualResetEvent stop)
        {
            m_StopProcess = stop;
        }

        public void RegisterTcpManager(TcpSocketProtocol manager)
        {
            m_TcpManager = manager;
        }



        /// <summary>
        /// Tick of the last MyPing call; it starts at zero, so before the first ping IsPingTimeout
        /// measures from tick zero.
        /// </summary>
        uint m_LastPingTick = 0;
        public bool IsPingTimeout
        {
            get
            {
                // TickCount is cast to uint so the subtraction below wraps modulo 2^32: with last
                // = 4294967000 and now = 1000 after a rollover, the gap is 1296 ms rather than a
                // negative number.
                uint nowt = (uint)Environment.TickCount;

                // 90000 ms is 90 seconds; a gap of exactly 90000 is not yet a timeout.
                if ((nowt - m_LastPingTick) > 90000)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Ping calls this, and because it is public it can also refresh the timestamp without
        /// reaching the loader.
        /// </summary>
        public void MyPing()
        {
            m_LastPingTick = (uint)Environment.TickCount;
        }

        public void Exit()
        {
            // The stop event is signalled first, so anything waiting on it is released before
            // Application.Exit asks the process's message loops to end.
            if (m_StopProcess != null) m_StopProcess.Set();
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Like every wrapper that follows, this dispatches by mode. Mode 1 enqueues a CInvoker and
        /// blocks until the queue thread has run it, mode 2 runs the delegate on the hidden form's
        /// thread, and any other value calls the loader directly.
        /// </summary>
        public void CloseAllForms()
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerSimple(remoteLoader.CloseAllForms);
                inv.param = null;

                // The caller blocks on this per-call event until ThreadFuncQueue sets it after
                // running the delegate.
                inv.mre = ResourceCounter.CreateEvent(false);

                RegisterEventQueue(inv);

                inv.mre.WaitOne();
                // The event is detached from the CInvoker before it is released; the queue thread
                // does not touch it again once it has set it.
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerSimple(remoteLoader.CloseAllForms);
                    inv.param = null;

                    int cnt = 0;
                    // This is the same roughly one-second wait for the form handle as in the
                    // constructor; if the handle never appears, the call runs on the caller's
                    // thread instead of the form thread.
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            // DynamicInvoke with a null argument array fits the parameterless
                            // loader method.
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }
                    // Control.Invoke blocks until the delegate has run on the form's thread, and
                    // it rethrows on this thread any exception raised there.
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
                // The arguments are boxed in the delegate's parameter order: handle, left, top,
                // width, height.
                inv.param = new object[] { handle, l, t, w, h };

                inv.mre = ResourceCounter.CreateEvent(false);

                RegisterEventQueue(inv);

                inv.mre.WaitOne();
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerPtrRect(remoteLoader.SetInnerFormBounds);
                    inv.param = new object[] { handle, l, t, w, h };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

                    m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    remoteLoader.SetInnerFormBounds(handle, l, t, w, h);
        }

        /// <summary>
        /// Returns the loader's result. In mode 1 it travels back through inv.result, and in mode 2
        /// it is the return value of Invoke or DynamicInvoke.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);

                // If the loader call threw, the queue thread logged the exception and result
                // stayed null, so this unboxing throws on the calling thread instead of returning
                // false.
                return (bool)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerStringRetBool(remoteLoader.LoadAssembly);
                    inv.param = new object[] { assemblyname };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        // On the fallback path the loader's return is unboxed straight from
                        // DynamicInvoke, on the caller's thread.
                        if (cnt > 100)
                            return (bool)inv.d.DynamicInvoke(inv.param);
                    }

                    return (bool)m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.LoadAssembly(assemblyname);
        }
        /// <summary>
        /// This follows the same three-way dispatch; the parameterless loader method takes a null
        /// argument array in both marshalled paths.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
                return (bool)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerRetBool(remoteLoader.CheckAssembly);
                    inv.param = null;

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                            return (bool)inv.d.DynamicInvoke(inv.param);
                    }

                    return (bool)m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.CheckAssembly();
        }
        /// <summary>
        /// This follows the same dispatch without a return value, so a mode 1 call only waits for
        /// completion.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;

                ResourceCounter.DisposeEvent(ref mre);

            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerSimple(remoteLoader.SetDomainFlag);
                    inv.param = null;

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

                    m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    remoteLoader.SetDomainFlag();
        }
        /// <summary>
        /// In mode 2, any window the loader creates during this call is created on the hidden
        /// form's thread, and that thread's message loop then serves it.
        /// </summary>
        public IntPtr ShowFormWithControl(String xmlparam)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringRetPtr(remoteLoader.ShowFormWithControl);
                inv.param = new object[] { xmlparam };

                inv.mre = ResourceCounter.CreateEvent(false);

                RegisterEventQueue(inv);

                inv.mre.WaitOne();

                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);

                // The IntPtr returns boxed in inv.result and is unboxed only after the wait has
                // finished.
                return (IntPtr)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerStringRetPtr(remoteLoader.ShowFormWithControl);
                    inv.param = new object[] { xmlparam };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                            return (IntPtr)inv.d.DynamicInvoke(inv.param);
                    }
                    return (IntPtr)m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.ShowFormWithControl(xmlparam);
        }
        /// <summary>
        /// The constructor already calls the loader's HandleExceptions(true) directly; this wrapper
        /// changes the setting later through the thread that the mode selects.
        /// </summary>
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

                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerBool(remoteLoader.HandleExceptions);
                    inv.param = new object[] { onlyresolve };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);

                return (bool)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerPtrRetBool(remoteLoader.CheckWindowHandleRegistered);
                    inv.param = new object[] { handle };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                            return (bool)inv.d.DynamicInvoke(inv.param);
                    }
                    return (bool)m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.CheckWindowHandleRegistered(handle);
        }

        /// <summary>
        /// map is a ref string. Reflection writes a by-ref result back into the argument array, so
        /// the marshalled paths read the updated value from param[0] after the call.
        /// </summary>
        public int CheckAssemblyState(ref string map)
        {
            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerRefStrRetInt(remoteLoader.CheckAssemblyState);
                // The current map value is copied into the array as input; the loader's output
                // replaces that element.
                inv.param = new object[] { map };

                inv.mre = ResourceCounter.CreateEvent(false);


                RegisterEventQueue(inv);

                inv.mre.WaitOne();
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
                // This runs after WaitOne, so the queue thread has finished writing param[0].
                map = (string)inv.param[0];
                return (int)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerRefStrRetInt(remoteLoader.CheckAssemblyState);
                    inv.param = new object[] { map };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            // The fallback path also reads map back from the array, since
                            // DynamicInvoke updates param[0] in place.
                            int direct = (int)inv.d.DynamicInvoke(inv.param);
                            map = (string)inv.param[0];
                            return direct;
                        }
                    }
                    int res = (int)m_Frm.Invoke(inv.d, inv.param);
                    map = (string)inv.param[0];
                    return res;
                }
                else
                    return remoteLoader.CheckAssemblyState(ref map);
        }

        /// <summary>
        /// Ping is not marshalled: it records the tick and calls the loader on the caller's thread,
        /// so the timestamp updates even while the dedicated thread is busy with another call.
        /// </summary>
        public void Ping()
        {
            MyPing();
            remoteLoader.Ping();
        }

        /// <summary>
        /// This follows the same dispatch; the handle is boxed as the single argument.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerPtr(remoteLoader.CloseFormWithControl);
                    inv.param = new object[] { handle };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

                    m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    remoteLoader.CloseFormWithControl(handle);
        }

        public event PluginQueryInvoker OnQuery;

        public Object InvokeMethod(String methodname, Object[] parameters)
        {
            // GetId runs on the caller's thread in every mode, so it neither waits for the queue
            // or the hidden form nor is held up by a call already running there.
            switch (methodname)
            {
                case "GetId": //не входит в очередь
                    return remoteLoader.InvokeMethod(methodname, parameters);
            }

            if (m_UseQueueThread == 1)
            {
                CInvoker inv = new CInvoker();
                inv.d = new MethodInvokerStringParams(remoteLoader.InvokeMethod);
                // The caller's parameter array goes in as one element, so DynamicInvoke receives
                // two arguments, the name and the array, which match MethodInvokerStringParams.
                inv.param = new object[] { methodname, parameters };

                inv.mre = ResourceCounter.CreateEvent(false);

                RegisterEventQueue(inv);
                inv.mre.WaitOne();
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
                return inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerStringParams(remoteLoader.InvokeMethod);
                    inv.param = new object[] { methodname, parameters };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                            return inv.d.DynamicInvoke(inv.param);
                    }

                    return m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.InvokeMethod(methodname, parameters);
        }

        /// <summary>
        /// This is not marshalled in any mode, so the control is created on whichever thread calls
        /// this method.
        /// </summary>
        public System.Windows.Forms.Control CreateControl(String xmlparam)
        {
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerSimple(remoteLoader.Unhandle);
                    inv.param = null;

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

                    m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    remoteLoader.Unhandle();
        }

        /// <summary>
        /// The loader's string result is returned in every path; in mode 1 it is null if the loader
        /// call threw.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
                return (string)inv.result;
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerRetString(remoteLoader.GetDescription);
                    inv.param = null;

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                            return (string)inv.d.DynamicInvoke(inv.param);
                    }

                    return (string)m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    return remoteLoader.GetDescription();
        }

        /// <summary>
        /// This changes the loader's assembly path through the selected thread, while the
        /// constructor's own call goes direct.
        /// </summary>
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
                System.Threading.ManualResetEvent mre = inv.mre; inv.mre = null;
                ResourceCounter.DisposeEvent(ref mre);
            }
            else
                if (m_UseQueueThread == 2)
                {
                    CInvoker inv = new CInvoker();
                    inv.d = new MethodInvokerString(remoteLoader.SetAssemblyPath);
                    inv.param = new object[] { asmpath };

                    int cnt = 0;
                    while (m_Frm == null || !m_Frm.IsHandleCreated)
                    {
                        Thread.Sleep(10);
                        cnt++;
                        if (cnt > 100)
                        {
                            inv.d.DynamicInvoke(inv.param);
                            return;
                        }
                    }

                    m_Frm.Invoke(inv.d, inv.param);
                }
                else
                    remoteLoader.SetAssemblyPath(asmpath);
        }

        /// <summary>
        /// The loader's query xml is sent as a remote call named mapper_OnQuery to the TCP
        /// manager's first connection; a string result is returned as is, and anything else becomes
        /// null.
        /// </summary>
        public string mapper_OnQuery(string xml)
        {
            object[] param = { xml };
            Object o = m_TcpManager.ExecRemoteMethod("mapper_OnQuery", param, m_TcpManager.GetFirstConnection(), true);
            if (o is string) return (string)o;
            return null;
        }


        /// <summary>
        /// This holds one marshalled call: the delegate, its argument array, the return value and,
        /// in mode 1 only, the event the caller waits on. The argument array also carries ref
        /// outputs back.
        /// </summary>
        public class CInvoker
        {
            public Delegate d;
            public object[] param;
            public object result;
            public System.Threading.ManualResetEvent mre;
        };


        /// <summary>
        /// This is a FIFO list of CInvoker objects guarded by its SyncRoot; RegisterEventQueue
        /// appends to it and ThreadFuncQueue removes from index 0.
        /// </summary>
        ArrayList m_List = null;

        /// <summary>
        /// This manual-reset wake-up event is set whenever an item is added, and the queue thread
        /// resets it only while holding the list lock and finding the list empty.
        /// </summary>
        ManualResetEvent m_Event = null;

        /// <summary>
        /// The dispatch mode is 0 direct, 1 queue thread or 2 hidden form. The constructor starts a
        /// thread only for the value present at construction, so later wrappers rely on it staying
        /// the same.
        /// </summary>
        private int m_UseQueueThread = 2;

        /// <summary>
        /// [STAThread] affects only an entry point; this thread's apartment comes from
        /// SetApartmentState in the constructor. The loop runs queued calls one at a time in
        /// arrival order and never returns.
        /// </summary>
        [STAThread]
        void ThreadFuncQueue()
        {
            try
            {


                while (true)
                {
                    try
                    {
                        Object obj = null;

                        bool bwk = false;
                        // The ref flag records whether Monitor.Enter actually took the lock, so
                        // the finally block calls Exit only for a lock that was acquired.
                        try
                        {
                            System.Threading.Monitor.Enter(m_List.SyncRoot, ref bwk);
                            // The reset happens under the same lock that RegisterEventQueue holds
                            // for Add and Set, so an item added after this check always sets the
                            // event again, and the WaitOne below cannot miss it.
                            if (m_List.Count > 0)
                            {
                                obj = m_List[0];
                                m_List.RemoveAt(0);
                            }
                            else
                                m_Event.Reset();
                        }
                        finally
                        {
                            if (true == bwk)
                            {
                                System.Threading.Monitor.Exit(m_List.SyncRoot);
                            }
                        }


                        if (obj != null)
                        {
                            CInvoker inv = obj as CInvoker;
                            try
                            {
                                // An exception thrown by the loader method arrives wrapped in a
                                // TargetInvocationException; the inner catch logs it and leaves
                                // result null.
                                inv.result = inv.d.DynamicInvoke(inv.param);
                            }
                            finally
                            {
                                // Setting the event in finally releases the blocked caller even
                                // when the call throws; without this, the caller would wait
                                // forever.
                                inv.mre.Set();
                            }
                        }
                        else
                        {
                            // The thread sleeps only when the list was empty at the check; the
                            // next RegisterEventQueue wakes it.
                            m_Event.WaitOne();
                        }

                    }
                    catch (Exception ex)
                    {
                        // Logging here, inside the loop, keeps the thread serving later calls
                        // after one call fails.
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
        /// Appends at the tail and sets the wake-up event under the list lock; it works only in
        /// mode 1, the only mode that creates m_List and m_Event.
        /// </summary>
        private void RegisterEventQueue(Object message)
        {
            bool bwk = false;
            try
            {
                System.Threading.Monitor.Enter(m_List.SyncRoot, ref bwk);
                m_List.Add(message);
                m_Event.Set();
            }
            finally
            {
                if (true == bwk)
                {
                    System.Threading.Monitor.Exit(m_List.SyncRoot);
                }
            }
        }

        /// <summary>
        /// The hidden form is the Control.Invoke target in mode 2; it is assigned on its own thread
        /// and polled by other threads until its handle exists.
        /// </summary>
        System.Windows.Forms.Form m_Frm = null;

        [STAThread]
        void ThreadFuncControl()
        {

            try
            {
                m_Frm = new System.Windows.Forms.Form();

                // The settings place the form 30x30 at -10000,-10000, hidden, borderless and out
                // of the taskbar, so it stays out of sight while its message loop runs.
                m_Frm.Bounds = new System.Drawing.Rectangle(-10000, -10000, 30, 30);
                m_Frm.Visible = false;
                m_Frm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                m_Frm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                m_Frm.ShowInTaskbar = false;
                m_Frm.ControlBox = false;
                // Frm_Closing cancels every close request, so the form, and with it the message
                // loop that serves Invoke calls, stays alive.
                m_Frm.Closing += new System.ComponentModel.CancelEventHandler(Frm_Closing);
                m_Frm.HandleCreated += new EventHandler(Frm_HandleCreated);

                // Application.Run pumps messages on this thread until its loop ends; delegates
                // passed to m_Frm.Invoke from other threads execute here.
                System.Windows.Forms.Application.Run(m_Frm);

            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }


        /// <summary>
        /// Once the window handle exists, this applies the hidden state and off-screen bounds
        /// again.
        /// </summary>
        void Frm_HandleCreated(object sender, EventArgs e)
        {
            m_Frm.Visible = false;
            m_Frm.Bounds = new System.Drawing.Rectangle(-10000, -10000, 30, 30);
        }

        void Frm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }


        /// <summary>
        /// These typed signatures match the loader's methods; wrapping a method in one lets it be
        /// stored as a Delegate in CInvoker and called through DynamicInvoke or Control.Invoke.
        /// </summary>
        public delegate void MethodInvokerPtr(IntPtr ptr);
        public delegate void MethodInvokerPtrRect(IntPtr ptr, int l, int t, int w, int h);
        public delegate bool MethodInvokerPtrRetBool(IntPtr ptr);
        public delegate bool MethodInvokerRetBool();
        public delegate string MethodInvokerRetString();
        /// <summary>
        /// Because of the ref parameter, a call through this delegate writes the new string back
        /// into the argument array, where CheckAssemblyState reads it.
        /// </summary>
        public delegate int MethodInvokerRefStrRetInt(ref string s);
        public delegate bool MethodInvokerStringRetBool(String s);
        public delegate IntPtr MethodInvokerStringRetPtr(string s);
        public delegate Object MethodInvokerStringParams(String s, Object[] param);
    }
}
