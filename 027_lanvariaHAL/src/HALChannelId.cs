using System;
using System.Runtime.Serialization;

namespace lanvaria.HAL
{
    [Serializable]
    public struct HALChannelId : ISerializable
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
        // The point id travels as UInt64, as HALException stores its host, so a channel id crosses
        // the HALRemote link on runtimes whose UIntPtr cannot be deserialized (Mono).
        private HALChannelId(SerializationInfo info, StreamingContext context)
        {
            this.PointId = new UIntPtr(info.GetUInt64("PointId"));
            this.Index = info.GetUInt32("Index");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PointId", this.PointId.ToUInt64());
            info.AddValue("Index", this.Index);
        }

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
