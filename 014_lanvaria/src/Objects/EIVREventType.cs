/*
 * IVR events: switch attempts, a stop, IVR stop and start, queue priority, call state, conference
 * and random play.
 */
namespace lanvaria.Objects
{
    public enum EIVREventType
    {
        ivretTrySwitch,
        ivretTrySwitchExt,
        ivretStopSwitch,
        ivretIVRStopped,
        ivretIVRLocalStarted,
        ivretSetQueuePriority,
        ivretSetCallState,
        ivretSetConference,
        ivretPlayRandom,
    }
}
