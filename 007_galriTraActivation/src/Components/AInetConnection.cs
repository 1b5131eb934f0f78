using System.Collections;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Способ выхода в интернет, выбираемый на странице L06_AutoConnectionMode
	/// </summary>
	public enum EInetProxyType
	{
		NoProxy = 0,
		Http = 1,
		Socks5 = 2
	}

	/// <summary>
	/// Настройки подключения к серверу активаций (прокси)
	/// </summary>
	public class AInetConnection
	{
		public EInetProxyType ProxyMode = EInetProxyType.NoProxy;
		public string ProxyAddress = "";
		public int ProxyPort = 3128;
		public bool ProxyUseAuth = false;
		public string ProxyLogin = "";
		public string ProxyPassword = "";

		/// <summary>
		/// Режим прокси в кодах EAProxyMode (они же коды режима соединения lanvaria.Tcp)
		/// </summary>
		public EAProxyMode GetProxyMode()
		{
			switch (ProxyMode)
			{
				case EInetProxyType.Http:
					return ProxyUseAuth ? EAProxyMode.UseHttpBaseAuth : EAProxyMode.UseHttp;
				case EInetProxyType.Socks5:
					return ProxyUseAuth ? EAProxyMode.UseSocks5BaseAuth : EAProxyMode.UseSocks5;
				default:
					return EAProxyMode.None;
			}
		}
	}
}
