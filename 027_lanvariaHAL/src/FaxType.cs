/*
 * Fax enums and a capability record: FaxError codes, which FaxActionHandler reports with a channel
 * event; FaxType flags, where format bits 0x01 and 0x02 combine with file bits 0x100 and 0x200
 * (TIFF | MultipleFiles = 0x202); page size and resolution in FaxCapabilities; and file play
 * modes.
 */
using System;

namespace lanvaria.HAL
{
    public enum FaxError
    { 
        NoError         = 0,
        Aborted         = 1,
        TransmitFinished= 0x11,
        TransmitError   = 0x12,
        ReceiveFinished = 0x21,
        ReceiveError    = 0x22,
        SystemError     = 0xFF01,
        DriverError     = 0xFF02,
        DeviceIoError   = 0xFF03,
        MemoryFault     = 0xFF04,
        AlreadyStarted  = 0xFF05,
        FileError       = 0xFF08,
        NoFaxPages      = 0xFF09,
        TooManyLines    = 0xFF0A,
        VersionFault    = 0xFF0B,
        DriverVersionFault = 0xFF0C,
        FileCorrupt     = 0xFF0D,
        MustBeRun       = 0xFF0E,
        UncorrectVersion= 0xFF0F
    }

    [Flags]
    public enum FaxType 
    { 
        None            = 0x00,
        BMP             = 0x01,
        TIFF            = 0x02,
        SingleFile      = 0x100,
        MultipleFiles   = 0x200
    }

    [Serializable]
    public struct FaxCapabilities 
    {
        public FaxType Format;
        public UInt16  PageWidth;
        public UInt16  PageHeight;
        public UInt16  wPixPerInchX;
        public UInt16  wPixPerInchY;
    }

    /// <summary>
    /// There is no [Flags] attribute, yet the values are distinct bits. Default equals Signal,
    /// 0x02, so ToString on Default gives "Signal".
    /// </summary>
    public enum FilePlayMode  { 
        NoSignal=0x00, 
        Loop   =0x01, 
        Signal =0x02, 
        Syncro =0x04, 
        Random =0x08, 
        Default=Signal
    };

}
