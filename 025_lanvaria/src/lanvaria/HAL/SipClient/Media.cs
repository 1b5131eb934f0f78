/*
 * Wraps a native audio library behind static calls. Create hands it a callback set; the properties
 * and methods forward device names, volumes, the ring file and playback commands; Destroy detaches
 * subscribers and then frees the library. Setters and native commands write a log line before the
 * native call and another in a finally block, so the second line appears even when the call
 * throws. Native play-stopped notifications enter through Event_PlayStopped and are wrapped as
 * actions registered with m_EventQueue, whose handler OnEvent runs them and so raises PlayStopped.
 * Device lists end with a "default" entry, which the device setters turn into null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace lanvaria.HAL.SipClient
{
/// <summary>
/// Class for native device manipulations
/// </summary>
static public class Media
{
    /// <summary>
    /// Capacity, in characters, of each name buffer. The same value is passed with the buffer as
    /// its size.
    /// </summary>
    const int MAX_NAMESIZE = 128;

    /// <summary>
    /// Callback set passed by reference to MM_InitLib; the static constructor fills its PlayStopped
    /// member. Because it is held in a static field, the delegate stays referenced while the type
    /// is loaded.
    /// </summary>
    static MM_CallbackInterface m_callback_set;
    /// <summary>
    /// Receives the wrapped play-stopped notifications; OnEvent is its handler.
    /// </summary>
    static Service.ThreadedQueue m_EventQueue;
    /// <summary>
    /// Run by StartRinging before ringing starts. It is null until RegisterStopTestRinging sets it,
    /// and only one action is kept.
    /// </summary>
    static System.Action m_StopTestRingingInvoker = null;

    /// <summary>
    /// Imports marked CharSet.Unicode marshal string and StringBuilder arguments as UTF-16 wide
    /// strings. Bool arguments and results use the default marshalling, a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private bool MM_InitLib( ref MM_CallbackInterface callback_info );
    [DllImport("lanvaria.auxlib.dll")]
    static extern private void MM_FreeLib();
    [DllImport("lanvaria.auxlib.dll")]
    static extern private int MM_AudioGetOutputCount();
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private bool MM_AudioGetOutputName(int index, StringBuilder buffer, int size);

    [DllImport("lanvaria.auxlib.dll")]
    static extern private int MM_AudioGetInputCount();
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private bool MM_AudioGetInputName(int index, StringBuilder buffer, int size);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetRingDevice(string device_name);
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioGetRingDevice(StringBuilder device_name, int size);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetSpeakerDevice(string device_name);
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioGetSpeakerDevice(StringBuilder device_name, int size);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetMicrophoneDevice(string device_name);
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioGetMicrophoneDevice(StringBuilder device_name, int size);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetDevices(string ringer, string speaker, string microphone, bool direct_sound);

    [DllImport("lanvaria.auxlib.dll")]
    static extern private bool MM_AudioGetDirectSoundFlag();
    [DllImport("lanvaria.auxlib.dll")]
    static extern private void MM_AudioSetDirectSoundFlag(bool enable);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private int MM_AudioGetRingVolume();
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetRingVolume(int volume);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private int MM_AudioGetSpeakerVolume();
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetSpeakerVolume(int volume);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private int MM_AudioGetMicrophoneVolume();
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetMicrophoneVolume(int volume);

    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private bool MM_AudioStartPlayFile(string filepath, bool in_cycled);
    
    [DllImport("lanvaria.auxlib.dll")]
    static extern private void MM_AudioGenerateSignal(MM_PhoneTones tone);
    
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioSetRingFile(string filepath);
    [DllImport("lanvaria.auxlib.dll", CharSet = CharSet.Unicode)]
    static extern private void MM_AudioGetRingFile(StringBuilder filepath, int size);

    [DllImport("lanvaria.auxlib.dll")]
    static extern private void MM_AudioRing();

    [DllImport("lanvaria.auxlib.dll")]
    static extern private void MM_AudioAbort();

    /// <summary>
    /// A static constructor runs before any other member of Media is used, so the callback is in
    /// place before Create passes m_callback_set to the library.
    /// </summary>
    static Media()
    {
        m_callback_set.PlayStopped =  Event_PlayStopped;
        // OnEvent is the consumer of this queue, and Event_PlayStopped is its only producer.
        m_EventQueue = new Service.ThreadedQueue(new MethodInvokerObject(OnEvent));
    }

    static public void CleanupEvents()
    {
        // GetInvocationList returns a separate array, so removing each handler while looping over
        // it is fine. The null check covers an event that has no subscribers.
        if(PlayStopped != null)
            foreach(Action action in PlayStopped.GetInvocationList())
                PlayStopped -= action;
    }

    static private void Event_PlayStopped()
    {
        // The callback given to the library does not raise PlayStopped itself. It registers an
        // action with the queue, and OnEvent later runs that action, which calls
        // Q_Event_PlayStopped.
        m_EventQueue.RegisterMessage(
            new Action(
            delegate()
            {
                Q_Event_PlayStopped();
            }
            ));
    }

    static private void OnEvent( object message )
    {
        // A message that is not an Action is ignored without error.
        if(message is Action)
            (message as Action)();
    }

    static private void Q_Event_PlayStopped()
    {
        LogServer.CommonLog.Write("AUXengine", "---> PlayStopped");
        // The null check is needed because PlayStopped may have no subscribers, for example after
        // CleanupEvents. Handlers run between the two log lines, so their duration shows in the
        // log.
        if(PlayStopped != null) PlayStopped();
        LogServer.CommonLog.Write("AUXengine", "<--- Event return");
    }

    /// <summary>Initializes library</summary>
    static public void Create()
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("<- InitLib"));
            // If MM_InitLib throws, for example because the library cannot be loaded, the finally
            // block still logs and the exception then propagates to the caller.
            MM_InitLib(ref m_callback_set);
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("returned InitLib"));
        }
    }
    
    /// <summary>Destroys library</summary>
    static public void Destroy()
    {
        // Subscribers are removed before the library is freed, so a play-stopped action that is
        // still queued finds no subscriber to call.
        CleanupEvents();
        try
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("<- FreeLib"));
            MM_FreeLib();
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("returned FreeLib"));
        }
    }

    /// <summary>Returns audio output device names</summary>
    static public string[] AudioOutputList
    {
        get
        {
            int count = Media.MM_AudioGetOutputCount();
            // The array is one longer than the native count. The loop fills indexes 0 to count-1,
            // and the last slot gets "default". For example, a count of 2 gives [name0, name1,
            // "default"], and a count of 0 gives just ["default"].
            string[] result = new string[count + 1];
            StringBuilder buffer = new StringBuilder(MAX_NAMESIZE);
            for (int i = 0; i < count; i++ )
            {
                Media.MM_AudioGetOutputName(i, buffer, MAX_NAMESIZE);
                result[i] = buffer.ToString();
                // The buffer is reused for every index. Clearing it resets its length, so the next
                // ToString returns only the next name.
                buffer.Clear();
            }
            result[result.Length-1] = "default";
            return result;
        }
    }
    /// <summary>Returns audio input device names</summary>
    static public string[] AudioInputList
    {
        get
        {
            // Builds the same layout as AudioOutputList, using input device names.
            int count = Media.MM_AudioGetInputCount();
            string[] result = new string[count + 1];
            StringBuilder buffer = new StringBuilder(MAX_NAMESIZE);
            for(int i = 0; i < count; i++)
            {
                Media.MM_AudioGetInputName(i, buffer, MAX_NAMESIZE);
                result[i] = buffer.ToString();
                buffer.Clear();
            }
            result[result.Length-1] = "default";
            return result;
        }
    }
    /// <summary>Gets or sets audio device for ring signal</summary>
    static public string RingDevice
    {
        get
        {
            StringBuilder buf = new StringBuilder(MAX_NAMESIZE);
            // The setter's "default"-to-null mapping is not reversed here; the result is whatever
            // the library writes into the buffer.
            MM_AudioGetRingDevice(buf, MAX_NAMESIZE);
            return buf.ToString();
        }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetRingDevice '{0}'", value));
                // The "default" entry appended by the device lists is sent as null. The comparison
                // is exact and case-sensitive, so "Default" is passed through as a device name.
                if(value == "default" ) Media.MM_AudioSetRingDevice(null);
                else Media.MM_AudioSetRingDevice(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetRingDevice"));
            }
        }
    }
    /// <summary>Gets or sets file path to ring signal file</summary>
    static public string RingAudioFile
    {
        get
        {
            StringBuilder buf = new StringBuilder(MAX_NAMESIZE);
            MM_AudioGetRingFile(buf, MAX_NAMESIZE);
            return buf.ToString();
        }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- Set RingFile '{0}'", value));
                // The path is passed unchanged, with no "default" mapping and no check.
                MM_AudioSetRingFile(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned Set RingFile"));
            }
        }
    }
    /// <summary>Gets or sets audio device for speaker</summary>
    static public string SpeakerDevice
    {
        get
        {
            StringBuilder buf = new StringBuilder(MAX_NAMESIZE);
            MM_AudioGetSpeakerDevice(buf, MAX_NAMESIZE);
            return buf.ToString();
        }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- Set SpeakerDevice {0}", value));
                // Maps "default" to null in the same way as RingDevice.
                if(value == "default" ) Media.MM_AudioSetSpeakerDevice(null);
                else Media.MM_AudioSetSpeakerDevice(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned Set SpeakerDevice"));
            }
        }
    }

    /// <summary>Gets or sets audio input device for microphone</summary>
    static public string MicrophoneDevice
    {
        get
        {
            StringBuilder buf = new StringBuilder(MAX_NAMESIZE);
            MM_AudioGetMicrophoneDevice(buf, MAX_NAMESIZE);
            return buf.ToString();
        }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetMicrophoneDevice {0}", value));
                if(value == "default" ) Media.MM_AudioSetMicrophoneDevice(null);
                else Media.MM_AudioSetMicrophoneDevice(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetMicrophoneDevice"));
            }
        }
    }

    /// <summary>Gets or sets ring volume level (percents)</summary>
    static public int RingVolume
    {
        get { return Media.MM_AudioGetRingVolume(); }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetRingVolume {0}", value));
                // No range check happens here; the value reaches the library as given. The other
                // volume setters behave the same way.
                Media.MM_AudioSetRingVolume(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetRingVolume"));
            }
        }
    }

    /// <summary>Gets or sets speaker volume level</summary>
    static public int SpeakerVolume
    {
        get { return Media.MM_AudioGetSpeakerVolume(); }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetSpeakerVolume {0}", value));
                Media.MM_AudioSetSpeakerVolume(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetSpeakerVolume"));
            }
        }
    }

    /// <summary>Gets or sets microphone level</summary>
    static public int MicrophoneVolume
    {
        get { return Media.MM_AudioGetMicrophoneVolume(); }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetMicrophoneVolume {0}", value));
                Media.MM_AudioSetMicrophoneVolume(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetMicrophoneVolume"));
            }
        }
    }

    /// <summary>Gets or sets DirextSound using flag</summary>
    static public bool DirectSound
    {
        get { return Media.MM_AudioGetDirectSoundFlag(); }
        set
        {
            try
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("<- SetDirectSound {0}", value));
                Media.MM_AudioSetDirectSoundFlag(value);
            }
            finally
            {
                LogServer.CommonLog.Write("AUXengine", string.Format("returned SetDirectSound"));
            }
        }
    }

    /// <summary>Starts playing file on speaker</summary>
    static public bool StartPlayFile(string file_path, bool in_cycle)
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("<- StartPlayFile. path={0}, cycle={1}", file_path, in_cycle));
            // The native bool is returned. The finally log runs after that value has been computed
            // and before the caller receives it.
            return Media.MM_AudioStartPlayFile(file_path, in_cycle); 
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("returned StartPlayFile"));
        }
    }

    // Start playing signal
    static public void GenerateSignal(MM_PhoneTones signal)
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("<- GenerateSignal {0}", signal));
            // The enum value crosses to native code as its underlying integer.
            Media.MM_AudioGenerateSignal(signal);  
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("returned GenerateSignal"));
        }
    }

    static public void RegisterStopTestRinging(System.Action invoker)
    {
        // A later call replaces the earlier action, and passing null removes the stop step from
        // StartRinging.
        m_StopTestRingingInvoker = invoker;
    }

    static public void StartRinging()
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", "<- StartRinging");
            if (m_StopTestRingingInvoker != null)
            {
                // The registered action runs before MM_AudioRing. If it throws, ringing does not
                // start, but the finally log still runs.
                m_StopTestRingingInvoker();
            }
            
            Media.MM_AudioRing();
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", "returned StartRinging");
        }
    }

    // Abort all audio streams
    static public void Abort()
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", "<- AudioAbort");
            // Unlike StartRinging, this method runs no registered action first.
            Media.MM_AudioAbort();  
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", "returned AudioAbort");
        }
    }

    /// <summary>All devices set in one call</summary>
    static public void SetAudioDevices(string ringer, string speaker, string microphone, bool direct_sound)
    {
        try
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("<- SetAudioDevices. ring={0}, speak={1}, mic={2}, dx={3}", ringer, speaker, microphone, direct_sound));
            // As in the single-device setters, "default" is passed on as null; other names go
            // to the native library unchanged.
            Media.MM_AudioSetDevices(ringer == "default" ? null : ringer, speaker == "default" ? null : speaker, microphone == "default" ? null : microphone, direct_sound);
        }
        finally
        {
            LogServer.CommonLog.Write("AUXengine", string.Format("returned SetAudioDevices"));
        }
    }

    /// <summary>
    /// Raised only from Q_Event_PlayStopped, which means from an action that the queue handler
    /// runs. CleanupEvents and Destroy remove all subscribers.
    /// </summary>
    static public event Action PlayStopped = null;

} // class Media
} // namespace
