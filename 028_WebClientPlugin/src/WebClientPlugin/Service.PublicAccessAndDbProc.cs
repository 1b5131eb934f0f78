/*
 * Public-access and stored-procedure entry points that each take a Hashtable of request fields and
 * return a Hashtable with result, error and errormsg. The response starts as success, and each
 * failure branch overwrites those fields. An object's public-access settings are written through
 * one database procedure and checked at login through another. A successful login returns a
 * one-day HTTP session tagged with the object id, plus a Set-Cookie header named after that
 * object. ExecModuleDbProc reads that cookie back to renew the session, then runs caller-named
 * procedures against a module's own database, whose name and credentials replace those in the
 * configured connection string.
 */
namespace WebClientPlugin
{
    using System;
    using System.Web;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Text;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using System.DirectoryServices.AccountManagement;

    partial class Service
    {
        /// <summary>
        /// Sends the requested public-access flag and password for an object to the database under
        /// the caller's user id, then reads the returned result code. When access is turned off or
        /// the password is changed, HTTP sessions already issued for that object are removed.
        /// </summary>
        public static Hashtable SetObjectPublicAccessSettings(Hashtable data)
        { 
            // The response starts as success, with result 1 and error 0 stored as uint; each
            // failure branch below overwrites all three fields and returns.
            Hashtable retv = new Hashtable();
            retv["result"] = 1;
            retv["error"] = (uint)0;
            retv["errormsg"] = "";

            string moduleid = lanvaria.Objects.Utils.IsNullString(data["moduleid"],"");

            string userlogin = lanvaria.Objects.Utils.IsNullString(data["userlogin"], "");
            Guid userid = lanvaria.Objects.Utils.IsNullGuid(data["userid"], Guid.Empty);
            // A login and a user id are both required; the user id is sent to the procedure as the
            // authorizing user.
            if (string.IsNullOrEmpty(userlogin) || userid == Guid.Empty)
            {
                retv["result"] = 0;
                retv["error"] = 1002;
                retv["errormsg"] = "undefined userid";
                return retv;
            }

            Guid objectid = lanvaria.Objects.Utils.IsNullGuid(data["objectid"], Guid.Empty);

            // publicAccess defaults to false and publicPass to an empty string, so a request that
            // omits them turns public access off.
            bool paccess = lanvaria.Objects.Utils.IsNullBool(data["publicAccess"], false);
            string ppass = lanvaria.Objects.Utils.IsNullString(data["publicPass"], "");

           
            DataSet resultquery = null;
            {
                // Values go into the command text by position; only the password passes through
                // GetDbStr, while the others are a Guid and a 0/1 flag.
                string scommand = string.Format(@"
exec dbo.A_Policy_Objects_PublicAccess_Set
    @idobject='{0}', 
    @publicaccess={1},
    @publicpass='{2}',
    @authorizedUserId='{3}'
",
                                    objectid,
                                    paccess ? 1 : 0,
                                    GetDbStr(ppass),
                                    userid);

                resultquery = null;

                QueryToServer.ExecDbProcSelf(scommand, out resultquery);
            }

            // The first column of the first table must be captioned "result" (case-insensitive)
            // and at least one row must exist; only row 0 is read below.
            if (resultquery == null || resultquery.Tables.Count == 0 || resultquery.Tables[0].Columns.Count == 0 || resultquery.Tables[0].Columns[0].Caption.ToLower() != "result" || resultquery.Tables[0].Rows.Count < 1)
            {
                retv["result"] = 0;
                retv["error"] = 1105;
                retv["errormsg"] = "exec db error. Invalid result data";
                return retv;
            }

            // These are the defaults used when a column is absent. A result of -1 marks an
            // unreadable reply, and w_publicaccess defaults to true, so the session-removal test
            // below can still fire.
            int o_result = -1;
            bool w_publicaccess = true;
            string w_publicpass = "";

            // Columns are matched by lowercase caption, so their order is free and unknown columns
            // are ignored. DBNull becomes null so the IsNull helpers fall back to their defaults.
            for (int i = 0; i < resultquery.Tables[0].Columns.Count; i++)
            {
                object val = resultquery.Tables[0].Rows[0][i];
                if (val is System.DBNull) val = null;

                switch (resultquery.Tables[0].Columns[i].Caption.ToLower())
                {
                        
                    case "result":
                        o_result = lanvaria.Objects.Utils.IsNullIntStrict(val, -1);
                        break;

                    case "wpublicaccess":
                        w_publicaccess = lanvaria.Objects.Utils.IsNullBool(val, true);
                        break;

                    case "wpublicpass":
                        w_publicpass = lanvaria.Objects.Utils.IsNullString(val, "");
                        break;
                }
            }

            // Result codes: -1 is a malformed reply, 0 is success, 100 is object not found, and
            // any other value is reported as access denied. The default label sits before case
            // 100, but C# matches case labels by value, so 100 still reaches its own branch.
            switch (o_result)
            {
                case -1:
                    retv["result"] = 0;
                    retv["error"] = 1105;
                    retv["errormsg"] = "exec db error. Invalid result data";
                    return retv;

                // Sessions tagged with the object id are removed in two cases. Requesting
                // publicAccess=false while wpublicaccess is true removes them. Requesting
                // publicAccess=true with publicPass "b", while wpublicaccess is true and
                // wpublicpass is "a", also removes them. An empty or matching publicPass keeps
                // them.
                case 0:
                    //change settings
                    if ((!paccess && w_publicaccess != false) 
                        || (paccess && w_publicaccess != false && !ppass.Equals(w_publicpass) 
                        && !string.IsNullOrEmpty(ppass)))
                    {
                        //remove sessions
                        int removecount = QueryToServer.RemoveHttpSessionByTag(objectid.ToString());
                        // The count is returned only on this path; the tag is the same object id
                        // string that PublicAccessLogin passes when it creates sessions.
                        retv["removedsessioncount"] = removecount;

                    }
                    return retv;
                default:
                    retv["result"] = 0;
                    retv["error"] = 1014;
                    retv["errormsg"] = "access denied";
                    return retv;

                case 100:
                    retv["result"] = 0;
                    retv["error"] = 1021;
                    retv["errormsg"] = "object not found";
                    return retv;
            }
        }

