/*
 * Wraps a struct laid out like the Win32 SYSTEM_INFO record, with accessors that split or narrow
 * its raw fields.
 */
using System;

namespace lanvaria.Objects
{
	public class SystemInfo
	{
		/// <summary>
		/// Обобщенная информация о системе
		/// </summary>
		public struct SYSTEM_INFO
		{
			public uint dwOemId;
			/// <summary>
			/// Splits the combined OEM id field: a dwOemId of 0x00010009 gives architecture 9 and
			/// reserved 1.
			/// </summary>
			public ushort wProcessorArchitecture { get { return (ushort)(dwOemId & 0xFFFF); } }
			public ushort wReserved { get { return (ushort)(dwOemId >> 16); } }
			public uint dwPageSize;
			IntPtr lpMinimumApplicationAddress;
			IntPtr lpMaximumApplicationAddress;
			UIntPtr activeProcessorMask;
			/// <summary>
			/// Narrows the pointer-sized mask to 32 bits, so any processor bits above the
			/// thirty-second are dropped.
			/// </summary>
			public uint dwActiveProcessorMask { get { return (uint)activeProcessorMask.ToUInt64(); } }
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		}
	}
	
}
