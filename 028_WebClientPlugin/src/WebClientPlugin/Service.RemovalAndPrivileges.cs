/*
 * Removes installed modules and answers privilege queries for the plugin service. Each public
 * method takes a request Hashtable and returns one holding "result", "error" and "errormsg", plus
 * any payload. RemoveModule checks the caller's privilege through CheckRolePrivilege, marks the
 * module busy and raises the module-update counter, then drops its database, deletes its files and
 * removes its record. The privilege queries build stored-procedure scripts, run them through
 * QueryToServer.ExecDbProcSelf, check the first column's caption and map rows to hashtables or
 * strings. m_LanvariaVersion and m_LanvariaRegSerial are shared static fields, filled from the
 * server only while they are still empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Web;
using VBSpace = Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Data;
using System.Linq;
using lanvaria.Objects;
namespace WebClientPlugin {
	partial class Service {
		/// <summary>
		/// Returns "result" 1 on success; every early exit sets "result" to 0 with a numeric
		/// "error" code and a short message instead.
		/// </summary>
		public static Hashtable RemoveModule(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			// A missing, null or whitespace-only moduleid is rejected with 1001 before any server
			// or database call is made.
			string modid = Utils.IsNullString( data["moduleid"], "" );
			if( modid.Trim().Length == 0 ){
				resData["result"] = 0;
				resData["error"] = 1001;
				resData["errormsg"] = "invalid parameters";
				return resData;
			}
			Guid userid = Utils.IsNullGuid( data["userid"], Guid.Empty );
			string userlogin = Utils.IsNullString( data["userlogin"], "" );
			// The version is fetched once and cached in the shared field; if the server returns
			// nothing the field stays empty, so the next call tries again.
			if( String.IsNullOrEmpty(m_LanvariaVersion) )
				m_LanvariaVersion = (string)Utils.IsNullString(QueryToServer.GetVersion(), "");
			Assembly asm = Assembly.GetExecutingAssembly();
			string pluginversion =  FileOperator.GetFileVersion( asm.Location );
			if( String.IsNullOrEmpty(m_LanvariaVersion) ){
				resData["result"] = 0;
				resData["error"] = 1002;
				resData["errormsg"] = "version error";
				return resData;
			}
			// The registration serial is cached the same way as the version, and an empty serial
			// stops the removal with 1039.
			if( String.IsNullOrEmpty(m_LanvariaRegSerial) )
				m_LanvariaRegSerial = (string)Utils.IsNullString(QueryToServer.GetSerial(), "");
			if( String.IsNullOrEmpty(m_LanvariaRegSerial) ){
				resData["result"] = 0;
				resData["error"] = 1039;
				resData["errormsg"] = "registration error";
				return resData;
			}
      
			// The privilege check runs only when a non-empty userid is supplied in the request.
			if( userid != Guid.Empty )
      {
        Hashtable checkPrivilegeData = new Hashtable();
        checkPrivilegeData["userid"] = userid;
        checkPrivilegeData["userlogin"] = userlogin;
        checkPrivilegeData["privilege"] = "wo_general.removeModule";
        // No moduleid is passed, so CheckRolePrivilege uses "wo_general.removeModule" unchanged. A
        // failed check gives 1106, and a check that succeeds but grants nothing gives 1014.
        Hashtable checkPrivilegeRes = CheckRolePrivilege( checkPrivilegeData );
        if( !Utils.IsNullBool(checkPrivilegeRes["result"], false) ){
          resData["result"] = 0;
          resData["error"] = 1106;
          resData["errormsg"] = "check privilege error";
          return resData;
        }
        if( !Utils.IsNullBool(checkPrivilegeRes["privilegeprovided"], false) ){
          resData["result"] = 0;
          resData["error"] = 1014;
          resData["errormsg"] = "removeModule privilege not provided";
          return resData;
        }
      }
			// These flags record what this call itself acquired, so the outer finally releases
			// only those. A call rejected with 1037 or 1038 therefore leaves the flag or counter
			// of the operation holding them untouched.
			bool busyFlagSet = false;
			bool updateCounterSet = false;
			try {
				if( !busyFlagSet && !String.IsNullOrEmpty(modid) ){
					bool writeLockTaken = false;
					try {
						// Passing lockTaken by ref lets the finally exit the monitor only if Enter
						// really acquired it.
						Monitor.Enter( m_ModuleBusyFlags.SyncRoot, ref writeLockTaken );
						bool currentBusyFlag = Utils.IsNullBool( m_ModuleBusyFlags[modid], false );
						// A set flag means another operation on this module is in progress;
						// returning here still runs the outer finally, but busyFlagSet is false
						// there.
						if( currentBusyFlag ){
							resData["result"] = 0;
							resData["error"] = 1037;
							resData["errormsg"] = "module is currently under operation";
							return resData;
						}else{
							m_ModuleBusyFlags[modid] = true;
							busyFlagSet = true;
						}
					} finally {
						if (writeLockTaken) 
							Monitor.Exit( m_ModuleBusyFlags.SyncRoot );
					}
				}
				// Checking m_UpdateAppCounter and incrementing m_UpdateModuleCounter under the
				// same m_Lock makes the test and the increment one step for all code that takes
				// m_Lock.
				bool lockTaken = false;
				try{
					Monitor.Enter( m_Lock, ref lockTaken );
					if( m_UpdateAppCounter > 0 ){
						resData["result"] = 0;
						resData["error"] = 1038;
						resData["errormsg"] = "application is currently under update operation";
						return resData;
					}
					Interlocked.Increment( ref m_UpdateModuleCounter );
					updateCounterSet = true;
				} finally {
					if( lockTaken )
						Monitor.Exit( m_Lock );
				}
				CModuleData moduleDbData = null;
				// Only ErrorQuery (1118) and NotExists (1004) abort; any other result continues
				// and uses moduleDbData.
				EDbModuleExistsResult getDbRes = internal_GetModuleDB( modid, out moduleDbData );
				switch( getDbRes ){
					case EDbModuleExistsResult.ErrorQuery:
						resData["result"] = 0;
						resData["error"] = 1118;
						resData["errormsg"] = "db error";
						return resData;
					case EDbModuleExistsResult.NotExists:
						resData["result"] = 0;
						resData["error"] = 1004;
						resData["errormsg"] = "module is not installed";
						return resData;
				}
				// Both the "temp" and "www" entries must be present and non-blank, or the call
				// fails with 1010.
				Hashtable webpaths = QueryToServer.GetPath();
				if( webpaths == null || webpaths.Count == 0 ){
					resData["result"] = 0;
					resData["error"] = 1010;
					resData["errormsg"] = "plugin query error";
					return resData;
				}
				string temppath = Utils.IsNullString( webpaths["temp"], "" );
				string wwwpath = Utils.IsNullString( webpaths["www"], "" );
				if( string.IsNullOrWhiteSpace(temppath) || string.IsNullOrWhiteSpace(wwwpath) ){
					resData["result"] = 0;
					resData["error"] = 1010;
					resData["errormsg"] = "plugin query error";
					return resData;
				}
				// Each database name falls back to its default when the configuration value comes
				// back null.
				string dbnameOne = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBName"), "lanvaria");
				string dbnameSettings = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameSettings"), "lanvaria_settings");
				string dbnameRT = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameCC"), "lanvaria_cc_temp");
				DataSet dbProcData = null;
				string script = "";
				// The module database is dropped only when the module record names one.
				if( !string.IsNullOrWhiteSpace(moduleDbData.dbname) ){
					bool dropRes = internal_DropModuleDB( modid, moduleDbData.dbuserlogin, moduleDbData.dbuserpass, moduleDbData.dbname,
						dbnameOne, dbnameRT, dbnameSettings, true );
				}
				string webwwwpath = Path.Combine( wwwpath, moduleDbData.wwwrelativepath );
				// A failure here returns 1012 with the exception text, after the module database
				// may already have been dropped.
				try {
					FileOperator.DirectoryDelete( webwwwpath );
				} catch( Exception e ) {
					resData["result"] = 0;
					resData["error"] = 1012;
					resData["errormsg"] = "file operation exception: " + e.Message;
					return resData;
				}
				string pluginpath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
				// Characters that cannot appear in one folder name are replaced, so the module
				// code becomes a single folder under Temp\Scripts; for example "my.mod" becomes
				// "my_mod".
				string tempscriptspath = moduleDbData.code.Replace( "?", "_" ).Replace( @"\", "_" ).Replace( "*", "_" ).Replace( ":", "_" ).Replace( ".", "_" );
				string tempscriptsfullpath = Path.Combine( pluginpath, "Temp", "Scripts", tempscriptspath );
				// Cleanup of the temp scripts folder is best effort: any exception is swallowed
				// and the removal continues.
				try {
					if( Directory.Exists(tempscriptsfullpath) )
						FileOperator.DirectoryDelete( tempscriptsfullpath );
				} catch { }
				// The module id passes through GetDbStr before it is placed inside the quoted
				// literal. After the record is removed, ReloadPBXSS is called.
				script = String.Format( @"
exec dbo.WO_InstalledModules_Remove
    @modulecode = '{0}'
", GetDbStr(modid) );
				QueryToServer.ExecDbProcSelf( script, out dbProcData );
				QueryToServer.ReloadPBXSS();
			} finally {
				// The busy flag and the counter are released under the same locks that set them,
				// so they undo exactly what this call took.
				if( busyFlagSet ){
					bool writeLockTaken = false;
					try {
						Monitor.Enter( m_ModuleBusyFlags.SyncRoot, ref writeLockTaken );
						m_ModuleBusyFlags[modid] = false;
					} finally {
						if (writeLockTaken) 
							Monitor.Exit( m_ModuleBusyFlags.SyncRoot );
					}
				}
				if( updateCounterSet ){
					bool lockTaken = false;
					try {
						Monitor.Enter( m_Lock, ref lockTaken );
						Interlocked.Decrement( ref m_UpdateModuleCounter );
					} finally {
						if( lockTaken )
							Monitor.Exit( m_Lock );
					}
				}
			}
			return resData;
		}
		/// <summary>
		/// The request may be null; then every installed module is listed, without the full
		/// manifest and without filtering by user.
		/// </summary>
		public static Hashtable GetInstalledModules(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			bool showmanifest = false;
			bool allowedForMe = false;
			Guid userid = Guid.Empty;
			if( data != null ){
				showmanifest = Utils.IsNullBool( data["showmanifest"], false );
				allowedForMe = Utils.IsNullBool( data["allowedforme"], false );
				userid = Utils.IsNullGuid( data["userid"], Guid.Empty );
			}
			List<CModuleData> modList = null;
			// Only a query error aborts; any other result goes on to read modList.
			EDbModuleExistsResult getRes = internal_GetModulesDB( out modList );
			switch( getRes ){
				case EDbModuleExistsResult.ErrorQuery:
					resData["result"] = 0;
					resData["error"] = 1118;
					resData["errormsg"] = "db error";
					return resData;
			}
			ArrayList moduleList = new ArrayList();
			resData["installedmodules"] = moduleList;
			for( int i = 0; i < modList.Count; i++ ){
				CModuleData curModData = modList[i];
				// With "allowedforme" set, each module is checked with an empty privilege, so
				// CheckRolePrivilege tests "wo.{code}.r". Modules whose check fails or is refused
				// are skipped without reporting an error.
				if( allowedForMe ){
					Hashtable roleCheckData = new Hashtable();
					roleCheckData["userid"] = data["userid"];
					roleCheckData["userlogin"] = data["userlogin"];
					roleCheckData["moduleid"] = curModData.code;
					roleCheckData["privilege"] = "";
					Hashtable roleCheckRes = CheckRolePrivilege( roleCheckData );
					if( !Utils.IsNullBool(roleCheckRes["result"], false) || !Utils.IsNullBool(roleCheckRes["privilegeprovided"], false) )
            continue;
				}
				Hashtable modnode = new Hashtable();
				moduleList.Add( modnode );
				modnode["id"] = curModData.code;
				modnode["version"] = curModData.version;
				modnode["appVersion"] = curModData.appversion;
				// These fields are read straight from the stored manifest; a key the manifest
				// lacks yields null in the node.
				modnode["scripts"] = curModData.manifesthash["scripts"];
				modnode["styles"] = curModData.manifesthash["styles"];
				modnode["icon"] = curModData.manifesthash["icon"];
				modnode["config"] = curModData.manifesthash["config"];
				modnode["iconCSS"] = curModData.manifesthash["iconCSS"];
				// The format writes a literal "Z", so the stored creation time is shown as UTC
				// without conversion.
				modnode["date"] = curModData.dtutccreation.ToString("yyyy-MM-ddTHH:mm:ssZ");
				if( showmanifest )
					modnode["manifest"] = curModData.manifesthash;
			}
			return resData;
		}
		/// <summary>
		/// Fetches and caches the version like RemoveModule, then asks the server to download the
		/// license for that version; a failed download gives 1034.
		/// </summary>
		public static Hashtable ReloadLicense(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			if( String.IsNullOrEmpty(m_LanvariaVersion) )
				m_LanvariaVersion = (string)Utils.IsNullString(QueryToServer.GetVersion(), "");
			if( String.IsNullOrEmpty(m_LanvariaVersion) ){
				resData["result"] = 0;
				resData["error"] = 1002;
				resData["errormsg"] = "version error";
				return resData;
			}
			bool reloadRes = QueryToServer.DownloadLicense( m_LanvariaVersion );
			if( !reloadRes ){
				resData["result"] = 0;
				resData["error"] = (uint)1034;
				resData["errormsg"] = "reload license failed";
			}
			return resData;
		}
    /// <summary>
    /// Returns "privilegeprovided" only on success. Both userlogin and userid are required, or the
    /// call fails with 1002.
    /// </summary>
    public static Hashtable CheckRolePrivilege( Hashtable data )
    {
      Hashtable resData = new Hashtable();
      resData["result"] = 1;
      resData["error"] = (uint)0;
      resData["errormsg"] = "";
      string moduleid = Utils.IsNullString( data["moduleid"], "" );
      string userlogin = Utils.IsNullString( data["userlogin"], "" );
      Guid userid = Utils.IsNullGuid( data["userid"], Guid.Empty );
      if( String.IsNullOrEmpty(userlogin) || userid == Guid.Empty ){
        resData["result"] = 0;
        resData["error"] = 1002;
        resData["errormsg"] = "undefined userid";
        return resData;
      }
      string privilege = Utils.IsNullString( data["privilege"], "" );
      // With a moduleid the privilege code is namespaced. Module "crm" with privilege "edit" gives
      // "wo.crm.r.edit", and with no privilege gives "wo.crm.r". Without a moduleid the privilege
      // is used as given.
      if( !string.IsNullOrEmpty(moduleid) ){
        if( !string.IsNullOrEmpty(privilege) )
          privilege = String.Format( "wo.{0}.r.{1}", moduleid, privilege );
        else
          privilege = String.Format( "wo.{0}.r", moduleid );
      }
      DataSet d = null;
      // The output parameter is selected back as a column named "provided", which the check below
      // looks for.
      string script = String.Format( @"
Declare @en int
exec dbo.A_UserRoles_CheckPrivilege @privilegecode='{0}', @authorizeduserid='{1}', @isenabled=@en OUTPUT
Select @en as provided
", GetDbStr(privilege), userid );
      bool provided = false;
      QueryToServer.ExecDbProcSelf( script, out d );
      // The reply must have a first column captioned "provided" and a first row whose value is a
      // non-null int; any other shape gives 1106.
      if( d == null || d.Tables.Count == 0 || d.Tables[0].Columns[0].Caption.ToLower() != "provided" ||
        d.Tables[0].Rows.Count == 0 || d.Tables[0].Rows[0].IsNull(0) || !(d.Tables[0].Rows[0].ItemArray[0] is int) ){
        resData["result"] = 0;
        resData["error"] = 1106;
        resData["errormsg"] = "db query error";
        return resData;
      }
      // The int from the procedure is converted to a boolean through IsNullBool.
      provided = Utils.IsNullBool( d.Tables[0].Rows[0].ItemArray[0], false );
      resData["privilegeprovided"] = provided;
      return resData;
    }
    /// <summary>
    /// Takes the same input and returns the same result as CheckRolePrivilege.
    /// </summary>
    public static Hashtable CheckModulePrivilege( Hashtable data )
    {
			return CheckRolePrivilege( data );
    }
    /// <summary>
    /// Any lookup result other than Exists, including a module that is not installed, gives 1118.
    /// </summary>
    public static Hashtable GetModulePrivileges( Hashtable data )
    {
      Hashtable resData = new Hashtable();
      resData["result"] = 1;
      resData["error"] = (uint)0;
      resData["errormsg"] = "";
      string moduleid = Utils.IsNullString( data["moduleid"], "" );
			CModuleData dbData = null;
			EDbModuleExistsResult getDbRes = internal_GetModuleDB( moduleid, out dbData );
			if( getDbRes != EDbModuleExistsResult.Exists ){
          resData["result"] = 0;
          resData["error"] = 1118;
          resData["errormsg"] = "db query error";
          return resData;
			}
			// The "as" cast gives null when the manifest has no "privileges" entry or it is not a
			// list, and that null is returned as the payload.
			IList manPrivs = dbData.manifesthash["privileges"] as IList;
			resData["privileges"] = manPrivs;
			return resData;
		}
		public static Hashtable GetPrivilegeSubjects(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			string moduleid = Utils.IsNullString(data["moduleid"], "");
			// The objecttype value is read twice, as a strict int defaulting to -1 and as a strict
			// string defaulting to "", and both are passed to the procedure.
			int objtype = Utils.IsNullIntStrict(data["objecttype"], -1);
			string objtypeStr = Utils.IsNullStringStrict(data["objecttype"], "");
			DataSet subjData = null;
			string script = String.Format( @"
exec dbo.WO_Policy_GetSubjectList
    @modulecode = '{0}',
    @objecttype = {1},
    @objecttypecode = '{2}'
", GetDbStr(moduleid), objtype, GetDbStr(objtypeStr) );
			QueryToServer.ExecDbProcSelf( script, out subjData );
			// The reply needs at least five columns with "type" first; otherwise the call fails
			// with 1119.
			if( subjData == null || subjData.Tables.Count == 0 || subjData.Tables[0].Columns.Count < 5 ||
				subjData.Tables[0].Columns[0].Caption.ToLower() != "type" ){
				resData["result"] = 0;
				resData["error"] = 1119;
				resData["errormsg"] = "db query error";
				return resData;
			}
			List<Hashtable> subjlist = new List<Hashtable>();
			// Each row becomes one hashtable keyed by column caption. "extraid", "priority" and
			// "equalmode" are shortened to "eid", "p" and "eqm", unknown columns are ignored, and
			// DBNull becomes null.
			for( int i = 0; i < subjData.Tables[0].Rows.Count; i++ ){
				Hashtable subj = new Hashtable();
				subjlist.Add( subj );
				for( int j = 0; j < subjData.Tables[0].Columns.Count; j++ ){
					object val = subjData.Tables[0].Rows[i][j];
					if( val is DBNull )
						val = null;
					switch( subjData.Tables[0].Columns[j].Caption.ToLower() ){
						case "type":
							subj["type"]= val;
							break;
						case "id":
							subj["id"]= val;
							break;
						case "extraid":
							subj["eid"]= val;
							break;
						case "priority":
							subj["p"]= val;
							break;
						case "name":
							subj["name"]= val;
							break;
						case "equalmode":
							subj["eqm"]= val;
							break;
					}
				}
			}
			resData["subjects"] = subjlist;
			return resData;
		}
		public static Hashtable GetObjectTypePrivileges(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			string moduleid = Utils.IsNullString(data["moduleid"], "");
			int objtype = Utils.IsNullIntStrict(data["objecttype"], -1);
			string objtypeStr = Utils.IsNullStringStrict(data["objecttype"], "");
			// The prefix is set only when an object type string is given, so codes are shortened
			// only in that case.
			string prefixCode = "";
			if( !string.IsNullOrEmpty(objtypeStr) )
				prefixCode = String.Format( "wo.{0}.o.", moduleid );
			DataSet privData = null;
			string script = String.Format( @"
exec dbo.WO_Policy_ObjectPrivileges_GetAll
    @modulecode = '{0}',
    @objecttype = {1},
    @objecttypecode = '{2}'
", GetDbStr(moduleid), objtype, GetDbStr(objtypeStr) );
			QueryToServer.ExecDbProcSelf( script, out privData );
			// The reply needs at least seven columns with "id" first; otherwise the call fails
			// with 1110.
			if( privData == null || privData.Tables.Count == 0 || privData.Tables[0].Columns.Count < 7 ||
				privData.Tables[0].Columns[0].Caption.ToLower() != "id" ){
				resData["result"] = 0;
				resData["error"] = 1110;
				resData["errormsg"] = "db query error";
				return resData;
			}
			List<Hashtable> privlist = new List<Hashtable>();
			for( int i = 0; i < privData.Tables[0].Rows.Count; i++ ){
				Hashtable priv = new Hashtable();
				privlist.Add( priv );
				for( int j = 0; j < privData.Tables[0].Columns.Count; j++ ){
					object val = privData.Tables[0].Rows[i][j];
					if( val is DBNull )
						val = null;
					switch( privData.Tables[0].Columns[j].Caption.ToLower() ){
						case "id":
							priv["id"]= val;
							break;
						case "knot":
							priv["knot"]= val;
							break;
						case "name":
							priv["name"]= val;
							break;
						case "code":
							// With module "crm", the code "wo.crm.o.read" becomes "read". When the
							// prefix is empty, StartsWith("") is true and Remove(0, 0) leaves the
							// code as it is.
							string codestr = Utils.IsNullString( val, "" );
							if( codestr.StartsWith(prefixCode) )
								codestr = codestr.Remove( 0, prefixCode.Length );
							priv["code"] = codestr;
							break;
						case "levelnesting":
							priv["level"]= val;
							break;
						// The procedure's "levelnesting" and "ispolicymodify" columns are exposed
						// as "level" and "isGeneralModify".
						case "ispolicymodify":
							priv["isGeneralModify"]= val;
							break;
					}
				}
			}
			resData["privileges"] = privlist;
			return resData;
		}
		/// <summary>
		/// Returns the privilege codes one user holds on one object. Both userlogin and userid are
		/// required, and a missing objectid is sent as Guid.Empty.
		/// </summary>
		public static Hashtable GetObjectPrivilegesForUser(Hashtable data)
		{
			Hashtable resData = new Hashtable();
			resData["result"] = 1;
			resData["error"] = (uint)0;
			resData["errormsg"] = "";
			string userlogin = Utils.IsNullString( data["userlogin"], "" );
			Guid userid = Utils.IsNullGuid( data["userid"], Guid.Empty );
			if( String.IsNullOrEmpty(userlogin) || userid == Guid.Empty ){
				resData["result"] = 0;
				resData["error"] = 1002;
				resData["errormsg"] = "undefined userid";
				return resData;
			}
			Guid objectid = Utils.IsNullGuid( data["objectid"], Guid.Empty );
			string objecttype = Utils.IsNullString( data["objecttype"], "" );
			DataSet privData = null;
			string script = String.Format( @"
exec dbo.A_Policy_SubjectPrivileges_GetForUserByObject
    @idobject = '{0}',
    @iduser = '{1}'
", objectid, userid );
			QueryToServer.ExecDbProcSelf( script, out privData );
			// The reply needs at least four columns with "idobject" first; otherwise the call
			// fails with 1120.
			if( privData == null || privData.Tables.Count == 0 || privData.Tables[0].Columns.Count < 4 ||
				privData.Tables[0].Columns[0].Caption.ToLower() != "idobject" ){
				resData["result"] = 0;
				resData["error"] = 1120;
				resData["errormsg"] = "db query error";
				return resData;
			}
			List<string> privlist = new List<string>();
			for( int i = 0; i < privData.Tables[0].Rows.Count; i++ ){
				// Only the type and code columns are kept from each row; both reset for every row,
				// so missing values give type 0 and an empty code.
				int type = 0;
				string code = "";
				for( int j = 0; j < privData.Tables[0].Columns.Count; j++ ){
					object val = privData.Tables[0].Rows[i][j];
					if( val is DBNull )
						val = null;
					switch( privData.Tables[0].Columns[j].Caption.ToLower() ){
						case "idobject":
							break;
						case "idprivilege":
							break;
						case "type":
							type= Utils.IsNullInt( val, 0 );
							break;
						case "code":
							code= Utils.IsNullString( val, "" );
							break;
					}
				}
				// For type 500 or above, a "wo." code loses everything up to its second dot after
				// the start. "wo.crm.o.read" has dots at 6 and 8, so Remove(0, 9) leaves "read".
				// Codes with fewer dots, such as "wo.crm" or "wo.crm.x", stay whole.
				if( type >= 500 && code.StartsWith("wo.") ){
					int firstIndex = code.IndexOf( ".", 3 );
					int secondIndex = -1;
					if( firstIndex > 0)
						secondIndex = code.IndexOf( ".", firstIndex + 1 );
					if( secondIndex >= 0 )
						code = code.Remove( 0, secondIndex + 1 );
				}
				// Every row adds one entry, including empty codes and codes below type 500, which
				// are kept unchanged.
				privlist.Add( code );
			}
			resData["privilegesprovided"] = privlist;
			return resData;
		}
	}
}