        /// <summary>
        /// Logs an HTTP client into a single object without a user account. It checks the object's
        /// stored public flag and password, renews or obtains a session tagged with the object id,
        /// and returns the session id plus a Set-Cookie header for the caller to emit.
        /// </summary>
        public static Hashtable PublicAccessLogin(Hashtable data)
        {
            Hashtable  retv = new Hashtable();
            retv["result"] = 1;
            retv["error"] = (uint)0;
            retv["errormsg"] = "";

            string moduleid = lanvaria.Objects.Utils.IsNullString(data["moduleid"], "");
            
            Guid objectid = lanvaria.Objects.Utils.IsNullGuid(data["objectid"], Guid.Empty);

            string password = lanvaria.Objects.Utils.IsNullString(data["password"], "");

            // A missing or unparsable objectid gives error 1001, unlike the 1021 used when the
            // database has no such object.
            if (objectid == Guid.Empty)
            {
                retv["result"] = 0;
                retv["error"] = 1001;
                retv["errormsg"] = "object not found";
                return retv;
            }



            bool httpaccess = lanvaria.Objects.Utils.IsNullBool(data["httpaccess"], false);
            string httpheaders = lanvaria.Objects.Utils.IsNullString(data["httpheaders"], "");
            string httpremoteaddress = lanvaria.Objects.Utils.IsNullString(data["httpremoteaddress"], "");
            // Only HTTP calls with headers are accepted, because the session id is read from
            // cookies and written back as a cookie.
            if (!httpaccess || string.IsNullOrEmpty(httpheaders))
            {
                retv["result"] = 0;
                retv["error"] = 1001;
                retv["errormsg"] = "public login allowed only for http request";
                return retv;
            }

            DataSet resultquery = null;
            {
                string scommand = string.Format(@"
exec dbo.A_Policy_Objects_PublicAccess_Get
    @idobject='{0}'    
",
                                    objectid);

                resultquery = null;

                QueryToServer.ExecDbProcSelf(scommand, out resultquery);
            }
            // The reply needs at least four columns, with the first captioned "id", or the call
            // fails with 1105; an empty row set is reported separately as object not found.
            if (resultquery == null || resultquery.Tables.Count == 0 || resultquery.Tables[0].Columns.Count < 4 || resultquery.Tables[0].Columns[0].Caption.ToLower() != "id")
            {
                retv["result"] = 0;
                retv["error"] = 1105;
                retv["errormsg"] = "exec db error. Invalid result data";
                return retv;
            }
            if (resultquery.Tables[0].Rows.Count < 1)
            {
                retv["result"] = 0;
                retv["error"] = 1021;
                retv["errormsg"] = "object not found";
                return retv;
            }

            bool publicaccess = false;
            string publicpass = "";

            // As above, columns are matched by lowercase caption, and id and type are read past
            // without being used.
            for (int i = 0; i < resultquery.Tables[0].Columns.Count; i++)
            {
                object val = resultquery.Tables[0].Rows[0][i];
                if (val is System.DBNull) val = null;

                switch (resultquery.Tables[0].Columns[i].Caption.ToLower())
                {
                    case "id":
                        break;
                    case "type":
                        break;
                    case "publicaccess":
                        publicaccess = lanvaria.Objects.Utils.IsNullBool(val, false);
                        break;
                    case "publicpass":
                        // The fallback here is a new random GUID string rather than an empty one,
                        // which a caller cannot know in advance. An empty publicpass skips the
                        // password check below; this fallback does not.
                        publicpass = lanvaria.Objects.Utils.IsNullStringStrict(val, Guid.NewGuid().ToString());
                        break;
                }
            }

            
            // Public access must be enabled, and it defaults to false when the column is missing.
            // After that, a non-empty stored password must equal the supplied one exactly,
            // compared ordinally by string.Equals.
            if (!publicaccess)
            {
                retv["result"] = 0;
                retv["error"] = 1014;
                retv["errormsg"] = "public access is denied";
                return retv;
            }

            if (!string.IsNullOrEmpty(publicpass) && !publicpass.Equals(password))
            {
                retv["result"] = 0;
                retv["error"] = 1035;
                retv["errormsg"] = "wrong password";
                return retv;
            }



            string nsid = "";

            // Looks for an existing session id in a cookie whose name is a fixed 10-character
            // prefix followed by this object's GUID. Headers are split on '\n' and trimmed, only
            // lines starting exactly with "Cookie:" are read, and each pair is split on '='. For
            // example, "Cookie: a=1; <prefix><objectid>=abc" yields nsid "abc". The break leaves
            // only the inner loop, so a later matching Cookie line replaces the value.
            foreach (string tl in httpheaders.Split('\n'))
            {
                string tintename = tl.Trim(new char[] { ' ', '\t', '\r', '\n' });
                if (!tintename.StartsWith("Cookie:"))
                    continue;

                string[] arrvalue = tintename.Remove(0, tintename.IndexOf(":") + 1).Trim().Split(';');
                foreach (string zl in arrvalue)
                {
                    string[] arrinfo = zl.Split('=');
                    if (arrinfo.Length < 2)
                        continue;

                    string cookiename = arrinfo[0].Trim();
                    if (!cookiename.StartsWith("oktellobj-"))
                        continue;

                    // Removing the first 10 characters leaves the part after the prefix; a name
                    // whose remainder does not parse to this object's GUID is skipped.
                    Guid tmptag = lanvaria.Objects.Utils.IsNullGuid(cookiename.Remove(0, 10), Guid.Empty);

                    if (tmptag != objectid)
                        continue;

                    nsid = arrinfo[1].Trim();

                    break;
                }
            }

            // The session lifetime is 1000*60*60*24 ms, which is 86,400,000 ms or one day. The
            // object id string is the tag that SetObjectPublicAccessSettings uses to remove these
            // sessions. nsid stays empty when no cookie matched, and an empty return is reported
            // as error 1017. The last argument is true here but false in ExecModuleDbProc.
            nsid = QueryToServer.UpdateHttpSession(nsid,
                                            objectid,
                                            httpremoteaddress,
                                            1000 * 60 * 60 * 24,//day
                                            objectid.ToString(),
                                            true);

            if (string.IsNullOrEmpty(nsid))
            {
                retv["result"] = 0;
                retv["error"] = 1017;
                retv["errormsg"] = "session create error";
                return retv;

            }

            string cookieheader;
            {
                // The cookie expires one day from now, converted to UTC and written in RFC 1123
                // form ("r"), matching the session lifetime. The header text goes back under
                // internal_OutHttpHeadersRN for the caller to send.
                string cookiedate = DateTime.Now.AddDays(1).ToUniversalTime().ToString("r");
                cookieheader = string.Format("Set-Cookie: {0}-{1}={2}; expires={3}; path=/", "oktellobj", objectid, nsid, cookiedate);
                retv["internal_OutHttpHeadersRN"] = cookieheader;
            }

            retv["sessionid"] = nsid;
            return retv;
        }

