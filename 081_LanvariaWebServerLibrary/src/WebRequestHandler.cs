using lanvaria.Tcp.WSEngine;

namespace Lanvaria.WebServerLibrary
{
    /// <summary>
    /// Делегат, формирующий ответ на вэб-запрос к зарегистрированной странице
    /// </summary>
    public delegate string WebRequestHandler(WebRequestParam param);
}
