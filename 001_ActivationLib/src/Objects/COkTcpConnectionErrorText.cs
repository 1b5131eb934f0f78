using Lanvaria.WebServerLibrary.Tcp;
using lanvaria.Objects;

namespace ActivationLib.Objects
{
	/// <summary>
	/// Тексты результатов соединения с сервером активации для журнала
	/// </summary>
	internal static class COkTcpConnectionErrorText
	{
		public static string GetText(EHttpConnectionResult result)
		{
			return result == EHttpConnectionResult.Success ? "Ok" : "Ошибка соединения (" + result.ToString() + ")";
		}

		public static string GetText(EActivationServerError error)
		{
			// GateError's text takes the server's answer as {0}
			return error == EActivationServerError.GateError ? "Ошибка шлюза активации: {0}" : "Ошибка сервера активации (" + error.ToString() + ")";
		}
	}
}
