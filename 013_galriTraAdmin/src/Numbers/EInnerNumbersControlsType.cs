namespace galriTra.Admin.Numbers
{
    /// <summary>
    /// AllNumbers is 0, so an unset field of this type means AllNumbers.
    /// </summary>
    public enum EInnerNumbersControlsType
    {
        AllNumbers,
        UserOnly,
        /// <summary>The name the numbers list gives AllNumbers.</summary>
        All = AllNumbers
    }
}
