namespace Lanvaria.WebServerLibrary.Tcp.Binary
{
    /// <summary>
    /// Результат чтения сообщения
    /// </summary>
    public enum EReadResult
    {
        /// <summary>
        /// None means no decision has been made about the read loop.
        /// </summary>
        None,
        /// <summary>
        /// Прервать циклическое чтение
        /// </summary>
        Break,
        /// <summary>
        /// Продолжить циклическое чтение
        /// </summary>
        Continue,
        /// <summary>
        /// Завершить чтение сообщения
        /// </summary>
        Return
    }
}
