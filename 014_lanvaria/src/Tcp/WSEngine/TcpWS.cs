using System;
using System.Net;
using System.Collections.Specialized;

namespace lanvaria.Tcp.WSEngine
{
    #region Обработчики событий HTTP-сервера
    /// <summary>
    /// Обработчик запроса
    /// </summary>
    /// <param name="page">Запрашиваемый полный путь</param>
    /// <param name="pagefull">Запрашиваемый URL</param>
    /// <returns>Возникла ошибка</returns>
    public delegate String WebRequestInvoker(string page, string pagefull, byte[] utf8bytes);

    /// <summary>
    /// Обработчик запроса
    /// </summary>
    /// <param name="page">Запрашиваемый полный путь</param>
    /// <param name="pagefull">Запрашиваемый URL</param>
    /// <returns>Возникла ошибка</returns>
    public delegate String WebRequestContentInvoker(string page, string pagefull, byte[] utf8bytes, ref byte[] content);

    /// <summary>
    /// Обработчик запроса
    /// </summary>
    /// <param name="page">Запрашиваемый полный путь</param>
    /// <param name="pagefull">Запрашиваемый URL</param>
    /// <returns>Возникла ошибка</returns>
    /// <param name="content">Данные, следующие за заголовком, если применимо</param>
    /// <param name="outheaders">Массив исходящих заголовков</param>
    public delegate String WebRequestContentHeadersInvoker(string page, string pagefull, StringCollection headers, byte[] utf8bytes, ref byte[] content, ref StringCollection outheaders);

    /// <summary>
    /// Обработчик запроса
    /// </summary>
    /// <param name="param">Параметры запроса</param>
    /// <returns>Возникла ошибка</returns>
    public delegate String WebRequestMultiInvoker(WebRequestParam param);

    /// <summary>
    /// Разрешить подключение
    /// </summary>
    /// <param name="remoteep">Сетевые параметры пользователя</param>
    public delegate bool WebConnectionFilter(IPEndPoint remoteep);
    #endregion
}
