using System.Net.Sockets;

namespace lanvaria.Tcp
{
	/// <summary>
	/// Создает объект-запрос.
	/// </summary>
	public class CWebRequest : CWebRequestNet
	{
		/// <summary>
		/// Only forwards to the base constructor; this type adds no state.
		/// </summary>
		public CWebRequest()
			: base()
		{
		}
	}
}
