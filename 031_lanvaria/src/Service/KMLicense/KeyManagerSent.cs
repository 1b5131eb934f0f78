using System;
using lanvaria.KeyManager;

using System.Runtime.InteropServices;
using lanvaria.Classes;


namespace lanvaria.Service.KMLicense
{
    /// <summary>
    /// менеджер лицензии Sentinel
    /// </summary>
    public class KeyManagerSent: IKeyManager
    {
        /// <summary>
        /// экземпляр клаасса ultrapro 
        /// </summary>
        Ultrapro oUltraPro;

        /// <summary>
        /// запись лога метода
        /// </summary>
        /// <param name="LogMessage">содержимое записи лога</param>
        private static void Log(string LogMessage) { lanvaria.LogServer.Log.Write("KeyManager", LogMessage); }
        /// <summary>
        /// Конструктор класса KeyManagerSent
        /// </summary>
        public KeyManagerSent()
        {           

            oUltraPro = new Ultrapro();
        }

        /// <summary>
        /// освобождает лицензию при выходе клиента
        /// </summary>
        public void Logoff()
        {
            // Releases licence handle 0. The result is ignored because the client is leaving
            // anyway.
            UInt16 ulic = 0;
            ReleaseLicense(ref ulic);
        }
        /// <summary>
        /// Steps run in a fixed order: initialize, protocol, contact server, shared licence. The
        /// first nonzero code is logged and returned, and later steps are skipped.
        /// </summary>
        public int InitApi()
        {
            // Stays 255 if the DLL is missing before the first call, so callers still see a
            // failure.
            UInt16 ret = 255;
            try
            {
              

                ret = oUltraPro.SFNTsntlInitialize();
                // Check for the return code.
                if (ret != 0)
                {
                    Log("Initialize Key failed!  Return code is " + ret + ".");
                    return ret;
                }

                // Set the protocol to be used. See the help for Return error codes.
    
                int iProtocol = 1;
              

                ret = oUltraPro.SFNTsntlSetProtocol(iProtocol);
                // Check for the return code.
                if (ret != 0)
                {
                    Log("SetProtocol failed!  Return code is " + ret + ".");
                    return ret;
                }


                // Set the Contact server. See the help for Return error codes.
                string cname = "SP_STANDALONE_MODE"; // по умолчанию


                // если есть значение в конфиге - используем
                object o= AppConfiguration.AppSettings["ContactServerName"];
                // Only the six exact, case-sensitive mode names are accepted. Anything else,
                // including a non-string value, keeps SP_STANDALONE_MODE.
                if (o != null && o is string)
                {
                    string cn = (string)o;
                    if (cn == "SP_ALL_MODE" || cn == "SP_LOCAL_MODE" || cn == "SP_BROADCAST_MODE" ||
                        cn == "SP_SERVER_MODE" || cn == "SP_DRIVER_MODE" || cn == "SP_STANDALONE_MODE")
                    {
                        cname = cn;
                    }
                }

                ret = oUltraPro.SFNTsntlSetContactServer(cname);
                // Check for the return code.
                if (ret != 0)
                {
                    Log("SetContactServer failed!  Return code is " + ret + ".");
                   return ret;
                }

                

                ret = oUltraPro.SFNTsntlSetSharedLicense(3,null); 
                // Check for the return code. 
                if (ret != 0)
                {
                    Log("SetSharedLicense failed!  Return code is " + ret + ".");
                    return ret;
                }
            }
            catch (DllNotFoundException de)
            {
                Log(de.ToString());
            }

            return ret;
        }

   
        /// <summary>
        /// Same search as FindContactServer, but the found mode name is discarded and attempts are
        /// not logged.
        /// </summary>
        int GetLicenseFindContactServer()
        {
            string cname = "";
            return FindContactServer(out cname, false);
        }
        /// <summary>
        /// Tries up to seven contact modes in order: the configured one, standalone, local, driver,
        /// and then server, broadcast and all, but these last three only when ContactServerNet is
        /// exactly "1". It stops at the first mode where GetLicense returns 0, and csname gets that
        /// mode. If every mode fails, csname stays empty and the last code is returned.
        /// </summary>
        int FindContactServer(out string csname, bool logattempts)
        {
            csname = "";
            UInt16 ret = 255;

            try
            {
                // When ContactServerNet is not "1", steps 4 to 6 hit continue, so at most four
                // modes are tried. The configured mode may repeat standalone.
                for (int m = 0; m < 7; m++)
                {

                    string cname = "SP_STANDALONE_MODE"; // по умолчанию


                    switch (m)
                    {
                        case 0:// значение из конфига. если есть
                            cname = "SP_STANDALONE_MODE"; // по умолчанию
                            // если есть значение в конфиге - используем
                            object o = AppConfiguration.AppSettings["ContactServerName"];
                            if (o != null && o is string)
                            {
                                string cn = (string)o;
                                if (cn == "SP_ALL_MODE" || cn == "SP_LOCAL_MODE" || cn == "SP_BROADCAST_MODE" ||
                                    cn == "SP_SERVER_MODE" || cn == "SP_DRIVER_MODE" || cn == "SP_STANDALONE_MODE")
                                {
                                    cname = cn;
                                }
                            }
                            break;
                        case 1:// значение по умолчанию
                            cname = "SP_STANDALONE_MODE";// по умолчанию
                            break;
                        case 2:// локальный режим
                            cname = "SP_LOCAL_MODE";
                            break;
                        case 3:// драйверный режим
                            cname = "SP_DRIVER_MODE";
                            break;

                        case 4:
                            // The setting is compared as an exact string, so a missing key or
                            // "true" both count as not "1".
                            if (AppConfiguration.AppSettings["ContactServerNet"] != "1")
                                continue;
                            cname = "SP_SERVER_MODE";
                            break;
                        case 5:
                            if (AppConfiguration.AppSettings["ContactServerNet"] != "1")
                                continue;
                            cname = "SP_BROADCAST_MODE";
                            break;
                        case 6:
                            if (AppConfiguration.AppSettings["ContactServerNet"] != "1")
                                continue;
                            cname = "SP_ALL_MODE";
                            break;
                    }
                    if (logattempts)
                      Log("Checking contactserver '" + cname + "'...");

                    ret = oUltraPro.SFNTsntlSetContactServer(cname);


                    // Check for the return code. 
                    if (ret == 72)
                    {
                        // Recovery for return code 72. First release licence handle 0 and retry.
                        // If 72 comes back again, clean up, rerun InitApi and retry once more.
                        UInt16 ulicerr = 0;
                        UInt16 relret = oUltraPro.SFNTsntlReleaseLicense(0, ref ulicerr);
                      
                        ret = oUltraPro.SFNTsntlSetContactServer(cname);
                        if (ret == 72)
                        {
                            oUltraPro.SFNTsntlCleanup();
                            // An InitApi failure is only logged here. The third SetContactServer
                            // call decides the outcome.
                            int initial = InitApi();
                            if (initial != 0)
                            {
                                // The literal 72 is logged because ret has been overwritten by the
                                // retry.
                                Log("SetContactServer failed! Return code is " + 72 + ".");
                                Log("ReleaseLicense failed! Return code is " + relret + ".");
                                Log("CleanUp success");
                                Log("Initialization failed! Return code is " + initial + ".");
                            }

                            ret = oUltraPro.SFNTsntlSetContactServer(cname);
                            if (ret != 0)
                            {
                                Log("SetContactServer failed! Return code is " + 72 + ".");
                                Log("ReleaseLicense failed! Return code is " + relret + ".");
                                Log("CleanUp success");
                                Log("Initialization return code is " + initial + ".");
                                Log("SetContactServer repeat failed! Return code is " + ret + ".");
                                return ret;
                            } 
                            else
                               Log("SetContactServer repeat success! (after cleanup and reinit)");
                        }
                        else if (ret != 0)
                        {
                            Log("SetContactServer failed!  Return code is " + ret + ".");
                            return ret;
                        }
                        else
                            Log("SetContactServer repeat success! (after releaselic)");
                    }
                    else if (ret != 0)
                    {
                        // Any other nonzero code ends the whole search at once and does not move
                        // on to the next mode.
                        Log("SetContactServer failed!  Return code is " + ret + ".");
                        return ret;
                    }


                    // A SetSharedLicense failure also ends the search, even if later modes were
                    // still untried.
                    ret = oUltraPro.SFNTsntlSetSharedLicense(3, null);
                    // Check for the return code. 
                    if (ret != 0)
                    {
                        Log("SetSharedLicense failed!  Return code is " + ret + ".");
                        return ret;
                    }

                    // Only a failed GetLicense moves the loop on to the next mode.
                    ret = (UInt16)GetLicense();
                    if (ret == 0)
                    {
                        csname = cname;
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception, the code from the last call made is returned, or 255 if none
                // was made.
                Log(e.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetLicenseFindContactServer, this logs which mode worked.
        /// </summary>
        public int TryOtherContactServer()
        {
            string cname = "";
            int ret = this.FindContactServer(out cname, false);
            if (ret == 0)
            {
                Log("contactserver: " + cname + " found good!");
            }
            return ret;
        }
        /// <summary>
        /// A first ReadSerial that returns 0 makes this method return 0 without ever calling
        /// GetLicense. Otherwise it searches the contact modes. If that fails, it runs a full
        /// InitApi and then one more read and search.
        /// </summary>
        public int InitFirstCall()
        {
            int ret = 255;

            uint uiserial;
            ret = this.ReadSerial(out uiserial);
            if (ret > 0)
            {
                
                ret = GetLicenseFindContactServer();
            }
            if (ret > 0)
            {
                // Reached only when both the first serial read and the search returned nonzero.
                ret = InitApi();
                if (ret == 0)
                {
                    ret = this.ReadSerial(out uiserial);
                    if (ret > 0)
                    {

                        ret = GetLicenseFindContactServer();
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// ID круассана
        /// </summary>
        int m_DsnId;
        /// <summary>
        /// ID круассана
        /// </summary>
        public int DsnId { get { return m_DsnId; } }

        /// <summary>
        /// N круассана
        /// </summary>
        int m_DsnN;
        /// <summary>
        /// N круассана
        /// </summary>
        public int DsnN { get { return m_DsnN; } }


        /// <summary>
        /// Codes 0 and 2 count as success. Each failing code is appended, so codes 5 and then 7
        /// leave " / 5 / 7" for a single log line.
        /// </summary>
        private bool CheckResult(UInt16 status, ref string statusstring)
        {
            switch (status)
            {
                case 0:
                case 2: return true;
                default:
                    statusstring += " / " + status.ToString();
                    return false;
            }
        }

        /// <summary>
        /// получение лицензии
        /// </summary>
        /// <returns></returns>
        public int GetLicense()
        {
            // The cached id from an earlier success is tried first, then 47056, then 54797. DsnN
            // records which of the two fixed ids matched (1 or 2). A zero m_DsnId means no earlier
            // success, so the cached try is skipped.
            UInt16 ret = 255;

            string StatusStr = "";
         
            try
            {
                if (m_DsnId != 0)
                {
                    // m_DsnId is only ever set to 47056 or 54797, so the cast fits UInt16.
                    UInt16 cachedDsn = (UInt16)m_DsnId;
                    ret = oUltraPro.SFNTsntlGetLicense(39908, cachedDsn, 0);
                    if (CheckResult(ret, ref StatusStr))
                    {
                        return ret;
                    }
                }


                ret = oUltraPro.SFNTsntlGetLicense(39908, 47056, 0);


                if (CheckResult(ret, ref StatusStr))
                {
                    this.m_DsnN = 1;
                    this.m_DsnId = 47056;
                    return ret;
                }


                ret = oUltraPro.SFNTsntlGetLicense(39908, 54797, 0);


                if (CheckResult(ret, ref StatusStr))
                {
                    this.m_DsnN = 2;
                    this.m_DsnId = 54797;
                    return ret;
                }

                {

                    // One line lists every failing code from all the attempts.
                    Log("GetLicense failed! Return code is " + StatusStr + ".");
                }
            }
            catch (DllNotFoundException de)
            {
                Log(de.ToString());
            }

            // Returns the last attempt's code. It returns 255 when the library DLL is missing
            // before the first call.
            return ret;
        }

        /// <summary>
        /// освобождение лицензии
        /// </summary>
        /// <param name="ulic"></param>
        /// <returns></returns>
        public int ReleaseLicense(ref UInt16 ulic)
        {
            UInt16 ret = 255;
            try
            {
                // Always releases handle 0. ulic is passed by ref to the library.
                ret = oUltraPro.SFNTsntlReleaseLicense(0, ref ulic);
                // Check for the return code. In the case of other return code, the function 
                // should log the error for future reference.
                switch (ret)
                {
                    
                    // 0 and 2 are success, the same rule as in CheckResult.
                    case 0:
                    case 2:
                        break;

                    default:
                        
                        {
                            Log("ReleaseLicense failed! Return code is " + ret + ".");
                        }
                        break;
                }
            }
            catch (DllNotFoundException de)
            {
                Log(de.ToString());
            }
            return ret;
        }

        //
        // Чтение данных с брелка
        //
        /// <summary>
		/// Read a string from the cell specified. 
		/// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the reading operation needs to be performed.</param>
		/// <param name="buffer">Buffer should be initialized before passing to the API. Returns success or failure of the operation.</param>
        /// <param name="length">Length Indicates the length of the string resides in the memory location</param>
		/// <returns>0 - Success</returns>
		/// <returns>Nonzero - Failure</returns>
        public int ReadString(int celladdress, byte[] buffer, UInt16 length)
        {

            // The caller must allocate buffer with at least length bytes. The call reads into it
            // in place.
            return oUltraPro.SFNTsntlReadString(celladdress, buffer, length);
        }

        /// <summary>
        /// Read an user program meory. 
        /// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the reading operation needs to be performed.</param>
        /// <param name="val">Buffer should be initialized before passing to the API. Returns the data which has been read.</param> 
        /// <returns>0 - Success</returns>
        /// <returns>Nonzero - Failure</returns>
        public int ReadInt(int celladdress, out UInt32 val)
        {
            return oUltraPro.SFNTsntlReadValue(celladdress, out val);
        }

        /// <summary>
        /// Serial, developer id and design id are read from fixed addresses. ReadInt takes the
        /// caller's address instead.
        /// </summary>
        public int ReadSerial(out UInt32 val)
        {
            return oUltraPro.SFNTsntlReadValue(131072, out val);
        }
        public int ReadDeveloperId(out UInt32 val)
        { 
            return oUltraPro.SFNTsntlReadValue(589825, out val); 
        }

        public int ReadDesignId(out UInt32 val)
        {
            return oUltraPro.SFNTsntlReadValue(983055, out val);
        }

        public int GetKeyType(out UInt16 family, out UInt16 factor, out UInt16 memorysize)
        {
            return oUltraPro.SFNTsntlGetKeyType(out family, out factor, out memorysize);
        }

        //
        // Уменьшение счетчика
        //
        /// <summary>
		/// Decrements the Counter value by the specified value. 
		/// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="wp">Write password key.</param>
        /// <param name="decrementvalue"> Value by which the counter has to be decremented.</param>
        /// <returns>0 - Success</returns>
		/// <returns>Nonzero - Failure</returns>

        public int DecrementCounter(int celladdress, UInt16 wp, UInt16 decrementvalue)
        {
            // Returns the library code unchanged, with 0 meaning success.
            return oUltraPro.SFNTsntlDecrementCounter(celladdress, wp, decrementvalue);
        }
        //
        // Запись данных в кручастан
        //
        /// <summary>
		/// Passes data to the Ultra Pro Interface for writing into the cell specified. 
		/// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="data">Data to be written at that celladdress.</param>
        /// <param name="flag">Indicates the operations to be performed on data.</param>
        /// <param name="wp">Write password key.</param>
        /// <returns>0 - Success</returns>
		/// <returns>Nonzero - Failure</returns>
        public int WriteValue(int celladdress, UInt32 data, byte flag, UInt16 wp)
        {
            return oUltraPro.SFNTsntlWriteValue(celladdress, data, flag, wp);
        }

        //
        // Убрать защиту памяти
        //
        /// <summary>
		/// Passes data to the Ultra Pro Interface for unlocking.
		/// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="wp">Write password key.</param>
        /// <param name="owp1">Old write password1.</param>
        /// <param name="owp2">Old write password2</param>
		/// <returns>0 - Success</returns>
		/// <returns>Nonzero - Failure</returns>
        public int Unlock(int celladdress, UInt16 wp, UInt16 owp1, UInt16 owp2)
        {
            return oUltraPro.SFNTsntlUnlockData(celladdress, wp, owp1, owp2);
        }

        //
        // Добавить защиту памяти
        //
        /// <summary>
		/// Passes data to the Ultra Pro Interface for locking.
		/// </summary>
        /// <param name="celladdress">Cell Address. Indicates at which all the cells the write operation needs to be performed.</param>
        /// <param name="wp">Write password key.</param>
        /// <returns>0 - Success</returns>
		/// <returns>Nonzero - Failure</returns>
        public int Lock(int celladdress, UInt16 wp)
        {
            return oUltraPro.SFNTsntlLockData(celladdress, wp);
        }
    }
}
