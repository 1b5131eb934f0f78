using System.Net;

namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    /// <summary>
    /// Делегат, предоставляющий возможность контролировать входящие соединения
    /// </summary>
    /// <param name="remoteep">Удаленный адрес подключившегося клиента</param>
    /// <returns>Возвращает true, если соединение принимается и false - если клиент должен быть отвергнут</returns>
    public delegate bool WebConnectionFilter(IPEndPoint remoteep);
}
