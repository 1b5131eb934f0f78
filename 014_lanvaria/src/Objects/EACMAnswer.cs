/*
 * Results of a start request: cntStartedSuccessfully is 0, and the failure kinds follow it.
 */
namespace lanvaria.Objects
{
    public enum EACMAnswer
    {
        cntStartedSuccessfully,
        cntUserNotReady,
        cntBusy,
        cntExtLineNotFound,
        cntError,
        cntControlNotReady,
        cntNumberNotFound,
    }
}
