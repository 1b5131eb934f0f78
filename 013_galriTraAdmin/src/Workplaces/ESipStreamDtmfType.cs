/*
 * Three DTMF modes with default values 0, 1 and 2, RFC2833 first.
 */
namespace galriTra.Admin.Workplaces
{
    public enum ESipStreamDtmfType
    {
        RFC2833,
        SipInfo,
        InBandAudio
    }
}
