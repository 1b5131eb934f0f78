/*
 * Builds hardware identification codes from WMI. It reads serial numbers of the boot disk,
 * processor, mainboard, BIOS, a PCI network adapter and the operating system, hashes each accepted
 * value with Crypt.GetMD5_ASCII, and returns one hash as the machine code with a source number
 * passed back through hwbase. All WMI access goes through one lazily built static searcher whose
 * Query is swapped before every Get, so InitStatic must run before m_searcher is used; every
 * method that queries WMI calls it first, directly or through GetWMIInfo. GetHWCodeSimple comes in
 * an indexed form for a single source and a fallback chain over all sources. GetHWCodeLog and
 * GetHWCodeFull read every source, log values and hashes, and then pick one by a priority list,
 * while the small getters read single processor, OS and memory properties through GetWMIInfo and
 * report success as a bool.
 */
namespace lanvaria.Objects
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Management;
	using System.Security.Cryptography;

	/// <summary>
	/// Every member is static, so all callers in the process share the searcher, the prepared
	/// queries and the cached codes.
	/// </summary>
	public class WMI
	{
		/// <summary>
		/// Builds the shared searcher and all eleven prepared queries in one block. A non-null
		/// m_searcher is taken to mean every query exists, so a new query must be created inside
		/// this block or it stays null.
		/// </summary>
		private static void InitStatic()
		{
			if (m_searcher == null)
			{
				m_searcher = new ManagementObjectSearcher();

				// The narrow queries select only the column that is hashed. The network one
				// already limits adapters to PNP ids starting with PCI in the WQL itself.
				m_queryproc  = new SelectQuery("Select ProcessorId From Win32_Processor");
				m_querymoth  = new SelectQuery("SELECT SerialNumber FROM Win32_BaseBoard");
				m_querybios  = new SelectQuery("SELECT SerialNumber FROM Win32_BIOS");
				m_querynet   = new SelectQuery("SELECT PNPDeviceId, MACAddress FROM Win32_NetworkAdapter Where PNPDeviceId like 'PCI%'");
				m_queryos    = new SelectQuery("SELECT SerialNumber FROM Win32_OperatingSystem");

				// These star queries return every property so GetHWCodeFull can dump them into its
				// report; selection still uses only the serial columns.
				m_fqueryproc = new SelectQuery("Select * From Win32_Processor");
				m_fquerymoth = new SelectQuery("SELECT * FROM Win32_BaseBoard");
				m_fquerybios = new SelectQuery("SELECT * FROM Win32_BIOS");

				// Unlike m_querynet this has no PCI filter, so GetHWCodeFull lists every adapter
				// and relies on its loop's PNPDeviceID check to choose one.
				m_fquerynet  = new SelectQuery("SELECT * FROM Win32_NetworkAdapter");

				m_fqueryos   = new SelectQuery("SELECT * FROM Win32_OperatingSystem");

				// Used only by GetHWCodeFull, for the onboard device section of its report.
				m_fqueryonbrd = new SelectQuery("Select * From Win32_OnBoardDevice");
			}
		}

		/// <summary>
		/// Stores three caller-supplied values in static fields; the first two are handed back by
		/// GetLastCachedMD5 and GetLastCachedHW, and none of the hashing methods here writes them.
		/// </summary>
		public static void SetLastCached(string sparam, string hwparam, int iparam)
		{
			m_LastGcset = sparam;
			m_LastGhset = hwparam;
			m_LastGbset = iparam;
		}

		public static string GetLastCachedMD5()
		{
			return m_LastGcset;
		}

		public static string GetLastCachedHW()
		{
			return m_LastGhset;
		}

		/// <summary>
		/// Returns the hash for one source picked by hwbase, with index choosing the device within
		/// it. Possible results are the hash on success, "" when nothing usable exists or the index
		/// is out of range, "skip" when a disk serial fails the acceptance test, and "catch" after
		/// an exception with index 0 or 1.
		/// </summary>
		public static string GetHWCodeSimple(int hwbase, int index)
		{
			// Records the tick count of the first call only. Environment.TickCount is an int, so a
			// negative value wraps when cast to uint, and a recorded value of 0 looks unset to the
			// next call.
			if (m_TickAtStart == 0)
				m_TickAtStart = (uint)Environment.TickCount;

			// hwcode stays empty unless a branch succeeds; the finally block copies it to
			// m_LastGcauto only when it is non-empty.
			string hwcode = "";

			InitStatic();

			ManagementObjectSearcher searcher = null;
			// coll holds the single collection this call opens and is disposed in finally, which
			// also runs after the returns inside the switch.
			ManagementObjectCollection coll = null;
			try
			{
				switch (hwbase)
				{
					// 1.2.0022 - серийники с локальных дисков (под vmware разных для разных дисков)
					case (int)GUnicuType.HDD:
						string hswsimple = "";
						// Index 0 reads the default disk serial and index n reads disk n-1, so
						// valid indexes run from 0 up to the cached boot drive count; anything
						// higher returns "" without reading a serial.
						if (index > HddSerial.GetBootDriveCountCached())
							return "";
						
                        if (index == 0)
							hswsimple = HddSerial.GetHDDSerial().Trim();
						else
							hswsimple = HddSerial.GetHDDSerial(index - 1).Trim();

						// The hash is computed first but returned only for a serial of exactly 40
						// characters without the rejected prefix. A 20-character serial, for
						// example, gives "skip", which callers can tell apart from "".
						string msimple = Crypt.GetMD5_ASCII(hswsimple);
						if (hswsimple != "" && hswsimple.Length == 40 && !hswsimple.StartsWith("3030303030"))
						{
							hwbase = (int)GUnicuType.HDD;
							hwcode = msimple;
							return hwcode;
						}
						return "skip";

					case (int)GUnicuType.PROCESSOR:
						string pswsimple = "";
						m_searcher.Query = m_queryproc;
						
                        coll = m_searcher.Get();
						// indexP counts only ProcessorId values that pass the length test, so a
						// blank or shorter-than-10 id does not use up an index.
						int indexP = 0;

						foreach (ManagementObject mo in coll)
						{
							//1.2.0004 смотрим все (А вдруг сразу все пропертями сбойнут)
							foreach (PropertyData pdC in mo.Properties)
							{
								if (pdC.Value != null)
								{
									string curip = "";

									if (pdC.Name.Equals("ProcessorId"))
									{
										string sor = pdC.Value.ToString().Trim();

										//1.2.0022 - вдруг мусор, например ' ', на флэшке
										if (sor != "" && sor.Length >= 10)
											curip = sor;
									}

									if (curip != "")
									{
										// On a match the id is copied and the property loop is
										// left; indexP is not advanced by a match, and the outer
										// loop still goes on to later processor objects.
										if (indexP == index)
										{
											pswsimple = curip;
											break;
										}
										indexP++;
									}
								}
							}
						}

						// An empty pswsimple means no processor object gave a usable id for this
						// index, which returns "".
						if (pswsimple != "")
						{
							hwbase = (int)GUnicuType.PROCESSOR;
							hwcode = Crypt.GetMD5_ASCII(pswsimple);
							return hwcode;
						}
						return "";

					case (int)GUnicuType.MAINBOARD:
						// The mainboard, BIOS and OS branches accept only index 0; any other index
						// returns "" before querying.
						if (index > 0)
							return "";
						string mswsimple = "";

						m_searcher.Query = m_querymoth;

						coll = m_searcher.Get();

						// When several objects report a qualifying serial, the last one seen wins,
						// because mswsimple is overwritten rather than checked first.
						foreach (ManagementObject mo in coll)
						{
							foreach (PropertyData pdC in mo.Properties)
							{
								if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
								{
									// A serial is kept only if it is at least 10 characters after
									// trimming and contains no "oem" in any letter case, so a
									// value with OEM inside, like the sample below, is rejected.
									string sor = pdC.Value.ToString().Trim();

									//1.2.0022 
									//HP2000-> CNU8220V9V OEM EAN                                                                                                  SpareNumber:402066-501 HP Option P/N:
									if (sor != "" && sor.Length >= 10 && sor.ToLower().IndexOf("oem") < 0)
										mswsimple = sor;
								}
							}
						}

						//1.2.0028
						if (mswsimple != "")
						{
							hwbase = (int)GUnicuType.MAINBOARD;
							hwcode = Crypt.GetMD5_ASCII(mswsimple);
							return hwcode;
						}
						return "";

					case (int)GUnicuType.BIOS:
						if (index > 0)
							return "";
						string bswsimple = "";

						m_searcher.Query = m_querybios;

						coll = m_searcher.Get();

						foreach (ManagementObject mo in coll)
						{
							foreach (PropertyData pdC in mo.Properties)
							{
								if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
								{
									// Same rule as the mainboard without the oem check: non-empty
									// and at least 10 characters after trimming.
									string sor = pdC.Value.ToString().Trim();

									//1.2.0022 
									if (sor != "" && sor.Length >= 10)
										bswsimple = sor;
								}
							}
						}

						//1.2.0022
						if (bswsimple != "")
						{
							hwbase = (int)GUnicuType.BIOS;
							hwcode = Crypt.GetMD5_ASCII(bswsimple);
							return hwcode;
						}
						return "";

					case (int)GUnicuType.OTHER:
						string nswsimple = "";

						m_searcher.Query = m_querynet;

						coll = m_searcher.Get();

						// indexN counts only adapters that have both a PCI PNP id and a usable
						// MAC. Here break leaves the adapter loop, so index 1 yields the second
						// such adapter in WMI order.
						int indexN = 0;
						foreach (ManagementObject mo in coll)
						{
							//1.2.0011
							string curin = "";
							// isnet and curin are reset for each adapter, so the PNP id and the
							// MAC that qualify an adapter must come from the same object.
							bool isnet = false;
							//1.2.0024 смотрим все (А вдруг переходим на новую сетевуху а новая сбойнет) используем только первый установленный
							foreach (PropertyData pdC in mo.Properties)
							{
								if (pdC.Value != null)
								{
									//1.2.0025 Расширим поиск, может не только intel?
									if (pdC.Name.Equals("PNPDeviceID") && pdC.Value.ToString().StartsWith(@"PCI\"))
										isnet = true;

									if (pdC.Name.Equals("MACAddress"))
									{
										// Colons are stripped before hashing, so a 17-character
										// colon-separated MAC becomes 12 hex digits and the hashed
										// text holds only the digits.
										string sor = pdC.Value.ToString().Trim();

										//1.2.0022 
										if (sor != "" && sor.Length >= 10)
											curin = sor.Replace(":", "");
									}
								}
							}

							if (isnet && curin != "")
							{
								if (indexN == index)
								{
									nswsimple = curin;
									break;
								}
								indexN++;
							}
						}

						//1.2.0022
						if (nswsimple != "")
						{
							hwbase = (int)GUnicuType.OTHER;
							hwcode = Crypt.GetMD5_ASCII(nswsimple);
							return hwcode;
						}
						return "";

					case (int)GUnicuType.OS:
						if (index > 0)
							return "";
						
                        string oswsimple = "";

						m_searcher.Query = m_queryos;

						coll = m_searcher.Get();

						foreach (ManagementObject mo in coll)
						{
							foreach (PropertyData pdC in mo.Properties)
							{
								if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
								{
									// The OS serial follows the BIOS rule, and as in the other
									// single-value branches the last qualifying object wins.
									string sor = pdC.Value.ToString().Trim();

									//1.2.0022 
									if (sor != "" && sor.Length >= 10)
										oswsimple = sor;
								}
							}
						}

						if (oswsimple != "")
						{
							hwbase = (int)GUnicuType.OS;
							hwcode = Crypt.GetMD5_ASCII(oswsimple);
							return hwcode;
						}
						return "";
					// An unknown hwbase leaves the switch and reaches the final return of "".
					default:
						break;
				}
			}
			catch (Exception ex)
			{
                // Errors are logged; for index 0 or 1 the caller gets "catch", and for higher
                // indexes the method falls through to "", so a failing probe of a later device
                // looks like an absent one.
                LogServer.Log.Write(ex.ToString());
				if (index < 2)
					return "catch";
			}
			finally
			{
				if (searcher != null)
					searcher.Dispose();

				// Disposing the one collection is enough because each call runs at most one query.
				if (coll != null)
					coll.Dispose();

				//1.2.0098 сохраняем и при любом методе получения серийника если он получен
				if (hwcode != "")
				{
					// Because finally runs after the return statements in the switch, every
					// successful hash from any branch is kept here.
					m_LastGcauto = hwcode;
				}
			}

			return "";
		}

		/// <summary>
		/// Tries the sources in a fixed order (disk, processor, mainboard, BIOS, network, OS) and
		/// returns the hash of the first acceptable value, setting hwbase to 1 through 6 in that
		/// order. If none qualifies, hwbase becomes 0 and the hash of an empty string is returned;
		/// on an exception "catch" is returned and hwbase is left unchanged.
		/// </summary>
		public static string GetHWCodeSimple(ref int hwbase)
		{
			if (m_TickAtStart == 0)
				m_TickAtStart = (uint)Environment.TickCount;

			string hwcode = "";

			InitStatic();

			ManagementObjectSearcher searcher = null;
			ManagementObjectCollection coll = null;
			try
			{
				// 1.2.0022 - серийники с локальных дисков (под vmware разных для разных дисков)
				string hswsimple = HddSerial.GetHDDSerial().Trim();
				string msimple = Crypt.GetMD5_ASCII(hswsimple);
				// Same disk test as the indexed method: exactly 40 characters and not starting
				// with the rejected prefix. Any other disk serial moves on to the processor stage.
				if (hswsimple != "" && hswsimple.Length == 40 && !hswsimple.StartsWith("3030303030"))
				{
					hwbase = 1;// (int)GUnicuType.HDD;
					return msimple;
				}

				string pswsimple = "";
				m_searcher.Query = m_queryproc;

				// There is no index here; every processor object is scanned and the last valid
				// ProcessorId wins.
				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("ProcessorId"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 - вдруг мусор, например ' ', на флэшке
							if (sor != "" && sor.Length >= 10)
								pswsimple = sor;
						}
					}
				}

				if (pswsimple != "")
				{
					hwbase = 2;//(int)GUnicuType.PROCESSOR;
					hwcode = Crypt.GetMD5_ASCII(pswsimple);
					return hwcode;
				}

				// Each stage reuses coll, so the previous collection is disposed and cleared
				// before the next query; otherwise only the last one would reach the finally
				// block.
				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string mswsimple = "";

				m_searcher.Query = m_querymoth;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							//HP2000-> CNU8220V9V OEM EAN                                                                                                  SpareNumber:402066-501 HP Option P/N:
							if (sor != "" && sor.Length >= 10 && sor.ToLower().IndexOf("oem")<0)
								mswsimple = sor;
						}
					}
				}

				//1.2.0028
				if (mswsimple != "")
				{
					hwbase = 3;//(int)GUnicuType.MAINBOARD;
					hwcode = Crypt.GetMD5_ASCII(mswsimple);
					return hwcode;
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string bswsimple = "";

				m_searcher.Query = m_querybios;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							if (sor != "" && sor.Length >= 10)
								bswsimple = sor;
						}
					}
				}

				//1.2.0023
				if (bswsimple != "")
				{
					hwbase = 4;//(int)GUnicuType.BIOS;
					hwcode = Crypt.GetMD5_ASCII(bswsimple);
					return hwcode;
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string nswsimple = "";

				m_searcher.Query = m_querynet;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					//1.2.0011
					string curin = "";
					bool isnet = false;
					//1.2.0024 смотрим все (А вдруг переходим на новую сетевуху а новая сбойнет) используем только первый установленный
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							//1.2.0025 Расширим поиск, может не только intel?
							if (pdC.Name.Equals("PNPDeviceID") && pdC.Value.ToString().StartsWith(@"PCI\"))
								isnet = true;

							if (pdC.Name.Equals("MACAddress"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									curin = sor.Replace(":", "");
							}
						}
					}

					// Unlike the other sources, the network stage keeps the first qualifying
					// adapter, since nswsimple is set only while it is still empty.
					if (isnet && curin != "" && nswsimple == "")
					{
						nswsimple = curin;
					}
				}

				//1.2.0022
				if (nswsimple != "")
				{
					hwbase = 5;//(int)GUnicuType.OTHER;
					hwcode = Crypt.GetMD5_ASCII(nswsimple);
					return hwcode;
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string oswsimple = "";

				m_searcher.Query = m_queryos;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							if (sor != "" && sor.Length >= 10)
								oswsimple = sor;
						}
					}
				}

				if (oswsimple != "")
				{
					hwbase = 6;//(int)GUnicuType.OS;
					hwcode = Crypt.GetMD5_ASCII(oswsimple);
					return hwcode;
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}
				
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return "catch";
			}
			finally
			{
				if (searcher != null)
					searcher.Dispose();

				if (coll != null)
					coll.Dispose();
			}

			// Reached only when all six stages found nothing. Callers must check hwbase for 0 to
			// tell this empty-string hash from a real code.
			hwbase = 0;
			return Crypt.GetMD5_ASCII("");
		}

		/// <summary>
		/// Reads all six sources whether or not an earlier one qualifies and appends each non-empty
		/// value with its hash to one log line. It then chooses one value by priority and returns
		/// that value's hash.
		/// </summary>
		public static string GetHWCodeLog(ref int hwbase)
		{
			string hwcode = "";
			string torit = "";

			InitStatic();

			ManagementObjectSearcher searcher = null;
			ManagementObjectCollection coll = null;
			try
			{
				// 1.2.0022 - серийники с локальных дисков (под vmware разных для разных дисков)
				string hswsimple = "";

                // The disk serial is hashed and logged here without the 40-character test; that
                // test is applied only in the selection below.
                hswsimple = HddSerial.GetHDDSerial().Trim();
				hwcode = Crypt.GetMD5_ASCII(hswsimple);
                if (hswsimple != "")
                {
                    // For a 32-character hash the log shows the first 24 characters and then the
                    // last 8 in brackets. A hash shorter than 24 characters would make Substring
                    // throw, and the catch would turn the result into the empty-string hash.
                    torit += "hsr=" + hswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

                string pswsimple = "";
				
				m_searcher.Query = m_queryproc;
				
				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("ProcessorId"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 - вдруг мусор, например ' ', на флэшке
							if (sor != "" && sor.Length >= 10)
								pswsimple = sor;
						}
					}
				}

				// The processor hash is taken even when pswsimple is empty, but it is logged only
				// when a value was found; the same pattern repeats for each source below.
				hwcode = Crypt.GetMD5_ASCII(pswsimple);
                if (pswsimple.Length > 0)
                {
                    torit += "psr=" + pswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string mswsimple = "";

				m_searcher.Query = m_querymoth;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							//HP2000-> CNU8220V9V OEM EAN                                                                                                  SpareNumber:402066-501 HP Option P/N:
							if (sor != "" && sor.Length >= 10 && sor.ToLower().IndexOf("oem")<0)
								mswsimple = sor;
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(mswsimple);
                if (mswsimple.Length > 0)
                {
                    torit += "msr=" + mswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string bswsimple = "";

				m_searcher.Query = m_querybios;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							if (sor != "" && sor.Length >= 10)
								bswsimple = sor;
						}
					}
				}

				//1.2.0023
				hwcode = Crypt.GetMD5_ASCII(bswsimple);
                if (bswsimple.Length > 0)
                {
                    torit += "bsr=" + bswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string nswsimple = "";

				m_searcher.Query = m_querynet;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					//1.2.0011
					string curin = "";
					bool isnet = false;
					//1.2.0024 смотрим все (А вдруг переходим на новую сетевуху а новая сбойнет) используем только первый установленный
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							//1.2.0025 Расширим поиск, может не только intel?
							if (pdC.Name.Equals("PNPDeviceID") && pdC.Value.ToString().StartsWith(@"PCI\"))
								isnet = true;

							if (pdC.Name.Equals("MACAddress"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									curin = sor.Replace(":", "");
							}
						}
					}

					if (isnet && curin != "" && nswsimple == "")
					{
						nswsimple = curin;
					}
				}

				//1.2.0022
				hwcode = Crypt.GetMD5_ASCII(nswsimple);
                if (nswsimple.Length > 0)
                {
                    torit += "nmc=" + nswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string oswsimple = "";

				m_searcher.Query = m_queryos;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.Equals("SerialNumber"))
						{
							string sor = pdC.Value.ToString().Trim();

							//1.2.0022 
							if (sor != "" && sor.Length >= 10)
								oswsimple = sor;
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(oswsimple);
                if (oswsimple.Length > 0)
                {
                    torit += "osr=" + oswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
                }

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

                // 1.2.0101 - Рекомендации. по приоритетам изменим

                string sell = "";
                if (sell == "" && hswsimple != "" && hswsimple.Length == 40 && !hswsimple.StartsWith("3030303030"))
                {
                    hwbase = (int)GUnicuType.HDD;
                    sell = pswsimple;
                }

                // Selection thresholds differ by source: processor, mainboard and network need 10
                // or more characters, BIOS 8 or more, and OS more than 15. Processor, mainboard
                // and BIOS values were already filtered to 10 or more, so for them only emptiness
                // matters, while an OS serial of 10 to 15 characters is logged but never selected.
                if (sell == "" && pswsimple != "" && pswsimple.Length >= 10)
                {
                    hwbase = (int)GUnicuType.PROCESSOR;
                    sell = pswsimple;
                }

                if (sell == "" && mswsimple != "" && mswsimple.Length >= 10)
                {
                    hwbase = (int)GUnicuType.MAINBOARD;
                    sell = mswsimple;
                }

                if (sell == "" && bswsimple != "" && bswsimple.Length >= 8)
                {
                    hwbase = (int)GUnicuType.BIOS;
                    sell = bswsimple;
                }

                if (sell == "" && nswsimple != "" && nswsimple.Length >= 10)
                {
                    hwbase = (int)GUnicuType.OTHER;
                    sell = nswsimple;
                }

                if (sell == "" && oswsimple != "" && oswsimple.Length > 15)
                {
                    hwbase = (int)GUnicuType.OS;
                    sell = oswsimple;
                }

                // If no source was selected, sell is empty, hwbase keeps whatever the caller
                // passed in, and the result is the hash of an empty string.
                hwcode = Crypt.GetMD5_ASCII(sell);
                torit += "sel=" + sell + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";

                // The whole summary, raw serials included, goes out in a single log write after
                // selection.
                LogServer.Log.Write(torit);

                return hwcode;
			}
			catch (Exception ex)
			{
                // On an exception only the error is logged; the code after finally then sets
                // hwbase to 0 and returns the hash of an empty string.
                LogServer.Log.Write(ex.ToString());
			}
			finally
			{
				if (searcher != null)
					searcher.Dispose();

				if (coll != null)
					coll.Dispose();
			}

			hwbase = 0;
			return Crypt.GetMD5_ASCII("");
		}

		/// <summary>
		/// Follows the read-all-then-select flow of GetHWCodeLog but with the star queries. For
		/// each source it collects every non-null property as name = value lines, adds the disk
		/// property list and the onboard devices, and writes everything as one report to CommonLog
		/// under "HW".
		/// </summary>
		public static string GetHWCodeFull(ref int hwbase)
		{
			string hwcode = "";
			string torit = "";

			InitStatic();

			ManagementObjectSearcher searcher = null;
			ManagementObjectCollection coll = null;
			try
			{
				//1.2.0045
				//1.2.0022 - серийники с локальных дисков (под vmware разных для разных дисков)
				string hswsimple = "";

				hswsimple = HddSerial.GetHDDSerial().Trim();
				hwcode = Crypt.GetMD5_ASCII(hswsimple);
				// Each entry of the disk property list is turned to text with ToString and ends
				// with a newline in the report.
				ArrayList arrPro = HddSerial.GetListOfHDDPropertiesAll();
				string arprops = "";
				for (int i = 0; i < arrPro.Count; i++)
				{
					arprops += arrPro[i].ToString() + "\n";
				}
				if (hswsimple != "")
				{
					torit += "hsr=" + hswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				string pswsimple = "";
				string pswprops = "";

				m_searcher.Query = m_fqueryproc;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							if (pdC.Name.Equals("ProcessorId"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 - вдруг мусор, например ' ', на флэшке
								if (sor != "" && sor.Length >= 10)
									pswsimple = sor;
							}
							// Every non-null property, ProcessorId included, is added to the dump
							// whether or not it passed the serial test.
							pswprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(pswsimple);
				if (pswsimple.Length > 0)
				{
					torit += "psr=" + pswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string mswsimple = "";
				string mswprops = "";

				m_searcher.Query = m_fquerymoth;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							if (pdC.Name.Equals("SerialNumber"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								//HP2000-> CNU8220V9V OEM EAN                                                                                                  SpareNumber:402066-501 HP Option P/N:
								if (sor != "" && sor.Length >= 10 && sor.ToLower().IndexOf("oem") < 0)
									mswsimple = sor;
							}
							mswprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(mswsimple);
				if (mswsimple.Length > 0)
				{
					torit += "msr=" + mswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string bswsimple = "";
				string bswprops = "";

				m_searcher.Query = m_fquerybios;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							if (pdC.Name.Equals("SerialNumber"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									bswsimple = sor;
							}
							bswprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(bswsimple);
				if (bswsimple.Length > 0)
				{
					torit += "bsr=" + bswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string nswsimple = "";
				string nswprops = "";

				m_searcher.Query = m_fquerynet;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					//1.2.0011
					string curin = "";
					bool isnet = false;
					// An arrow marker line starts each adapter so the report separates objects.
					// Non-PCI adapters from this unfiltered query are listed but cannot be chosen,
					// because isnet stays false for them.
					nswprops += "---->\n";
					//1.2.0024 смотрим все (А вдруг переходим на новую сетевуху а новая сбойнет) используем только первый установленный
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							//1.2.0025 Расширим поиск, может не только intel?
							if (pdC.Name.Equals("PNPDeviceID") && pdC.Value.ToString().StartsWith(@"PCI\"))
								isnet = true;

							if (pdC.Name.Equals("MACAddress"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									curin = sor.Replace(":", "");
							}

							nswprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
						}
					}

					if (isnet && curin != "" && nswsimple == "")
					{
						nswsimple = curin;
					}
				}

				hwcode = Crypt.GetMD5_ASCII(nswsimple);
				if (nswsimple.Length > 0)
				{
					torit += "nmc=" + nswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				string oswsimple = "";
				string oswprops = "";

				m_searcher.Query = m_fqueryos;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							if (pdC.Name.Equals("SerialNumber"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									oswsimple = sor;
							}
							oswprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
						}
					}
				}

				hwcode = Crypt.GetMD5_ASCII(oswsimple);
				if (oswsimple.Length > 0)
				{
					torit += "osr=" + oswsimple + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

				//1.2.0045
				string onbrdprops = "";

				// Onboard devices are only dumped; nothing from them enters the selection or the
				// hash.
				m_searcher.Query = m_fqueryonbrd;

				coll = m_searcher.Get();

				foreach (ManagementObject mo in coll)
				{
					onbrdprops += "---->\n";
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
                            onbrdprops += pdC.Name + " = " + pdC.Value.ToString() + "\n";
                        }
					}
				}

				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}

                // 1.2.0101 - Рекомендации. по приоритетам изменим

                string sell = "";
                if (sell == "" && hswsimple != "" && hswsimple.Length == 40 && !hswsimple.StartsWith("3030303030"))
				{
					hwbase = (int)GUnicuType.HDD;
					sell = pswsimple;
				}

				if (sell == "" && pswsimple != "" && pswsimple.Length >= 10)
				{
					hwbase = (int)GUnicuType.PROCESSOR;
					sell = pswsimple;
				}

				if (sell == "" && mswsimple != "" && mswsimple.Length >= 10)
				{
					hwbase = (int)GUnicuType.MAINBOARD;
					sell = mswsimple;
				}

				if (sell == "" && bswsimple != "" && bswsimple.Length >= 8)
				{
					hwbase = (int)GUnicuType.BIOS;
					sell = bswsimple;
				}

				if (sell == "" && nswsimple != "" && nswsimple.Length >= 10)
				{
					hwbase = (int)GUnicuType.OTHER;
					sell = nswsimple;
				}

				if (sell == "" && oswsimple != "" && oswsimple.Length > 15)
				{
					hwbase = (int)GUnicuType.OS;
					sell = oswsimple;
				}

				hwcode = Crypt.GetMD5_ASCII(sell);
				torit += "sel=" + sell + "; a=" + hwcode.Substring(0, 24) + "[" + hwcode.Remove(0, 24) + "]; ";

				LogServer.Log.Write(torit);

				// The report orders its sections differently from the reading order and ends with
				// the same summary line written to the main log.
				string rslts = "\n\nHDD:\n" + arprops + "\nOS:\n" + oswprops + "\nBIOS:\n" + bswprops + "\nMainBoard:\n" + mswprops + "\nProcessor:\n" + pswprops + "\nOnBoard:\n" + onbrdprops + "\nNet:\n" + nswprops + "\nResult:\n" + torit + "\n";

				LogServer.CommonLog.Write("HW", rslts);

				return hwcode;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
			}
			finally
			{
				if (searcher != null)
					searcher.Dispose();

				if (coll != null)
					coll.Dispose();
			}

			hwbase = 0;
			return Crypt.GetMD5_ASCII("");
		}
		//1.2.0019
		private static object GetWMIInfo(string field, string table)
		{
			// Runs "Select field From table" on the shared searcher and returns, as a string, the
			// first non-null property whose name equals field ignoring case. It returns null when
			// no object has such a value, or when the query throws after the field and table are
			// logged.
			ManagementObjectSearcher searcher = null;
			ManagementObjectCollection coll = null;
			try
			{
				InitStatic();

				string query = string.Format("Select {0} From {1}", field, table);

				// A new query replaces the shared searcher's Query; the hashing methods set their
				// own Query before every Get, so this does not affect them.
				m_searcher.Query = new SelectQuery(query);

				coll = m_searcher.Get();

				// With several processor objects only the first one's value is returned, so counts
				// such as NumberOfCores describe one object, not a sum.
				foreach (ManagementObject mo in coll)
				{
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null && pdC.Name.ToLower().Equals(field.ToLower()))
						{
							// Returning inside the loop still runs finally, which disposes the
							// collection.
							return pdC.Value.ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(string.Format("WMI err: fld={0}, tab={1}. {2}", field, table, ex.Message));
			}
			finally
			{
				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}

				if (coll != null)
				{
					coll.Dispose();
					coll = null;
				}
			}
			return null;
		}
		public static int GetLogicalProcessorCount()
		{
			// 1 is returned when the property is missing or its text fails to parse; a
			// successfully parsed value is returned as is.
			int ival = 1;

			try
			{
				object objCount = GetWMIInfo("NumberOfLogicalProcessors", "Win32_Processor");
				if (objCount == null)
					return ival;

				return int.Parse(objCount.ToString());
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return ival;
			}
		}
		/// <summary>
		/// Unlike the overload above, failure is reported as false and count is left as the caller
		/// passed it.
		/// </summary>
		public static bool GetLogicalProcessorCount(ref int count)
		{
			try
			{
				object objCount = GetWMIInfo("NumberOfLogicalProcessors", "Win32_Processor");
				if (objCount == null)
					return false;

				count = int.Parse(objCount.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetCoresCount(ref int ival)
		{
			try
			{
				// The ref getters from here on share this shape: true only after a successful
				// conversion, and false for a missing property or for a logged parse exception,
				// with the ref argument untouched.
				object objProp = GetWMIInfo("NumberOfCores", "Win32_Processor");
				if (objProp == null)
					return false;

				ival = int.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetProcessorName(ref string sval)
		{
			try
			{
				object objProp = GetWMIInfo("Name", "Win32_Processor");
				if (objProp == null)
					return false;

				sval = objProp.ToString();
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetLoadPercentage(ref decimal dval)
		{
			try
			{
				object objProp = GetWMIInfo("LoadPercentage", "Win32_Processor");
				if (objProp == null)
					return false;

				// The value arrives as an object and is parsed from its ToString text, so a
				// fractional or non-numeric text raises and yields false.
				dval = decimal.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetOsCaption(ref string sval)
		{
			try
			{
				object objProp = GetWMIInfo("Caption", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				sval = objProp.ToString();
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetOsSpVersion(ref string sval)
		{
			try
			{
				// A null property value gives false rather than an empty string, so callers must
				// handle the false case before using sval.
				object objProp = GetWMIInfo("CSDVersion", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				sval = objProp.ToString();
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}

		//19920101000000.000000+180
		public static bool GetOsInstallDate(ref DateTime dtval)
		{
			try
			{
				object objProp = GetWMIInfo("InstallDate", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				string sprop = objProp.ToString();
				// Only the text before the first dot is parsed as yyyyMMddHHmmss; the fractional
				// seconds and the trailing offset are dropped, so the DateTime carries no zone and
				// its Kind is Unspecified.
				dtval = DateTime.ParseExact(sprop.Split('.')[0], "yyyyMMddHHmmss", null);
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetOsBootupDate(ref DateTime dtval)
		{
			try
			{
				object objProp = GetWMIInfo("LastBootUpTime", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				string sprop = objProp.ToString();
				// Same conversion as the install date, so the boot time also loses its offset.
				dtval = DateTime.ParseExact(sprop.Split('.')[0], "yyyyMMddHHmmss", null);
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetTotalVirtualMemory(ref decimal dval)
		{
			try
			{
				object objProp = GetWMIInfo("TotalVirtualMemorySize", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				// Memory sizes are parsed as reported with no unit conversion; each memory getter
				// runs its own query, so related totals and free values come from separate reads.
				dval = decimal.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetTotalVisibleMemory(ref decimal dval)
		{
			try
			{
				object objProp = GetWMIInfo("TotalVisibleMemorySize", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				dval = decimal.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetFreeVirtualMemory(ref decimal dval)
		{
			try
			{
				object objProp = GetWMIInfo("FreeVirtualMemory", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				dval = decimal.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}
		public static bool GetFreePhysicalMemory(ref decimal dval)
		{
			try
			{
				object objProp = GetWMIInfo("FreePhysicalMemory", "Win32_OperatingSystem");
				if (objProp == null)
					return false;

				dval = decimal.Parse(objProp.ToString());
				return true;
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
				return false;
			}
		}


		/// <summary>
		/// Returns the MAC of the index-th adapter, in WMI order, that has a PCI PNP id and a MAC
		/// of at least 10 characters. Colons are kept here, unlike in the hashing paths, and "" is
		/// returned when fewer adapters qualify or the query fails.
		/// </summary>
		public static string GetMacAddress(int index)
		{
			InitStatic();

			ManagementObjectSearcher searcher = null;
			ManagementObjectCollection coll = null;
			try
			{
				m_searcher.Query = m_querynet;

				coll = m_searcher.Get();

				int indexN = 0;
				foreach (ManagementObject mo in coll)
				{
					//1.2.0c
					string curin = "";
					bool isnet = false;
					//смотрим все (А вдруг переходим на новую сетевуху а новая сбойнет) используем только первый установленный
					foreach (PropertyData pdC in mo.Properties)
					{
						if (pdC.Value != null)
						{
							//Расширим поиск, может не только intel?
							if (pdC.Name.Equals("PNPDeviceID") && pdC.Value.ToString().StartsWith(@"PCI\"))
								isnet = true;

							if (pdC.Name.Equals("MACAddress"))
							{
								string sor = pdC.Value.ToString().Trim();

								//1.2.0022 
								if (sor != "" && sor.Length >= 10)
									curin = sor;
							}
						}
					}

					if (isnet && curin != "")
					{
						if (indexN == index)
						{
							// Returning from inside both loops still runs finally, so the
							// collection is disposed.
							return curin;
						}
						indexN++;
                    }
                }
			}
			catch (Exception ex)
			{
                LogServer.Log.Write(ex.ToString());
			}
			finally
			{
				if (searcher != null)
					searcher.Dispose();

				if (coll != null)
					coll.Dispose();
			}

			return "";
		}

		/// <summary>
		/// One searcher serves every query in the class; its Query is reassigned before each Get,
		/// so a query assignment and the Get that uses it must stay together.
		/// </summary>
		private static ManagementObjectSearcher m_searcher = null;

		//1.2.0016
		private static SelectQuery m_queryproc = null;
		/// <summary>
		/// These stay null until InitStatic runs.
		/// </summary>
		private static SelectQuery m_querymoth = null;
		private static SelectQuery m_querybios = null;
		private static SelectQuery m_querynet = null;
		private static SelectQuery m_queryos = null;

		private static SelectQuery m_fqueryproc = null;
		private static SelectQuery m_fquerymoth = null;
		private static SelectQuery m_fquerybios = null;
		private static SelectQuery m_fquerynet = null;
		private static SelectQuery m_fqueryos = null;

		private static SelectQuery m_fqueryonbrd = null;

		/// <summary>
		/// Holds the last non-empty hash produced by the indexed GetHWCodeSimple and is written in
		/// its finally block.
		/// </summary>
		private static string m_LastGcauto = "";
		/// <summary>
		/// Set only through SetLastCached and returned by GetLastCachedMD5 and GetLastCachedHW.
		/// </summary>
		private static string m_LastGcset = "";
		private static string m_LastGhset = "";
		private static int m_LastGbset = 0;

		/// <summary>
		/// Tick count of the first GetHWCodeSimple call of either overload, cast to uint; 0 means
		/// not yet recorded.
		/// </summary>
		private static uint m_TickAtStart = 0;
	}
}
