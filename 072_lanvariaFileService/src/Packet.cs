/*
 * Defines the shared vocabulary for data packets: the packet format and numeric operation codes,
 * grouped into setup, file, directory and other operations.
 */
using System.Security.Cryptography;

namespace lanvaria.FileService
{
    /// <summary>
    /// Описывает формат пакетов обмена данными
    /// </summary>
    public enum EPacketMode
    {
        /// <summary>
        /// JSON is zero, so a default EPacketMode value is JSON.
        /// </summary>
        JSON = 0,
        RAW = 1
    }

    /// <summary>
    /// Тип операций
    /// </summary>
    public enum EOperation
    {
        /// <summary>
        /// None is zero, so a default EOperation value means no operation.
        /// </summary>
        None = 0x0000,

        Init = 0x000B,
        SetDirType = 0x000C,

        // работа с файлами
        FileCreateNew = 0x0065,
        FileOpenAppend = 0x0066,
        FileOpenRW = 0x0067,
        FileOpenR = 0x0068,
        FileClose = 0x0069,
        FileWrite = 0x006F,
        FileWriteAt = 0x0070,
        FileDelete = 0x0079,
        FileRename = 0x007A,
        FileCopy = 0x007B,
        FileChangePos = 0x0083,
        FileCheckExists = 0x008E,
        /// <summary>
        /// FileGetSize (0x8D) is declared after FileCheckExists (0x8E), so declaration order is not
        /// numeric order and only the explicit values identify an operation.
        /// </summary>
        FileGetSize = 0x008D,
        FileGetData = 0x008F,
        FileGetLWTime = 0x0090,
        FileGetCreationTime = 0x0091,
        FileSetAttribs = 0x0097,
        FileGetAttribs = 0x0098,

        // работа с директориями
        DirectoryCheckExists = 0x00A1,
        /// <summary>
        /// Directory codes run from 0xA1 to 0xAA, that is 161 to 170.
        /// </summary>
        DirectoryGetFileCount = 0x00A2,
        DirectoryGetDirCount = 0x00A3,
        DirectoryGetFiles = 0x00A4,
        DirectoryGetDirs = 0x00A5,
        DirectoryDelete = 0x00A6,
        DirectoryRename = 0x00A7,
        DirectoryCopy = 0x00A8,
        DirectoryGetCreationTime = 0x00A9,
        DirectoryCreate = 0x00AA,

        RecordMix = 0x00C9,
        LogObtain = 0x012d
    }
}
