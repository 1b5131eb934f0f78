/*
 * Operator states are numbered explicitly from 1 to 10, so no member has the value 0 and
 * default(ECCOperatorStateType) has no name.
 */
namespace lanvaria.Objects
{
    public enum ECCOperatorStateType
    {
        PriorHandle = 1,
        WaitingCall = 2,
        BackRing = 3,
        TalkAbonent = 4,
        TalkInside = 5,
        WaitingInside = 6,
        PostHandle = 7,
        TalkOther = 8,
        CCLunch = 9,
        CCReady = 10, // 0x0000000A
    }
}
