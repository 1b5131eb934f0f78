using System;
using lanvaria.KeyManager;
using lanvaria.Classes;
using lanvaria.LogServer;
using CodeMeter.Managing;
using CodeMeter;
using lanvaria.Service.KMLicense;
using System.Threading;
using System.Text;
using System.Management;
using Microsoft.Win32;
using System.ServiceProcess;


#if NET_4_0
using System.IdentityModel.Claims;
using System.IdentityModel.Selectors;
#else
using System.Web.Security;
#endif


namespace lanvaria.Service.KMLicense
{
    	/// <summary>
    	/// менеджер ключа защиты Wibu (codemeter)
    	/// </summary>
	public class KeyManagerWIBU: IKeyManager
	{
	private static CodeMeter.Api cmApi= null;

	private static uint firmCode = 00101375;
	private static uint productCode = 10116;

	// для indicatorflags
	private static readonly uint LED_GREEN = 1u;
	private static readonly uint LED_RED = 2u;
	private static readonly uint LED_BOTH = (LED_GREEN | LED_RED);
   


	    	/// <summary>
    	/// Конструктор класса KeyManagerWIBU
    	/// </summary>
	    public KeyManagerWIBU()
	    {
              initwibuapi();
	    }

	// проверить наличие сервиса и его состояние
	// если нет сервиса - плохо
	// если сервис выключен - тоже
	    private bool initwibuapi()
	    {
		if (cmApi != null)
			return true;

		ServiceController thismachine = null;
		ServiceController[] services = ServiceController.GetServices();
		for (int z=0; z<services.Length; z++)
		{
			if (services[z].DisplayName.ToLower().IndexOf("codemeter") >= 0 || services[z].ServiceName.ToLower().IndexOf("codemeter") >=0)
			{
				thismachine = services[z];
				break;
			}
		}
		if (thismachine == null)
			return false;

		try
		{
			if (thismachine.Status == ServiceControllerStatus.Stopped)
				return false;
			cmApi = new CodeMeter.Api();
		}
		catch
		{

		}

		if (cmApi == null)
			return false;
		return true;

	    }

    /// <summary>
    /// чтение данных с ключа
    /// </summary>
    /// <param name="userData">возвращает пользовательские данные ключа</param>
    /// <param name="serial">возвращает серийный номер ключа</param>
    /// <returns>код ошибки</returns>
    private int WReadData(ref Byte[] userData,ref Int32 serial)
    {
	if (!initwibuapi())
	{
		return 240 ;
	}



        HCMSysEntry hcmEntry = null;
	CmAccess cmAccess = new CmAccess();
	uint i;
	CmEntryData[] ced;
	CodeMeter.CmBoxControl cboxc = new CmBoxControl();
	CmProgramBoxControl cboxp = new CmProgramBoxControl();

        try
        {
			cmAccess.Ctrl = CmAccess.Option.CM_ACCESS_NOUSERLIMIT;
			cmAccess.FirmCode = firmCode;
			cmAccess.ProductCode = productCode;
		

				// Try to get access to the CodeMeter Local Access Point.
	               hcmEntry = cmApi.CmAccess(CmAccessOption.CM_SINGLE_ENTRY,cmAccess);

				// Check if access to Codemeter is allowed.
				if (null == hcmEntry)
				{
					return ErrorHandler(hcmEntry);
				}

				// set indicator - red
	    			uint usIndicatorFlags = LED_RED;
				cboxp.Ctrl = CmProgramBoxControl.Option.CM_PROG_BOX_INDIC;
				cboxp.IndicatorFlags = (ushort)((cboxc.IndicatorFlags & 0xFFFC) | usIndicatorFlags);
				cboxp.Reserve = 0;
				// Change the brightness of the LED lights on the USB device
				cmApi.CmProgram(hcmEntry, GlobalProgrammingOption.CM_CTRL_BOX, Serializer.ToByteArray(cboxp));

				int iRetCode; // error code фактически
				// get number of serial
				CmBoxInfo[] BoxInfo = cmApi.CmGetBoxes(hcmEntry,CmGetBoxesOption.CM_GB_ANY_BOX); // ниже идет проверка на размер массива

		        if (BoxInfo.Length == 0)
			{
                		// Check if an error has occured.
		                if ((iRetCode = ErrorHandler(hcmEntry)) > 0)
                    		{
	                    		return iRetCode;
                    		}
	           	}
	
		serial = (int)BoxInfo[0].SerialNumber;

                // получаем все параметры
		object Entrys = (CmEntryData[])cmApi.CmGetInfo(hcmEntry, CmGetInfoOption.CM_GE_INFO_FIRST_ENTRY_ONLY);
		if ((iRetCode = ErrorHandler(hcmEntry)) > 0)
                {
                    return iRetCode;// ошибка 
                }

		if (Entrys is CmEntryData)
        	 	ced = new CmEntryData[] { (CmEntryData)Entrys };
		else if (Entrys is CmEntryData[])
            		ced = (CmEntryData[])Entrys;
		else
			return 252;

		 bool bDataFound = false;

		// берем нужный параметр из массива если он есть
		if (ced.Length > 0)
        	{
	            for (i = 0; i < ced.Length; i++)
	            {
	                    switch (ced[i].Ctrl & 0xFFFF)
	                    {
	                          case 32: break;
	                          case 64: break;
	                          case 128: break;
	                          case 256: break;
	                          case 512:// пользовательские данные - это нам и нужно!!!!
					userData = ced[i].Data;
				bDataFound = true;
	                            break;
	                          case 1024: break;
	                          case 2048: break;
	                    }
	                }
			
	}
	else
		return 255;// ошибка

		if (bDataFound)
		{
		 // set the indicator green - success
            usIndicatorFlags = LED_GREEN;
            cboxp.Ctrl = CmProgramBoxControl.Option.CM_PROG_BOX_INDIC;
            cboxp.IndicatorFlags = (ushort)((cboxc.IndicatorFlags & 0xFFFC) | usIndicatorFlags);
            cboxp.Reserve = 0;
            // Change the brightness of the LED lights on the USB device 
		cmApi.CmProgram(hcmEntry, GlobalProgrammingOption.CM_CTRL_BOX, Serializer.ToByteArray(cboxp));
            
            return 0;
		}
		else
		{
			return 254;
		}
        }
        finally
        {
            if (null != hcmEntry)
                cmApi.CmRelease(hcmEntry);
        }
    }

