/*
 * Serves a JSON administration API and static web files over a single catch-all HTTP handler,
 * routing every request by its lower-cased page path to one handler method. Most API handlers
 * follow the same order: parse the JSON body, look up the caller's session by `session_id`, act on
 * the global gateway, etalon, statistics or activation stores, then write a JSON reply into the
 * response bytes and return an HTTP status line. Sessions live in the shared web storage list
 * guarded by its `SyncRoot`, and a timer started with the server removes those idle longer than
 * the configured expiry. Uploading an etalon is a three-call transaction: create a transaction ID,
 * post multipart data once or more to add or save, then commit. Uploaded files stay on disk until
 * commit or until the owning session is destroyed. File downloads support conditional headers and
 * single or multiple byte ranges.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Lanvaria.AntiRobot.Core;
using Lanvaria.Common.Objects;
using Lanvaria.Common.Serialization.JSON;
using Lanvaria.Common.Timers;
using Lanvaria.Common.Utils;
using Lanvaria.SipStack.Protocol;
using System;
using Lanvaria.WebServerLibrary;
using Lanvaria.WebServerLibrary.Objects;
using Lanvaria.WebServerLibrary.Tcp;
using Lanvaria.WebServerLibrary.Tcp.WSEngine;

namespace Lanvaria.AntiRobot.Web
{
	/// <summary>
	/// Holds no instance state: all handlers share the static delegates below and the session list
	/// in `GlobalStorage.WebStorage`, so every session read or change must go through
	/// `WebStorage.SyncRoot`.
	/// </summary>
	public static class WebServer
	{
		#region Consts

		//JSON Headers
		private const string JSON_HEADER_RESULT				= "result";
		private const string JSON_HEADER_COMMENT			= "comment";
		private const string JSON_HEADER_RESPONSE			= "response";
		private const string JSON_HEADER_PASSWORD			= "password";
		private const string JSON_HEADER_SESSION_ID			= "session_id";
		private const string JSON_HEADER_EXPIRE				= "expire";
		private const string JSON_HEADER_ID					= "id";
		private const string JSON_HEADER_NAME				= "name";
		private const string JSON_HEADER_TYPE				= "type";
		private const string JSON_HEADER_DOMAIN				= "domain";
		private const string JSON_HEADER_STATUS_REGISTRATION	= "status_registration";
		private const string JSON_HEADER_STATUS_DOMAIN		= "status_domain";
		private const string JSON_HEADER_OUTBOUND_PROXY		= "outbound_proxy";
		private const string JSON_HEADER_PBX_ADDRESS			= "pbx_address";
		private const string JSON_HEADER_GATEWAY				= "gateway";
		private const string JSON_HEADER_TRANSACTION_ID		= "transaction_id";
		private const string JSON_HEADER_SOUND				= "sound";
		private const string JSON_HEADER_OLD_PASSWORD		= "old_password";
		private const string JSON_HEADER_NEW_PASSWORD		= "new_password";
		private const string JSON_HEADER_NUMBER				= "number";
		private const string JSON_HEADER_GATEWAY_ID			= "gateway_id";
		private const string JSON_HEADER_DURATION			= "duration";
		private const string JSON_HEADER_DATE				= "date";
		private const string JSON_HEADER_TOTAL_CALLS			= "total_calls";
		private const string JSON_HEADER_BUSY_CALLS			= "busy_calls";
		private const string JSON_HEADER_DND_CALLS			= "dnd_calls";
		private const string JSON_HEADER_COUNT_DAYS			= "count_days";
		private const string JSON_HEADER_REG_NUMBER			= "reg_number";
		private const string JSON_HEADER_ERROR				= "error";
		private const string JSON_HEADER_CODE				= "code";
		private const string JSON_HEADER_TEXT				= "text";
		#endregion Consts

		#region Members

		/// <summary>
		/// Delegate that the dispatcher calls for each incoming request. It is created once in the
		/// static constructor and registered in `Start`.
		/// </summary>
		private static WebRequestHandler	m_WebRequestHandler					= null;
		/// <summary>
		/// Identity key for the session-expiry timer, so that `Stop` cancels the same timer that
		/// `Start` created.
		/// </summary>
		private static object				m_TimerContext						= new object();
		/// <summary>
		/// Callback the global timer runs to remove expired sessions. It is kept in a field so that
		/// one delegate instance is reused across `Start` calls.
		/// </summary>
		private static MethodInvokerSimple	m_TimerCallback						= null;

		#endregion Members

		#region Constructors

		/// <summary>
		/// Runs once before the first use of the class, so the delegates exist before `Start`
		/// passes them to the dispatcher and the timer.
		/// </summary>
		static WebServer()
		{
			m_WebRequestHandler = new WebRequestHandler(Handle_Request);

			m_TimerCallback = new Common.Utils.MethodInvokerSimple(DestroyDeadWebSessions);
		}

		#endregion Constructors

		#region Methods

		/// <summary>Start WebServer</summary>
		public static void Start()
		{
			// Starts the expiry sweep before the listener opens, with a period of 60 * 1000 =
			// 60000 ms. A session can therefore outlive its expiry by up to one minute before
			// `DestroyDeadWebSessions` removes it.
			GlobalTimer.StartTimer(m_TimerContext, 60 * 1000, m_TimerCallback, false);

			// Registers one handler whose pattern ".*" matches every path. All routing, including
			// static files, therefore happens inside `Handle_Request` and not in the dispatcher.
			List<Tuple<System.Text.RegularExpressions.Regex, WebRequestHandler>> handlers = new List<Tuple<System.Text.RegularExpressions.Regex, WebRequestHandler>>();
			handlers.Add(new Tuple<System.Text.RegularExpressions.Regex, WebRequestHandler>(new System.Text.RegularExpressions.Regex(".*"), m_WebRequestHandler));
			// The port must be set before `Init` and `Start`, which read it to open the listener.
			WSDispatcher.ListenerPort = GlobalStorage.WebStorage.ListenerPort;
			WSDispatcher.Init(handlers, false, false);
			WSDispatcher.Start();
		}

		/// <summary>Stop WebServer</summary>
		public static void Stop()
		{
			// Stops the timer and the listener first, so that no sweep or new request can touch
			// the session list while it is being emptied below.
			GlobalTimer.StopTimer(m_TimerContext);
			WSDispatcher.Stop();
			// Destroying a session deletes the upload files of its open etalon transactions. The
			// list is cleared only after the loop, because removing items while enumerating them
			// would throw.
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				foreach (WebSession ws in GlobalStorage.WebStorage.WebSessions)
				{
					DestroySession(ws);
				}
				GlobalStorage.WebStorage.WebSessions.Clear();
			}
		}

		/// <summary>
		/// Handle web request
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_Request(WebRequestParam param)
		{
			// Central dispatcher: every handler returns a status-line string and may fill
			// `param.outcontentbytes` and `param.outheaders`, and this method returns that status
			// line to the dispatcher unchanged.
			GlobalStorage.WebLog.Write("WebServer.Handle_Request --> page = '{0}'", param.page);
			string response = "";
			try
			{
				// Matching is case-insensitive because the page is lower-cased. Any query part is
				// assumed to be absent from `page`, since exact matches such as "/api/auth/login"
				// would otherwise fail.
				switch (param.page.ToLower())
				{
					case "/api/auth/login"						: response = Handle_Login(param); break;
					case "/api/auth/logout"						: response = Handle_Logout(param); break;
					case "/api/gateway/get"						: response = Handle_GetGateways(param); break;
					case "/api/gateway/add"						: response = Handle_AddGateway(param); break;
					case "/api/gateway/save"					: response = Handle_SaveGateway(param); break;
					case "/api/gateway/remove"					: response = Handle_RemoveGateway(param); break;
					case "/api/sound/get"						: response = Handle_GetEtalons(param); break;
					case "/api/sound/get_url"					: response = Handle_GetEtalonUrl(param); break;
					case "/api/sound/remove"					: response = Handle_RemoveEtalon(param);break;
					case "/api/sound/create_transaction"		: response = Handle_EtalonCreateTransaction(param); break;
					// Add and save share one handler, which tells them apart by checking whether
					// the page starts with "/api/sound/add": add creates a new etalon ID, save
					// keeps the ID sent by the client.
					case "/api/sound/add"						:
					case "/api/sound/save"						: response = Handle_EtalonProcessTransaction(param); break;
					case "/api/sound/commit_transaction"		: response = Handle_EtalonCommitTransaction(param); break;
					case "/api/statistic/get_current_calls"	: response = Handle_StatisticGetCurrentCalls(param); break;
					case "/api/statistic/get_by_day"			: response = Handle_StatisticGetByDay(param); break;
					case "/api/option/set_password"				: response = Handle_SetPassword(param); break;
					case "/api/activation/get_status"			: response = Handle_ActivationGetStatus(param); break;
					case "/api/activation/set"					: response = Handle_ActivationSet(param); break;
					default:
					{
						// Download URLs carry a session ID and a file name after this prefix, so
						// they cannot be matched exactly and are checked by prefix before the
						// static-file fallback.
						if (param.page.ToLower().StartsWith("/api/sound/download"))
							response = Handle_GetEtalonFile(param);
						else
						{
							// "/", "/index.htm" and "/index.html" all serve the same index page.
							// Every other unmatched path is looked up as a file under the www
							// folder.
							if(param.page.ToLower() == "/" || param.page.ToLower() == "/index.htm" || param.page.ToLower() == "/index.html")
								response = Handle_Index(param);
							else
								response = Handle_File_Download(param);
						}
					}
					break;
				}
			}
			catch (Exception exc)
			{
				GlobalStorage.WebLog.Error("WebServer.Handle_Request -- {0}", exc);
                // An exception inside any handler becomes a 500 status. Any response bytes that
                // the handler had already packed are left in `param.outcontentbytes`.
                response = TcpConnection.http_500InternalError;
			}
			// File-download handlers replace `outheaders` with a new collection. Adding the CORS
			// header here, after the handler has run, keeps it in every response, including error
			// and file responses.
			if (param.outheaders == null)
				param.outheaders = new StringCollection();
			param.outheaders.Add("Access-Control-Allow-Origin:*");
			GlobalStorage.WebLog.Write("WebServer.Handle_Request <-- response = '{0}'", response);
			return response;
		}

		#region Handle_Requests

		/// <summary>
		/// Login operation
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_Login(WebRequestParam param)
		{
			// Login accepts either `password` or `session_id`. `password` wins when both are
			// present, and a body with neither gets a 400 reply.
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			JsonObject jsonOut = new JsonObject();
			// The client sends the password already hashed. The value is compared, ignoring case,
			// against the stored MD5 hex string; the plain password is never seen here.
			JsonString jsonPassword = jsonIn.GetValue(JSON_HEADER_PASSWORD) as JsonString;
			if (jsonPassword != null)
			{
				string serverPasswordMD5 = GlobalStorage.WebStorage.GetPasswordMD5();
				// Example: a stored digest "AB12..." and a sent digest "ab12..." match because
				// both sides are lower-cased before comparing.
				if (jsonPassword.Value.ToLower() == serverPasswordMD5.ToLower())
				{
					// A new session gets a random hash ID and a fresh activity time before it is
					// published, so the expiry sweep cannot remove it at once.
					WebSession session = new WebSession();
					session.ID = GenerateHashString();
					session.RefreshActivityDate();
					// The add is locked because the timer thread rebuilds the same list in
					// `DestroyDeadWebSessions`.
					lock (GlobalStorage.WebStorage.SyncRoot)
						GlobalStorage.WebStorage.WebSessions.Add(session);
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
					JsonObject session_info = new JsonObject();
					session_info.Value.Add(new JsonString(JSON_HEADER_SESSION_ID), new JsonString(session.ID));
					session_info.Value.Add(new JsonString(JSON_HEADER_EXPIRE), new JsonNumber(GlobalStorage.WebStorage.SessionExpire));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), session_info);
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_200OK;
				}
				else
					return Handle_Unauthorized(param, "invalid password.");				
			}
			else
			{
				// Re-login with an existing session ID only confirms it. `FindSession` also
				// refreshes its activity time, so this call extends the session's life.
				JsonString jsonSessionID = jsonIn.GetValue(JSON_HEADER_SESSION_ID) as JsonString;
				if (jsonSessionID != null)
				{
					// An unknown or expired ID gets 401 with a comment, not 400, so clients can
					// tell a dead session from a malformed request.
					WebSession session = FindSession(jsonSessionID.Value);
					if (session == null)
						return Handle_Unauthorized(param, "session does not exist.");
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
					JsonObject session_info = new JsonObject();
					session_info.Value.Add(new JsonString(JSON_HEADER_SESSION_ID), new JsonString(jsonSessionID.Value));
					session_info.Value.Add(new JsonString(JSON_HEADER_EXPIRE), new JsonNumber(GlobalStorage.WebStorage.SessionExpire));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), session_info);
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_200OK;
				}
				else
				{
					// Neither credential was present. The reply still uses the standard
					// `result`/`comment` shape so clients can parse every error the same way.
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid message. 'password' or 'session_id' not found."));
					PackJsonResponse(jsonOut, param);
					// Неверное сообщение
					return TcpConnection.http_400BadRequest;
				}
			}
		}

		/// <summary>
		/// Logout operation
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_Logout(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			// `done` only changes the comment text. `result` is true whether or not the session
			// existed, so logging out twice is not an error.
			bool done = false;
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				// Finding, removing and destroying happen under one lock, so another request
				// cannot look up the session between its removal from the list and the deletion of
				// its upload files.
				WebSession sesion = FindSession(jsonIn);
				if (sesion != null)
				{
					GlobalStorage.WebStorage.WebSessions.Remove(sesion);
					DestroySession(sesion);
					done = true;
				}
			}
			// The collection-initializer form builds the same `result`/`comment` object that the
			// other handlers build with explicit `Add` calls.
			PackJsonResponse(
				new JsonObject()
				{
					Value =
					{
						{new JsonString(JSON_HEADER_RESULT), new JsonBool(true)},
						{new JsonString(JSON_HEADER_COMMENT), new JsonString(done ? "session destroyed." : "session does not exist.")}
					}
				},
				param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Gets gateways list
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_GetGateways(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			// Gateway, etalon, statistic and option calls all require a live session. A missing or
			// unknown `session_id` gives 401 with no comment.
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject();
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			JsonArray jsonGateways = new JsonArray();
			// `GatewayToJson` never returns null, so the null check in the loop skips nothing. The
			// reply lists every gateway returned by the proxy user agent, in its order.
			List<Gateway> gateways = GlobalStorage.ProxyUserAgent.WS_GetGateways();
			foreach (Gateway gateway in gateways)
			{
				JsonObject jsonGateway = GatewayToJson(gateway);
				if (jsonGateway != null)
					jsonGateways.Value.Add(jsonGateway);
			}
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), jsonGateways);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Adds gateway
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_AddGateway(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject();
			// The gateway must be a nested JSON object under "gateway". A string or any other type
			// fails the `as` cast and gets the same 400 reply as a missing key.
			JsonObject gatewayInfo = jsonIn.GetValue(JSON_HEADER_GATEWAY) as JsonObject;
			if (gatewayInfo == null)
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid message. 'gateway' not found."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_400BadRequest;
			}
			// Fields absent from the JSON keep the `Gateway` defaults. The added gateway is then
			// serialized back, so the reply shows any values the proxy user agent filled in, such
			// as an assigned ID.
			Gateway gateway = GatewayFromJson(gatewayInfo);
			if (!GlobalStorage.ProxyUserAgent.WS_AddGateway(gateway))
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("internal error."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_500InternalError;
			}
			// The reply reuses the `gatewayInfo` variable for the serialized gateway, so the
			// client sees the stored form (ports dropped when 0 or 5060) and not its own input.
			gatewayInfo = GatewayToJson(gateway);
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), gatewayInfo);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Saves gateway
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_SaveGateway(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject();
			JsonObject gatewayInfo = jsonIn.GetValue(JSON_HEADER_GATEWAY) as JsonObject;
			if (gatewayInfo == null)
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid message. 'gateway' not found."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_400BadRequest;
			}
			Gateway gateway = GatewayFromJson(gatewayInfo);
			// For save, a false result from the proxy user agent is reported as 404, while for add
			// a false result is reported as 500.
			if (!GlobalStorage.ProxyUserAgent.WS_SaveGateway(gateway))
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("not found."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_404NotFound;
			}
			gatewayInfo = GatewayToJson(gateway);
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), gatewayInfo);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Remove gateway
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_RemoveGateway(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
                return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject(); ;
			JsonString jsonID = jsonIn.GetValue(JSON_HEADER_ID) as JsonString;
			// An empty ID is rejected the same way as a missing one. Removing an unknown gateway
			// still gives `result` true, with "not found." as the comment.
			if (jsonID == null || jsonID.Value == "")
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid message. 'id' not found."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_400BadRequest;
			}
			// The boolean result only chooses the comment. The HTTP status is 200 in both cases.
			bool result = GlobalStorage.ProxyUserAgent.WS_RemoveGateway(jsonID.Value);
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString(result ? "removed." : "not found."));
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Gets etalons list
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_GetEtalons(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject();
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			JsonArray jsonEtalons = new JsonArray();
			// Every etalon returned by the manager is listed with only ID, name and type. File
			// paths are never exposed to the client.
			List<Etalon> etalons = GlobalStorage.SoundStorage.EtalonManager.GetAllEtalons();
			foreach (Etalon etalon in etalons)
			{
				JsonObject jsonGateway = EtalonToJson(etalon);
				if (jsonGateway != null)
					jsonEtalons.Value.Add(jsonGateway);
			}
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), jsonEtalons);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

        /// <summary>
        /// Get etalon download url. Server will generate ID for current session and put it to url
        /// </summary>
        /// <param name="param">Web request param</param>
        /// <returns>Response</returns>
        private static string Handle_GetEtalonUrl(WebRequestParam param)
        {
            JsonObject jsonIn = UnpackJsonRequest(param);
            if (jsonIn == null)
                return Handle_InvalidJsonRequest(param);
            // The lock is taken before `FindSession`, which takes the same lock again. Monitor
            // locks are re-entrant, so this does not deadlock, and the session stays in the list
            // while the URL is built from its ID.
            lock (GlobalStorage.WebStorage.SyncRoot)
            {
                WebSession session = FindSession(jsonIn);
                if (session == null)
                    return Handle_Unauthorized(param);
                JsonObject jsonOut = new JsonObject();
                JsonString jsonID = jsonIn.GetValue(JSON_HEADER_ID) as JsonString;
                if (jsonID == null)
                {
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid message. 'id' not found."));
                    PackJsonResponse(jsonOut, param);
                    return TcpConnection.http_400BadRequest;
                }
                // The etalon ID must exist in the manager, and its file must exist on disk. Each
                // failure gives 404 with its own comment.
                Etalon etalon = GlobalStorage.SoundStorage.EtalonManager.FindEtalonByID(jsonID.Value);
                if (etalon == null)
                {
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("etalon not found."));
                    PackJsonResponse(jsonOut, param);
                    return TcpConnection.http_404NotFound;
                }
                // Only the file name leaves the server. `Handle_GetEtalonFile` later joins that
                // name to the etalon directory, so it resolves only for files stored directly in
                // that directory.
                string filePath = etalon.FilePath;
                if (!File.Exists(filePath))
                {
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
                    jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid filepath."));
                    PackJsonResponse(jsonOut, param);
                    return TcpConnection.http_404NotFound;
                }
                // Example: session "S1" and file "C:\data\etalons\X.wav" give
                // "/api/sound/download/S1/X.wav". The URL stops working once session S1 is
                // removed.
                string url = "/api/sound/download/" + session.ID + "/" + Path.GetFileName(filePath);
                jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
                jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), new JsonString(url));
                PackJsonResponse(jsonOut, param);
                return TcpConnection.http_200OK;
            }
        }

        /// <summary>
        /// Direct download etalon file. URL have to be generated before.
        /// </summary>
        /// <param name="param">Web request param</param>
        /// <returns>Response</returns>
        private static string Handle_GetEtalonFile(WebRequestParam param)
        {
            // http://127.0.0.1:8080/api/sound/download/AFC559C335F18E98D18DBFC2F756F952/EF74E7D3FD44B9519E4BCDD0B9B92004.wav
            string[] parts = param.page.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty entries are removed when splitting, so "/api/sound/download/S1/X.wav" gives
            // "api", "sound", "download", "S1", "X.wav". Index 3 is the session ID and index 4 is
            // the file name, which needs at least five parts.
            if (parts.Length < 5)
                return TcpConnection.http_404NotFound;
            // The session check is done on the URL itself because a plain GET download carries no
            // JSON body; it also refreshes the session's activity time.
            WebSession session = FindSession(parts[3]);
            if (session == null)
                return Handle_Unauthorized(param);
            // The name is not checked against the etalon list, only against the directory.
            // `IsPathInsideDirectory` rejects names such as "..\x" that resolve outside the etalon
            // directory.
            string filepath = Path.Combine(GlobalStorage.SoundStorage.EtalonDirectory, parts[4]);
            if (!IsPathInsideDirectory(GlobalStorage.SoundStorage.EtalonDirectory, filepath))
                return TcpConnection.http_404NotFound;
            StringCollection requestHeaders = param.inheaders;
            return Handle_File_Download(filepath, requestHeaders, ref param);
        }

		/// <summary>
		/// Removes etalon
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_RemoveEtalon(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
            // The result starts as NotFound so that a request without an `id` is reported as "not
            // found." without calling the manager.
            EtalonManager.EChangeResult result = EtalonManager.EChangeResult.NotFound;
			JsonString jsonID = jsonIn.GetValue(JSON_HEADER_ID) as JsonString;
			if (jsonID != null)
				result = GlobalStorage.SoundStorage.EtalonManager.RemoveEtalon(jsonID.Value);
			JsonObject jsonOut = new JsonObject();
            // `result` is false only when the etalon is Busy. Ok, NotFound and Error all give
            // true, and the comment tells them apart.
            jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(result != EtalonManager.EChangeResult.Busy));
            if (result == EtalonManager.EChangeResult.Ok)
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("removed."));
            else if (result == EtalonManager.EChangeResult.NotFound)
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("not found."));
            else if (result == EtalonManager.EChangeResult.Busy)
                jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("etalon is busy."));
            else if (result == EtalonManager.EChangeResult.Error)
                jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("error."));
            PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Create etalon transaction
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_EtalonCreateTransaction(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			// The transaction is stored in the session's dictionary, so the lock keeps
			// `DestroySession` or the expiry sweep from clearing that dictionary during the add.
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				WebSession session = FindSession(jsonIn);
				if (session == null)
					return Handle_Unauthorized(param);
				EtalonChangingTransaction transaction = new EtalonChangingTransaction();
				transaction.TransactionID = GenerateHashString();
				// The key is a freshly generated hash. The transaction belongs only to this
				// session and is visible only to requests that send the same `session_id`.
				session.EtalonChangingTransactions.Add(transaction.TransactionID, transaction);
				PackJsonResponse(
					new JsonObject()
					{
						Value =
						{
							{new JsonString(JSON_HEADER_RESULT), new JsonBool(true)},
							{new JsonString(JSON_HEADER_RESPONSE), new JsonString(transaction.TransactionID)},
						}
					},
					param);
				return TcpConnection.http_200OK;
			}
		}

		/// <summary>
		/// Process etalon changing transaction
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_EtalonProcessTransaction(WebRequestParam param)
		{
			// Reads the Content-Type header by hand, because this endpoint takes a multipart
			// upload instead of the URL-encoded JSON body used elsewhere.
			string contentType = "";
			foreach (string header in param.inheaders)
			{
				if (header.ToLower().StartsWith("content-type:"))
				{
					contentType = header.Substring("content-type:".Length).Trim();
					break;
				}
			}
			// Example: "multipart/form-data; boundary=XYZ" passes. The prefix check is
			// case-insensitive, and the text after "multipart/form-data;" is trimmed before
			// "boundary=" is looked for.
			if (!contentType.ToLower().StartsWith("multipart/form-data;"))
				return TcpConnection.http_400BadRequest;
			// The boundary value is taken exactly as written after "boundary=", here "XYZ".
			// `GetParts` then searches the body for "--XYZ".
			string invariant = contentType.Substring("multipart/form-data;".Length).Trim();
			if (!invariant.ToLower().StartsWith("boundary="))
				return TcpConnection.http_400BadRequest;
			invariant = invariant.Substring("boundary=".Length).Trim();

			// The body can be held in memory or spooled to a file by the web server library. The
			// stream is seekable in both cases, which the multipart scanner needs because it moves
			// back and forth. When neither source is present the result is 500.
			using (Stream stream = param.incontent.ContentBytes != null ? new MemoryStream(param.incontent.ContentBytes) :
				 ((param.incontent.ContentFilePath != null) && (param.incontent.ContentFilePath != "") ? (Stream)(new FileStream(param.incontent.ContentFilePath, FileMode.Open)) : null))
			{
				if (stream == null)
					return TcpConnection.http_500InternalError;
				// `GetParts` scans the whole body once and returns (begin, end) byte offsets for
				// each part body. The handler then reads the parts by offset, first for the JSON
				// and later for the file.
				List<Tuple<long, long>> parts = GetParts(stream, invariant);
				JsonObject jsonIn = null;
				// The first part whose Content-Disposition is form-data with name "data" and whose
				// body parses as a JSON object supplies the request fields, including
				// `session_id`.
				foreach (Tuple<long, long> part in parts)
				{
					if(IfDataGetJson(stream, part.Item1, part.Item2, ref jsonIn))
						break;
				}
				if (jsonIn == null)
					return Handle_InvalidJsonRequest(param);

				// Session and transaction lookup happen under the lock, so the transaction cannot
				// be cleared by the expiry sweep or a logout while its file path is being
				// replaced.
				lock (GlobalStorage.WebStorage.SyncRoot)
				{
					WebSession session = FindSession(jsonIn);
					if (session == null)
						return Handle_Unauthorized(param);
					JsonString jsonTransactionID = jsonIn.GetValue(JSON_HEADER_TRANSACTION_ID) as JsonString;
					if (jsonTransactionID == null)
						return TcpConnection.http_404NotFound;
					EtalonChangingTransaction transaction = null;
					// An unknown transaction ID gives a bare 404 with no JSON body. This handler
					// never packs a JSON reply, not even on success.
					if (!session.EtalonChangingTransactions.TryGetValue(jsonTransactionID.Value, out transaction))
						return TcpConnection.http_404NotFound;
					JsonObject jsonEtalon = jsonIn.GetValue(JSON_HEADER_SOUND) as JsonObject;
					if (jsonEtalon == null)
						return TcpConnection.http_400BadRequest;
					// The posted "sound" object supplies only the name, type and (for save) ID.
					// The file comes from a separate part.
					Etalon etalon = EtalonFromJson(jsonEtalon);
					if(etalon == null)
						return TcpConnection.http_400BadRequest;
					// Удаляем старый файл если был
					if (transaction.Etalon.FilePath != "")
					{
						// Posting again to the same transaction replaces the earlier upload. The
						// old file is deleted and its path cleared, so a post without a file part
						// leaves the transaction with no file.
						FileSystem.File_Delete(transaction.Etalon.FilePath);
						transaction.Etalon.FilePath = "";
					}
					// The check is case-sensitive on the original page, unlike the lower-cased
					// dispatch in `Handle_Request`.
					transaction.IsNewEtalon = param.page.StartsWith("/api/sound/add");
					transaction.Etalon.FriendlyName = etalon.FriendlyName;
					transaction.Etalon.Type = etalon.Type;
					// Add always generates a fresh ID and ignores any ID the client sent. Save
					// keeps the client's ID so that commit changes that existing etalon.
					transaction.Etalon.ID = transaction.IsNewEtalon ? GenerateHashString() : etalon.ID;
					// Each upload gets a random file name in the etalon directory, so concurrent
					// transactions never write to the same file.
					string filepath = Path.Combine(GlobalStorage.SoundStorage.EtalonDirectory, GenerateHashString() + ".wav");
					// Only the first part named "file" is saved. `FilePath` is set only after a
					// successful write, so a failed or missing upload leaves it empty.
					foreach (Tuple<long, long> part in parts)
					{
						if(IfFileSaveFile(stream, part.Item1, part.Item2, filepath))
						{
							transaction.Etalon.FilePath = filepath;
							break;
						}
					}
				}
			}
			// Success returns 200 with no response body. The client learns the outcome of the
			// upload only from `commit_transaction`.
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Commit etalon changing transaction
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_EtalonCommitTransaction(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			// The whole commit runs under the session lock, including the WAV check and the etalon
			// manager calls, so other session requests wait until it finishes.
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				WebSession session = FindSession(jsonIn);
				if (session == null)
					return Handle_Unauthorized(param);
				EtalonChangingTransaction transaction = null;
				JsonString jsonTransactionID = jsonIn.GetValue(JSON_HEADER_TRANSACTION_ID) as JsonString;
				// A missing or empty transaction ID leaves `transaction` null and takes the same
				// "transaction does not exist" path as an unknown ID. That path returns 200 with
				// `result` false.
				if (jsonTransactionID != null && jsonTransactionID.Value != "")
					session.EtalonChangingTransactions.TryGetValue(jsonTransactionID.Value, out transaction);
				JsonObject jsonOut = new JsonObject();
				if (transaction == null)
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("transaction does not exist"));
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_200OK;
				}
				string result = TcpConnection.http_200OK;
				// A new etalon needs a file. A save without a file is allowed and only changes the
				// name or type, because `checkOk` below starts true when no file was uploaded.
				if (transaction.IsNewEtalon && transaction.Etalon.FilePath == "")
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("file not uploaded"));
				}
				else
				{
					// Example: a save that sent only metadata has `FilePath` "", so `checkOk` is
					// true and the WAV check is skipped. A save or add with a file must pass
					// `CheckWavFile` first.
					bool checkOk = transaction.Etalon.FilePath == "";
					if (!checkOk)
					{
						// A rejected file is deleted at once. Each known error code maps to its
						// own comment, and a code not listed in the switch adds `result` false
						// with no comment.
						AntiRobotNativeLib.ECheckWavFileError check = AntiRobotNativeLib.CheckWavFile(transaction.Etalon.FilePath);
						if (check != AntiRobotNativeLib.ECheckWavFileError.NoError)
						{
							FileSystem.File_Delete(transaction.Etalon.FilePath);
							jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
							// The switch only fills in the comment; `result` false was already
							// added above for every failing code.
							switch (check)
							{
								case AntiRobotNativeLib.ECheckWavFileError.EmptyFile: jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty file")); break;
								case AntiRobotNativeLib.ECheckWavFileError.InvalidBitCount: jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid bit count")); break;
								case AntiRobotNativeLib.ECheckWavFileError.InvalidChannelCount: jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid channel count")); break;
								case AntiRobotNativeLib.ECheckWavFileError.InvalidFormat: jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid codec")); break;
								case AntiRobotNativeLib.ECheckWavFileError.InvalidSamplerate: jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid samplerate")); break;
							}							
						}
						else
							checkOk = true;
					}
					// On success the etalon manager takes over the uploaded file by its path. On
					// every failure below this handler deletes the file, so no upload outlives the
					// commit unless it was accepted.
					if (checkOk)
					{
						if (transaction.IsNewEtalon)
						{
							if (GlobalStorage.SoundStorage.EtalonManager.AddEtalon(transaction.Etalon))
							{
								jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
								jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("created new etalon"));
								jsonOut.Value.Add(new JsonString(JSON_HEADER_SOUND), EtalonToJson(transaction.Etalon));
							}
							else
							{
								FileSystem.File_Delete(transaction.Etalon.FilePath);
								jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
								jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("unknown error"));
							}
						}
						else
						{
                            // Change reports Ok, NotFound, Busy or other outcomes. Ok is described
                            // as "queued to changing", so the change may be applied after this
                            // reply.
                            EtalonManager.EChangeResult eresult = GlobalStorage.SoundStorage.EtalonManager.ChangeEtalon(transaction.Etalon);
                            if (eresult == EtalonManager.EChangeResult.Ok)
							{
								jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
								jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("queued to changing"));
								jsonOut.Value.Add(new JsonString(JSON_HEADER_SOUND), EtalonToJson(transaction.Etalon));
							}
							else
							{
								// A failed change deletes the new upload, the existing etalon is
								// not altered here, and the comment reports why.
								FileSystem.File_Delete(transaction.Etalon.FilePath);
								jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
								if (eresult == EtalonManager.EChangeResult.NotFound)
									jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("etalon not found"));
                                else if(eresult == EtalonManager.EChangeResult.Busy)
                                    jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("etalon is busy"));
                                else
                                    jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("unknown error"));
							}
						}
					}
				}
				// The reply is packed before the transaction is removed, and the status stays 200
				// for every outcome. Clients must read `result` to tell success from failure.
				PackJsonResponse(jsonOut, param);
				// The transaction is removed whether the commit succeeded or failed, so each
				// transaction ID can be committed only once.
				session.EtalonChangingTransactions.Remove(transaction.TransactionID);
				return result;
			}
		}

		/// <summary>
		/// Gets current calls
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_StatisticGetCurrentCalls(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			List<GatewayCall> calls = GlobalStorage.ProxyUserAgent.WS_GetCurrentCalls();
			JsonObject jsonOut = new JsonObject();
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			JsonArray jsonCalls = new JsonArray();
			foreach(GatewayCall call in calls)
			{
				// Only calls in the Analyzing or Talking state are listed. Calls in any other
				// state are skipped.
				if(call.State == GatewayCall.ECallState.Analyzing || call.State == GatewayCall.ECallState.Talking)
					jsonCalls.Value.Add(GatewayCallToJson(call));
			}
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), jsonCalls);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Gets calls statistic by day
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_StatisticGetByDay(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			WebSession session = FindSession(jsonIn);
			if (session == null)
				return Handle_Unauthorized(param);
			JsonObject jsonOut = new JsonObject();
			// `count_days` must be a JSON number. A string such as "7" fails the cast and gets
			// 400.
			JsonNumber jsonDaysCount = jsonIn.GetValue(JSON_HEADER_COUNT_DAYS) as JsonNumber;
			if (jsonDaysCount == null)
			{
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty days count."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_400BadRequest;
			}
			// The value is truncated to int, and 0 means the default of 30 days, so 7.9 asks for 7
			// days and 0 asks for 30.
			int daysCount = (int)jsonDaysCount.Value;
			if (daysCount == 0)
				daysCount = 30;
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
			JsonArray jsonStats = new JsonArray();
			// The manager returns one entry per day, and each entry is serialized in the manager's
			// order.
			List<CallStatisticByDay> stats = GlobalStorage.CallStatManager.GetStatisticByDays(daysCount);
			foreach(CallStatisticByDay stat in stats)
				jsonStats.Value.Add(CallStatisticToJson(stat));
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESPONSE), jsonStats);
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_200OK;
		}

		/// <summary>
		/// Sets password
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_SetPassword(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				WebSession session = FindSession(jsonIn);
				if (session == null)
					return Handle_Unauthorized(param);
				JsonObject jsonOut = new JsonObject();
				JsonString jsonOldPassword = jsonIn.GetValue(JSON_HEADER_OLD_PASSWORD) as JsonString;
				if (jsonOldPassword == null || jsonOldPassword.Value == "")
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty old password."));
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_400BadRequest;
				}
				JsonString jsonNewPassword = jsonIn.GetValue(JSON_HEADER_NEW_PASSWORD) as JsonString;
				if (jsonNewPassword == null || jsonNewPassword.Value == "")
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty new password."));
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_400BadRequest;
				}
				// Both passwords arrive as MD5 hex strings like at login. The old one must match
				// the stored digest, ignoring case, before anything changes.
				string oldPasswordMD5 = GlobalStorage.WebStorage.GetPasswordMD5();
				if (jsonOldPassword.Value.ToLower() != oldPasswordMD5.ToLower())
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("invalid old password."));
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_400BadRequest;
				}
				// Setting the same password is a no-op that still reports "password changed.".
				// Only a real change stores the new digest and ends other sessions.
				if (jsonNewPassword.Value.ToLower() != jsonOldPassword.Value.ToLower())
				{
					GlobalStorage.WebStorage.SetPasswordMD5(jsonNewPassword.Value);
					// Разрушаем все сессии, оставляем только текущую
					foreach (WebSession ws in GlobalStorage.WebStorage.WebSessions)
					{
						// Every other session is destroyed so that their pending uploads are
						// deleted. The list is then rebuilt with only the caller, so the caller
						// stays logged in after the change.
						if (ws != session)
							DestroySession(ws);
					}
					// Clearing after the loop, not during it, keeps the enumeration valid, and
					// re-adding the current session keeps its ID usable.
					GlobalStorage.WebStorage.WebSessions.Clear();
					GlobalStorage.WebStorage.WebSessions.Add(session);
				}
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("password changed."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_200OK;
			}
		}

		/// <summary>
		/// Gets activation status
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_ActivationGetStatus(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				WebSession session = FindSession(jsonIn);
				if (session == null)
					return Handle_Unauthorized(param);
				JsonObject jsonOut = new JsonObject();
				// When not activated, the reply carries `result` false and a freshly generated
				// activation number for the client to register with. Either way the status is 200.
				if (!GlobalStorage.ActivationStorage.ActivationManager.IsActivated())
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("not activated."));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_NUMBER), new JsonString(GlobalStorage.ActivationStorage.ActivationManager.GenerateActivationNumber()));
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_200OK;
				}
				jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("activated."));
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_200OK;
			}
		}

		/// <summary>
		/// Sets activation
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_ActivationSet(WebRequestParam param)
		{
			JsonObject jsonIn = UnpackJsonRequest(param);
			if (jsonIn == null)
				return Handle_InvalidJsonRequest(param);
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				WebSession session = FindSession(jsonIn);
				if (session == null)
					return Handle_Unauthorized(param);
				JsonObject jsonOut = new JsonObject();
				JsonString jsonRegistration = jsonIn.GetValue(JSON_HEADER_REG_NUMBER) as JsonString;
				// Missing fields give HTTP 400 plus a nested `error` object with code 500. The
				// code inside the body does not follow the HTTP status.
				if (jsonRegistration == null || jsonRegistration.Value == "")
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty registration number."));
					JsonObject jsonError = new JsonObject();
					jsonError.Value.Add(new JsonString(JSON_HEADER_CODE), new JsonNumber(500));
					jsonError.Value.Add(new JsonString(JSON_HEADER_TEXT), new JsonString("empty registration number."));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_ERROR), jsonError);
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_400BadRequest;
				}
				JsonString jsonPassword = jsonIn.GetValue(JSON_HEADER_PASSWORD) as JsonString;
				if (jsonPassword == null || jsonPassword.Value == "")
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("empty password."));
					JsonObject jsonError = new JsonObject();
					jsonError.Value.Add(new JsonString(JSON_HEADER_CODE), new JsonNumber(500));
					jsonError.Value.Add(new JsonString(JSON_HEADER_TEXT), new JsonString("empty password."));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_ERROR), jsonError);
					PackJsonResponse(jsonOut, param);
					return TcpConnection.http_400BadRequest;
				}
				// Activation failures return HTTP 200 with `result` false. Network failures carry
				// error code 400 and all other failures carry 500.
				ActivationManager.EActivationError result = GlobalStorage.ActivationStorage.ActivationManager.Activate(jsonRegistration.Value, jsonPassword.Value);
				if (result == ActivationManager.EActivationError.None)
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(true));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("success."));
				}
				else if (result == ActivationManager.EActivationError.NetworkUnavailable)
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("network error."));
					JsonObject jsonError = new JsonObject();
					jsonError.Value.Add(new JsonString(JSON_HEADER_CODE), new JsonNumber(400));
					jsonError.Value.Add(new JsonString(JSON_HEADER_TEXT), new JsonString("network error."));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_ERROR), jsonError);
				}
				else
				{
					jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString("service error."));
					JsonObject jsonError = new JsonObject();
					jsonError.Value.Add(new JsonString(JSON_HEADER_CODE), new JsonNumber(500));
					jsonError.Value.Add(new JsonString(JSON_HEADER_TEXT), new JsonString("service error."));
					jsonOut.Value.Add(new JsonString(JSON_HEADER_ERROR), jsonError);
				}
				// Every path that reaches this point returns 200, so the body's `result` and
				// `error` are the only failure signal.
				PackJsonResponse(jsonOut, param);
				return TcpConnection.http_200OK;
			}
		}

		/// <summary>
		/// Gets index page
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_Index(WebRequestParam param)
		{
			// Формируем путь к папке с файлами сайта
			string www = Path.Combine(FileSystem.StartupPath, "www");
			StringCollection requestHeaders = param.inheaders;
			string filepath = null;
			// index.htm is preferred when both files exist. If neither exists the result is 404.
			string filepath1 = Path.Combine(www, "index.htm");
			string filepath2 = Path.Combine(www, "index.html");
			if (File.Exists(filepath1))
				filepath = filepath1;
			else if (File.Exists(filepath2))
				filepath = filepath2;
			else
				return TcpConnection.http_404NotFound;
			return Handle_File_Download(filepath, requestHeaders, ref param);
		}

		/// <summary>
		/// Handles web request for download file
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_File_Download(WebRequestParam param)
		{
			// Формируем путь к папке с файлами сайта
			string www = Path.Combine(FileSystem.StartupPath, "www");
			// Формируем путь к запрошенному файлу
			string filepath = Path.Combine(www, param.page.Substring(1));
			// The page has its leading '/' removed before joining, because `Path.Combine` with a
			// rooted second part would drop the www folder. Containment is checked before
			// existence so that paths resolving outside www are never probed on disk.
			if (!IsPathInsideDirectory(www, filepath))
				return TcpConnection.http_404NotFound;
			// Если файл не существует, то всё плохо
			if (!FileSystem.File_Exists(filepath))
				return TcpConnection.http_404NotFound;
			StringCollection requestHeaders = param.inheaders;
			return Handle_File_Download(filepath, requestHeaders, ref param);
		}

		/// <summary>
		/// Handles web request for download file
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_File_Download(string filepath, StringCollection headers, ref WebRequestParam wrparam)
		{
			try
			{
				// The same method serves static files, the index page and etalon downloads. The
				// existence check is repeated here because the index and etalon callers call it
				// directly.
				if (!File.Exists(filepath))
					return TcpConnection.http_404NotFound;

				// These fields are filled from the request headers in one pass below, and the
				// later checks decide between a 206 range reply and a full 200 reply.
				bool rangeRequest = false;
				int rangeSize = 0;
				List<int[]> rangeList = null;
				long fileLength = 0;

				// Empty strings and `DateTime.MinValue` mean the header was absent or its date did
				// not parse, and each later check is skipped in that case.
				string ifMatch = "";
				string ifRange = "";
				DateTime ifRangeDate = DateTime.MinValue;
				string ifNoneMatch = "";
				DateTime ifUnmodifiedSince = DateTime.MinValue;
				DateTime ifModifiedSince = DateTime.MinValue;

				// Формируем строку с параметрами пришедшими в запросе
				for (int i = 0; i < headers.Count; i++)
				{
					// Чистим данные
					int ptr = headers[i].IndexOf(":");
					// Header lines without a colon are skipped. The key is matched
					// case-insensitively and the value is trimmed.
					if (ptr >= 0)
					{
						string key = headers[i].Substring(0, ptr).Trim();
						string val = headers[i].Remove(0, ptr + 1).Trim();
						switch (key.ToLower())
						{
							// The file length is read only when a Range header is present, because
							// it is needed to clamp and resolve range ends.
							case "range":
								// Активируем расширенную обработку запроса
								rangeRequest = true;
								rangeList = new List<int[]>();
								fileLength = FileOperator.GetFileSize(filepath);
								// Accepts "bytes=0-99" or, when there is no '=', "bytes 0-99".
								// Everything after the separator is a comma list of ranges.
								ptr = val.IndexOf('=');
								if (ptr < 0)
									ptr = val.IndexOf(' ');
								string reqRanges = val.Remove(0, ptr + 1);
								foreach (string r in reqRanges.Split(new char[] { ',' }))
								{
									string rr = r.Trim();
									ptr = rr.IndexOf('-');
									if (ptr >= 0)
									{
										string beginVal = rr.Substring(0, ptr).Trim();
										string endVal = rr.Remove(0, ptr + 1).Trim();
										int beginPos, endPos;
										// An open end means the last byte. Example: with a length
										// of 1000, "200-" gives [200, 999], and "0-5000" is
										// clamped to [0, 999].
										if (endVal != "")
										{
											endPos = int.Parse(endVal);
											if (endPos >= fileLength)
												endPos = (int)fileLength - 1;
										}
										else
											endPos = (int)fileLength - 1;
										// A start at or beyond the file length drops only that
										// range. If every range is dropped the list is empty and
										// the reply is 416.
										if (beginVal != "")
										{
											beginPos = int.Parse(beginVal);
											if (beginPos >= fileLength)
												continue;
										}
										else
										{
											// A suffix range "-N" means the last N bytes. With a
											// length of 1000, "-500" first sets `endPos` to 500,
											// then gives `beginPos` = 1000 - 500 = 500 and
											// `endPos` = 999.
											beginPos = (int)fileLength - endPos;
											endPos = (int)fileLength - 1;
										}
										rangeSize += endPos - beginPos + 1;
										// Non-numeric bounds make `int.Parse` throw, and the outer
										// catch turns that into 500.
										rangeList.Add(new int[] { beginPos, endPos });
									}
								}
								break;
							// If-Range may hold an ETag or a date. The raw value is kept for the
							// ETag comparison and a parse is attempted for the date.
							case "if-range":
								ifRange = val;
								ifRangeDate = DateTime.MinValue;
								string sifRange = val;
								Parser.ParseDateTimeHttp(sifRange, ref ifRangeDate);
								break;
							case "if-unmodified-since":
								string sifUnmodifiedSince = val;
								Parser.ParseDateTimeHttp(sifUnmodifiedSince, ref ifUnmodifiedSince);
								break;
							case "if-match":
								ifMatch = val;
								break;
							// This check returns 304 at once, before the headers after it are
							// read. A date not earlier than the file's last write time (UTC) means
							// the client's copy is current.
							case "if-modified-since":
								ifModifiedSince = DateTime.MinValue;
								string sifModifiedSince = val;
								Parser.ParseDateTimeHttp(sifModifiedSince, ref ifModifiedSince);
								if (ifModifiedSince != DateTime.MinValue && ifModifiedSince >= File.GetLastWriteTimeUtc(filepath))
									return TcpConnection.http_304NotModified;
								break;
							// ETags here are the file's MD5 hex string without quotes, so a quoted
							// tag from a client will not match. Any listed tag equal to the file
							// hash, ignoring case, gives 304.
							case "if-none-match":
								{
									ifNoneMatch = val;
									string declinedETags = val;
									foreach (string e in declinedETags.Split(new char[] { ',' }))
									{
										string et = e.Trim();
										if(et.ToLower() == FileOperator.GetFileMD5(filepath).ToLower())
											return TcpConnection.http_304NotModified;
									}
								}
								break;
						}
					}
				}
				// A range request falls back to a full 200 reply when the preconditions below
				// fail.
				if (rangeRequest)
				{
					if (ifRange != "")
					{
						// An If-Range that is not the file's MD5 cancels the range. An If-Range
						// date not earlier than the last write time also cancels it.
						if (ifRange.ToLower() != FileOperator.GetFileMD5(filepath).ToLower())
							rangeRequest = false;
						else if (ifRangeDate != DateTime.MinValue && ifRangeDate >= File.GetLastWriteTimeUtc(filepath))
							rangeRequest = false;
					}
					// A parsed If-Unmodified-Since not earlier than the file's last write time
					// also turns the reply into a full response.
					if (ifUnmodifiedSince != DateTime.MinValue && ifUnmodifiedSince >= File.GetLastWriteTimeUtc(filepath))
						rangeRequest = false;
					// With If-Match, at least one listed tag must equal the file MD5, or the range
					// is dropped and the whole file is sent.
					if (ifMatch != "")
					{
						string[] eTags = ifMatch.Split(new char[] { ',' });
						bool ok = false;
						for (int i = 0; i < eTags.Length; i++)
						{
							string eTag = eTags[i].Trim();
							if (eTag.ToLower() == FileOperator.GetFileMD5(filepath).ToLower())
								ok = true;
						}
						if (!ok)
							rangeRequest = false;
					}
				}
				// Files are sent as `application/octet-stream` unless inline, in which case the
				// type comes from the file extension.
				string contentType = "application/octet-stream";
				// The request parameter "attachment" set to 1 forces a download: the generic type
				// plus a Content-Disposition naming the file.
				bool attachment = Utils.IsNullInt(wrparam.paramhash["attachment"], 0) == 1;
				if (!attachment)
				{
					string ext = Path.GetExtension(filepath);
					contentType = Utils.GetContentTypeByExtension(ext);
				}
				if (rangeRequest)
				{
					// The header collection is replaced, not appended to, so headers set earlier
					// by the handler are dropped. `Handle_Request` adds the CORS header after this
					// method returns.
					wrparam.outheaders = new StringCollection();
					wrparam.outheaders.Add("Connection: close");
					wrparam.outheaders.Add("Pragma: no-cache");
					wrparam.outheaders.Add("Cache-Control: post-check=0, pre-check=0, max-age=0");
					wrparam.outheaders.Add(string.Format("ETag: {0}", FileOperator.GetFileMD5(filepath)));
					wrparam.outheaders.Add("Accept-Ranges: bytes");
					if (attachment)
						wrparam.outheaders.Add(string.Format("Content-Disposition: attachment; filename=\"{0}\"", Path.GetFileName(filepath)));
					wrparam.outheaders.Add(string.Format("Last-Modified: {0}", File.GetLastWriteTimeUtc(filepath).ToString("r")));
					// The number of valid ranges picks the reply shape: none gives 416, one gives
					// a plain partial body, and more give a multipart/byteranges body.
					switch (rangeList.Count)
					{
						case 0:
							return TcpConnection.http_416RangeNotSatisfiable;
						// Example: a length of 1000 and range [0, 99] read 100 bytes and send
						// "Content-Range: bytes 0-99/1000" with "Content-Length: 100".
						case 1:
							int[] range = rangeList[0];
							int ibegin = range[0];
							int iend = range[1];
							int length = iend - ibegin + 1;
							wrparam.outcontentbytes = FileOperator.GetFileData(filepath, ibegin, length);
							wrparam.outheaders.Add(string.Format("Content-Type: {0}", contentType));
							wrparam.outheaders.Add(string.Format("Content-Range: bytes {0}-{1}/{2}", ibegin, iend, fileLength));
							wrparam.outheaders.Add(string.Format("Content-Length: {0}", iend - ibegin + 1));
							break;
						default:
							{
								// A new GUID string serves as the multipart boundary, so it is
								// very unlikely to appear in the file data.
								string Separator = Guid.NewGuid().ToString();
								List<byte[]> rageResponses = new List<byte[]>();
								for (int i = 0; i < rangeList.Count; i++)
								{
									int[] r = rangeList[i];
									int rangeBegin = r[0];
									int rangeEnd = r[1];
									int rangeLength = rangeEnd - rangeBegin + 1;
									StringBuilder rangeResponse = new StringBuilder();
									rangeResponse.Append(string.Format("Content-Type: {0}", contentType));
									rangeResponse.Append("\r\n");
									rangeResponse.Append(string.Format("Content-Range: bytes {0}-{1}/{2}", rangeBegin, rangeEnd, fileLength));
									rangeResponse.Append("\r\n");
									rangeResponse.Append(string.Format("Content-Length: {0}", rangeLength));
									rangeResponse.Append("\r\n");
									// Each range adds four chunks in order: the "--separator"
									// marker, its Content-Type, Content-Range and Content-Length
									// lines, a CRLF, and the file bytes.
									rageResponses.Add(System.Text.Encoding.UTF8.GetBytes(string.Format("--{0}", Separator)));
									rageResponses.Add(System.Text.Encoding.UTF8.GetBytes(rangeResponse.ToString()));
									rageResponses.Add(System.Text.Encoding.UTF8.GetBytes("\r\n"));
									rageResponses.Add(FileOperator.GetFileData(filepath, rangeBegin, rangeLength));
								}
								// The closing "--separator--" chunk ends the list. The chunks are
								// then concatenated into one buffer.
								rageResponses.Add(System.Text.Encoding.UTF8.GetBytes(string.Format("--{0}--", Separator)));
								// The total size is summed first so that the output array is
								// allocated once and filled with `Array.Copy` at a running offset.
								int fullLength = 0;
								for (int i = 0; i < rageResponses.Count; i++)
								{
									byte[] ba = rageResponses[i];
									fullLength += ba.Length;
								}
								wrparam.outcontentbytes = new byte[fullLength];
								int iPointer = 0;
								for (int i = 0; i < rageResponses.Count; i++)
								{
									byte[] ba = rageResponses[i];
									Array.Copy(ba, 0, wrparam.outcontentbytes, iPointer, ba.Length);
									iPointer += ba.Length;
								}
								wrparam.outheaders.Add(string.Format("Content-Type: multipart/byteranges; boundary={0}", Separator));
								wrparam.outheaders.Add(string.Format("Content-Length: {0}", wrparam.outcontentbytes.Length));
							}
							break;
					}
					return TcpConnection.http_206PartialContent;
				}
				else
				{
					// The full reply reads the whole file into memory and sends the same no-cache
					// headers as the partial reply, plus an ETag computed from the bytes read.
					lanvaria.Objects.CFileData fdata = FileOperator.GetFileFromPath(filepath);
					wrparam.outcontentbytes = fdata.Bytes;
					wrparam.outheaders = new StringCollection();
					wrparam.outheaders.Add("Connection: close");
					wrparam.outheaders.Add("Pragma: no-cache");
					wrparam.outheaders.Add("Cache-Control: post-check=0, pre-check=0, max-age=0");
					wrparam.outheaders.Add(string.Format("Content-Type: {0}", contentType));
					if (attachment)
						wrparam.outheaders.Add(string.Format("Content-Disposition: attachment; filename=\"{0}\"", fdata.Name));
					wrparam.outheaders.Add(string.Format("Content-Length: {0}", wrparam.outcontentbytes.Length));
					wrparam.outheaders.Add(string.Format("Last-Modified: {0}", File.GetLastWriteTimeUtc(filepath).ToString("r")));
					wrparam.outheaders.Add("Accept-Ranges: bytes");
					wrparam.outheaders.Add(string.Format("ETag: {0}", Crypt.GetMD5(fdata.Bytes)));
					return TcpConnection.http_200OK;
				}
			}
			catch (Exception exc)
			{
				// Any failure while reading or parsing is logged and becomes 500. No body is
				// packed on this path.
				GlobalStorage.WebLog.Error("WebServer.Handle_File_Download -- {0}", exc);
				return TcpConnection.http_500InternalError;
			}
		}

		/// <summary>
		/// Handles unauthorized
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_Unauthorized(WebRequestParam param)
		{
			return Handle_Unauthorized(param, null);
		}

		/// <summary>
		/// Handles unauthorized
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <param name="comment">Comment</param>
		/// <returns>Response</returns>
		private static string Handle_Unauthorized(WebRequestParam param, string comment)
		{
			// A 401 reply body has `result` false, plus `comment` only when a comment was given.
			JsonObject jsonOut = new JsonObject();
			jsonOut.Value.Add(new JsonString(JSON_HEADER_RESULT), new JsonBool(false));
			if (comment != null)
				jsonOut.Value.Add(new JsonString(JSON_HEADER_COMMENT), new JsonString(comment));
			PackJsonResponse(jsonOut, param);
			return TcpConnection.http_401Unauthorized;
		}

		/// <summary>
		/// Handles invalid json request
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Response</returns>
		private static string Handle_InvalidJsonRequest(WebRequestParam param)
		{
			// Sent whenever `UnpackJsonRequest` returns null: the body was missing, was not
			// URL-encoded JSON, or was not a JSON object.
			PackJsonResponse(
				new JsonObject()
				{
					Value =
					{
						{new JsonString(JSON_HEADER_RESULT), new JsonBool(false)},
						{new JsonString(JSON_HEADER_COMMENT), new JsonString("unable to parse json message.")}
					}
				},
				param);
			// Не распарсился JSON запрос
			return TcpConnection.http_400BadRequest;
		}

		#endregion Handle_Requests

		#region Misc

		/// <summary>
		/// Generates hash string
		/// </summary>
		/// <returns>Hash string</returns>
		private static string GenerateHashString()
		{
			// One generator supplies session IDs, transaction IDs, new etalon IDs and upload file
			// names, so all of them have the same format.
			return SipMessage.GenerateHashString();
		}

		/// <summary>
		/// Checks that path is located inside directory
		/// </summary>
		/// <param name="directory">Base directory</param>
		/// <param name="path">Path</param>
		/// <returns>True if path is inside directory</returns>
		private static bool IsPathInsideDirectory(string directory, string path)
		{
			try
			{
				// An empty directory means the current directory. A trailing separator is forced,
				// so "C:\app\www2\x" does not count as inside "C:\app\www".
				string fullBase = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				// `GetFullPath` resolves ".." segments before comparing. Example:
				// "C:\app\www\..\secret.txt" becomes "C:\app\secret.txt", which fails the prefix
				// test against "C:\app\www\".
				string fullPath = Path.GetFullPath(path);
				// The comparison ignores case. The directory itself, without a file name, never
				// matches because of the forced trailing separator.
				return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				// Paths that `GetFullPath` cannot resolve, such as those with invalid characters,
				// are treated as outside.
				return false;
			}
		}

		/// <summary>
		/// Unpack request
		/// </summary>
		/// <param name="param">Web request param</param>
		/// <returns>Unpacked json request</returns>
		private static JsonObject UnpackJsonRequest(WebRequestParam param)
		{
			try
			{
				// The body is decoded as UTF-8. A null body makes `GetString` throw, and the catch
				// returns null.
				string temp64 = System.Text.Encoding.UTF8.GetString(param.incontentbytes);
				// Both a raw body and a form body of the shape "data=<url-encoded json>" are
				// accepted. The "data=" prefix is stripped before URL-decoding.
				if (temp64.StartsWith("data="))
					temp64 = temp64.Substring(5);
				// URL-decoding also runs on raw JSON bodies, so a literal '+' in a raw body
				// becomes a space.
				temp64 = System.Web.HttpUtility.UrlDecode(temp64);
				JsonObject json = JsonValue.FromString(temp64) as JsonObject;
				if (json != null)
				{
					// Requests carrying any password field are logged without their content, so
					// password digests do not appear in the web log.
					if (json.GetValue(JSON_HEADER_PASSWORD) == null && json.GetValue(JSON_HEADER_OLD_PASSWORD) == null && json.GetValue(JSON_HEADER_NEW_PASSWORD) == null)
						GlobalStorage.WebLog.Write("WebServer.UnpackJsonRequest -- REQUEST:\r\n{0}", json.ToHumanReadableString(1));
					else
						GlobalStorage.WebLog.Write("WebServer.UnpackJsonRequest -- REQUEST: credentials hidden");
				}
				else
					GlobalStorage.WebLog.Error("WebServer.UnpackJsonRequest -- JsonObject.FromString() failed");
				return json;
			}
			catch (Exception exc)
			{
				GlobalStorage.WebLog.Error("WebServer.UnpackJsonRequest -- {0}", exc);
			}
			return null;
		}

		/// <summary>
		/// Packs json
		/// </summary>
		/// <param name="response">Json object</param>
		/// <param name="param">Web request param</param>
		private static void PackJsonResponse(JsonObject response, WebRequestParam param)
		{
			// Replies are always logged in full, and the UTF-8 bytes replace any earlier
			// `outcontentbytes`, so a handler's last call wins.
			GlobalStorage.WebLog.Write("WebServer.PackJsonResponse -- RESPONSE:\r\n{0}", response.ToHumanReadableString(1));
			string tempJson = response.ToString();
			byte[] tempBytes = System.Text.Encoding.UTF8.GetBytes(tempJson);
			param.outcontentbytes = tempBytes;
		}

		/// <summary>
		/// Finds session
		/// </summary>
		/// <param name="request">Request json</param>
		/// <returns>Founded session</returns>
		private static WebSession FindSession(JsonObject request)
		{
			// A missing, non-string or empty `session_id` counts as no session, and no list scan
			// is done.
			JsonString jsonSessionID = request.GetValue(JSON_HEADER_SESSION_ID) as JsonString;
			if (jsonSessionID == null || jsonSessionID.Value == "")
				return null;
			return FindSession(jsonSessionID.Value);
		}

		/// <summary>
		/// Finds session
		/// </summary>
		/// <param name="id">Session id</param>
		/// <returns>Founded session</returns>
		private static WebSession FindSession(string id)
		{
			// Takes the lock itself, so callers may call it with or without holding `SyncRoot`.
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				foreach (WebSession ws in GlobalStorage.WebStorage.WebSessions)
				{
					if (ws.ID == id)
					{
						// Each successful lookup pushes the session's expiry forward, so any
						// authorized request keeps a session alive.
						ws.RefreshActivityDate();
						return ws;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Disposes web session
		/// </summary>
		/// <param name="session">Session</param>
		private static void DestroySession(WebSession session)
		{
			// Deletes every upload still held by an open transaction, then clears the dictionary.
			// The session itself must be removed from the shared list by the caller.
			foreach (KeyValuePair<string, EtalonChangingTransaction> pair in session.EtalonChangingTransactions)
			{
				if (pair.Value.Etalon.FilePath != "")
					FileSystem.File_Delete(pair.Value.Etalon.FilePath);
			}
			session.EtalonChangingTransactions.Clear();
		}

		/// <summary>
		/// Converts gateway to json object
		/// </summary>
		/// <param name="gateway">Gateway</param>
		/// <returns>Json object</returns>
		private static JsonObject GatewayToJson(Gateway gateway)
		{
			JsonObject json = new JsonObject();
			json.Value.Add(new JsonString(JSON_HEADER_ID), new JsonString(gateway.ID));
			json.Value.Add(new JsonString(JSON_HEADER_NAME), new JsonString(gateway.Name));
			// `type` is 1 for gateways that register and 0 for gateways addressed directly by PBX
			// address. `GatewayFromJson` reads it back the same way.
			int type = gateway.UseRegistration ? 1 : 0;
			json.Value.Add(new JsonString(JSON_HEADER_TYPE), new JsonNumber(type));
			string server = gateway.ServerDomain;
			// The port is shown only when it is neither 0 nor 5060. Example: "pbx.local" with port
			// 5070 gives "pbx.local:5070", and with port 5060 just "pbx.local".
			if (gateway.ServerPort != 0 && gateway.ServerPort != 5060)
				server += ":" + gateway.ServerPort.ToString();
			json.Value.Add(new JsonString(JSON_HEADER_DOMAIN), new JsonString(server));
			// Registration status is 0 for IDLE and 1 for every other state.
			int registrationState = gateway.RegState == EGatewayRegState.IDLE ? 0 : 1;
			json.Value.Add(new JsonString(JSON_HEADER_STATUS_REGISTRATION), new JsonNumber(registrationState));			
			// Domain status maps IDLE to 0, REGISTERED to 1, AUTORIZATION_FAILED to -1 and
			// SERVICE_ERROR to -2. Any other state also gives 0.
			int serverState = 0;
			if (gateway.RegState == EGatewayRegState.IDLE)
				serverState = 0;
			else if (gateway.RegState == EGatewayRegState.REGISTERED)
				serverState = 1;
			else if (gateway.RegState == EGatewayRegState.AUTORIZATION_FAILED)
				serverState = -1;
			else if (gateway.RegState == EGatewayRegState.SERVICE_ERROR)
				serverState = -2;
			json.Value.Add(new JsonString(JSON_HEADER_STATUS_DOMAIN), new JsonNumber(serverState));
			string outboundProxy = "";
			// Without a proxy the field is an empty string, not absent, so clients always see the
			// key.
			if (gateway.UseProxy)
			{
				outboundProxy = gateway.ProxyDomain;
				if (gateway.ProxyPort != 0 && gateway.ProxyPort != 5060)
					outboundProxy += ":" + gateway.ProxyPort.ToString();
			}
			json.Value.Add(new JsonString(JSON_HEADER_OUTBOUND_PROXY), new JsonString(outboundProxy));
			string pbxAddress = "";
			// The PBX address is shown only for gateways that do not register. Registering
			// gateways send "".
			if(!gateway.UseRegistration)
			{
				pbxAddress = gateway.PbxAddress.ToString();
				if (gateway.PbxPort != 0 && gateway.PbxPort != 5060)
					pbxAddress += ":" + gateway.PbxPort;
			}
			json.Value.Add(new JsonString(JSON_HEADER_PBX_ADDRESS), new JsonString(pbxAddress));
			return json;
		}

		/// <summary>
		/// Converts gateway from json object
		/// </summary>
		/// <param name="json">Json</param>
		/// <returns>Gateway</returns>
		private static Gateway GatewayFromJson(JsonObject json)
		{
			// Keys missing from the JSON leave the `Gateway` defaults in place, so a partial
			// object updates only the fields it sends.
			Gateway gateway = new Gateway();
			JsonString jsonID = json.GetValue(JSON_HEADER_ID) as JsonString;
			if (jsonID != null)
				gateway.ID = jsonID.Value;
			JsonString jsonName = json.GetValue(JSON_HEADER_NAME) as JsonString;
			if (jsonName != null)
				gateway.Name = jsonName.Value;
			JsonNumber jsonType = json.GetValue(JSON_HEADER_TYPE) as JsonNumber;
			if (jsonType != null)
				gateway.UseRegistration = jsonType.Value != 0;
			JsonString jsonDomain = json.GetValue(JSON_HEADER_DOMAIN) as JsonString;
			if (jsonDomain != null)
			{
				// Splitting on ':' with empty entries removed means "host:5080" gives host and
				// 5080, while "host:" gives just the host and leaves the port unchanged.
				string[] domainParts = jsonDomain.Value.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
				if (domainParts.Length > 0)
					gateway.ServerDomain = domainParts[0];
				if (domainParts.Length > 1)
				{
					int port = 0;
					// A non-numeric server or proxy port falls back to 5060, so "host:abc" is
					// stored as host with port 5060.
					if (!int.TryParse(domainParts[1], out port))
						port = 5060;
					gateway.ServerPort = port;
				}
			}
			JsonString jsonProxy = json.GetValue(JSON_HEADER_OUTBOUND_PROXY) as JsonString;
			if (jsonProxy != null)
			{
				string[] proxyParts = jsonProxy.Value.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
				if (proxyParts.Length > 0)
					gateway.ProxyDomain = proxyParts[0];
				if (proxyParts.Length > 1)
				{
					int port = 0;
					if (!int.TryParse(proxyParts[1], out port))
						port = 5060;
					gateway.ProxyPort = port;
				}
			}
			// Proxy use is derived from the domain, never sent directly: an empty or absent proxy
			// string leaves the gateway without a proxy.
			gateway.UseProxy = gateway.ProxyDomain != "";
			if (!gateway.UseRegistration)
			{
				JsonString jsonAddress = json.GetValue(JSON_HEADER_PBX_ADDRESS) as JsonString;
				if(jsonAddress != null)
				{
					string[] addressParts = jsonAddress.Value.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
					if (addressParts.Length > 0)
						gateway.PbxAddress = addressParts[0];
                    // Unlike the server and proxy ports, the PBX port defaults to 0 when it is
                    // absent or does not parse. `GatewayToJson` then omits it.
                    int port = 0;
					if (addressParts.Length > 1)
						int.TryParse(addressParts[1], out port);
					gateway.PbxPort = port;
				}
			}
			return gateway;
		}

		/// <summary>
		/// Convert etalon to json object
		/// </summary>
		/// <param name="etalon">Etalon</param>
		/// <returns>Json object</returns>
		private static JsonObject EtalonToJson(Etalon etalon)
		{
			JsonObject json = new JsonObject();
			json.Value.Add(new JsonString(JSON_HEADER_ID), new JsonString(etalon.ID));
			json.Value.Add(new JsonString(JSON_HEADER_NAME), new JsonString(etalon.FriendlyName));
			// Busy maps to 0 and NotAvailable to 1. Any other type leaves `type` out of the JSON.
			if (etalon.Type == Etalon.EType.Busy)
				json.Value.Add(new JsonString(JSON_HEADER_TYPE), new JsonNumber(0));
			else if (etalon.Type == Etalon.EType.NotAvailable)
				json.Value.Add(new JsonString(JSON_HEADER_TYPE), new JsonNumber(1));
			return json;
		}

		/// <summary>
		/// Convert etalon from json object
		/// </summary>
		/// <param name="json">Json</param>
		/// <returns>Etalon</returns>
		private static Etalon EtalonFromJson(JsonObject json)
		{
			// Unknown or missing fields keep the `Etalon` defaults, and a `type` other than 0 or 1
			// is ignored. The method always returns an object.
			Etalon result = new Etalon();
			JsonString jsonID = json.GetValue(JSON_HEADER_ID) as JsonString;
			if (jsonID != null)
				result.ID = jsonID.Value;
			JsonString jsonName = json.GetValue(JSON_HEADER_NAME) as JsonString;
			if (jsonName != null)
				result.FriendlyName = jsonName.Value;
			JsonNumber jsonType = json.GetValue(JSON_HEADER_TYPE) as JsonNumber;
			if (jsonType != null)
			{
				if (jsonType.Value == 0)
					result.Type = Etalon.EType.Busy;
				else if (jsonType.Value == 1)
					result.Type = Etalon.EType.NotAvailable;
			}
            return result;
		}

		/// <summary>
		/// Converts gateway call to json object
		/// </summary>
		/// <param name="call">Gateway call</param>
		/// <returns>Json object</returns>
		private static JsonObject GatewayCallToJson(GatewayCall call)
		{
			JsonObject json = new JsonObject();
			json.Value.Add(new JsonString(JSON_HEADER_NUMBER), new JsonString(call.Target));
			json.Value.Add(new JsonString(JSON_HEADER_GATEWAY_ID), new JsonString(call.GatewayID));
			// Only Analyzing (0) and Talking (1) calls are passed in by the current-calls handler,
			// so the default 0 is not reached from there.
			int type = 0;
			if (call.State == GatewayCall.ECallState.Analyzing)
				type = 0;
			else if (call.State == GatewayCall.ECallState.Talking)
				type = 1;
			json.Value.Add(new JsonString(JSON_HEADER_TYPE), new JsonNumber(type));
			// The duration uses local time against the call's start timestamp and is truncated to
			// whole seconds, so 59.9 s is sent as 59.
			TimeSpan dur = DateTime.Now - call.StartTimestamp;
			json.Value.Add(new JsonString(JSON_HEADER_DURATION), new JsonNumber((int)dur.TotalSeconds));
			return json;
		}

		/// <summary>
		/// Converts calls statistic to json object
		/// </summary>
		/// <param name="stat">Statistic by day</param>
		/// <returns>Json object</returns>
		private static JsonObject CallStatisticToJson(CallStatisticByDay stat)
		{
			// The counts are sent as JSON strings, not numbers, and the date in yyyy-MM-dd form.
			JsonObject json = new JsonObject()
			{
				Value =
				{
					{new JsonString(JSON_HEADER_DATE), new JsonString(stat.Date.ToString("yyyy-MM-dd"))},
					{new JsonString(JSON_HEADER_TOTAL_CALLS), new JsonString(stat.TotalCalls.ToString())},
					{new JsonString(JSON_HEADER_BUSY_CALLS), new JsonString(stat.BusyCalls.ToString())},
					{new JsonString(JSON_HEADER_DND_CALLS), new JsonString(stat.UnavailableCalls.ToString())},
				}
			};
			return json;
		}

		/// <summary>
		/// Destroys dead web sessions
		/// </summary>
		private static void DestroyDeadWebSessions()
		{
			// One `now` is used for every session, so all sessions are judged against the same
			// instant.
			DateTime now = DateTime.Now;
			List<WebSession> aliveSessions = new List<WebSession>();
			List<WebSession> deadSessions = new List<WebSession>();
			// Sessions are split into alive and dead under the lock and the list is rebuilt from
			// the alive ones. The dead ones are destroyed after the lock is released.
			lock (GlobalStorage.WebStorage.SyncRoot)
			{
				foreach (WebSession ws in GlobalStorage.WebStorage.WebSessions)
				{
					TimeSpan time = now - ws.LastActivityDate;
					// `SessionExpire` is in seconds. Example: with 600, a session last active 599
					// s ago stays and one active 600 s ago is removed.
					if (time.TotalSeconds < GlobalStorage.WebStorage.SessionExpire)
						aliveSessions.Add(ws);
					else
						deadSessions.Add(ws);
				}
				// Rebuilding the list instead of removing items one at a time avoids changing the
				// list while it is being enumerated.
				GlobalStorage.WebStorage.WebSessions.Clear();
				GlobalStorage.WebStorage.WebSessions.AddRange(aliveSessions);
			}
			// Only dead sessions' upload files are deleted here. They are already out of the
			// shared list, so no request can find them.
			foreach (WebSession ws in deadSessions)
				DestroySession(ws);
		}

		#endregion Misc

		#region Multipart parsing

		/// <summary>
		/// Is arrays are equals
		/// </summary>
		/// <param name="arr1">Array 1</param>
		/// <param name="arr2">Array 2</param>
		/// <returns>True if equals</returns>
		private static bool IsArrayEquals(byte[] arr1, byte[] arr2)
		{
			// Byte-by-byte comparison used by the boundary scanner. Arrays of different lengths
			// are never equal.
			if (arr1.Length != arr2.Length)
				return false;
			for (int i = 0; i < arr1.Length; i++)
			{
				if (arr1[i] != arr2[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Shift array elements to left
		/// </summary>
		/// <param name="arr">Array</param>
		private static void ShiftToLeft(byte[] arr)
		{
			// Moves every byte one slot left and zeroes the last slot. Callers then put the next
			// stream byte there, giving a sliding window over the stream.
			for (int i = 0; i < arr.Length - 1; i++)
			{
				arr[i] = arr[i + 1];
			}
			arr[arr.Length - 1] = 0;
		}

		/// <summary>
		/// Gets next part
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="boundary">Boundary</param>
		/// <param name="begin">Begin</param>
		/// <param name="end">End</param>
		/// <returns>True if ok</returns>
		private static bool GetNextPart(Stream stream, byte[] boundary, ref long begin, ref long end)
		{
			// Finds the next part body starting at `begin`: it locates a boundary, skips it and an
			// optional CRLF, then scans to the next boundary to set `end`.
			byte[] temp = new byte[boundary.Length];
			// `begin` becomes the offset of the window's first byte and is increased by one for
			// each slide, so after the loop it points at the found boundary.
			begin = stream.Seek(begin, SeekOrigin.Begin);
			int read = stream.Read(temp, 0, temp.Length);
			if (read != temp.Length)
				return false;
			while (true)
			{
				if (IsArrayEquals(temp, boundary))
					break;
				else
				{
					ShiftToLeft(temp);
					int bt = stream.ReadByte();
					if (bt == -1)
						return false;
					temp[temp.Length - 1] = (byte)bt;
					// Example: body "--B\r\nX\r\n--B--" with boundary "--B". The first window
					// already matches at offset 0, so `begin` stays 0.
					begin++;
				}
			}
			// Skips the boundary. In the example `begin` becomes 3, and the CRLF check below makes
			// it 5, the offset of "X".
			begin += boundary.Length;
			byte[] twoBytes = new byte[2];
			if (stream.Read(twoBytes, 0, 2) != 2)
				return false;
			// Without a CRLF the two bytes belong to the body, so the stream is moved back to
			// where the body starts.
			if (twoBytes[0] == 13 && twoBytes[1] == 10)
				begin += 2;
			else
				stream.Seek(-2, SeekOrigin.Current);
			// Running out of bytes before the next boundary ends the search. This is how the final
			// "--B--" boundary stops `GetParts`, since no boundary follows it.
			read = stream.Read(temp, 0, temp.Length);
			if (read != temp.Length)
				return false;
			// `end` tracks the start of the sliding window. In the example it slides from 5 to 8,
			// where the next "--B" begins.
			end = begin;
			while (true)
			{
				if (IsArrayEquals(temp, boundary))
					break;
				else
				{
					ShiftToLeft(temp);
					int bt = stream.ReadByte();
					if (bt == -1)
						return false;
					temp[temp.Length - 1] = (byte)bt;
					end++;
				}
			}
			// A CRLF just before the boundary belongs to the delimiter, not the body, so in the
			// example `end` goes from 8 to 6 and the part is (5, 6), the single byte "X".
			stream.Seek(end - 2, SeekOrigin.Begin);
			stream.Read(twoBytes, 0, 2);
			// Parts end on CRLF in well-formed multipart bodies, but a part without one keeps
			// `end` at the boundary.
			if (twoBytes[0] == 13 && twoBytes[1] == 10)
				end -= 2;
			return true;
		}

		/// <summary>
		/// Gets parts parts
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="boundary">Boundary</param>
		/// <returns>Parts</returns>
		private static List<Tuple<long, long>> GetParts(Stream stream, string boundary)
		{
			// Returns the (begin, end) body offsets of every part, in stream order. An empty list
			// means no complete part was found.
			List<Tuple<long, long>> result = new List<Tuple<long, long>>();
			long begin = 0;
			long end = 0;
			// The search pattern is "--" plus the boundary, converted to bytes with the platform
			// default encoding.
			byte[] byteBoundary = System.Text.Encoding.Default.GetBytes("--" + boundary);
			while (GetNextPart(stream, byteBoundary, ref begin, ref end))
			{
				result.Add(new Tuple<long, long>(begin, end));
				// The next search starts where this part ended, so the boundary that closed this
				// part opens the next one.
				begin = end;
				end = 0;
			}
			return result;
		}

		/// <summary>
		/// Reads headers
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="begin">Begin</param>
		/// <param name="end">End</param>
		/// <returns>Headers</returns>
		private static SipHeader[] ReadHeaders(Stream stream, ref long begin, long end)
		{
			// Finds the blank line that ends a part's headers, parses the header lines before it,
			// and moves `begin` to the first body byte.
			stream.Seek(begin, SeekOrigin.Begin);
			byte[] temp = new byte[4];
			stream.Read(temp, 0, 4);
			long pos = 4;
			while (true)
			{
				// `pos` counts bytes read from `begin`. When the last four are CR LF CR LF, `pos`
				// is the header length including the blank line.
				if (temp[0] == 13 && temp[1] == 10 && temp[2] == 13 && temp[3] == 10)
					break;
				// A part with no blank line before `end` is treated as having no headers, and both
				// callers then skip it.
				if (begin + pos >= end)
					return new SipHeader[0];
				ShiftToLeft(temp);
				temp[3] = (byte)stream.ReadByte();
				pos++;
			}
			// Example: "Content-Disposition: form-data; name=\"data\"\r\n\r\n{...}" gives a header
			// block of the first line plus four bytes, and `begin` ends at "{".
			byte[] headersBytes = new byte[pos];
			stream.Seek(begin, SeekOrigin.Begin);
			stream.Read(headersBytes, 0, headersBytes.Length);
			string allHeadersString = System.Text.Encoding.UTF8.GetString(headersBytes);
			// Empty lines are removed when splitting, so the trailing blank line adds no header.
			string[] each = allHeadersString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			List<SipHeader> result = new List<SipHeader>();
			
			foreach(string h in each)
			{
				SipHeader sh = new SipHeader();
				int headerPos = 0;
				// Lines without a recognizable header name are skipped. `headerPos` is then moved
				// past the separator, and a value that fails to parse also drops the line.
				string shName = SipHeader.GetHeaderName(h, ref headerPos);
				if(shName != "")
				{
					headerPos++;
					if(headerPos < h.Length)
					{
						string shValue = h.Substring(headerPos).Trim();
						if (sh.ParseHeaderValue(shValue))
						{
							sh.HeaderName = shName;
							result.Add(sh);
						}
					}
				}
			}

			// After this the stream position and `begin` both point at the part body, which
			// `IfFileSaveFile` relies on when it copies without seeking.
			begin += pos;
			return result.ToArray();
		}

		/// <summary>
		/// If part is file save it
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="begin">Begin</param>
		/// <param name="end">End</param>
		/// <param name="savePath">Save path</param>
		/// <returns>True if needed</returns>
		private static bool IfFileSaveFile(Stream stream, long begin, long end, string savePath)
		{
			try
			{
				// The copy below reads from the current stream position, which `ReadHeaders` has
				// left at the body start.
				SipHeader[] headers = ReadHeaders(stream, ref begin, end);
				if (headers.Length == 0)
					return false;

				// Only the first header is examined, so a part whose Content-Disposition is not
				// first is ignored.
				SipHeader contentDisposition = headers[0];
				if (contentDisposition.HeaderName.ToLower() != "content-disposition")
					return false;
				// The value must be exactly "form-data" (case-sensitive), while the parameter name
				// is matched ignoring case.
				if (contentDisposition.HeaderValue != "form-data")
					return false;
				// `HeaderParams` holds the parameters after the value. Only the `name` parameter
				// is read here, with quotes removed before the comparison.
				string inputName = contentDisposition.HeaderParams.Get(JSON_HEADER_NAME);
				if (inputName == null)
					return false;
				inputName = ParserTools.Unquote(inputName);
				if (inputName.ToLower() != "file")
					return false;
				// An empty file part is not saved. The method returns false, so the transaction
				// keeps no file path.
				if (end <= begin)
					return false;
				// `FileMode.Create` overwrites any existing file at the path. The copy moves at
				// most 4096 bytes at a time until `begin` reaches `end`.
				using (FileStream fs = new FileStream(savePath, FileMode.Create))
				{
					byte[] buf = new byte[4096];
					while (end > begin)
					{
						int readLen = buf.Length;
						if (readLen > end - begin)
							readLen = (int)(end - begin);
						// Each read is capped at the bytes left in the part. Example: 10000 bytes
						// copy as 4096 + 4096 + 1808.
						int read = stream.Read(buf, 0, readLen);
						fs.Write(buf, 0, read);
						begin += read;
					}
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// If part is data get json
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="begin">Begin</param>
		/// <param name="end">End</param>
		/// <param name="json">Json</param>
		/// <returns>True if needed</returns>
		private static bool IfDataGetJson(Stream stream, long begin, long end, ref JsonObject json)
		{
			try
			{
				// Same header checks as the file part, except the part must be named "data", and
				// its body is read into memory and parsed.
				SipHeader[] headers = ReadHeaders(stream, ref begin, end);
				if (headers.Length == 0)
					return false;

				SipHeader contentDisposition = headers[0];
				if (contentDisposition.HeaderName.ToLower() != "content-disposition")
					return false;
				if (contentDisposition.HeaderValue != "form-data")
					return false;
				string inputName = contentDisposition.HeaderParams.Get(JSON_HEADER_NAME);
				if (inputName == null)
					return false;
				inputName = ParserTools.Unquote(inputName);
				if (inputName.ToLower() != "data")
					return false;
				// The body length is `end` - `begin` after the headers, so the CRLF before the
				// next boundary is not part of the JSON.
				long length = end - begin;
				byte[] data = new byte[length];
				stream.Seek(begin, SeekOrigin.Begin);
				stream.Read(data, 0, data.Length);
				string jsonStr = System.Text.Encoding.UTF8.GetString(data);
				// Only a JSON object counts. An array or scalar leaves `json` null and the method
				// returns false, so the caller keeps looking through later parts.
				json = JsonValue.FromString(jsonStr) as JsonObject;
				return json != null;
			}
			catch
			{
			}
			json = null;
			return false;
		}

		#endregion Multipart parsing
		#endregion Methods
	}
}
