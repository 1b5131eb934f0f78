/*
 * Stores the anti-robot service's data in a single SQLite file: per-day call statistics,
 * rejected-call records, a password hash, gateways and etalons. Open creates the file if needed,
 * connects, logs the result of an integrity check, creates any missing tables and seeds a default
 * password. Every public operation takes m_Lock and then goes through ExecuteNonQuery,
 * ExecuteQuery or ExecuteScalar on the one shared connection. These helpers log failures and
 * report them as false, null or empty results rather than throwing. Open must succeed first; until
 * then every call finds no connection and returns its empty result.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using Lanvaria.Common.Utils;

namespace Lanvaria.AntiRobot.Core
{
	public class DBProvider
    {
        /// <summary>
        /// Serializes all use of the shared connection. C# lock is reentrant, so Open can hold it
        /// while CreateTables calls GetPasswordMd5 and SetPasswordMd5, which lock it again.
        /// </summary>
        private object m_Lock = new object();

        /// <summary>
        /// Used both to write and to parse stats dates, so changing it makes ParseExact fail on
        /// rows already stored. Zero-padded year-month-day text also sorts in date order, which the
        /// ORDER BY in CallStat_GetByDays relies on.
        /// </summary>
        private const string DATE_FORMAT = "yyyy-MM-dd";

        /// <summary>
        /// Null while closed; Open sets it and Close clears it.
        /// </summary>
        private DbConnection m_DbConnection;

		public bool Open()
		{
			lock (m_Lock)
			{
                try
                {
                    // Calling Open again while already connected does nothing and returns true.
                    if (m_DbConnection == null)
                    {
                        var connectionString = "Data source=" + GlobalStorage.DBStorage.FilePath;
                        // The file is created explicitly before connecting when it does not yet
                        // exist.
                        if (!FileSystem.File_Exists(GlobalStorage.DBStorage.FilePath))
                        {
                            System.Data.SQLite.SQLiteConnection.CreateFile(GlobalStorage.DBStorage.FilePath);
                        }
                        m_DbConnection = new System.Data.SQLite.SQLiteConnection(connectionString);
                        m_DbConnection.Open();

                        // The integrity result is only logged; Open continues and returns true
                        // even if the check reports damage.
                        this.CheckIntegrity();

                        this.CreateTables();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalStorage.Log.Error("DBProvider.Open -- {0}", ex);
                }
                return false;
            }
		}

        public void Close()
        {
            lock (m_Lock)
            {
                try
                {
                    // Setting the field back to null lets a later Open reconnect.
                    if (m_DbConnection != null)
                    {
                        m_DbConnection.Dispose();
                        m_DbConnection = null;
                    }
                }
                catch (Exception ex)
                {
                    GlobalStorage.Log.Error("DBProvider.Close -- {0}", ex);
                }
            }
        }

        // stats

        /// <summary>
        /// insert on replace
        /// </summary>
        /// <param name="callStat"></param>
        public bool CallStat_AddOrUpdate(CallStatisticByDay callStat)
        {
            if (callStat == null)
            {
                return false;
            }

            string sqlCommand;
            lock (m_Lock)
            {
                // The date column is UNIQUE, so this replaces the row for the same day instead of
                // adding a second one. The extra columns are always written as 0 and an empty
                // string.
                sqlCommand = string.Format("INSERT OR REPLACE INTO stats (date, total, busy, unavailable, extra1, extra2) VALUES ('{0}', {1}, {2}, {3}, {4}, '{5}')",
                    callStat.Date.ToString(DATE_FORMAT),
                    callStat.TotalCalls.ToString(),
                    callStat.BusyCalls.ToString(),
                    callStat.UnavailableCalls.ToString(),
                    0, "");

                return this.ExecuteNonQuery(sqlCommand);
            }
        }

        public List<CallStatisticByDay> CallStat_GetByDays(int days)
        {
            var retVal = new List<CallStatisticByDay>();

            if (days <= 0)
            {
                return retVal;
            }

            lock (m_Lock)
            {
                // Newest days first, at most the given number of rows; for example, days = 7
                // yields the seven most recent dates that have a row, even if some days are
                // missing.
                using (DataTable selectResult = this.ExecuteQuery("SELECT * FROM stats ORDER BY date DESC LIMIT " + days))
                {
                    if (selectResult != null)
                    {
                        foreach (DataRow dataRow in selectResult.Rows)
                        {
                            var row = new CallStatisticByDay();
                            var dateStr = dataRow["date"] as string;
                            row.Date = DateTime.ParseExact(dateStr, DATE_FORMAT, null).Date;
                            long tmp;
                            // SQLite INTEGER columns arrive as long, so each count is unboxed as
                            // long and then converted to ulong.
                            tmp = (long)dataRow["total"];
                            row.TotalCalls = (ulong)tmp;
                            tmp = (long)dataRow["busy"];
                            row.BusyCalls = (ulong)tmp;
                            tmp = (long)dataRow["unavailable"];
                            row.UnavailableCalls = (ulong)tmp;
                            retVal.Add(row);
                        }
                    }
                }
            }

            return retVal;
        }

        public bool AddRejectedCall(DateTime date, string target, string etalonType, string etalonPath)
        {
            string sqlCommand;
            lock (m_Lock)
            {
                sqlCommand = "INSERT INTO rejected (date, target, type, etalon, extra) VALUES (@p0, @p1, @p2, @p3, @p4)";

                // The timestamp includes the time of day, and the rejected table has no unique
                // key, so each call adds a new row.
                return this.ExecuteNonQuery(sqlCommand,
                    date.ToString("yyyy-MM-dd HH:mm:ss"),
                    target,
                    etalonType,
                    etalonPath,
                    "");
            }
        }

        // settings (password)

        public string GetPasswordMd5()
        {
            // An empty string is returned when no password row exists or the query fails.
            var retVal = "";
            lock (m_Lock)
            {
                using (DataTable selectResult = this.ExecuteQuery("SELECT value FROM settings WHERE key = 'password'"))
                {
                    if (selectResult != null && selectResult.Rows.Count > 0)
                    {
                        retVal = (string)selectResult.Rows[0]["value"];
                    }
                }
            }
            return retVal;
        }

        public bool SetPasswordMd5(string pass)
        {
            string sqlCommand;
            if (pass != null && pass != "") {
                lock (m_Lock) {
                    // The key column is UNIQUE, so this overwrites the single 'password' row.
                    // Empty or null input is refused and returns false.
                    sqlCommand = "INSERT OR REPLACE INTO settings (key, value) VALUES ('password', @p0)";
                    return this.ExecuteNonQuery (sqlCommand, pass);
                }
            }
            return false;
        }


        // gateways

        public List<Gateway> GetGateways()
        {
            var retVal = new List<Gateway>();

            lock (m_Lock)
            {
                using (DataTable selectResult = this.ExecuteQuery("SELECT * FROM gateways"))
                {
                    if (selectResult != null)
                    {
                        foreach (DataRow dataRow in selectResult.Rows)
                        {
                            var row = new Gateway();
                            row.ID = dataRow["id"] as string;
                            row.Name = dataRow["name"] as string;
                            string tmpStr = "";
                            long tmpInt = 0;

                            tmpStr = dataRow["domain"] as string;
                            // The text is split on ':' into host and optional port. For example,
                            // "host:5080" gives port 5080, "host:abc" fails to parse and gives
                            // 5060, and "host" leaves ServerPort unchanged.
                            string[] tmpParts = tmpStr.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tmpParts.Length > 0)
                            {
                                row.ServerDomain = tmpParts[0];
                                if (tmpParts.Length > 1)
                                {
                                    int tmpIntFromStr = 0;
                                    int.TryParse(tmpParts[1], out tmpIntFromStr);
                                    if (tmpIntFromStr == 0)
                                    {
                                        tmpIntFromStr = 5060;
                                    }
                                    row.ServerPort = tmpIntFromStr;
                                }
                            }

                            tmpInt = (long)dataRow["use_reg"];
                            // Any nonzero stored value counts as enabled.
                            row.UseRegistration = (tmpInt != 0);

							// An empty proxy column leaves the proxy fields and UseProxy
							// unchanged. Any text makes the first part non-empty, so UseProxy
							// becomes true.
							tmpStr = dataRow["proxy"] as string;
							tmpParts = tmpStr.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
							if (tmpParts.Length > 0)
							{
								row.ProxyDomain = tmpParts[0];
								if (tmpParts.Length > 1)
								{
									int tmpIntFromStr = 0;
									int.TryParse(tmpParts[1], out tmpIntFromStr);
									if (tmpIntFromStr == 0)
									{
										tmpIntFromStr = 5060;
									}
									row.ProxyPort = tmpIntFromStr;
								}

								row.UseProxy = (row.ProxyDomain != "");
							}

                            tmpStr = dataRow["pbx_address"] as string;
                            tmpParts = tmpStr.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tmpParts.Length > 0) 
                            {
                                row.PbxAddress = tmpParts[0];
                                // Unlike the server and proxy, a missing or unparsable PBX port
                                // gives 0 here, not 5060.
                                var port = 0;
                                if (tmpParts.Length > 1) 
                                {
                                    int.TryParse (tmpParts [1], out port);
                                   
                                }
                                row.PbxPort = port;
                            }

                            retVal.Add(row);
                        }
                    }
                }
            }

            return retVal;
        }

        public bool SaveGateway(Gateway gateway)
        {
            if (gateway == null) 
            {
				return false;
			}

            lock (m_Lock)
            {
                var id = gateway.ID;
                var name = gateway.Name;
				var domain = gateway.ServerDomain;
				// Port 0 or 5060 is stored as the bare host, which GetGateways reads back as 5060
				// for server and proxy.
				if (gateway.ServerPort != 0 && gateway.ServerPort != 5060)
				{
					domain = domain + ":" + gateway.ServerPort.ToString();
				}
				var use_reg = (gateway.UseRegistration) ? "1" : "0";

				// With UseProxy off, an empty proxy is stored whatever ProxyDomain holds.
				var proxy = "";
				if (gateway.UseProxy)
				{
					proxy = gateway.ProxyDomain;
					if (gateway.ProxyPort != 0 && gateway.ProxyPort != 5060)
					{
						proxy = proxy + ":" + gateway.ProxyPort.ToString();
					}
				}

                var pbx = gateway.PbxAddress;
                if (gateway.PbxPort != 0 && gateway.PbxPort != 5060)
                {
                    pbx = pbx + ":" + gateway.PbxPort.ToString();
                }

                // use_reg is written into the SQL text as a literal 1 or 0. The parameters are
                // numbered by position, so @p3 is the proxy and @p4 is the PBX address, not
                // use_reg.
                var sqlCommand = string.Format("INSERT OR REPLACE INTO gateways (id, name, domain, use_reg, proxy, pbx_address, extra) VALUES (@p0, @p1, @p2, {0}, @p3, @p4, @p5)",
                    use_reg);
                // The id column is UNIQUE, so saving an existing id replaces the whole row.
                return this.ExecuteNonQuery(sqlCommand, id, name, domain, proxy, pbx, "");
            }
        }

        public bool RemoveGateway(string id)
        {
            if (id == null || id == "")
            {
                return false;
            }

            lock (m_Lock) 
            {
                var sqlCommand = "DELETE FROM gateways WHERE id = @p0";
                return this.ExecuteNonQuery(sqlCommand, id);
            }
        }

        // etalons

        public List<Etalon> GetEtalons()
        {
            var retVal = new List<Etalon>();

            lock (m_Lock)
            {
                // Rows marked removed by RemoveEtalon are left out here.
                using (DataTable selectResult = this.ExecuteQuery("SELECT * FROM etalons WHERE removed = 0"))
                {
                    if (selectResult != null)
                    {
                        foreach (DataRow dataRow in selectResult.Rows)
                        {
                            var row = new Etalon();
                            row.ID = dataRow["id"] as string;
                            row.FriendlyName = dataRow["name"] as string;
                            long tmpInt;

                            // 0 maps to Busy and 1 to NotAvailable. Any other stored value leaves
                            // Type at the default of a new Etalon.
                            tmpInt = (long)dataRow["type"];
                            if (tmpInt == 0)
                            {
                                row.Type = Etalon.EType.Busy;
                            }
                            else if (tmpInt == 1)
                            {
                                row.Type = Etalon.EType.NotAvailable;
                            }

                            row.FilePath = dataRow["path"] as string;

                            retVal.Add(row);
                        }
                    }
                }
            }

            return retVal;
        }

        public List<string> GetRemovedEtalons()
        {
            var retVal = new List<string>();

            lock (m_Lock)
            {
                using (DataTable selectResult = this.ExecuteQuery("SELECT id FROM etalons WHERE removed <> 0"))
                {
                    if (selectResult != null)
                    {
                        foreach (DataRow dataRow in selectResult.Rows)
                        {
                            retVal.Add(dataRow["id"] as string);
                        }
                    }
                }
            }

            return retVal;
        }

        public bool SaveEtalon(Etalon etalon) 
        {
            if (etalon == null)
            {
                return false;
            }

            lock (m_Lock)
            {
                var id = etalon.ID;
                var name = etalon.FriendlyName;

                // Types other than Busy and NotAvailable are stored as 0.
                var type = "0";
                if (etalon.Type == Etalon.EType.Busy)
                {
                    type = "0";
                }
                else if (etalon.Type == Etalon.EType.NotAvailable)
                {
                    type = "1";
                }

                var path = etalon.FilePath;
                // Saving always writes removed = 0, so saving an id that RemoveEtalon marked makes
                // it visible again.
                var removed = 0;

                var sqlCommand = string.Format("INSERT OR REPLACE INTO etalons (id, name, type, path, removed, extra) VALUES (@p0, @p1, {0}, @p2, {1}, @p3)",
                    type, removed);
                return this.ExecuteNonQuery(sqlCommand, id, name, path, "");
            }
        }

        public bool RemoveEtalon(string id)
        {
            if (id == null || id == "")
            {
                return false;
            }

            lock (m_Lock)
            {
                // The row is only flagged, not deleted, so GetRemovedEtalons can still list its
                // id.
                var sqlCommand = "UPDATE etalons SET removed = 1 WHERE id = @p0";
                return this.ExecuteNonQuery(sqlCommand, id);
            }
        }
	
        ////////////////////// Create tables ///////////////////////
        #region Create tables

        private void CreateTables()
		{
            this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS stats (date NTEXT UNIQUE, total INTEGER, busy INTEGER, unavailable INTEGER, extra1 INTEGER, extra2 NTEXT);");

            // The settings table must exist before the password check below, because
            // GetPasswordMd5 reads it.
            this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS settings (key NTEXT UNIQUE, value NTEXT);");
            //Создаем пароль по умолчанию
            string pass_md5 = GetPasswordMd5 ();
            // A stored value whose length is not 32 is treated as unset and replaced with the hash
            // of a fixed default.
            if (pass_md5 == "" || pass_md5.Length != 32) {
                pass_md5 = Lanvaria.Common.Crypto.MD5Calculator.GetMD5_UTF8 ("123");
                SetPasswordMd5 (pass_md5);
            }

            this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS gateways (id NTEXT UNIQUE, name NTEXT, domain NTEXT, use_reg INTEGER, proxy NTEXT, pbx_address NTEXT, extra NTEXT);");

            this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS etalons (id NTEXT UNIQUE, name NTEXT, type INTEGER, path NTEXT, removed INTEGER, extra NTEXT);");

            this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS rejected (date NTEXT, target NTEXT, type NTEXT, etalon NTEXT, extra NTEXT);");
        }

        #endregion

        // проверка БД на целостность
        private void CheckIntegrity()
		{
			var retVal = this.ExecuteScalar("PRAGMA integrity_check");
			if (retVal == null)
			{
				GlobalStorage.Log.Error("DBProvider.CheckIntegrity -- ExecuteScalar() failed");
				return;
			}
			var str = (string)retVal;
			if (str != "ok")
			{
                GlobalStorage.Log.Error("DBProvider.CheckIntegrity -- 'PRAGMA integrity_check' failed! result = '{0}'", str);
			}
		}

        private bool ExecuteNonQuery(string sqlCommand, params object[] parameters)
		{
			try
			{
				if (m_DbConnection != null)
				{
					using (DbCommand cmd = m_DbConnection.CreateCommand())
					{
						cmd.CommandText = sqlCommand;
						// Values are bound by position as @p0, @p1 and so on, matching the
						// placeholders the callers write. A null value is bound as an empty
						// string.
						for (int i = 0; i < parameters.Length; i++)
						{
							DbParameter param = cmd.CreateParameter();
							param.ParameterName = "@p" + i;
							param.Value = parameters[i] ?? "";
							cmd.Parameters.Add(param);
						}
						// Success only means no exception was thrown; a DELETE or UPDATE that
						// matches no row still returns true.
						cmd.ExecuteNonQuery();
					}
					return true;
				}
			}
			catch (Exception e)
			{
				GlobalStorage.Log.Error("DBProvider.ExecuteNonQuery -- {0}", e);
			}
			// Also returned when no connection is open.
			return false;
		}

		private DataTable ExecuteQuery(string sqlCommand)
		{
			try
			{
				if (m_DbConnection != null)
				{
					using (DbCommand cmd = m_DbConnection.CreateCommand())
					{
						cmd.CommandText = sqlCommand;
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							var dt = new DataTable();
							// The reader is loaded fully into the table so the command and reader
							// can be disposed before returning. Callers check for the null
							// returned on failure.
							dt.Load(reader);
							return dt;
						}
					}
				}
			}
			catch (Exception e)
			{
				GlobalStorage.Log.Error("DBProvider.ExecuteQuery -- {0}", e);
			}
			return null;
		}

		private object ExecuteScalar(string sqlCommand)
		{
			try
			{
				if (m_DbConnection != null)
				{
					using (DbCommand cmd = m_DbConnection.CreateCommand())
					{
						cmd.CommandText = sqlCommand;
						// Returns the first column of the first row. This is null on failure or
						// when no connection is open, which CheckIntegrity treats as a failed
						// check.
						return cmd.ExecuteScalar();
					}
				}
			}
			catch (Exception e)
			{
				GlobalStorage.Log.Error("DBProvider.ExecuteScalar -- {0}", e);
			}
			return null;
		}
	}
}