    /// <summary>
    /// обработка ошибок с ключом
    /// </summary>
    /// <param name="hcmEntry">идикатор состояния ключа для обработки</param>
    /// <returns>код ошибки</returns>
    private static Int32 ErrorHandler(HCMSysEntry hcmEntry)
    {
        ErrorCodes iErrorCode = cmApi.CmGetLastErrorCode();

        switch (iErrorCode)
        {
            case ErrorCodes.CERR_OKAY://success

                // Control has been given or exchanged successfully
                return 0;

		default:
			cmApi.CmRelease(hcmEntry);

			return (Int32)iErrorCode;
        }
    }

    
    

    
    /// <summary>
    /// программа заканчивает работу
    /// </summary>
    public void Logoff()
    {
        
    }

    	/// <summary>
    	/// ID круассана
    	/// </summary>
    	public int DsnId
	{
	get
	{
		return m_Build;
	}
	}
	/// <summary>
    	/// N круассана
    	/// </summary>
    	public int DsnN
	{
	get
	{
		return m_Build;// итак поймет что номер билда = номеру на ключе
	}
	}

	byte[] m_UserData;
	int m_Serial;
	int m_Build;
	uint m_LastReadTick;

	    		/// <summary>
    		/// читает данные о лицензии с ключа
    		/// </summary>
	    public int GetLicense()
	    {
		  Byte[] ud = null;
		int ser = 0;


		int ret = WReadData(ref ud,ref ser);
		if (ret == 0)
		{
			m_LastReadTick = (uint)Environment.TickCount;
			m_UserData = ud;
			m_Serial = ser;			
			uint build = 0;
			ret = ReadDesignId(out build);
			m_Build = (int)build;

		}
		else
			m_LastReadTick = 0;


		return ret;

	}
	/// <summary>
    	/// освобождает лицензию - при выходе клиента
    	/// </summary>
    	/// <param name="ulic"></param>
    	/// <returns></returns>
	    public int ReleaseLicense(ref UInt16 ulic)
	    {
		m_UserData = null;
		m_Serial = 0;
		m_LastReadTick = 0;
	return 0;
	    }

		    /// <summary>
    		/// Инициализирует первую лицензию
    		/// </summary>
    		/// <returns></returns>
	    public int InitFirstCall()
	    {
		      return GetLicense();
	    }

	    	/// <summary>
    		/// Инициализация api защиты
    		/// </summary>
    		/// <returns></returns>
	    public int InitApi()
	    {
		return 0;
	    }

	    	/// <summary>
    		/// Переключение на другой КС не требуется
    		/// </summary>
    		/// <returns></returns>
	    public int TryOtherContactServer()
	    {
		return 0;
	    }


