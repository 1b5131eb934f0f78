// Stand-in for the Plantronics Spokes COM runtime (the headset vendor's device driver, whose interop
// types 025 embeds): a machine where the runtime is not installed. Creating the session manager fails
// as COM does for an unregistered class; the other types declare only the members the client calls.
using System;
using System.Runtime.InteropServices;

namespace Interop.Plantronics
{
    public class COMSessionManager
    {
        public COMSessionManager()
        {
            throw new COMException("Plantronics Spokes runtime is not installed (class not registered)", unchecked((int)0x80040154));
        }

        public event ICOMSessionManagerEvents_onDeviceStateChangedEventHandler onDeviceStateChanged;
        public event ICOMSessionManagerEvents_onCallStateChangedEventHandler onCallStateChanged;

        public COMSession Register(string pluginName) { throw new InvalidOperationException(); }
        public void Unregister(COMSession session) { }
    }

    public interface COMSession : ICOMSession
    {
        event ICOMCallEvents_onCallRequestedEventHandler onCallRequested;
        event ICOMCallEvents_onCallStateChangedEventHandler onCallStateChanged;
    }

    public interface COMDevice
    {
        string InternalName { get; }
        string ManufacturerName { get; }
        string ProductName { get; }
        object DeviceListener { get; }
    }

    public class COMCall
    {
        public int Id { get; set; }
    }

    public class COMContact
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public interface COMCallCommand
    {
        void IncomingCall(COMCall call, COMContact contact, CallRingTone tone, CallAudioRoute route);
        void OutgoingCall(COMCall call, COMContact contact, CallAudioRoute route);
        void AnsweredCall(COMCall call);
        void TerminateCall(COMCall call);
        void HoldCall(COMCall call);
        void ResumeCall(COMCall call);
        void MuteCall(COMCall call, bool mute);
    }

    public interface COMCallEventArgs { CallState CallState { get; } }
    public interface COMCallRequestEventArgs { COMContact contact { get; } }
    public interface COMStateDeviceEventArgs { DeviceChangeState DeviceState { get; } }
    public interface COMDeviceEventArgs
    {
        bool mute { get; }
        DeviceHeadsetButton ButtonPressed { get; }
        int AudioState { get; }
    }
    public interface COMDeviceListenerEventArgs
    {
        COMDeviceEventType DeviceEventType { get; }
        int ATDStateChange { get; }
        DeviceBaseButton BaseButton { get; }
        int DialedKey { get; }
        int BaseStateChange { get; }
        DeviceHeadsetButton HeadsetButton { get; }
        int HeadsetStateChange { get; }
    }
    public interface COMMobilePresenceEventArgs { int MobileCallState { get; } }
    public interface COMBaseEventArgs { int EventType { get; } }
    public interface COMHeadsetStateEventArgs { int HeadsetState { get; } }
    public interface COMBatteryLevelEventArgs { int BatteryLevel { get; } }
}
