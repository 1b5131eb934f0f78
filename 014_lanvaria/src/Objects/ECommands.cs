namespace lanvaria.Objects
{
    /// <summary>
    /// Команды клиенту
    /// </summary>
    public enum ECommands
    {
        /// <summary>
        /// Command kinds sent to the client.
        /// </summary>
        cTakeFromTalking,
        cInviteToConf,
    }
}