        /// <summary>
        /// Runs one or more named stored procedures in a module's own database and returns their
        /// result sets. For HTTP callers it first requires and renews the object session cookie
        /// issued by PublicAccessLogin. Authorized user and object parameters supplied by the
        /// caller are replaced with the ids from the request data.
        /// </summary>
        public static Hashtable ExecModuleDbProc(Hashtable data)
        {
            Hashtable  retv = new Hashtable();
            retv["result"] = 1;
            retv["error"] = (uint)0;
            retv["errormsg"] = "";

            string moduleid = lanvaria.Objects.Utils.IsNullString(data["moduleid"],"");
            if (string.IsNullOrWhiteSpace(moduleid))
            {
                retv["result"] = 0;
                retv["error"] = 1001;
                retv["errormsg"] = "module not defined";
                return retv;
            }


            string userlogin = lanvaria.Objects.Utils.IsNullString(data["userlogin"], "");
            Guid userid = lanvaria.Objects.Utils.IsNullGuid(data["userid"], Guid.Empty);


            // Two request shapes are accepted: a "procedures" list of {procedure, inputparams}
            // tables, or a single "procedure" plus "inputparams". The single form is wrapped into
            // a one-item list here, and onlysingleprocedure makes the end of the method flatten
            // its result into the response.
            bool onlysingleprocedure = false;

            IList procedures = data["procedures"] as IList;
            if (procedures == null)
            {
                string procedure = lanvaria.Objects.Utils.IsNullString(data["procedure"], "");
                Hashtable inputparams = data["inputparams"] as Hashtable;

                if (string.IsNullOrWhiteSpace(procedure))
                {
                    retv["result"] = 0;
                    retv["error"] = 1001;
                    retv["errormsg"] = "procedure not defined";
                    return retv;
                }

                onlysingleprocedure = true;
                procedures = new ArrayList();

                Hashtable tmp = new Hashtable();
                procedures.Add(tmp);
                tmp["procedure"] = procedure;
                tmp["inputparams"] = inputparams;
            }


            Guid authorizedobjectid = lanvaria.Objects.Utils.IsNullGuid(data["authorizedobjectid"], Guid.Empty);

            bool httpaccess = lanvaria.Objects.Utils.IsNullBool(data["httpaccess"], false);
            string httpheaders = lanvaria.Objects.Utils.IsNullString(data["httpheaders"], "");
            string httpremoteaddress = lanvaria.Objects.Utils.IsNullString(data["httpremoteaddress"], "");
            // For HTTP calls, authorizedobjectid names the session cookie to look for. Non-HTTP
            // calls skip the session checks and go straight to the module lookup.
            if (httpaccess)
            {
                if (string.IsNullOrEmpty(httpheaders))
                {
                    retv["result"] = 0;
                    retv["error"] = 1001;
                    retv["errormsg"] = "public request error. http headers empty";
                    return retv;
                }

                if (authorizedobjectid == Guid.Empty)
                {
                    retv["result"] = 0;
                    retv["error"] = 1001;
                    retv["errormsg"] = "public request error. authorizedobjectid not defined";
                    return retv;
                }

                string nsid = "";
                // This is the same cookie scan as in PublicAccessLogin, but matched against
                // authorizedobjectid; if no cookie matches, the call returns 1016 before any
                // renewal.
                foreach (string tl in httpheaders.Split('\n'))
                {
                    string tintename = tl.Trim(new char[] { ' ', '\t', '\r', '\n' });
                    if (!tintename.StartsWith("Cookie:"))
                        continue;

                    string[] arrvalue = tintename.Remove(0, tintename.IndexOf(":") + 1).Trim().Split(';');
                    foreach (string zl in arrvalue)
                    {
                        string[] arrinfo = zl.Split('=');
                        if (arrinfo.Length < 2)
                            continue;

                        string cookiename = arrinfo[0].Trim();
                        if (!cookiename.StartsWith("oktellobj-"))
                            continue;

                        Guid tmptag = lanvaria.Objects.Utils.IsNullGuid(cookiename.Remove(0, 10), Guid.Empty);

                        if (tmptag != authorizedobjectid)
                            continue;

                        nsid = arrinfo[1].Trim();

                        break;
                    }
                }

                if (string.IsNullOrEmpty(nsid))
                {
                    retv["result"] = 0;
                    retv["error"] = 1016;
                    retv["errormsg"] = "session not defined";
                    return retv;
                }

                // Renews the session for another day, with the last flag false. An empty result
                // means the session was not found. The response then carries a Set-Cookie with an
                // empty value and a 1970-01-01 UTC expiry, which makes the browser discard the
                // cookie.
                string result = QueryToServer.UpdateHttpSession(nsid,
                                                authorizedobjectid,
                                                httpremoteaddress,
                                                1000 * 60 * 60 * 24,//day
                                                authorizedobjectid.ToString(),
                                                false);
                string cookieheader;
                if (string.IsNullOrEmpty(result))
                {
                    string coockiedate = DateTime.SpecifyKind(new DateTime(1970, 1, 1, 0, 0, 0), DateTimeKind.Utc).ToString("r");
                    cookieheader = string.Format("Set-Cookie: {0}-{1}=; expires={2}; path=/", "oktellobj", authorizedobjectid, coockiedate);

                    retv["result"] = 0;
                    retv["error"] = 1016;
                    retv["errormsg"] = "session not found";
                    retv["internal_OutHttpHeadersRN"] = cookieheader;
                    return retv;
                }

                {
                    // On success the same cookie is reissued with its expiry moved one day ahead.
                    // This header stays in the response even if a procedure fails later.
                    string cookiedate = DateTime.Now.AddDays(1).ToUniversalTime().ToString("r");
                    cookieheader = string.Format("Set-Cookie: {0}-{1}={2}; expires={3}; path=/", "oktellobj", authorizedobjectid, nsid, cookiedate);
                    retv["internal_OutHttpHeadersRN"] = cookieheader;
                }
            }

             

            CModuleData moduledata = null;

            // Only ErrorQuery and NotExists stop the call; any other status goes on, and
            // moduledata then supplies the database name, login and password.
            EDbModuleExistsResult dbmodulestatus = internal_GetModuleDB(moduleid, out moduledata);

            switch (dbmodulestatus)
            {
                case EDbModuleExistsResult.ErrorQuery:
                    retv["result"] = 0;
                    retv["error"] = 1118;
                    retv["errormsg"] = "error db define module";
                    return retv;

                case EDbModuleExistsResult.NotExists:
                    retv["result"] = 0;
                    retv["error"] = 1004;
                    retv["errormsg"] = "module not installed";
                    return retv;
            }


            string metrixdb = moduledata.dbname;
            string metrixdblogin = moduledata.dbuserlogin;
            string metrixdbpass = moduledata.dbuserpass;



            // Rebuilds the configured connection string for the module. Each ';'-separated segment
            // has its key trimmed and lowercased; database, user and password keys, in any listed
            // spelling, keep their key text but take the module's values. Other segments are
            // copied unchanged, missing keys are appended as database=, uid= and pwd=, and
            // trailing ';' are trimmed. For example, "Server=s;Database=main;Integrated
            // Security=true" becomes "Server=s;Database=mod;Integrated
            // Security=true;uid=login;pwd=pass".
            string connstr = QueryToServer.GetConfigurationValue("DBConnectionString");

            StringBuilder sbconn = new StringBuilder();
            bool hasdatabase = false;
            bool hasuser = false;
            bool haspass = false;
            foreach (string tint in connstr.Split(';'))
            {
                string[] arrinfo = tint.Split('=');
                switch (arrinfo[0].Trim().ToLower())
                {
                    case "database":
                    case "initial catalog":
                        hasdatabase = true;
                        sbconn.Append(string.Format("{0}={1};", arrinfo[0].Trim(), metrixdb));
                        break;

                    case "uid":
                    case "userid":
                    case "user id":
                        hasuser = true;
                        sbconn.Append(string.Format("{0}={1};", arrinfo[0].Trim(), metrixdblogin));
                        break;

                    case "pwd":
                    case "password":
                    case "pass":
                    case "userpassword":
                    case "userpwd":
                        haspass = true;
                        sbconn.Append(string.Format("{0}={1};", arrinfo[0].Trim(), metrixdbpass));
                        break;

                    default:
                        sbconn.Append(tint);
                        sbconn.Append(";");
                        break;
                }
            }
            if (!hasdatabase)
                sbconn.Append(string.Format("database={0};", metrixdb));
            if (!hasuser)
                sbconn.Append(string.Format("uid={0};", metrixdblogin));
            if (!haspass)
                sbconn.Append(string.Format("pwd={0};", metrixdbpass));

            connstr = sbconn.ToString().TrimEnd(';');


            // An entry is added for each requested procedure before any validation, so results
            // keep the same index as the input list even when a procedure fails.
            ArrayList procresults = new ArrayList();

            for (int i = 0; i < procedures.Count; i++)
            {
                Hashtable procedure = procedures[i] as Hashtable;
                string procedureName = lanvaria.Objects.Utils.IsNullString(procedure["procedure"], "");
                Hashtable inputparams = procedure["inputparams"] as Hashtable;

                Hashtable procdata = new Hashtable();
                procresults.Add(procdata);


                if (string.IsNullOrEmpty(procedureName))
                {
                    retv["result"] = 0;
                    retv["error"] = 1001;
                    retv["errormsg"] = "procedure not defined";
                    continue;
                }

                // The name may contain only word characters, dots and square brackets, such as
                // "dbo.[GetItems]". Anything else, including spaces, quotes or semicolons, gives
                // error 1104 for this entry, and the loop moves on.
                if (!Regex.IsMatch(procedureName, @"^[\w\.\[\]]+$"))
                {
                    procdata["result"] = 0;
                    procdata["error"] = 1104;
                    procdata["errormsg"] = "invalid procedure name";
                    continue;
                }

                if (inputparams == null)
                    inputparams = new Hashtable();


                {
                    // If the caller supplied authorizeduserid, with or without '@', both spellings
                    // are removed and one "@authorizeduserid" is set to the request's user id. If
                    // the caller omitted it, nothing is added. The caller's inputparams table is
                    // changed in place.
                    const string uidName = "authorizeduserid";
                    const string uidNameWithAt = "@" + uidName;
                    if (inputparams.Contains(uidName) || inputparams.Contains(uidNameWithAt))
                    {
                        inputparams.Remove(uidName);
                        inputparams.Remove(uidNameWithAt);
                        inputparams[uidNameWithAt] = userid.ToString();
                    }
                }


                {
                    // The same rule applies to authorizedobjectid, set from the request's
                    // authorizedobjectid; that is Guid.Empty's text when none was given.
                    const string oidName = "authorizedobjectid";
                    const string oidNameWithAt = "@" + oidName;
                    if (inputparams.Contains(oidName) || inputparams.Contains(oidNameWithAt))
                    {
                        inputparams.Remove(oidName);
                        inputparams.Remove(oidNameWithAt);
                        inputparams[oidNameWithAt] = authorizedobjectid.ToString();

                    }

                }



                StringBuilder sbvalues = new StringBuilder();

                try
                {
                    // Builds a comma-separated list of named "@name=value" arguments; because
                    // arguments are named, Hashtable's unspecified enumeration order does not
                    // matter. Non-string keys are skipped and a missing '@' is added. A name
                    // outside ^@\w+$ throws, which marks the whole procedure as 1104.
                    foreach (DictionaryEntry deInput in inputparams)
                    {
                        string k = deInput.Key as string;

                        if (k == null)
                            continue;

                        if (!k.StartsWith("@"))
                            k = string.Format("@{0}", k);

                        if (!Regex.IsMatch(k, @"^@\w+$"))
                            throw new ArgumentException("invalid parameter name");

                        if (sbvalues.Length > 0)
                            sbvalues.Append(", ");

                        // Values are formatted by type. null becomes NULL, a DateTime becomes
                        // quoted ISO-style text with milliseconds, a Guid is quoted, and a bool
                        // becomes 1 or 0. Numbers are left unquoted in invariant culture, so 1.5
                        // stays "1.5" under any locale. Anything else is quoted after ToString and
                        // GetDbStr. For example, {id: 5, active: true} gives "@id=5, @active=1" in
                        // either order.
                        object val = deInput.Value;
                        if (val == null)
                            sbvalues.Append(string.Format("{0}=NULL", k));
                        else if (val is DateTime)
                            sbvalues.Append(string.Format("{0}='{1}'", k, ((DateTime)val).ToString("yyyy-MM-ddTHH:mm:ss.fff")));
                        else if (val is Guid)
                            sbvalues.Append(string.Format("{0}='{1}'", k, ((Guid)val).ToString()));
                        else if (val is bool)
                            sbvalues.Append(string.Format("{0}={1}", k, (bool)val ? "1" : "0"));
                        else if (val is int || val is long || val is uint || val is ulong || val is short || val is ushort || val is byte || val is decimal || val is double || val is float || val is int)
                            sbvalues.Append(string.Format("{0}={1}", k, Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)));
                        else
                            sbvalues.Append(string.Format("{0}='{1}'", k, GetDbStr(val.ToString())));
                    }
                }
                catch (Exception ex)
                {
                    procdata["result"] = 0;
                    procdata["error"] = 1104;
                    procdata["errormsg"] = "exception in params: " + ex.Message;

                    continue;
                }


                // With the example above, procedure "dbo.GetItems" gives "exec dbo.GetItems @id=5,
                // @active=1"; with no parameters the command ends after the name.
                string scommand = string.Format("exec {0} {1}", procedureName, sbvalues.ToString());

                DataSet procresult = null;

                // Runs on the module connection string built above, not the service's own
                // database. A false return or a null DataSet gives error 1105 for this procedure
                // only.
                if (!QueryToServer.ExecDbProcOther(connstr, scommand, out procresult))
                {
                    procdata["result"] = 0;
                    procdata["error"] = 1105;
                    procdata["errormsg"] = "error exec db";
                    continue;
                }
                else if (procresult == null)
                {
                    procdata["result"] = 0;
                    procdata["error"] = 1105;
                    procdata["errormsg"] = "error exec db";
                    continue;
                }


                // Each result table becomes a list whose first element is the list of column
                // captions, followed by one list of cell values per row in column order. For
                // example, columns id and name with two rows give [["id","name"],[1,"a"],[2,"b"]].
                // Cells are copied as read, so DBNull is kept as is.
                ArrayList dataset = new ArrayList();

                for (int j = 0; j < procresult.Tables.Count; j++)
                {
                    DataTable t = procresult.Tables[j];
                    ArrayList tdata = new ArrayList();
                    dataset.Add(tdata);



                    ArrayList fieldslist = new ArrayList();
                    tdata.Add(fieldslist);
                    for (int k = 0; k < t.Columns.Count; k++)
                    {
                        fieldslist.Add(t.Columns[k].Caption);
                    }

                    for (int rowindex = 0; rowindex < t.Rows.Count; rowindex++)
                    {
                        DataRow row = t.Rows[rowindex];
                        ArrayList rowdata = new ArrayList();
                        tdata.Add(rowdata);



                        for (int k = 0; k < t.Columns.Count; k++)
                        {
                            rowdata.Add(row[k]);
                        }
                    }

                }


                // The success fields are written last, so an entry reports result 1 only after all
                // its result sets have been copied.
                procdata["dataset"] = dataset;
                procdata["result"] = 1;
                procdata["error"] = (uint)0;
                procdata["errormsg"] = "";
            }

