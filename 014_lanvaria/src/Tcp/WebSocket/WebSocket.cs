namespace lanvaria.Tcp.WebSocket
{
    /// <summary>
    /// Версии WebSocket
    /// </summary>
    public enum EWebSocketProtoVersion
    {
        /// <summary>
        /// Версия v75
        /// </summary>
        v75 = 75,
        /// <summary>
        /// Версия v76
        /// </summary>
        v76 = 76,
        /// <summary>
        /// Версия v7
        /// </summary>
        v7 = 7,
        /// <summary>
        /// Версия v8
        /// </summary>
        v8 = 8,
        /// <summary>
        /// Версия v13 (RFC)
        /// </summary>
        v13rfc = 13
    }
    /// <summary>
    /// Формат передачи данных по WebSocket
    /// </summary>
    public enum EWebSocketFormat
    {
        /// <summary>
        /// Не найден
        /// </summary>
        None,
        /// <summary>
        /// JSON
        /// </summary>
        JSON,
        /// <summary>
        /// XML
        /// </summary>
        XML
    }
}
