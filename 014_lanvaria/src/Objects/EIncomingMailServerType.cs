namespace lanvaria.Objects
{
    public enum EIncomingMailServerType
    {
        /// <summary>
        /// The incoming mail protocol.
        /// </summary>
        POP3,
        IMAP,
    }
}
