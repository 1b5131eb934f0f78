using System;

namespace lanvaria.Objects.Mail.Pop3
{
	/// <summary>
	/// Ошибка передачи данных к POP3-серверу.
	/// </summary>
	public class Pop3SendException : Exception
	{
		// Строка описания исключения
		private string m_exceptionString;

		#region Constructors

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3SendException</b> 
		/// без описания ошибки.
		/// </summary>
		public Pop3SendException() 
		{
			m_exceptionString = null;
		}

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3SendException</b>
		/// с указанным описанием ошибки.
		/// </summary>
		/// <param name="exceptionString">Строка с описанием ошибки.</param>
		public Pop3SendException(string exceptionString) : base(exceptionString)
		{
			// The text goes into this field and to the base class, so Message and ToString
			// both return it.
			m_exceptionString = exceptionString;
		}

		/// <summary>
		/// Создает новый экземпляр класса <b>Pop3SendException</b> с указанным
		/// сообщением и вложенным исключением, полученным в результате выбрасывания
		/// исключения в другом блоке try/catch.
		/// </summary>
		/// <param name="exceptionString">Строка с описанием ошибки.</param>
		/// <param name="ex">Вложенное исключение.</param>
		public Pop3SendException(string exceptionString, Exception ex) : base(exceptionString, ex)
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
			// Falls back to the base text after the parameterless or two-argument constructor,
			// since only the one-argument constructor sets this field.
			return m_exceptionString ?? base.ToString();
		}

		#endregion		
	}
}
