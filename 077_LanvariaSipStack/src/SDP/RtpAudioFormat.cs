/*
 * Maps between the audio formats listed on an SDP media line and RtpAudioFormat objects, in both
 * directions. A static constructor fills a table indexed by payload number with default formats,
 * and four of those entries are also exposed as static fields. FromSdpMedia passes each format
 * token of an audio "RTP/AVP" media description to extractRtpFormat. That method reads the
 * matching rtpmap and fmtp attributes, and falls back to the table when no usable rtpmap line
 * exists. ToSdpMedia goes the other way, writing a payload token, an rtpmap attribute and, when
 * parameters are present, an fmtp attribute for each format.
 */
using System;
using System.Collections.Generic;

namespace Lanvaria.SipStack.SDP
{
    /// <summary>
    /// Some well known audio RTP formats.
    /// Eg. PCMU, PCMA, GSM and G729.
    /// </summary>
    public class RtpAudioFormat
    {
        private string m_name = "";
        /// <summary>
        /// A payload of -1 marks a format whose payload has not been filled in; extractRtpFormat
        /// reads this value to tell whether any rtpmap line matched.
        /// </summary>
        private int m_payload = -1;
        /// <summary>
        /// These defaults (8000 clock rate, one channel, no parameters, packet length 20) are what
        /// every table entry and every parsed format starts with unless a setter overrides them.
        /// </summary>
        private int m_clockRate = 8000;
        private int m_channelCount = 1;
        private string m_parameters = "";
        private int m_defaultLength = 20;

        /// <summary>
        /// Each of these four fields refers to the same object as the table slot at its payload
        /// number, so a change made through either one is seen through both.
        /// </summary>
        public static RtpAudioFormat PCMU;
        public static RtpAudioFormat PCMA;
        public static RtpAudioFormat GSM;
        public static RtpAudioFormat G729;

        /// <summary>
        /// Known RTP registered formats.
        /// </summary>
        private static RtpAudioFormat[] m_knownRegisteredFormats = new RtpAudioFormat[35];

