/*
 * Runs a module's start-up script once, outside the stored dynamic methods. Apply reads
 * "scriptOnStart" from the manifest and loads that script's root.json from the module's Svc folder
 * into a temporary DynMethodInfo. It hands this to DynMethodService.internal_ExecScript with no
 * inputs and ignores the outputs. Failures are logged and swallowed, so the caller carries on.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Collections.Generic;
using System.IO;
using lanvaria.Objects;
using WebClientPlugin.DynamicMethods;

namespace WebClientPlugin.DynamicMethods
{
    // Запускает при старте службы сервера скрипт (не уст-ся как Динамический метод)
    public class ScriptOnStart
    {
        // Выполнить скрипт при старте
        // manifesthash - хеш-таблица из манифеста плагина.
        public static void Apply(string moduleid, Hashtable manifesthash, string modulefilesdir)
        {
            try
            {
                // A missing or non-string value means the module has no start script, and nothing
                // is logged.
                string executor = manifesthash["scriptOnStart"] as string;
                if (string.IsNullOrWhiteSpace(executor))
                    return;

                string scriptdir = Utils.IsNullString(manifesthash["svcScriptDir"], "Scripts");
                string scriptrootdir = Path.Combine(modulefilesdir, scriptdir);

                // Type keeps its default, Script. The empty ModuleCode makes internal_ExecScript
                // copy the script to Temp\Scripts\Svc\<executor>, a folder that has no
                // module-level part in its path.
                DynMethodInfo methodInfo = new DynMethodInfo();
                methodInfo.Id = Guid.Empty;
                methodInfo.ModuleCode = "";
                methodInfo.Name = "OnStart";
                methodInfo.Description = "Execute on start";
                methodInfo.Executor = executor;
                // With empty parameter lists, the script gets five null argument slots and no
                // outputs are mapped.
                methodInfo.InputParams = new List<Hashtable>();
                methodInfo.OutputParams = new List<Hashtable>();


                // Читаем скрипт и записываем в поле
                bool scriptfound = false;
                // Each return below leaves Apply without running anything, while the finally still
                // logs "not found".
                try
                {
                    string execdir = Path.Combine(scriptrootdir, "Svc", executor);
                    if (!IsPathInside(Path.Combine(scriptrootdir, "Svc"), execdir))
                        return;
                    if (!Directory.Exists(execdir))
                        return;
                    string scriptfilepath = Path.Combine(execdir, "root.json");
                    if (!File.Exists(scriptfilepath))
                        return;

                    methodInfo.ImageData = FileOperator.ReadTextFileUTF8(scriptfilepath);

                    scriptfound = true;
                }
                finally
                {
                    QueryToServer.Log(LogLevel.Important, string.Format("ScriptOnStart.Apply: Script {0} {1}", executor, scriptfound ? "found" : "not found"));
                }

                Hashtable inputparams = new Hashtable(); // server-side - без айдишников
                // запускаем скрипт
                DynMethodService.internal_ExecScript(methodInfo, inputparams);
            }
            catch (Exception e)
            {
                QueryToServer.Log(LogLevel.Important, string.Format("ScriptOnStart.Apply error: {0}", e.ToString() ));
            }
        }

        // Проверка, что путь лежит внутри указанной папки
        private static bool IsPathInside(string baseDir, string path)
        {
            // Works like DynMethodService.IsPathInside: after resolving full paths, path must lie
            // strictly below baseDir, and case is ignored.
            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basefull = Path.GetFullPath(baseDir).TrimEnd(seps) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(seps) + Path.DirectorySeparatorChar;
            return full.Length > basefull.Length && full.StartsWith(basefull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
