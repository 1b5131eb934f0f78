/*
 * Identifies a channel by a native handle plus an index; two addresses match only when both parts
 * are equal.
 */
using System;

namespace lanvaria.HAL
{
	[Serializable]
	public struct ChannelFullAddress
	{
		public System.IntPtr PointId;
		public uint Index;

		public ChannelFullAddress(System.IntPtr handle, uint index)
		{
			PointId = handle;
			Index = index;
		}

		public bool IsEqual(ChannelFullAddress channel)
		{
			return PointId == channel.PointId && Index == channel.Index;
		}

		public override string ToString()
		{
			// The handle prints in decimal, so handle 16 with index 3 gives "Channel # 16:3".
			return "Channel # " + PointId + ':' + Index;
		}
	}
}
