/*
 * Managed point record: a HALChannelId address, a host name string and a channel type. The
 * constructors fill the address parts one by one. An omitted index becomes 0 and an omitted type
 * ChannelType.Undefined, so new PointInfo(id, "host") has Address.Index 0.
 */
using System;

namespace lanvaria.HAL {
    [Serializable]
    public struct PointInfo {
        public HALChannelId Address;
        public string HostName;
        public ChannelType Type;

        public PointInfo(UIntPtr id, string hostname) {
            Address.PointId = id;
            Address.Index = 0;
            HostName = hostname;
            Type = ChannelType.Undefined;
        }

        public PointInfo(UIntPtr id, string hostname, uint index) {
            Address.PointId = id;
            HostName = hostname;
            Address.Index = index;
            Type = ChannelType.Undefined;
        }

        public PointInfo(UIntPtr id, string hostname, uint index, ChannelType type) {
            Address.PointId = id;
            HostName = hostname;
            Address.Index = index;
            Type = type;
        }
    }
}