            // In single mode, every key of the one entry is copied over the top-level response, so
            // that procedure's outcome becomes the call's outcome. Otherwise the list goes under
            // "results" and each entry carries its own status.
            if (onlysingleprocedure)
            {
                Hashtable procinfo = procresults[0] as Hashtable;
                foreach (DictionaryEntry piit in procinfo)
                {
                    retv[piit.Key] = piit.Value;
                }
            }
            else
                retv["results"] = procresults;

            return retv;
        }

        /// <summary>
        /// Passes product, skipempties (default true) and printdescription (default false) to the
        /// server's license lookup. A null license sets error 1040, but the response still includes
        /// the "license" key with a null value.
        /// </summary>
        public static Hashtable GetLicense(Hashtable data)
        {
            Hashtable retv = new Hashtable();
            retv["result"] = 1;
            retv["error"] = (uint)0;
            retv["errormsg"] = "";


            string product = lanvaria.Objects.Utils.IsNullString(data["product"], "");

            bool printdescription = lanvaria.Objects.Utils.IsNullBool(data["printdescription"], false);
            bool skipemptyentities = lanvaria.Objects.Utils.IsNullBool(data["skipempties"], true);

            Hashtable license = QueryToServer.GetLicense(product, skipemptyentities, printdescription);

            if (license == null)
            {
                retv["result"] = 0;
                retv["error"] = (uint)1040;
                retv["errormsg"] = "Error detecting license";
            }
            retv["license"] = license;
            return retv;
        }


