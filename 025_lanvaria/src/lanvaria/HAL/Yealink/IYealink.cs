using System;

namespace lanvaria.HAL.Yealink
{
    /// <summary>
    /// Explicit values, probably matching the native device library; keep them fixed.
    /// </summary>
    internal enum CHANNEL_TYPE
    {
        CHANNEL_PSTN = 0,	// PSTN raw signalling trunk (may have several channels)
        CHANNEL_USB = 1,	// USB phone device
    };

    /// <summary>
    /// Explicit values, kept fixed for the native device library. Note that 0 means unknown, not
    /// silence.
    /// </summary>
    public enum PHONE_TONE_TYPE
    {
        PHONE_TONE_UNKNOW = 0,	// unknown event

        PHONE_TONE_SILENCE = 1,	// stop playing dial tone
        PHONE_TONE_MUTE = 2,	// mute

        PHONE_TONE_DIAL = 3,	// dial tone, wait user input
        PHONE_TONE_CONNECTING = 4,	// ring back tone
        PHONE_TONE_RINGBACK = 5,	// second ring back tone (e.g. call in progress)
        PHONE_TONE_BUSY = 6,	// busy tone, call failed;
    };

    /// <summary>
    /// Control of a USB handset. Device events arrive through the three events, and commands go out
    /// through the Command_ methods.
    /// </summary>
    public interface IYealink
    {
        bool IsGeneralActive { get; }
        string DeviceName { get; }

        event Action<string, string, string> DeviceAttached; // Имя, путь и имя драйвера
        event Action<string> DeviceDetached;                 // Имя устройства
        /// <summary>
        /// The command arrives as MM_PhoneDeviceCommands and is tied to the name of the device that
        /// sent it.
        /// </summary>
        event Action<string, Client.MM_PhoneDeviceCommands> DeviceCommandReceived;  // Имя устройства, Команда

        /// <summary>
        /// The flag selects whether the device runs in a separate process.
        /// </summary>
        bool Start(bool separateprocess);
        void Stop();

        // Команды
        void Command_CloseSpeaker();
        void Command_Hangup();
        void Command_OpenSpeaker();
        void Command_SetLedText(string text);
        void Command_StartRinging(string text);
        /// <summary>
        /// answered tells whether ringing stopped because the call was picked up.
        /// </summary>
        void Command_StopRinging(bool answered);
    }
}
