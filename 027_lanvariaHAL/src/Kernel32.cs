/*
 * Imports GetTickCount, whose uint millisecond count wraps after about 49.7 days.
 */
using System.Runtime.InteropServices;

namespace lanvaria.HAL {
    class Kernel32 {
        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern uint GetTickCount();
    }//class Kernel32
}