        /// <summary>
        /// Fills the 35-slot table so that each entry sits at the index equal to its Payload. Slots
        /// with no entry, such as 1, 2 and 19 onward, stay null, and extractRtpFormat treats them
        /// as unknown payloads. Entries set only the fields that differ from the instance defaults.
        /// </summary>
        static RtpAudioFormat()
        {
            // http://www.iana.org/assignments/rtp-parameters
	        // http://www.rfc-editor.org/rfc/rfc1890.txt

	        PCMU           = new RtpAudioFormat();
	        PCMU.Name      = "PCMU";
	        PCMU.Payload   = 0;
	        m_knownRegisteredFormats[0] = PCMU;

	        GSM            = new RtpAudioFormat();
	        GSM.Name       = "GSM";
	        GSM.Payload    = 3;
	        m_knownRegisteredFormats[3] = GSM;

	        RtpAudioFormat supported      = new RtpAudioFormat();
	        supported.Name                = "G723";
	        supported.Payload             = 4;
            // Payload 4 is the only entry that raises the packet length above the default 20.
            supported.PacketLength        = 30;
	        m_knownRegisteredFormats[4]   = supported;

	        RtpAudioFormat dvi4           = new RtpAudioFormat();
	        dvi4.Name                     = "DVI4";
	        dvi4.Payload                  = 5;
	        m_knownRegisteredFormats[5]   = dvi4;

	        RtpAudioFormat dvi6           = new RtpAudioFormat();
	        dvi6.Name                     = "DVI4";
	        dvi6.Payload                  = 6;
	        dvi6.ClockRate                = 16000;
	        m_knownRegisteredFormats[6]   = dvi6;

	        RtpAudioFormat lpc            = new RtpAudioFormat();
	        lpc.Name                      = "LPC";
	        lpc.Payload                   = 7;
	        m_knownRegisteredFormats[7]   = lpc;

	        PCMA          = new RtpAudioFormat();
	        PCMA.Name     = "PCMA";
	        PCMA.Payload  = 8;
	        m_knownRegisteredFormats[8]   = PCMA;

	        RtpAudioFormat g722           = new RtpAudioFormat();
	        g722.Name                     = "G722";
	        g722.Payload                  = 9;
	        m_knownRegisteredFormats[9]   = g722;

	        RtpAudioFormat l16            = new RtpAudioFormat();
	        // Payload 10 is the only table entry with two channels, so it is the only one whose
	        // rtpmap gets a channel suffix in ToSdpMedia, as in "10 L16/44100/2".
	        l16.ChannelCount              = 2;
	        l16.Name                      = "L16";
	        l16.Payload                   = 10;
	        l16.ClockRate                 = 44100;
	        m_knownRegisteredFormats[10]  = l16;

	        RtpAudioFormat l16Mono        = new RtpAudioFormat();
	        l16Mono.Name                  = "L16";
	        l16Mono.Payload               = 11;
	        l16Mono.ClockRate             = 44100;
	        m_knownRegisteredFormats[11]  = l16Mono;

	        RtpAudioFormat qcelp          = new RtpAudioFormat();
	        qcelp.Name                    = "QCELP";
	        qcelp.Payload                 = 12;
	        m_knownRegisteredFormats[12]  = qcelp;

	        RtpAudioFormat cn             = new RtpAudioFormat();
	        cn.Name                       = "CN";
	        cn.Payload                    = 13;
	        // CN here and MPA below set a packet length of 0 instead of the default 20.
	        cn.PacketLength               = 0;
	        m_knownRegisteredFormats[13]  = cn;

	        RtpAudioFormat mpa            = new RtpAudioFormat();
	        mpa.Name                      = "MPA";
	        mpa.Payload                   = 14;
	        mpa.ClockRate                 = 90000;
	        mpa.PacketLength              = 0;
	        m_knownRegisteredFormats[14]  = mpa;

	        RtpAudioFormat g728           = new RtpAudioFormat();
	        g728.Name                     = "G728";
	        g728.Payload                  = 15;
	        m_knownRegisteredFormats[15]  = g728;

	        RtpAudioFormat dvi4_8         = new RtpAudioFormat();
	        dvi4_8.Name                   = "DVI4";
	        dvi4_8.Payload                = 16;
	        dvi4_8.ClockRate              = 11025;
	        m_knownRegisteredFormats[16]  = dvi4_8;

	        RtpAudioFormat dvi4_11        = new RtpAudioFormat();
	        dvi4_11.Name                  = "DVI4";
	        dvi4_11.Payload               = 17;
	        dvi4_11.ClockRate             = 22050;
	        m_knownRegisteredFormats[17]  = dvi4_11;

	        G729           = new RtpAudioFormat();
	        G729.Name      = "G729";
	        G729.Payload   = 18;
	        m_knownRegisteredFormats[18]  = G729;
        }

        /// <summary>
        /// Creates new instance of <b>RtpAudioFormat</b> from SDP media description.
        /// </summary>
        /// <param name="sdpMedia">SDP media description which to get <b>RtpAudioFormat</b> from.</param>
        public static RtpAudioFormat[] FromSdpMedia(SdpMediaDescription sdpMedia)
        {
            // Matching is exact and case-sensitive, so "rtp/avp" or "Audio" are rejected; rejected
            // or empty input gives an empty array, never null.
            if (sdpMedia == null || sdpMedia.Formats.Count == 0 || sdpMedia.Protocol != "RTP/AVP" || sdpMedia.MediaType != "audio")
            {
                return new RtpAudioFormat[0];
            }

            List<RtpAudioFormat> formats = new List<RtpAudioFormat>();
            // Try to get format from 'a=rtpmap:' and 'a=fmtp' attributes.
            foreach (string fmt in sdpMedia.Formats)
            {
                // Each token is resolved on its own. A token that is not an integer, or that names
                // neither an rtpmap line nor a table entry, yields null and is dropped, so the
                // result can be shorter than Formats while keeping its order.
                RtpAudioFormat format = extractRtpFormat(sdpMedia, fmt);
                if (format != null)
                {
                    formats.Add(format);
                }
            }

            return formats.ToArray();
        }

