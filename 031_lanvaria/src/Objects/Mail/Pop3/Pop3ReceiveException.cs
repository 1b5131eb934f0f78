using System;

namespace lanvaria.Objects.Mail.Pop3
{
	/// <summary>
	/// Ошибка получения данных от POP3-сервера.
	/// </summary>
	public class Pop3ReceiveException : Exception
	{
		// Строка описания исключения
		private string m_exceptionString;

		#region Constructors

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3ReceiveException</b> 
		/// без описания ошибки.
		/// </summary>
		public Pop3ReceiveException() 
		{
			m_exceptionString = null;
		}

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3ReceiveException</b>
		/// с указанным описанием ошибки.
		/// </summary>
		/// <param name="exceptionString">Строка с описанием ошибки.</param>
		public Pop3ReceiveException(string exceptionString) : base(exceptionString)
		{
			// The text is stored in this field and also passed to the base class, so both
			// Message and ToString return it.
			m_exceptionString = exceptionString;
		}

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3ReceiveException</b> с указанным
		/// сообщением и вложенным исключением, полученным в результате выбрасывания
		/// исключения в другом блоке try/catch.
		/// </summary>
		/// <param name="exceptionString">Строка с описанием ошибки.</param>
		/// <param name="ex">Вложенное исключение.</param>
		public Pop3ReceiveException(string exceptionString, Exception ex) : base(exceptionString, ex)
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Возвращает сообщение об исключении в виде строки.
		/// </summary>
		/// <returns>Сообщение об исключении.</returns>
		public override string ToString()
		{
			// Only the one-argument constructor sets this field; otherwise the base text,
			// including Message and InnerException, is returned.
			return m_exceptionString ?? base.ToString();
		}

		#endregion
	}
}
