/*
 * Statistic values 0 to 9 in declared order, followed by alias names that reuse the same numbers.
 */
namespace lanvaria.Objects
{
    public enum EStatisticsViewValue
    {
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

        // The names the statistics screens also use, each the value it names or means.
        TotalCallCount = svvCallCount, TotalAmount = svvCallCount,
        /// <summary>
        /// Enum.GetValues returns one entry per name, so these aliases show up as duplicate values;
        /// apply Distinct when listing the values.
        /// </summary>
        HandledCount = svvCallServiced, MissedAmount = svvCallMissed, TransferCount = svvCallFlashed,
        SupervisorHelpCount = svvSupervisorAidQuery, LunchTime = svvLunchTime, PostTime = svvPostcallTime,
        CommonLength = svvTotalTime, CommonDuration = svvTotalTime,
        AverageLength = svvAvgTime, AvgDuration = svvAvgTime,
        LinesUsingStatistics = svvBusiness, LoadLevel = svvBusiness,
    }
}
