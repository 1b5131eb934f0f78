namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    /// <summary>
    /// Делегат, обрабатывающий событие входящего вэб-запроса
    /// </summary>
    /// <param name="page">Укороченное имя страницы без начального слэша (параметры в случае GET отсекаются)</param>
    /// <param name="pagefull">Полное имя страницы (с параметрами)</param>
    /// <param name="utf8bytes">Полная последовательность, принятая по сети</param>
    /// <param name="content">Содержимое запроса, заключенное между tag(start) и tag(end) в случае POST и остаток от запроса в случае GET</param>
    /// <returns>Созданное содержимое, которое будет отослано удаленному клиенту вэб-запроса</returns>
    public delegate string WebRequestContentInvoker(
        string page, 
        string pagefull,
        byte[] utf8bytes, 
        ref byte[] content);
}
