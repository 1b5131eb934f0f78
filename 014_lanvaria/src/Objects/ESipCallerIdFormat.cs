namespace lanvaria.Objects
{
    /// <summary>
    /// CallerId format for SIP calls
    /// </summary>
    public enum ESipCallerIdFormat
    {
        /// <summary>
        /// LanvaRia username + phone number (or line caption + phone number, if user is not identified)
        /// </summary>
        Full,
        /// <summary>
        /// LanvaRia username only (or line caption, if user is not identified)
        /// </summary>
        UserName,

        // The names the system settings (013) give them.
        Account = UserName
    }
}