        /// <summary>
        /// Create SDP media description based on <b>RtpAudioFormat</b>.
        /// </summary>
        public static SdpMediaDescription ToSdpMedia(RtpAudioFormat[] formats)
        {
            // Returns null rather than an empty description when there is nothing to describe.
            if (formats == null || formats.Length == 0)
            {
                return null;
            }

            // Port is not assigned here, so it stays empty until the caller sets it on the
            // returned description.
            SdpMediaDescription media = new SdpMediaDescription();
            media.MediaType = "audio";
            media.Protocol = "RTP/AVP";
            for (int i = 0; i < formats.Length; i++)
            {
                RtpAudioFormat f = formats[i];
                if (f != null)
                {
                    // The same payload text becomes the format token and the prefix of both
                    // attributes, which is how extractRtpFormat pairs them again when parsing.
                    string payload = f.Payload.ToString();
                    media.Formats.Add(payload);

                    // Create 'a=rtpmap' attribute.
                    SdpAttribute attrRtpMap = new SdpAttribute();
                    attrRtpMap.Name = "rtpmap";
                    // For example, PCMU gives "0 PCMU/8000"; the channel count is appended only
                    // when there is more than one channel.
                    attrRtpMap.Value = payload + " " + f.Name + "/" + f.ClockRate.ToString();
                    if (f.ChannelCount > 1)
                    {
                        attrRtpMap.Value += "/" + f.ChannelCount.ToString();
                    }
                    media.Attributes.Add(attrRtpMap);

                    // Creat 'a=fmtp' attribute.
                    if (f.SpecificParameters.Length != 0)
                    {
                        // The fmtp value is the payload followed by the whole parameter string,
                        // matching how extractRtpFormat splits it back at the first space.
                        SdpAttribute attrFmtp = new SdpAttribute();
                        attrFmtp.Name = "fmtp";
                        attrFmtp.Value = payload + " " + f.SpecificParameters;
                        media.Attributes.Add(attrFmtp);
                    }
                }
            }

            return media;
        }

        /// <summary>
        /// Copies <b>fmt</b> to this.
        /// </summary>
        public void CopyFrom(RtpAudioFormat fmt)
        {
            // Copies every field, including payload and packet length; fmt must not be null, since
            // its fields are read without a check.
            m_name = fmt.m_name;
            m_payload = fmt.m_payload;
            m_clockRate = fmt.m_clockRate;
            m_channelCount = fmt.m_channelCount;
            m_parameters = fmt.m_parameters;
            m_defaultLength = fmt.m_defaultLength;
        }

        /// <summary>
        /// Gets or sets name of format.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Gets or sets payload number.
        /// </summary>
        public int Payload
        {
            get { return m_payload; }
            set { m_payload = value; }
        }

        /// <summary>
        /// Gets or sets default RTP clock rate.
        /// </summary>
        public int ClockRate
        {
            get { return m_clockRate; }
            set { m_clockRate = value; }
        }

        /// <summary>
        /// Gets or sets default RTP channel count.
        /// </summary>
        public int ChannelCount
        {
            get { return m_channelCount; }
            set { m_channelCount = value; }
        }

        /// <summary>
        /// Gets or sets RTP format specific parameters.
        /// </summary>
        public string SpecificParameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }

        /// <summary>
        /// Gets or sets default RTP packet length.
        /// </summary>
        public int PacketLength
        {
            get { return m_defaultLength; }
            set { m_defaultLength = value; }
        }

