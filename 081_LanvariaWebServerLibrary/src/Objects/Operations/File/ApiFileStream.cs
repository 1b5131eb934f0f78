/*
 * Declares uint constants for Win32-style access rights, creation modes and an invalid handle
 * value, all private to this class.
 */
using Microsoft.Win32.SafeHandles;

namespace Lanvaria.WebServerLibrary.Objects.Operations.File{
    public class ApiFileStream {

		private const uint GENERIC_READ      = 0x80000000;
		private const uint GENERIC_WRITE     = 0x40000000;
		private const uint GENERIC_EXECUTE   = 0x20000000;
		private const uint GENERIC_ALL       = 0x10000000;

		private const uint CREATE_NEW        = 1;
		private const uint CREATE_ALWAYS     = 2;
		private const uint OPEN_EXISTING     = 3;
		private const uint OPEN_ALWAYS       = 4;
		private const uint TRUNCATE_EXISTING = 5;

		/// <summary>
		/// All 32 bits set, which equals -1 when read as a signed int.
		/// </summary>
		private const uint INVALID_HANDLE_VALUE = 0xFFFFFFFF;

    }
}
