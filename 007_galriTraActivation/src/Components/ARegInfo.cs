namespace galriTra.Activation.Components
{
	/// <summary>
	/// Регистрационные данные, вводимые на странице L05_AutoFields. Пустая строка означает,
	/// что поле не заполнено или заполнено неверно.
	/// </summary>
	public class ARegInfo
	{
		public string RegNum = "";
		public string RegPassword = "";
		public string Name = "";
		public string City = "";
		public string Phone = "";
		public string Email = "";
	}
}
