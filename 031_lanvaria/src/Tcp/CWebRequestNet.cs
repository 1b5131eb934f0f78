/*
 * Sends one HTTP request with HttpWebRequest from the settings in m_Data, follows redirects
 * itself, keeps cookies per domain and turns the response body into text. Work is driven by
 * messages: the Generate_* methods post strings or object arrays through RegisterMessage, and
 * CheckInterrupt dispatches them, running Prepare for each pass, AfterRead to decode, and closing
 * on Done, Error, Abort or exit. RespCallback takes the headers, stores Set-Cookie values and
 * starts a new pass on a redirect, while ReadCallBack chains reads into buffers. m_CR holds the
 * current attempt, and callbacks whose CombinedRequest id differs from it are dropped.
 */
namespace lanvaria.Tcp {
    using System;
    using System.Collections;
	using System.Collections.Generic;
	using System.IO;
    using System.Management;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
	using System.Text;
    using lanvaria.Classes;
    using lanvaria.LogServer;
    using lanvaria.Objects;

    /// <summary>
    /// Implements IWebRequest on top of CWebRequestBasic, from which it takes m_Data, the logs, the
    /// timer helpers, RegisterMessage and Finish. The redirect counters, cookie store and error
    /// code also live there.
    /// </summary>
    public class CWebRequestNet : CWebRequestBasic, IWebRequest {
        
        /// <summary>
        /// Объект запроса.
        /// </summary>
        private CombinedRequest m_CR;
        
        /// <summary>
        /// Вести лог.
        /// </summary>
        private bool m_DebugLog;
        
        /// <summary>
        /// Вести лог с содержимым ответа.
        /// </summary>
        private bool m_DebugLogContent;
        
        /// <summary>
        /// Инициализирован ли глобальный объект-менеджер.
        /// </summary>
        private static int m_IsServicePointManagerIsInited;
        
        /// <summary>
        /// Используется ли POST-chunked режим запроса.
        /// </summary>
        private volatile bool m_IsChunked;
        
        /// <summary>
        /// Закончена ли передача chunked-запроса.
        /// </summary>
        private volatile bool m_IsChunkFinished;
        
        /// <summary>
        /// Завершилась ли передача chunked-запроса вызовом finalizeStream
        /// </summary>
        private volatile bool m_ChunkedOnceFinalized;
        
        /// <summary>
        /// Стрим для передачи POST-chunked запроса.
        /// </summary>
        private System.IO.Stream m_ChunkedRequestStream;
        
        /// <summary>
        /// Объект запроса для POST-chunked запроса.
        /// </summary>
        private System.Net.HttpWebRequest m_ChunkedWebRequest;

        /// <summary>
        /// Запущен ли класс.
        /// </summary>
        protected bool m_IsStarted;

        /// <summary>
        /// This is the size of each read buffer in ReadCallBack. A read that fills it exactly is
        /// stored as it is, while a shorter read is copied into a trimmed array.
        /// </summary>
        private int m_BufferSize = 65535;

        static CWebRequestNet()
        {
        }

        /// <summary>
        /// Every instance calls the static setup, but only the first caller in the process applies
        /// it.
        /// </summary>
        public CWebRequestNet() {
            internal_InitWebRequestServicePointManager();
        }

        private static System.Net.Security.RemoteCertificateValidationCallback dc;

        /// <summary>
        /// Первичная инициализация статической части.
        /// </summary>
        private void internal_InitWebRequestServicePointManager() {
            // Returns early without an interlocked operation once setup has been claimed. The
            // counter only grows, so any positive value means some caller already took it.
            if (m_IsServicePointManagerIsInited > 0) {
                return;
            }

            // Two threads can both pass the check above. Increment returns 1 to exactly one of
            // them, so the settings below are applied once and the others return.
            int vw = System.Threading.Interlocked.Increment(ref m_IsServicePointManagerIsInited);
            if (vw > 1) {
                return;
            }
			
			// These values are global to the process and affect every HttpWebRequest, not only
			// this class. MaxServicePoints 0 means no limit, idle connections expire after 1000
			// ms, POST bodies are sent without waiting for a 100 Continue, and each host gets up
			// to 10 connections.
			ServicePointManager.MaxServicePoints = 0;
			ServicePointManager.MaxServicePointIdleTime = 1000;
			ServicePointManager.UseNagleAlgorithm = true;
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.CheckCertificateRevocationList = true;
			ServicePointManager.DefaultConnectionLimit = 10;
			// A server certificate is accepted only when the platform reported no SSL policy
			// error, so this callback passes on the default validation result.
			ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors) {
				return policyErrors == System.Net.Security.SslPolicyErrors.None;
			};
        }

        /// <summary>
        /// Событие по окончанию таймаута.
        /// </summary>
        private void TimerRequestAbort_Elapsed() {
            // The flag is cleared first, so Abort, which stops the timer only while this flag is
            // set, does not stop a timer that has already fired.
            b_TimerStarted = false;

            try {
                // The flags are set before the request is aborted. When the aborted operation then
                // completes with an exception, RespCallback and ReadCallBack see
                // m_IsRequestAborted and return quietly.
                m_IsTimeout = true;
                m_IsAlreadyExited = true;
                m_IsRequestAborted = true;

                // С помощью этого добиваемся разблокировки AfterGetResponse
                if (m_CR != null && m_CR.request != null) {
                    m_CR.request.Abort();
                }

                // This method is the callback handed to StartTimer, so any exception from the
                // abort or the message is swallowed here.
                Generate_Abort();
            } catch {
                ;
            }
        }

        /// <summary>
        /// Событие по окончанию таймаута.
        /// </summary>
        private void TimerRequestExit_Elapsed() {
            // Unlike the abort timer, this one only marks the timeout and posts the exit message.
            // The request keeps running, and the ComponentExit handler leaves m_IsRequestAborted
            // false, so callbacks may still complete.
            b_TimerStarted = false;

            m_IsTimeout = true;

            Generate_Exit();
        }

        /// <summary>
        /// Генерация того, что не получается получить Response.
        /// </summary>
        private void Generate_Error() {
            // Each Generate_* method posts a fixed string, and CheckInterrupt switches on the same
            // strings. Renaming one means changing both places.
            RegisterMessage("XMLRequest_Error");
        }

        /// <summary>
        /// Генерация того, что Read закончен.
        /// </summary>
        private void Generate_ReadFinished() {
            RegisterMessage("XMLRequest_ReadFinished");
        }

        /// <summary>
        /// Генерация того, что не получилось закончить поставщика запросов в поток.
        /// </summary>
        private void Generate_Abort() {
            RegisterMessage("XMLRequest_Abort");
        }

        /// <summary>
        /// Генерация того, что не получилось закончить поставщика запросов в поток.
        /// </summary>
        private void Generate_Done() {
            RegisterMessage("XMLRequest_Done");
        }

        /// <summary>
        /// Генерация того, что не получилось закончить поставщика запросов в поток.
        /// </summary>
        private void Generate_Exit() {
            RegisterMessage("XMLRequest_ComponentExit");
        }

        private void Generate_NextChunkedPortion(byte[] bytes) {
            // Chunked commands are posted as object arrays. Element 0 names the command and
            // element 1 carries the payload, and CheckInterrupt casts element 0 to string.
            RegisterMessage(new object[] { "ChunkedPortionB", bytes });
        }

        private void Generate_NextChunkedPortion(string str) {
            RegisterMessage(new object[] { "ChunkedPortionS", str });
        }

        private void Generate_FinalizeChunked() {
            // This command carries only its name, with no payload.
            RegisterMessage(new object[] { "ChunkedFinal" });
        }

