using System;
using System.Collections;
using lanvaria.Objects;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Состояние асинхронного запроса к серверу активаций: что отправить, через какое
	/// соединение, и что получено в ответ.
	/// </summary>
	public class AAsyncStateObject
	{
		/// <summary>
		/// Поля запроса (ключ - значение)
		/// </summary>
		public Hashtable Query = new Hashtable();
		public AInetConnection Connection;
		public CAServerConnectInfo Result;
		/// <summary>
		/// Исключение, прервавшее запрос
		/// </summary>
		public Exception Error;
	}
}
