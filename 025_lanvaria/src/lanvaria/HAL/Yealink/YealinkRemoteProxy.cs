/*
 * Runs YealinkLogic in the current process on behalf of a TcpRemoteManager. After SetManager, each
 * call is marshalled onto the owner form's thread when that form has a handle, and otherwise runs
 * on the caller's thread. Start waits for its result, while Stop and the commands are only posted
 * and return at once. YealinkLogic events are sent back through the manager under names matching
 * YealinkManager's handler methods.
 */
using System;
using lanvaria.Tcp;
using System.Windows.Forms;
using lanvaria.Objects;

namespace lanvaria.HAL.Yealink
{
    /// <summary>
    /// Прокси, для удаленного запуска функций логики
    /// </summary>
    public class YealinkRemoteProxy : IRemoteProxy, IYealink
    {
        /// <summary>
        /// Null until SetManager; event forwarding checks it and drops messages while it is null.
        /// </summary>
        private TcpRemoteManager m_Manager;
        /// <summary>
        /// When null or without a created handle, every call runs on the caller's thread.
        /// </summary>
        private Form m_OwnerForm;

        public void SetManager(TcpRemoteManager manager, Form ownerform)
        {
            m_Manager = manager;
            m_OwnerForm = ownerform;
        }

        public void Ping()
        {
            // The empty hook runs on the caller's thread right before the manager call.
            BeforePing();   // Это должно выполняться очень быстро, не итерируя сообщения
            m_Manager.Ping();
        }

        public void Exit()
        {
            BeforeExit();   // Это должно выполняться очень быстро, не итерируя сообщения
            m_Manager.Exit();
        }

        private void BeforePing()
        {
        }

        private void BeforeExit()
        {
        }


        public bool Start(bool separateprocess)
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                // BeginInvoke followed by EndInvoke blocks until the form's thread has run
                // frm_Start; EndInvoke returns its bool and rethrows any exception from it.
                var result = m_OwnerForm.BeginInvoke(new Func<bool, bool>(frm_Start), separateprocess);
                return (bool)m_OwnerForm.EndInvoke(result);
            }
            return frm_Start(separateprocess);
        }

        /// <summary>
        /// The separateprocess argument is ignored; the logic is always started in this process
        /// with false.
        /// </summary>
        private bool frm_Start(bool separateprocess)
        {
            // Removes all earlier subscribers, so a repeated Start does not forward each event
            // twice.
            YealinkLogic.CleanupEvents();
            YealinkLogic.DeviceAttached += YealinkLogic_DeviceAttached;
            YealinkLogic.DeviceDetached += YealinkLogic_DeviceDetached;
            YealinkLogic.DeviceCommandReceived += YealinkLogic_DeviceCommandReceived;
            return YealinkLogic.Start(false);
        }

        public void Stop()
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                // Posted to the form's thread; Stop returns before the logic has stopped.
                m_OwnerForm.BeginInvoke(new Action(YealinkLogic.Stop));
                return;
            }
            YealinkLogic.Stop();
        }

        public void Command_CloseSpeaker()
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                m_OwnerForm.BeginInvoke(new Action(YealinkLogic.Command_CloseSpeaker));
                return;
            }
            YealinkLogic.Command_CloseSpeaker();
        }

        public void Command_Hangup()
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                m_OwnerForm.BeginInvoke(new Action(YealinkLogic.Command_Hangup));
                return;
            }
            YealinkLogic.Command_Hangup();
        }

        public void Command_OpenSpeaker()
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                m_OwnerForm.BeginInvoke(new Action(YealinkLogic.Command_OpenSpeaker));
                return;
            }
            YealinkLogic.Command_OpenSpeaker();
        }

        public void Command_SetLedText(string text)
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                // The argument travels in the invoke array and must match the Action<string>
                // signature.
                m_OwnerForm.BeginInvoke(new Action<string>(YealinkLogic.Command_SetLedText), new object[] { text });
                return;
            }
            YealinkLogic.Command_SetLedText(text);
        }

        public void Command_StartRinging(string text)
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                m_OwnerForm.BeginInvoke(new Action<string>(YealinkLogic.Command_StartRinging), new object[] { text });
                return;
            }
            YealinkLogic.Command_StartRinging(text);
        }

        public void Command_StopRinging(bool answered)
        {
            if (m_OwnerForm != null && m_OwnerForm.IsHandleCreated)
            {
                m_OwnerForm.BeginInvoke(new Action<bool>(YealinkLogic.Command_StopRinging), new object[] { answered });
                return;
            }
            YealinkLogic.Command_StopRinging(answered);
        }


        /// <summary>
        /// Есть ли хоть одна гарнитура, с активным устройством
        /// </summary>
        public bool IsGeneralActive
        {
            get
            {
                // Read on the caller's thread without marshalling.
                return YealinkLogic.IsGeneralActive;
            }
        }

        /// <summary>
        /// Вызывается, если устройство успешно подключено 
        /// </summary>
        public event Action<string, string, string> DeviceAttached;

        /// <summary>
        /// Вызывается, если произошла ошибка с устройством 
        /// </summary>
        public event Action<string> DeviceDetached;

        /// <summary>
        /// Вызывается, при получении всех команд управления
        /// </summary>
        public event Action<string, lanvaria.HAL.Client.MM_PhoneDeviceCommands> DeviceCommandReceived;

        /// <summary>
        /// Название устройства в системе
        /// </summary>
        public string DeviceName
        {
            get { return YealinkLogic.DeviceName; }
        }

        /// <summary>
        /// The message name equals the handler method name in YealinkManager.YealinkEventHandler;
        /// events raised before SetManager are dropped.
        /// </summary>
        void YealinkLogic_DeviceAttached(string arg1, string arg2, string arg3)
        {
            var args = new object[] { arg1, arg2, arg3 };
            if (m_Manager != null)
                m_Manager.SendMessage("YealinkLogic_DeviceAttached", ref args);
        }

        void YealinkLogic_DeviceDetached(string obj)
        {
            var args = new object[] { obj };
            if (m_Manager != null)
                m_Manager.SendMessage("YealinkLogic_DeviceDetached", ref args);
        }

        /// <summary>
        /// The command value is sent as the second element of the argument array.
        /// </summary>
        void YealinkLogic_DeviceCommandReceived(string arg1, lanvaria.HAL.Client.MM_PhoneDeviceCommands arg2)
        {
            var args = new object[] { arg1, arg2 };
            if (m_Manager != null)
                m_Manager.SendMessage("YealinkLogic_DeviceCommandReceived", ref args);

        }
    }
}
