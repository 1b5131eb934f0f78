using System.Net;

namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    /// <summary>
    /// Делегат, предоставляющий возможность контролировать входящие соединения
    /// </summary>
    /// <param name="remoteep">Удаленный адрес подключившегося клиента</param>
    /// <returns>Возвращает true, если клиент должен быть отвергнут, и false - если соединение принимается</returns>
    public delegate bool WebConnectionFilter(IPEndPoint remoteep);
}
