namespace Lanvaria.WebServerLibrary.Objects
{
    using System;

    using Lanvaria.WebServerLibrary.Tcp.Binary;

    /// <summary>
    /// Объект-интерфейс, 
	/// реализующий запись файлов (результатом метода Log_Obtain будет обработанный файл)
    /// </summary>
    public interface ILogObtainer
    {
        /// <summary>
        /// Записывает файл требуемого формата, имитируя стандартные файловые потоки
        /// </summary>
        /// <param name="filepath">Полный путь к файлу</param>
        /// <param name="date">Дата от которой начинается файл (может быть null - дата старта записи)</param>
        /// <param name="tstart">Время от которого обрабатывать файл (может быть null - время не важно)</param>
        /// <param name="tstop">Время до которого обрабатывать файл (может быть null - время не важно)</param>
        /// <param name="filename">Имя файла, возвращаемое в параметре forcefilename команды</param>
        /// <param name="lastwritetime">Время последней модификации файла. То же, что возвращается в параметре date команды.</param>
        /// <param name="byteArray">Массив данных, содержащий обработанный файл</param>
        /// <returns>Размер файла</returns>
		long Log_Obtain(string filepath, DateTime date, DateTime tstart, DateTime tstop, out String filename, out DateTime lastwritetime, out byte[] byteArray);
    }
}
