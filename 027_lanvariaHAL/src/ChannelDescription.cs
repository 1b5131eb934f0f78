/*
 * Serializable pairing of a channel address with its channel type.
 */
using System;

namespace lanvaria.HAL
{
    [Serializable]
    public struct ChannelDescription {
        public HALChannelId Address;
        public ChannelType  Type; 
    }
}
