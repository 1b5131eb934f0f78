namespace WebClientPlugin
{
    /// <summary>
    /// Log type numbers that QueryToServer.Log sends to the host (0 errors, 2 important events).
    /// </summary>
    internal static class LogLevel
    {
        public const int Important = 2;
    }
}
