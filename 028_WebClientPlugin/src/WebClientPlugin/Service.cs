/*
 * Static partial service methods that run database stored procedures, send HTTP requests through
 * an asynchronous request component, and apply application updates. Web requests block the caller:
 * internal_MakeWebRequest registers a WaitObject in MRESHASH under a new Guid, starts the request
 * with async_OnWebResult as the callback, and waits on the event that the callback sets after it
 * fills in the result fields. The module-query helpers build command text with string.Format, pass
 * their string arguments through GetDbStr, and map the returned rows into CModuleData.
 * UpdateApplication takes an archive either from a local file or from a download, checks
 * privileges and the shared counters under m_Lock, then hands the archive path to the server for a
 * plugin update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using lanvaria.Objects;
using System.Data;
using lanvaria.Tcp;
using lanvaria.LogServer;
using System.Threading;
using System.IO;


namespace WebClientPlugin
{
	partial class Service
	{
		// Инициализация сервиса
		public static void Init(GeneralClass manager)
		{
			// Keeps the manager in a static field shared by the partial class.
			m_Manager = manager;
		}

		/// <summary>
		/// Callback from the request component. The "id" entry is the Guid under which
		/// internal_MakeWebRequest stored its WaitObject, so the result reaches the waiting caller.
		/// Any exception is swallowed, and the waiter then runs into its timeout.
		/// </summary>
		private static void async_OnWebResult(Hashtable hash)
		{
			try
			{
				Guid	guidmrw			= Utils.IsNullGuid(hash["id"], Guid.Empty);
				// A missing or unknown id gives null here, and every later write is guarded, so a
				// callback that arrives after the waiter removed its entry does nothing.
				var		waitobject		= MRESHASH[guidmrw] as WaitObject;

				// Получаем код результата запроса
				var	responsecode		= Utils.IsNullInt(hash["resultcode"], -1);
				if (waitobject != null)
				{
					waitobject.ResponseCode = responsecode;
				}
				
				switch (responsecode)
				{
					// Если успех
					case 0:
					{
						// On success the body arrives base64-encoded. It is decoded into the
						// string that the caller later reads as ResponseContent.
						var responsecontent = Crypt.FromB64(Utils.IsNullString(hash["responsecontent"], ""));
						if (waitobject != null)
						{
							waitobject.ResponseContent = responsecontent;
						}
					}
					break;

					// Если требуется авторизация домена
					case 1:
					{
						var domain = Utils.IsNullString(hash["domain"], "");
					}
					break;

					// Если ошибка веб-запроса
					default:
					{
						Utils.IsNullString(hash["domain"], "");
						// Any other code records the "error" value, or 0 if absent.
						// internal_MakeWebRequest reports code 2 as HttpError and other codes as
						// HttpUndefined.
						var error = Utils.IsNullInt(hash["error"], 0);
						if (waitobject != null)
						{
							waitobject.ResponseErrorCode = error;
						}
					}
					break;
				}

				if (waitobject != null)
				{
					// Event is null once the waiter's finally block has run, so a late callback
					// does not set a closed handle.
					if (waitobject.Event != null)
					{
						waitobject.Event.Set();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Turns the asynchronous request into a blocking call. The WaitObject goes out through the
		/// out parameter, so callers can read the content and the error code even when the result
		/// is a failure.
		/// </summary>
		private static EWebResult internal_MakeWebRequest(string url, int timeout, Encoding responseencoding, out WaitObject waitobject)
		{
			Guid				guidmrw					= Guid.NewGuid();
			ManualResetEvent	resetevent				= new ManualResetEvent(false);
			waitobject									= new WaitObject(resetevent);
			// The entry must be in the table before Start is called; otherwise a fast callback
			// finds no WaitObject and the caller waits out the full timeout.
			lock (MRESHASH.SyncRoot)
			{
				MRESHASH[guidmrw]					= waitobject;
			}

			try
			{
				var processhash				= new MethodInvokerHash(async_OnWebResult);
				var param					= new Hashtable();
				param["id"]					= guidmrw;
				param["maxredirectcount"]	= 20;
				param["url"]				= url;
				param["methodid"]			= 1;
				param["HttpWebRequestOldProperties"]	= false;
				param["HttpWebRequestKeepAlive"]		= true;

				// Extract proxy params, if exist
				var		commandtext			= "exec dbo.WO_Settings_GetProxy";
				DataSet ds				= null;
				// Proxy settings are added only when the procedure returns a row with at least
				// seven columns; otherwise the request goes without proxy parameters. Login and
				// password are added only when useauth is true.
				if (QueryToServer.ExecDbProcSelf(commandtext, out ds) && ds != null && ds.Tables.Count > 0)
				{
					var dt = ds.Tables[0];
					if (dt.Rows.Count > 0 && dt.Columns.Count >= 7)
					{
						param["useproxy"]				= Utils.IsNullBool(dt.Rows[0]["useproxy"], false);
						param["proxyaddr"]				= Utils.IsNullString(dt.Rows[0]["addr"], "");
						param["proxyport"]				= Utils.IsNullInt(dt.Rows[0]["port"], 0);
						if (Utils.IsNullBool(dt.Rows[0]["useauth"], false))
						{
							param["proxylogin"]				= Utils.IsNullString(dt.Rows[0]["login"], "");
							param["proxypass"]				= Utils.IsNullString(dt.Rows[0]["pass"], "");
						}
					}
				}

				// Регистрационный номер
				param["regserial"]					= m_LanvariaRegSerial;
				param["requestcontentencoding"]		= Encoding.UTF8.HeaderName;

				param["waittype"]			= 2;			// Ждать ответа асинхронно
				param["timeoutms"]			= timeout;		// Таймаут запроса
				param["responseencoding"]	= responseencoding.HeaderName;		// Кодировка ответа

				param["debuglog"]			= true;			// Для отладки
				param["debuglogcontent"]	= false;		// Для отладки

				Log.Write("WebRequest in debug mode. See commonlog for details.");

				CWebRequest webrequest	= new CWebRequest();
				webrequest.Start(param, processhash);
				
				// The wait is one second longer than the request timeout, which leaves time for
				// the component's own timeout result to arrive. For example, 20000 ms gives a
				// 21000 ms wait before TimeoutEvent.
				if (!resetevent.WaitOne(timeout + 1000))
				{
					return EWebResult.TimeoutEvent;
				}
			}
			finally
			{
				// Runs on every exit, including the timeout return. The entry is removed and Event
				// cleared before the handle is closed, so the callback's null check keeps it off
				// the disposed event.
				lock (MRESHASH.SyncRoot)
				{
					MRESHASH.Remove(guidmrw);
				}
				waitobject.Event = null;
				resetevent.Close();
				resetevent.Dispose();
			}

			// Maps the code left by the callback: 0 is Success, 1 is HttpTimeout and 2 is
			// HttpError. -1 (no code received) and any other value give HttpUndefined.
			switch (waitobject.ResponseCode)
			{
				case -1:
					return EWebResult.HttpUndefined;
				case 0:
					return EWebResult.Success;
				case 1:
					return EWebResult.HttpTimeout;
				case 2:
					return EWebResult.HttpError;
			}

			return EWebResult.HttpUndefined;
		}

		// Удаление базы данных
		private static bool internal_DropModuleDB(string moduleid, string moduledbuser, string moduledbpass, string moduledbname, string oktelldb, string oktellccdb, string oktellsettingsdb, bool removerights)
		{
			// Name, user and password must be non-blank; otherwise false is returned without
			// running any command.
			if (string.IsNullOrWhiteSpace(moduledbname))
				return false;

			if (string.IsNullOrWhiteSpace(moduledbuser))
				return false;

			if (string.IsNullOrWhiteSpace(moduledbpass))
				return false;

			// The module database name fills both @s_moduledbname and @moduledbname. Every string
			// passes through GetDbStr, so embedded quotes are doubled, and removerights becomes 1
			// or 0.
			var commandtext	= string.Format(@"
exec dbo.WO_Database_ModuleRemove
    @moduledbuser='{0}', 
    @moduledbpass='{1}', 
    @s_moduledbname='{2}', 
    @moduledbname='{3}', 
    @oktelldb='{4}', 
    @oktellccdb='{5}', 
    @oktellsettingsdb='{6}',
    @moduleid='{7}',
    @removerights={8}
"
					, GetDbStr(moduledbuser)
					, GetDbStr(moduledbpass)
					, GetDbStr(moduledbname)
					, GetDbStr(moduledbname)
					, GetDbStr(oktelldb)
					, GetDbStr(oktellccdb)
					, GetDbStr(oktellsettingsdb)
					, GetDbStr(moduleid)
					, (removerights)?(1):(0)
			);

			DataSet	tempds	= null;
			// Returns whatever ExecDbProcSelf reports; the returned data set is not inspected.
			return QueryToServer.ExecDbProcSelf(commandtext, out tempds);
		}


		// Проверка существования модуля в базе данных для старого формата - по коду
		private static EDbModuleExistsResult internal_CheckModuleExistsDB(string moduleid)
		{
			var commandtext	= string.Format(@"
exec dbo.WO_InstalledModules_CheckExists 
    @modulecode='{0}'
", GetDbStr(moduleid));

			DataSet	tempds	= null;
			// The call's return value is ignored; success is judged only from the data set below.
			QueryToServer.ExecDbProcSelf(commandtext, out tempds);
			// Any missing piece counts as ErrorQuery: no data set or table, a first column not
			// captioned "result" (compared case-insensitively), no rows, or a null first cell.
			if (tempds == null
				|| tempds.Tables.Count == 0
				|| tempds.Tables[0].Columns[0].Caption.ToLower() != "result"
				|| tempds.Tables[0].Rows.Count == 0
				|| tempds.Tables[0].Rows[0].IsNull(0))
			{
				return EDbModuleExistsResult.ErrorQuery;
			}

			// A value that converts to true means Exists. Anything else means NotExists, including
			// a value that cannot be converted and so defaults to false.
			if (Utils.IsNullBool(tempds.Tables[0].Rows[0].ItemArray[0], false))
			{
				return EDbModuleExistsResult.Exists;
			}
			return EDbModuleExistsResult.NotExists;
		}

		// Получить данные модуля по идентификатору
		private static EDbModuleExistsResult internal_GetModuleDB(string moduleid, out CModuleData moduledata)
		{
			var commandtext	= string.Format(@"
exec WO_InstalledModules_Get 
    @modulecode='{0}'
", GetDbStr(moduleid));

			DataSet	tempds	= null;
			QueryToServer.ExecDbProcSelf(commandtext, out tempds);
			if (tempds == null || tempds.Tables.Count == 0)
			{
				moduledata = null;
				return EDbModuleExistsResult.ErrorQuery;
			}

			// An empty table or a null first cell means the module is unknown. On both failure
			// paths up to here moduledata is null.
			if (tempds.Tables[0].Rows.Count == 0 || tempds.Tables[0].Rows[0].IsNull(0))
			{
				moduledata = null;
				return EDbModuleExistsResult.NotExists;
			}

			// From here moduledata stays assigned even if mapping fails, so the ErrorQuery return
			// from the catch hands the caller a partly filled object.
			moduledata = new CModuleData();
			try
			{
				moduledata.id						= Utils.IsNullGuid(tempds.Tables[0].Rows[0]["id"], Guid.Empty);
				moduledata.code						= Utils.IsNullString(tempds.Tables[0].Rows[0]["code"], "");
				moduledata.name						= Utils.IsNullString(tempds.Tables[0].Rows[0]["name"], "");
				moduledata.description				= Utils.IsNullString(tempds.Tables[0].Rows[0]["descr"], "");
				moduledata.version					= Utils.IsNullString(tempds.Tables[0].Rows[0]["ver"], "");
				moduledata.appversion				= Utils.IsNullString(tempds.Tables[0].Rows[0]["appver"], "");
				moduledata.dtutccreation			= Utils.IsNullDateTime(tempds.Tables[0].Rows[0]["dtcreation"], DateTime.MinValue);
				moduledata.creatorid				= Utils.IsNullGuid(tempds.Tables[0].Rows[0]["creatorid"], Guid.Empty);
				moduledata.dbname					= Utils.IsNullString(tempds.Tables[0].Rows[0]["dbname"], "");
				moduledata.dbuserlogin				= Utils.IsNullString(tempds.Tables[0].Rows[0]["dbuserlogin"], "");
				moduledata.dbuserpass				= Utils.IsNullString(tempds.Tables[0].Rows[0]["dbuserpass"], "");
				moduledata.dblastupdatefile			= Utils.IsNullString(tempds.Tables[0].Rows[0]["dblastupdatefile"], "");
				moduledata.wwwrelativepath			= Utils.IsNullString(tempds.Tables[0].Rows[0]["wwwrelativepath"], "");
				moduledata.manifestjson				= Utils.IsNullString(tempds.Tables[0].Rows[0]["manifest"], "");
				// The manifest JSON is parsed into a Hashtable; a parse result of any other type
				// leaves manifesthash null.
				moduledata.manifesthash				= ParserJSON.Parse(moduledata.manifestjson) as Hashtable;

				if (!string.IsNullOrEmpty(moduledata.dbuserpass))
				{
					// Non-empty passwords pass through DecryptPass, which returns the text
					// unchanged.
					moduledata.dbuserpass	= DecryptPass(moduledata.dbuserpass);
				}
			}
			catch
			{
				return EDbModuleExistsResult.ErrorQuery;
			}
			return EDbModuleExistsResult.Exists;
		}

		// Получить данные всех модулей
		internal static EDbModuleExistsResult internal_GetModulesDB(out List<CModuleData> moduledatacoll)
		{
			// The out list is never null, even on error.
			moduledatacoll = new List<CModuleData>();

			var commandtext	= @"exec WO_InstalledModules_Get";
			DataSet	tempds	= null;
			// Without @modulecode the procedure is called for all modules. Only the first row is
			// checked for a null first cell before every row is mapped.
			QueryToServer.ExecDbProcSelf(commandtext, out tempds);
			if (tempds == null || tempds.Tables.Count == 0)
			{
				moduledatacoll = new List<CModuleData>();
				return EDbModuleExistsResult.ErrorQuery;
			}

			if (tempds.Tables[0].Rows.Count == 0 || tempds.Tables[0].Rows[0].IsNull(0))
			{
				moduledatacoll = new List<CModuleData>();
				return EDbModuleExistsResult.NotExists;
			}

			moduledatacoll = new List<CModuleData>();
			for (int i = 0; i < tempds.Tables[0].Rows.Count; i++)
			{
				var moduledata = new CModuleData();
				// A row that fails to map is still added, with the fields set before the
				// exception. The list therefore holds one entry per returned row.
				try
				{
					moduledata.id						= Utils.IsNullGuid(tempds.Tables[0].Rows[i]["id"], Guid.Empty);
					moduledata.code						= Utils.IsNullString(tempds.Tables[0].Rows[i]["code"], "");
					moduledata.name						= Utils.IsNullString(tempds.Tables[0].Rows[i]["name"], "");
					moduledata.description				= Utils.IsNullString(tempds.Tables[0].Rows[i]["descr"], "");
					moduledata.version					= Utils.IsNullString(tempds.Tables[0].Rows[i]["ver"], "");
					moduledata.appversion				= Utils.IsNullString(tempds.Tables[0].Rows[i]["appver"], "");
					moduledata.dtutccreation			= Utils.IsNullDateTime(tempds.Tables[0].Rows[i]["dtcreation"], DateTime.MinValue);
					moduledata.creatorid				= Utils.IsNullGuid(tempds.Tables[0].Rows[i]["creatorid"], Guid.Empty);
					moduledata.dbname					= Utils.IsNullString(tempds.Tables[0].Rows[i]["dbname"], "");
					moduledata.dbuserlogin				= Utils.IsNullString(tempds.Tables[0].Rows[i]["dbuserlogin"], "");
					moduledata.dbuserpass				= Utils.IsNullString(tempds.Tables[0].Rows[i]["dbuserpass"], "");
					moduledata.dblastupdatefile			= Utils.IsNullString(tempds.Tables[0].Rows[i]["dblastupdatefile"], "");
					moduledata.wwwrelativepath			= Utils.IsNullString(tempds.Tables[0].Rows[i]["wwwrelativepath"], "");
					moduledata.manifestjson				= Utils.IsNullString(tempds.Tables[0].Rows[i]["manifest"], "");
					moduledata.manifesthash				= ParserJSON.Parse(moduledata.manifestjson) as Hashtable;

					if (!string.IsNullOrEmpty(moduledata.dbuserpass))
					{
						moduledata.dbuserpass	= DecryptPass(moduledata.dbuserpass);
					}
					
				}
				catch
				{
				}

				moduledatacoll.Add(moduledata);
			}

			// Exists is returned whenever rows came back, even if some of them failed to map.
			return EDbModuleExistsResult.Exists;
		}

		// Заглушка - для хранения пароля базы данных
		private static string EncryptPass(string pass)
		{
			return pass;
		}

		// Заглушка - для извлечения пароля базы данных
		private static string DecryptPass(string passencr)
		{
			return passencr;
		}

		// Преобразовывает строку, для вставки в БД - чтобы не возникало ошибок при наличии ' в строке
		internal static string GetDbStr(string valstr)
		{
			// Null and empty input are returned as they are.
			if (string.IsNullOrEmpty(valstr))
			{
				return valstr;
			}

			var	sb	= new StringBuilder();

			var	start	= 0;
			var end		= valstr.IndexOf("'", start);
			
			// Input without a quote is returned unchanged, without building a copy.
			if (end < 0)
			{
				return valstr;
			}
			
			// Each quote is copied as two quotes; e.g. "O'Brien" gives "O" + "''" + "Brien" =
			// "O''Brien". The final Append adds the text after the last quote, which is empty when
			// the input ends with a quote.
			while (end >= 0)
			{
				sb.Append(valstr.Substring(start, end - start));
				sb.Append("''");
				
				start	= end + 1;
				end 	= valstr.IndexOf("'", start);
			}
			sb.Append(valstr.Substring(start, valstr.Length - start));

			return sb.ToString();
		}

		// Функция выбора языка
		internal static string GetLangValue(Hashtable langhash)
		{

			var value	= "";
			if (langhash != null)
			{
				// Keys are copied in lower case so that lookups ignore case. Non-string or empty
				// keys are dropped, and when two keys differ only in case, the one enumerated
				// later wins.
				var hash	= new Hashtable();
				foreach (DictionaryEntry kv in langhash)
				{
					var key	= kv.Key as string;
					if (!string.IsNullOrEmpty(key))
					{
						hash[key.ToLower()] = kv.Value;
					}
				}

				var curlang	= m_ServerLangCode.ToLower();
				// At most three lookups are made. A continue jumps to the loop test, which stops
				// because value is now non-blank. Trace for server code "de" with only "EN"
				// present: at i=0 hash["de"] is blank, so curlang becomes en; at i=1 the en text
				// is returned.
				for (var i = 0; i < 3 && string.IsNullOrWhiteSpace(value); i++)
				{
					switch (curlang)
					{
						case "ru":
						case "rus":
						case "рус":
							value	= Utils.IsNullString(hash["ru"], "");
							if (!string.IsNullOrWhiteSpace(value))
							{
								continue;
							}
							// When neither ru nor en is present, the loop tries ru, en, ru and
							// ends with a blank value.
							curlang	= "en";
							break;

						case "en":
						case "eng":
							value	= Utils.IsNullString(hash["en"], "");
							if (!string.IsNullOrWhiteSpace(value))
							{
								continue;
							}
							curlang	= "ru";
							break;

						default:
							value	= Utils.IsNullString(hash[curlang], "");
							if (string.IsNullOrWhiteSpace(value))
							{
								curlang = "en";
							}
							break;
					}
				}

				// Last resort: the value of the first entry that the original Hashtable
				// enumerates, whose order is not the insertion order. A non-string value gives an
				// empty string.
				if (string.IsNullOrWhiteSpace(value))
				{
					var enumer	= langhash.GetEnumerator();
					if (enumer.MoveNext())
					{
						value		= Utils.IsNullString(enumer.Value as string, "");
					}
				}
			}

			// A null table gives an empty string.
			return value;
		}


		///------
		/// <summary>
		/// Обновление приложения
		/// </summary>
		/// <param name="data">
		/// Параметры обновления приложения
		/// link 		string - 	ссылка на загрузку архива обновления
		/// md5			string - 	хеши загружаемого архива
		/// path		string - 	относительный путь к архиву обновления
		/// userlogin	string - 	логин авторизованного пользователя
		/// userid		string - 	guid авторизованного пользователя
		/// </param>
		/// <returns>
		/// result		int	-	результат операции
		/// error		int -	код ошибки
		/// errormsg	string -	полное описание ошибки
		/// </returns>
		
		public static Hashtable UpdateApplication(Hashtable data)
		{
			// Starts as success (result 1, error 0). Each failure overwrites all three fields,
			// with result 0 and a numeric error code, before returning.
			var result				= new Hashtable();

			result["result"]		= 1;
			result["error"]			= 0u;
			result["errormsg"]		= "";

			var link				= Utils.IsNullString(data["link"], "");				// ссылка на загрузку архива обновления
			var md5					= Utils.IsNullString(data["md5"], "");				// хеши загружаемого архива
			// Forward slashes become backslashes so that the path matches the backslash folder
			// paths built below.
			var path				= Utils.IsNullString(data["path"], "").Replace("/", "\\");// относительный путь к архиву обновления

			// At least one source is required: a local archive path or a download link.
			if (string.IsNullOrWhiteSpace(link) && string.IsNullOrWhiteSpace(path))
			{
				result["result"]	= 0;
				result["error"]		= 1001;
				result["errormsg"]	= "invalid parameters";
				return result;
			}
			var userid				= Utils.IsNullGuid(data["userid"], Guid.Empty);
			var userlogin			= Utils.IsNullString(data["userlogin"], "");

			// Получить версию базы основного окителла (может быть задана непосредственно из проекта)
			if (string.IsNullOrEmpty(m_LanvariaVersion))
			{
				// Version and serial are fetched once and cached in static fields. An empty result
				// leaves the cache empty, so the next call asks again.
				m_LanvariaVersion	= Utils.IsNullString(QueryToServer.GetVersion(), "");
			}

			if (string.IsNullOrEmpty(m_LanvariaVersion))
			{
				result["result"]		= 0;
				result["error"]			= 1002;
				result["errormsg"]		= "version error";
				return result;
			}

			// Получить регистрационный серийник основного окителла
			if (string.IsNullOrEmpty(m_LanvariaRegSerial))
			{
				m_LanvariaRegSerial	= Utils.IsNullString(QueryToServer.GetSerial(), "");
			}

			if (string.IsNullOrEmpty(m_LanvariaRegSerial))
			{
				result["result"]		= 0;
				result["error"]			= 1039;
				result["errormsg"]		= "registration error";
				return result;
			}





			// Проверка прав
			if (userid != Guid.Empty)
			{
				// Privilege checks run only for a non-empty userid; a call without one skips them.
				// A failed check call gives 1106, and a denied privilege gives 1014.
				var param	= new Hashtable();
				param["userid"]		= userid;
				param["userlogin"]	= userlogin;
				param["privilege"]	= "wo_general.updateApplication";

				var checkret		= CheckRolePrivilege(param);
				if (!Utils.IsNullBool(checkret["result"], false))
				{
					result["result"]		= 0;
					result["error"]			= 1106;
					result["errormsg"]		= "check privilege error";
					return result;
				}

				if (!Utils.IsNullBool(checkret["privilegeprovided"], false))
				{
					result["result"]		= 0;
					result["error"]			= 1014;
					result["errormsg"]		= "updateApplication privilege not provided";
					return result;
				}
			}

			var pluginsupdate		= false;
			try
			{
				// Проверка обновления
				lock (m_Lock)
				{
					// Under m_Lock the update is refused while a module operation holds
					// m_UpdateModuleCounter above zero. m_UpdateAppCounter is raised for the
					// length of the update.
					if (m_UpdateModuleCounter > 0)
					{
						result["result"]		= 0;
						result["error"]			= 1037;
						result["errormsg"]		= "some module is currently under operation";
						return result;
					}
					Interlocked.Increment(ref m_UpdateAppCounter);
					// The flag lets the finally block decrement only when this call did increment,
					// so returns before this point leave the counter alone.
					pluginsupdate		= true;
				}

				// Получаем пути завивимостей
				var paths				= QueryToServer.GetPath();
				// A null or empty path table from the server ends the update with 1010.
				if (paths == null || paths.Count == 0)
				{
					result["result"]		= 0;
					result["error"]			= 1010;
					result["errormsg"]		= "plugin query error";
					return result;
				}

				var pathtemp			= Utils.IsNullString(paths["temp"], "");
				var pathwww				= Utils.IsNullString(paths["www"], "");
				var pathwork			= Utils.IsNullString(paths["work"], "");

				// The temp and www folders must both be known; the work folder may be empty.
				if (string.IsNullOrWhiteSpace(pathtemp)
					|| string.IsNullOrWhiteSpace(pathwww))
				{
					result["result"]		= 0;
					result["error"]			= 1010;
					result["errormsg"]		= "plugin query error";
					return result;
				}

				// Download target: a new folder under temp named WO_ plus the first 8 characters
				// of a new Guid. It is created only in the link branch.
				var	pathmodule			= Path.Combine(pathtemp, string.Format(@"Modules\WO_{0}", Guid.NewGuid().ToString().Substring(0, 8)));
				var pathzip				= "";
				if (!string.IsNullOrEmpty(path))
				{
					// Если путь относительный для папки temp или work
					var pathzip1		= Path.Combine(pathtemp, path);
					var pathzip2		= Path.Combine(pathwork, path);
					// Both folders are tried. When the file exists under both, the work copy wins
					// because it is checked second, and an existing absolute path overrides both.
					// A rooted path makes Path.Combine return it unchanged, so the StartsWith test
					// passes only when it already lies under that folder.
					if (pathzip1.StartsWith(pathtemp) && File.Exists(pathzip1))
						pathzip			= pathzip1;
					if (pathzip2.StartsWith(pathwork) && File.Exists(pathzip2))
						pathzip			= pathzip2;

					// Или задан полный путь?
					if (File.Exists(path))
					{
						pathzip			= path;
					}

					if (string.IsNullOrEmpty(pathzip))
					{
						result["result"]		= 0;
						result["error"]			= 1011;
						result["errormsg"]		= "archive not found";
						return result;
					}

					// Проверяем права
					if (userid != Guid.Empty)
					{
						// Installing from a local file needs a second privilege, installFromFile,
						// on top of updateApplication.
						var param				= new Hashtable();
						param["userid"]			= userid;
						param["userlogin"]		= userlogin;
						param["privilege"]		= "wo_general.installFromFile";

						var checkret			= CheckRolePrivilege(param);
						if (!Utils.IsNullBool(checkret["result"], false))
						{
							result["result"]		= 0;
							result["error"]			= 1106;
							result["errormsg"]		= "check privilege error";
							return result;
						}

						if (!Utils.IsNullBool(checkret["privilegeprovided"], false))
						{
							result["result"]		= 0;
							result["error"]			= 1014;
							result["errormsg"]		= "installFromFile privilege not provided";
							return result;
						}
					}						
				}
				else
				{
					if (string.IsNullOrWhiteSpace(link))
					{
						result["result"]		= 0;
						result["error"]			= 1001;
						result["errormsg"]		= "link not found";
						return result;
					}

					// Получаем имя файла из ссылки
					string[]		linkparams	= link.Split('?')[0].Split('/');
					// The file name is the last segment of the link without its query; e.g. a link
					// ending in /files/upd.zip?k=1 gives upd.zip.
					var				linkfile	= linkparams[linkparams.Length - 1];
					pathzip						= Path.Combine(pathmodule, linkfile);

					try
					{
						Directory.CreateDirectory(pathmodule);
					}
					catch (Exception exp)
					{
						result["result"]		= 0;
						result["error"]			= 1012;
						result["errormsg"]		= string.Format("file access error: {0}", exp.Message);
						return result;
					}

					// Запрос на загрузку

					var		addrreceive		= link;
					// A query start is added when the link has none, so the appended "&"
					// parameters form a valid query string. The version is URL-encoded, and the
					// serial is added as it is.
					if (addrreceive.IndexOf("?") < 0)
					{
						addrreceive			+= "?x=1";
					}

					addrreceive				+= string.Format("&lanvariaVersion={0}&lanvariaSerial={1}", Crypt.FromUrlEncodeUTF8(m_LanvariaVersion), m_LanvariaRegSerial);

					WaitObject		woutmr		= null;
					// The download waits on a 20000 ms request timeout, and the response is
					// decoded as text with Encoding.Default.
					EWebResult		webresult	= internal_MakeWebRequest(addrreceive, 20000, Encoding.Default, out woutmr);
					switch (webresult)
					{
						case EWebResult.TimeoutEvent:
						{
							result["result"]		= 0;
							result["error"]			= 1022;
							result["errormsg"]		= "http timeout wait response";
							return result;
						}

						case EWebResult.HttpUndefined:
						{
							result["result"]		= 0;
							result["error"]			= 1023;
							result["errormsg"]		= "http request error downloading module";
							return result;
						}

						case EWebResult.HttpTimeout:
						{
							result["result"]		= 0;
							result["error"]			= 1024;
							result["errormsg"]		= "http timeout downloading module";
							return result;
						}

						case EWebResult.HttpError:
						{
							result["result"]		= 0;
							result["error"]			= 1023;
							result["errormsg"]		= string.Format("http response error downloading module: {0}", woutmr.ResponseErrorCode);
							return result;
						}
					}

					// Reached only for Success, the one result the switch does not return on.
					if (woutmr == null)
					{
						result["result"]		= 0;
						result["error"]			= 1022;
						result["errormsg"]		= "web request function error";
						return result;
					}

					if (string.IsNullOrWhiteSpace(woutmr.ResponseContent))
					{
						result["result"]		= 0;
						result["error"]			= 1025;
						result["errormsg"]		= "download response error";
						return result;
					}

					// The text is turned back into bytes with the same Encoding.Default used to
					// decode it, and these bytes are both hashed and written.
					var content				= Encoding.Default.GetBytes(woutmr.ResponseContent);
					if (!string.IsNullOrEmpty(md5))
					{
						var		md5content	= Crypt.GetMD5(content);
						// The expected hash is compared case-insensitively; an empty md5 skips the
						// check.
						if (!md5.ToUpper().Equals(md5content.ToUpper()))
						{
							result["result"]		= 0;
							result["error"]			= 1033;
							result["errormsg"]		= "invalid content hashcode";
							return result;
						}
					}

					// Запись архива
					try
					{
						FileOperator.WriteBinaryFile(pathzip, content);
					}
					catch (Exception exp)
					{
						result["result"]		= 0;
						result["error"]			= 1012;
						result["errormsg"]		= string.Format("file access error: {0}", exp.Message);
						return result;
					}
				}

				// Передача агенту

				var pluginsresult			= QueryToServer.UpdatePlugin(pathzip);
				if (!pluginsresult)
				{
					result["result"]		= 1;
					result["error"]			= 1034u;
					result["errormsg"]		= "";
					return result;
				}
			}
			finally
			{
				// Runs on every exit after the increment, including error returns and exceptions.
				if (pluginsupdate)
				{
					lock (m_Lock)
					{
						Interlocked.Decrement(ref m_UpdateAppCounter);
					}
				}
			}
			
			return result;
		}
	}
}
