/*
 * Rule message kinds: not respond, busy, queue, number absent and all off.
 */
namespace lanvaria.Objects
{
    public enum ERuleMessage
    {
        rmNotRespond,
        rmBusy,
        rmQueue,
        rmNumberAbsent,
        rmNumberAllOff,
    }
}
