/*
 * Line event kinds: simple action, DTMF, abort and other.
 */
namespace lanvaria.Objects
{
    public enum ELineEventType
    {
        letSimpleAction,
        letDTMF,
        letABORT,
        letOTHER,
    }
}
