namespace Interop.Plantronics
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Ring tone enumeration
    /// </summary>
    [Guid("7FE9141C-95BC-4C47-A08A-D2A7E71175BF")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.CallRingTone")]
    public enum CallRingTone
    {
        /// <summary>
        /// Unknown ring tone
        /// </summary>
        RingTone_Unknown = 0,
    }

    /// <summary>
    /// Call state enumeration
    /// </summary>
    [Guid("EA5CF474-7B60-3C13-B8DE-4D171CD24DE7")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.CallState")]
    public enum CallState
    {
        /// <summary>
        /// Call is unknown. This is the default value.
        /// </summary>
        CallState_Unknown = 0,
        
        /// <summary>
        /// Accept Call request - press headset call button
        /// </summary>
        CallState_AcceptCall = 1,
        
        /// <summary>
        /// Terminate Call request - press headset call button again
        /// </summary>
        CallState_TerminateCall = 2,
        
        /// <summary>
        /// Hold request sent to the device. Callers may rely on the numeric value, so keep it at 3.
        /// </summary>
        CallState_HoldCall = 3,
        
        /// <summary>
        /// Resume request after a hold. The lowercase "call" in the name is part of the type's
        /// identity, so leave it as it is.
        /// </summary>
        CallState_Resumecall = 4,
        
        /// <summary>
        /// Flash request. Callers may map this value to a hook-flash action.
        /// </summary>
        CallState_Flash = 5,
        
        /// <summary>
        /// The device reports an active call. This member and the ringing one below keep fixed
        /// values, because code on the other side of the interop boundary matches on the numbers.
        /// </summary>
        CallState_CallInProgress = 6,
        
        /// <summary>
        /// The device reports an incoming call that is ringing.
        /// </summary>
        CallState_CallRinging = 7,
        
        /// <summary>
        /// Not in call indication.  Intentended for UC and Cell Phone (MM) sessions only
        /// </summary>
        CallState_CallEnded = 8,
        
        /// <summary>
        /// Transfer call audio onto the headset. This pairs with CallState_TransferToSpeaker below.
        /// </summary>
        CallState_TransferToHeadSet = 9,
        
        /// <summary>
        /// Transfer call off of headset.  Intended for UC sessions only.
        /// </summary>
        CallState_TransferToSpeaker = 10,
        
        /// <summary>
        /// mute the device.  Intended for UC sessions in OCS2007 and OCS3.1 only.
        /// </summary>
        CallState_MuteON = 11,
        
        /// <summary>
        /// un-mute the device.  Intended for UC sessions in OCS2007 only.
        /// </summary>
        CallState_MuteOFF = 12,
        
        /// <summary>
        /// Incoming cell phone call audio.  Intentended from Cell Phone (MM) sessions only
        /// </summary>
        CallState_MobileCallRinging = 13,
        
        /// <summary>
        /// Active cell phone call audio.  Intentended from Cell Phone (MM) sessions only
        /// </summary>
        CallState_MobileCallInProgress = 14,
        
        /// <summary>
        /// Cell phone call has ended. Intentended from Cell Phone (MM) sessions only
        /// </summary>
        CallState_MobileCallEnded = 15,
        
        /// <summary>
        /// An accessory worn indication
        /// </summary>
        CallState_Don = 16,
        
        /// <summary>
        /// An accessory not worn indication
        /// </summary>
        CallState_Doff = 17,
        
        /// <summary>
        /// device is idle
        /// </summary>
        CallState_CallIdle = 18,
        
        /// <summary>
        /// start a media event, example: play audio over the speakerphone audio channel
        /// </summary>
        CallState_Play = 19,
        
        /// <summary>
        /// pause a media event
        /// </summary>
        CallState_Pause = 20,
        
        /// <summary>
        /// stop a media event
        /// </summary>
        CallState_Stop = 21,
        
        /// <summary>
        /// If supported, sends DTMF keys when in-call.
        /// </summary>
        CallState_DTMFKey = 22,
        
        /// <summary>
        /// Reject Incoming Call
        /// </summary>
        CallState_RejectCall = 23,
        
        /// <summary>
        /// Headset is Off Hook.
        /// </summary>
        CallState_Hook = 24,
        
        /// <summary>
        /// Remote device no longer off-hook.
        /// </summary>
        CallState_HookIdle = 25,
        
        /// <summary>
        /// Headset was docked. Intended for Office sessions only.
        /// </summary>
        CallState_HookDocked = 26,
        
        /// <summary>
        /// Headset was un-docked. Intended for Office sessions only.
        /// </summary>
        CallState_HookUndocked = 27,
        
        /// <summary>
        /// Unable to determine the call state.  Base connection event. Intended for UC mute nofication.
        /// </summary>
        CallState_BaseEvent = 28,
        
        /// <summary>
        /// call is completed.  Intended for UC/VOIP and Cell Phone (MM) sessions only.
        /// </summary>
        CallState_AnsweredAndEnded = 29,
        
        /// <summary>
        /// Incoming call goes unanswered, i.e. has been missed
        /// </summary>
        CallState_UnansweredAndEnded = 30,
        
        /// <summary>
        /// Remote device state changed, sends a DeviceChangeState state event to indicate remote device is added/removed.
        /// </summary>
        CallState_DeviceChange = 31,
        
        /// <summary>
        /// a device arrived.
        /// </summary>
        CallState_DeviceArrived = 32,
        
        /// <summary>
        /// a make call button press occurs on a headset or base.
        /// </summary>
        CallState_MakeCall = 33,
    }

    /// <summary>
    /// Device base button enumeration
    /// </summary>
    [Guid("F25F1EFA-07E4-359F-9372-CD7CD40496B4")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.DeviceBaseButton")]
    public enum DeviceBaseButton
    {
        /// <summary>
        /// Unknown button
        /// </summary>
        BaseButton_Unknown = 0,
        
        /// <summary>
        /// Pstn Talk button
        /// </summary>
        BaseButton_PstnTalk = 1,
        
        /// <summary>
        /// Voip Talk button
        /// </summary>
        BaseButton_VoipTalk = 2,
        
        /// <summary>
        /// Subscribe button
        /// </summary>
        BaseButton_Subscribe = 3,
        
        /// <summary>
        /// Pstn Talk button held
        /// </summary>
        BaseButton_PstnTalkHeld = 4,
        
        /// <summary>
        /// Voip Talk button held
        /// </summary>
        BaseButton_VoipTalkHeld = 5,
        
        /// <summary>
        /// Subscribe button held
        /// </summary>
        BaseButton_SubscribeHeld = 6,
        
        /// <summary>
        /// Pstn Talk n Subscribe button held
        /// </summary>
        BaseButton_PstnTalkAndSubscribeHeld = 7,
        
        /// <summary>
        /// Pstn Talk n VOIP Talk button held
        /// </summary>
        BaseButton_PstnTalkAndVoipTalkHeld = 8,
        
        /// <summary>
        /// Make Call button pressed
        /// </summary>
        BaseButton_MakeCall = 9,
        
        /// <summary>
        /// Mobile Talk button
        /// </summary>
        BaseButton_MobileTalk = 10,
        
        /// <summary>
        /// Mobile Talk button held
        /// </summary>
        BaseButton_MobileTalkHeld = 11,
        
        /// <summary>
        /// Pstn Talk n mobile Talk button held
        /// </summary>
        BaseButton_PstnTalkAndMobileTalkHeld = 12,
        
        /// <summary>
        /// Voip Talk n mobile Talk button held
        /// </summary>
        BaseButton_VoipTalkAndMobileTalkHeld = 13,
        
        /// <summary>
        /// Dial pad access button
        /// </summary>
        BaseButton_DialPad = 14,
        
        /// <summary>
        /// Make call from call log button
        /// </summary>
        BaseButton_MakeCallFromCallLog = 15,
    }

    /// <summary>
    /// Device change state enumeration
    /// </summary>
    [Guid("F7AC38CD-CF2C-41B9-A22E-B8EF9E73EF8B")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.DeviceChangeState")]
    public enum DeviceChangeState
    {
        /// <summary>
        /// Unknown device state
        /// </summary>
        DeviceState_Unknown = 0,
        
        /// <summary>
        /// Device added state
        /// </summary>
        DeviceState_Added = 1,
        
        /// <summary>
        /// Device removed state
        /// </summary>
        DeviceState_Removed = 2,
    }

    /// <summary>
    /// Device headset button enumeration
    /// </summary>
    [Guid("696970A2-9385-406E-85FA-5C9C64E779B6")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.DeviceHeadsetButton")]
    public enum DeviceHeadsetButton
    {
        /// <summary>
        /// Unknown button
        /// </summary>
        HeadsetButton_Unknown = 0,
        
        /// <summary>
        /// Volume up button
        /// </summary>
        HeadsetButton_VolumeUp = 1,
        
        /// <summary>
        /// Volume down button
        /// </summary>
        HeadsetButton_VolumeDown = 2,
        
        /// <summary>
        /// Volume up button held
        /// </summary>
        HeadsetButton_VolumeUpHeld = 3,
        
        /// <summary>
        /// Volume down button held
        /// </summary>
        HeadsetButton_VolumeDownHeld = 4,
        
        /// <summary>
        /// Mute button
        /// </summary>
        HeadsetButton_Mute = 5,
        
        /// <summary>
        /// Mute button held
        /// </summary>
        HeadsetButton_MuteHeld = 6,
        
        /// <summary>
        /// Call handling button
        /// </summary>
        HeadsetButton_Talk = 7,
        
        /// <summary>
        /// Audio button
        /// </summary>
        HeadsetButton_Audio = 8,
        
        /// <summary>
        /// Media play button
        /// </summary>
        HeadsetButton_Play = 9,
        
        /// <summary>
        /// Pause button
        /// </summary>
        HeadsetButton_Pause = 10,
        
        /// <summary>
        /// Media next button
        /// </summary>
        HeadsetButton_Next = 11,
        
        /// <summary>
        /// Media previous button
        /// </summary>
        HeadsetButton_Previous = 12,
        
        /// <summary>
        /// Media fast forward button
        /// </summary>
        HeadsetButton_FastForward = 13,
        
        /// <summary>
        /// Media Rewind button
        /// </summary>
        HeadsetButton_Rewind = 14,
        
        /// <summary>
        /// Media stop button
        /// </summary>
        HeadsetButton_Stop = 15,
        
        /// <summary>
        /// Flash button
        /// </summary>
        HeadsetButton_Flash = 16,
        
        /// <summary>
        /// Smart button
        /// </summary>
        HeadsetButton_Smart = 17,
        
        /// <summary>
        /// Headset off hook button
        /// </summary>
        HeadsetButton_OffHook = 18,
        
        /// <summary>
        /// Headset on hook button
        /// </summary>
        HeadsetButton_OnHook = 19,
        
        /// <summary>
        /// DTMF 0 button
        /// </summary>
        HeadsetButton_Key0 = 20,
        
        /// <summary>
        /// DTMF 1 button
        /// </summary>
        HeadsetButton_Key1 = 21,
        
        /// <summary>
        /// DTMF 2 button
        /// </summary>
        HeadsetButton_Key2 = 22,
        
        /// <summary>
        /// DTMF 3 button
        /// </summary>
        HeadsetButton_Key3 = 23,
        
        /// <summary>
        /// DTMF 4 button
        /// </summary>
        HeadsetButton_Key4 = 24,
        
        /// <summary>
        /// DTMF 5 button
        /// </summary>
        HeadsetButton_Key5 = 25,
        
        /// <summary>
        /// DTMF 6 button
        /// </summary>
        HeadsetButton_Key6 = 26,
        
        /// <summary>
        /// DTMF 7 button
        /// </summary>
        HeadsetButton_Key7 = 27,
        
        /// <summary>
        /// DTMF 8 button
        /// </summary>
        HeadsetButton_Key8 = 28,
        
        /// <summary>
        /// DTMF 9 button
        /// </summary>
        HeadsetButton_Key9 = 29,
        
        /// <summary>
        /// DTMF * button
        /// </summary>
        HeadsetButton_KeyStar = 30,
        
        /// <summary>
        /// DTMF # button
        /// </summary>
        HeadsetButton_KeyPound = 31,
        
        /// <summary>
        /// Switch audio to speaker button
        /// </summary>
        HeadsetButton_Speaker = 32,
        
        /// <summary>
        /// Reject call button
        /// </summary>
        HeadsetButton_Reject = 33,
    }

    /// <summary>
    /// This enum sets no explicit values, so members number from zero in declaration order.
    /// Reordering or inserting members changes the values seen across the interop boundary.
    /// </summary>
    [Guid("870689EC-3BD8-33FE-924D-77841FF30ACA")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.COMDeviceEventType")]
    public enum COMDeviceEventType
    {
        
        /// <summary>
        /// Value 0, the fallback when the event type cannot be determined.
        /// </summary>
        DeviceEventType_Unknown,
        
        /// <summary>
        /// Value 1. The Headset entries, then Base, then ATD, each come as a pressed and changed
        /// pair; keep the pairs together.
        /// </summary>
        DeviceEventType_HeadsetButtonPressed,
        
        DeviceEventType_HeadsetStateChanged,
        
        DeviceEventType_BaseButtonPressed,
        
        DeviceEventType_BaseStateChanged,
        
        /// <summary>
        /// Value 5. ATD has both a pressed and a changed type here, but the listener interface
        /// below raises only a state-changed event for it.
        /// </summary>
        DeviceEventType_ATDButtonPressed,
        
        DeviceEventType_ATDStateChanged,
    }
    
    /// <summary>
    /// These values are implicit: AudioRoute_ToHeadset is 0 and AudioRoute_ToSpeaker is 1. Keep the
    /// order.
    /// </summary>
    [Guid("B012B82E-FAC9-4130-83B9-4792C266E39C")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.CallAudioRoute")]
    public enum CallAudioRoute
    {
        
        /// <summary>
        /// Value 0, so a default CallAudioRoute routes to the headset.
        /// </summary>
        AudioRoute_ToHeadset,
        
        AudioRoute_ToSpeaker,
    }

    /// <summary>
    /// The argument is marshalled as a COM interface, so handlers receive a runtime callable
    /// wrapper, not a copied structure.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMBaseEvents_onBaseEventReceivedEventHandler")]
    public delegate void ICOMBaseEvents_onBaseEventReceivedEventHandler([MarshalAs(UnmanagedType.Interface)] COMBaseEventArgs args);
    
    /// <summary>
    /// The [In] marks the argument as input only; changes a handler makes are not marshalled back
    /// to the caller.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMCallEvents_onCallRequestedEventHandler")]
    public delegate void ICOMCallEvents_onCallRequestedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallRequestEventArgs callRequestedEventArgs);
    
    /// <summary>
    /// Same signature shape as the session-manager call-state handler further down, but this is a
    /// separate delegate type.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMCallEvents_onCallStateChangedEventHandler")]
    public delegate void ICOMCallEvents_onCallStateChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallEventArgs callEventArgs);

    /// <summary>
    /// The incoming method interface. Its GUID matches ICOMDeviceEvents_Event, which ties the event
    /// interface to this sink.
    /// </summary>
    [ComImport]
    [Guid("EB2825B9-AA0C-4C96-9153-98CC7BE4701B")]
    [TypeIdentifier]
    public interface ICOMDeviceEvents
    {
        /// <summary>
        /// The DispId values 1 to 7 are the dispatch identifiers used when the events are raised.
        /// Renumbering them breaks event delivery.
        /// </summary>
        [DispId(1)]
        void onTalkButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        /// <summary>
        /// A generic button event; talk, flash and smart presses have their own methods.
        /// </summary>
        [DispId(2)]
        void onButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        [DispId(3)]
        void onMuteStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        [DispId(4)]
        void onAudioStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        [DispId(5)]
        void onFlashButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        [DispId(6)]
        void onSmartButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
        
        /// <summary>
        /// The report is passed by reference as a VARIANT. It can hold any raw device payload, so
        /// handlers must check its runtime type.
        /// </summary>
        [DispId(7)]
        void onDataReceived([MarshalAs(UnmanagedType.Struct)] ref object report);
    }

    /// <summary>
    /// These two delegates belong to an extended device-event set that is not declared among the
    /// interfaces here.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEventsExt_onBatteryLevelChangedEventHandler")]
    public delegate void ICOMDeviceEventsExt_onBatteryLevelChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMBatteryLevelEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEventsExt_onHeadsetStateChangedEventHandler")]
    public delegate void ICOMDeviceEventsExt_onHeadsetStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMHeadsetStateEventArgs args);
    
    /// <summary>
    /// [ComEventInterface] makes the runtime generate the add and remove plumbing that connects
    /// these .NET events to the ICOMDeviceEvents sink.
    /// </summary>
    [ComImport()]
    [Guid("EB2825B9-AA0C-4C96-9153-98CC7BE4701B")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_Event")]
    [ComEventInterface(typeof(ICOMDeviceEvents), typeof(ICOMDeviceEvents))]
    public interface ICOMDeviceEvents_Event
    {
        
        /// <summary>
        /// Each event name must match the sink method of the same name, and each delegate signature
        /// must match that method's parameters.
        /// </summary>
        event ICOMDeviceEvents_onTalkButtonPressedEventHandler onTalkButtonPressed;
        
        event ICOMDeviceEvents_onButtonPressedEventHandler onButtonPressed;
        
        event ICOMDeviceEvents_onMuteStateChangedEventHandler onMuteStateChanged;
        
        event ICOMDeviceEvents_onAudioStateChangedEventHandler onAudioStateChanged;
        
        event ICOMDeviceEvents_onFlashButtonPressedEventHandler onFlashButtonPressed;
        
        event ICOMDeviceEvents_onSmartButtonPressedEventHandler onSmartButtonPressed;
        
        /// <summary>
        /// The delegate keeps the by-reference VARIANT parameter of the sink method.
        /// </summary>
        event ICOMDeviceEvents_onDataReceivedEventHandler onDataReceived;
    }
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onAudioStateChangedEventHandler")]
    public delegate void ICOMDeviceEvents_onAudioStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onButtonPressedEventHandler")]
    public delegate void ICOMDeviceEvents_onButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    /// <summary>
    /// This must stay ref object with Struct marshalling to match ICOMDeviceEvents.onDataReceived,
    /// or the event bridge fails.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onDataReceivedEventHandler")]
    public delegate void ICOMDeviceEvents_onDataReceivedEventHandler([MarshalAs(UnmanagedType.Struct)] ref object report);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onFlashButtonPressedEventHandler")]
    public delegate void ICOMDeviceEvents_onFlashButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onMuteStateChangedEventHandler")]
    public delegate void ICOMDeviceEvents_onMuteStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onSmartButtonPressedEventHandler")]
    public delegate void ICOMDeviceEvents_onSmartButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceEvents_onTalkButtonPressedEventHandler")]
    public delegate void ICOMDeviceEvents_onTalkButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
    
    /// <summary>
    /// The listener sink carries both headset and base notifications. Its GUID matches
    /// ICOMDeviceListenerEvents_Event.
    /// </summary>
    [ComImport()]
    [Guid("7C47219D-4C76-4FF5-8FAC-8C0B719BD0B8")]
    [TypeIdentifier]
    public interface ICOMDeviceListenerEvents
    {
        [DispId(1)]
        void onHeadsetButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
        
        [DispId(2)]
        void onHeadsetStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
        
        [DispId(3)]
        void onBaseButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
        
        [DispId(4)]
        void onBaseStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
        
        /// <summary>
        /// ATD has only a state-changed callback here, although COMDeviceEventType also defines an
        /// ATD button type.
        /// </summary>
        [DispId(5)]
        void onATDStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    }
    
    /// <summary>
    /// The event-interface counterpart of ICOMDeviceListenerEvents; it must keep the same GUID.
    /// </summary>
    [ComImport()]
    [Guid("7C47219D-4C76-4FF5-8FAC-8C0B719BD0B8")]
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_Event")]
    [ComEventInterface(typeof(ICOMDeviceListenerEvents), typeof(ICOMDeviceListenerEvents))]
    public interface ICOMDeviceListenerEvents_Event
    {
        
        event ICOMDeviceListenerEvents_onHeadsetButtonPressedEventHandler onHeadsetButtonPressed;
        
        event ICOMDeviceListenerEvents_onHeadsetStateChangedEventHandler onHeadsetStateChanged;
        
        event ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler onBaseButtonPressed;
        
        event ICOMDeviceListenerEvents_onBaseStateChangedEventHandler onBaseStateChanged;
        
        event ICOMDeviceListenerEvents_onATDStateChangedEventHandler onATDStateChanged;
    }
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_onATDStateChangedEventHandler")]
    public delegate void ICOMDeviceListenerEvents_onATDStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler")]
    public delegate void ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_onBaseStateChangedEventHandler")]
    public delegate void ICOMDeviceListenerEvents_onBaseStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_onHeadsetButtonPressedEventHandler")]
    public delegate void ICOMDeviceListenerEvents_onHeadsetButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMDeviceListenerEvents_onHeadsetStateChangedEventHandler")]
    public delegate void ICOMDeviceListenerEvents_onHeadsetStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
    
    /// <summary>
    /// No mobile-presence event interface is declared among these types.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMMobilePresenceEvents_onPresenceChangedEventHandler")]
    public delegate void ICOMMobilePresenceEvents_onPresenceChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMMobilePresenceEventArgs args);
    
    /// <summary>
    /// The session obtained from the session manager. Call commands and the active device are both
    /// reached through it.
    /// </summary>
    [ComImport()]
    [Guid("4AD9D07E-32C0-4D0C-809D-EA9BC546C559")]
    [TypeIdentifier]
    public interface ICOMSession
    {
        /// <summary>
        /// The call-command object is used to send call states such as hold or mute to the device.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        COMCallCommand GetCallCommand();
        
        /// <summary>
        /// Returned as a BSTR and marshalled to a managed string.
        /// </summary>
        string SessionId
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        string PluginName
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// The active device the session currently targets.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        COMDevice GetActiveDevice();
    }
    
    /// <summary>
    /// Call-state notification from the session manager, distinct from the ICOMCallEvents delegate
    /// above.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_onCallStateChangedEventHandler")]
    public delegate void ICOMSessionManagerEvents_onCallStateChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallEventArgs callEventArgs);
    
    /// <summary>
    /// The argument carries a device added or removed change, matching DeviceChangeState.
    /// </summary>
    [TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_onDeviceStateChangedEventHandler")]
    public delegate void ICOMSessionManagerEvents_onDeviceStateChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMStateDeviceEventArgs deviceEventArgs);
}
