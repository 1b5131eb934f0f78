/*
 * Detects a licensing dongle and reports its nine-digit id and its serial. CheckExists tries a
 * WIBU key manager and then a Sent one; on a value between 100000000 and 999999999 it stores the
 * manager, id and serial in static fields. When CycleThread is set, it also starts a background
 * thread that re-reads the key every two seconds, updates or clears those fields and stamps
 * m_LastThreadTick. GetId9Int and GetSerial answer from the fields while that thread has ticked
 * within 180 seconds, and otherwise probe again. CycleThread must be true before the first check
 * for polling to start.
 */
using System;
using lanvaria.KeyManager;
using System.Threading;


namespace lanvaria.Service.KMLicense
{
	/// <summary>
	/// Summary description for Dongle.
	/// </summary>
	public class Dongle
	{
		private Dongle()
		{
		}

		
		/// <summary>
		/// Nothing in this class sets it, so each WaitOne runs to its full timeout and acts as a
		/// pause.
		/// </summary>
		private static ManualResetEvent m_StopEvent = new ManualResetEvent(false);

		//////////// keyinfo /////////////
		private static int m_KeySerial = 0;
		/// <summary>
		/// Last id read from the key; 0 means no dongle, and the getters then return 0.
		/// </summary>
		private static int m_KeyId = 0;

		private static bool m_CycleThread = false;
		/// <summary>
		/// True selects polling in a background thread; false makes every query probe the dongle
		/// directly.
		/// </summary>
		public static bool CycleThread{ get{ return m_CycleThread; } set{ m_CycleThread = value; } }


		/// <summary>
		/// TickCount at the start of the thread's latest pass. Unsigned subtraction keeps the
		/// elapsed time right when TickCount wraps.
		/// </summary>
		private static uint m_LastThreadTick = 0;
		private static bool m_ThreadActive = false;
		/// <summary>
		/// Set when a query finds the thread stale. After that, getters return 0 while the thread
		/// is inactive instead of probing on every call.
		/// </summary>
		private static bool m_FirstCheck = false;

		/// <summary>
		/// True only while the thread runs and has ticked within 180000 ms. Example: tick 1000, now
		/// 200000 gives 199000 &gt; 180000, so stale.
		/// </summary>
		private static bool CheckActive()
		{
			int timeout = 180 * 1000;
			uint ticks = (uint)Environment.TickCount - m_LastThreadTick;
			if (ticks > timeout || !m_ThreadActive)
				return false;
			return true;
		}
		/// <summary>
		/// Same staleness test with a caller-given timeout in milliseconds. When stale, it restarts
		/// the polling thread and returns false; true means the thread was already fresh.
		/// </summary>
		public static bool CheckActiveStart(int timeout)
		{
			//timeout - милисекунд
			uint ticks = (uint)Environment.TickCount - m_LastThreadTick;
			if (ticks > timeout || !m_ThreadActive)
			{
				if (m_ThreadActive)
				{
					m_kt.Abort();
					m_kt.Join();
				}
				m_ThreadActive = true;
				m_kt = new Thread(new ThreadStart(KeyThreadFunc), 128*1024);
				m_kt.IsBackground = true;
				m_kt.Start();
				return false;
			}
			return true;
		}
		

		/// <summary>
		/// Each pass reads the serial, retrying after GetLicense and then after InitFirstCall. On
		/// success with a new serial, it reads the id at a location chosen by DsnN (1, 2 or 5; any
		/// other value leaves the id unchanged). On failure, it clears id and serial. The finally
		/// clears m_ThreadActive, so CheckActive turns false once the loop ends.
		/// </summary>
		private static void KeyThreadFunc()
		{
			try
			{
				bool fTerminate = false;

				while (!fTerminate && m_CycleThread)
				{
					// Stamped before the key calls, so the thread counts as active even while a
					// call is slow.
					m_LastThreadTick = (uint)Environment.TickCount;
					
					int e = 0;
					uint serial = 0;
					if (m_KM == null)
					{
						LogServer.Log.Write("KEYM is null!!");
						// A non-zero code sends this pass into the lost-dongle branch.
						e = 255;
					}
					else
					{
						e = m_KM.ReadSerial(out serial);
						if (e != 0)
						{
							e = m_KM.GetLicense();
							if (e == 0)
							{
								e = m_KM.ReadSerial(out serial);
							}
						}
						if (e != 0)
						{
							e = m_KM.InitFirstCall();
							if (e == 0) 
								e = m_KM.ReadSerial(out serial);
						}
					}

					if (e == 0)
					{
						if (serial != m_KeySerial)
						{
							uint vall;
							switch (m_KM.DsnN)
							{
								case 1:
									{
										e = m_KM.ReadInt(131100, out vall);
										if (e != 0)
											m_KeyId = 0;
										else m_KeyId = (int)vall;
									}
									break;
								case 2:
									{
										e = m_KM.ReadInt(131080, out vall);
										if (e != 0)
											m_KeyId = 0;
										else m_KeyId = (int)vall;
									}
									break;
								case 5:
									{
										e = m_KM.ReadInt(8, out vall);
										if (e != 0)
											m_KeyId = 0;
										else m_KeyId = (int)vall;
									}
									break;
							}
							// The serial is stored only with a valid id, so after a failed id read
							// the next pass tries the id again.
							if (m_KeyId!=0)
							{
								m_KeySerial = (int)serial;
							}
							LogServer.Log.Write(string.Format("Detected dongle: {0}", m_KeyId));
						}
					}
					else
					{
						LogServer.Log.Write(string.Format("Lost dongle: {0}", m_KeyId));
						m_KeyId = 0;
						m_KeySerial = 0;
						// Together with the 2 s wait below, a lost dongle is retried about once a
						// minute.
						m_StopEvent.WaitOne(58 * 1000, false);
					}
					m_StopEvent.WaitOne(2000, false);
				}
			}
			finally
			{
				m_ThreadActive = false;
			}
		}

