using ActivationLib.Objects;

namespace ActivationLib
{
	/// <summary>
	/// Методы работы с лицензией
	/// </summary>
	public class License
	{
		ActivationLib.Internal.ActivationManager m_Manager;

		/// <summary>
		/// Создание экземпляра
		/// </summary>
		public License()
		{
			m_Manager = new Internal.ActivationManager();
			// The manager event is forwarded so subscribers can attach to this object only.
			m_Manager.LicenseUpdate += new System.Threading.ThreadStart( Manager_LicenseUpdate);
		}

		/// <summary>
		/// Событие - лицензия изменена
		/// </summary>
		public event System.Threading.ThreadStart LicenseUpdate;

		private void Manager_LicenseUpdate()
		{
			if(LicenseUpdate != null)LicenseUpdate();
		}

		/// <summary>
		/// Вызов для установки кода продукта
		/// </summary>
		/// <param name="productcode"></param>
		public void SetupProduct(int productcode)
		{
			m_Manager.SetProduct(productcode);
		}

		/// <summary>
		/// Вызов для установки информации о компании
		/// </summary>
		/// <param name="name"></param>
		/// <param name="city"></param>
		/// <param name="phone"></param>
		/// <param name="email"></param>
		public void SetupCompany(string name, string city, string phone, string email)
		{
			m_Manager.SetCompany(name, city, phone, email);
		}

		/// <summary>
		/// Загрузка из файла
		/// </summary>
		public void Init()
		{
			// Loads before starting the periodic confirmation, so the timer works with the saved
			// license.
			m_Manager.TryLoad();  // загрузить лицензию из файла
			m_Manager.StartPeriodicalConfirm(); //Запустить таймер периодического подтверждения лицензии
		}
		
		/// <summary>
		/// Получить код активации системы
		/// </summary>
		/// <returns></returns>
		public string ActivationCode_Generate()
		{
			// Argument 1 generates a code; argument 2 returns the current one.
			return m_Manager.System_GetActivation(1);
		}

		/// <summary>
		/// Получить текущий код активации
		/// </summary>
		/// <returns></returns>
		public string ActivationCode_GetCurrent()
		{
			return m_Manager.System_GetActivation(2);
		}

		/// <summary>
		/// Получить идентификатор оборудования
		/// </summary>
		/// <returns></returns>
		public string HardwareId_Build()
		{
			return m_Manager.System_GetHWCode();
		}

		/// <summary>
		/// Получить текущее состояние лицензии
		/// </summary>
		/// <returns></returns>
		public bool License_IsActivated()
		{
			return m_Manager.License_IsActivated();
		}

		/// <summary>
		/// Получить серийный номер лицензии
		/// </summary>
		/// <returns></returns>
		public int License_GetSerial()
		{
			return m_Manager.k_GetRegistration();
		}

		/// <summary>
		/// Получить integer ключ лицензии
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultvalue">значение по умолчанию</param>
		/// <returns></returns>
		public int License_GetInteger(string key, int defaultvalue)
		{
			return m_Manager.License_GetCurrentValueInt32(key, defaultvalue);
		}

		/// <summary>
		/// Получить XML лицензии
		/// </summary>
		/// <returns></returns>
		public string License_GetXml()
		{
			return m_Manager.k_GetLicenseText();
		}

		/// <summary>
		/// Попытка активации
		/// </summary>
		/// <param name="regserial">Cерийный ключ</param>
		/// <param name="password">Код активации</param>
		public OperationResult TryActivate(int regserial, string password)
		{
			Internal.ActivationManager.ELicenseResult l = m_Manager.TryActivate(regserial, password);
			// Casting relies on OperationResult and ELicenseResult sharing numeric values; an
			// unmatched value passes through unnamed.
			return (OperationResult)l;
		}

		/// <summary>
		/// Попытка активации
		/// </summary>
		/// <param name="bytes">Проверочная строка</param>
		public OperationResult TryActivate(byte[] bytes)
		{
			Internal.ActivationManager.ELicenseResult l = m_Manager.TryActivate(bytes);
			return (OperationResult)l;
		}

		/// <summary>
		/// Попытка подтверждения лицензии
		/// </summary>
		public OperationResult TryConfirm()
		{
			Internal.ActivationManager.ELicenseResult l = m_Manager.TryConfirm();
			return (OperationResult)l;
		}

		/// <summary>
		/// Попытка создать ключ подтверждения
		/// </summary>
		/// <param name="bytes">проверочная строка от сервера</param>
		/// <returns></returns>
		public OperationResult TryConfirm(byte[] bytes)
		{
			Internal.ActivationManager.ELicenseResult l = m_Manager.TryConfirm(bytes);
			return (OperationResult)l;
		}

	}
}