        /// <summary>
        /// Stores one value for a user and key through A_UserDataStorage_Set. A string is stored as
        /// given with isautojson 0, and null is stored as SQL NULL. Any other object is turned into
        /// text by ParserJSON.GetString and sent with isautojson 1.
        /// </summary>
        public static Hashtable SetUserData(Hashtable data)
        {
            Hashtable retv = new Hashtable();
            retv["result"] = 1;
            retv["error"] = (uint)0;
            retv["errormsg"] = "";

            string userlogin = lanvaria.Objects.Utils.IsNullString(data["userlogin"], "");
            Guid userid = lanvaria.Objects.Utils.IsNullGuid(data["userid"], Guid.Empty);

            string key = lanvaria.Objects.Utils.IsNullString(data["key"], "");
            object value_orig = data["value"];
            string value = null;

            // For example, a Hashtable or a number sets autoconvert to true, while "abc" or null
            // leaves it false.
            bool autoconvert = value_orig != null && !(value_orig is String);



            if (autoconvert)
            {
                value = lanvaria.Objects.ParserJSON.GetString(value_orig, false, false);
            }
            else
            {
                value = (string)value_orig;
            }

            // The key is checked after the value is converted; an empty key returns 1104 without
            // touching the database.
            if (string.IsNullOrEmpty(key))
            {
                retv["result"] = 0;
                retv["error"] = 1104;
                retv["errormsg"] = "invalid key parameter";
                return retv;
            }


            string commandtext = string.Format(@"
exec dbo.A_UserDataStorage_Set 
    @iduser = '{0}',
    @keystring = '{1}',
    @valtext = {2},
    @isautojson = {3}
", userid, GetDbStr(key),
value == null ? "NULL" : ("'" + GetDbStr(value) + "'"),
autoconvert ? 1 : 0);

            // Success needs only a true return and a non-null DataSet; the returned tables are not
            // inspected.
            DataSet procresult = null;

            if (!QueryToServer.ExecDbProcSelf(commandtext, out procresult))
            {
                retv["result"] = 0;
                retv["error"] = 1105;
                retv["errormsg"] = "error exec db";
                return retv;
            }
            else if (procresult == null)
            {
                retv["result"] = 0;
                retv["error"] = 1105;
                retv["errormsg"] = "error exec db";
                return retv;
            }


            return retv;
        }
    }
}
