using System.Collections.Specialized;

namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    /// <summary>
    /// Делегат, обрабатывающий событие входящего вэб-запроса
    /// </summary>
    /// <param name="page">Укороченное имя страницы без начального слэша (параметры в случае GET отсекаются)</param>
    /// <param name="pagefull">Полное имя страницы (с параметрами)</param>
    /// <param name="headers">Заголовки, полученные от удаленного клиента</param>
    /// <param name="utf8bytes">Полная последовательность, принятая по сети</param>
    /// <param name="content">Содержимое запроса, заключенное между tag(start) и tag(end) в случае POST и остаток от запроса в случае GET</param>
    /// <param name="outheaders">Заголовки, которые должны быть дополнительно отосланы удаленному клиенту, каждый заголовок завершается пустой строкой через запятую</param>
    /// <returns>Созданное содержимое, которое будет отослано удаленному клиенту</returns>
    public delegate string WebRequestContentHeadersInvoker(
        string page,
        string pagefull, 
        StringCollection headers, 
        byte[] utf8bytes,    
        ref byte[] content, 
        ref StringCollection outheaders);
}
