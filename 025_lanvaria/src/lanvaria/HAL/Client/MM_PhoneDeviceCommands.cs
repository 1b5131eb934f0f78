namespace lanvaria.HAL.Client
{
    // Handset device command
    public enum MM_PhoneDeviceCommands
    {
        /// <summary>
        /// The values are implicit: the DTMF digits 0 to 9 are 0 to 9, A to D are 10 to 13, * is 14
        /// and # is 15. Code may index tones by these values, so keep the order.
        /// </summary>
        DTMF_0,           // DTMF 0
        DTMF_1,           // DTMF 1
        DTMF_2,           // DTMF 2
        DTMF_3,           // DTMF 3
        DTMF_4,           // DTMF 4
        DTMF_5,           // DTMF 5
        DTMF_6,           // DTMF 6
        DTMF_7,           // DTMF 7
        DTMF_8,           // DTMF 8
        DTMF_9,           // DTMF 9
        DTMF_A,           // DTMF A
        DTMF_B,           // DTMF B
        DTMF_C,           // DTMF C
        DTMF_D,           // DTMF D
        DTMF_Asterisk,    // DTMF *
        DTMF_NumberSign,  // DTMF #
        /// <summary>
        /// HookUp is value 16; all values before it are DTMF keys.
        /// </summary>
        HookUp,           // Hook up
        HookDown,         // Hook down
        Flash,            // Flashhook
        Call,             // Pressed call button
        Redial,           // Pressed redial button
        Mute,             // Pressed mute button
        In,               // Pressed IN button
        Help,             // Pressed HELP button
        Up,               // Pressed UP button
        Down,             // Pressed DOWN button 
        VolumeUp,         // Pressed VOLUME UP button
        VolumeDown,       // Pressed VOLUME DOWN button
        Clear,            // Pressed CLEAR button
    };
}
