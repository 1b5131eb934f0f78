/*
 * Reads an install.config JSON file kept beside the executing assembly and acts on what it
 * contains. CheckInstallConfig copies a configured web folder into the server's "www" path. It
 * then installs each listed module missing from the database, and updates a module already present
 * only when its forceInstall flag is set. GetDbUpdateString reads the same config on its own and
 * joins the .sql files from its sqlDir into one script, falling back to
 * DbUpdate.GetPluginDbUpdateString when any step fails. The remaining two methods read database
 * names from the server configuration and run stored procedures against them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection;
using System.IO;
using System.Data;

using lanvaria.Objects;

namespace WebClientPlugin
{
    /// <summary>
    /// Инструменты для установки модулей
    /// </summary>
    class Installer
    {
        /// <summary>
        /// Проверяет срабатывание условий установки из install.config
        /// </summary>
        public static void CheckInstallConfig()
        {
            internal_CheckInstallConfig();
        }
        /// <summary>
        /// Each early exit logs a reason and returns, which also skips module installation. Any
        /// exception is caught at the bottom and logged, so a broken config never reaches the
        /// caller.
        /// </summary>
        private static void internal_CheckInstallConfig()
        {
            try
            {
                QueryToServer.Log(2, "Installing from config");
                // The config is looked up in the assembly's own directory, not the process working
                // directory.
                string path_assembly = Assembly.GetExecutingAssembly().Location;
                string dir_assembly = Path.GetDirectoryName(path_assembly);

                string path_config = Path.Combine(dir_assembly, "install.config");
                if (!File.Exists(path_config))
                {
                    QueryToServer.Log(2, "install.config not found");
                    return;
                }
                string config = FileOperator.ReadTextFileUTF8(path_config);
                if (string.IsNullOrEmpty(config))
                {
                    QueryToServer.Log(2, "empty install.config");
                    return;
                }
                object oconfig = ParserJSON.Parse(config);
                // The parsed result must be a JSON object. A top-level array or scalar makes the
                // as-cast yield null, and processing stops.
                Hashtable hconfig = oconfig as Hashtable;
                if (hconfig == null)
                {
                    QueryToServer.Log(2, "install.config is not valid JSON");
                    return;
                }
                IList defaultModules = hconfig["defaultModules"] as IList;
                // Missing keys become empty strings through the IsNullString default, so later
                // checks only need IsNullOrEmpty.
                string appVersion = Utils.IsNullString(hconfig["appVersion"], "");
                string wwwDir = Utils.IsNullString(hconfig["wwwDir"], "");
                string sqlDir = Utils.IsNullString(hconfig["sqlDir"], "");
                
                QueryToServer.Log(2, string.Format("install.config is \r\n{0}", config));

                // Копирование папки www
                QueryToServer.Log(2, string.Format("Searching WWW. {0}", wwwDir));
                // wwwDir is relative to the assembly directory, and an empty value skips the copy
                // entirely.
                if (!string.IsNullOrEmpty(wwwDir))
                {
                    string path_www = Path.Combine(dir_assembly, wwwDir);
                    QueryToServer.Log(2, string.Format("Searching WWW. {0}", path_www));
                    if (Directory.Exists(path_www))
                    {
                        Hashtable paths;
                        paths = QueryToServer.GetPath();
                        // When the server returns no path table, the method returns here, so the
                        // modules listed in the config are not installed either.
                        if (paths == null || paths.Count == 0)
                        {
                            QueryToServer.Log(2, "GetPath error");
                            return;
                        }
                        string temp = Utils.IsNullString(paths["temp"], "");
                        string www = Utils.IsNullString(paths["www"], "");
                        string work = Utils.IsNullString(paths["work"], "");
                        QueryToServer.Log(2, string.Format("Copying WWW into {0}", www));
                        FileOperator.DirectoryCopy(path_www, www);
                    }
                }

                // Установка модулей из install.config
                QueryToServer.Log(2, string.Format("Installing modules: {0}", defaultModules == null ? 0 : defaultModules.Count));
                if (defaultModules != null && defaultModules.Count > 0)
                {
                    string dirBin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    List<CModuleData> modules;
                    // Only ErrorQuery aborts; every other result carries on with the list returned
                    // through the out parameter.
                    EDbModuleExistsResult exists = Service.internal_GetModulesDB(out modules);
                    switch (exists)
                    {
                        case EDbModuleExistsResult.ErrorQuery:
                            {
                                QueryToServer.Log(2, "Error getting modules from DB");
                                return;
                            }
                    }

                    // Each module is stored under its original code and its lowercased code, so
                    // the lowercase lookup below matches case-insensitively. For example,
                    // "Reports" is stored under both "Reports" and "reports", and a config id of
                    // "REPORTS" lowercases to "reports" and is found.
                    Hashtable added = new Hashtable();
                    StringBuilder sbadded = new StringBuilder();
                    for (int i = 0; i < modules.Count; i++)
                    {
                        CModuleData md = modules[i];
                        added[md.code] = md;
                        added[md.code.ToLower()] = md;
                        if (i > 0)
                        {
                            sbadded.Append(", ");
                        }
                        sbadded.Append(md.code);
                    }
                    QueryToServer.Log(2, string.Format("Installed modules[{0}]: {1}", modules.Count, sbadded.ToString()));

                    for (int i = 0; i < defaultModules.Count; i++)
                    {
                        Hashtable mod = defaultModules[i] as Hashtable;
                        // The id is accepted under either "moduleId" or "moduleid". An entry with
                        // neither is skipped without a log line.
                        string moduleId = Utils.IsNullString(mod["moduleId"], "");
                        if (string.IsNullOrEmpty(moduleId))
                        {
                            moduleId = Utils.IsNullString(mod["moduleid"], "");
                        }
                        if (!string.IsNullOrEmpty(moduleId))
                        {
                            bool forceInstall = Utils.IsNullBool(mod["forceInstall"], false);
                            string path_module_raw = Utils.IsNullString(mod["path"], "");
                            // The module path is resolved against the bin directory, but it is
                            // passed on only when the raw value is non-empty. An empty path
                            // therefore leaves "path" out rather than sending the bin directory
                            // itself.
                            string path_module = Path.Combine(dirBin, path_module_raw);
                            
                            bool result = false;
                            Hashtable data = new Hashtable();
                            data["moduleid"] = moduleId;
                            data["appversion"] = appVersion;
                            if (!string.IsNullOrEmpty(path_module_raw))
                            {
                                data["path"] = path_module;
                            }
                            QueryToServer.Log(2, string.Format("Module: {0}", moduleId));
                            // A module already in the database is touched only when forceInstall
                            // is true, and then goes through UpdateModule. A module not yet
                            // present is always installed, whatever forceInstall says.
                            if (added.Contains(moduleId.ToLower()))
                            {
                                if (forceInstall)
                                {
                                    Hashtable update = Service.UpdateModule(data);
                                    result = Utils.IsNullBool(update["result"], false);
                                    if (result)
                                    {
                                        QueryToServer.Log(2, string.Format("Force installation module '{0}'. Result {1}", moduleId, result));
                                    }
                                    else
                                    {
                                        // On failure, the whole service response is logged as
                                        // indented JSON to show why.
                                        string upvalues = update == null ? "null" : ParserJSON.GetStringIndented(update);
                                        QueryToServer.Log(2, string.Format("Force installation module '{0}'. Result {1}. Details:\r\n{2}", moduleId, result, upvalues));
                                    }
                                }
                            }
                            else
                            {
                                Hashtable install = Service.InstallModule(data);
                                result = Utils.IsNullBool(install["result"], false);
                                if (result)
                                {
                                    QueryToServer.Log(2, string.Format("Installation module '{0}'. Result {1}", moduleId, result));
                                }
                                else
                                {
                                    string invalues = install == null ? "null" : ParserJSON.GetStringIndented(install);
                                    QueryToServer.Log(2, string.Format("Installation module '{0}'. Result {1}, Details:\r\n{2}", moduleId, result, invalues));
                                }
                            }
                        }
                    }
                }
                
                QueryToServer.Log(2, "Installation from config was finished");
            }
            catch (Exception e)
            {
                // The same exception text is written at both log levels.
                QueryToServer.Log(0, e.ToString());
                QueryToServer.Log(2, e.ToString());
            }
        }
        /// <summary>
        /// Получить строку SQL-запроса для обновления/установки БД
        /// </summary>
        /// <returns>SQL-запрос</returns>
        public static string GetDbUpdateString()
        {
            // The do/while(false) lets every failed check break out to the shared fallback after
            // the loop. For example, a missing sqlDir key or a missing file both end in
            // DbUpdate.GetPluginDbUpdateString.
            do
            {
                string path_assembly = Assembly.GetExecutingAssembly().Location;
                string dir_assembly = Path.GetDirectoryName(path_assembly);

                string path_config = Path.Combine(dir_assembly, "install.config");
                if (!File.Exists(path_config))
                    break;
                string config = FileOperator.ReadTextFileUTF8(path_config);
                if (string.IsNullOrEmpty(config))
                    break;
                object oconfig = ParserJSON.Parse(config);
                Hashtable hconfig = oconfig as Hashtable;
                if (hconfig == null)
                    break;
                string sqlDir = Utils.IsNullString(hconfig["sqlDir"], "");
                if (string.IsNullOrEmpty(sqlDir))
                    break;
                string path_sqldir = Path.Combine(dir_assembly, sqlDir);
                if (Directory.Exists(path_sqldir))
                {
                    // Every *.sql file in the folder is read, in the order Directory.GetFiles
                    // returns them. When the folder has no such file, the fallback script is used.
                    string[] filenames = Directory.GetFiles(path_sqldir, "*.sql");
                    if (filenames.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < filenames.Length; i++)
                        {
                            string filename = filenames[i];
                            string query = FileOperator.ReadTextFileUTF8(filename);
                            sb.AppendLine(query);
                            // A GO batch separator is added unless the file already ends with one
                            // after trailing whitespace is trimmed. A file ending "END" gets "GO"
                            // appended, while one ending "GO\r\n" gets none. The check is
                            // case-sensitive, so a trailing "go" still gets another "GO".
                            if (!query.TrimEnd().EndsWith("GO"))
                            {
                                sb.AppendLine("GO");
                            }
                        }
                        return sb.ToString();
                    }
                }
            }
            while (false);
            return DbUpdate.GetPluginDbUpdateString();
        }
        
        /// <summary>
        /// Установить параметр TRUSTWORTHY в БД
        /// </summary>
        public static void SetTrustworthyToDB()
        {
            // Each name falls back to a default when the configuration has no value. The procedure
            // runs only for names that differ from their default, compared case-insensitively, so
            // default-named databases are never passed to it.
            string dbname = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBName"), "lanvaria");
            string dbnametemp = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameSettings"), "lanvaria_settings");
            string dbnamecc = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameCC"), "lanvaria_cc_temp");

            if (dbname.ToLower() != "lanvaria")
            {
                // Single quotes are doubled so the name stays inside the SQL string literal; for
                // example, O'Name becomes 'O''Name'.
                string query = string.Format(@"
exec dbo.WO_Database_SetTRUSTWORTHY
    @dbname = '{0}'
", dbname.Replace("'", "''"));
                DataSet outdata = null;
                // The returned DataSet is not inspected, so a failure here is not reported to the
                // caller.
                QueryToServer.ExecDbProcSelf(query, out outdata);
            }
            
            if (dbnametemp.ToLower() != "lanvaria_settings")
            {
                string query = string.Format(@"
exec dbo.WO_Database_SetTRUSTWORTHY
    @dbname = '{0}'
", dbnametemp.Replace("'", "''"));
                DataSet outdata = null;
                QueryToServer.ExecDbProcSelf(query, out outdata);
            }

            if (dbnamecc.ToLower() != "lanvaria_cc_temp")
            {
                string query = string.Format(@"
exec dbo.WO_Database_SetTRUSTWORTHY
    @dbname = '{0}'
", dbnamecc.Replace("'", "''"));
                DataSet outdata = null;
                QueryToServer.ExecDbProcSelf(query, out outdata);
            }
        }
        /// <summary>
        /// Установить доступы для совместимости с SQL 2000
        /// </summary>
        public static void SetGrantAccessForSQL2000()
        {
            string dbname = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBName"), "lanvaria");
            string dbnametemp = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameSettings"), "lanvaria_settings");
            string dbnamecc = Utils.IsNullString(QueryToServer.GetConfigurationValue("DBNameCC"), "lanvaria_cc_temp");

            {
                // This procedure runs on every call, without arguments and without any condition.
                string query = string.Format(@"exec dbo.WO_GrantExecuteForSQL2000");
                DataSet outdata = null;
                QueryToServer.ExecDbProcSelf(query, out outdata);
            }
        }

    }
}
