/*
 * Moves script-based dynamic methods between a module's manifest, the database and the script
 * runner. At install time, SaveFromModuleManifest reads each manifest entry and loads its
 * root.json from the module's Svc folder. It then writes the script and the parameter lists
 * through stored procedures. GetDynamicMethodsAll and GetDynamicMethod read those rows back into
 * DynMethodInfo objects. ExecDynamicMethod hands a DynMethodInfo to internal_ExecScript, which
 * copies the stored script into a temp folder beside the assembly, runs it with up to five input
 * strings and maps up to three outputs back to keys. IsPathInside bounds each folder that is built
 * from manifest or stored names.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel.Configuration;
using System.Collections;
using lanvaria.Objects;
using System.Collections.Generic;


namespace WebClientPlugin.DynamicMethods
{
    // Для работы с динамическими методами и запуска скриптов
    public class DynMethodService
    {


        /// <summary>
        /// Saves every usable dynamic method listed in manifesthash for moduleid, tagging each with
        /// the manifest "version", then runs the version filter procedure once. It returns true
        /// whenever it finishes. Failed saves are only logged, and exceptions from file reads or
        /// database calls reach the caller.
        /// </summary>
        public static bool SaveFromModuleManifest(string moduleid,  Hashtable manifesthash, string modulefilesdir)
        {
            // A missing version becomes "", which is still sent to both stored procedures.
            string verModule = Utils.IsNullString(manifesthash["version"], "");
            QueryToServer.Log(LogLevel.Important, string.Format("SaveFromModuleManifest 1: {0}", moduleid )); 

            // A missing "dynamicMethods" value, or one that is not an ArrayList, is replaced by an
            // empty list. The loop is then skipped, but the filter call below still runs for the
            // module.
            ArrayList methodlist = (manifesthash["dynamicMethods"] as ArrayList);
            if (methodlist == null)
                methodlist = new ArrayList();   // Нет методов - просто сделать их отсутствие

            // Script files are looked up under modulefilesdir/<svcScriptDir>/Svc/<scriptName>,
            // with svcScriptDir defaulting to "Scripts".
            string scriptdir = Utils.IsNullString(manifesthash["svcScriptDir"], "Scripts");
            string scriptrootdir = Path.Combine(modulefilesdir, scriptdir);
            for (int i = 0; i < methodlist.Count; i++)
            {
                // Entries that are not JSON objects are skipped without a log line.
                Hashtable methodelt = methodlist[i] as Hashtable;
                if (methodelt == null)
                    continue;

                Guid id = Utils.IsNullGuid(methodelt["id"], Guid.Empty);
                // name and description may be plain strings or per-language objects. When the
                // strict string read yields empty, the value is taken as a hashtable and resolved
                // through Service.GetLangValue.
                string name = Utils.IsNullStringStrict(methodelt["name"], "");
                if (string.IsNullOrEmpty(name))
                    name = Service.GetLangValue(methodelt["name"] as Hashtable);
                string description = Utils.IsNullStringStrict(methodelt["description"], "");
                if (string.IsNullOrEmpty(description))
                    description = Service.GetLangValue(methodelt["description"] as Hashtable);
                // The type is fixed to Script here, so each switch below takes its Script branch.
                DynMethodInfo.MethodType type = DynMethodInfo.MethodType.Script;

                string executor = "";
                string inputparams = "";
                string outputparams = "";
                string imagedata = "";
                switch (type)
                {
                    case DynMethodInfo.MethodType.Script:
                        executor = Utils.IsNullString( methodelt["scriptName"], "");
                        // Parameter lists are stored as JSON text. A missing or non-list value is
                        // passed to ParserJSON.GetString as null.
                        inputparams = ParserJSON.GetString(methodelt["inputParams"] as IList);
                        outputparams = ParserJSON.GetString(methodelt["outputParams"] as IList);
                        break;
                }

                QueryToServer.Log(LogLevel.Important, string.Format("SaveFromModuleManifest 2: {0}, {1}, {2}, {3}\r\n\t{4}\r\n\t{5}\r\n\t{6}", id, name, description, type, executor,
                    inputparams, outputparams ));


                // Читаем скрипт и записываем в поле imagedata
                bool scriptfound = false;
                // Each continue below ends this loop iteration. So a method with a blank
                // scriptName, a folder outside Svc, a missing folder or a missing root.json gets
                // no save call at all. The finally still logs "not found" before moving on.
                try
                {
                    switch (type)
                    {
                        case DynMethodInfo.MethodType.Script:
                            if (string.IsNullOrWhiteSpace(executor))
                                continue;
                            // For example, scriptrootdir "D:\mod\Scripts" and scriptName "calc"
                            // give "D:\mod\Scripts\Svc\calc". A scriptName such as "..\..\x"
                            // resolves outside Svc and is rejected by IsPathInside.
                            string execdir = Path.Combine(scriptrootdir, "Svc", executor);
                            if (!IsPathInside(Path.Combine(scriptrootdir, "Svc"), execdir))
                                continue;
                            if (!Directory.Exists(execdir))
                                continue;
                            string scriptfilepath = Path.Combine(execdir, "root.json");
                            if (!File.Exists(scriptfilepath))
                                continue;

                            scriptfound = true;
                            // The whole root.json text becomes imagedata and is stored with the
                            // method. Later runs write this database copy to a temp folder instead
                            // of reading the module folder.
                            imagedata = FileOperator.ReadTextFileUTF8(scriptfilepath);
                            break;
                    }
                }
                finally
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("SaveFromModuleManifest 3: Script {0}", scriptfound ? "found" : "not found"));
                }

                // Записываем его в базу
                string q = string.Format(
                @"
exec dbo.WO_InstalledModules_SaveDynamicMethod
    @modulecode = '{0}',
    @moduleversion = '{1}',
	@id = '{2}',
	@name = '{3}',
	@description = '{4}',
	@type = {5},
	@executor = '{6}',
    @inputparams = '{7}',
	@outputparams = '{8}',
    @imagedata = '{9}'
",
                                           Service.GetDbStr( moduleid ),
                                           Service.GetDbStr( verModule ),
                                           id.ToString(),
                                           Service.GetDbStr(name),
                                           Service.GetDbStr( description),
                                           (int)type,
                                           Service.GetDbStr(executor),
                                           Service.GetDbStr(inputparams),
                                           Service.GetDbStr( outputparams),
                                           Service.GetDbStr( imagedata ) );

                // Values go into the SQL text through string.Format. Each text value passes
                // through Service.GetDbStr first, while id and type are formatted directly.
                DataSet data = null;
                QueryToServer.ExecDbProcSelf(q, out data);
                // A save counts as a success only when the first table's first column is captioned
                // "res" (any case) and its first row holds the int 1. Any other shape, including a
                // 1 of another numeric type, is logged as an error, and the loop goes on with the
                // next method.
                if (data == null || data.Tables.Count == 0 || data.Tables[0].Columns.Count == 0
                    || data.Tables[0].Columns[0].Caption.ToLower() != "res"
                    || data.Tables[0].Rows.Count == 0 || data.Tables[0].Rows[0].IsNull(0)
                    || !(data.Tables[0].Rows[0].ItemArray[0] is int)
                    || Utils.IsNullInt(data.Tables[0].Rows[0].ItemArray[0], 0) != 1)
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("SaveFromModuleManifest 4: Method save db error"));
                }
                else
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("SaveFromModuleManifest 4: Method save db success"));
                }
            }

            // Удаляем методы, не указанные в манифесте текущей версии
            {
                // Runs once, after all saves, with the module code and the manifest version. Its
                // result set is not examined.
                string q = string.Format(
@"
exec dbo.WO_InstalledModules_FilterDynamicMethodsByVersion
    @modulecode = '{0}',
    @moduleversion = '{1}'
",
                                       Service.GetDbStr(moduleid),
                                       Service.GetDbStr(verModule) );

                DataSet data = null;
                QueryToServer.ExecDbProcSelf(q, out data);
            
            }

            return true;
        }


        // Получить список всех динамических методов
        public static List<DynMethodInfo> GetDynamicMethodsAll()
        {
            // Lists every stored method without its script text. Database problems give an empty
            // list, never null.
            QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethodsAll 1"));

            List<DynMethodInfo> ret = new List<DynMethodInfo>();

            // Получаем данные  
            string q = "exec dbo.WO_InstalledModules_GetDynamicMethodsAll"; 
            DataSet data = null;
            QueryToServer.ExecDbProcSelf(q,  out data);
            // The result is accepted only if the first column is captioned "id" and the first
            // row's first value is non-null. An empty table is therefore treated as an error and
            // gives an empty list.
            if (data == null || data.Tables.Count==0 || data.Tables[0].Columns.Count == 0
                || data.Tables[0].Columns[0].Caption.ToLower() != "id"
                || data.Tables[0].Rows.Count == 0 || data.Tables[0].Rows[0].IsNull(0))
            {
                // These flags are rebuilt only to show in the log which check failed.
                bool noTables = data == null || data.Tables.Count == 0;
                bool noColumns = noTables || data.Tables[0].Columns.Count == 0;
                bool noRows = noTables || data.Tables[0].Rows.Count == 0;
                QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethodsAll 2: db error - {0}, {1}, {2}, {3}, {4}, {5}", data == null, noTables, noColumns,
                    !noColumns && data.Tables[0].Columns[0].Caption.ToLower() != "res",
                    noRows, !noRows && data.Tables[0].Rows[0].IsNull(0)));
                return ret;
            }

            // Columns are read by name: id, modulecode, name, descr, type, executor, inputparams
            // and outputparams. imagedata is not read, so ImageData stays null on every returned
            // item.
            DataTable dt = data.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    DynMethodInfo mi = new DynMethodInfo();
                    mi.Id = Utils.IsNullGuid(dt.Rows[i]["id"], Guid.Empty);
                    mi.ModuleCode = Utils.IsNullString(dt.Rows[i]["modulecode"], "");
                    mi.Name = Utils.IsNullString(dt.Rows[i]["name"], "");
                    mi.Description = Utils.IsNullString(dt.Rows[i]["descr"], "");
                    // An integer type is cast without a range check. An unknown value later makes
                    // ExecDynamicMethod return null.
                    mi.Type = (DynMethodInfo.MethodType)Utils.IsNullInt(dt.Rows[i]["type"], 0);
                    mi.Executor  = Utils.IsNullString(dt.Rows[i]["executor"], "");
                    string inputparams = Utils.IsNullString(dt.Rows[i]["inputparams"], "");
                    mi.InputParams = new List<Hashtable>();
                    // Parameter JSON that fails to parse is logged and leaves an empty list.
                    // Parsed values that are not lists, and list items that are not objects, are
                    // dropped silently; for example, '[{"key":"a"},5]' gives one item.
                    try
                    {
                        object o = ParserJSON.Parse(inputparams);
                        if (o is IList)
                        {
                            IList l = o as IList;
                            for (int it = 0; it < l.Count; it++)
                            {
                                Hashtable item = l[it] as Hashtable;
                                if (item != null)
                                    mi.InputParams.Add(item);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethodsAll 3: exception {0}", e.ToString()));
                    }

                    // Output parameters follow the same rules as the input ones, each in its own
                    // try, so a bad input list does not stop the outputs from being read.
                    string outputparams = Utils.IsNullString(dt.Rows[i]["outputparams"], "");
                    mi.OutputParams = new List<Hashtable>();
                    try
                    {
                        object o = ParserJSON.Parse(outputparams);
                        if (o is IList)
                        {
                            IList l = o as IList;
                            for (int it = 0; it < l.Count; it++)
                            {
                                Hashtable item = l[it] as Hashtable;
                                if (item != null)
                                    mi.OutputParams.Add(item);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethodsAll 4: exception {0}", e.ToString()));
                    }
                    
                    QueryToServer.Log(LogLevel.Important, 
                        string.Format("GetDynamicMethodsAll 5: method read {0}, {1}, {2}, {3}, {4}\r\n\t{5}\r\n\t{6} items. {7}\r\n\t{8} items {9}",
                            mi.Id, mi.ModuleCode, mi.Name, mi.Description, mi.Type, mi.Executor
                            , mi.InputParams != null ? mi.InputParams.Count.ToString() : "null"
                            , inputparams 
                            , mi.OutputParams != null ? mi.OutputParams.Count.ToString() : "null"
                            , outputparams ));

                    // A row that throws outside the two parameter blocks is skipped by the empty
                    // catch below, with no log line, and the remaining rows are still read.
                    ret.Add(mi);
                }
                catch 
                {
                }
            
            }

            return ret;
        }


        // Получить  динамический метод
        public static DynMethodInfo GetDynamicMethod(Guid idMethod, bool returnImageData)
        {
            // Reads one method by id and returns null when the row is missing or reading throws.
            // returnImageData is sent as @returnimage 1 or 0 and also decides whether the
            // imagedata column is read.
            QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethod ({0}) 1", idMethod));

            DynMethodInfo mi = null;

            // Получаем данные  
            string q = string.Format(@"
exec dbo.WO_InstalledModules_GetDynamicMethod
@id = '{0}',
@returnimage = {1}
", idMethod, returnImageData ? 1 : 0);
            DataSet data = null;
            QueryToServer.ExecDbProcSelf(q, out data);
            // Uses the same shape check as GetDynamicMethodsAll, so an unknown id gives an empty
            // result and so null.
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Columns.Count == 0
                || data.Tables[0].Columns[0].Caption.ToLower() != "id"
                || data.Tables[0].Rows.Count == 0 || data.Tables[0].Rows[0].IsNull(0))
            {
                bool noTables = data == null || data.Tables.Count == 0;
                bool noColumns = noTables || data.Tables[0].Columns.Count == 0;
                bool noRows = noTables || data.Tables[0].Rows.Count == 0;
                QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethodsAll 2: db error - {0}, {1}, {2}, {3}, {4}, {5}", data == null, noTables, noColumns,
                    !noColumns && data.Tables[0].Columns[0].Caption.ToLower() != "res",
                    noRows, !noRows && data.Tables[0].Rows[0].IsNull(0)));
                return null;
            }
            try
            {
                // Only the first row is used; any further rows are ignored.
                DataTable dt = data.Tables[0];
                mi = new DynMethodInfo();
                mi.Id = Utils.IsNullGuid(dt.Rows[0]["id"], Guid.Empty);
                mi.ModuleCode = Utils.IsNullString(dt.Rows[0]["modulecode"], "");
                mi.Name = Utils.IsNullString(dt.Rows[0]["name"], "");
                mi.Description = Utils.IsNullString(dt.Rows[0]["descr"], "");
                mi.Type = (DynMethodInfo.MethodType)Utils.IsNullInt(dt.Rows[0]["type"], 0);
                mi.Executor = Utils.IsNullString(dt.Rows[0]["executor"], "");

                // When returnImageData is false, ImageData stays null, which internal_ExecScript
                // treats as no script. Pass true when the result will be run.
                if (returnImageData)
                    mi.ImageData = Utils.IsNullString(dt.Rows[0]["imagedata"], "");

                string inputparams = Utils.IsNullString(dt.Rows[0]["inputparams"], "");
                mi.InputParams = new List<Hashtable>();
                // A parse failure is logged and leaves an empty list, and the method is still
                // returned.
                try
                {
                    object o = ParserJSON.Parse(inputparams);
                    if (o is IList)
                    {
                        IList l = o as IList;
                        for (int it = 0; it < l.Count; it++)
                        {
                            Hashtable item = l[it] as Hashtable;
                            if (item != null)
                                mi.InputParams.Add(item);
                        }
                    }
                }
                catch (Exception e)
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethod 3: exception {0}", e.ToString()));
                }

                string outputparams = Utils.IsNullString(dt.Rows[0]["outputparams"], "");
                mi.OutputParams = new List<Hashtable>();
                try
                {
                    object o = ParserJSON.Parse(outputparams);
                    if (o is IList)
                    {
                        IList l = o as IList;
                        for (int it = 0; it < l.Count; it++)
                        {
                            Hashtable item = l[it] as Hashtable;
                            if (item != null)
                                mi.OutputParams.Add(item);
                        }
                    }
                }
                catch (Exception e)
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethod 4: exception {0}", e.ToString()));
                }

                QueryToServer.Log(LogLevel.Important, 
                    string.Format("GetDynamicMethodsAll 5: method read {0}, {1}, {2}, {3}, {4}\r\n\t{5}\r\n\t{6} items. {7}\r\n\t{8} items {9}",
                        mi.Id, mi.ModuleCode, mi.Name, mi.Description, mi.Type, mi.Executor
                        , mi.InputParams != null ? mi.InputParams.Count.ToString() : "null"
                        , inputparams
                        , mi.OutputParams != null ? mi.OutputParams.Count.ToString() : "null"
                        , outputparams));

                return mi;
            }
            catch( Exception e )
            {
                // Any other failure, for instance a missing column, is logged and gives null.
                QueryToServer.Log(LogLevel.Important, string.Format("GetDynamicMethod 6: exception {0}", e.ToString()));
                return null;
            }
        }


        // Выполнить динамический метод.
        // Надо обязательно заполнить поле methodInfo.
        // inputParams - hashtable со значениями входных параметров
        public static Hashtable ExecDynamicMethod(Guid idMethod, DynMethodInfo methodInfo, Hashtable inputParams)
        {
            // idMethod appears only in this log line. The method that runs is methodInfo, which
            // the caller must already have loaded, for example with GetDynamicMethod(id, true).
            QueryToServer.Log(LogLevel.Important, string.Format("ExecDynamicMethod ({0}) 1: methodInfo={1}, inputParams={2}", idMethod,
                methodInfo != null ? methodInfo.Id.ToString() : "null",
                inputParams != null ? inputParams.Count.ToString() + " elts" : "null"
             ));

            if (methodInfo == null)
            {
                QueryToServer.Log(LogLevel.Important, string.Format("ExecDynamicMethod 2: return null"));
                return null;
            }

            // Only Script has a branch. Any other Type value falls through to the null return
            // below.
            switch (methodInfo.Type)
            {
                case DynMethodInfo.MethodType.Script:
                    {
                        return internal_ExecScript(methodInfo, inputParams);
                    }
            }

            QueryToServer.Log(LogLevel.Important, string.Format("ExecDynamicMethod 3: return null"));
            return null;
        }
    
        // Запуск скрипта , если он есть в image
        public static Hashtable internal_ExecScript(DynMethodInfo methodInfo, Hashtable inputParams)
        {
            // Expects methodInfo.InputParams and OutputParams to be lists, and inputParams to be
            // non-null whenever InputParams has items.
            QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript ({0}) 1", methodInfo.Id));

            Hashtable outputParams = new Hashtable();

            // The script always receives five positional argument slots. Unused slots stay null
            // and show as empty in the log.
            string[] pars = new string[5];
            for (int i = 0; i < methodInfo.InputParams.Count;  i++ )
            {
                if (i >= 5)
                    break;

                Hashtable item = methodInfo.InputParams[i];
                // A parameter without "key" uses its 1-based position as key. For example,
                // InputParams [{key:"a"},{}] with inputParams {a:5,"2":"x"} gives pars
                // ["5","x",null,null,null].
                string key = Utils.IsNullString(item["key"], string.Format("{0}", i + 1) );
                object val = inputParams[key];
                // A value missing from inputParams becomes ""; other values are passed as their
                // ToString text.
                pars[i] =  val != null ? val.ToString() : "";
            }

            QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript 2: StartParams: {{{0}}}", string.Join(", ", pars) ));

            // Получаем путь к  корневой папке скрипта
            bool scriptfound = false;
            string execdir = "";
            string scriptfile = "";  // path
            try
            {
                // A blank executor or empty ImageData returns null before anything is written, and
                // the finally logs "not found".
                string executor = methodInfo.Executor;
                if (string.IsNullOrWhiteSpace(executor))
                    return null;
                if (string.IsNullOrWhiteSpace(methodInfo.ImageData))
                    return null;

                // Scripts run from a copy under <assembly
                // folder>\Temp\Scripts\<module>\Svc\<executor>, not from the module files.
                string tempdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The characters ?, \, *, : and . in the module code become _, so "shop.v2"
                // becomes "shop_v2". An empty module code adds no folder level, so svcdir becomes
                // Temp\Scripts\Svc.
                string modulecodedir = methodInfo.ModuleCode.Replace("?", "_").Replace("\\", "_").Replace("*", "_").Replace(":", "_").Replace(".", "_");

                string scriptsroot = Path.Combine(new string[] { tempdir, "Temp", "Scripts" });
                string svcdir = Path.Combine(new string[] { scriptsroot, modulecodedir, "Svc" });
                execdir = Path.Combine(svcdir, executor);
                // Both checks must pass: the module folder must lie under Scripts, and the
                // executor folder must lie strictly under Svc.
                if (!IsPathInside(scriptsroot, svcdir) || !IsPathInside(svcdir, execdir))
                    return null;
                if (!Directory.Exists(execdir))
                    Directory.CreateDirectory(execdir);

                scriptfile = Path.Combine(execdir, "root.json");
                // root.json is rewritten only when it is absent or when its MD5 differs from the
                // MD5 of the UTF-8 bytes of ImageData, so an unchanged script is not written again
                // on each call.
                if (!File.Exists(scriptfile) || FileOperator.GetFileMD5(scriptfile) != Crypt.GetMD5(Encoding.UTF8.GetBytes(methodInfo.ImageData)))
                { 
                    FileOperator.WriteTextFileUTF8(scriptfile, methodInfo.ImageData );
                }

                scriptfound = true;
                
            }
            finally
            {
                QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript 3: Script {0}", scriptfound ? "found" : "not found"));
            }
            QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript 4: Script path = {0}", scriptfile)); 

            string[] outpars = null;
            // ExecSvcScript is given the folder, not the file. If it fails or returns no output
            // array, the result is null rather than an empty table.
            bool res = QueryToServer.ExecSvcScript(execdir, pars, out outpars, false, 60);
            if (!res || outpars == null)
            {
                QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript 5: Script result = {0}, retparams = {1}", 
                    res, outpars == null ? "null" : outpars.Length.ToString() + " elts"));
                return null;
            }

            // Формируем hashtable выходных параметров. Только первые 3 !
            for (int i = 0; i < methodInfo.OutputParams.Count; i++)
            {
                // Outputs are matched by position: outpars[i] goes to the key of OutputParams[i],
                // which falls back to "1".."3". Script outputs beyond those mapped appear only in
                // the log.
                if (i >= 3)
                    break;

                Hashtable item = methodInfo.OutputParams[i];
                string key = Utils.IsNullString(item["key"], string.Format("{0}", i + 1));
                outputParams[key] = outpars[i];
                 
            } // /for
            QueryToServer.Log(LogLevel.Important, string.Format("internal_ExecScript 6: Script output = {{{0}}}", string.Join(", ", outpars) ));

            return outputParams;
        }

        // Проверка, что путь лежит внутри указанной папки
        private static bool IsPathInside(string baseDir, string path)
        {
            // Both paths are made absolute (resolving ".."), stripped of trailing separators and
            // given exactly one back. So "Svc" matches "Svc\calc" but not "Svc2". The length test
            // rejects the base folder itself, and the match ignores case; for example, base
            // C:\m\Svc with path C:\m\Svc\..\x gives C:\m\x\ and false.
            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basefull = Path.GetFullPath(baseDir).TrimEnd(seps) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(seps) + Path.DirectorySeparatorChar;
            return full.Length > basefull.Length && full.StartsWith(basefull, StringComparison.OrdinalIgnoreCase);
        }
    
    
    }
}
