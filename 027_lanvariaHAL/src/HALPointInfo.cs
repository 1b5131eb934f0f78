/*
 * Point record whose host name stays an unmanaged pointer, unlike PointInfo's string.
 */
using System;

namespace lanvaria.HAL
{
    [Serializable]
	public struct HALPointInfo {
		public UInt32  Index;
		public UIntPtr Id;
		public IntPtr  HostName;
		public ChannelType Type;
	};
}
