namespace Lanvaria.WebServerLibrary.Tcp.Binary
{
    /// <summary>
    /// Интерфейс объекта, предназначенного обработки события поступления нового tcp соединения
    /// </summary>
    public interface ITcpConnectionHandler
    {
        /// <summary>
        /// Hands a newly accepted binary TCP connection to this handler.
        /// </summary>
        void RegisterConnection(CBinaryTcpConnection conn);
    }
}
