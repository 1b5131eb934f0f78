namespace lanvaria.Objects
{
    public enum EStatisticsViewValue
    {
        /// <summary>
        /// Counts come first, then the time values.
        /// </summary>
        svvCallCount,
        svvCallServiced,
        svvCallMissed,
        svvCallFlashed,
        svvSupervisorAidQuery,
        svvLunchTime,
        svvPostcallTime,
        svvTotalTime,
        svvAvgTime,
        svvBusiness,
    }
}
