namespace lanvaria.Objects {
	/// <summary>
	/// Summary description for LRegInfo.
	/// </summary>
	[System.Serializable()]
	public class LRegInfo {
		public int		Serial = 0;						// серийный номер ключа
		public int		Dongle = 0;						// номер аппаратного ключа
		public int		HWMode = 0;						// режим аппаратного ключа
		public int		ProductCode = 0;				// код продукта
		public int		ProductType = 0;				// тип продукта
		public string	CompanyName = "";				// название компании пользователя
		public string	CompanyCity = "";				// город
		public string	CompanyPhone = "";				// телефон
		public string	CompanyEmail = "";				// Email
	}
}
