namespace lanvaria.Objects
{
    public enum ETalkLogicPerformanceType
    {
        /// <summary>
        /// staying in talk logic after final state
        /// </summary>
        tlptDisconnectStop,
        /// <summary>
        /// complete script anyway after disconnect
        /// </summary>
        tlptDisconnectLastCard,
        /// <summary>
        /// next script is loaded and passes
        /// </summary>
        tlptDisconnectFullScript,

        // The names the system settings (013) give them.
        eNoPerformance = tlptDisconnectStop,
        ePerformOneCard = tlptDisconnectLastCard,
        ePerformCardSeries = tlptDisconnectFullScript
    }
}
