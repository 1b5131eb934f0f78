/*
 * Holds one media format as plain values: media type, name, RTP payload type, clock rate, channel
 * count, two parameter strings and a packet length. Streams receive it through SetOutMediaFormat
 * and SetInMediaFormats, and Copy and Clear let one instance be refilled instead of replaced.
 */
namespace Lanvaria.MediaEngine
{
    public class StreamMediaFormat
    {
        public enum EMediaType
        {
            Audio = 0,
            Video,
            Rfc2833
        }


        /// <summary>
        /// A null source leaves this object unchanged. Every field except the packet length is
        /// copied, so PacketLength keeps its own value.
        /// </summary>
        public void Copy(StreamMediaFormat fmt)
        {
            if (fmt==null)
            {
                return;
            }
            m_MediaType = fmt.m_MediaType;
            m_Name = fmt.m_Name;
            m_PayloadType = fmt.m_PayloadType;
            m_ClockRate = fmt.m_ClockRate;
            m_Channels = fmt.m_Channels;
            m_EncodingParams = fmt.m_EncodingParams;
            m_SpecificParams = fmt.m_SpecificParams;
        }

        /// <summary>
        /// Resets each field to its initial value except the packet length, which keeps its current
        /// value.
        /// </summary>
        public void Clear()
        {
            m_MediaType = EMediaType.Audio;
            m_Name = "";
            m_PayloadType = 0;
            m_ClockRate = 0;
            m_Channels = 0;
            m_EncodingParams = "";
            m_SpecificParams = "";
        }
        //---------------------------------------------------------------------
        // data
        public EMediaType MediaType
        {
            get { return m_MediaType; }
            set { m_MediaType=value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name=value; }
        }

        public int PayloadType
        {
            get { return m_PayloadType; }
            set { m_PayloadType=value; }
        }

        public int ClockRate
        {
            get { return m_ClockRate; }
            set { m_ClockRate=value; }
        }

        public int Channels
        {
            get { return m_Channels; }
            set { m_Channels=value; }
        }

        public string SpecificParams
        {
            get { return m_SpecificParams; }
            set { m_SpecificParams=value; }
        }

        public string EncodingParams
        {
            get { return m_EncodingParams; }
            set { m_EncodingParams=value; }
        }

        /// <summary>
        /// Backed by m_DefaultPacketLength, which neither Copy nor Clear touches.
        /// </summary>
        public int PacketLength
        {
            get { return m_DefaultPacketLength; }
            set { m_DefaultPacketLength=value; }
        }
        //---------------------------------------------------------------------
        // data
        private EMediaType m_MediaType = EMediaType.Audio;
		private string m_Name = string.Empty;
        
        private int m_PayloadType = 0;

        private int m_ClockRate = 0;
		private int m_Channels = 0;
        private string m_SpecificParams = string.Empty;	
		private string m_EncodingParams = string.Empty;
        
        private int m_DefaultPacketLength = 0;
    }
}
