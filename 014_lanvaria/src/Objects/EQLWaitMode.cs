namespace lanvaria.Objects
{
    /// <summary>
    /// Ожидать конкретную, указанную в строке подключения, трубку;<br></br>
    /// найденную готовую трубку на любой очереди.
    /// </summary>
    public enum EQLWaitMode
    {
        /// <summary>
        /// QueueRestricted and FoundReady match the two modes in the summary above; Everytime is a
        /// third.
        /// </summary>
        QueueRestricted,
        FoundReady,
        Everytime,

        // The names the system settings (013) give them.
        deny = QueueRestricted,
        available = FoundReady,
        everytime = Everytime
    }
}
