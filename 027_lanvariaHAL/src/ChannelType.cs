/*
 * Flag bits for a channel: 0x1000 and 0x2000 mark the outer and inner side, and the low bits the
 * channel kind. Named combinations join one of each, such as OuterE1 = 0x1004.
 */
using System;

namespace lanvaria.HAL
{
    [Flags]
    public enum ChannelType {
        Undefined       = 0x0000,
        Outer           = 0x1000,
        Inner           = 0x2000,
        Analog          = 0x0001,
        USB             = 0x0002,  //модемные каналы
        E1              = 0x0004,
        IP              = 0x0008,
        Virtual         = 0x0010,  //обмен данными через память
        E1N             = 0x0020,  //нативный код E1

        InnerAnalog     = Inner | Analog,
        InnerUSB        = Inner | USB,
        InnerIP         = Inner | IP,

        OuterAnalog     = Outer | Analog,       
        OuterIP         = Outer | IP,         
        OuterE1         = Outer | E1,
        /// <summary>
        /// This is Outer with the E1N bit, 0x1020, not the E1 bit.
        /// </summary>
        E1Native        = Outer | E1N,

        InnerVirt       = Inner | Virtual,
        OuterVirt       = Outer | Virtual,

    }
}
