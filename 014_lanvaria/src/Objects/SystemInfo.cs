/*
 * Declares a sequential-layout struct that mirrors the Win32 SYSTEM_INFO record, with read-only
 * properties that split or narrow packed fields.
 */
using System;
using System.Runtime.InteropServices;

namespace lanvaria.Objects
{
	public class SystemInfo
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEM_INFO
		{
			/// <summary>
			/// Packs two 16-bit values: the architecture in the low half and the reserved value in
			/// the high half, read back by the two properties below.
			/// </summary>
			public uint dwOemId;
			public ushort wProcessorArchitecture { get { return (ushort)(dwOemId & 0xFFFF); } }
			public ushort wReserved { get { return (ushort)(dwOemId >> 16); } }
			public uint dwPageSize;
			private IntPtr lpMinimumApplicationAddress;
			private IntPtr lpMaximumApplicationAddress;
			private UIntPtr activeProcessorMask;
			public uint dwActiveProcessorMask { get { return (uint)activeProcessorMask.ToUInt64(); } }
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		}
    }
}
