using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// Параметры лицензии
	/// </summary>
	[Serializable]
	public class LLicensedParams {
		// =============================================
		//   Внутренние параметры класса
		// =============================================
		public bool _SuccessFilled = false;

		/// <summary>
		/// PeriodStart, PeriodStop - начало и окончание периода. Для бессрочной лицензии начало=DateTime.MinValue, окончание=DateTime.MaxValue
		/// UserCount - максимальное число одновременно подключенных пользователей.
		/// <text>
		/// LinesExtCount - допустимое число каналов связи с внешней АТС:
		///			0 - нет каналов
		///			1..node.MaxLinesExtCount - конкретное число каналов
		///			node.MaxLinesExtCount+1 - LinesExtCount_Unlimited (неограниченное число внешних линий)
		/// LinesIntCount - допустимое число ручных внутренних каналов связи с некоммутируемым АТС (станции локальной сети).
		///			0 - нет каналов
		///			1..node.MaxLinesIntCount - конкретное число каналов
		///			node.MaxLinesIntCount+1 - LinesExtCount_Unlimited (неограниченное число внутренних линий)
		/// CallCenter - работа в режиме Call-центра
		/// </text>
		/// OperatorCount - количество операторов
		/// ServiceLevel - уровень обслуживания: 0 - техподдержка не работает
		/// ServiceLimit - предельная дата обслуживания
		/// UpdateLimit - предельная дата последнего обновления
		/// ConfirmPeriodYears - период подтверждения в годах (по умолчанию - 0). Если указано 0, то период подтв. считается по умолчанию.
		/// LangOwner - владелец, от которого следует брать языковые файлы (если лицензия не Ок/Ок3)
		/// LangOwners - список пар (идентификатор_лицензии,язык) (если лицензия не Ок/Ок3)
		/// Integration="1" - показывает что сервер Ок3 должен работать интеграцию CRM/ERP/ARM/...
		///				этот параметр создан, т.к. оказывается нельзя запустить интеграцию Ок3 без АТС
		/// IntegrationCount - число интеграций: типы: Все - интеграция сервера ОК3; Конкретные - интеграция соответствующего компонента ОК3
		/// IntegrationId - строковые идентификаторы библиотек интеграции, каждый разделен запятой
		/// IntegrationName - перечислены названия типов интеграции, каждый разделен запятой
		/// </summary>
		public DateTime PeriodStart = DateTime.MinValue;
		/// <summary>
		/// For a perpetual licence PeriodStop is meant to be DateTime.MaxValue. The MinValue
		/// default only means it has not been filled.
		/// </summary>
		public DateTime PeriodStop = DateTime.MinValue;

		// Кол-во пользователей
		public int UserCount = 0;
		// Кол-во внешних линий связи
		public int LinesExtCount = 0;
		// Количество внутренних линий
		public int LinesIntCount = 0;
		// Call-центр
		public bool CallCenter = false;
		// Кол-во операторов
		public int OperatorCount = 0;
		// Лицензия на интеграцию
		public bool Integration = false;
		// Периодическая
		public bool Periodical = false;
		// Уровень обслуживания
		public int ServiceLevel = 0;

		/// <summary>
		/// LangOwner and LangOwners apply only when the licence is not the main product licence, as
		/// the summary above says.
		/// </summary>
		public string LangOwner = "";
		// Хэш владельцев языков: идентификатор лицензии -> language
		public Hashtable LangOwners = new Hashtable();

		// Предельная дата обслуживания
		public DateTime ServiceLimit = DateTime.MinValue;

		// Кол-во интеграций
		public int IntegrationCount;
		// Идентификаторы библиотек для интеграции
		public string IntegrationId = "";
		public string IntegrationName = "";

		// Предельная дата последнего обновления
		public DateTime UpdateLimit = DateTime.MinValue;

		// Период подтверждения в годах
		public int ConfirmPeriodYears = 0;

		// Количество интеграционных модулей: библиотека -> кол-во интеграций
		public Hashtable IntegrationCountById = new Hashtable();
		// Названия интеграционных модулей: библиотека -> название
		public Hashtable IntegrationNameById = new Hashtable();

		/// <summary>
		/// A library with no entry gives -1, so callers can tell "not listed" apart from a listed
		/// count of zero.
		/// </summary>
		public int GetIntegrationCountById(string library) {
			return Utils.IsNullInt(IntegrationCountById[library], -1);
		}
		/// <summary>
		/// A library with no entry gives an empty string rather than null.
		/// </summary>
		public string GetIntegrationNameById(string library) {
			return Utils.IsNullString(IntegrationNameById[library], "");
		}

		public Hashtable HashedParams = new Hashtable();
  }

} // namespace
