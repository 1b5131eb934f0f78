namespace lanvaria.Objects
{
    public enum EStateObject
    {
        /// <summary>
        /// The kind of object whose state is reported.
        /// </summary>
        soClient,
        soUser,
        soLine,
    }
}
