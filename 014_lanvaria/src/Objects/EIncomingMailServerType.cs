namespace lanvaria.Objects
{
    public enum EIncomingMailServerType
    {
        /// <summary>
        /// The incoming mail protocol.
        /// </summary>
        POP3,
        IMAP,

        // The names the system settings (013) give them.
        pop3 = POP3,
        imap = IMAP
    }
}
