namespace lanvaria.Objects
{
    public enum EStatisticsViewMode
    {
        /// <summary>
        /// The grouping for statistics.
        /// </summary>
        svmByDay,
        svmByHour,
        svmByOperator,
        svmByLine,
        svmByNumber,
        svmByWeekDay,

        // The names the statistics screens also use, each the grouping it names or means.
        ByDay = svmByDay, ByDates = svmByDay,
        ByHour = svmByHour, ByHours = svmByHour,
        ByOperator = svmByOperator, ByUsers = svmByOperator, operators_day = svmByOperator,
        ByLine = svmByLine, ByNumbers = svmByLine, pbxnumbers_day = svmByLine,
        ByNumber = svmByNumber, ByInnerNumbers = svmByNumber,
        ByWeekDay = svmByWeekDay, ByWeeks = svmByWeekDay,
    }
}
