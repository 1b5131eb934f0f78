using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.AccessControl;

namespace lanvaria.Objects.Operations.File
{
    /// <summary>
    /// Wrapper around Kernel32 file calls; the native declarations are private and static, so an
    /// instance holds no state of its own.
    /// </summary>
    public class ApiFileStream
    {
        // Константы
        const uint GENERIC_READ             = 0x80000000;
        /// <summary>
        /// The GENERIC_* values are single access bits meant to be OR-ed into dwDesiredAccess, e.g.
        /// GENERIC_READ | GENERIC_WRITE = 0xC0000000.
        /// </summary>
        const uint GENERIC_WRITE            = 0x40000000;
        const uint GENERIC_EXECUTE          = 0x20000000;
        const uint GENERIC_ALL              = 0x10000000;
        /// <summary>
        /// The creation modes from here to TRUNCATE_EXISTING are separate codes, not flags: pass
        /// exactly one as dwCreationDisposition.
        /// </summary>
        const uint CREATE_NEW               = 1;
        const uint CREATE_ALWAYS            = 2;
        const uint OPEN_EXISTING            = 3;
        const uint OPEN_ALWAYS              = 4;
        const uint TRUNCATE_EXISTING        = 5;
        /// <summary>
        /// This is -1 seen as a 32-bit unsigned value. CreateFile returns an IntPtr, so it has to
        /// be converted before it can be compared with this constant.
        /// </summary>
        const uint INVALID_HANDLE_VALUE     = 0xFFFFFFFF;

        // Открыть файл. Если файл открыть не удалось, возвращает
        // INVALID_HANDLE_VALUE
        [DllImport("Kernel32.dll", EntryPoint="CreateFile", CharSet=CharSet.Unicode)]
        static extern IntPtr CreateFile(
                                        string lpFileName, // имя файла
                                        UInt32 dwDesiredAccess, // режим доступа 
                                        UInt32 dwShareMode, // общий доступ 
                                        IntPtr lpSecurityAttributes, // атрибуты защиты 
                                        UInt32 dwCreationDisposition, // как создавать 
                                        UInt32 dwFlagsAndAttributes, // атрибуты файла 
                                        IntPtr hTemplateFile // ручка файла с атрибутами для копирования 
                                       );

        // Считать из файла. Параметры:
        // hFile        - идентификатор файла, из которого считываются данные
        // lpBuffer     - адрес буфера для данных, считываемых из файла
        // nNumberOfBytesToRead - число байтов считываемых из файла
        // lpNumberOfBytesRead  - указатель на переменную, отображающую число
        //                        реально считанных байтов
        // lpOverlapped - указатель на структуру OVERLAPPED
        [DllImport("Kernel32.dll", EntryPoint = "ReadFile", CharSet = CharSet.Unicode)]
        static extern bool ReadFile(
                                   IntPtr hFile, // хэндл файла 
                                   IntPtr lpBuffer, // адрес буфера для читаемых данных 
                                   UInt32 nNumberOfBytesToRead, // число байт для чтения 
                                   ref UInt32 lpNumberOfBytesRead, // адрес для кол-ва прочитанных байт 
                                   IntPtr lpOverlapped // адрес структуры OVERLAPPED 
                                   );

        // Записать в файл. Параметры:
        // hFile    - идентификатор файла, в который записываются данные
        // lpBuffer - адрес буфера, содержащего данные для записи
        // nNumberOfBytesToWrite - число записываемых байтов
        // lpNumberOfBytesWritten - указатель на переменную, в которую
        //                          записывается число записанных байт
        // lpOverlapped  - указатель на структуру OVERLAPPED
        [DllImport("Kernel32.dll", EntryPoint = "WriteFile", CharSet = CharSet.Unicode)]
        static extern bool WriteFile(
                                    IntPtr hFile, // хэндл файла 
                                    IntPtr lpBuffer, // адрес буфера с данными для записи 
                                    UInt32 nNumberOfBytesToWrite, // количество записываемых байт 
                                    ref UInt32 lpNumberOfBytesWritten, // адрес для количества записанных байт 
                                    IntPtr lpOverlapped // адрес структуры OVERLAPPED 
                                    );

        // Закрыть открытый файл. Параметры:
        // hObject  - идентификатор закрываемого файла
        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Unicode)]
        static extern bool CloseHandle(IntPtr hObject);       

	    /// <summary>
	    /// Does nothing, because all members are static.
	    /// </summary>
	    public ApiFileStream()
	    {
	    }     
    }
}
