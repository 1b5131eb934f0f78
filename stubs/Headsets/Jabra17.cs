// Stand-in for the Jabra headset SDK wrapper (a device driver): a machine with no Jabra SDK and no
// Jabra device. Initialize finds none, so Headset.Create falls back to the "none" adapter.
using System;

namespace lanvaria.HAL.HeadsetAPI
{
    static class Jabra17
    {
        public static event Action OnHookup;
        public static event Action OnHookdown;
        public static event Action OnHold;
        public static event Action OnUnhold;

        public static bool Initialize(bool useCallControl) { return false; }
        public static void Dispose() { }
        public static void StartRinging() { }
        public static void StopRinging() { }
        public static void HookUp() { }
        public static void HookDown() { }
        public static void Hold() { }
        public static void Unhold() { }
        public static void Mute() { }
        public static void Unmute() { }
        public static bool HasDevice { get { return false; } }
        public static string AudioInput { get { return String.Empty; } }
        public static string AudioOutput { get { return String.Empty; } }
    }
}
