namespace lanvaria.Objects
{
    public enum EInterceptionType
    {
        /// <summary>
        /// The interception mode.
        /// </summary>
        itSimpleOnly,
        itByNumberOnly,
        itBoth,
    }
}
