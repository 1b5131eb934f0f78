using System;
using System.Runtime.InteropServices;

namespace lanvaria.Classes
{
	/// <summary>
	/// Windows API imports of the base library: events and waits (ApiEvent), disk identity
	/// (HddSerial) and working-set trimming (Memory).
	/// </summary>
	public partial class API
	{
		public const uint GENERIC_READ = 0x80000000;
		public const uint FILE_SHARE_READ = 0x00000001;
		public const uint FILE_SHARE_WRITE = 0x00000002;
		public const uint OPEN_EXISTING = 3;
		public const int INVALID_HANDLE_VALUE = -1;

		public const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
		public const uint IOCTL_DISK_GET_DRIVE_LAYOUT = 0x0007400C;
		public const uint IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;

		public enum STORAGE_PROPERTY_ID
		{
			StorageDeviceProperty = 0,
			StorageAdapterProperty = 1,
		}

		public enum STORAGE_QUERY_TYPE
		{
			PropertyStandardQuery = 0,
			PropertyExistsQuery = 1,
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct STORAGE_PROPERTY_QUERY
		{
			public STORAGE_PROPERTY_ID PropertyId;
			public STORAGE_QUERY_TYPE QueryType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
			public byte[] AdditionalParameters;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct STORAGE_DEVICE_DESCRIPTOR
		{
			public uint Version;
			public uint Size;
			public byte DeviceType;
			public byte DeviceTypeModifier;
			[MarshalAs(UnmanagedType.U1)]
			public bool RemovableMedia;
			[MarshalAs(UnmanagedType.U1)]
			public bool CommandQueueing;
			public uint VendorIdOffset;
			public uint ProductIdOffset;
			public uint ProductRevisionOffset;
			public uint SerialNumberOffset;
			public uint BusType;
			public uint RawPropertiesLength;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct DRIVE_LAYOUT_INFORMATION
		{
			public int PartitionCount;
			public int Signature;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PARTITION_INFORMATION
		{
			public long StartingOffset;
			public long PartitionLength;
			public int HiddenSectors;
			public int PartitionNumber;
			public byte PartitionType;
			public byte BootIndicator;
			public byte RecognizedPartition;
			public byte RewritePartition;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct DISK_EXTENT
		{
			public int DiskNumber;
			public long StartingOffset;
			public long ExtentLength;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ResetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForMultipleObjectsEx(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds, bool bAlertable);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern uint MsgWaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles, uint dwMilliseconds, uint dwWakeMask, uint dwFlags);

		[DllImport("psapi.dll")]
		public static extern bool EmptyWorkingSet(IntPtr hProcess);
	}
}
