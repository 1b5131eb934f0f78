/*
 * Installs a module either from an archive already present in the temp or work folder (the "path"
 * key) or by asking a module store for a package that fits and downloading it. After validating
 * input, the cached version, serial and store domain, and privileges, it claims a per-module busy
 * flag and the module-operation counter, then unzips into a unique temp folder and reads
 * manifest.json. It copies web files, creates a dedicated database and runs its SQL scripts, then
 * registers the module, object privileges and role rights, dynamic methods and start scripts.
 * Failures return result 0 with a numeric error code; nested finally blocks delete temp files,
 * undo a partial fresh install, and release the flag and counter. A path install of an already
 * registered module is handed to UpdateModule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Timers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using lanvaria.Objects;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Authentication;
using WebClientPlugin.DynamicMethods;

namespace WebClientPlugin
{
    internal partial class Service
    {
        /// <summary>
        /// Reads the request keys path, moduleid, channel, userid, userlogin and appversion, and
        /// returns a new Hashtable with result, error and errormsg. At least one of moduleid or
        /// path must be present; for a path install the id may instead come from the archive's
        /// manifest.
        /// </summary>
        public static Hashtable InstallModule(Hashtable data)
        {
            // The answer starts out as success, and every failure branch overwrites result with 0
            // before it returns, so an early return from inside the try blocks still carries a
            // complete answer.
            Hashtable ans = new Hashtable();
            ans["result"] = 1;
            ans["error"] = (uint)0;
            ans["errormsg"] = "";

            // Forward slashes become backslashes so the relative path combines with the
            // Windows-style folders below; for example "pkg/crm.zip" becomes "pkg\crm.zip" before
            // it is joined to the temp or work folder.
            string path = Utils.IsNullString(data["path"], "").Replace("/", "\\");

            CServiceInstallModuleContext act = new CServiceInstallModuleContext();
            act.moduleid = Utils.IsNullString(data["moduleid"], "");
            // With neither an id nor an archive path there is nothing to fetch or open, so the
            // request is rejected as invalid parameters (1001).
            if ((String.IsNullOrWhiteSpace(act.moduleid)) && (String.IsNullOrEmpty(path)))
            {
                ans["result"] = 0;
                ans["error"] = 1001;
                ans["errormsg"] = "invalid parameters";
                return ans;
            }
            // The id later becomes a folder name and part of database and login names, so a given
            // id must pass IsValidModuleFolderName. An empty id is allowed here only because the
            // path branch takes it from the manifest and checks it there.
            if ((!String.IsNullOrEmpty(act.moduleid)) && (!IsValidModuleFolderName(act.moduleid)))
            {
                ans["result"] = 0;
                ans["error"] = 1001;
                ans["errormsg"] = "invalid parameters";
                return ans;
            }

            // The channel is used only in the store query; when the key is absent the value
            // "stable" is passed as the default.
            string channel = Utils.IsNullString(data["channel"], "stable");
            // A userid of Guid.Empty means no user context, and then neither the installModule nor
            // the installFromFile privilege check is made.
            act.userid = Utils.IsNullGuid(data["userid"], Guid.Empty);
            string userlogin = Utils.IsNullString(data["userlogin"], "");

            // m_LanvariaVersion is a static cache shared by all calls. The server is queried only
            // while it is empty, so a failed lookup is retried on the next request instead of
            // being remembered.
            if (String.IsNullOrEmpty(m_LanvariaVersion))
            {
                m_LanvariaVersion = Utils.IsNullString(QueryToServer.GetVersion(), "");
            }
            if (String.IsNullOrEmpty(m_LanvariaVersion))
            {
                ans["result"] = 0;
                ans["error"] = 1002;
                ans["errormsg"] = "version error";
                return ans;
            }
            // appversion is needed only to choose a package in the store; a path install may omit
            // it, which is why the check below also looks at path.
            string appversion = Utils.IsNullString(data["appversion"], "");
            string dllversion = FileOperator.GetFileVersion(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if ((String.IsNullOrWhiteSpace(appversion)) && (String.IsNullOrEmpty(path)))
            {
                ans["result"] = 0;
                ans["error"] = 1003;
                ans["errormsg"] = "version error";
                return ans;
            }

            // The registration serial is cached the same way as the version and is appended to
            // both store requests. Without it the install stops with 1039, even for a path
            // install.
            if (String.IsNullOrEmpty(m_LanvariaRegSerial))
            {
                m_LanvariaRegSerial = Utils.IsNullString(QueryToServer.GetSerial(), "");
            }
            if (String.IsNullOrEmpty(m_LanvariaRegSerial))
            {
                ans["result"] = 0;
                ans["error"] = 1039;
                ans["errormsg"] = "registration error";
                return ans;
            }

            // The store domain is read once from configuration with a built-in fallback and then
            // kept in the shared static field for later calls.
            if (String.IsNullOrEmpty(m_ServiceDomain))
            {
                m_ServiceDomain = Utils.IsNullString(QueryToServer.GetConfigurationValue("WebClientShopDomain"), "https://modules-store.example");
            }

            #region init
            // When a user is given, the check must succeed (otherwise 1106) and must report the
            // privilege as granted (otherwise 1014). Both happen before any busy flag or counter
            // is taken, so no cleanup is needed on these returns.
            if (act.userid != Guid.Empty)
            {
                Hashtable reqdata = new Hashtable();
                reqdata["userid"] = act.userid;
                reqdata["userlogin"] = userlogin;
                reqdata["privilege"] = "wo_general.installModule";
                Hashtable reqans = CheckRolePrivilege(reqdata);
                if (!Utils.IsNullBool(reqans["result"], false))
                {
                    ans["result"] = 0;
                    ans["error"] = 1106;
                    ans["errormsg"] = "check privilege error";
                    return ans;
                }
                if (!Utils.IsNullBool(reqans["privilegeprovided"], false))
                {
                    ans["result"] = 0;
                    ans["error"] = 1014;
                    ans["errormsg"] = "installModule privilege not provided";
                    return ans;
                }
            }
            #endregion

            // These flags record what this call has acquired, so that the outer finally releases
            // only that. reinstall marks the hand-off to UpdateModule, which happens after both
            // finally blocks.
            bool busyModuleOwner = false;
            bool moduleCounter = false;
            bool reinstall = false;

            try
            {
                #region operation busy
                // When the id is known up front, the per-module flag is claimed before anything
                // else. A path install without an id claims it later, once the manifest supplies
                // one. busyModuleOwner is always false at this point.
                if ((!busyModuleOwner) && (!String.IsNullOrEmpty(act.moduleid)))
                {
                    // The lock makes the test-and-set atomic, so of two concurrent installs of the
                    // same id the second gets 1037. That return happens before busyModuleOwner is
                    // set, so the finally leaves the other call's flag untouched.
                    lock (m_ModuleBusyFlags.SyncRoot)
                    {
                        bool busyModule = Utils.IsNullBool(m_ModuleBusyFlags[act.moduleid], false);
                        if (busyModule)
                        {
                            ans["result"] = 0;
                            ans["error"] = 1037;
                            ans["errormsg"] = "module is currently under operation";
                            return ans;
                        }

                        m_ModuleBusyFlags[act.moduleid] = true;
                        busyModuleOwner = true;
                    }
                }
                #endregion

                #region update busy
                // m_Lock orders this step against application updates: while m_UpdateAppCounter is
                // above zero the install is refused with 1038. Otherwise m_UpdateModuleCounter is
                // raised, and the outer finally lowers it again; it also clears the busy flag
                // already taken above.
                lock (m_Lock)
                {
                    if (m_UpdateAppCounter > 0)
                    {
                        ans["result"] = 0;
                        ans["error"] = 1038;
                        ans["errormsg"] = "application is currently under update operation";
                        return ans;
                    }

                    Interlocked.Increment(ref m_UpdateModuleCounter);
                    moduleCounter = true;
                }
                #endregion

                //обработка окружения
                Hashtable pathdata = QueryToServer.GetPath();
                // The server must return a non-empty path table with temp and www entries. The
                // work entry is optional.
                if ((pathdata == null) || (pathdata.Count == 0))
                {
                    ans["result"] = 0;
                    ans["error"] = 1010;
                    ans["errormsg"] = "plugin query error";
                    return ans;
                }

                string WEBC_Temp = Utils.IsNullString(pathdata["temp"], "");
                string wwwroot = Utils.IsNullString(pathdata["www"], "");
                // WEBC_Work may be empty. Path.Combine then leaves the archive path relative, and
                // IsPathInsideFolder resolves an empty base against the current directory.
                string WEBC_Work = Utils.IsNullString(pathdata["work"], "");
                if ((String.IsNullOrWhiteSpace(WEBC_Temp)) || (String.IsNullOrWhiteSpace(wwwroot)))
                {
                    ans["result"] = 0;
                    ans["error"] = 1010;
                    ans["errormsg"] = "plugin query error";
                    return ans;
                }

                // successProc is set only after every step has succeeded. successProcDB is set
                // only when this call found the module absent from the database. Together they
                // decide whether the inner finally rolls back registration, database and web
                // folder.
                bool successProc = false;
                bool successProcDB = false;
                // save_path and the save_db values record what this call created, so the rollback
                // can remove exactly that. They stay empty when the matching resource was never
                // created, for example when the archive has no SQL scripts.
                string save_path = "";

                string save_dbname = "";
                string save_dblogin = "";
                string save_dbpass = "";

                // Configured names of the three main databases, with defaults. They are
                // substituted into script placeholders and passed to the create and drop
                // procedures.
                string cfg_dbname = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBName"), "lanvaria");
                string cfg_dbnamesettings = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameSettings"), "lanvaria_settings");
                string cfg_dbnamecc = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameCC"), "lanvaria_cc_temp");

                DataSet result = null;

                // Each call gets its own working folder, Modules\<id or "unknown">_<first 8
                // characters of a new GUID>, for example Modules\crm_3f2a9c1b under the temp root.
                // The inner finally deletes it whatever the outcome.
                string tempProcDir = Path.Combine(WEBC_Temp, String.Format(@"Modules\{0}_{1}",
                    ((String.IsNullOrWhiteSpace(act.moduleid)) ? @"unknown" : act.moduleid),
                    Guid.NewGuid().ToString().Substring(0, 8)));

                string archive_path = "";

                try
                {

                    #region path or stream
                    // The archive is looked up first under temp, then under work. If it exists in
                    // both, the work copy wins because it is assigned last. IsPathInsideFolder
                    // rejects relative paths such as "..\x.zip" that would leave the base folder.
                    if (!String.IsNullOrEmpty(path))
                    {
                        string pathTemp = Path.Combine(WEBC_Temp, path);
                        string pathWork = Path.Combine(WEBC_Work, path);
                        if (IsPathInsideFolder(WEBC_Temp, pathTemp) && File.Exists(pathTemp))
                        {
                            archive_path = pathTemp;
                        }
                        if (IsPathInsideFolder(WEBC_Work, pathWork) && File.Exists(pathWork))
                        {
                            archive_path = pathWork;
                        }
                        if (String.IsNullOrEmpty(archive_path))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1011;
                            ans["errormsg"] = @"archive not found";
                            return ans;
                        }

                        // A file install also needs the installFromFile privilege. Its failure
                        // codes are the same as for the general check, but the busy flag and
                        // counter are held now, and the outer finally releases them.
                        if (act.userid != Guid.Empty)
                        {
                            Hashtable reqdata = new Hashtable();
                            reqdata["userid"] = act.userid;
                            reqdata["userlogin"] = userlogin;
                            reqdata["privilege"] = "wo_general.installFromFile";
                            Hashtable reqans = CheckRolePrivilege(reqdata);
                            if (!Utils.IsNullBool(reqans["result"], false))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1106;
                                ans["errormsg"] = "check privilege error";
                                return ans;
                            }
                            if (!Utils.IsNullBool(reqans["privilegeprovided"], false))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1014;
                                ans["errormsg"] = "installFromFile privilege not provided";
                                return ans;
                            }
                        }
                    }
                    else
                    {

                        //проверяем есть ли модуль в базе
                        EDbModuleExistsResult dbExistsBefore = internal_CheckModuleExistsDB(act.moduleid);
                        // The store branch refuses an already registered module before downloading
                        // anything. ErrorQuery gives 1118 and Exists gives 1007; NotExists falls
                        // through and the switch does nothing.
                        switch (dbExistsBefore)
                        {
                            case EDbModuleExistsResult.ErrorQuery:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1118;
                                    ans["errormsg"] = "db error";
                                    return ans;
                                }
                            case EDbModuleExistsResult.Exists:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1007;
                                    ans["errormsg"] = "module already installed";
                                    return ans;
                                }
                        }

                        // The query URL is the domain without its trailing slash, plus the modules
                        // API path. The id and appversion go through Crypt.FromUrlEncodeUTF8,
                        // while the channel and serial are appended as they are. For id "crm" and
                        // app version "2.1" the tail reads
                        // modules/crm?filter=suitablePackages&appVersion=2.1&channel=stable
                        // followed by the version and serial parameters.
                        string request_url = m_ServiceDomain.TrimEnd(@"/".ToCharArray()) + @"/" +
                            String.Format(@"api/v1/modules/{0}?filter=suitablePackages&appVersion={1}",
                            Crypt.FromUrlEncodeUTF8(act.moduleid),
                            Crypt.FromUrlEncodeUTF8(appversion));
                        request_url += String.Format(@"&channel={0}", channel);
                        request_url += String.Format(@"&lanvariaVersion={0}&lanvariaSerial={1}",
                            Crypt.FromUrlEncodeUTF8(m_LanvariaVersion),
                            m_LanvariaRegSerial);

                        WaitObject webans = null;
                        // Each web result maps to its own code. TimeoutEvent gives 1022,
                        // HttpUndefined and HttpError give 1023, and HttpTimeout gives 1024; the
                        // HttpError message includes the response error code.
                        EWebResult webres = internal_MakeWebRequest(request_url, 20000, Encoding.UTF8, out webans);
                        switch (webres)
                        {
                            case EWebResult.TimeoutEvent:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1022;
                                    ans["errormsg"] = "http timeout wait response";
                                    return ans;
                                }
                            case EWebResult.HttpUndefined:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1023;
                                    ans["errormsg"] = "http request error detecting module";
                                    return ans;
                                }
                            case EWebResult.HttpTimeout:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1024;
                                    ans["errormsg"] = "http timeout detecting module";
                                    return ans;
                                }
                            case EWebResult.HttpError:
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1023;
                                    ans["errormsg"] = String.Format("http response error detecting module: {0}", webans.ResponseErrorCode);
                                    return ans;
                                }
                            // Success and any other result value are handled alike. The out value
                            // is still checked for null, which gives 1022, before its content is
                            // used.
                            case EWebResult.Success:
                            default:
                                {
                                    if (webans == null)
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1022;
                                        ans["errormsg"] = "web request function error";
                                        return ans;
                                    }

                                    // An empty body means the store offered no package that fits
                                    // these versions and channel, so the install stops with 1025.
                                    if (String.IsNullOrWhiteSpace(webans.ResponseContent))
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1025;
                                        ans["errormsg"] = "appropriate module not found";
                                        return ans;
                                    }

                                    Hashtable moduleres = null;
                                    try
                                    {
                                        // The body must parse to a JSON object. A parse exception
                                        // gives 1026; an array or scalar makes the cast null,
                                        // which gives 1027.
                                        object objres = ParserJSON.Parse(webans.ResponseContent);
                                        moduleres = objres as Hashtable;
                                    }
                                    catch (Exception exp)
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1026;
                                        ans["errormsg"] = "invalid response content";
                                        return ans;
                                    }
                                    if (moduleres == null)
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1027;
                                        ans["errormsg"] = "invalid response content";
                                        return ans;
                                    }

                                    // link and version are required (otherwise 1028). md5 is
                                    // optional; when it is empty the hash comparison below is
                                    // skipped.
                                    string downloadlink = Utils.IsNullString(moduleres["link"], "");
                                    string downloadver = Utils.IsNullString(moduleres["version"], "");
                                    string downloadmd5 = Utils.IsNullString(moduleres["md5"], "");

                                    if ((String.IsNullOrWhiteSpace(downloadlink)) || (String.IsNullOrWhiteSpace(downloadver)))
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1028;
                                        ans["errormsg"] = "invalid module metadata";
                                        return ans;
                                    }

                                    // The local file name is the last segment after '/', so the
                                    // link "/files/crm/crm-1.2.zip" is saved as crm-1.2.zip inside
                                    // this call's temp folder. That folder is created before the
                                    // download is stored.
                                    string[] parts = downloadlink.Split(@"/".ToCharArray());
                                    string filename = parts[parts.Length - 1];
                                    archive_path = Path.Combine(tempProcDir, filename);

                                    try
                                    {
                                        Directory.CreateDirectory(tempProcDir);
                                    }
                                    catch (Exception arcexp)
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1012;
                                        ans["errormsg"] = String.Format(@"file access error: {0}", arcexp.Message);
                                        return ans;
                                    }

                                    // The download link is taken relative to the same store
                                    // domain, with slashes trimmed at the join. "?x=1" is added
                                    // when the link has no query, so the version and serial
                                    // parameters that follow start with '&' after an existing
                                    // query.
                                    request_url = m_ServiceDomain.TrimEnd(@"/".ToCharArray()) + @"/" +
                                        downloadlink.TrimStart(@"/".ToCharArray());
                                    if (request_url.IndexOf("?") < 0)
                                    {
                                        request_url += "?x=1";
                                    }
                                    request_url += String.Format(@"&lanvariaVersion={0}&lanvariaSerial={1}",
                                        Crypt.FromUrlEncodeUTF8(m_LanvariaVersion), m_LanvariaRegSerial);

                                    webans = null;
                                    // The body is received as text with Encoding.Default and
                                    // turned back into bytes with the same encoding below. Those
                                    // bytes are what gets hashed and written, so the two encodings
                                    // must be changed together.
                                    webres = internal_MakeWebRequest(request_url, 20000, Encoding.Default, out webans);
                                    switch (webres)
                                    {
                                        case EWebResult.TimeoutEvent:
                                            {
                                                ans["result"] = 0;
                                                ans["error"] = 1022;
                                                ans["errormsg"] = "http timeout wait response";
                                                return ans;
                                            }
                                        case EWebResult.HttpUndefined:
                                            {
                                                ans["result"] = 0;
                                                ans["error"] = 1023;
                                                ans["errormsg"] = "http request error downloading module";
                                                return ans;
                                            }
                                        case EWebResult.HttpTimeout:
                                            {
                                                ans["result"] = 0;
                                                ans["error"] = 1024;
                                                ans["errormsg"] = "http timeout downloading module";
                                                return ans;
                                            }
                                        case EWebResult.HttpError:
                                            {
                                                ans["result"] = 0;
                                                ans["error"] = 1023;
                                                ans["errormsg"] = String.Format("http response error downloading module: {0}", webans.ResponseErrorCode);
                                                return ans;
                                            }
                                        case EWebResult.Success:
                                        default:
                                            {
                                                if (webans == null)
                                                {
                                                    ans["result"] = 0;
                                                    ans["error"] = 1022;
                                                    ans["errormsg"] = "web request function error";
                                                    return ans;
                                                }

                                                if (String.IsNullOrWhiteSpace(webans.ResponseContent))
                                                {
                                                    ans["result"] = 0;
                                                    ans["error"] = 1025;
                                                    ans["errormsg"] = "download response error";
                                                    return ans;
                                                }

                                                // When the store supplied an MD5, it is compared
                                                // case-insensitively with the hash of the received
                                                // bytes, so "AB12…" matches "ab12…". A mismatch
                                                // gives 1033 and nothing is written.
                                                byte[] arch_bdata = Encoding.Default.GetBytes(webans.ResponseContent);
                                                if (!String.IsNullOrEmpty(downloadmd5))
                                                {
                                                    string downloaded_md5 = Crypt.GetMD5(arch_bdata);
                                                    if (!downloadmd5.ToUpper().Equals(downloaded_md5.ToUpper()))
                                                    {
                                                        ans["result"] = 0;
                                                        ans["error"] = 1033;
                                                        ans["errormsg"] = "invalid content hashcode";
                                                        return ans;
                                                    }
                                                }

                                                try
                                                {
                                                    // The archive lands inside the temp working folder,
                                                    // so the inner finally removes it along with
                                                    // everything else. A write failure gives 1012 with
                                                    // the exception message.
                                                    FileOperator.WriteBinaryFile(archive_path, arch_bdata);
                                                }
                                                catch (Exception exp)
                                                {
                                                    ans["result"] = 0;
                                                    ans["error"] = 1012;
                                                    ans["errormsg"] = String.Format(@"file access error: {0}", exp.Message);
                                                    return ans;
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    #endregion

                    #region unzip
                    // Both branches meet here with archive_path set. The archive is extracted to
                    // Files under the working folder, and any exception from the extractor counts
                    // as an invalid zip (1013).
                    string pathData = Path.Combine(tempProcDir, @"Files");
                    try
                    {
                        ZipLib.UnZip(archive_path, pathData);
                    }
                    catch
                    {
                        ans["result"] = 0;
                        ans["error"] = 1013;
                        ans["errormsg"] = @"invalid zip format";
                        return ans;
                    }

                    // manifest.json must sit at the root of the archive; without it the install
                    // stops with 1029.
                    string manifest_path = Path.Combine(pathData, @"manifest.json");
                    if (!File.Exists(manifest_path))
                    {
                        ans["result"] = 0;
                        ans["error"] = 1029;
                        ans["errormsg"] = @"manifest not found";
                        return ans;
                    }
                    #endregion

                    #region load manifest
                    // The manifest is parsed like the store response: a parse exception gives
                    // 1030, and anything other than a JSON object gives 1031.
                    string manifest_content = FileOperator.ReadTextFileUTF8(manifest_path);
                    Hashtable manifest = null;
                    try
                    {
                        object manifest_temp = ParserJSON.Parse(manifest_content);
                        manifest = manifest_temp as Hashtable;
                    }
                    catch
                    {
                        ans["result"] = 0;
                        ans["error"] = 1030;
                        ans["errormsg"] = @"invalid manifest content";
                        return ans;
                    }
                    if (manifest == null)
                    {
                        ans["result"] = 0;
                        ans["error"] = 1031;
                        ans["errormsg"] = @"invalid manifest content";
                        return ans;
                    }

                    int manifestVersion = Utils.IsNullInt(manifest["manifestVersion"], 0);
                    string manifest_id = Utils.IsNullString(manifest["id"], "");
                    // A path install without an id takes it from the manifest, and that id is
                    // validated before it is used in folder and database names. An id supplied by
                    // the caller is kept even if the manifest says otherwise; the manifest id is
                    // then used only for the caption fallback.
                    if (String.IsNullOrWhiteSpace(act.moduleid))
                    {
                        act.moduleid = manifest_id;
                    }
                    if (!IsValidModuleFolderName(act.moduleid))
                    {
                        ans["result"] = 0;
                        ans["error"] = 1031;
                        ans["errormsg"] = @"invalid manifest content";
                        return ans;
                    }
                    // The caption is taken as a plain string first, then as a localized object
                    // through GetLangValue, and finally from the manifest id with its first letter
                    // upper-cased, so "crm" becomes "Crm". An empty id stays empty.
                    string manifest_caption = Utils.IsNullStringStrict(manifest["caption"], "");
                    if (String.IsNullOrEmpty(manifest_caption))
                    {
                        manifest_caption = GetLangValue(manifest["caption"] as Hashtable);
                    }
                    if (String.IsNullOrEmpty(manifest_caption))
                    {
                        manifest_caption = (manifest_id.Length > 0) ? manifest_id.Substring(0, 1).ToUpper() + manifest_id.Remove(0, 1) : manifest_id;
                    }

                    // languages, scripts and styles may each be an array or a single string. A
                    // single string such as "main.js" becomes a one-item list, and a missing or
                    // blank value becomes an empty list.
                    ArrayList manifest_langs = manifest["languages"] as ArrayList;
                    if (manifest_langs == null)
                    {
                        manifest_langs = new ArrayList();
                        string manifest_lang = Utils.IsNullString(manifest["languages"], "");
                        if (!String.IsNullOrWhiteSpace(manifest_lang))
                        {
                            manifest_langs.Add(manifest_lang);
                        }
                    }
                    string manifest_version = Utils.IsNullString(manifest["version"], "");
                    string manifest_appversion = Utils.IsNullString(manifest["appVersion"], "");
                    string manifest_oktellversion = Utils.IsNullString(manifest["lanvariaVersion"], "");
                    ArrayList manifest_scripts = manifest["scripts"] as ArrayList;
                    if (manifest_scripts == null)
                    {
                        manifest_scripts = new ArrayList();
                        string manifest_script = Utils.IsNullString(manifest["scripts"], "");
                        if (!String.IsNullOrWhiteSpace(manifest_script))
                        {
                            manifest_scripts.Add(manifest_script);
                        }
                    }
                    ArrayList manifest_styles = manifest["styles"] as ArrayList;
                    if (manifest_styles == null)
                    {
                        manifest_styles = new ArrayList();
                        string manifest_style = Utils.IsNullString(manifest["styles"], "");
                        if (!String.IsNullOrWhiteSpace(manifest_style))
                        {
                            manifest_styles.Add(manifest_style);
                        }
                    }
                    // wwwDir is required later for a fresh install. sqlDir is optional, and an
                    // empty value means no module database is created.
                    string manifest_www = Utils.IsNullString(manifest["wwwDir"], "");
                    string manifest_sql = Utils.IsNullString(manifest["sqlDir"], "");

                    //Связка объект-привилегии
                    Hashtable manifest_objectPrivileges = manifest["objectPrivileges"] as Hashtable;
                    if (manifest_objectPrivileges == null)
                    {
                        manifest_objectPrivileges = new Hashtable();
                    }

                    //Привилегии для роли на обработку модуля
                    Hashtable manifest_modulePrivileges = manifest["modulePrivilege"] as Hashtable;

                    //Привилегии ролей, дополнительные, вдобавок к привилегиям модуля
                    ArrayList manifest_privileges = manifest["privileges"] as ArrayList;
                    // Missing privileges or roles sections become empty lists, so later loops
                    // simply run zero times.
                    if (manifest_privileges == null)
                    {
                        manifest_privileges = new ArrayList();
                    }

                    //роли
                    ArrayList manifest_roles = manifest["roles"] as ArrayList;
                    if (manifest_roles == null)
                    {
                        manifest_roles = new ArrayList();
                    }
                    #endregion

                    #region operation busy
                    // This second claim covers installs whose id became known only from the
                    // manifest. When the flag was already taken up front, busyModuleOwner is true
                    // and this block is skipped.
                    if ((!busyModuleOwner) && (!String.IsNullOrEmpty(act.moduleid)))
                    {
                        lock (m_ModuleBusyFlags.SyncRoot)
                        {
                            bool busyModule = Utils.IsNullBool(m_ModuleBusyFlags[act.moduleid], false);
                            if (busyModule)
                            {
                                ans["result"] = 0;
                                ans["error"] = 1037;
                                ans["errormsg"] = "module is currently under operation";
                                return ans;
                            }

                            m_ModuleBusyFlags[act.moduleid] = true;
                            busyModuleOwner = true;
                        }
                    }
                    #endregion

                    //проверяем есть ли модуль в базе
                    EDbModuleExistsResult dbExists = internal_CheckModuleExistsDB(act.moduleid);
                    // A second existence check is made now that the id is final. If the module
                    // exists and an archive path was given, the install becomes a reinstall and
                    // everything else is skipped. If it exists without a path, the result is 1007.
                    // NotExists sets successProcDB, so any later failure triggers the full
                    // rollback.
                    switch (dbExists)
                    {
                        case EDbModuleExistsResult.ErrorQuery:
                            {
                                ans["result"] = 0;
                                ans["error"] = 1118;
                                ans["errormsg"] = "db error";
                                return ans;
                            }
                        case EDbModuleExistsResult.Exists:
                            {
                                if (!String.IsNullOrEmpty(path))
                                {
                                    reinstall = true;
                                    successProcDB = false;
                                }
                                else
                                {
                                    ans["result"] = 0;
                                    ans["error"] = 1007;
                                    ans["errormsg"] = "module already installed";
                                    return ans;
                                }
                            }
                            break;
                        case EDbModuleExistsResult.NotExists:
                            successProcDB = true;
                            break;
                    }

                    // For a reinstall the whole block is skipped. The inner finally then only
                    // deletes the temp folder, and the method falls through to UpdateModule.
                    if (!reinstall)
                    {
                        // The context carries state that is read through ApplyRole: the module
                        // context, the shared sqlbuild, the module knot and the fixed role list.
                        // ApplyRole is later bound as a delegate on this instance, so those fields
                        // must be set first.
                        ControlWebServiceContext optionsContext = new ControlWebServiceContext();
                        optionsContext.manifest = act;

                        #region copy www
                        // The web folder is resolved under the extraction root. A separator is
                        // appended before the containment test so that wwwDir "." (which resolves
                        // to the root itself) passes, while "..\x" fails; both failures give 1031.
                        if (String.IsNullOrWhiteSpace(manifest_www))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1031;
                            ans["errormsg"] = @"wwwdir not found";
                            return ans;
                        }
                        string wwwdir = Path.Combine(pathData, manifest_www);
                        if (!IsPathInsideFolder(pathData, wwwdir + Path.DirectorySeparatorChar))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1031;
                            ans["errormsg"] = @"wwwdir not found";
                            return ans;
                        }

                        // Web files go to wwwroot\Modules\<id>. The folder is created even when
                        // the archive lacks wwwdir, leaving it empty. save_path is assigned before
                        // creation, so a rollback also removes a partly copied folder.
                        save_path = Path.Combine(wwwroot, String.Format(@"Modules\{0}", act.moduleid));
                        try
                        {
                            Directory.CreateDirectory(save_path);
                            if (Directory.Exists(wwwdir))
                            {
                                FileOperator.DirectoryCopy(wwwdir, save_path);
                            }
                        }
                        catch (Exception exp)
                        {
                            ans["result"] = 0;
                            ans["error"] = 1012;
                            ans["errormsg"] = String.Format(@"file access error: {0}", exp.Message);
                            return ans;
                        }
                        #endregion

                        #region update db
                        // The server language code is fetched once into a shared static field when
                        // it is blank.
                        if (String.IsNullOrWhiteSpace(m_ServerLangCode))
                        {
                            m_ServerLangCode = QueryToServer.GetCurrentLang();
                        }

                        // updateFilename ends up stored as the module's last update file. It is
                        // empty without scripts, "<db name>_<timestamp>" while the database is
                        // being created, and the file name of the last executed script after that.
                        string updateFilename = "";

                        #region database
                        string sqlquery = "";
                        optionsContext.sqlbuild = null;
                        // sqldir equals the extraction root when sqlDir is empty, but it is used
                        // only inside the non-empty branch below.
                        string sqldir = Path.Combine(pathData, manifest_sql);

                        #region scripts
                        if (!String.IsNullOrWhiteSpace(manifest_sql))
                        {
                            // A declared sqlDir must resolve inside the extraction root and must
                            // exist; otherwise the install stops with 1032.
                            if ((!IsPathInsideFolder(pathData, sqldir + Path.DirectorySeparatorChar)) || (!Directory.Exists(sqldir)))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1032;
                                ans["errormsg"] = @"sqldir not found";
                                return ans;
                            }

                            // Only top-level *.sql files are collected. When there are none, no
                            // module database, login or password is created and the save_db values
                            // stay empty.
                            string[] scripts_sql = Directory.GetFiles(sqldir, @"*.sql");

                            if (scripts_sql.Length > 0)
                            {
                                #region create db
                                // Database and login names use the lower-cased id, so "CRM" gives
                                // WO_Module_crm and WO_ModuleUser_crm. The password gets "-Aa1-"
                                // and four GUID characters appended, so it always contains an
                                // upper- and lower-case letter, a digit and a hyphen.
                                save_dbname = String.Format("WO_Module_{0}", act.moduleid.ToLower());
                                save_dblogin = String.Format("WO_ModuleUser_{0}", act.moduleid.ToLower());
                                save_dbpass = Utils.GenerageStrongPassword() + @"-Aa1-" + Guid.NewGuid().ToString().Substring(0, 4);

                                string connstr = QueryToServer.GetConfigurationValue("DBConnectionString");

                                #region replace database name
                                bool save_dbok = false;
                                StringBuilder resconn = new StringBuilder();
                                // The main connection string is rewritten to target the module
                                // database with the new login. Each ';' part is split at '=', and
                                // its trimmed, lower-cased key is matched; unmatched parts are
                                // copied unchanged. "server=s;database=main;uid=sa;pwd=x" becomes
                                // "server=s;database=WO_Module_crm;uid=WO_ModuleUser_crm;pwd=<new
                                // password>".
                                string[] conparam = connstr.Split(@";".ToCharArray());
                                bool hasDB = false;
                                bool hasUID = false;
                                bool hasPWD = false;
                                for (int cp = 0; cp < conparam.Length; cp++)
                                {
                                    string[] nameval = conparam[cp].Split(@"=".ToCharArray());
                                    switch (nameval[0].Trim().ToLower())
                                    {
                                        case "database":
                                        case "initial catalog":
                                            {
                                                hasDB = true;
                                                resconn.Append(String.Format("{0}={1};", nameval[0].Trim(), save_dbname));
                                            }
                                            break;
                                        case "uid":
                                        case "userid":
                                        case "user id":
                                            {
                                                hasUID = true;
                                                resconn.Append(String.Format("{0}={1};", nameval[0].Trim(), save_dblogin));
                                            }
                                            break;
                                        case "pwd":
                                        case "password":
                                        case "pass":
                                        case "userpassword":
                                        case "userpwd":
                                            {
                                                hasPWD = true;
                                                resconn.Append(String.Format("{0}={1};", nameval[0].Trim(), save_dbpass));
                                            }
                                            break;
                                        default:
                                            {
                                                resconn.Append(conparam[cp]);
                                                resconn.Append(";");
                                            }
                                            break;
                                    }
                                }
                                // Any database, user or password key that was absent is appended
                                // under a default key name. The trailing ';' is trimmed at the
                                // end, which also removes the separator left by an empty part
                                // after a final ';'.
                                if (!hasDB)
                                {
                                    resconn.Append(String.Format("database={0};", save_dbname));
                                }
                                if (!hasUID)
                                {
                                    resconn.Append(String.Format("uid={0};", save_dblogin));
                                }
                                if (!hasPWD)
                                {
                                    resconn.Append(String.Format("pwd={0};", save_dbpass));
                                }
                                connstr = resconn.ToString().TrimEnd(";".ToCharArray());
                                #endregion

                                // save_dbok becomes true only after every script batch has run.
                                // Any early return or exception inside this try lets the finally
                                // drop the half-built database. Leftovers of this module from an
                                // earlier attempt are dropped first, and failure there gives 1101.
                                try
                                {
                                    //предварительно удаляем этот модуль из других БД, если он там остался
                                    if (!internal_DropModuleDB(
                                        act.moduleid,
                                        save_dblogin, save_dbpass,
                                        save_dbname, cfg_dbname, cfg_dbnamecc, cfg_dbnamesettings,
                                        true))
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1101;
                                        ans["errormsg"] = "db remove error";
                                        return ans;
                                    }

                                    // Initial update file name: the module database name plus a
                                    // timestamp to the millisecond in yyyyMMddHHmmssfff form.
                                    updateFilename = String.Format("{0}_{1}", save_dbname, DateTime.Now.ToString("yyyyMMddHHmmssfff"));

                                    // The create procedure runs on the server's own connection and
                                    // receives the login, password, database name (twice), file
                                    // name, main database names and module id. Each value goes
                                    // through GetDbStr before being placed in quotes. Failure
                                    // gives 1102.
                                    sqlquery = String.Format(@"
exec dbo.WO_Database_ModuleCreate
    @moduledbuser='{0}', 
    @moduledbpass='{1}', 
    @s_moduledbname='{2}', 
    @moduledbname='{3}', 
    @moduledbfilename='{4}',
    @oktelldb='{5}', 
    @oktellccdb='{6}', 
    @oktellsettingsdb='{7}',
    @moduleid='{8}'    
",
                                        GetDbStr(save_dblogin),
                                        GetDbStr(save_dbpass),
                                        GetDbStr(save_dbname),
                                        GetDbStr(save_dbname),
                                        GetDbStr(updateFilename),
                                        GetDbStr(cfg_dbname),
                                        GetDbStr(cfg_dbnamecc),
                                        GetDbStr(cfg_dbnamesettings),
                                        GetDbStr(act.moduleid));

                                    if (!QueryToServer.ExecDbProcSelf(sqlquery, out result))
                                    {
                                        ans["result"] = 0;
                                        ans["error"] = 1102;
                                        ans["errormsg"] = "db create error";
                                        return ans;
                                    }

                                    //процедуры и таблицы
                                    ArrayList scriptsArr = new ArrayList();
                                    scriptsArr.AddRange(scripts_sql);
                                    scriptsArr.Sort();

                                    for (int di = 0; di < scriptsArr.Count; di++)
                                    {
                                        string lanvariaScript = (string)scriptsArr[di];
                                        // updateFilename tracks the current script so a failure
                                        // message can name it. After the loop it holds the last
                                        // script's name.
                                        updateFilename = Path.GetFileName(lanvariaScript);

                                        sqlquery = FileOperator.ReadTextFileUTF8(lanvariaScript);
                                        // The pattern matches only empty or whitespace-only text.
                                        // It is used to accept a GO only when nothing else shares
                                        // its line.
                                        Regex rx = new Regex(@"^\s*$");

                                        string execBatch = "";
                                        int pos = 0;
                                        // Each script is split into batches at GO lines. A pass
                                        // searches for "GO" from pos, takes the text before it as
                                        // a batch and removes the batch plus the GO. With no GO
                                        // left, the remainder is one final batch. The loop runs
                                        // while more than 10 characters remain, so a shorter tail
                                        // after the last GO is not executed.
                                        while (sqlquery.Length > 10)
                                        {
                                            int pos2 = sqlquery.IndexOf("GO", pos);
                                            if (pos2 >= 0)
                                            {
                                                int pos3 = sqlquery.IndexOf("\n", pos2 + 2);

                                                // posPrefix becomes the last newline before the
                                                // candidate GO. When none exists, as with a GO on
                                                // the first line, the candidate is skipped and the
                                                // search resumes one character later.
                                                int posPrefix = -1;
                                                int posPrefixTemp = 0;
                                                while ((posPrefixTemp >= 0) && (posPrefixTemp < pos2))
                                                {
                                                    posPrefixTemp = sqlquery.IndexOf("\n", posPrefixTemp + 1);
                                                    if ((posPrefixTemp < pos2) && (posPrefixTemp >= 0))
                                                    {
                                                        posPrefix = posPrefixTemp;
                                                    }
                                                }
                                                if (posPrefix < 0)
                                                {
                                                    pos = pos2 + 1;
                                                    continue;
                                                }
                                                string prefix = sqlquery.Substring(posPrefix + 1, pos2 - posPrefix - 1);
                                                // Text before the GO on its line must be whitespace,
                                                // otherwise this is not a separator. The search then
                                                // moves on by one character, so words such as
                                                // CATEGORY or GOTO are passed over. The match is
                                                // case-sensitive, so a lower-case "go" never splits.
                                                if (!(rx.IsMatch(prefix)))
                                                {
                                                    pos = pos2 + 1;
                                                    continue;
                                                }

                                                // The text after GO, up to the next newline or the
                                                // end of the script, must also be whitespace. A '\r'
                                                // from CRLF line endings counts as whitespace, so
                                                // Windows-style files split correctly.
                                                if (pos3 < 0)
                                                {
                                                    pos3 = sqlquery.Length;
                                                }
                                                string suffix = sqlquery.Substring(pos2 + 2, pos3 - pos2 - 2);
                                                if (!(rx.IsMatch(suffix)))
                                                {
                                                    pos = pos2 + 1;
                                                    continue;
                                                }

                                                // The batch excludes the GO itself. The remaining
                                                // script starts right after the GO, and pos is reset
                                                // to 0 once the batch has run. Two consecutive GO
                                                // lines produce a whitespace-only batch, which is
                                                // still executed.
                                                execBatch = sqlquery.Substring(0, pos2);
                                                sqlquery = sqlquery.Remove(0, pos2 + 2);
                                            }
                                            else
                                            {
                                                execBatch = sqlquery;
                                                sqlquery = "";
                                            }

                                            // Bracketed database placeholders in the batch are
                                            // replaced with the configured names. There are two
                                            // families of placeholders, and each family's
                                            // replacements are tried only when the batch contains
                                            // that family's prefix. A settings or contact-centre
                                            // placeholder is therefore replaced only if the batch
                                            // also contains that prefix.
                                            if (execBatch.IndexOf("[lanvaria") >= 0)
                                            {
                                                if (execBatch.IndexOf("[lanvaria]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[lanvaria]", String.Format("[{0}]", cfg_dbname));
                                                }
                                                if (execBatch.IndexOf("[lanvaria_cc_temp]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[lanvaria_cc_temp]", String.Format("[{0}]", cfg_dbnamecc));
                                                }
                                                if (execBatch.IndexOf("[oktellsettings]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[oktellsettings]", String.Format("[{0}]", cfg_dbnamesettings));
                                                }
                                            }

                                            if (execBatch.IndexOf("[$_lanvaria") >= 0)
                                            {
                                                if (execBatch.IndexOf("[$_lanvaria]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[$_lanvaria]", String.Format("[{0}]", cfg_dbname));
                                                }
                                                if (execBatch.IndexOf("[$_oktellcc]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[$_oktellcc]", String.Format("[{0}]", cfg_dbnamecc));
                                                }
                                                if (execBatch.IndexOf("[$_oktellsettings]") >= 0)
                                                {
                                                    execBatch = execBatch.Replace("[$_oktellsettings]", String.Format("[{0}]", cfg_dbnamesettings));
                                                }
                                            }

                                            // Each batch runs through the rewritten module
                                            // connection string. The first failure stops the
                                            // install with 1103, naming the script file, and the
                                            // finally above drops the module database.
                                            if (!QueryToServer.ExecDbProcOther(connstr, execBatch, out result))
                                            {
                                                ans["result"] = 0;
                                                ans["error"] = 1103;
                                                ans["errormsg"] = String.Format("db update error: '{0}'", updateFilename);
                                                return ans;
                                            }

                                            pos = 0;
                                        }
                                    }

                                    save_dbok = true;
                                }
                                finally
                                {
                                    // The rollback drop uses the same names and credentials that
                                    // were just generated. Its own result is ignored.
                                    if (!save_dbok)
                                    {
                                        internal_DropModuleDB(
                                            act.moduleid,
                                            save_dblogin, save_dbpass,
                                            save_dbname, cfg_dbname, cfg_dbnamecc, cfg_dbnamesettings,
                                            true);
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion

                        #region write to db
                        // The module is registered with its caption, an empty description, the
                        // manifest and app versions, the creator id and the database details. The
                        // password is stored only through EncryptPass, and an empty one stays
                        // empty. The web path is stored relative to wwwroot, so
                        // "C:\www\Modules\crm" under "C:\www" becomes "Modules\crm" once leading
                        // spaces and slashes are trimmed. The raw manifest text is stored too.
                        sqlquery = String.Format(@"
exec dbo.WO_InstalledModules_Add 
    @modulecode='{0}', 
    @name='{1}', 
    @descr = '{2}',
    @ver = '{3}',
    @appver = '{4}',
    @creatorid = '{5}',
    @dbname = '{6}',
    @dbuserlogin = '{7}',
    @dbuserpass = '{8}',
    @dblastupdatefile = '{9}',
    @wwwrelativepath = '{10}',
    @manifest = '{11}'
", GetDbStr(act.moduleid),
    GetDbStr(manifest_caption),
    GetDbStr(""),
    GetDbStr(manifest_version),
    GetDbStr(manifest_appversion),
    act.userid,
    GetDbStr(save_dbname),
    GetDbStr(save_dblogin),
    GetDbStr(String.IsNullOrEmpty(save_dbpass) ? "" : EncryptPass(save_dbpass)),
    GetDbStr(updateFilename),
    GetDbStr(save_path.Remove(0, wwwroot.Length).TrimStart(@" /\".ToCharArray())),
    GetDbStr(manifest_content)
    );

                        // Failure gives 1107. Because successProcDB is true for a fresh install,
                        // the finally also removes the database and web folder created so far.
                        if (!QueryToServer.ExecDbProcSelf(sqlquery, out result))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1107;
                            ans["errormsg"] = "db save module error";
                            return ans;
                        }

                        //привилегии на уровне объектов
                        foreach (string ObjtypeKey in manifest_objectPrivileges.Keys)
                        {
                            string ObjtypeFullCode = String.Format(@"wo.{0}.{1}", optionsContext.manifest.moduleid, ObjtypeKey);
                            Hashtable objtypePrivileges = (manifest_objectPrivileges[ObjtypeKey] as Hashtable) ?? new Hashtable();
                            bool objtypeUseProject = Utils.IsNullBool(objtypePrivileges["inProject"], false);
                            IList objtypes_privileges = (objtypePrivileges["privileges"] as IList) ?? new ArrayList();
                            IList objtypes_privileges_def = (objtypePrivileges["defaultPrivileges"] as IList) ?? new ArrayList();

                            sqlquery = String.Format(@"
exec WO_InstalledModules_ObjectTypes_AddUpdate 
    @modulecode = '{0}', 
    @objectcode = '{1}',
    @objectcodefull = '{2}',
    @useproject = {3}
",
                            GetDbStr(optionsContext.manifest.moduleid),
                            GetDbStr(ObjtypeKey),
                            GetDbStr(ObjtypeFullCode),
                            objtypeUseProject);

                            result = null;
                            // The boolean result of the call is ignored. Success is judged from
                            // the returned data instead: the first table's first column must be
                            // named id and hold a non-null Int32 in row 0, otherwise 1108.
                            QueryToServer.ExecDbProcSelf(sqlquery, out result);
                            if ((result == null) || (result.Tables.Count == 0) || (result.Tables[0].Columns[0].Caption.ToLower() != "id")
                                || (result.Tables[0].Rows.Count == 0) || (result.Tables[0].Rows[0].IsNull(0))
                                || (!(result.Tables[0].Rows[0].ItemArray[0] is Int32)))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1108;
                                ans["errormsg"] = "db save policyobjecttype error";
                                return ans;
                            }

                            int objtype = (int)result.Tables[0].Rows[0].ItemArray[0];

                            Hashtable dictCodeToPrivilege = new Hashtable();

                            #region privileges for object
                            // One batch clears the object type's existing privileges and saves
                            // each listed one. The trailing select of a constant 1 named result
                            // proves the batch ran to the end, and the check after execution
                            // requires exactly that (otherwise 1109).
                            optionsContext.sqlbuild = new StringBuilder();
                            optionsContext.sqlbuild.Append(String.Format(@"
exec dbo.A_Policy_ObjectPrivileges_Clear
    @objecttype = {0}
", objtype));

                            for (int i = 0; i < objtypes_privileges.Count; i++)
                            {
                                Hashtable pdata = objtypes_privileges[i] as Hashtable;
                                CPolicyPrivilege privilege = new CPolicyPrivilege();
                                privilege.id = Guid.NewGuid();
                                // A privilege gets the full code "wo.<id>.o.<code>" and the knot
                                // "<object type id>.<position from 1>". The third entry of object
                                // type 17 therefore gets knot "17.3". level defaults to 0, and
                                // isGeneralModify supplies isPolicyModify.
                                string pShortCode = Utils.IsNullString(pdata["code"], "");
                                privilege.code = String.Format("wo.{0}.o.{1}", optionsContext.manifest.moduleid, pShortCode);

                                CPolicyPrivilege pExists = dictCodeToPrivilege[privilege.code] as CPolicyPrivilege;
                                if (pExists != null)
                                {
                                    privilege.id = pExists.id;
                                }
                                else
                                {
                                    privilege.id = Guid.NewGuid();
                                }

                                privilege.levelNesting = Utils.IsNullInt(pdata["level"], 0);
                                privilege.isPolicyModify = Utils.IsNullBool(pdata["isGeneralModify"], false);
                                privilege.knot = String.Format("{0}.{1}", objtype, i + 1);
                                // The name is taken as a plain string first and otherwise from a
                                // localized object via GetLangValue.
                                privilege.name = Utils.IsNullStringStrict(pdata["name"], "");
                                if (String.IsNullOrEmpty(privilege.name))
                                {
                                    privilege.name = GetLangValue(pdata["name"] as Hashtable);
                                }

                                optionsContext.sqlbuild.Append(String.Format(@"
exec dbo.WO_Policy_ObjectPrivileges_Save
    @idPrivilege = '{0}',
    @objType = {1},
    @knot = '{2}',
    @name = '{3}',
    @basiccode = '{4}',
    @fullcode = '{5}',
    @levelNesting = {6},
    @isBasicType = {7},
    @isPolicyModify = {8},
    @modulecode = '{9}'
",
    privilege.id,
    objtype,
    GetDbStr(privilege.knot),
    GetDbStr(privilege.name),
    GetDbStr(pShortCode),
    GetDbStr(privilege.code),
    privilege.levelNesting,
    0,
    privilege.isPolicyModify,
    GetDbStr(optionsContext.manifest.moduleid)
    ));
                            }
                            optionsContext.sqlbuild.Append("Select cast(1 as bit) as result");

                            result = null;
                            QueryToServer.ExecDbProcSelf(optionsContext.sqlbuild.ToString(), out result);
                            if ((result == null) || (result.Tables.Count == 0) || (result.Tables[0].Columns[0].Caption.ToLower() != "result")
                                || (result.Tables[0].Rows.Count == 0) || (result.Tables[0].Rows[0].IsNull(0))
                                || (!(Utils.IsNullBool(result.Tables[0].Rows[0].ItemArray[0], false))))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1109;
                                ans["errormsg"] = "db save objtype privileges error";
                                return ans;
                            }
                            #endregion

                            #region default privileges for object
                            // Default grants are collected into a fresh batch, and entries without
                            // a subject object are skipped. A privilegeCode is expanded to the
                            // same "wo.<id>.o.<code>" form or passed as NULL. An empty subject id
                            // or eid becomes NULL, and the subject type defaults to -1.
                            optionsContext.sqlbuild = new StringBuilder();
                            for (int i = 0; i < objtypes_privileges_def.Count; i++)
                            {
                                Hashtable pdata = objtypes_privileges_def[i] as Hashtable;
                                string privilegeFullCode = Utils.IsNullString(pdata["privilegeCode"], "");
                                string privilegeQuotedFullCode = "";
                                if (!String.IsNullOrEmpty(privilegeFullCode))
                                {
                                    privilegeQuotedFullCode = String.Format("wo.{0}.o.{1}", optionsContext.manifest.moduleid, privilegeFullCode);
                                }
                                Hashtable subject = pdata["subject"] as Hashtable;
                                if (subject != null)
                                {
                                    int subjType = Utils.IsNullInt(subject["type"], -1);
                                    Guid subjId = Utils.IsNullGuid(subject["id"], Guid.Empty);
                                    Guid subjEId = Utils.IsNullGuid(subject["eid"], Guid.Empty);

                                    optionsContext.sqlbuild.Append(String.Format(@"
exec dbo.WO_Policy_ObjectPrivileges_DefaultSave
	@modulecode = '{0}',
	@objtype = {1},
    @privilegecode = {2},
	@subjtype = {3},
	@subjid = {4},
	@subjeid = {5}	
",
                                    GetDbStr(optionsContext.manifest.moduleid),
                                    objtype,
                                    String.IsNullOrEmpty(privilegeQuotedFullCode) ? "NULL" : String.Format("'{0}'", GetDbStr(privilegeQuotedFullCode)),
                                    subjType,
                                    (subjId == Guid.Empty) ? "NULL" : String.Format("'{0}'", subjId),
                                    (subjEId == Guid.Empty) ? "NULL" : String.Format("'{0}'", subjEId)
                                    ));
                                }
                            }
                            // The closing select runs even when no defaults were listed, so an
                            // empty list still passes the check. A failure gives 1111.
                            optionsContext.sqlbuild.Append("Select cast(1 as bit) as result");

                            result = null;
                            QueryToServer.ExecDbProcSelf(optionsContext.sqlbuild.ToString(), out result);
                            if ((result == null) || (result.Tables.Count == 0) || (result.Tables[0].Columns[0].Caption.ToLower() != "result")
                                || (result.Tables[0].Rows.Count == 0) || (result.Tables[0].Rows[0].IsNull(0))
                                || (!(Utils.IsNullBool(result.Tables[0].Rows[0].ItemArray[0], false))))
                            {
                                ans["result"] = 0;
                                ans["error"] = 1111;
                                ans["errormsg"] = "db save objtype default privileges error";
                                return ans;
                            }
                            #endregion
                        }

                        //привилегии модуля, как ролевые
                        sqlquery = @"
exec dbo.WO_UserRoles_GetEmptyKnotLevel
";

                        // The database supplies a free knot for the module's root right. The first
                        // column must be named knot and be non-null in row 0, otherwise 1112.
                        result = null;
                        QueryToServer.ExecDbProcSelf(sqlquery, out result);
                        if ((result == null) || (result.Tables.Count == 0) || (result.Tables[0].Columns[0].Caption.ToLower() != "knot")
                            || (result.Tables[0].Rows.Count == 0) || (result.Tables[0].Rows[0].IsNull(0)))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1112;
                            ans["errormsg"] = "db get knot for general module role privilege error";
                            return ans;
                        }

                        optionsContext.moduleknot = Utils.IsNullString(result.Tables[0].Rows[0][0], "");

                        #region module privileges
                        // Five fixed role identifiers are collected into the context's basics
                        // list, and the first is also kept on the context as IDBasicAdmin for
                        // ApplyRole to read.
                        optionsContext.IDBasicAdmin = new Guid("13bc6e7b-f469-4c52-85fd-3a2ff287f799");
                        Guid IDBasicSupervisor = new Guid("d81083b1-38f4-432a-8418-647db34bd373");
                        Guid IDBasicUser = new Guid("9e934da7-e7b5-46ad-ab3e-7b05e70d6c18");
                        Guid IDBasicOther1 = new Guid("f886ed10-c8af-4ca4-b473-9645e677f2fa");
                        Guid IDBasicOther2 = new Guid("f1a9af5e-47ac-4840-86bb-ca0add18ceb0");

                        optionsContext.basics = new List<Guid>(new Guid[] { optionsContext.IDBasicAdmin, IDBasicSupervisor, IDBasicUser, IDBasicOther1, IDBasicOther2 });
                        // The delegate is bound to this context instance, so every call sees the
                        // basics list and sqlbuild set just before. It takes a right id and a
                        // roles list, which may be null.
                        Action<Guid, IList> applyRoleRef = optionsContext.ApplyRole;

                        // All role rights and role grants are appended to this one builder and
                        // executed in a single batch after the privilege loop.
                        optionsContext.sqlbuild = new StringBuilder();

                        // The module's root right uses the code "wo.<id>.r", a new id, the caption
                        // as its name, the knot from the database and an empty basic code.
                        string modulecode = String.Format("wo.{0}.r", optionsContext.manifest.moduleid);
                        Guid modulerightid = Guid.NewGuid();
                        string modulename = manifest_caption;
                        string moduleknot = optionsContext.moduleknot;

                        optionsContext.sqlbuild.Append(String.Format(@"
exec dbo.WO_UserRoles_AddRight
        @idright = '{0}',
        @knot = '{1}',
        @name = '{2}',
        @basiccode = '{3}',
        @fullcode = '{4}',
        @modulecode = '{5}'
",
                                    modulerightid,
                                    GetDbStr(moduleknot),
                                    GetDbStr(modulename),
                                    "",
                                    GetDbStr(modulecode),
                                    GetDbStr(optionsContext.manifest.moduleid)));

                        IList moduleroles = null;
                        // Roles for the root right come from modulePrivilege.roles when present.
                        // Otherwise null is passed to ApplyRole.
                        if ((manifest_modulePrivileges != null) && (manifest_modulePrivileges.Contains("roles")))
                        {
                            moduleroles = manifest_modulePrivileges["roles"] as IList;
                        }

                        applyRoleRef(modulerightid, moduleroles);
                        #endregion

                        #region privileges
                        // Knots for the extra privileges are built as a tree under the module
                        // knot. dictKnotLevel maps a short code to its knot, with "" mapped to the
                        // module knot. dictKnotLevelUsed counts children already numbered under
                        // each knot. With module knot "5": "view" becomes "5.1", "edit" becomes
                        // "5.2" and "edit.delete" becomes "5.2.1".
                        Hashtable dictCodeToPrivilegeIdx = new Hashtable();
                        Hashtable dictKnotLevel = new Hashtable();
                        dictKnotLevel[""] = optionsContext.moduleknot;
                        Hashtable dictKnotLevelUsed = new Hashtable();
                        dictKnotLevelUsed[optionsContext.moduleknot] = 0;
                        for (int i = 0; i < manifest_privileges.Count; i++)
                        {
                            Hashtable pdata = manifest_privileges[i] as Hashtable;
                            string shortCode = Utils.IsNullString(pdata["code"], "");
                            // Role privileges get the full code "wo.<id>.r.<code>", and each one
                            // receives a new id.
                            string pCode = String.Format("wo.{0}.r.{1}", optionsContext.manifest.moduleid, shortCode);

                            Guid pId = Utils.IsNullGuid(dictCodeToPrivilegeIdx[pCode], Guid.Empty);
                            if (pId == Guid.Empty)
                            {
                                pId = Guid.NewGuid();
                            }

                            string pName = Utils.IsNullStringStrict(pdata["name"], "");
                            if (String.IsNullOrEmpty(pName))
                            {
                                pName = GetLangValue(pdata["name"] as Hashtable);
                            }
                            // The parent code is the short code without its last dot-separated
                            // segment, so "a.b.c" has parent "a.b" and "view" has parent "".
                            // Parents must be listed before their children. Otherwise the knot
                            // lookup yields null, and using it as a Hashtable key throws, which
                            // aborts the install and triggers rollback.
                            string[] codeParts = shortCode.Split(".".ToCharArray());
                            StringBuilder parentBuild = new StringBuilder();
                            for (int pi = 0; pi < codeParts.Length - 1; pi++)
                            {
                                if (pi > 0)
                                {
                                    parentBuild.Append('.');
                                }
                                parentBuild.Append(codeParts[pi]);
                            }
                            string parentCode = parentBuild.ToString();
                            string parentKnot = dictKnotLevel[parentCode] as string;
                            int curIdxExists = Utils.IsNullInt(dictKnotLevelUsed[parentKnot], 0);
                            int curIdx = curIdxExists + 1;
                            dictKnotLevelUsed[parentKnot] = curIdx;
                            // The next free child number under the parent is taken and recorded,
                            // and the new knot starts its own child count at 0. This keeps sibling
                            // knots unique within a single install.
                            string pKnot = String.Format("{0}.{1}", parentKnot, curIdx);

                            dictKnotLevel[shortCode] = pKnot;
                            dictKnotLevelUsed[pKnot] = 0;

                            optionsContext.sqlbuild.Append(String.Format(@"
exec dbo.WO_UserRoles_AddRight
        @idright = '{0}',
        @knot = '{1}',
        @name = '{2}',
        @basiccode = '{3}',
        @fullcode = '{4}',
        @modulecode = '{5}'
",
                                    pId,
                                    GetDbStr(pKnot),
                                    GetDbStr(pName),
                                    GetDbStr(shortCode),
                                    GetDbStr(pCode),
                                    GetDbStr(optionsContext.manifest.moduleid)));

                            // Each privilege may carry its own roles list, and ApplyRole handles
                            // it the same way as the root right's roles.
                            IList roles = pdata["roles"] as IList;

                            applyRoleRef(pId, roles);
                        }

                        // The same closing-select check validates the combined rights batch, with
                        // failure giving 1114.
                        optionsContext.sqlbuild.Append("Select cast(1 as bit) as result");

                        result = null;
                        QueryToServer.ExecDbProcSelf(optionsContext.sqlbuild.ToString(), out result);
                        if ((result == null) || (result.Tables.Count == 0) || (result.Tables[0].Columns[0].Caption.ToLower() != "result")
                            || (result.Tables[0].Rows.Count == 0) || (result.Tables[0].Rows[0].IsNull(0))
                            || (!(Utils.IsNullBool(result.Tables[0].Rows[0].ItemArray[0], false))))
                        {
                            ans["result"] = 0;
                            ans["error"] = 1114;
                            ans["errormsg"] = "db save role privileges error";
                            return ans;
                        }
                        #endregion
                        #endregion
                        #endregion
                        #endregion

                        #region control web service
                        // Dynamic methods and start scripts read files from the extraction folder.
                        // They must run here, before the inner finally deletes that folder.
                        DynMethodService.SaveFromModuleManifest(act.moduleid, manifest, pathData);
                        #endregion

                        #region script start
                        ScriptOnStart.Apply(act.moduleid, manifest, pathData);
                        #endregion

                        // The server reload is requested only once registration, privileges and
                        // dynamic methods are in place.
                        QueryToServer.ReloadPBXSS();

                        // successProc is set just before returning, so the finally that runs next
                        // skips the rollback and ans keeps its initial success values.
                        successProc = true;
                        return ans;
                    }
                }
                finally
                {
                    //удаляем temp файлы
                    FileOperator.DirectoryDelete(tempProcDir);

                    //если таблица вставлена в базу, но дальше что-то пошло не так, то удаляем из базы
                    if (!successProc)
                    {
                        // The rollback runs only when this call found the module absent, so a
                        // reinstall or an already installed module is never removed. It deletes
                        // the registration, drops the database recorded in the save_db values and
                        // deletes the web folder. The procedure's result is ignored.
                        if (successProcDB)
                        {
                            string prCommand = String.Format(@"
exec dbo.WO_InstalledModules_Remove
    @modulecode = '{0}'
", GetDbStr(act.moduleid));
                            QueryToServer.ExecDbProcSelf(prCommand, out result);
                            internal_DropModuleDB(
                                act.moduleid,
                                save_dblogin, save_dbpass,
                                save_dbname, cfg_dbname, cfg_dbnamecc, cfg_dbnamesettings,
                                true);
                            FileOperator.DirectoryDelete(save_path);
                        }
                    }
                }
            }
            finally
            {
                #region free busy
                // The busy flag is reset to false rather than removed, and only by the call that
                // set it, so a call rejected by the busy check never clears another call's flag.
                if (busyModuleOwner)
                {
                    lock (m_ModuleBusyFlags.SyncRoot)
                    {
                        m_ModuleBusyFlags[act.moduleid] = false;
                    }
                }
                // The counter is lowered only if this call raised it, which keeps the count
                // balanced on every early return after the increment.
                if (moduleCounter)
                {
                    lock (m_Lock)
                    {
                        Interlocked.Decrement(ref m_UpdateModuleCounter);
                    }
                }
                #endregion
            }

            //если переустановка - то обновляем
            if (reinstall)
            {
                return UpdateModule(data);
            }

            return ans;
        }

        /// <summary>
        /// Accepts a non-empty name that has no character from Path.GetInvalidFileNameChars and is
        /// not "." or "..". So "crm" passes, while "a/b", "a\b" (on Windows) and ".." are rejected.
        /// A whitespace-only name passes.
        /// </summary>
        private static bool IsValidModuleFolderName(string name)
        {
            return !String.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "." && name != "..";
        }

        /// <summary>
        /// Both paths are normalized with Path.GetFullPath, and the base gets exactly one trailing
        /// separator before a case-insensitive prefix test. For base "C:\t", "C:\t\a.zip" is
        /// inside, while "C:\t2\a.zip" and "C:\t\..\x" are not. The base folder itself counts only
        /// when the caller appends a separator. An empty base means the current directory, and any
        /// exception from normalization yields false.
        /// </summary>
        private static bool IsPathInsideFolder(string basePath, string fullPath)
        {
            try
            {
                string root = Path.GetFullPath(String.IsNullOrEmpty(basePath) ? "." : basePath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(fullPath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
