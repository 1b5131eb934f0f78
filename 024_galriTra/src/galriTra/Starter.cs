/*
 * Makes sure .NET Framework 4.0 is usable before starting the client. Main first creates a copy of
 * the client starter's config migrated to the v4.0 runtime. It then checks the framework silently,
 * through the registry and a separate tester program. If the framework is present, the v4 starter
 * is launched. If it is missing, an installer is found and run quietly, the check is repeated, and
 * the copier program is started; if the check itself could not run, it is repeated with messages
 * shown. A static installer path is shared by DownloadFW4 and InstallFW4, and the Registry_
 * helpers keep values under one per-user key.
 */
using System;
using System.IO;

using System.Diagnostics;
using System.Security.Principal;
using System.Threading;

using System.Windows.Forms;

namespace galriTra
{
    public class Starter
    {
        ////////////////////////////////////////////////////////////////////////
        //      MAIN
        ////////////////////////////////////////////////////////////////////////
        //------------------------------------------------------------------------------
        [STAThread]
        static void Main()
        {
            bool alreadyfound = false;

            // Stops here when neither config exists or the copy or migration fails; CheckConfig
            // has already shown the reason.
            bool ok = CheckConfig(ref alreadyfound, false);
            if (!ok)
                return;

            bool catched = false;
            // The first check is silent. catched tells "framework not found" (false) apart from
            // "check could not run", which is set on a registry error or on a missing, failing or
            // throwing tester.
            ok = CheckFW4(ref catched, true);
            if (!ok)
            {
                if (!catched)
                {
                    // Framework not installed: locate an installer, run it and wait, then check
                    // again with messages on. Any failed step ends the program.
                    ok = DownloadFW4(false);
                    if (!ok)
                        return;

                    ok = InstallFW4(false);
                    if (!ok)
                        return;

                    bool catched1 = false;
                    ok = CheckFW4(ref catched1, false);
                    if (!ok)
                        return;

                    // After a fresh install the copier program is started instead of the client,
                    // and this launcher exits without waiting for it.
                    StartCopier(false);
                    return;
                }


                // The check could not run. Repeating it with silent false shows the user the error
                // messages the first pass suppressed, and the launcher then exits.
                CheckFW4(ref catched, false);
                return;
            }

            // The framework is confirmed, so the migrated v4 starter is launched.
            StartClient();

        }

        ////////////////////////////////////////////////////////////////////////
        //      COMMON
        ////////////////////////////////////////////////////////////////////////
        //------------------------------------------------------------------------------
        private static bool CheckConfig(ref bool alreadyfound, bool silent)
        {

            // Returns true when the v4 config already exists or was just created; alreadyfound
            // tells which. An existing v4 copy is never migrated again, so redoing the migration
            // needs that file deleted first.
            string sStartername3 = "lanvaria.ClientStarter.exe.config";
            string Path3 = Path.Combine(Application.StartupPath, sStartername3);

            string sStartername4 = "lanvaria.ClientStarter4.exe.config";
            string Path4 = Path.Combine(Application.StartupPath, sStartername4);

            if (File.Exists(Path4)) // already exists
            {
                alreadyfound = true;
                return true;
            }
            else // not
            {
                if (!File.Exists(Path3)) // something goes wrong - we don't find source
                {
                    if (!silent)
                        MessageBox.Show(null, "Не найден конфигурационный файл lanvaria.ClientStarter.exe.config",
                                       "Lanvaria Update", MessageBoxButtons.OK);
                    return false;
                }
                else // try to copy config
                {

                    try
                    {
                        // The branch above has ruled out an existing target for this
                        // non-overwriting copy. Any exception from the copy, load or save falls to
                        // the catch below, which shows a message.
                        File.Copy(Path3, Path4);
                        if (!File.Exists(Path4))  // something goes wrong - we don't create destination
                        {
                            if (!silent)
                                MessageBox.Show(null, "Не удалось скопировать конфигурационный файл",
                                             "Lanvaria Update", MessageBoxButtons.OK);
                            return false;
                        }

                        // Clears attributes copied from the source, such as read-only, so that
                        // Save below can overwrite the file.
                        File.SetAttributes(Path4, FileAttributes.Normal);

                        System.Xml.XmlDocument doc4 = new System.Xml.XmlDocument();
                        doc4.Load(Path4);

                        // Walks top-level nodes backwards because CheckUpdateNodes can remove
                        // nodes. The migrated document then replaces the copy in place.
                        for (int i = doc4.ChildNodes.Count - 1; i >= 0; i--)
                            CheckUpdateNodes(doc4, doc4.ChildNodes[i]);
                        doc4.Save(Path4);

                        alreadyfound = false;
                        return true;
                    }
                    catch (Exception exc)
                    {
                        if (!silent)
                            MessageBox.Show(null, String.Format("Ошибка при операции с конфигурационным файлом: {0}\r\n\r\nПопробуйте еще раз или проведите операцию вручную.", exc.Message),
                                                    "Lanvaria Update", MessageBoxButtons.OK);
                        return false;
                    }

                }


            }

        }

