using System;

namespace lanvaria.HAL
{
    [Serializable]
    public struct HALChannelId
    {
        public UIntPtr PointId;
        public UInt32 Index;
        /// <summary>
        /// A channel is identified by the pair of point handle and index within that point.
        /// </summary>
        public HALChannelId(UIntPtr handle, UInt32 index) 
        {
            this.PointId = handle;
            this.Index = index;
        }

        /// <summary>
        /// Compares both parts; two channels on the same point differ only by Index.
        /// </summary>
        public bool IsEqual(HALChannelId channel) 
        { 
            return this.PointId == channel.PointId && this.Index == channel.Index; 
        }

        /// <summary>
        /// Example: handle 5 and index 2 give "Channel # 5:2".
        /// </summary>
        public override string ToString()
        {
            return "Channel # " + PointId.ToString() + ":" + Index.ToString();
        }
    }

}
