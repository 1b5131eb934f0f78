using System;
using Interop.Plantronics;

namespace lanvaria.HAL.HeadsetAPI
{

    static partial class Plantronics
    {
        /// <summary>
        /// Registers a session with the Spokes runtime and attaches to the active headset. False when
        /// the runtime cannot be reached.
        /// </summary>
        public static bool Initialize()
        {
            try
            {
                _session_manager = new COMSessionManager();
                _session_manager.onDeviceStateChanged += _session_manager_onDeviceStateChanged;
                _session_manager.onCallStateChanged += _session_manager_onCallStateChanged;
                _session = _session_manager.Register("lanvaria");
                _session.onCallStateChanged += _session_onCallStateChanged;
                _session.onCallRequested += _session_onCallRequested;
                _call = new COMCall { Id = 1 };
                _contact = new COMContact { Id = 1, Name = "lanvaria" };
                _state = PState.Idle;
                AttachToDevice();
                return true;
            }
            catch (Exception err)
            {
                WriteLog("Initialize failed: " + err.Message);
                _session_manager = null;
                _session = null;
                return false;
            }
        }

        public static void Dispose()
        {
            ReleaseDevice();
            if (_session_manager != null && _session != null)
            {
                _session_manager.Unregister(_session);
            }
            _session = null;
            _session_manager = null;
        }

        static void HookToDeviceEvents()
        {
            _deviceEvents = _device as ICOMDeviceEvents_Event;
            if (_deviceEvents != null)
            {
                _deviceEvents.onButtonPressed += _device_onButtonPressed;
                _deviceEvents.onTalkButtonPressed += _device_onTalkButtonPressed;
                _deviceEvents.onMuteStateChanged += _device_onMuteStateChanged;
                _deviceEvents.onAudioStateChanged += _device_onAudioStateChanged;
                _deviceEvents.onFlashButtonPressed += _device_onFlashButtonPressed;
                _deviceEvents.onSmartButtonPressed += _device_onSmartButtonPressed;
                _deviceEvents.onDataReceived += _device_onDataReceived;
            }
            _deviceListenerEvents = _device.DeviceListener as ICOMDeviceListenerEvents_Event;
            if (_deviceListenerEvents != null)
            {
                _deviceListenerEvents.onHeadsetButtonPressed += deviceListenerEventHandler;
                _deviceListenerEvents.onHeadsetStateChanged += deviceListenerEventHandler;
                _deviceListenerEvents.onBaseButtonPressed += deviceListenerEventHandler;
                _deviceListenerEvents.onBaseStateChanged += deviceListenerEventHandler;
                _deviceListenerEvents.onATDStateChanged += deviceListenerEventHandler;
            }
        }

        static void UnhookDeviceEvents()
        {
            if (_deviceEvents != null)
            {
                _deviceEvents.onButtonPressed -= _device_onButtonPressed;
                _deviceEvents.onTalkButtonPressed -= _device_onTalkButtonPressed;
                _deviceEvents.onMuteStateChanged -= _device_onMuteStateChanged;
                _deviceEvents.onAudioStateChanged -= _device_onAudioStateChanged;
                _deviceEvents.onFlashButtonPressed -= _device_onFlashButtonPressed;
                _deviceEvents.onSmartButtonPressed -= _device_onSmartButtonPressed;
                _deviceEvents.onDataReceived -= _device_onDataReceived;
            }
            if (_deviceListenerEvents != null)
            {
                _deviceListenerEvents.onHeadsetButtonPressed -= deviceListenerEventHandler;
                _deviceListenerEvents.onHeadsetStateChanged -= deviceListenerEventHandler;
                _deviceListenerEvents.onBaseButtonPressed -= deviceListenerEventHandler;
                _deviceListenerEvents.onBaseStateChanged -= deviceListenerEventHandler;
                _deviceListenerEvents.onATDStateChanged -= deviceListenerEventHandler;
                _deviceListenerEvents = null;
            }
        }
    }
}