        /// <summary>
        /// Подготовка отправки запроса или отправка запроса.
        /// </summary>
        private void Prepare() {
            // Runs once per attempt, reached through the XMLRequest_RestartPrepare message. It
            // reads the settings, rebuilds the URL, and builds the HttpWebRequest with auth,
            // proxy, cookies and headers. Then it writes the body and asks for the response. An
            // early exit sets m_ShouldReturn, and the finally block calls Finish only when no exit
            // was recorded yet.
            try {
                m_ShouldReturn = false;

                m_Id = Utils.IsNullGuid(m_Data["id"], Guid.Empty);
                // The first eight characters of the id tag every log line of this request. The
                // same id also names the connection group below.
                m_Idhc = m_Id.ToString().Substring(0, 8);

                int maxredirs = Utils.IsNullInt(m_Data["maxredirectcount"], 20);
                string addcookies = Utils.IsNullString(m_Data["additionalcookies"], "");
                string addheaders = Utils.IsNullString(m_Data["additionalheaders"], "");
                string url = Utils.IsNullString(m_Data["url"], "");
                string ua = Utils.IsNullString(m_Data["useragent"], "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)");
                string method = Utils.IsNullString(m_Data["method"], "GET").ToUpper();

                bool hwrOldProps = Utils.IsNullBool(m_Data["HttpWebRequestOldProperties"], false);
                // HttpWebRequestOldProperties chooses between two setups below. One applies only
                // KeepAlive from this value; the other applies gzip, no caching, no keep-alive and
                // a connection group per request.
                bool hwrKeepAlive = Utils.IsNullBool(m_Data["HttpWebRequestKeepAlive"], true);

                // << Auth
                bool useauth = Utils.IsNullBool(m_Data["useauth"], false);
                string authlogin = Utils.IsNullString(m_Data["authlogin"], "");
                string authpass = Utils.IsNullString(m_Data["authpass"], "");
                bool preauthenticate = Utils.IsNullBool(m_Data["preauthenticate"], false);
                // >>

                // << Proxy
                bool useproxy = Utils.IsNullBool(m_Data["useproxy"], false);
                string proxyaddr = Utils.IsNullString(m_Data["proxyaddr"], "");
                int proxyport = Utils.IsNullInt(m_Data["proxyport"], 0);
                string proxylogin = Utils.IsNullString(m_Data["proxylogin"], "");
                string proxypass = Utils.IsNullString(m_Data["proxypass"], "");
                // >>

                string registrationcode = Utils.IsNullString(m_Data["regserial"], "0");
                // The cookie store is keyed by the domain part of the URL (scheme and host). Each
                // entry is a list of [name, raw Set-Cookie text] pairs, as RespCallback fills it.
                Hashtable cookiedict = m_Data["cookies"] as Hashtable;
                // A redirect pass keeps the cookies that earlier hops set when the caller gave no table.
                m_CookieDictionary = cookiedict ?? m_CookieDictionary;

                // << Content

                string contenttype = Utils.IsNullString(m_Data["contenttype"], "");
                string requestcontent = Utils.IsNullString(m_Data["requestcontent"], "");
                byte[] byterequestcontent = m_Data["requestcontentbytes"] as byte[];
                string requestcontentencoding = Utils.IsNullString(m_Data["requestcontentencoding"], Encoding.UTF8.HeaderName);

                // timeoutms, sendchunked and waittype are read again from m_Data by
                // MakeGetResponse and the chunked code, rather than kept in fields.
                double timeout = Utils.IsNullDouble(m_Data["timeoutms"], 0d);
                bool sendChunked = Utils.IsNullBool(m_Data["sendchunked"], false);
                int waittype = Utils.IsNullInt(m_Data["waittype"], (int) XRequestWaitType.endasync);

                m_DebugLog = Utils.IsNullBool(m_Data["debuglog"], false);
                m_DebugLogContent = Utils.IsNullBool(m_Data["debuglogcontent"], false);

                // >>

                m_RedirectIteration++;
                // m_RedirectIteration was incremented just above, so the first pass sees 1 and
                // each redirect adds one. RespCallback follows a redirect only while the count is
                // at most m_MaxRedirs. With the default of 20, passes 1 to 20 may redirect, so at
                // most 20 hops are followed.
                m_MaxRedirs = maxredirs;

                // The url setting is required even on redirect passes, where the address comes
                // from m_RedirectAddress instead.
                if (String.IsNullOrEmpty(url)) {
                    m_ScriptLog.Add("URL is undefined");
                    m_ShouldReturn = true;
                    return;
                }

                string realUrl = "";
                // The first pass uses the caller's URL. Later passes use the address that
                // RespCallback resolved from the Location header.
                if (m_RedirectIteration <= 1) {
                    realUrl = url;
                } else {
                    realUrl = m_RedirectAddress;
                }

                // m_RedirectAddress keeps the address without its query, trimmed below.
                // RespCallback resolves relative locations against it, so "b.html" replaces only
                // the last path segment.
                m_RedirectAddress = realUrl;

                // Query values are re-encoded one by one: "?q=a b&x=1" becomes "?q=" plus the
                // encoded "a b", then "&x=1". The names and the '=' are kept as given. A part with
                // no '=' gives index -1, so nothing is copied and the whole part is encoded as a
                // value. On a redirect pass the query comes still encoded from the Location, so
                // each value is decoded first.
                int indexquestion = realUrl.IndexOf("?");
                if (indexquestion >= 0) {
                    m_RedirectAddress = realUrl.Substring(0, indexquestion);

                    // The rebuilt URL starts with everything up to and including '?', and each
                    // query part is then appended with its value re-encoded.
                    string realParams = realUrl.Remove(0, indexquestion + 1);

                    realUrl = realUrl.Substring(0, indexquestion + 1);

                    string[] vals = realParams.Split('&');
                    for (int i = 0; i < vals.Length; i++) {
                        string v = vals[i];
                        if (i > 0) {
                            realUrl += "&";
                        }

                        int index = v.IndexOf("=");
                        realUrl += v.Substring(0, index + 1);

                        string realVal = v.Remove(0, index + 1);
                        realUrl += Crypt.ToUrlEncodeUTF8(m_RedirectIteration > 1 ? Crypt.FromUrlEncodeUTF8(realVal) : realVal);
                    }
                }

                if (String.IsNullOrEmpty(realUrl)) {
                    m_ScriptLog.Add("URL is empty");
                    m_ShouldReturn = true;
                    return;
                }

                int startindex = realUrl.IndexOf("/", 8);
                int question = realUrl.IndexOf("?", 8);
                if (question == -1) {
                    question = startindex;
                }

                if (startindex == -1) {
                    startindex = question;
                }

                int minindex = Math.Min(startindex, question);

                // Работа с куками
                if (minindex < 0) {
                    m_DomainURL = realUrl;
                } else {
                    m_DomainURL = realUrl.Substring(0, minindex);
                }

                // m_StartDomainURL keeps the first host even after redirects move m_DomainURL
                // elsewhere.
                if (m_RedirectIteration <= 1) {
                    m_StartDomainURL = m_DomainURL;
                }

                try {
                    HttpWebRequest req;

                    req = (HttpWebRequest) WebRequest.Create(realUrl);
					req.UserAgent = ua;
                    req.Method = method;

                    // Automatic redirects are off, so each 3xx reaches RespCallback, which stores
                    // its cookies and starts a new pass with the resolved Location. The endheaders
                    // mode in MakeGetResponse turns this back on for a request without chunking.
                    req.AllowAutoRedirect = false;

                    if (hwrOldProps) {
                        req.KeepAlive = hwrKeepAlive;
                    } else {
                        // The framework decompresses gzip here. AfterRead separately unzips the
                        // body when the response's ContentEncoding says gzip.
                        req.AutomaticDecompression = System.Net.DecompressionMethods.GZip;

                        // Определение политики кэширования                        
                        System.Net.Cache.RequestCacheLevel cacheLevel = System.Net.Cache.RequestCacheLevel.NoCacheNoStore;
                        System.Net.Cache.RequestCachePolicy policy = new System.Net.Cache.RequestCachePolicy(cacheLevel);
                        req.CachePolicy = policy;

                        req.SendChunked = false;
                        req.KeepAlive = false;
                        req.Pipelined = false;

                        // Определение конкетной группы подключений для этого прокла. Нужно, так как если дошли по редиректу до другого домена,
                        // то при закрытии соединения добъемся разблокировки всех ожидающих запросов и повторных редиректов
                        req.ConnectionGroupName = m_Id.ToString();
                    }

                    // << Auth
                    if (useauth) {
                        // With PreAuthenticate, explicit credentials plus a hand-built Basic
                        // header go out on the first request. Otherwise a CredentialCache answers
                        // a 401 challenge with Basic or Digest for the domain URL.
                        req.PreAuthenticate = preauthenticate;

                        if (preauthenticate) {
                            // Простого добавления Basic-авторизации в заголовок будет недостаточно
                            // для некоторых сайтов. Прийдется сразу отсылать пакет
                            NetworkCredential nc = new NetworkCredential(authlogin, authpass);
                            req.Credentials = nc;

                            bool proxyauth = false;
                            // For example, login "u" and password "p" give "u:p", Base64 "dTpw",
                            // and the header "Authorization: Basic dTpw". With proxyauth false,
                            // the header name is Authorization.
                            string data = String.Format("{0}:{1}", authlogin, authpass);
                            data = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
                            string header = String.Format("{0}: Basic {1}", proxyauth ? "Proxy-Authorization" : "Authorization", data);

                            req.Headers.Add(header);

                        } else {
                            CredentialCache creds = new CredentialCache();
                            Uri baseUri = new Uri(m_DomainURL);
                            NetworkCredential nc = new NetworkCredential(authlogin, authpass);
                            creds.Add(baseUri, "Basic", nc);

                            Uri digestUri = new Uri(m_DomainURL);
                            // The Digest credential carries the domain URL as its domain field.
                            // Both entries use the same URI prefix, so CredentialCache picks one
                            // by the scheme the server asks for.
                            NetworkCredential digestNC = new NetworkCredential(authlogin, authpass, m_DomainURL);
                            creds.Add(digestUri, "Digest", digestNC);

                            req.Credentials = creds;
                        }
                    }
                    // >>

                    // << Proxy
                    if (!useproxy) {
                        // A null Proxy sends the request directly, bypassing any default proxy.
                        req.Proxy = null;
                    } else {
                        WebProxy proxy = new WebProxy(proxyaddr, proxyport);
                        // With no proxy login and no proxy password, the proxy gets the process's
                        // default credentials. Otherwise it gets the given pair.
                        if ((proxylogin == "") && (proxypass == "")) {
                            proxy.Credentials = CredentialCache.DefaultCredentials;
                        } else {
                            proxy.Credentials = new NetworkCredential(proxylogin, proxypass);
                        }

                        req.Proxy = proxy;
                    }
                    // >>

                    // Работа с куками
                    if (m_SaveUseCookies) {
                        // One Cookie header is built by hand from three sources in order: the
                        // registration-code cookie, the stored cookies for this domain, then
                        // additionalcookies. dict records names already used, so the first source
                        // to supply a name wins and later duplicates are dropped.
                        IList cookies = null;
                        if (m_CookieDictionary != null) {
                            cookies = m_CookieDictionary[m_DomainURL] as IList;
                        }

                        CookieCollection ccookie = new CookieCollection();
                        Hashtable dict = new Hashtable();
                        string registrationCodeCookie = "LanvariaRegistrationCode";

                        // Если задано - автоматическое создание куки с кодом регистрации
                        if (Utils.IsNullBool(AppConfiguration.AppSettings["RegistrationCodeCookie"], false)) {
                            Cookie c = new Cookie(registrationCodeCookie, registrationcode, "/");
                            ccookie.Add(c);
                            dict[registrationCodeCookie] = c;
                        }

                        // Добавление кук, заданных системой
                        if (cookies != null) {
                            for (int k = 0; k < cookies.Count; k++) {
                                // Each stored entry is [name, raw Set-Cookie text]. Only element 1
                                // is parsed here, so the name is taken again from the text before
                                // its first '='.
                                IList cookie = cookies[k] as IList;
                                string cookieline = Utils.IsNullString(cookie[1], "");
                                string[] stringarr = cookieline.Split(';');

                                string cookname = "";
                                string cookval = "";
                                if (stringarr.Length > 0) {
                                    // Only the first '=' splits, so a value may itself hold '='.
                                    string[] vals = stringarr[0].Split(new char[] { '=' }, 2);
                                    cookname = vals[0];
                                    if (vals.Length > 1) {
                                        cookval = vals[1];
                                    }
                                }

                                if (!dict.Contains(cookname) && cookname != registrationCodeCookie) {

                                    // Up to three attributes after the name=value part are split
                                    // into key and value rows, and a fourth or later attribute is
                                    // ignored. Only path is applied; domain and expires are
                                    // matched and passed over. For example, "a=1; path=/x" gives
                                    // the name a, the value 1 and the path "/x".
                                    string[,] valsarr = new string[3, 2];

                                    if (stringarr.Length > 1) {
                                        string[] www = stringarr[1].Split('=');
                                        valsarr[0, 0] = www[0];
                                        if (www.Length > 1) {
                                            valsarr[0, 1] = www[1];
                                        }
                                    }

                                    if (stringarr.Length > 2) {
                                        string[] www = stringarr[2].Split('=');
                                        valsarr[1, 0] = www[0];
                                        if (www.Length > 1) {
                                            valsarr[1, 1] = www[1];
                                        }
                                    }

                                    if (stringarr.Length > 3) {
                                        string[] www = stringarr[3].Split('=');
                                        valsarr[2, 0] = www[0];
                                        if (www.Length > 1) {
                                            valsarr[2, 1] = www[1];
                                        }
                                    }

                                    string path = "";
                                    for (int t = 0; t < 3; t++) {
                                        string key = valsarr[t, 0];
                                        string val = valsarr[t, 1];

                                        if (key != null && val != null) {
                                            switch (key.ToLower().Trim()) {
                                                case "path":
                                                    path = val;
                                                    break;
                                                case "domain":
                                                    break;
                                                case "expires":
                                                    break;
                                            }
                                        }
                                    }

                                    // Only Name and Value reach the header written below, so the
                                    // path stays on the Cookie object.
                                    Cookie c = new Cookie(cookname, cookval, path);
                                    ccookie.Add(c);
                                    dict[cookname] = c;
                                }
                            }
                        }

                        // Добавление дополнительных кук
                        if (addcookies != "") {
                            // additionalcookies may be split by newlines, commas or semicolons, so
                            // "a=1; b=2" gives a=1 and b=2. Parts without '=' are skipped.
                            // Splitting on the first '=' keeps any further '=' in the value, so
                            // "b=x=y" stores "x=y".
                            string[] partstrs = addcookies.Split(new char[] { '\r', '\n', ',', ';' });
                            for (int q = 0; q < partstrs.Length; q++) {
                                string part = partstrs[q];

                                string part2 = part.Trim(new char[] { ' ', '\t', '\r', '\n', ';', ',' });
                                if (part2 == "" || part2.IndexOf("=") < 0) {
                                    continue;
                                }

                                string[] values = part2.Split(new char[] { '=' }, 2);
                                string cookname = values[0];
                                string cookval = values[1];

                                if (!dict.Contains(cookname) && cookname != registrationCodeCookie) {
                                    Cookie c = new Cookie(cookname, cookval, "/");
                                    ccookie.Add(c);
                                    dict[cookname] = c;
                                }
                            }
                        }

                        // The header is added as one raw "Cookie: ..." line, not through a
                        // CookieContainer, so the framework does no domain or path filtering. For
                        // example, a=1 and b=2 give "Cookie: a=1; b=2".
                        if (ccookie.Count > 0) {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("Cookie: ");

                            for (int q = 0; q < ccookie.Count; q++) {
                                if (q > 0) {
                                    sb.Append("; ");
                                }

                                sb.Append(String.Format("{0}={1}", ccookie[q].Name, ccookie[q].Value));
                            }

                            req.Headers.Add(sb.ToString());
                        }
                    }

                    // >>

                    if (method != "GET") {
                        // Every method other than GET gets a form-urlencoded content type unless
                        // contenttype is set. A Content-Type line in additionalheaders below can
                        // still override both.
                        string utf8Content = "application/x-www-form-urlencoded";
                        req.ContentType = utf8Content;

                        if (!String.IsNullOrEmpty(contenttype)) {
                            req.ContentType = contenttype;
                        }
                    }

                    // additionalheaders holds one "Name: value" per line. Lines without ':', lines
                    // starting with ':', and lines ending right after it are skipped. Restricted
                    // headers are set through HttpWebRequest properties, because adding them to
                    // the header collection throws; other headers are added raw.
                    string[] parts = addheaders.Split(new char[] { '\r', '\n' });
                    foreach (string part in parts) {
                        string part2 = part.Trim(new char[] { '\r', '\n', '\t', ' ' });
                        if (part2 == "") {
                            continue;
                        }

                        int analyzedFieldIndex = part2.IndexOf(":");
                        if (analyzedFieldIndex <= 0) {
                            continue;
                        }

                        // A line such as "X-Empty:" is skipped, so a header with an empty value
                        // cannot be sent this way.
                        if (analyzedFieldIndex == part2.Length - 1) {
                            continue;
                        }

                        string name = part2.Substring(0, analyzedFieldIndex).Trim();
                        string value = part2.Remove(0, analyzedFieldIndex + 1).Trim();

                        try {
                            switch (name.ToLower()) {
                                case "accept":
                                    req.Accept = value;
                                    break;
                                case "connection":
                                    // The values keep-alive and close map to KeepAlive, and any
                                    // other value goes to Connection. A value such as "keep-alive,
                                    // close" ends with KeepAlive false, because the close check
                                    // runs second, and it is also passed to Connection.
                                    string inputConn = value.ToLower().Trim();
                                    if (inputConn.IndexOf("keep-alive") >= 0) {
                                        req.KeepAlive = true;
                                    }
                                    if (inputConn.IndexOf("close") >= 0) {
                                        req.KeepAlive = false;
                                    }

                                    if (!inputConn.Equals("keep-alive") && !inputConn.Equals("close")) {
                                        req.Connection = value;
                                    }

                                    break;
                                case "content-type":
                                    req.ContentType = value;
                                    break;
                                // Content-Length is ignored here; it is set from the body size
                                // further down.
                                case "content-length":
                                    break;
                                case "date":
                                    DateTime newdt = DateTime.MinValue;
                                    Exception exceptionDateTimeParse;
                                    // The HTTP date format is tried first, then a general parse. A
                                    // value that neither accepts is only logged, and the header is
                                    // left out.
                                    if (!Parser.ParseDateTimeHttp(value, ref newdt)) {
                                        if (!Parser.ParseDateTime(value, out exceptionDateTimeParse, ref newdt)) {
                                            m_ScriptLog.Add(String.Format("Could not parse datetime value (Date): '{0}'", value));
                                        } else {
                                            req.Date = newdt;
                                        }
                                    } else {
                                        req.Date = newdt;
                                    }

                                    break;
                                case "expect":
                                    req.Expect = value;
                                    break;
                                case "host":
                                    req.Host = value;
                                    break;
                                case "if-modified-since":
                                    DateTime ims = DateTime.MinValue;
                                    Exception exceptionIms;
                                    if (!Parser.ParseDateTimeHttp(value, ref ims)) {
                                        if (!Parser.ParseDateTime(value, out exceptionIms, ref ims)) {
                                            m_ScriptLog.Add(String.Format("Could not parse datetime value (If-Modified-Since): '{0}'", value));
                                        } else {
                                            req.IfModifiedSince = ims;
                                        }
                                    } else {
                                        req.IfModifiedSince = ims;
                                    }

                                    break;
                                case "keep-alive":
                                    // Keep-Alive is not sent as a header. "1" or "true" turns
                                    // KeepAlive on, and anything else turns it off.
                                    string newvalue = value.ToLower();
                                    req.KeepAlive = (newvalue == "1" || newvalue == "true");
                                    break;
                                case "referer":
                                    req.Referer = value;
                                    break;
                                case "transfer-encoding":
                                    req.TransferEncoding = value;
                                    break;
                                case "user-agent":
                                    req.UserAgent = value;
                                    break;
                                case "range":
                                    // Int32.MinValue is the fallback passed to IsNullInt and marks
                                    // a missing side of the range. "bytes=100-200" gives
                                    // firstindex 5 and secondindex 9, so the substrings "100" and
                                    // "200" lead to AddRange(100, 200). A missing end gives
                                    // AddRange(start), and a missing start gives AddRange(0, end).
                                    // A value without '-', with '-' before '=', or with neither
                                    // side read is added as the raw line.
                                    int firstindex = Math.Max(0, value.IndexOf('='));
                                    int secondindex = value.IndexOf('-');
                                    if (secondindex < 0 || secondindex < firstindex) {
                                        req.Headers.Add(part2);
                                        break;
                                    }

                                    int startFrom = Utils.IsNullInt(value.Substring(firstindex + 1, secondindex - firstindex - 1), Int32.MinValue);
                                    int endTo = Utils.IsNullInt(value.Substring(secondindex + 1), Int32.MinValue);
                                    if (startFrom == Int32.MinValue && endTo == Int32.MinValue) {
                                        req.Headers.Add(part2);
                                        break;
                                    }

                                    if (endTo == Int32.MinValue) {
                                        req.AddRange(startFrom);
                                        break;
                                    }

                                    if (startFrom == Int32.MinValue) {
                                        req.AddRange(0, endTo);
                                        break;
                                    }

                                    req.AddRange(startFrom, endTo);
                                    break;
                                default:
                                    req.Headers.Add(part2);
                                    break;
                            }
                        } catch (Exception ex) {
                            // игнорируем исключения с заголовками!
                            try {
                                AddHeaderWithoutValidate(req, name, value);
                            } catch {
                                m_ExcLog.Add(ex.ToString());
                            }
                        }
                    }

                    // With reqchunked, the body goes through a stream kept open for later portions
                    // instead of being sent with a fixed Content-Length.
                    bool reqchunked = sendChunked;
                    byte[] buffer = null;

                    switch (method) {
                        case "GET":
                            break;

                        default:
                            // The body comes from requestcontentbytes when given; otherwise
                            // requestcontent is encoded with requestcontentencoding, whose default
                            // argument is UTF-8's header name. An unknown encoding name throws and
                            // ends in the outer catch with error code 1. GET sends no body, so
                            // buffer stays null.
                            Encoding enc = Encoding.GetEncoding(requestcontentencoding);
                            buffer = byterequestcontent;
                            if (buffer == null) {
                                buffer = enc.GetBytes(requestcontent);
                            }

                            if (!reqchunked) {
                                req.ContentLength = buffer.Length;
                            }

                            break;
                    }

                    // Each pass gets a fresh CombinedRequest with a new id. Callbacks from an
                    // earlier pass carry the old object and are dropped because their id differs.
                    m_CR = new CombinedRequest();
                    m_CR.id = Guid.NewGuid();
                    m_CR.request = req;

                    if (m_DebugLog) {
                        StringBuilder sb = new StringBuilder();
                        // The request is logged as it would look on the wire: the path relative to
                        // m_DomainURL, the Host without its scheme, then the headers with
                        // Authorization and Proxy-Authorization masked as ***.
                        sb.AppendLine(String.Format("\t{0} {1}", method, "/" + realUrl.Remove(0, m_DomainURL.Length).TrimStart('/')));

                        int modeindex = m_DomainURL.IndexOf("://");
                        sb.AppendLine(String.Format("\tHost: {0}", modeindex >= 0 ? m_DomainURL.Remove(0, modeindex + 3) : m_DomainURL));

                        if (method != "GET") {
                            sb.AppendLine(String.Format("\tContent-Type: {0}", req.ContentType));
                        }

                        for (int headerindex = 0; headerindex < req.Headers.Count; headerindex++) {
                            string headerName = req.Headers.GetKey(headerindex);
                            string headerValue = req.Headers.Get(headerindex);
                            if (String.Equals(headerName, "Authorization", StringComparison.OrdinalIgnoreCase) || String.Equals(headerName, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)) {
                                headerValue = "***";
                            }

                            sb.AppendLine(String.Format("\t{0}: {1}", headerName, headerValue));
                        }

                        // Size and text are logged only for string content, so a body given only
                        // as requestcontentbytes is not shown. The redirect number logged below is
                        // m_RedirectIteration minus 1, so the first pass shows 0.
                        if (!String.IsNullOrEmpty(requestcontent)) {
                            sb.AppendLine(String.Format("\tContent-Length: {0}", buffer.Length));

                            if (m_DebugLogContent) {
                                sb.AppendLine();
                                sb.AppendLine(requestcontent);
                            }
                        }

                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("URL: {0}, redirect={1}\r\n{2}", realUrl, m_RedirectIteration - 1, sb.ToString()));
                    }

                    // In chunked mode the request stream is opened and kept in
                    // m_ChunkedRequestStream. No response is requested now; that happens when the
                    // ChunkedFinal message reaches internal_Chunked_FinalizeStream.
                    if (reqchunked) {
                        req.SendChunked = true;

                        IAsyncResult iar = null;

                        // Начало запроса потока
                        iar = req.BeginGetRequestStream(null, null);
                        // The code waits up to 10 seconds for the stream. On timeout it sets code
                        // 661 and both exit flags, and because m_IsAlreadyExited is set, the
                        // finally block does not call Finish.
                        if (!iar.IsCompleted && !iar.AsyncWaitHandle.WaitOne(10000, false)) {
                            m_IsAlreadyExited = true;
                            m_IsRequestAborted = true;
                            m_ShouldReturn = true;
                            m_ErrorCode = 661;
                            return;
                        }

                        m_ChunkedRequestStream = req.EndGetRequestStream(iar);
                        if (m_ChunkedRequestStream == null) {
                            m_IsAlreadyExited = true;
                            m_IsRequestAborted = true;
                            m_ShouldReturn = true;
                            m_ErrorCode = 662;
                            return;
                        }

                        m_ChunkedWebRequest = req;
                        m_IsChunked = true;
                        m_IsChunkFinished = false;

                        // Any body from the settings is written as the first chunk.
                        if (buffer != null && buffer.Length > 0) {
                            // Запись данных потока
                            internal_Chunked_WritePortion(buffer);
                        }
                    } else {
                        // Without chunking, a body is written in one go with ContentLength already
                        // set. A GET or an empty body skips straight to the response.
                        if (buffer != null && buffer.Length > 0) {
                            IAsyncResult iar = null;

                            // Начало запроса потока
                            iar = req.BeginGetRequestStream(null, null);
                            if (!iar.IsCompleted && !iar.AsyncWaitHandle.WaitOne(10000, false)) {
                                m_IsAlreadyExited = true;
                                m_IsRequestAborted = true;
                                m_ShouldReturn = true;
                                m_ErrorCode = 661;
                                return;
                            }

                            System.IO.Stream requeststream = req.EndGetRequestStream(iar);
                            if (requeststream == null) {
                                m_IsAlreadyExited = true;
                                m_IsRequestAborted = true;
                                m_ShouldReturn = true;
                                m_ErrorCode = 662;
                                return;
                            }

                            // Вычисление таймаута
                            int wait = Math.Max(10000, buffer.Length / 16);
                            if (timeout > 0 && wait < timeout) {
                                wait = (int) timeout;
                            }

                            // Запись данных потока
                            iar = requeststream.BeginWrite(buffer, 0, buffer.Length, null, null);
                            if (!iar.IsCompleted && !iar.AsyncWaitHandle.WaitOne(wait, false)) {
                                m_IsAlreadyExited = true;
                                m_IsRequestAborted = true;
                                m_ShouldReturn = true;
                                requeststream.Close();
                                m_ErrorCode = 663;
                                return;
                            }

                            // The finally block closes the stream on success and on failure. For a
                            // request sent without chunking, closing the stream completes the
                            // upload before the response is requested.
                            try {
                                requeststream.EndWrite(iar);
                            } catch
                            {
                                m_IsAlreadyExited = true;
                                m_IsRequestAborted = true;
                                m_ShouldReturn = true;
                                m_ErrorCode = 664;
                                return;
                            } finally {
                                // Закрытие потока запроса
                                requeststream.Close();
                            }
                        }
                    }

                    // A chunked request asks for its response here only if it was already
                    // finalized; otherwise the finalize step does it.
                    if (!reqchunked || m_ChunkedOnceFinalized) {
                        MakeGetResponse(req);
                    }

                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "Request ordered");
                    }

