/*
 * Updates an installed web-client module, either from the vendor store or from an uploaded zip
 * archive, and returns a Hashtable holding result, error and errormsg. UpdateModule checks its
 * input, fills the cached version, serial and store-domain fields, checks the caller's privilege,
 * then sets a per-module busy flag and raises the module-update counter. It finds or downloads the
 * archive, unpacks it, reads manifest.json, copies web files, runs new SQL scripts, and rewrites
 * the module record, object privileges and role rights through stored procedures. Nested finally
 * blocks remove the temp folder and release the flag and counter on every exit.
 */
using System;
using System.IO;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Web;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using lanvaria.Objects;
using WebClientPlugin.DynamicMethods;

namespace WebClientPlugin
{
    internal partial class Service
    {
        /// <summary>
        /// Every failure sets result to 0 with a numeric code and message and returns at once. The
        /// try/finally blocks below still run on those early returns, so locks and temp files are
        /// released. The data keys read are path, moduleid, channel, userid, userlogin and
        /// appversion.
        /// </summary>
        public static Hashtable UpdateModule(Hashtable data)
        {
            // The reply starts in the success state: result 1, error 0, empty message. Later steps
            // only overwrite these values on failure, so reaching the final return unchanged means
            // success.
            var result = new Hashtable();
            result["result"] = 1;
            result["error"] = (uint)0;
            result["errormsg"] = "";
            
            // Forward slashes become backslashes so a client-sent relative path such as
            // "upload/crm.zip" becomes "upload\crm.zip" before it is combined with the Windows
            // temp and work folders.
            string currentPath = Utils.IsNullString(data["path"], "").Replace("/", "\\");

            CServiceInstallModuleContext context = new CServiceInstallModuleContext();
            context.moduleid = Utils.IsNullString(data["moduleid"], "");
            // One of two modes must be chosen. A module id alone means a store update, and a path
            // means an update from an uploaded archive. If both are empty there is nothing to
            // update, so the call fails with 1001.
            if ((string.IsNullOrWhiteSpace(context.moduleid)) && (string.IsNullOrEmpty(currentPath)))
            {
                result["result"] = 0;
                result["error"] = (uint)1001;
                result["errormsg"] = "invalid parameters";
                return result;
            }

            // When the caller names no release channel, "stable" is used. The channel only appears
            // in the store query URL.
            var channel = Utils.IsNullString(data["channel"], "stable");
            context.userid = Utils.IsNullGuid(data["userid"], Guid.Empty);
            var userLogin = Utils.IsNullString(data["userlogin"], "");
            // The version is a static field filled once from the server and reused by later calls.
            // If the server returns nothing, the field stays empty, the next check fails with
            // 1002, and the next call queries again.
            if (string.IsNullOrEmpty(m_LanvariaVersion))
            {
                m_LanvariaVersion = Utils.IsNullString(QueryToServer.GetVersion(), "");
            }
            if (string.IsNullOrEmpty(m_LanvariaVersion))
            {
                result["result"] = 0;
                result["error"] = (uint)1002;
                result["errormsg"] = "version error";
                return result;
            }
            // The client application version is sent to the store to pick a matching package. It
            // is needed only when no archive path is given, because the file mode never queries
            // the store.
            var appVersion = Utils.IsNullString(data["appversion"], "");
            FileOperator.GetFileVersion(Assembly.GetExecutingAssembly().Location);
            if ((string.IsNullOrWhiteSpace(appVersion)) && (string.IsNullOrEmpty(currentPath)))
            {
                result["result"] = 0;
                result["error"] = (uint)1003;
                result["errormsg"] = "version error";
                return result;
            }

            // The registration serial is cached in the same lazy way as the version and is
            // appended to both store requests. An empty serial stops the update with 1039.
            if (string.IsNullOrEmpty(m_LanvariaRegSerial))
            {
                m_LanvariaRegSerial = Utils.IsNullString(QueryToServer.GetSerial(), "");
            }
            if (string.IsNullOrEmpty(m_LanvariaRegSerial))
            {
                result["result"] = 0;
                result["error"] = 1039;
                result["errormsg"] = "registration error";
                return result;
            }

            // The store base address comes from the WebClientShopDomain configuration value, with
            // a built-in default. It is cached in a static field after the first call.
            if (string.IsNullOrEmpty(m_ServiceDomain))
            {
                m_ServiceDomain = Utils.IsNullString(QueryToServer.GetConfigurationValue("WebClientShopDomain"), "https://store.vendor.example");
            }

            // The role check only runs when a user id is supplied. With Guid.Empty this block and
            // the later installFromFile check are skipped. CheckRolePrivilege must report both a
            // successful query (result) and a granted privilege (privilegeprovided). Otherwise the
            // call stops with 1106 or 1014.
            if (context.userid != Guid.Empty)
            {
                var checkData = new Hashtable();
                checkData["userid"] = context.userid;
                checkData["userlogin"] = userLogin;
                checkData["privilege"] = "wo_general.updateModule";
                var checkResult = CheckRolePrivilege(checkData);
                if (!Utils.IsNullBool(checkResult["result"], false))
                {
                    result["result"] = 0;
                    result["error"] = 1106;
                    result["errormsg"] = "check privilege error";
                    return result;
                }
                if (!Utils.IsNullBool(checkResult["privilegeprovided"], false))
                {
                    result["result"] = 0;
                    result["error"] = 1014;
                    result["errormsg"] = "updateModule privilege not provided";
                    return result;
                }
            }
            

            // These flags record which of the two locks this call actually took. The outer finally
            // then releases only those, so a call that fails before locking never clears another
            // call's busy flag or lowers the shared counter.
            bool taskLock = false;
            bool appLock = false;
            try
            {
                // The per-module busy flag lives in the shared m_ModuleBusyFlags table and is read
                // and set under its SyncRoot. A second update of the same module fails with 1037
                // while the first still holds the flag. In file mode the module id is usually
                // unknown here, so the flag is taken later, once the manifest has supplied the id.
                if ((!taskLock) && (!string.IsNullOrEmpty(context.moduleid)))
                {
                    lock (m_ModuleBusyFlags.SyncRoot)
                    {
                        bool moduleIsLocked = Utils.IsNullBool(m_ModuleBusyFlags[context.moduleid], false);
                        if (moduleIsLocked)
                        {
                            result["result"] = 0;
                            result["error"] = 1037;
                            result["errormsg"] = "module is currently under operation";
                            return result;
                        }
                        m_ModuleBusyFlags[context.moduleid] = true;
                        taskLock = true;
                    }
                }

                // Under m_Lock the call refuses to start while m_UpdateAppCounter shows an
                // application update in progress. Otherwise it raises m_UpdateModuleCounter, which
                // marks a module update as running for as long as this call lasts.
                lock (m_Lock)
                {
                    if (m_UpdateAppCounter > 0)
                    {
                        result["result"] = 0;
                        result["error"] = 1038;
                        result["errormsg"] = "application is currently under update operation";
                        return result;
                    }

                    Interlocked.Increment(ref m_UpdateModuleCounter);
                    appLock = true;
                }

                // The server supplies a table of folders. temp and www are required. work is only
                // used to resolve an uploaded archive path.
                var path = QueryToServer.GetPath();
                if (path == null || path.Count == 0)
                {
                    result["result"] = 0;
                    result["error"] = (uint)1010;
                    result["errormsg"] = "plugin query error";
                    return result;
                }

                string tempDir = Utils.IsNullString(path["temp"], "");
                string wwwRoot = Utils.IsNullString(path["www"], "");
                string workDir = Utils.IsNullString(path["work"], "");

                if ((string.IsNullOrWhiteSpace(tempDir)) || (string.IsNullOrWhiteSpace(wwwRoot)))
                {
                    result["result"] = 0;
                    result["error"] = (uint)1010;
                    result["errormsg"] = "plugin query error";
                    return result;
                }

                string modulesDir = "";

                string dbName = "";
                string dbUserLogin = "";
                string dbUserPassword = "";

                // The names of the three main databases come from configuration, each with a fixed
                // default. They are later passed to the module-database procedures and substituted
                // into the SQL scripts.
                string dbNameData = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBName"), "lanvaria");
                string dbNameSettings = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameSettings"), "lanvaria_settings");
                string dbNameCC = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameCC"), "lanvaria_cc_temp");
                DataSet queryResult = null;

                // Each call unpacks into its own folder under temp\Modules, named after the module
                // id (or "unknown") plus the first 8 characters of a new GUID, for example
                // Modules\crm_1a2b3c4d. Parallel calls therefore never share files, and the inner
                // finally deletes the whole folder.
                string modulesDirTemp = Path.Combine(tempDir, string.Format(@"Modules\{0}_{1}", string.IsNullOrWhiteSpace(context.moduleid) ? "unknown" : context.moduleid, Guid.NewGuid().ToString().Substring(0, 8)));
                string archiveFile = "";

                CModuleData cModule = null;
                try
                {
                    // The context object carries the manifest context and later collects SQL
                    // batches in sqlbuild, the module knot and the basic role ids used while
                    // rights are rebuilt.
                    var service = new ControlWebServiceContext();
                    service.manifest = context;

                    // File mode. The given path is tried in three places, each checked by
                    // IsPathInsideFolder against tempDir: relative to temp, relative to work, and
                    // as given. Each later match overwrites the earlier one, so the path as given
                    // wins over work, and work wins over temp.
                    if (!string.IsNullOrEmpty(currentPath))
                    {
                        string tempPath = Path.Combine(tempDir, currentPath);
                        string workPath = Path.Combine(workDir, currentPath);

                        if (IsPathInsideFolder(tempDir, tempPath) && File.Exists(tempPath))
                        {
                            archiveFile = tempPath;
                        }
                        if (IsPathInsideFolder(tempDir, workPath) && File.Exists(workPath))
                        {
                            archiveFile = workPath;
                        }
                        if (IsPathInsideFolder(tempDir, currentPath) && File.Exists(currentPath))
                        {
                            archiveFile = currentPath;
                        }

                        if (string.IsNullOrEmpty(archiveFile))
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1011;
                            result["errormsg"] = "archive not found";
                            return result;
                        }

                        // An update from a file also needs the installFromFile privilege, on top
                        // of updateModule. It is checked only after the archive has been found.
                        if (context.userid != Guid.Empty)
                        {
                            var checkData = new Hashtable();
                            checkData["userid"] = context.userid;
                            checkData["userlogin"] = userLogin;
                            checkData["privilege"] = "wo_general.installFromFile";
                            var checkResult = CheckRolePrivilege(checkData);
                            if (!Utils.IsNullBool(checkResult["result"], false))
                            {
                                result["result"] = 0;
                                result["error"] = 1106;
                                result["errormsg"] = "check privilege error";
                                return result;
                            }
                            if (!Utils.IsNullBool(checkResult["privilegeprovided"], false))
                            {
                                result["result"] = 0;
                                result["error"] = 1014;
                                result["errormsg"] = "installFromFile privilege not provided";
                                return result;
                            }
                        }
                        
                    }
                    else
                    {
                        // Store mode. The installed module's record is loaded into cModule, whose
                        // version is compared with the store's version below. A failed query gives
                        // 1118, and a module with no record gives 1004.
                        var ecdmr = internal_GetModuleDB(context.moduleid, out cModule);
                        if (ecdmr == EDbModuleExistsResult.ErrorQuery)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1118;
                            result["errormsg"] = "db error";
                            return result;
                        }
                        if (ecdmr == EDbModuleExistsResult.NotExists)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1004;
                            result["errormsg"] = "module is not installed";
                            return result;
                        }

                        // Builds the package query. For example, module "crm", appVersion "2.1"
                        // and channel "stable" give
                        // "api/v1/modules/crm?filter=suitablePackages&appVersion=2.1&channel=stable",
                        // followed by the cached version (passed through Crypt.FromUrlEncodeUTF8)
                        // and the serial. The domain is trimmed of trailing slashes and then gets
                        // exactly one slash.
                        string baseUrl = m_ServiceDomain.TrimEnd('/') + "/";
                        var requestContent = string.Format("api/v1/modules/{0}?filter=suitablePackages&appVersion={1}", context.moduleid, appVersion);
                        requestContent += string.Format("&channel={0}", channel);
                        requestContent += string.Format("&lanvariaVersion={0}&lanvariaSerial={1}", lanvaria.Objects.Crypt.FromUrlEncodeUTF8(m_LanvariaVersion), m_LanvariaRegSerial);
                        var fullPath = baseUrl + requestContent;

                        WaitObject waitObject = null;                       
                        // The metadata request passes 20000 to internal_MakeWebRequest, and the
                        // archive download later passes 60000. Results not listed in the switch
                        // below fall through to the checks on waitObject.
                        var wrr = internal_MakeWebRequest(fullPath, 20000, Encoding.UTF8, out waitObject);
                        
                        switch (wrr)
                        {
                            case EWebResult.TimeoutEvent:
                                result["result"] = 0;
                                result["error"] = (uint)1022;
                                result["errormsg"] = "http timeout wait response";
                                return result;
                            case EWebResult.HttpUndefined:
                                result["result"] = 0;
                                result["error"] = (uint)1023;
                                result["errormsg"] = "http request error detecting module";
                                return result;
                            case EWebResult.HttpTimeout:
                                result["result"] = 0;
                                result["error"] = (uint)1024;
                                result["errormsg"] = "http timeout detecting module";
                                return result;
                            case EWebResult.HttpError:
                                result["result"] = 0;
                                result["error"] = (uint)1023;
                                result["errormsg"] = string.Format("http response error detecting module: {0}", waitObject.ResponseErrorCode);
                                return result;
                            default:
                                break;
                        }
                        // Even after a non-error result, a missing wait object or an empty body
                        // stops the update. An empty body is read as "no suitable package" (1025).
                        if (waitObject == null)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1022;
                            result["errormsg"] = "web request function error";
                            return result;
                        }
                        if (string.IsNullOrWhiteSpace(waitObject.ResponseContent))
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1025;
                            result["errormsg"] = "appropriate module not found";
                            return result;
                        }
                        // A JSON parse exception gives 1026. JSON that parses but is not an object
                        // (for example an array) gives 1027. The two cases are told apart by their
                        // codes.
                        Hashtable contentObject = null;
                        try
                        {
                            var parsedData = ParserJSON.Parse(waitObject.ResponseContent);
                            contentObject = parsedData as Hashtable;
                        }
                        catch (Exception)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1026;
                            result["errormsg"] = "invalid response content";
                            return result;
                        }
                        if (contentObject == null)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1027;
                            result["errormsg"] = "invalid response content";
                            return result;
                        }

                        // The store object must carry link and version. md5 is optional, and the
                        // hash check below is skipped when it is absent. The archive file name is
                        // taken from the last segment of the link, so ".../files/crm-1.3.0.zip" is
                        // saved as crm-1.3.0.zip.
                        var link = Utils.IsNullString(contentObject["link"], "");
                        var version = Utils.IsNullString(contentObject["version"], "");
                        var contentHash = Utils.IsNullString(contentObject["md5"], "");
                        if ((string.IsNullOrWhiteSpace(link)) || (string.IsNullOrWhiteSpace(version)))
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1028;
                            result["errormsg"] = "invalid module metadata";
                            return result;
                        }
                        var splitLink = link.Split('/');
                        var fileName = splitLink[splitLink.Length - 1];

                        // A plain string match catches an identical version before any parsing.
                        // The semantic comparison then rejects an equal version (0) or a higher
                        // installed one (1). Any other result lets the update continue, and a
                        // version string that fails to parse gives 1036.
                        if (cModule.version == version)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1008;
                            result["errormsg"] = "version already installed";
                            return result;
                        }

                        try
                        {
                            var svCurrent = new SemanticVersion(cModule.version);
                            var svInstalled = new SemanticVersion(version);
                            var sverr = svCurrent.CompareTo(svInstalled);
                            switch (sverr)
                            {
                                case 0:
                                    result["result"] = 0;
                                    result["error"] = (uint)1008;
                                    result["errormsg"] = "version already installed";
                                    return result;
                                case 1:
                                    result["result"] = 0;
                                    result["error"] = (uint)1009;
                                    result["errormsg"] = "installed version is higher than official";
                                    return result;
                            }
                        }
                        catch
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1036;
                            result["errormsg"] = "invalid version";
                            return result;
                        }

                        // The downloaded archive is written inside the per-call temp folder, so
                        // the inner finally removes it along with the unpacked files.
                        archiveFile = Path.Combine(modulesDirTemp, fileName);
                        try
                        {
                            Directory.CreateDirectory(modulesDirTemp);
                        }
                        catch (Exception excp)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1012;
                            result["errormsg"] = string.Format("file access error: {0}", excp.Message);
                            return result;
                        }

                        // The link is resolved against the store base without a leading slash.
                        // "?x=1" is added only when the link has no query string, so the
                        // "&"-prefixed version and serial parameters always follow a "?". Example:
                        // "/files/crm.zip" becomes "files/crm.zip?x=1&...".
                        fullPath = baseUrl + link.TrimStart('/');

                        if (fullPath.IndexOf("?") < 0)
                        {
                            fullPath += "?x=1";
                        }
                        fullPath += string.Format("&lanvariaVersion={0}&lanvariaSerial={1}", lanvaria.Objects.Crypt.FromUrlEncodeUTF8(m_LanvariaVersion), m_LanvariaRegSerial);

                        waitObject = null;
                        wrr = internal_MakeWebRequest(fullPath, 60000, Encoding.Default, out waitObject);

                        switch (wrr)
                        {
                            case EWebResult.TimeoutEvent:
                                result["result"] = 0;
                                result["error"] = (uint)1022;
                                result["errormsg"] = "http timeout wait response";
                                return result;
                            case EWebResult.HttpUndefined:
                                result["result"] = 0;
                                result["error"] = (uint)1023;
                                result["errormsg"] = "http request error downloading module";
                                return result;
                            case EWebResult.HttpTimeout:
                                result["result"] = 0;
                                result["error"] = (uint)1024;
                                result["errormsg"] = "http timeout downloading module";
                                return result;
                            case EWebResult.HttpError:
                                result["result"] = 0;
                                result["error"] = (uint)1023;
                                result["errormsg"] = string.Format("http response error downloading module: {0}", waitObject.ResponseErrorCode);
                                return result;
                            default:
                                break;
                        }
                        if (waitObject == null)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1022;
                            result["errormsg"] = "web request function error";
                            return result;
                        }
                        if (string.IsNullOrWhiteSpace(waitObject.ResponseContent))
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1025;
                            result["errormsg"] = "download response error";
                            return result;
                        }

                        var tempData = Encoding.Default.GetBytes(waitObject.ResponseContent);
                        // When the store gave an md5, it is compared with the MD5 of the bytes,
                        // ignoring case. A mismatch gives 1033 and nothing is written.
                        if (!string.IsNullOrEmpty(contentHash))
                        {
                            var tempMD5 = Crypt.GetMD5(tempData);
                            if (!contentHash.ToUpper().Equals(tempMD5.ToUpper()))
                            {
                                result["result"] = 0;
                                result["error"] = 1033;
                                result["errormsg"] = "invalid content hashcode";
                                return result;
                            }
                        }

                        try
                        {
                            FileOperator.WriteBinaryFile(archiveFile, tempData);
                        }
                        catch (Exception excp)
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1012;
                            result["errormsg"] = string.Format("file access error: {0}", excp.Message);
                            return result;
                        }
                    }
                    
                    // Both modes meet here. The archive, whether uploaded or downloaded, is
                    // unzipped into the Files subfolder of the per-call temp folder. Any unzip
                    // exception is reported as 1013.
                    var unpackedPath = Path.Combine(modulesDirTemp, "Files");
                    try
                    {
                        ZipLib.UnZip(archiveFile, unpackedPath);
                    }
                    catch
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1013;
                        result["errormsg"] = "invalid zip format";
                        return result;
                    }

                    // manifest.json must sit at the root of the unpacked archive. It is read as
                    // UTF-8 and must parse to a JSON object. Missing gives 1029, and unparsable or
                    // non-object gives 1031. The raw text is kept, because it is stored whole in
                    // the module record.
                    var manifestFile = Path.Combine(unpackedPath, "manifest.json");
                    if (!File.Exists(manifestFile))
                    {
                        result["result"] = 0;
                        result["error"] = 1029;
                        result["errormsg"] = "manifest not found";
                        return result;
                    }

                    var manifestContent = FileOperator.ReadTextFileUTF8(manifestFile);
                    Hashtable manifestData = null;
                    try
                    {
                        var parsedData = ParserJSON.Parse(manifestContent);
                        manifestData = parsedData as Hashtable;
                    }
                    catch
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1031;
                        result["errormsg"] = "invalid manifest content";
                        return result;
                    }
                    if (manifestData == null)
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1031;
                        result["errormsg"] = "invalid manifest content";
                        return result;
                    }

                    var moduleCode = Utils.IsNullString(manifestData["id"], "");
                    // In file mode the module id comes from the manifest's id. From here on,
                    // context.moduleid names the module for every folder, database name and stored
                    // procedure.
                    if (string.IsNullOrWhiteSpace(context.moduleid))  //frm upload from file
                    {
                        context.moduleid = moduleCode;
                    }
                    // The caption may be a plain string or a per-language object resolved by
                    // GetLangValue. If neither yields text, the id is used with its first letter
                    // upper-cased, so "crm" becomes "Crm". An empty id stays empty.
                    var displayName = Utils.IsNullStringStrict(manifestData["caption"], "");
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = GetLangValue(manifestData["caption"] as Hashtable);
                    }
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = (moduleCode.Length > 0) ? moduleCode.Substring(0, 1).ToUpper() + moduleCode.Remove(0, 1) : moduleCode;
                    }

                    // languages, scripts and styles may each be given as a JSON array or as a
                    // single string. A single non-blank string becomes a one-item list, and
                    // anything else becomes an empty list.
                    ArrayList languages = manifestData["languages"] as ArrayList;
                    if (languages == null)
                    {
                        languages = new ArrayList();
                        var frmIndexFile = Utils.IsNullString(manifestData["languages"], "");
                        if (!string.IsNullOrWhiteSpace(frmIndexFile))
                        {
                            languages.Add(frmIndexFile);
                        }
                    }


                    var moduleVersion = Utils.IsNullString(manifestData["version"], "");
                    var appVersionNeed = Utils.IsNullString(manifestData["appVersion"], "");

                    ArrayList scripts = manifestData["scripts"] as ArrayList;
                    if (scripts == null)
                    {
                        scripts = new ArrayList();
                        var frmIndexFile = Utils.IsNullString(manifestData["scripts"], "");
                        if (!string.IsNullOrWhiteSpace(frmIndexFile))
                        {
                            scripts.Add(frmIndexFile);
                        }
                    }

                    ArrayList styles = manifestData["styles"] as ArrayList;
                    if (styles == null)
                    {
                        styles = new ArrayList();
                        var frmIndexFile = Utils.IsNullString(manifestData["styles"], "");
                        if (!string.IsNullOrWhiteSpace(frmIndexFile))
                        {
                            styles.Add(frmIndexFile);
                        }
                    }

                    var wwwRootDir = Utils.IsNullString(manifestData["wwwDir"], "");
                    var sqlDir = Utils.IsNullString(manifestData["sqlDir"], "");
                    
                    // Missing objectPrivileges, privileges or roles sections are replaced by empty
                    // collections. This lets the later loops run without null checks and simply do
                    // nothing.
                    Hashtable objectPrivileges = manifestData["objectPrivileges"] as Hashtable;
                    if (objectPrivileges == null)
                    {
                        objectPrivileges = new Hashtable();
                    }
                    ArrayList privileges = manifestData["privileges"] as ArrayList;
                    if (privileges == null)
                    {
                        privileges = new ArrayList();
                    }
                    ArrayList roles = manifestData["roles"] as ArrayList;
                    if (roles == null)
                    {
                        roles = new ArrayList();
                    }

                    // This is the busy-flag step for file mode, now that the manifest has supplied
                    // the id. If the flag was already taken before the download, taskLock is true
                    // and this block is skipped.
                    if (!taskLock && !string.IsNullOrEmpty(context.moduleid))
                    {
                        lock (m_ModuleBusyFlags.SyncRoot)
                        {
                            bool moduleIsLocked = Utils.IsNullBool(m_ModuleBusyFlags[context.moduleid], false);
                            if (moduleIsLocked)
                            {
                                result["result"] = 0;
                                result["error"] = 1037;
                                result["errormsg"] = "module is currently under operation";
                                return result;
                            }
                            m_ModuleBusyFlags[context.moduleid] = true;
                            taskLock = true;
                        }
                    }


                    // The module record is read again here, so file mode also requires an
                    // installed module, and both modes compare against the manifest's own version.
                    // Store mode has already compared against the store's version.
                    var emdr = internal_GetModuleDB(context.moduleid, out cModule);
                    if (emdr == EDbModuleExistsResult.ErrorQuery)
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1118;
                        result["errormsg"] = "db error";
                        return result;
                    }
                    if (emdr == EDbModuleExistsResult.NotExists)
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1004;
                        result["errormsg"] = "module is not installed";
                        return result;
                    }

                    // The manifest version is checked the same way as the store version: an equal
                    // string, or a semantic comparison giving 0 or 1, stops the update. An
                    // unparsable version gives 1036.
                    if (cModule.version == moduleVersion)
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1008;
                        result["errormsg"] = "version already installed";
                        return result;
                    }

                    try
                    {
                        var svCurrent = new SemanticVersion(cModule.version);
                        var svInstalled = new SemanticVersion(moduleVersion);
                        var sverr = svCurrent.CompareTo(svInstalled);

                        switch (sverr)
                        {
                            case 0:
                                result["result"] = 0;
                                result["error"] = (uint)1008;
                                result["errormsg"] = "version already installed";
                                return result;
                            case 1:
                                result["result"] = 0;
                                result["error"] = (uint)1009;
                                result["errormsg"] = "installed version is higher than official";
                                return result;
                        }
                    }
                    catch
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1036;
                        result["errormsg"] = "invalid version";
                        return result;
                    }
                    // The manifest must name a web folder inside the archive. Its contents are
                    // copied into www\Modules\{moduleid}, and the target folder is created if
                    // needed. If the named folder does not exist in the archive, nothing is copied
                    // and the update continues.
                    if (string.IsNullOrWhiteSpace(wwwRootDir))
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1031;
                        result["errormsg"] = "wwwdir not found";
                        return result;
                    }
                    var frmUnpackedPath = Path.Combine(unpackedPath, wwwRootDir);
                    modulesDir = Path.Combine(wwwRoot, string.Format(@"Modules\{0}", context.moduleid));
                    try
                    {
                        if (!Directory.Exists(modulesDir))
                        {
                            Directory.CreateDirectory(modulesDir);
                        }
                        if (Directory.Exists(frmUnpackedPath))
                        {
                            FileOperator.DirectoryCopy(frmUnpackedPath, modulesDir);
                        }
                    }
                    catch (Exception excp)
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1012;
                        result["errormsg"] = string.Format("file access error: {0}", excp.Message);
                        return result;
                    }

                    // Clears the module's script folder under Temp\Scripts next to the executing
                    // assembly. Characters ? \ * : and . in the module code become underscores, so
                    // "my.mod:1" becomes "my_mod_1". Delete errors are ignored, so a locked folder
                    // does not stop the update.
                    var executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var safeCode = cModule.code.Replace("?", "_").Replace("\\", "_").Replace("*", "_").Replace(":", "_").Replace(".", "_");
                    var scriptDir = Path.Combine(executablePath, "Temp", "Scripts", safeCode);
                    try
                    {
                        if (Directory.Exists(scriptDir))
                        {
                            FileOperator.DirectoryDelete(scriptDir);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    if (string.IsNullOrWhiteSpace(m_ServerLangCode))
                    {
                        m_ServerLangCode = QueryToServer.GetCurrentLang();
                    }
                    // The database name, login and password start as the module's stored values.
                    // If the module has no database yet and the package brings SQL files, they are
                    // replaced by newly generated values. dbLastChangedFile holds the name of the
                    // last script already applied.
                    var output = "";
                    dbName = cModule.dbname;
                    dbUserLogin = cModule.dbuserlogin;
                    dbUserPassword = cModule.dbuserpass;
                    string dbLastChangedFile = cModule.dblastupdatefile;

                    bool needToClearDbTemp = false;

                    // When sqlDir is blank, Path.Combine returns the Files folder itself, but the
                    // block is skipped, so no scripts run. A named sqlDir that does not exist
                    // gives 1032. Only *.sql files directly inside it are used.
                    var sqlDirInner = Path.Combine(unpackedPath, sqlDir);
                    if (!string.IsNullOrWhiteSpace(sqlDir))
                    {
                        if (!Directory.Exists(sqlDirInner))
                        {
                            result["result"] = 0;
                            result["error"] = (uint)1032;
                            result["errormsg"] = "sqldir not found";
                            return result;
                        }

                        var sqlFiles = Directory.GetFiles(sqlDirInner, "*.sql");
                        if (sqlFiles.Length > 0)
                        {
                            // A module without a database gets names derived from its id in lower
                            // case, for example "WO_Module_crm" and "WO_ModuleUser_crm". The
                            // password is a generated strong password plus "-Aa1-" and the first 4
                            // characters of a new GUID.
                            if (string.IsNullOrWhiteSpace(cModule.dbname))
                            {
                                dbName = string.Format("WO_Module_{0}", context.moduleid.ToLower());
                                dbUserLogin = string.Format("WO_ModuleUser_{0}", context.moduleid.ToLower());
                                dbUserPassword = Utils.GenerageStrongPassword() + "-Aa1-" + Guid.NewGuid().ToString().Substring(0, 4);
                            }

                            var dbConnectionString = QueryToServer.GetConfigurationValue("DBConnectionString");

                            bool resultIsOK = false;
                            StringBuilder sb = new StringBuilder();
                            // Rebuilds the server connection string for the module's own database
                            // and login. Database and Initial Catalog take dbName, the uid
                            // variants take the login, and the password variants take the
                            // password. Keys are matched case-insensitively on the part before
                            // "=", and other pairs are kept as they are. Any of the three that is
                            // absent is appended. For example, "Server=db1;Database=main" becomes
                            // "Server=db1;Database=WO_Module_crm;uid=WO_ModuleUser_crm;pwd=...".
                            var cs = dbConnectionString.Split(';');
                            bool hasDB = false;
                            bool hasUID = false;
                            bool hasPWD = false;
                            for (int i = 0; i < cs.Length; i++)
                            {
                                var temp = cs[i].Trim().Split('=');
                                switch (temp[0].Trim().ToLower())
                                {
                                    case "database":
                                    case "initial catalog":
                                        hasDB = true;
                                        sb.Append(string.Format("{0}={1};", temp[0].Trim(), dbName));
                                        continue;
                                    case "uid":
                                    case "userid":
                                    case "user id":
                                        hasUID = true;
                                        sb.Append(string.Format("{0}={1};", temp[0].Trim(), dbUserLogin));
                                        continue;
                                    case "pwd":
                                    case "password":
                                    case "pass":
                                    case "userpassword":
                                    case "userpwd":
                                        hasPWD = true;
                                        sb.Append(string.Format("{0}={1};", temp[0].Trim(), dbUserPassword));
                                        continue;
                                }
                                sb.Append(cs[i]);
                                sb.Append(";");
                            }
                            if (!hasDB)
                            {
                                sb.Append(string.Format("database={0};", dbName));
                            }
                            if (!hasUID)
                            {
                                sb.Append(string.Format("uid={0};", dbUserLogin));
                            }
                            if (!hasPWD)
                            {
                                sb.Append(string.Format("pwd={0};", dbUserPassword));
                            }
                            dbConnectionString = sb.ToString().TrimEnd(';');


                            // A new database is created only when the record has none. Any
                            // leftover database or login with these names is dropped first. The
                            // finally block drops them again if creation did not finish, including
                            // when an exception is thrown. On success it sets needToClearDbTemp,
                            // which makes the record save below store the new credentials.
                            if (string.IsNullOrWhiteSpace(cModule.dbname))
                            {
                                try
                                {
                                    var dmr = internal_DropModuleDB(context.moduleid, dbUserLogin, dbUserPassword, dbName, dbNameData, dbNameCC, dbNameSettings, false);
                                    if (!dmr)
                                    {
                                        result["result"] = 0;
                                        result["error"] = (uint)1101;
                                        result["errormsg"] = "db remove error";
                                        return result;
                                    }

                                    // The database file name gets a millisecond timestamp suffix,
                                    // for example WO_Module_crm_20240101120000123, so it does not
                                    // match the file of an earlier database with the same name.
                                    var dbFileName = string.Format("{0}_{1}", dbName, DateTime.Now.ToString("yyyyMMddHHmmssfff"));

                                    output = string.Format(@"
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
                                GetDbStr(dbUserLogin), GetDbStr(dbUserPassword), GetDbStr(dbName), GetDbStr(dbName), GetDbStr(dbFileName), dbNameData, dbNameCC, dbNameSettings, GetDbStr(context.moduleid));

                                    if (!QueryToServer.ExecDbProcSelf(output, out queryResult))
                                    {
                                        result["result"] = 0;
                                        result["error"] = 1102;
                                        result["errormsg"] = "db create error";
                                        return result;
                                    }
                                    resultIsOK = true;
                                }
                                finally
                                {
                                    if (!resultIsOK)
                                    {
                                        internal_DropModuleDB(context.moduleid, dbUserLogin, dbUserPassword, dbName, dbNameData, dbNameCC, dbNameSettings, false);
                                    }
                                    else
                                    {
                                        needToClearDbTemp = true;
                                    }
                                }
                            }

                            // Scripts run in sorted order. A file runs only if its name sorts
                            // after the stored last-applied name. For example, if the stored name
                            // is "003_x.sql" and the files are 001 to 004, only 004 runs. The name
                            // is recorded before the file runs, so an error message names the
                            // failing file, and it is only persisted if the whole update succeeds.
                            var sfal = new ArrayList();
                            sfal.AddRange(sqlFiles);
                            sfal.Sort();
                            for (int i = 0; i < sfal.Count; i++)
                            {
                                var sqlFile = (String)sfal[i];
                                var sqlFileInfo = Path.GetFileName(sqlFile);

                                if (dbLastChangedFile.CompareTo(sqlFileInfo) < 0)
                                {
                                    dbLastChangedFile = sqlFileInfo;

                                    var content = FileOperator.ReadTextFileUTF8(sqlFile);
                                    // Splits a script into batches at "GO" separators. An
                                    // occurrence of "GO" counts only when the text before it on
                                    // its line is blank, and the text after it up to the next line
                                    // break is blank too. Otherwise the search resumes one
                                    // character later. The match is case-sensitive. A "GO" on the
                                    // first line has no earlier line break and is always skipped.
                                    var regexCrlf = new System.Text.RegularExpressions.Regex(@"^\s*$");
                                    var sqlCommand = "";
                                    int startPos = 0;
                                    while (content.Length > 10)
                                    {
                                        var ppp = content.IndexOf("GO", startPos);
                                        if (ppp >= 0)
                                        {
                                            var endpos = content.IndexOf("\n", ppp + 2);
                                            int crlfpos = -1;
                                            int n = 0;
                                            // Finds the last "\n" before the "GO" by scanning
                                            // forward. crlfpos stays -1 if there is none. The text
                                            // between that line break and "GO" must match ^\s*$.
                                            while ((n >= 0) && (n < ppp))
                                            {
                                                n = content.IndexOf("\n", n + 1);
                                                if ((n < ppp) && (n >= 0))
                                                {
                                                    crlfpos = n;
                                                }
                                            }

                                            if (crlfpos < 0)
                                            {
                                                startPos = ppp + 1;
                                                continue;
                                            }

                                            var ps1 = content.Substring(crlfpos + 1, ppp - crlfpos - 1);
                                            if (!regexCrlf.IsMatch(ps1))
                                            {
                                                startPos = ppp + 1;
                                                continue;
                                            }

                                            if (endpos < 0)
                                            {
                                                endpos = content.Length;
                                            }

                                            var ps2 = content.Substring(ppp + 2, endpos - ppp - 2);
                                            if (!regexCrlf.IsMatch(ps2))
                                            {
                                                startPos = ppp + 1;
                                                continue;
                                            }

                                            // The batch is everything before the separator. The
                                            // content then starts just after "GO", so for "CREATE
                                            // TABLE t(x int)\r\nGO\r\nINSERT..." the batch ends at
                                            // "\r\n" and the content becomes "\r\nINSERT...". With
                                            // no separator left, the rest is one final batch. The
                                            // loop ends once 10 or fewer characters remain, so a
                                            // tail that short is not run.
                                            sqlCommand = content.Substring(0, ppp);
                                            content = content.Remove(0, ppp + 2);
                                        }
                                        else
                                        {
                                            sqlCommand = content;
                                            content = "";
                                        }


                                        // Bracketed default names of the main databases, and their
                                        // [$_...] token forms, are replaced with the configured
                                        // names, so scripts work whatever the databases are
                                        // called.
                                        if (sqlCommand.IndexOf("[lanvaria") >= 0)
                                        {
                                            if (sqlCommand.IndexOf("[lanvaria]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[lanvaria]", string.Format("[{0}]", dbNameData));
                                            }
                                            if (sqlCommand.IndexOf("[lanvaria_cc_temp]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[lanvaria_cc_temp]", string.Format("[{0}]", dbNameCC));
                                            }
                                            if (sqlCommand.IndexOf("[oktellsettings]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[oktellsettings]", string.Format("[{0}]", dbNameSettings));
                                            }
                                        }
                                        if (sqlCommand.IndexOf("[$_lanvaria") >= 0)
                                        {
                                            if (sqlCommand.IndexOf("[$_lanvaria]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[$_lanvaria]", string.Format("[{0}]", dbNameData));
                                            }
                                            if (sqlCommand.IndexOf("[$_oktellcc]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[$_oktellcc]", string.Format("[{0}]", dbNameCC));
                                            }
                                            if (sqlCommand.IndexOf("[$_oktellsettings]") >= 0)
                                            {
                                                sqlCommand = sqlCommand.Replace("[$_oktellsettings]", string.Format("[{0}]", dbNameSettings));
                                            }
                                        }

                                        // Each batch runs on the module's own connection string.
                                        // The first failing batch stops the update with 1103 and
                                        // the script name. Batches already run stay applied.
                                        if (!QueryToServer.ExecDbProcOther(dbConnectionString, sqlCommand, out queryResult))
                                        {
                                            result["result"] = 0;
                                            result["error"] = (uint)1103;
                                            result["errormsg"] = string.Format("db update error: '{0}'", dbLastChangedFile);

                                            return result;
                                        }
                                        startPos = 0;
                                    }
                                }
                            }

                            resultIsOK = true;
                        }


                    }

                    // Both forms save name, version, required application version, creator, last
                    // applied script and the raw manifest. Only after a new database was created
                    // does the save also pass the database name, login and password.
                    if (needToClearDbTemp)
                    {
                        output = string.Format(@"
exec dbo.WO_InstalledModules_Update 
    @modulecode='{0}', 
    @name='{1}', 
    @descr = '{2}',
    @ver = '{3}',
    @appver = '{4}',
    @creatorid = '{5}',
    @dblastupdatefile = '{6}',
    @manifest = '{7}',
    @dbname = '{8}',
    @dbuserlogin = '{9}',
    @dbuserpass = '{10}'
",
                            GetDbStr(context.moduleid), GetDbStr(displayName), GetDbStr(""), GetDbStr(moduleVersion), GetDbStr(appVersionNeed), context.userid,
                            GetDbStr(dbLastChangedFile), GetDbStr(manifestContent),
                            GetDbStr(dbName), GetDbStr(dbUserLogin), GetDbStr(dbUserPassword));
                    }
                    else
                    {
                        output = string.Format(@"
exec dbo.WO_InstalledModules_Update 
    @modulecode='{0}', 
    @name='{1}', 
    @descr = '{2}',
    @ver = '{3}',
    @appver = '{4}',
    @creatorid = '{5}',
    @dblastupdatefile = '{6}',
    @manifest = '{7}'
",
                            GetDbStr(context.moduleid), GetDbStr(displayName), GetDbStr(""), GetDbStr(moduleVersion), GetDbStr(appVersionNeed), context.userid,
                            GetDbStr(dbLastChangedFile), GetDbStr(manifestContent));
                    }
                    if (!QueryToServer.ExecDbProcSelf(output, out queryResult))
                    {
                        result["result"] = 0;
                        result["error"] = (uint)1107;
                        result["errormsg"] = "db save module error";
                        return result;
                    }

                    // Each key of objectPrivileges is an object type code, registered as
                    // "wo.{moduleid}.{code}". The AddUpdate procedure must return an int id in a
                    // first column named id. A second column, when present, is read as a flag that
                    // the policy was updated.
                    service.sqlbuild = new StringBuilder();
                    var ope = objectPrivileges.GetEnumerator();
                    while (ope.MoveNext())
                    {
                        var objType = (string)ope.Key;
                        var fullobjType = string.Format("wo.{0}.{1}", context.moduleid, objType);
                        var dataObjType = ope.Value as Hashtable;
                        var useProject = Utils.IsNullBool(dataObjType["inProject"], false);
                        var wholeprivileges = (dataObjType["privileges"] as IList) ?? new ArrayList();
                        var wholedefaults = (dataObjType["defaultPrivileges"] as IList) ?? new ArrayList();

                        output = string.Format(@"
exec WO_InstalledModules_ObjectTypes_AddUpdate 
    @modulecode = '{0}', 
    @objectcode = '{1}',
    @objectcodefull = '{2}',
    @useproject = {3}
", GetDbStr(context.moduleid), GetDbStr(objType), GetDbStr(fullobjType), useProject);
                        queryResult = null;
                        QueryToServer.ExecDbProcSelf(output, out queryResult);
                        if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "id") || 
                            (queryResult.Tables[0].Rows.Count == 0) || (queryResult.Tables[0].Rows[0].IsNull(0)) || (!(queryResult.Tables[0].Rows[0].ItemArray[0] is Int32)))
                        {
                            result["result"] = 0;
                            result["error"] = 1108;
                            result["errormsg"] = "db save policyobjecttype error";
                            return result;
                        }
                        var objTypeId = (int)queryResult.Tables[0].Rows[0].ItemArray[0];
                        var policyUpdated = false;
                        if (queryResult.Tables[0].Columns.Count > 1)
                        {
                            policyUpdated = Utils.IsNullBool(queryResult.Tables[0].Rows[0].ItemArray[1], false);
                        }
                        var dictCodeToPrivilege = new Hashtable();

                        // When the flag is set, the existing privileges of this object type are
                        // loaded by code. Privileges that are saved again under the same code then
                        // keep their id instead of getting a new GUID.
                        if (policyUpdated)
                        {
                            output = string.Format(@"
exec dbo.A_Policy_ObjectPrivileges_GetAll
    @objecttype = {0}    
", objTypeId);

                            queryResult = null;
                            QueryToServer.ExecDbProcSelf(output, out queryResult);
                            if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "id"))
                            {
                                result["result"] = 0;
                                result["error"] = 1110;
                                result["errormsg"] = string.Format("db error: privileges not found for objecttype {0}", objTypeId);
                                return result;
                            }
                            var wholeObjectPrivs = new List<CPolicyPrivilege>();
                            for (int p = 0; p < queryResult.Tables[0].Rows.Count; p++)
                            {
                                var privData = new CPolicyPrivilege();
                                wholeObjectPrivs.Add(privData);
                                for (int i = 0; i < queryResult.Tables[0].Columns.Count; i++)
                                {
                                    var value = queryResult.Tables[0].Rows[p][i];
                                    if (value is System.DBNull) { value = null; }

                                    switch (queryResult.Tables[0].Columns[i].Caption.ToLower())
                                    {
                                        case "id":
                                            privData.id = Utils.IsNullGuid(value, Guid.Empty);
                                            continue;
                                        case "objtype":
                                            continue;
                                        case "knot":
                                            privData.knot = Utils.IsNullString(value, "");
                                            continue;
                                        case "name":
                                            privData.name = Utils.IsNullString(value, "");
                                            continue;
                                        case "code":
                                            privData.code = Utils.IsNullString(value, "");
                                            continue;
                                        case "levelnesting":
                                            privData.levelNesting = Utils.IsNullInt(value, 0);
                                            continue;
                                        case "ispolicymodify":
                                            privData.isPolicyModify = Utils.IsNullBool(value, false);
                                            continue;
                                    }
                                }
                                dictCodeToPrivilege[privData.code] = privData;
                            }
                        }
                        

                        // One batch clears the object type's privileges and saves the manifest's
                        // list again. Each full code has the form "wo.{moduleid}.o.{code}", and
                        // each knot is "{objTypeId}.{position}", so with id 42 the first entry
                        // gets "42.1". The batch ends with a select of 1 in a column named result,
                        // which is checked as the success marker.
                        service.sqlbuild = new StringBuilder();
                        service.sqlbuild.Append(string.Format(@"
exec dbo.A_Policy_ObjectPrivileges_Clear
    @objecttype = {0}
", objTypeId));

                        for (int i = 0; i < wholeprivileges.Count; i++)
                        {
                            var d = wholeprivileges[i] as Hashtable;
                            var pp = new CPolicyPrivilege();
                            var code = Utils.IsNullString(d["code"], "");
                            pp.code = string.Format("wo.{0}.o.{1}", context.moduleid, code);
                            var pp_previous = dictCodeToPrivilege[pp.code] as CPolicyPrivilege;
                            if (pp_previous != null)
                            {
                                pp.id = pp_previous.id;
                            }
                            else
                            {
                                pp.id = Guid.NewGuid();
                            }


                            pp.levelNesting = Utils.IsNullInt(d["level"], 0);
                            pp.isPolicyModify = Utils.IsNullBool(d["isGeneralModify"], false);
                            pp.knot = string.Format("{0}.{1}", objTypeId, i + 1);
                            pp.name = Utils.IsNullStringStrict(d["name"], "");
                            if (string.IsNullOrEmpty(pp.name))
                            {
                                pp.name = GetLangValue(d["name"] as Hashtable);
                            }

                            service.sqlbuild.Append(string.Format(@"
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
", pp.id, objTypeId, GetDbStr(pp.knot), GetDbStr(pp.name), GetDbStr(code), GetDbStr(pp.code), pp.levelNesting, 0, pp.isPolicyModify, GetDbStr(context.moduleid)));
                        }
                        service.sqlbuild.Append(@"
Select cast(1 as bit) as result ");

                        queryResult = null;
                        QueryToServer.ExecDbProcSelf(service.sqlbuild.ToString(), out queryResult);
                        if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "result") ||
                            (queryResult.Tables[0].Rows.Count == 0) || (queryResult.Tables[0].Rows[0].IsNull(0)) || (!Utils.IsNullBool(queryResult.Tables[0].Rows[0].ItemArray[0], false)))
                        {
                            result["result"] = 0;
                            result["error"] = 1109;
                            result["errormsg"] = "db save objtype privileges error";
                            return result;
                        }

                        service.sqlbuild = new StringBuilder();
                        // Default privileges without a subject object are skipped. A missing
                        // privilegeCode, or a subject id or eid equal to Guid.Empty, is sent as
                        // SQL NULL rather than as a quoted value. Even an empty batch still runs
                        // the final select, so the check passes.
                        for (int i = 0; i < wholedefaults.Count; i++)
                        {
                            var d = wholedefaults[i] as Hashtable;
                            var privilegecode = Utils.IsNullString(d["privilegeCode"], "");
                            var fullPrivilegeCode = "";
                            if (!string.IsNullOrEmpty(privilegecode))
                            {
                                fullPrivilegeCode = string.Format("wo.{0}.o.{1}", context.moduleid, privilegecode);
                            }
                            var subject = d["subject"] as Hashtable;
                            if (subject != null)
                            {
                                var subjtype = Utils.IsNullInt(subject["type"], -1);
                                var id = Utils.IsNullGuid(subject["id"], Guid.Empty);
                                var eid = Utils.IsNullGuid(subject["eid"], Guid.Empty);

                                service.sqlbuild.Append(string.Format(@"
exec dbo.WO_Policy_ObjectPrivileges_DefaultSave
	@modulecode = '{0}',
	@objtype = {1},
    @privilegecode = {2},
	@subjtype = {3},
	@subjid = {4},
	@subjeid = {5}	
",
GetDbStr(context.moduleid), objTypeId,
string.IsNullOrEmpty(fullPrivilegeCode) ? "NULL" : string.Format("'{0}'", GetDbStr(fullPrivilegeCode)), subjtype,
id == Guid.Empty ? "NULL" : string.Format("'{0}'", id),
eid == Guid.Empty ? "NULL" : string.Format("'{0}'", eid)));
                            }
                        }
                        service.sqlbuild.Append("Select cast(1 as bit) as result");

                        queryResult = null;
                        QueryToServer.ExecDbProcSelf(service.sqlbuild.ToString(), out queryResult);
                        if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "result") ||
                            (queryResult.Tables[0].Rows.Count == 0) || (queryResult.Tables[0].Rows[0].IsNull(0)) || (!Utils.IsNullBool(queryResult.Tables[0].Rows[0].ItemArray[0], false)))
                        {
                            result["result"] = 0;
                            result["error"] = 1111;
                            result["errormsg"] = "db save objtype default privileges error";
                            return result;
                        }
                    }

                    // Gets the module's base knot, which must come back in a column named knot.
                    // Every role right created below is numbered under it.
                    output = string.Format(@"
exec dbo.WO_UserRoles_GetModuleKnotLevel
    @modulecode='{0}'
", GetDbStr(context.moduleid));
                    queryResult = null;
                    QueryToServer.ExecDbProcSelf(output, out queryResult);
                    if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "knot") ||
                        (queryResult.Tables[0].Rows.Count == 0) || (queryResult.Tables[0].Rows[0].IsNull(0)))
                    {
                        result["result"] = 0;
                        result["error"] = 1113;
                        result["errormsg"] = "db get module role privilege knot error";
                        return result;
                    }
                    service.moduleknot = Utils.IsNullString(queryResult.Tables[0].Rows[0][0], "");

                    // Five fixed role ids are handed to the context as its basics list, and the
                    // first is also kept in IDBasicAdmin. storeSubRights is bound to the context's
                    // StoreSubRights and called once for each right, with the right's id and its
                    // roles list from the manifest.
                    service.IDBasicAdmin = new Guid("13bc6e7b-f469-4C52-85Fd-3a2ff287f799");
                    var idROAdmin = new Guid("d81083b1-38f4-432a-8418-647db34bd373");
                    var idModuleSecurityAdmin = new Guid("9e934da7-e7b5-46ad-ab3e-7b05e70d6c18");
                    var idModuleConfigAdmin = new Guid("f886ed10-c8af-4ca4-b473-9645e677f2fa");
                    var idModuleSecurityROAdmin = new Guid("f1a9af5e-47ac-4840-86bb-ca0add18ceb0");
                    service.basics = new List<Guid>()
{
    service.IDBasicAdmin,
    idROAdmin,
    idModuleSecurityAdmin,
    idModuleConfigAdmin,
    idModuleSecurityROAdmin
};
                    Action<Guid, IList> storeSubRights = service.StoreSubRights;

                    // Existing sub-rights are loaded and mapped from full code to id before they
                    // are cleared. Rights that are created again under the same
                    // "wo.{moduleid}.r.{code}" then keep their ids.
                    output = string.Format(@"
exec WO_UserRoles_GetModuleSubRights
    @modulecode='{0}'
", GetDbStr(context.moduleid));
                    queryResult = null;
                    QueryToServer.ExecDbProcSelf(output, out queryResult);
                    if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns.Count < 3) ||
                        (queryResult.Tables[0].Columns[0].Caption.ToLower() != "id") || (queryResult.Tables[0].Columns[2].Caption.ToLower() != "code"))
                    {
                        result["result"] = 0;
                        result["error"] = 1115;
                        result["errormsg"] = "db get module role privilege knot error";
                        return result;
                    }

                    var dictCodeToPrivilegeIdx = new Hashtable();
                    for (int i = 0; i < queryResult.Tables[0].Rows.Count; i++)
                    {
                        Guid rowid = Guid.Empty;
                        string rowcode = "";
                        for (int j = 0; j < queryResult.Tables[0].Columns.Count; j++)
                        {
                            var value = queryResult.Tables[0].Rows[i][j];
                            if (value is System.DBNull) { value = null; }

                            switch (queryResult.Tables[0].Columns[j].Caption.ToLower())
                            {
                                case "id":
                                    rowid = Utils.IsNullGuid(value, Guid.Empty);
                                    continue;
                                case "code":
                                    rowcode = Utils.IsNullString(value, "");
                                    continue;
                                default:
                                    continue;
                            }
                        }
                        dictCodeToPrivilegeIdx[rowcode] = rowid;
                    }
                    output = string.Format(@"
exec WO_UserRoles_ClearModuleSubRights
    @modulecode='{0}'
", GetDbStr(context.moduleid));
                    queryResult = null;
                    QueryToServer.ExecDbProcSelf(output, out queryResult);
                    if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns.Count == 0) ||
                        (queryResult.Tables[0].Columns[0].Caption.ToLower() != "result"))
                    {
                        result["result"] = 0;
                        result["error"] = 1116;
                        result["errormsg"] = "db get module role privilege knot error";
                        return result;
                    }

                    service.sqlbuild = new StringBuilder();

                    var dictKnotLevel = new Hashtable();
                    dictKnotLevel[""] = service.moduleknot;
                    var dictKnotLevelUsed = new Hashtable();
                    dictKnotLevelUsed[service.moduleknot] = 0;
                    
                    for (int i = 0; i < privileges.Count; i++)
                    {
                        var d = privileges[i] as Hashtable;
                        var code = Utils.IsNullString(d["code"], "");
                        var fullcode = string.Format("wo.{0}.r.{1}", context.moduleid, code);
                        var subid = Utils.IsNullGuid(dictCodeToPrivilegeIdx[fullcode], Guid.Empty);
                        if (subid == Guid.Empty)
                        {
                            subid = Guid.NewGuid();
                        }
                        var displayname = Utils.IsNullStringStrict(d["name"], "");
                        if (string.IsNullOrEmpty(displayname))
                        {
                            displayname = GetLangValue(d["name"] as Hashtable);
                        }

                        var codeParts = code.Split('.');
                        var parentBuild = new StringBuilder();
                        for (int j = 0; j < codeParts.Length - 1; j++)
                        {
                            if (j > 0) { parentBuild.Append('.'); };
                            parentBuild.Append(codeParts[j]);
                        }
                        // dictKnotLevelUsed counts the children already given under each knot.
                        // Each new right takes the next number and starts its own count at 0.
                        var parentKnot = dictKnotLevel[parentBuild.ToString()] as string;
                        var curIdx = Utils.IsNullInt(dictKnotLevelUsed[parentKnot], 0) + 1;
                        dictKnotLevelUsed[parentKnot] = curIdx;
                        var pKnot = string.Format("{0}.{1}", parentKnot, curIdx);

                        dictKnotLevel[code] = pKnot;
                        dictKnotLevelUsed[pKnot] = 0;

                        service.sqlbuild.Append(string.Format(@"
exec dbo.WO_UserRoles_AddRight
        @idright = '{0}',
        @knot = '{1}',
        @name = '{2}',
        @basiccode = '{3}',
        @fullcode = '{4}',
        @modulecode = '{5}'
", subid, GetDbStr(pKnot), GetDbStr(displayname), GetDbStr(code), GetDbStr(fullcode), GetDbStr(context.moduleid)));
                        var iter = d["roles"] as IList;
                        storeSubRights(subid, iter);                        
                    }

                    // All AddRight calls, plus whatever the sub-rights step added, run as one
                    // batch. The final select of 1 in the result column is the success marker, and
                    // anything else gives 1114.
                    service.sqlbuild.Append("Select cast(1 as bit) as result");

                    queryResult = null;
                    QueryToServer.ExecDbProcSelf(service.sqlbuild.ToString(), out queryResult);
                    if ((queryResult == null) || (queryResult.Tables.Count == 0) || (queryResult.Tables[0].Columns[0].Caption.ToLower() != "result") ||
                        (queryResult.Tables[0].Rows.Count == 0) || (queryResult.Tables[0].Rows[0].IsNull(0)) || (!Utils.IsNullBool(queryResult.Tables[0].Rows[0].ItemArray[0], false)))
                    {
                        result["result"] = 0;
                        result["error"] = 1114;
                        result["errormsg"] = "db save role privileges error";
                        return result;
                    }

                    // The module's dynamic methods are saved from the manifest and unpacked files,
                    // and the server is told to reload. This happens only after every database
                    // step has succeeded.
                    DynMethodService.SaveFromModuleManifest(context.moduleid, manifestData, unpackedPath);

                    QueryToServer.ReloadPBXSS();
                }
                finally
                {
                    // The per-call temp folder, holding any downloaded archive and the unpacked
                    // files, is deleted on success and on every failure. An uploaded archive found
                    // in the temp or work folders is not inside it and stays where it is.
                    FileOperator.DirectoryDelete(modulesDirTemp);
                }

            }
            finally
            {
                // The busy flag is released and the counter lowered under the same locks used to
                // set them. Each only happens if this call actually took it, as recorded in
                // taskLock and appLock.
                if (taskLock)
                {
                    lock (m_ModuleBusyFlags.SyncRoot)
                    {
                        m_ModuleBusyFlags[context.moduleid] = false;
                    }
                }
                if (appLock)
                {
                    lock (m_Lock)
                    {
                        Interlocked.Decrement(ref m_UpdateModuleCounter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reports whether filePath lies under baseDir. Both paths are made absolute, and the base
        /// gets exactly one trailing backslash, so "C:\temp2\a.zip" does not count as inside
        /// "C:\temp". The comparison ignores case. Empty input, or a path that GetFullPath rejects,
        /// returns false.
        /// </summary>
        private static bool IsFileInsideFolder(string filePath, string baseDir)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(baseDir))
            {
                return false;
            }
            try
            {
                var fullBase = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + "\\";
                var fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