        //------------------------------------------------------------------------------
        private static void CheckUpdateNodes(System.Xml.XmlDocument doc4, System.Xml.XmlNode node)
        {
            // Recursively replaces each supportedRuntime element with a comment holding its XML,
            // and adds a v4.0 supportedRuntime to each startup element. Non-element nodes such as
            // text and comments are skipped, so the added comments are never touched again.
            if (node.NodeType != System.Xml.XmlNodeType.Element) return;

            if (node.Name == "supportedRuntime")
            {
                // Example: <startup><supportedRuntime version="v2.0.50727"/></startup> ends as
                // <startup><!-- auto-migration <supportedRuntime version="v2.0.50727" />
                // --><supportedRuntime version="v4.0" sku=".NETFramework,Version=v4.0"
                // /></startup>.
                System.Xml.XmlComment comment = doc4.CreateComment(string.Format(" auto-migration {0} ", node.OuterXml));
                node.ParentNode.AppendChild(comment);
                if (node.ParentNode != null)
                    node.ParentNode.RemoveChild(node);

                return;
            }

            // Children are handled first and backwards, so a removal only shifts nodes already
            // visited. The element added below is appended after this loop, so it is never itself
            // commented out.
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
                CheckUpdateNodes(doc4, node.ChildNodes[i]);


            // Adds one new element per startup element, whether or not that element held a
            // supportedRuntime before.
            if (node.Name == "startup")
            {
                System.Xml.XmlElement elem4 = doc4.CreateElement("supportedRuntime");

                System.Xml.XmlAttribute attr4 = doc4.CreateAttribute("version");
                attr4.Value = "v4.0";
                elem4.Attributes.Append(attr4);

                System.Xml.XmlAttribute attr5 = doc4.CreateAttribute("sku");
                attr5.Value = ".NETFramework,Version=v4.0";
                elem4.Attributes.Append(attr5);

                node.AppendChild(elem4);
            }

        }

        //------------------------------------------------------------------------------
        static private bool CheckFW4(ref bool catched, bool silent)
        {
            // Returns true only when the tester program reports success, which follows a passed
            // registry check or a registry error. On failure it shows messages unless silent is
            // true.
            bool notest = false;
            Microsoft.Win32.RegistryKey rkb = null;
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                bool isfw = false;

                // Probes each subkey of the v4 Full key; the first one with an Install value of 1
                // counts as installed.
                rkb = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                if (rkb != null)
                {
                    string[] keys = rkb.GetSubKeyNames();
                    for (int n = 0; n < keys.Length; n++)
                    {
                        rk = rkb.OpenSubKey(keys[n]);
                        if (rk != null)
                        {
                            // The default 0 is boxed as int, and a DWORD value also comes back as
                            // int, so Equals(1) matches only an int 1; a string "1" would not
                            // match.
                            object o = rk.GetValue("Install", 0);
                            // Closed and nulled at once, so the finally block does not close it
                            // again and the next iteration can reuse the variable.
                            rk.Close(); rk = null;
                            if (o.Equals(1))
                            {
                                isfw = true;
                                break;
                            }
                        }
                    }
                }

                if (!isfw)
                {
                    if (!silent)
                        MessageBox.Show(null, "Для работы приложения требуется .NET Framework 4.0.\r\n",
                                         "Lanvaria Update", MessageBoxButtons.OK);
                    return false;
                }

                if (notest)
                    return true;
            }
            catch (Exception exc)
            {
                if (!silent)
                    MessageBox.Show(null, String.Format("Невозможно получить доступ к реестру для проверки наличия Framework 4.0.\r\n\r\n{0}", exc.Message),
                                            "Lanvaria Update", MessageBoxButtons.OK);
                // A registry error does not return here. Control falls through to the tester run
                // below, which alone then decides the result.
                catched = true;
            }
            finally
            {
                if (rkb != null) rkb.Close();
                if (rk != null) rk.Close();
            }

