namespace lanvaria.Objects
{
    public enum ESipStreamLineType
    {
        /// <summary>
        /// External is 0.
        /// </summary>
        External,
        Internal,
        Phone,
        // The names the office network map (013 Workplaces, 049) gives the kinds of streams.
        Incoming = External,
        In = External,
        Lines = 10,
        Simulator = 11,
    }
}
