/*
 * Looks up one stored value for a user and key through a database procedure and returns it in a
 * Hashtable whose result, error and errormsg entries report the outcome. Every early exit
 * overwrites those three entries before returning. The static fields hold service-wide state
 * shared by all callers of the class. WaitObject pairs a ManualResetEvent with slots for a web
 * response, and EWebResult lists the outcome codes.
 */
using System;
using System.Data;
using lanvaria.Objects;
using System.Collections;
using System.Threading;
using System.Data.SqlClient;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;

namespace WebClientPlugin
{
    partial class Service
    {
        private static GeneralClass m_Manager = null;
        private static Hashtable MRESHASH = new Hashtable();
        private static string m_ServiceDomain = "";
        private static string m_LanvariaVersion = "";
        private static string m_LanvariaRegSerial = "";
        private static string m_ServerLangCode = "";
        private static Hashtable m_ModuleBusyFlags = new Hashtable();
        private static int m_UpdateModuleCounter = 0;
        private static int m_UpdateAppCounter = 0;
        private static object m_Lock = new object();

        public static Hashtable GetUserData(Hashtable data)
        {
            // The response starts as success and each failure path overwrites all three entries;
            // note that error holds a boxed uint 0 on success but a boxed int on failure.
            Hashtable response = new Hashtable();

            response["result"] = 1;
            response["error"] = 0u;
            response["errormsg"] = "";

            string userLogin = lanvaria.Objects.Utils.IsNullString(data["userlogin"], "");
            Guid userId = lanvaria.Objects.Utils.IsNullGuid(data["userid"], Guid.Empty);

            string key = lanvaria.Objects.Utils.IsNullString(data["key"], "");
            // A missing or empty key stops here with error 1104, before any database call.
            if (string.IsNullOrEmpty(key))
            {
                response["result"] = 0;
                response["error"] = 1104;
                response["errormsg"] = "invalid key parameter";
                return response;
            }

            // Single quotes in the key are doubled, so a key of it's becomes 'it''s' inside the
            // literal; userId is a Guid and is formatted in its standard form.
            string sql = String.Format(@"
exec dbo.A_UserDataStorage_Get 
    @iduser = '{0}',
    @keystring = '{1}'
", userId, key.Replace("'", "''"));

            DataSet ds = null;
            bool execOk = QueryToServer.ExecDbProcSelf(sql, out ds);

            if (!execOk)
            {
                response["result"] = 0;
                response["error"] = 1105;
                response["errormsg"] = "error exec db";
                return response;
            }

            // A run that succeeds but returns no tables gets the same 1105 code as a failed run.
            if (ds == null || ds.Tables.Count == 0)
            {
                response["result"] = 0;
                response["error"] = 1105;
                response["errormsg"] = "error exec db";
                return response;
            }

            DataTable tblRes = ds.Tables[0];

            // Only the first row is read; with no rows the "value" entry is absent and result
            // stays 1, while a stored null gives a "value" entry that holds null.
            if(tblRes.Rows.Count > 0 && tblRes.Columns.Count >= 3)
            {
                object val = null;
                object valText = tblRes.Rows[0]["ValText"];
                if(valText == null || valText == DBNull.Value)
                {
                    val = null;
                }else
                {
                    string db_val = lanvaria.Objects.Utils.IsNullString(valText, "");
                    bool isAutoJson = lanvaria.Objects.Utils.IsNullBool(tblRes.Rows[0]["IsAutoJson"], false);

                    // IsAutoJson decides whether the stored text comes back as a parsed object or
                    // as the raw string.
                    if (isAutoJson)
                    {
                        val = lanvaria.Objects.ParserJSON.Parse(db_val);

                    }else
                    {
                        val = db_val;
                    }
                }

                response["value"] = val;
            }
            return response;
        }




        private enum EWebResult
        {
            Success = 1
            ,TimeoutEvent = 2
            ,HttpError = 3
            ,HttpTimeout = 4
            ,HttpUndefined = 5
        }

        /// <summary>
        /// Holds an event together with response slots; ResponseCode starts at -1 and
        /// ResponseErrorCode at 0.
        /// </summary>
        private class WaitObject
        {
            public ManualResetEvent Event;
            public int ResponseCode = -1;
            public string ResponseContent;
            public int ResponseErrorCode = 0;

            public WaitObject(ManualResetEvent mre)
            {
                Event = mre;
            }
        }
    }
}
