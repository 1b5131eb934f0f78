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
    }
}
