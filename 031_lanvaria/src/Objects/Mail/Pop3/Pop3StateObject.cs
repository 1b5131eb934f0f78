using System.Net.Sockets;
using System.Text;
using lanvaria.Tcp;

namespace lanvaria.Objects.Mail.Pop3
{
	/// <summary>
	/// Класс, представляющий состояние объекта и буферы чтения/записи данных для сокета.
	/// </summary>
	public class Pop3StateObject
	{
		/// <summary>
        /// Размер буфера чтения в байтах.
		/// </summary>
		public const int BufferSize = 4 * 1024;
		/// <summary>
		/// Сокет для чтения/записи данных.
		/// </summary>
		public ISocketLike workSocket = null;
		/// <summary>
        /// Массив, функционирующий в качестве буфера чтения.
		/// </summary>
		public byte[] buffer = new byte[BufferSize];
		/// <summary>
		/// Объект, представляющий строку чтения из буфера.
		/// </summary>
		public StringBuilder sb = new StringBuilder();
	}
}
