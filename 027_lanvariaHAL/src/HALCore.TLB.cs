/*
 * Fixed-value enums for mix modes and mix codecs. Every value is explicit, so reordering members
 * leaves the numbers unchanged.
 */
namespace lanvaria.HAL
{
    public enum HALMixMode {
        MIX_RTP_ASHEAR = 0,
        MIX_RTP_TIMESTAMP = 1,
        MIX_MODE_STEREO = 2
    };


    public enum HALMixCodec {
        MIX_CODEC_GSM610 = 0,
        MIX_CODEC_PCMA = 1,
        MIX_CODEC_PCMU = 2,
        MIX_CODEC_PCM = 3,
        MIX_CODEC_MP3_8KB = 4,
        MIX_CODEC_MP3_16KB = 5,
        MIX_CODEC_MP3_24KB = 6,
        MIX_CODEC_MP3_32KB = 7,
        MIX_CODEC_MP3_48KB = 8,
        MIX_CODEC_MP3_64KB = 9,
        MIX_CODEC_MP3_128KB = 10
    };

}
