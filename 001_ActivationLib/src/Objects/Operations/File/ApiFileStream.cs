using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ActivationLib.Objects.Operations.File
{

    /// <summary>
    /// Win32 file API declarations.
    /// </summary>
    internal class ApiFileStream
    {
        #region consts

        // dwDesiredAccess
        const UInt32 GENERIC_READ               = 0x80000000;
        /// <summary>
        /// Access rights are bit flags and may be combined with OR.
        /// </summary>
        const UInt32 GENERIC_WRITE              = 0x40000000;
        const UInt32 GENERIC_EXECUTE            = 0x20000000;
        const UInt32 GENERIC_ALL                = 0x10000000;

        // dwCreationDisposition
        const UInt32 CREATE_NEW                 = 1;
        /// <summary>
        /// Creation dispositions are single values, not flags, so only one is passed.
        /// </summary>
        const UInt32 CREATE_ALWAYS              = 2;
        const UInt32 OPEN_EXISTING              = 3;
        const UInt32 OPEN_ALWAYS                = 4;
        const UInt32 TRUNCATE_EXISTING          = 5;

        const uint INVALID_HANDLE_VALUE = 0xFFFFFFFF;

        /// <summary>
        /// CharSet.Unicode binds to the wide-character CreateFileW. The returned handle is a raw
        /// IntPtr and must be released with CloseHandle.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateFile(
              string lpFileName,                    // file name
              uint dwDesiredAccess,                 // access mode
              uint dwShareMode,                     // share mode
              IntPtr lpSecurityAttributes,          // SD
              uint dwCreationDisposition,           // how to create
              uint dwFlagsAndAttributes,            // file attributes
              IntPtr hTemplateFile                  // handle to template file
              );

        /// <summary>
        /// lpBuffer must point to unmanaged or pinned memory at least nNumberOfBytesToRead bytes
        /// long. Passing IntPtr.Zero as lpOverlapped makes the read synchronous.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
        extern static bool ReadFile(        
              IntPtr hFile,                 // handle to file
              IntPtr lpBuffer,              // data buffer
              uint nNumberOfBytesToRead,    // number of bytes to read
              ref uint lpNumberOfBytesRead, // number of bytes read
              IntPtr lpOverlapped           // overlapped buffer
              );

        /// <summary>
        /// lpBuffer must hold nNumberOfBytesToWrite bytes. The call returns false on failure.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
        extern static bool WriteFile(        
              IntPtr hFile,                 // handle to file
              IntPtr lpBuffer,              // data buffer
              uint nNumberOfBytesToWrite,   // number of bytes to write
              ref uint lpNumberOfBytesWritten, // number of bytes written
              IntPtr lpOverlapped           // overlapped buffer
            );

        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
        extern static bool CloseHandle(
              IntPtr hObject    // handle to object
            );
        #endregion
     
	}
}
