namespace Lanvaria.WebServerLibrary.Tcp.WSEngine
{
    /// <summary>
    /// Делегат, обрабатывающий событие входящего вэб-запроса
    /// </summary>
    /// <param name="page">Укороченное имя страницы (без параметров в случае GET)</param>
    /// <param name="pagefull">Полное имя страницы</param>
    /// <param name="utf8bytes">Полное содержимое запроса (включая заголовки)</param>
    /// <returns>Содержимое, которое будет отослано удаленному клиенту вэб-запроса</returns>
    public delegate string WebRequestInvoker(string page, string pagefull, byte[] utf8bytes);
}