        /// <summary>
        /// Extracts specific RTP format from specified SDP media description.
        /// </summary>
        private static RtpAudioFormat extractRtpFormat(SdpMediaDescription sdpMedia, string fmt)
        {
            // A negative or large number still parses. The table lookup later guards both
            // bounds.
            int payload = 0;
            // The given payload, must be integer.
            if (!Int32.TryParse(fmt, out payload))
            {
                // A non-numeric token produces no format, and FromSdpMedia drops the null.
                return null;
            }

            // Create new format.
            RtpAudioFormat format = new RtpAudioFormat();

            // Search for 'a=' attributes.
            foreach (SdpAttribute attr in sdpMedia.Attributes)
            {
                if (attr.Name == "rtpmap")
                {
                    // An rtpmap value such as "0 PCMU/8000" splits into the payload text and the
                    // encoding description. The payload text is compared with fmt as a string, so
                    // "08" does not match "8".
                    string[] val = attr.Value.Split(new char[] { ' ' },
                                                    StringSplitOptions.RemoveEmptyEntries);
                    if (val.Length >= 2 && val[0] == fmt)
                    {
                        string descr = val[1];
                        // "PCMU/8000" gives a name and clock rate, and "L16/44100/2" adds a
                        // channel count. Fewer than two parts leaves the format untouched, so a
                        // bare "0 PCMU" line counts as no rtpmap at all.
                        val = descr.Split(new char[] { '/' },
                                          StringSplitOptions.RemoveEmptyEntries);
                        if (val.Length >= 2)
                        {
                            // Save payload.
                            format.Payload = payload;
                            // Save name of format.
                            format.Name = val[0];
                            // Try to get clock rate.
                            int tmp = 0;
                            // A clock rate that does not parse keeps the 8000 default.
                            // PacketLength is never read from SDP and stays 20 on this path.
                            if (Int32.TryParse(val[1], out tmp))
                            {
                                format.ClockRate = tmp;
                            }
                            // Get channel count. Default 1 channel.
                            format.ChannelCount = 1;
                            // If several rtpmap lines name the same payload, the last one
                            // processed overwrites the values of the earlier ones.
                            if (val.Length > 2)
                            {
                                tmp = 0;
                                if (Int32.TryParse(val[2], out tmp))
                                {
                                    format.ChannelCount = tmp;
                                }
                            }
                        }
                    }
                }
                else if (attr.Name == "fmtp")
                {
                    string[] val = attr.Value.Split(new char[] { ' ' }, 2,
                                                    StringSplitOptions.RemoveEmptyEntries);
                    // Everything after the payload is kept as the parameter string, including
                    // any spaces inside it.
                    if (val.Length >= 2 && val[0] == fmt)
                    {
                        // Trim drops any whitespace left at either end of the remainder after the
                        // payload.
                        format.SpecificParameters = val[1].Trim();
                    }
                }
            }

            // If no rtpmap attribute found in SDP, create default format by payload.
            if (format.Payload == -1)
            {
                // Payloads outside the table range are treated as unknown.
                if (payload >= 0 && payload < m_knownRegisteredFormats.Length)
                {
                    // Reached only when no rtpmap line set the payload. Example: fmt "8" with no
                    // rtpmap resolves to slot 8, which is PCMA at 8000 Hz, one channel, packet
                    // length 20.
                    RtpAudioFormat defFormat = m_knownRegisteredFormats[payload];
                    // Every non-null slot holds a format whose Payload equals its index, so this
                    // check only rules out empty slots.
                    if (defFormat != null && defFormat.Payload == payload)
                    {
                        // All six fields are overwritten from the table entry, including
                        // SpecificParameters, so any parameters read from an fmtp line are
                        // replaced by the entry's own value.
                        format.ChannelCount       = defFormat.ChannelCount;
                        format.Name               = defFormat.Name;
                        format.SpecificParameters = defFormat.SpecificParameters;
                        format.Payload            = defFormat.Payload;
                        format.ClockRate          = defFormat.ClockRate;
                        format.PacketLength       = defFormat.PacketLength;
                    }
                    else
                    {
                        // Example: fmt "1" parses and is in range, but its slot is empty, so the
                        // token is dropped.
                        return null;
                    }
                }
                else
                {
                    // Example: fmt "96" or "-1" with no rtpmap falls outside 0 to 34 and is
                    // dropped.
                    return null;
                }
            }

            // At this point the payload came either from its rtpmap line or from the table.
            return format;
        }
    }
}