            try
            {
                string sTestername = "lanvaria.TesterFW4.exe";
                string Path = System.IO.Path.Combine(Application.StartupPath, sTestername);

                if (!File.Exists(Path))
                {
                    if (!silent)
                        MessageBox.Show(null, "Не найден файл lanvaria.TesterFW4.exe\r\n\r\n" + Path,
                                               "Lanvaria Update", MessageBoxButtons.OK);
                    catched = true;
                    return false;
                }

                // The tester runs hidden with its standard output redirected, which requires
                // UseShellExecute to be false.
                ProcessStartInfo startInfo = new ProcessStartInfo(Path);

                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.ErrorDialog = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                Process slave = Process.Start(startInfo);
                if (slave == null)
                {
                    if (!silent)
                        MessageBox.Show(null, "Невозможно запустить lanvaria.TesterFW4.exe.",
                                                "Lanvaria Update", MessageBoxButtons.OK);
                    catched = true;
                    return false;
                }
                ManualResetEvent ev = new ManualResetEvent(false);
                // Polls every 10 ms on an event that is never set, so this is a plain wait until
                // the tester exits; its output is read only afterwards.
                while (!slave.HasExited)
                    ev.WaitOne(10, false);

                string r = slave.StandardOutput.ReadToEnd();

                // Success is any output that begins with "200 OK". Anything else counts as a
                // missing framework, without setting catched.
                if (r.StartsWith("200 OK"))
                    return true;
                else
                {
                    if (!silent)
                        MessageBox.Show(null, "Для работы приложения требуется .NET Framework 4.0.",
                                                        "Lanvaria Update", MessageBoxButtons.OK);
                    return false;
                }

            }
            catch (Exception exc)
            {
                if (!silent)
                    MessageBox.Show(null, String.Format("Ошибка при запуске приложения lanvaria.TestFW4.exe: {0}.\r\n\r\nПроверьте наличие установленного .NET Framework 4.0.", exc.Message),
                                                "Lanvaria Update", MessageBoxButtons.OK);
                catched = true;
                return false;
            }


        }

