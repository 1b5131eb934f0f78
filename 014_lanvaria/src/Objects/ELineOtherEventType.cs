/*
 * Line notifications: playing and recording start and stop, and a successful connection.
 */
namespace lanvaria.Objects
{
    public enum ELineOtherEventType
    {
        loetPlayingStarted,
        loetPlayingStopped,
        loetRecordingStarted,
        loetRecordingStopped,
        loetConnectionSuccessful,
    }
}