                    return;
                } catch (System.Threading.ThreadAbortException) {
                    ;
                } catch (Exception ex) {
                    m_ExcLog.Add("--- Web Request. " + ex.ToString());
                    m_ErrorCode = 1;
                }

                // This line is reached only after a logged exception. It marks the pass as
                // finished, so the finally block calls Finish unless an exit was already recorded.
                m_ShouldReturn = true;
            } finally {
                if (m_ShouldReturn && !m_IsAlreadyExited) {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Обработка получения ответа или таймаутов.
        /// </summary>
        /// <param name="req"></param>
        private void MakeGetResponse(HttpWebRequest req) {
            // Only the first pass applies waittype. Redirect passes just begin the next response,
            // and no new timer is started for them.
            if (m_RedirectIteration <= 1) {
                // Обработка ответа
                double timeout = Utils.IsNullDouble(m_Data["timeoutms"], 0d);
                bool sendChunked = Utils.IsNullBool(m_Data["sendchunked"], false);
                int waittype = Utils.IsNullInt(m_Data["waittype"], (int) XRequestWaitType.endasync);

                switch (waittype) {
                    // endasync only starts the asynchronous response, with no timer. Abort posts
                    // the abort message for this mode.
                    case (int) XRequestWaitType.endasync: {
                            m_CR.request.BeginGetResponse(RespCallback, m_CR);
                        }

                        break;
                    // In endheaders mode without chunking, the pass is marked as exited before the
                    // response arrives, and automatic redirects are turned back on.
                    // m_IsRequestAborted stays false, so RespCallback and ReadCallBack still
                    // process the response. Prepare's finally block skips Finish because of
                    // m_IsAlreadyExited.
                    case (int) XRequestWaitType.endheaders: {
                            // Устанвка таймаута по заголовку
                            if (!sendChunked) {
                                m_ShouldReturn = true;
                                m_IsAlreadyExited = true;
                                m_IsRequestAborted = false;
                                req.AllowAutoRedirect = true;
                            }

                            m_CR.request.BeginGetResponse(RespCallback, m_CR);
                        }

                        break;
                    // In terminate mode with timeoutms, req.Timeout is set and a timer is started.
                    // When it fires, TimerRequestAbort_Elapsed aborts the request and posts the
                    // abort message.
                    case (int) XRequestWaitType.terminate: {
                            // Будет использоваться как для ожидания конца заголовка, так и для ожидания конца запроса или ответа (в зависимости от правильно заполненного таймаута)
                            m_CR.request.BeginGetResponse(RespCallback, m_CR);

                            if (timeout > 0) {
                                // Уcтановка таймаута на GetResponse
                                req.Timeout = (int) timeout;

                                MethodInvokerSimple mi = new MethodInvokerSimple(TimerRequestAbort_Elapsed);
                                StartTimer(timeout, mi);
                            }
                        }

                        break;
                    // Exit mode uses the same timer, but on expiry only the exit message is posted
                    // and the request is not aborted.
                    case (int) XRequestWaitType.exit: {
                            m_CR.request.BeginGetResponse(RespCallback, m_CR);

                            if (timeout > 0) {
                                // Уcтановка таймаута на GetResponse
                                req.Timeout = (int) timeout;

                                MethodInvokerSimple mi = new MethodInvokerSimple(TimerRequestExit_Elapsed);
                                StartTimer(timeout, mi);
                            }
                        }

                        break;
                }
            } else {
                m_CR.request.BeginGetResponse(RespCallback, m_CR);
            }
        }

        private void internal_Chunked_WritePortion(string str) {
            // The encoding is read again from m_Data, so each portion uses the same encoding that
            // Prepare used for the initial body.
            string requestcontentencoding = Utils.IsNullString(m_Data["requestcontentencoding"], Encoding.UTF8.HeaderName);
            Encoding enc = Encoding.GetEncoding(requestcontentencoding);
            byte[] bytes = enc.GetBytes(str);

            internal_Chunked_WritePortion(bytes);
        }

        private void internal_Chunked_WritePortion(byte[] bytes) {
            // This throws when no chunked stream is open, for example before Prepare opened it or
            // after finalize or a failed write set it to null. CheckInterrupt does not catch the
            // exception.
            if (m_ChunkedRequestStream == null || m_ChunkedWebRequest == null) {
                throw new Exception("Stream is not ready");
            }

            bool lockWasTaken = false;
            System.IO.Stream requeststream = null;
            try {
                // requeststream keeps a reference to the locked object, so Monitor.Exit releases
                // that same instance even after the catch below sets m_ChunkedRequestStream to
                // null.
                System.Threading.Monitor.Enter(requeststream = m_ChunkedRequestStream, ref lockWasTaken);

                // Вычисление таймаута
                int wait = Math.Max(10000, bytes.Length / 16);

                // Запись данных потока
                byte[] buffer = bytes;

                // A stream that can no longer be written is closed, and the attempt is marked
                // exited and aborted with code 663.
                if (!m_ChunkedRequestStream.CanWrite) {
                    m_IsAlreadyExited = true;
                    m_IsRequestAborted = true;
                    m_ShouldReturn = true;
                    m_ChunkedRequestStream.Close();
                    m_ErrorCode = 663;
                    return;
                }

                IAsyncResult iar = m_ChunkedRequestStream.BeginWrite(buffer, 0, buffer.Length, null, null);
                if (!iar.IsCompleted && !iar.AsyncWaitHandle.WaitOne(wait, false)) {
                    m_IsAlreadyExited = true;
                    m_IsRequestAborted = true;
                    m_ShouldReturn = true;
                    m_ChunkedRequestStream.Close();
                    m_ErrorCode = 663;
                    return;
                }

                // The stream is flushed after each portion. If EndWrite or Flush throws, the
                // stream is closed and dropped, the chunked body counts as finished, code 664 is
                // set and Finish is called.
                try {
                    m_ChunkedRequestStream.EndWrite(iar);
                    m_ChunkedRequestStream.Flush();
                } catch {
                    m_ChunkedRequestStream.Close();
                    m_ChunkedRequestStream = null;
                    m_IsChunkFinished = true;
                    m_IsAlreadyExited = true;
                    m_IsRequestAborted = true;
                    m_ErrorCode = 664;
                    Finish();
                }
            } finally {
                if (lockWasTaken) {
                    System.Threading.Monitor.Exit(requeststream);
                }
            }
        }

        private void internal_Chunked_FinalizeStream() {
            if (m_ChunkedRequestStream == null || m_ChunkedWebRequest == null) {
                throw new Exception("Stream is not ready");
            }

            double timeout = Utils.IsNullDouble(m_Data["timeoutms"], 0d);
            bool sendChunked = Utils.IsNullBool(m_Data["sendchunked"], false);
            int waittype = Utils.IsNullInt(m_Data["waittype"], (int) XRequestWaitType.endasync);

            // An empty write passes through the same lock and checks before the stream is closed,
            // and closing it ends the chunked body.
            internal_Chunked_WritePortion(new byte[0]);

            m_ChunkedRequestStream.Close();
            m_ChunkedRequestStream = null;
            m_IsChunkFinished = true;

            ServiceLog.Write("CHUNKED", "finalized");
            // Only the first finalize asks for the response. Prepare's finally block has already
            // run by now, so when MakeGetResponse sets m_ShouldReturn (endheaders mode), Finish is
            // called here instead.
            if (!m_ChunkedOnceFinalized) {
                m_ChunkedOnceFinalized = true;

                MakeGetResponse(m_ChunkedWebRequest);
                if (m_ShouldReturn) {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Обработка ответа от getResponse.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void RespCallback(IAsyncResult asyncResult) {
            // Completes BeginGetResponse. It drops stale or aborted attempts, records the status
            // and headers, and merges Set-Cookie into the per-domain store. It then starts a new
            // pass for a followed redirect, or otherwise starts reading the body into m_CR's
            // buffers. A WebException that carries a response is read like a normal body but
            // marked as an error.
            try {
                if (m_DebugLog) {
                    CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "Checking response...");
                }

                // Приём ответа
                CombinedRequest cri = (CombinedRequest) asyncResult.AsyncState;
                // A missing state object stops the timer and ends the request with an error code
                // and the Error message.
                if (cri == null) {
                    StopTimer();
                    m_ErrorCode = 665;
                    Generate_Error();
                    return;
                }

                // A callback from a pass that has since been replaced or closed returns without
                // touching the newer m_CR.
                if (m_CR == null || cri.id != m_CR.id) {
                    // текущий для данной загрузки объект никем не перезаписан, мы можем работать.
                    return;
                }

                HttpWebRequest req = cri.request;
                if (req == null) {
                    StopTimer();
                    m_ErrorCode = 666;
                    Generate_Error();
                    return;
                }

                HttpWebResponse httpWebResponse = null;
                try {
                    // Ожидание для метода getResponse
                    httpWebResponse = req.EndGetResponse(asyncResult) as HttpWebResponse;
                    m_CR.response = httpWebResponse;
                } catch (Exception ex) {
                    // When Abort or a timeout caused the failure, the exception is dropped. Any
                    // other exception is thrown on to the catch blocks below, where a WebException
                    // with a response is handled.
                    if (m_IsRequestAborted) {
                        if (m_DebugLog) {
                            CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "Aborted");
                        }

                        return;
                    }

                    throw ex;
                }

                if (req.HaveResponse) {
                    if (m_DebugLog) {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(String.Format("\t{0} {1}", (int) httpWebResponse.StatusCode, httpWebResponse.StatusDescription));

                        for (int headerindex = 0; headerindex < httpWebResponse.Headers.Count; headerindex++) {
                            sb.AppendLine(String.Format("\t{0}: {1}", httpWebResponse.Headers.GetKey(headerindex), httpWebResponse.Headers.Get(headerindex)));
                        }

                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Response headers:\r\n{0}", sb.ToString()));
                    }

                    // m_ResponseHeaders gets a status line such as "200 OK" followed by one "Name:
                    // value" line per header. Each redirect hop overwrites it, so only the last
                    // response remains.
                    StringBuilder responseHeaders = new StringBuilder();
                    responseHeaders.AppendLine(String.Format("{0} {1}", (int) httpWebResponse.StatusCode, httpWebResponse.StatusDescription));

                    for (int headerindex = 0; headerindex < httpWebResponse.Headers.Count; headerindex++) {
                        responseHeaders.AppendLine(String.Format("{0}: {1}", httpWebResponse.Headers.GetKey(headerindex), httpWebResponse.Headers.Get(headerindex)));
                    }

                    m_ResponseHeaders = responseHeaders.ToString();

                    // Set-Cookie values are merged into the list for m_DomainURL, keyed by cookie
                    // name. A newer value replaces the stored text for the same name, and new
                    // names are appended.
                    if (m_SaveUseCookies) {
                        if (httpWebResponse.Headers.HasKeys()) {
                            string newcookies = httpWebResponse.Headers["Set-Cookie"];
                            if (newcookies != null) {
                                Hashtable cookievals = new Hashtable();

                                IList cookies = null;
                                if (m_CookieDictionary != null) {
                                    cookies = m_CookieDictionary[m_DomainURL] as IList;
                                }

                                if (cookies == null) {
                                    cookies = new List<IList>();;
                                } else {
                                    for (int k = 0; k < cookies.Count; k++) {
                                        IList cookie = cookies[k] as IList;
                                        string cookname = cookie[0] as string;
                                        cookievals[cookname] = cookie;
                                    }
                                }

                                string currentCookie = "";

                                // The framework joins several Set-Cookie headers with commas, and
                                // an expires attribute holds a comma after its weekday, so this
                                // split can cut one cookie in two. A piece with no '=' before its
                                // first ';' is treated as the tail of the current cookie and glued
                                // back with a comma. In this way an expires value rejoins its
                                // cookie, while a following "b=2" piece is stored on its own.
                                string[] cookiesList = newcookies.Split(',');
                                foreach (string newcookie in cookiesList) {
                                    string newcookie1 = newcookie;
                                    int brindex = newcookie1.IndexOf(";");
                                    if (brindex >= 0) {
                                        newcookie1 = newcookie1.Substring(0, brindex);
                                    }

                                    int eqindex = newcookie1.IndexOf("=");
                                    if (eqindex < 0) {
                                        // Дополнение текущей куки
                                        IList oldcookie = cookievals[currentCookie] as IList;
                                        if (oldcookie == null) {
                                            // If the piece comes before any named cookie in this
                                            // header, it is attached to the last cookie already
                                            // stored for the domain.
                                            oldcookie = cookies[cookies.Count - 1] as IList;
                                        }

                                        string oldname = oldcookie[0] as string;
                                        string oldval = oldcookie[1] as string;
                                        oldval = oldval + "," + newcookie;
                                        oldcookie[1] = oldval;
                                    } else {
                                        string cookname = newcookie1.Substring(0, eqindex).Trim();
                                        currentCookie = cookname;

                                        // Добавление новой куки
                                        IList oldcookie = cookievals[cookname] as IList;
                                        if (oldcookie != null) {
                                            // The full raw text is stored, attributes included,
                                            // and Prepare later parses the path from it.
                                            oldcookie[1] = newcookie;
                                        } else {
                                            List<string> c = new List<string>();
                                            c.Add(cookname);
                                            c.Add(newcookie);

                                            cookies.Add(c);
                                            cookievals[cookname] = c;
                                        }
                                    }
                                }

                                if (m_CookieDictionary == null) {
                                    m_CookieDictionary = new Hashtable();
                                }

                                // The list is written back under the domain of the request that
                                // got this response, so the next pass to that domain sends these
                                // cookies. m_CookieDictionary may be the Hashtable passed as the
                                // cookies setting, in which case that table is changed in place.
                                m_CookieDictionary[m_DomainURL] = cookies;
                            }
                        }
                    }

                    string httpResponseLocation = httpWebResponse.Headers["Location"];

                    // Only 301, 302, 303 and 307 are followed. Other 3xx codes, such as 304, fall
                    // through to the status check below.
                    bool redirect = false;
                    switch (httpWebResponse.StatusCode) {
                        case HttpStatusCode.Found:
                        case HttpStatusCode.MovedPermanently:
                        case HttpStatusCode.SeeOther:
                        case HttpStatusCode.TemporaryRedirect:
                            redirect = true;
                            break;
                    }

                    // A redirect is followed only with a non-empty Location and while the pass
                    // count is at most m_MaxRedirs. Past that limit, the 3xx response is read as
                    // the result, with its status kept as m_ErrorCode.
                    if (redirect && httpResponseLocation != null &&
                        httpResponseLocation != "" && m_RedirectIteration <= m_MaxRedirs) {

                        string addressOldBase = m_RedirectAddress;
                        string domainOldBase = m_DomainURL;

                        // Only the part before '?' is decoded here; Prepare decodes each query
                        // value after splitting, so an encoded '&' or '=' stays in its value.
                        int locationquestion = httpResponseLocation.IndexOf("?");
                        httpResponseLocation = locationquestion < 0 ? Crypt.FromUrlEncodeUTF8(httpResponseLocation) : Crypt.FromUrlEncodeUTF8(httpResponseLocation.Substring(0, locationquestion)) + httpResponseLocation.Substring(locationquestion);

                        httpResponseLocation = httpResponseLocation.Trim();

                        // A Location with "://" within its first 8 characters is absolute. One
                        // starting with "/" is joined to the current domain. Anything else is
                        // relative to the current address with its last segment removed.
                        int isOTR = httpResponseLocation.IndexOf("://");
                        if (isOTR > -1 && isOTR < 8) {
                            m_RedirectAddress = httpResponseLocation;
                        } else {
                            if (httpResponseLocation.StartsWith("/")) {
                                httpResponseLocation = httpResponseLocation.TrimStart('/');
                                m_RedirectAddress = domainOldBase + "/" + httpResponseLocation;
                            } else {
                                int upindex = 0;
                                while (httpResponseLocation.StartsWith("../")) {
                                    httpResponseLocation = httpResponseLocation.Remove(0, 3);
                                    upindex++;
                                }

                                while (httpResponseLocation.StartsWith("./")) {
                                    httpResponseLocation = httpResponseLocation.Remove(0, 2);
                                }

                                httpResponseLocation = httpResponseLocation.TrimStart('/');

                                string[] parts = addressOldBase.Split('/');

                                addressOldBase = "";
                                for (int k = 0; k < parts.Length - upindex - 1; k++) {
                                    addressOldBase += parts[k] + "/";
                                }

                                m_RedirectAddress = addressOldBase + httpResponseLocation;
                            }
                        }

                        // The current response is closed before the next pass, and m_CR is
                        // cleared, so late callbacks for it find no match.
                        CloseObjects(m_CR, false);
                        m_CR = null;

                        if (m_DebugLog) {
                            CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Redirecting to '{0}'...", httpResponseLocation));
                        }

                        Generate_Restart();
                        return;
                    }

                    // Any status of 300 or more that is not followed as a redirect is kept as
                    // m_ErrorCode, but the body is still read and AfterRead ends with Done.
                    if ((int) httpWebResponse.StatusCode >= 300) {
                        m_ErrorCode = (int) httpWebResponse.StatusCode;
                    }

                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "Reading...");
                    }

                    // Reading starts with one buffer of m_BufferSize, and ReadCallBack keeps
                    // chaining BeginRead until a read returns 0.
                    m_CR.responsestream = m_CR.response.GetResponseStream();

                    // Создаем буфер для загрузки
                    m_CR.buffer = new Byte[m_BufferSize];

                    // Асинхронный метод для загрузки
                    m_CR.responsestream.BeginRead(m_CR.buffer, 0, m_BufferSize, ReadCallBack, m_CR);
                } else {
                    // When the request has no response, nothing is read and no message is posted.
                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "No response");
                    }
                }
            } catch (WebException exinner) {
                try {
                    // A WebException that carries an HttpWebResponse, such as a 404, keeps its
                    // status as m_ErrorCode along with its headers. Its body is then read like a
                    // normal one with state "error", so AfterRead fills m_ResponseContent and
                    // posts Error instead of Done.
                    HttpWebResponse ex = exinner.Response as HttpWebResponse;
                    if (ex != null) {
                        m_ErrorCode = (int) ex.StatusCode;
                        if (m_DebugLog) {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(String.Format("\t{0} {1}", (int) ex.StatusCode, ex.StatusDescription));

                            for (int headerindex = 0; headerindex < ex.Headers.Count; headerindex++) {
                                sb.AppendLine(String.Format("\t{0}: {1}", ex.Headers.GetKey(headerindex), ex.Headers.Get(headerindex)));
                            }

                            CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Response headers:\r\n{0}", sb.ToString()));
                        }

                        StringBuilder responseHeaders = new StringBuilder();
                        responseHeaders.AppendLine(String.Format("{0} {1}", (int) ex.StatusCode, ex.StatusDescription));

                        for (int headerindex = 0; headerindex < ex.Headers.Count; headerindex++) {
                            responseHeaders.AppendLine(String.Format("{0}: {1}", ex.Headers.GetKey(headerindex), ex.Headers.Get(headerindex)));
                        }

                        m_ResponseHeaders = responseHeaders.ToString();
                    }

                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Excepted: {0}", exinner.Message));
                    }

                    m_ComponentLog.Add(exinner.Message);

                    // With no response, as when the connection fails, there is nothing to read.
                    if (ex == null) {
                        Generate_Error();
                        return;
                    }

                    // The error response replaces the one in m_CR, so CloseObjects later closes it
                    // with the rest of the attempt.
                    m_CR.state = "error";
                    m_CR.response = ex;
                    m_CR.responsestream = m_CR.response.GetResponseStream();

                    // Создаем буфер для загрузки
                    m_CR.buffer = new Byte[m_BufferSize];

                    // Асинхронный метод для загрузки
                    m_CR.responsestream.BeginRead(m_CR.buffer, 0, m_BufferSize, ReadCallBack, m_CR);
                } catch {
                    ;
                }
            } catch (Exception ex) {
                // Any other exception, including one thrown on from the EndGetResponse catch, is
                // logged and ends the request with the Error message.
                if (m_DebugLog) {
                    CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Excepted: {0}", ex.Message));
                }

                m_ExcLog.Add("--- Web Request. Response. " + ex.ToString());
                try {
                    Generate_Error();
                } catch (Exception ex2) {
                    m_ExcLog.Add("--- Web Request. Response. " + ex2.ToString());
                }
            }
        }

        /// <summary>
        /// Обработка ответа от read.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void ReadCallBack(IAsyncResult asyncResult) {
            // A read that completes after an abort is dropped.
            if (m_IsRequestAborted) {
                return;
            }

            try {
                if (m_DebugLog) {
                    CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), "Read callback");
                }

                // Приём ответа
                CombinedRequest cri = (CombinedRequest) asyncResult.AsyncState;
                if (cri == null) {
                    StopTimer();
                    m_ErrorCode = 667;
                    Generate_Error();
                    return;
                }

                if (m_CR == null || cri.id != m_CR.id) {
                    // текущий для данной загрузки объект никем не перезаписан, мы можем работать.
                    return;
                }

                if (m_CR.request == null ||
                    m_CR.response == null ||
                    m_CR.responsestream == null) {
                    StopTimer();
                    m_ErrorCode = 668;
                    Generate_Error();
                    return;
                }

                int read = m_CR.responsestream.EndRead(asyncResult);
                // The flags are checked again after EndRead, because an abort or timeout may have
                // happened while the read was pending.
                if (m_IsRequestAborted || m_CR == null) {
                    return;
                }

                if (read > 0) {
                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Read {0} bytes", read));
                    }

                    // A full read stores the buffer itself, since a new buffer is allocated below
                    // for the next read. A partial read is copied into an array of exactly its
                    // length, so 1000 bytes read into the 65535-byte buffer are stored as a
                    // 1000-byte array.
                    if (read == m_BufferSize) {
                        m_CR.buffers.Add(m_CR.buffer);
                    } else {
                        byte[] data = new byte[read];
                        Array.Copy(m_CR.buffer, 0, data, 0, read);
                        m_CR.buffers.Add(data);
                    }

                    // Создаем буфер для загрузки
                    m_CR.buffer = new Byte[m_BufferSize];

                    // Асинхронный метод для загрузки
                    m_CR.responsestream.BeginRead(m_CR.buffer, 0, m_BufferSize, ReadCallBack, m_CR);
                } else {
                    // Zero bytes marks the end of the stream. Decoding happens in AfterRead,
                    // reached through the ReadFinished message.
                    if (m_DebugLog) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Read finished", read));
                    }

                    try {
                        Generate_ReadFinished();
                    } catch (Exception ex) {
                        m_ExcLog.Add("--- Web Request" + ex.ToString());
                    }
                }
            } catch (Exception ex) {
                // A failed read is logged, and the Error message then aborts and closes the
                // attempt.
                m_ExcLog.Add("--- Web Request. Read. " + ex.ToString());
                try {
                    Generate_Error();
                } catch (Exception ex2) {
                    m_ExcLog.Add("--- Web Request. Read. " + ex2.ToString());
                }
            }
        }

        /// <summary>
        /// Точка возврата результата работы главного метода класса.
        /// </summary>
        private void AfterRead() {
            if (m_IsRequestAborted) {
                return; // если мы отменили всё из-за таймаута - то объект больше не чистится
            }

            try {
                // Сохраняем загрузку
                MemoryStream ms = null;
                StreamReader sr = null;

                // Decoding is skipped once an exit was recorded, as in endheaders mode, so only
                // the objects are closed.
                if (!m_IsAlreadyExited) {
                    // The buffers are joined into one array: first the total length is summed,
                    // then each part is copied at its offset.
                    int length = 0;
                    for (int i = 0; i < m_CR.buffers.Count; i++) {
                        byte[] partz = m_CR.buffers[i] as byte[];
                        length += partz.Length;
                    }

                    byte[] data = new byte[length];
                    int index = 0;
                    for (int i = 0; i < m_CR.buffers.Count; i++) {
                        byte[] partz = m_CR.buffers[i] as byte[];
                        Array.Copy(partz, 0, data, index, partz.Length);
                        index += partz.Length;
                    }

                    if (m_CR.response.ContentEncoding.ToLower() == "gzip") {
                        data = ZipLib.UnGZipBytes(data);
                    }

                    Encoding realenc3 = Encoding.UTF8;
                    // The charset is taken from Content-Type, with UTF-8 as the default.
                    // BigEndianUnicode is passed as the fallback and means no charset was
                    // recognised.
                    int charsetindex = m_CR.response.ContentType.ToLower().IndexOf("charset");

                    // Определение кодировки по заголовкам
                    if (charsetindex >= 0) {
                        Encoding cenc = Utils.DefineCharset(m_CR.response.ContentType, charsetindex, Encoding.BigEndianUnicode);
                        if (cenc != Encoding.BigEndianUnicode) {
                            realenc3 = cenc;
                        }
                    }

                    // Пожелание на использование конкретной кодировки
                    string responeseencoding = Utils.IsNullString(m_Data["responseencoding"], Encoding.UTF8.HeaderName);
                    Encoding realenc1 = Encoding.UTF8;
                    switch (responeseencoding) {
                        case "autoheaders":
                            realenc1 = realenc3;
                            break;
                        case "auto":
                            // Определение кодировки по содержимому
                            string content = Encoding.UTF8.GetString(data, 0, data.Length);
                            Encoding cenc2 = GetCharset(content, Encoding.BigEndianUnicode);
                            if (cenc2 != Encoding.BigEndianUnicode) {
                                realenc1 = cenc2;
                            } else {
                                realenc1 = realenc3;
                            }

                            break;
                        default:
                            // Выбор определеннной пользователем кодировки
                            realenc1 = Encoding.GetEncoding(responeseencoding);
                            break;
                    }

                    ms = new MemoryStream(data);
                    // A StreamReader built this way also detects a byte order mark, which then
                    // takes precedence over realenc1.
                    sr = new System.IO.StreamReader(ms, realenc1);
                    m_ResponseContent = sr.ReadToEnd();

                    if (m_DebugLogContent) {
                        CommonLog.Write(String.Format("WebRequest-{0}", m_Idhc), String.Format("Read content:\r\n{0}", m_ResponseContent));
                    }

                    try {
                        // The "error" state is set only by RespCallback's WebException path.
                        if (m_CR.state != null && m_CR.state.Equals("error")) {
                            Generate_Error();
                        } else {
                            Generate_Done();
                        }
                    } catch (Exception ex) {
                        m_ExcLog.Add("--- Web Request. " + ex.ToString());
                    }
                }

                // The attempt is closed and cleared whether or not content was decoded. If
                // decoding throws, the catch posts Error, and the Error handler closes m_CR
                // instead.
                CloseObjects(m_CR, false);
                m_CR = null;

                if (sr != null) {
                    sr.Close();
                }

                if (ms != null) {
                    ms.Close();
                }
            } catch (Exception ex) {
                m_ExcLog.Add("--- Web Request. Save. " + ex.ToString());
                m_ErrorCode = 1;
                Generate_Error();
            }
        }

        /// <summary>
        /// Releases one attempt's request, response stream, response and buffers. Each step has its
        /// own try block, so a failure in one is logged and the rest still close. With abort true
        /// the request is aborted first, and the request's connection group is closed to drop its
        /// pooled connections.
        /// </summary>
        private void CloseObjects(CombinedRequest cr, bool abort) {
            // Проверка произведённого запроса
            if (cr != null) {
                if (cr.request != null) {
                    try {
                        // Закрываем вложенный объект - закрывается неэффективно, но что поделать
                        HttpWebRequest req = cr.request;
                        cr.request = null;

                        if (abort) {
                            req.Abort();
                        }

                        string groupName = req.ConnectionGroupName;
                        bool result = req.ServicePoint.CloseConnectionGroup(groupName);
                    } catch (Exception ex) {
                        m_ExcLog.Add(ex.ToString());
                    }
                }

                if (cr.responsestream != null) {
                    try {
                        // Закрываем поток ответа
                        cr.responsestream.Close();
                        cr.responsestream = null;
                    } catch (Exception ex) {
                        m_ExcLog.Add(ex.ToString());
                    }
                }

                if (cr.response != null) {
                    try {
                        // Закрываем вложенный объект
                        cr.response.Close();
                        cr.response = null;
                    } catch (Exception ex) {
                        m_ExcLog.Add(ex.ToString());
                    }
                }

                if (cr.buffers != null) {
                    cr.buffers.Clear();
                    cr.buffers = null;
                }

                cr.buffer = null;
            }
        }

        /// <summary>
        /// Dispatches the messages posted by the Generate_* methods and the Chunked_* entry points,
        /// and returns true when the request is finished. Error, Done, ComponentExit and Abort
        /// return true. RestartPrepare and the chunk portions return m_ShouldReturn. ReadFinished,
        /// ChunkedFinal and unknown messages return false.
        /// </summary>
        protected override bool CheckInterrupt(object message) {
            if (message is string) {
                switch ((string) message) {
                    case "XMLRequest_RestartPrepare":
                        // A Prepare failure that escapes its own handlers ends the request with
                        // the Error message.
                        try {
                            Prepare();
                            return m_ShouldReturn;
                        } catch (Exception ex) {
                            m_ExcLog.Add("--- Web Request. RePrepare. " + ex.ToString());
                            try {
                                Generate_Error();
                            } catch (Exception ex2) {
                                m_ExcLog.Add("--- Web Request. Response. " + ex2.ToString());
                            }

                            return true;
                        }

                    case "XMLRequest_Error": {
                            // A specific code already set, such as an HTTP status or a 66x code,
                            // is kept; 1 is used only when none was set.
                            if (m_ErrorCode <= 0) {
                                m_ErrorCode = 1;
                            }
                        }

                        m_IsAlreadyExited = true;
                        m_IsRequestAborted = true;
                        // Error and Abort abort the live request before closing it. Done closes it
                        // without aborting. ComponentExit leaves it open.
                        CloseObjects(m_CR, true);
                        m_CR = null;

                        return true;

                    case "XMLRequest_ReadFinished": {
                            // AfterRead posts Done or Error itself, so this case returns false and
                            // that later message ends the request.
                            AfterRead();
                        }

                        break;

                    case "XMLRequest_Done": {
                            m_IsAlreadyExited = true;
                            m_IsRequestAborted = false;
                            CloseObjects(m_CR, false);
                            m_CR = null;

                            return true;
                        }

                    case "XMLRequest_ComponentExit": {
                            m_IsAlreadyExited = true;
                            m_IsRequestAborted = false;

                            return true;
                        }

                    case "XMLRequest_Abort": {
                            m_IsAlreadyExited = true;
                            m_IsRequestAborted = true;

                            // Останавливается поставщик
                            CloseObjects(m_CR, true);
                            m_CR = null;

                            return true;
                        }
                }
            } else if (message is object[]) {
                object[] parts = message as object[];
                // Element 0 is the command, and the chunk payload is element 1.
                string cmd = (string) parts[0];

                switch (cmd) {
                    case "ChunkedPortionB": {
                            byte[] bytes = parts[1] as byte[];
                            internal_Chunked_WritePortion(bytes);
                        }

                        // Returns true after a write that could not proceed and set
                        // m_ShouldReturn.
                        return m_ShouldReturn;

                    case "ChunkedPortionS": {
                            string str = parts[1] as string;
                            internal_Chunked_WritePortion(str);
                        }

                        return m_ShouldReturn;

                    case "ChunkedFinal": {
                            // Returns false even after finalize; the end of the request comes with
                            // the messages that follow the response.
                            internal_Chunked_FinalizeStream();
                        }

                        break;

                    default:

                        break;
                }
            }

            return false;
        }

        public class CertPolicyAllTrust : ICertificatePolicy {
            /// <summary>
            /// Accepts a certificate only when the problem code is 0.
            /// </summary>
            public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest request, int problem) {
                return problem == 0;
            }
        }

        #region Для правильного парсинга.

        /// <summary>
        /// Per-attempt state passed as AsyncState to each BeginGetResponse and BeginRead, and its
        /// id tells callbacks whether they belong to the current m_CR. buffers collects the body
        /// parts in order, buffer is the array being filled, and state holds "error" for an error
        /// response.
        /// </summary>
        public class CombinedRequest {
            public Guid id = Guid.Empty;
            public HttpWebRequest request;
            public System.IO.Stream requeststream;
            public HttpWebResponse response;
            public System.IO.Stream responsestream;
            public ArrayList buffers = new ArrayList();
            public Byte[] buffer;
            public Object state;
        }

        #endregion

        #region IWebRequest Members

        public bool IsStarted {
            get {
                // Set by Start and cleared by Abort.
                return m_IsStarted;
            }
        }

        /// <summary>
        /// Старт класса.
        /// </summary>
        /// <param name="data">Входные параметры.</param>
        /// <returns></returns>
        public bool Start(Hashtable data) {
            // The settings are stored and the class is marked started before the first pass is
            // posted. The overload with an invoker sets m_ResultInvoker first.
            m_Data = data;

            m_IsStarted = true;

            // Always returns true; failures are reported later through the message handlers.
            Generate_Restart();
            return true;
        }

        /// <summary>
        /// Старт класса.
        /// </summary>
        /// <param name="data">Входные параметры.</param>
        /// <param name="invoker">Делегат возврата выходных параметров.</param>
        /// <returns></returns>
        public bool Start(Hashtable data, MethodInvokerHash invoker) {
            m_ResultInvoker = invoker;
            return Start(data);
        }

        /// <summary>
        /// Прерывание работы класса.
        /// </summary>
        public void Abort() {
            // Stops a pending timer, clears the result invoker and marks the class stopped. Only
            // endasync and terminate post the abort message. endheaders, exit and any other
            // waittype leave the request running.
            if (b_TimerStarted) {
                StopTimer();
            }

            m_IsStarted = false;
            m_ResultInvoker = null;

            int waittype = Utils.IsNullInt(m_Data["waittype"], (int) XRequestWaitType.endasync);
            switch (waittype) {
                case (int) XRequestWaitType.endasync: {
                        Generate_Abort();
                    }

                    break;
                case (int) XRequestWaitType.endheaders: {
                        // Запрос не прерывается
                    }

                    break;
                case (int) XRequestWaitType.terminate: {
                        Generate_Abort();
                    }

                    break;
                case (int) XRequestWaitType.exit: {
                        // Запрос не прерывается
                    }

                    break;
            }
        }

        public bool Chunked_IsReady() {
            // True from the moment Prepare opens the chunked stream until finalize or a failed
            // write sets the stream to null.
            return m_IsChunked && m_ChunkedWebRequest != null && m_ChunkedRequestStream != null;
        }

        public void Chunked_WritePortion(string str) {
            // Portions are not written here. They are posted as messages and written when
            // CheckInterrupt handles them.
            Generate_NextChunkedPortion(str);
        }

        public void Chunked_WritePortion(byte[] bytes) {
            Generate_NextChunkedPortion(bytes);
        }

        public void Chunked_FinalizeStream() {
            // Posts ChunkedFinal, which closes the stream and then requests the response once.
            Generate_FinalizeChunked();
        }

        #endregion

        #region Разное для WebRequest

        // Из-за ошибок с ContentType и Connection (даже при их отсутствии - всегда возникает ошибка при установке
        // неиспользуемых в требуемой версии параметров, но при этом удается установить свойства
        // HttpWebRequest.Connection и HttpWebRequest.Content-Type, хотя они также запрещены при отправке через
        // стандартные методы

        /// <summary>
        /// Установка заголовка без проверки.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="name"></param>
        /// <param name="val"></param>
        private void AddHeaderWithoutValidate(HttpWebRequest req, string name, string val) {
            // Calls WebHeaderCollection's non-public AddWithoutValidate through reflection,
            // bypassing the name checks that make restricted headers throw. If the method is not
            // found, method is null and Invoke throws; the caller then logs the original header
            // exception.
            System.Reflection.MethodInfo method = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            method.Invoke(req.Headers, new Object[] { name, val });
        }

        #endregion
    }
}
