namespace lanvaria.Objects
{
    public enum EOperatorReaction
    {
        /// <summary>
        /// The values start at 1.
        /// </summary>
        orSkip = 1,
        orStop = 2,
        orOk = 3,
        orNext = 4,
        orDetails = 5,
        orNeedLater = 6,
        orSuccess = 7,
        orPrevious = 8,
        orDelete = 9,

        Next = orNext,
        Prev = orPrevious,
        Stop = orStop,
        // The web form card's (020) names of its buttons: next, back, stop.
        Dial = orNext,
        ApplyAnswerButton = orPrevious,
        StopButton = orStop,
    }
}
