namespace lanvaria.Objects
{
    public enum EInnerPhAddress
    {
        /// <summary>
        /// The kind of inner phone address.
        /// </summary>
        ipaUser,
        ipaLine,
        ipaNumber,
        ipaStream,
        ipaExternal,
    }
}