        //------------------------------------------------------------------------------
        public static void Registry_Set(string key, object val)
        {
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                // Values live under HKCU Software\lanvaria\FW. CreateSubKey creates the key if it
                // is missing, and any error is swallowed.
                rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\FW");
                if (rk != null)
                {
                    rk.SetValue(key, val);
                    rk.Close();
                }
            }
            catch (Exception)
            {
                if (rk != null) rk.Close();
            }

        }

        //------------------------------------------------------------------------------
        public static string Registry_GetString(string key, string def)
        {
            // Returns def when the key or value is missing, or on any error, including a stored
            // value that is not a string and fails the cast.
            string result = def;
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\lanvaria\\FW");
                if (rk != null)
                {
                    result = (string)rk.GetValue(key, def);
                    rk.Close();
                }
            }
            catch (Exception)
            {
                if (rk != null) rk.Close();
            }

            return result;

        }

        //------------------------------------------------------------------------------
        public static void Registry_DeleteValue(string key)
        {
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                // Opened with CreateSubKey so that the key exists for writing; DeleteValue with
                // false does nothing when the value is absent.
                rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\FW");
                if (rk != null)
                {
                    rk.DeleteValue(key, false);
                    rk.Close();
                }
            }
            catch (Exception)
            {
                if (rk != null) rk.Close();
            }
        }

        /// <summary>
        /// Holds the installer chosen by DownloadFW4 and run by InstallFW4, so DownloadFW4 must
        /// succeed first; an empty string means none was found.
        /// </summary>
        static private string m_FwInstallerPath = "";

        //------------------------------------------------------------------------------
        static private bool DownloadFW4(bool silent)
        {

            // A path stored under InstallerPath is used as is while the file still exists. A stale
            // path is dropped and the local search below runs instead.
            m_FwInstallerPath = Starter.Registry_GetString("InstallerPath", "");
            if (m_FwInstallerPath != "" && !File.Exists(m_FwInstallerPath))
                m_FwInstallerPath = "";

            bool checkcandidate = (m_FwInstallerPath != "");
            if (!checkcandidate)
            {
                string sInfo = "Для продолжения необходимо установить Framework 4.0.\r\n\r\nСкачать установщик можно здесь:\r\nhttp://www.microsoft.com/en-us/download/details.aspx?id=17718";

                // The full installer next to the program wins and is used without asking. The web
                // installer comes second and needs the user's consent.
                string pathfull = Path.Combine(Application.StartupPath, "dotNetFx40_Full_x86_x64.exe");
                string pathweb = Path.Combine(Application.StartupPath, "dotNetFx40_Full_websetup.exe");
                if (File.Exists(pathfull))
                {
                    m_FwInstallerPath = pathfull;
                    return true;
                }

                if (File.Exists(pathweb))
                {

                    string s1 = "Необходимо установить Framework 4.0.\r\n\r\nСкачать c www.microsoft.com и установить прямо сейчас (~48 МБ)?";
                    // This Yes/No prompt is shown even when silent is true; only the follow-up
                    // info message depends on silent.
                    DialogResult dr = System.Windows.Forms.MessageBox.Show(null, s1, "Lanvaria Update",
                                                                           MessageBoxButtons.YesNo,
                                                                           MessageBoxIcon.Question,
                                                                           MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.No)
                    {
                        if (!silent)
                            MessageBox.Show(null, sInfo, "Lanvaria Update");
                        return false;
                    }
                    else
                    {
                        m_FwInstallerPath = pathweb;
                        return true;
                    }
                }

                // Neither installer was found, so the info text tells the user where to get one
                // and Main then ends.
                if (!silent)
                    MessageBox.Show(null, sInfo, "Lanvaria Update");
                return false;
            }
            return true;
        }

        //------------------------------------------------------------------------------
        static private bool InstallFW4(bool silent)
        {
            // A path that has vanished since DownloadFW4 is reported instead of started.
            if (!File.Exists(m_FwInstallerPath))
            {
                if (!silent)
                    MessageBox.Show(null, String.Format("Ошибка при запуске установщика .NET Framework 4.0.\r\n\r\nНе удалось найти путь '{0}'", m_FwInstallerPath),
                                            "Lanvaria Update", MessageBoxButtons.OK);
                return false;
            }

            ProcessStartInfo si = new ProcessStartInfo(m_FwInstallerPath);
            // The .NET installer's /q runs it with no UI and /norestart stops it from rebooting,
            // so the status window below is the only sign of progress.
            si.Arguments = " /q /norestart";
            Process p = Process.Start(si);
            if (p == null)
            {
                if (!silent)
                    MessageBox.Show(null, "Ошибка при запуске установщика .NET Framework 4.0",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                return false;
            }

            // The status window sits bottom-right while WaitForExit blocks this thread until the
            // installer ends. StopShow then lifts the window's close guard and closes it.
            InstallForm ifrm2 = new InstallForm();
            string sInfo = "Идет установка .NET Framework 4.0...";
            ifrm2.SetText(sInfo);
            ifrm2.Show();

            p.WaitForExit();

            ifrm2.StopShow();
            // The stored path is cleared after every finished run. Success is judged by Main's
            // following CheckFW4 call, not by the installer's exit code.
            Starter.Registry_DeleteValue("InstallerPath");
            return true;
        }

        //------------------------------------------------------------------------------
        static private bool StartCopier(bool silent)
        {
            // Starts the copier next to the program and returns at once. Returns false, with a
            // message unless silent is true, when the file is missing or no process starts.
            string sCopiername = "lanvaria.ClientCopier.exe";
            string Path = System.IO.Path.Combine(Application.StartupPath, sCopiername);

            if (!File.Exists(Path))
            {
                if (!silent)
                    MessageBox.Show(null, "Ошибка при перезапуске приложения.\r\n\r\nНе удалось найти сборку lanvaria.ClientCopier.exe.",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                return false;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(Path);
            Process slave = Process.Start(startInfo);
            if (slave == null)
            {
                if (!silent)
                    MessageBox.Show(null, "Ошибка при перезапуске приложения.\r\n\r\nЗапуск lanvaria.ClientCopier.exe завершился неудачей.",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------------
        static private void StartClient()
        {
            try
            {
                // Launches the v4 starter and treats the launch as failed if the process has
                // already exited one second later.
                string sStartername = "lanvaria.ClientStarter4.exe";
                string Path = System.IO.Path.Combine(Application.StartupPath, sStartername);
                if (!File.Exists(Path))
                {
                    MessageBox.Show(null, "Ошибка при запуске приложения.\r\n\r\nНе удалось найти сборку lanvaria.ClientStarter4.exe.",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                    return;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(Path);
                Process slave = Process.Start(startInfo);
                if (slave == null)
                {
                    MessageBox.Show(null, "Ошибка при запуске приложения.\r\n\r\nПроверьте наличие установленного .NET Framework 4.0.",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                    return;
                }


                // The event is never set, so WaitOne here is a one-second pause before checking
                // whether the starter is still running.
                ManualResetEvent ev = new ManualResetEvent(false);
                ev.WaitOne(1000, false);

                if (slave.HasExited)
                {
                    MessageBox.Show(null, "Ошибка при запуске приложения.\r\n\r\nПроверьте наличие установленного .NET Framework 4.0.\r\nПодробная информация может находиться в лог-журнале.",
                                            "Lanvaria Update", MessageBoxButtons.OK);
                    return;
                }

            }
            catch (Exception exc)
            {
                // Any exception from the path lookup or the launch ends up here as a single
                // message. StartClient itself never reports failure back to Main.
                MessageBox.Show(null, String.Format("Ошибка при запуске приложения: {0}.\r\n\r\nУбедитесь в наличии установленного .NET Framework 4.0 и сборки lanvaria.ClientStarter4.exe.", exc.Message),
                                        "Lanvaria Update", MessageBoxButtons.OK);

            }
        }

    }
}
