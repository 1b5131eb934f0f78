namespace SevenZip.CommandLineParser
{
    /// <summary>
    /// Possible switch types.
    /// </summary>
    public enum SwitchType
    {
        /// <summary>
        /// Switch kinds are matched by position, so keep the existing order when adding new
        /// members.
        /// </summary>
        Simple,
        PostMinus,
        LimitedPostString,
        UnLimitedPostString,
        PostChar
    }
}
