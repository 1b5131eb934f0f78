namespace lanvaria.Objects
{
    /// <summary>
    /// Режим формирования INVITE сообщения - по логину из настроек трубки или прямой набор номера
    /// </summary>
    public enum ESipStreamDialMode
    {
        /// <summary>
        /// Account is 0.
        /// </summary>
        Account,
        DirectNumber,
    }
}
