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

        // The names the system settings (013) give them.
        Group = itSimpleOnly,
        Number = itByNumberOnly,
        Both = itBoth
    }
}
