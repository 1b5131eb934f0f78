namespace Lanvaria.WssSipProxy.Core
{
	/// <summary>
	/// Класс для хранения константной информации о версии сборки
	/// </summary>
	internal static class Version
	{
		/// <summary>
		/// Kept as const so assembly attributes can use it, which accept only compile-time
		/// constants.
		/// </summary>
		public const string ASSEMBLY_VERSION = "1.0.0.0"; // Версия сборки        
		public const string ASSEMBLY_DATE = "14.10.2014"; // Дата сборки
		public const string ASSEMBLY_COMPANY = "Sample Vendor Inc."; // Компания
	}
}
