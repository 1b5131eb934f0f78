using lanvaria.Objects;

namespace lanvaria.Tcp
{
	/// <summary>
	/// Класс веб-запросов
	/// </summary>
	public class CWebRequest : CWebRequestNet
	{
		#region Конструкторы

		/// <summary>
		/// All request behaviour comes from CWebRequestNet; this class adds no members of its own.
		/// </summary>
		public CWebRequest() { }

		#endregion
	}
}