	    //
        // Чтение данных с брелка
        //
        /// <summary>
		/// получить строку из ключа защиты по указанному адресу
		/// </summary>
        /// <param name="celladdress">Адрес ячейки. Указывает, в какой ячейке должна быть произведены операции</param>
		/// <param name="buffer">Буфер должен быть инициализирован до этого</param>
		/// <param name="length">длина строки</param>
		/// <returns>0 - Всё прошло нормально</returns>
		/// <returns>Nonzero - Ошибка</returns>
        public int ReadString(int celladdress, byte[] buffer, UInt16 length)
        {
		buffer = System.Text.Encoding.UTF8.GetBytes("wibu_01");
		return 0;// success
        }

        /// <summary>
        /// чтение данных по указанному адресу
        /// </summary>
        /// <param name="celladdress">адрес ячейки</param>
        /// <param name="val">значение в ячейке</param>
        /// <returns></returns>
        public int ReadInt(int celladdress, out UInt32 val)
        {
        	val = 0;

		UInt32 serial=0;
		int ret = ReadSerial(out serial);// обновим данные если обновлять
		if (ret != 0)// ошибка
			return ret;

	if (m_UserData == null)
		return 255;
	if (m_UserData.Length < (celladdress + 4))
		return 254;

	val = (uint)BitConverter.ToInt32(m_UserData,celladdress);

	return 0; // success
        }

        public int ReadSerial(out UInt32 val)
        {

		val = 0;

		if (m_UserData == null)
			return 255;

		UInt32 diff =(uint)Environment.TickCount-m_LastReadTick;
		if (m_LastReadTick == 0 || diff > 300000)// 5 минут, умерла лицензия
		{
			int ret0 = GetLicense();
			if (ret0 != 0)
				return ret0;
		}

		val = (uint)m_Serial;

		return 0;
        }
        public int ReadDeveloperId(out UInt32 val)
        {
		val = firmCode;

		return 0;
	}

        public int ReadDesignId(out UInt32 val)
        {
		val = 0;
		UInt32 val2 = 0;
		int ret = this.ReadInt(4, out val2);

		if (ret != 0)// ошибка
			return ret;

		val = val2;
		
		return 0;
	}

        public int GetKeyType(out UInt16 family, out UInt16 factor, out UInt16 memorysize)
        {
		family = 0;
		factor = 0;
		memorysize = 0;

		return 0;
        }

        //
        // Уменьшение счетчика
        //
        /// <summary>
        /// Decrementing the counter is not supported for this key. 
        /// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="wp">Write password key.</param>
        /// <param name="decrementvalue"> Value by which the counter has to be decremented.</param>
        /// <returns>Nonzero - Failure</returns>
        public int DecrementCounter(int celladdress, UInt16 wp, UInt16 decrementvalue)
        {
		return 250;
        }
        //
        // Запись данных в Wibuastan
        //
        /// <summary>
        /// Запись данных в ячейку для этого ключа не поддерживается
        /// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="data">Data to be written at that celladdress.</param>
        /// <param name="flag">Indicates the operations to be performed on data.</param>
        /// <param name="wp">Write password key.</param>
        /// <returns>Nonzero - Failure</returns>
        public int WriteValue(int celladdress, UInt32 data, byte flag, UInt16 wp)
        {
		return 250;
        }

        //
        // Убрать защиту памяти
        //
        /// <summary>
        /// Отвязали ячеку защитой
        /// </summary>
        /// <param name="celladdress">Адрес ячейки. Указывает, в какой ячейке должна быть произведены операции</param>
        /// <param name="wp">Write password key.</param>
        /// <param name="owp1">Old write password1.</param>
        /// <param name="owp2">Old write password2</param>
		/// <returns>0 - Всё прошло нормально</returns>
		/// <returns>Nonzero - Ошибка</returns>
        public int Unlock(int celladdress, UInt16 wp, UInt16 owp1, UInt16 owp2)
        {
	return 0; // success
        }

        //
        // Добавить защиту памяти
        //
        /// <summary>
        /// Привязали к ячейке защиту
        /// </summary>
        /// <param name="celladdress">Адрес ячейки. Указывает, в какой ячейке должна быть произведены операции</param>
        /// <param name="wp">Write password key.</param>
        /// <returns>0 - Всё прошло нормально</returns>
	/// <returns>Nonzero - Ошибка</returns>
        public int Lock(int celladdress, UInt16 wp)
        {
	return 0; // success
        }


    	}
}