		private static IKeyManager m_KM=null;
		private static Thread m_kt=null;
		/// <summary>
		/// While polling is fresh, it answers from m_KeyId without touching the key. Otherwise it
		/// tries each manager in turn; an error moves on to the next manager. A value is accepted
		/// only in the range 100000000 to 999999999.
		/// </summary>
		public static bool CheckExists()
		{		
			if (m_CycleThread)
			{
				if (CheckActive())
				{
					return m_KeyId!=0;
				}
				else
					m_FirstCheck = true;
			}

			int e = 0;
			uint serial = 0;
			uint DesignId = 0;
			uint val = 0;
			for(int i=0;i<2;i++)
			{
				switch(i)
				{
					case 0://wibu
						try
						{
							if (!ServiceChecker.CheckWibu())
								continue;
							IKeyManager wibu = new KeyManagerWIBU();
							e = wibu.GetLicense();
							if (e != 0)
								break;
							e = wibu.ReadDesignId(out DesignId);
							if (e != 0)
								break;
							e = wibu.ReadInt(8, out val);
							if (e != 0)
								break;
							if (val > 99999999 && val < 1000000000)
							{
								m_KM = wibu;
								m_KeyId = (int)val;
								// This path reads no serial, so the stored serial is 0.
								m_KeySerial = (int)serial;
								if (m_CycleThread)
								{
									m_ThreadActive = true;
									m_kt = new Thread(new ThreadStart(KeyThreadFunc), 128*1024);
									m_kt.IsBackground = true;
									m_kt.Start();
								}
								return true;
							}
						}
						catch (Exception ex)
						{
							LogServer.Log.Write(ex.ToString());
						}
						break;
					case 1://sent
						try
						{
							KeyManagerSent sent = new KeyManagerSent();
							e = sent.InitApi();
							if(e != 0) 
								break;
							e = sent.InitFirstCall();
							if(e != 0)
								break;
							// For DsnN 1 or 2, every read must succeed. A failure continues the
							// outer loop, which ends it, since this is the last manager.
							switch(sent.DsnN)
							{
								case 1:
									e = sent.ReadSerial(out serial);
									if (e != 0)
										continue;
									e = sent.ReadInt(131100, out val);
									if (e != 0)
										continue;
									e = sent.ReadInt(65546, out DesignId);
									if (e != 0)
										continue;
									break;
								case 2:
									e = sent.ReadSerial(out serial);
									if (e != 0)
										continue;
									e = sent.ReadInt(131080, out val);
									if (e != 0)
										continue;
									e = sent.ReadInt(65546, out DesignId);
									if (e != 0)
										continue;
									break;
							}
							if (val > 99999999 && val < 1000000000)
							{
								m_KM = sent;
								m_KeyId = (int)val;
								m_KeySerial = (int)serial;
								if (m_CycleThread)
								{
									m_ThreadActive = true;
									m_kt = new Thread(new ThreadStart(KeyThreadFunc), 128*1024);
									m_kt.IsBackground = true;
									m_kt.Start();
								}
								return true;
							}
						}
						catch (Exception ex)
						{
							LogServer.Log.Write(ex.ToString());
						}
						break;
				}
			}
						
			return false;
		}

		/// <summary>
		/// An empty string stands for no valid dongle.
		/// </summary>
		public static string GetId9()
		{
			int Id = GetId9Int();
			if (Id == 0)
				return "";
			return Id.ToString();
		}
		/// <summary>
		/// When polling, a fresh thread gives the cached id. A stale thread gets one CheckExists
		/// probe, then 0 on later stale calls because that probe sets m_FirstCheck. Without
		/// polling, every call probes.
		/// </summary>
		public static int GetId9Int()
		{
			if (m_CycleThread)
			{
				if (CheckActive())
				{
					if(m_KeyId!=0)
						return m_KeyId;
					return 0;
				}
				else
				{
					if (m_FirstCheck)
						return 0;
					if(CheckExists())
						return m_KeyId;
					else
						return 0;
				}
			}
			else
			{
				if(CheckExists())
					return m_KeyId;
				return 0;
			}
		}
		/// <summary>
		/// Same decision path as GetId9Int, returning the serial instead.
		/// </summary>
		public static int GetSerial()
		{
			if (m_CycleThread)
			{
				if (CheckActive())
				{
					if(m_KeySerial!=0)
						return m_KeySerial;
					return 0;
				}
				else
				{
					if (m_FirstCheck)
						return 0;
					if(CheckExists())
						return m_KeySerial;
					else
						return 0;
				}
			}
			else
			{
				if(CheckExists())
					return m_KeySerial;
				return 0;
			}
		}
	}
}
