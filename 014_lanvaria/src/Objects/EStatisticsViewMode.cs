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
    }
}
