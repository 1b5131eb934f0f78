/*
 * Queue events: a sound change, a play position, and four answer outcomes.
 */
namespace lanvaria.Objects
{
    public enum ESelfQueueEventType
    {
        sqetChangeSound,
        sqetPlayPosition,
        sqetAnswerHookUp,
        sqetAnswerNotRespond,
        sqetAnswerQueueTimeout,
        sqetAnswerBusy,
    }
}
