/*
 * Keeps the client's program files and plugin folders in step with a server. It compares local
 * files with the server's list, downloads an archive of the changed files, stages it in a
 * LiveUpdate work folder, and then swaps each staged file into the assembly folder, keeping the
 * replaced one as a .old copy. The public CheckUpdates must run first, because it stores the
 * provider, host name and pending list in static fields and sets the folder paths that GetUpdates
 * reads. GetUpdates may also fetch and run a runtime installer when the server's and client's
 * environments differ, and it applies appSettings changes from update*.config files. The plugin
 * methods keep a saved copy of the plugin folders for each server under _Servers, and most of them
 * share one lock.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Classes;
using MethodInvokerInt = Lanvaria.Common.Utils.MethodInvokerInt;

namespace galriTra
{
    /// <summary>
    /// Summary description for Updater.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Provider stored by the public CheckUpdates and used by every server call in this class,
        /// including the archive loaders and DownloadFW; it stays null until CheckUpdates has run.
        /// </summary>
        static private IClientUpdateProvider CUP = null;
        /// <summary>
        /// Staging folder named LiveUpdate under the work directory. It is set only in the private
        /// CheckUpdates, so GetUpdates and SaveVersionHash depend on that call having happened
        /// first.
        /// </summary>
        static private string updatedir = "";
        /// <summary>
        /// Assembly folder whose files are compared with the server list; it is set together with
        /// updatedir.
        /// </summary>
        static private string maindir = "";
        /// <summary>
        /// Map from file name to version string. LoadVersionHash fills it in the fallback scheme,
        /// GetUpdates adds an entry for each downloaded file, and SaveVersionHash writes it as one
        /// name###version line per entry.
        /// </summary>
        static private Hashtable versionHash = new Hashtable();
        
        /// <summary>
        /// Name of the version list file. SaveVersionHash writes it into the staging folder, the
        /// GetUpdates move loop then carries it into the assembly folder, and the fallback scheme
        /// of CheckUpdates reads it back from there.
        /// </summary>
        static string m_VersionFileName = "versions._f";
        /// <summary>
        /// Файл со списком версий
        /// </summary>
        public static string VersionFileName
        {
            get
            {
                return m_VersionFileName;
            }
        }

        /// <summary>
        /// Optional progress callback that takes a percentage. Only LoadFromServerZip calls it, and
        /// only when the server's updater version is 130416 or higher.
        /// </summary>
        private static MethodInvokerInt m_LoadPercentageHandler = null;
        public static MethodInvokerInt LoadPercentageHandler
        {
            get { return m_LoadPercentageHandler; }
            set { m_LoadPercentageHandler = value; }
        }

        public Updater()
        {
        }

        /// <summary>
        /// Host name passed to every archive request; CheckUpdates stores it.
        /// </summary>
        static string m_HostName = "";
        /// <summary>
        /// Pending list from the last CheckUpdates call, each entry shaped name###version.
        /// GetUpdates() downloads exactly this list, so it is null or stale until CheckUpdates has
        /// run.
        /// </summary>
        static string[] m_NeedUpdate = null;
        /// <summary>
        /// Проверка обновлений
        /// </summary>
        /// <param name="cup"></param>
        /// <param name="hostname"></param>
        /// <returns></returns>
        public static bool CheckUpdates(IClientUpdateProvider cup, string hostname)
        {
            // Clearing the list first means that a failed check leaves no list from an earlier run
            // for GetUpdates to act on.
            m_NeedUpdate = null;
            m_HostName = hostname;
            CUP = cup;

            // Removes the .old backups that the GetUpdates move loop leaves beside each replaced
            // file. Each file is set to Normal first so that a read-only flag does not block the
            // delete; a failure is logged and the sweep goes on with the next file.
            if (Directory.Exists(LanvariaApp.AssemblyDirectory))
            {
                string[] oldfiles = Directory.GetFiles(LanvariaApp.AssemblyDirectory, "*.old");
                if (oldfiles.Length == 0)
                {
                    ClientStatic.Log("Old files not found...");
                }
                for (int i = 0; i < oldfiles.Length; i++)
                {
                    string filepath = oldfiles[i];
                    string filename = Path.GetFileName(filepath);
                    try
                    {
                        File.SetAttributes(filepath, FileAttributes.Normal);
                        File.Delete(filepath);
                        ClientStatic.Log("Deleted old '" + filename + "'.");
                    }
                    catch (Exception exdel)
                    {
                        ClientStatic.Log("Error deleting old file '" + filename + "'. " + exdel.ToString());
                    }
                }
            }

            // Fills m_NeedUpdate by reference and ignores the call's boolean result. A null or
            // empty list therefore means nothing is to be downloaded, and true means at least one
            // file is pending.
            CheckUpdates(ref m_NeedUpdate);
            if (m_NeedUpdate == null) return false;
            if (m_NeedUpdate.Length == 0) return false;
            return true;
        }

        /// <summary>
        /// Скачивание обновлений
        /// </summary>
        /// <returns></returns>
        public static bool GetUpdates()
        {
            // Works on the list stored by the last CheckUpdates call. Call CheckUpdates first so
            // that the provider, host name and folder paths are set.
            return GetUpdates(m_NeedUpdate);
        }

        /// <summary>
        /// Проверка наличия обновлений
        /// </summary>
        /// <param name="updated"></param>
        /// <returns></returns>
        static private bool CheckUpdates(ref string[] updated)
        {
            maindir = LanvariaApp.AssemblyDirectory;
            updatedir = Path.Combine(LanvariaApp.WorkDirectory, "LiveUpdate");

            #region live update cfg
            // Load 'liveupdate' files list (can be null)
            // replace 'versionHash' by it
            // save new version

            bool newscheme = true;
            // Primary scheme: the server sends one string per file, and a file is queued when it
            // is missing locally or its MD5 differs. An exception anywhere in this block falls
            // through to the version-list scheme below. When the block completes, the method
            // returns true whether or not the server list was null.
            if (newscheme)
            {
                try
                {
                    ArrayList needupdateres = new ArrayList();
                    // A null list is treated like an empty one: nothing is queued and the
                    // update*.config pruning below is skipped.
                    string[] liveupdatelist = CUP.GetLiveUpdateFilesInfo();
                    if (liveupdatelist != null)
                    {
                        #region parse ver info
                        Hashtable hashUpdate = new Hashtable();
                        for (int i = 0; i < liveupdatelist.Length; i++)
                        {
                            string verinfo = liveupdatelist[i];
                            string filename = "";
                            string md5 = "";
                            string modifydt = "";
                            int separindex = 0;
                            // Splits the record at each ### and reads key:value pairs; keys other
                            // than filename, md5 and modifydt are ignored. For example
                            // filename:a.dll###md5:ab12###modifydt:7 gives filename a.dll, md5
                            // ab12 and modifydt 7. The loop runs once more after the last
                            // separator so that the final pair is read, and a part with no colon
                            // is ignored.
                            do
                            {
                                string verinfopart = verinfo;
                                separindex = verinfo.IndexOf("###");
                                if (separindex >= 0)
                                {
                                    verinfopart = verinfo.Substring(0, separindex);
                                    verinfo = verinfo.Remove(0, separindex + 3);
                                }
                                // Only the first colon splits the part, so a value may itself
                                // contain colons.
                                int colonindex = verinfopart.IndexOf(":");
                                if (colonindex >= 0)
                                {
                                    string partkey = verinfopart.Substring(0, colonindex);
                                    string partvalue = verinfopart.Remove(0, colonindex + 1);
                                    switch (partkey)
                                    {
                                        case "filename": filename = partvalue; break;
                                        case "md5": md5 = partvalue; break;
                                        case "modifydt": modifydt = partvalue; break;
                                    }
                                }
                            }
                            while (separindex >= 0);

                            // A record without a filename part cannot be matched to a local file
                            // and is skipped. At this point verinfo holds only the last part of
                            // the record, so that is what the log shows.
                            if (filename == "")
                            {
                                ClientStatic.Log(string.Format("Skip unknown server's file data '{0}'.", verinfo));
                                continue;
                            }

                            // Server names of the form update*.config are remembered in lower case
                            // with their MD5, so the pruning below keeps the matching local files.
                            // This happens before the missing and changed checks, so such a file
                            // is remembered whether or not it is queued.
                            string filenametolower = filename.ToLower();
                            if (filenametolower.StartsWith("update") && filenametolower.EndsWith(".config"))
                            {
                                hashUpdate[filenametolower] = md5;
                            }

                            string localfile = Path.Combine(maindir, filename);
                            if (!File.Exists(localfile))
                            {
                                ClientStatic.Log(string.Format("Set to update '{0}'. not exists.", Path.GetFileName(localfile)));

                                // Queued entries carry the server's modifydt as the version part.
                                // GetUpdates splits them back at ### and records that part in
                                // versionHash.
                                needupdateres.Add(filename + "###" + modifydt);
                                continue;
                            }

                            // The comparison is an exact, case-sensitive string match, so both
                            // sides must write the MD5 in the same text form. A file whose hash
                            // matches is not queued.
                            string localfilemd5 = FileOperator.GetFileMD5(localfile);
                            if (!localfilemd5.Equals(md5))
                            {
                                ClientStatic.Log(string.Format("Set to update '{0}'. srv md5={1}, loc md5={2}", Path.GetFileName(localfile), md5, localfilemd5));
                                needupdateres.Add(filename + "###" + modifydt);
                                continue;
                            }
                        }


                        // remove not exists update files
                        string[] updcfgfiles = Directory.GetFiles(maindir, "update*.config");
                        // Deletes local update*.config files that the server no longer lists,
                        // comparing file names in lower case, so a withdrawn config update is not
                        // applied again by GetUpdates. This runs only when the server list was not
                        // null.
                        foreach (string updcfgfile in updcfgfiles)
                        {
                            string updcfgfile_lower = Path.GetFileName(updcfgfile).ToLower();
                            if (!hashUpdate.Contains(updcfgfile_lower))
                            {
                                File.Delete(updcfgfile);
                            }
                        }
                        #endregion
                    }

                    // An empty result is stored as null rather than as a zero-length array; the
                    // public CheckUpdates treats both as no updates.
                    if (needupdateres.Count == 0)
                    {
                        updated = null;
                        ClientStatic.Log(string.Format("Updates not found (of {0})", liveupdatelist == null ? "null" : liveupdatelist.Length.ToString()));
                    }
                    else
                    {
                        updated = new string[needupdateres.Count];
                        for (int i = 0; i < needupdateres.Count; i++)
                        {
                            updated[i] = (string)needupdateres[i];
                        }
                        ClientStatic.Log(string.Format("Updates found: {0}", needupdateres.Count));                        
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("New update technology caught exception. Using previous scheme." + "\n" + ex.ToString());
                    // fall to next
                }
            }
            #endregion

            #region old hash scheme
            // Fallback scheme: sends every file in the assembly folder as name###version and lets
            // the server decide which ones need updating. It runs only when the block above threw.
            // If this part throws too, it returns false and leaves updated as it was.
            try
            {
                // load data of realy physical assembly files for check version
                LoadVersionHash(Path.Combine(LanvariaApp.AssemblyDirectory, m_VersionFileName));

                // collecting assemblies datatime
                string[] assemblies = Directory.GetFiles(maindir);
                string[] versions = new string[assemblies.Length];
                int j = 0;
                foreach (string asbname in assemblies)
                {
                    string ext = Path.GetExtension(asbname);
                    string name = Path.GetFileNameWithoutExtension(asbname);

                    string curfilename = Path.GetFileName(asbname);
                    // The version comes from the loaded list when the file has an entry there.
                    // Otherwise the last write time is formatted as yyyyMMddHH, ten digits for
                    // year, month, day and hour, so two copies written within the same hour report
                    // the same version.
                    if (versionHash.Contains(curfilename))
                    {
                        versions[j] = curfilename + "###" + versionHash[curfilename];
                    }
                    else
                    {
                        versions[j] = curfilename + "###" + File.GetLastWriteTime(asbname).ToString("yyyyMMddHH");
                    }
                    j++;
                }

                // The server's answer becomes the pending list as it is returned. GetUpdates also
                // accepts entries without ###, using the whole entry as the path with an empty
                // version, and treats a null answer as nothing to download.
                updated = CUP.CheckVersions(versions);

                return true;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex.ToString());
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Скачивание файлов обновлений
        /// </summary>
        /// <param name="updated"></param>
        /// <returns></returns>
        static private bool GetUpdates(string[] updated)
        {
            // Tracks whether SaveVersionHash already ran in the main flow, so the finally block
            // writes the list only when an early return or an exception skipped it.
            bool savedversionhash = false;
            try
            {
                #region проверка наличия обновлений и нужных папок
                // A null or empty list returns false before anything is downloaded; the staging
                // folder is created only when there is work to do.
                if (updated == null) return false;
                if (updated.Length > 0)
                {
                    if (!Directory.Exists(updatedir))
                    {
                        Directory.CreateDirectory(updatedir);
                    }
                }
                else return false;
                #endregion

                #region части curpath for connect в список имен файлов
                // Splits each entry at its first ### into the path sent to the server and the
                // version kept in updhash. For example a.dll###7 gives path a.dll and version 7;
                // an entry without ### is used whole as the path, with an empty version.
                string[] updatedpaths = new string[updated.Length];
                Hashtable updhash = new Hashtable();
                for (int i = 0; i < updated.Length; i++)
                {
                    string verinfofull = updated[i];
                    string curpath = verinfofull;
                    string version = "";
                    int separnum = verinfofull.IndexOf("###"); // searched new divider
                    if (separnum >= 0)
                    {
                        curpath = verinfofull.Substring(0, separnum);
                        version = verinfofull.Substring(separnum + 3, verinfofull.Length - separnum - 3);
                    }

                    updatedpaths[i] = curpath;

                    updhash[curpath] = version;
                }
                #endregion

                // A new folder named with a fresh GUID under the temp directory holds the
                // downloaded archive and its extracted LiveUpdate subfolder, so each run gets its
                // own location. The folder is deleted after the files are moved, or when nothing
                // was downloaded.
                string temp = Path.Combine(LanvariaApp.TempDirectory, "lu_" + Guid.NewGuid());
                string ludir = Path.Combine(temp, "LiveUpdate");
                long size = 0;
                int updft = ClientStatic.Registry_GetInt("updateformat", 0);

                // force to ZIP
                updft = 3;

                // Because updft is set to 3 just above, the zip case runs. In the cab cases the
                // cab loader is tried first and the folder loader second, and the one that
                // succeeds is written back as updateformat 1 or 2. Every failing branch writes 10,
                // shows the text from Lang.Get with the built-in message as fallback, and returns
                // false before any file is moved; the finally block still writes the version list.
                switch (updft)
                {
                    case 0: // cab
                    case 1:
                        if (LoadFromServerCab(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 1);
                        }
                        else if (LoadFromServerFC(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 2);
                        }
                        else
                        {
                            ClientStatic.Registry_Set("updateformat", 10); // один раз не получилось - больше не пробуем
                            // show message box about error
                            string msg = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                            msg = Lang.Get("cli.notify.unablecopyupdates", msg);

                            MessageBox.Show(msg);
                            return false;
                        }
                        break;
                    case 10:
                        if (LoadFromServerCab(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 1);
                        }
                        else if (LoadFromServerFC(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 2);
                        }
                        else
                        {
                            ClientStatic.Registry_Set("updateformat", 10); // один раз не получилось - больше не пробуем
                            // show message box about error
                            string msg = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                            msg = Lang.Get("cli.notify.unablecopyupdates", msg);

                            MessageBox.Show(msg);
                            return false;
                        }
                        break;
                    case 2: // folcompress
                        if (LoadFromServerFC(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 2);
                        }
                        else
                        {
                            ClientStatic.Registry_Set("updateformat", 10); // один раз не получилось - больше не пробуем
                            // show message box about error
                            string msg = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                            msg = Lang.Get("cli.notify.unablecopyupdates", msg);

                            MessageBox.Show(msg);
                            return false;
                        }
                        break;
                    case 3: // zip
                        if (!LoadFromServerZip(updatedpaths, ref size, temp, ludir))
                        {
                            ClientStatic.Registry_Set("updateformat", 10); // один раз не получилось - больше не пробуем
                            // show message box about error
                            string msg = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                            msg = Lang.Get("cli.notify.unablecopyupdates", msg);

                            MessageBox.Show(msg);
                            return false;
                        }
                        break;
                }

                // size is the archive byte count that the loader reported through its ref
                // argument. Only a positive count leads to moving files; otherwise only the temp
                // folder is removed.
                if (size > 0)
                {
                    #region копируем файлы
                    bool newmastermover = true;
                    if (newmastermover)
                    {
                        // Moves each extracted file into the staging folder, first clearing the
                        // attributes of a same-named file and deleting it. Only files at the top
                        // level of the extracted folder are moved. A failure on one file is logged
                        // and the next is tried, and the finally block removes the temp folder
                        // even if listing the extracted files throws.
                        try
                        {
                            // просто перемещаем все что есть в папку LiveUpdate
                            string[] files = Directory.GetFiles(ludir);
                            for (int i = 0; i < files.Length; i++)
                            {
                                try
                                {
                                    string filenametotar = Path.Combine(updatedir, Path.GetFileName(files[i]));
                                    if (File.Exists(filenametotar))
                                    {
                                        File.SetAttributes(filenametotar, FileAttributes.Normal);
                                        File.Delete(filenametotar);
                                    }
                                    File.SetAttributes(files[i], FileAttributes.Normal);
                                    File.Move(files[i], filenametotar);
                                }
                                catch (Exception ex2)
                                {
                                    ClientStatic.Log(ex2);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ClientStatic.Log(ex);
                        }
                        finally
                        {
                            try
                            {
                                if (Directory.Exists(temp))
                                {
                                    Directory.Delete(temp, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                ClientStatic.Log(ex);
                            }
                        }

                        // For each requested path, logs whether a copy now exists in the staging
                        // folder and compares its write time with the copy in the assembly folder.
                        // When a staged copy exists, the version from the request is stored in
                        // versionHash, so the saved list describes the new file.
                        for (int i = 0; i < updatedpaths.Length; i++)
                        {
                            string fname = updatedpaths[i];
                            string pr = "";
                            if (File.Exists(Path.Combine(LanvariaApp.AssemblyDirectory, fname)))
                            {
                                DateTime dt = File.GetLastWriteTime(Path.Combine(LanvariaApp.AssemblyDirectory, fname));
                                pr = dt.ToString();
                            }

                            string realpr = "";
                            string hashver = "?";
                            if (File.Exists(Path.Combine(updatedir, fname)))
                            {
                                DateTime dt = File.GetLastWriteTime(Path.Combine(updatedir, fname));
                                realpr = dt.ToString();

                                object objhashver = updhash[fname];
                                // updhash holds a string for every requested path, empty when the
                                // entry had no version part, so an empty version is also recorded
                                // here.
                                if (objhashver is string)
                                {
                                    hashver = (string)objhashver;
                                    versionHash[fname] = hashver; // for save hash
                                }
                            }

                            // There are four outcomes. No old and no new copy is logged as an
                            // error for a new file; no old copy but a new one is a fresh file; an
                            // old copy without a new one is a failed update; and both present is a
                            // completed update.
                            if (pr == string.Empty)
                            {
                                if (realpr == string.Empty)
                                {
                                    ClientStatic.Log("Error copying new file '" + fname + "'");
                                }
                                else
                                {
                                    ClientStatic.Log("New file was copied: '" + fname + "'; set ver. " + realpr + "; hash ver. " + hashver);
                                }
                            }
                            else
                            {
                                if (realpr == string.Empty)
                                {
                                    ClientStatic.Log("Error copying update of file '" + fname + "'; had ver. " + pr + ".");
                                }
                                else
                                {
                                    ClientStatic.Log("Update of file was copied: '" + fname + "'; set ver. " + realpr + "; had ver. " + pr + "; hash ver. " + hashver);
                                }
                            }
                        }

                    }
                    #endregion
                }
                else
                {
                    #region Didn't download fresh files. But can have some in temp folder. :(
                    // Nothing was downloaded, but a loader may already have created the temp
                    // folder, so it is removed here as well; a failed delete is only logged.
                    try
                    {
                        if (Directory.Exists(temp))
                        {
                            Directory.Delete(temp, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                    }
                    #endregion
                }

                // Set before saving, so that an exception in the steps below does not make the
                // finally block write the list a second time.
                savedversionhash = true;

                // Writes the list into the staging folder, so the move loop below carries it into
                // the assembly folder together with the updated files.
                SaveVersionHash(Path.Combine(updatedir, m_VersionFileName));

                if (Directory.Exists(updatedir))
                {
                    #region Сохранение FW
                    // Copies every file of the startup folder into VersionsFW, under a folder
                    // named after the running runtime's major and minor version, for example v4.0
                    // for runtime 4.0. A same-named copy already there has its attributes cleared
                    // and is replaced.
                    string verstr = string.Format("v{0}.{1}", Environment.Version.Major, Environment.Version.Minor);
                    string fwver = Path.Combine(LanvariaApp.WorkDirectory, "VersionsFW");
                    fwver = Path.Combine(fwver, verstr);
                    if (!Directory.Exists(fwver))
                    {
                        Directory.CreateDirectory(fwver);
                    }
                    // Копирование
                    string[] files = Directory.GetFiles(LanvariaApp.StartupDirectory);
                    foreach (string fsc in files)
                    {
                        string fn = Path.GetFileName(fsc);
                        string newfsc = Path.Combine(fwver, fn);
                        if (File.Exists(newfsc))
                        {
                            File.SetAttributes(newfsc, FileAttributes.Normal);
                            File.Delete(newfsc);
                        }
                        File.Copy(fsc, newfsc, true);
                    }
                    #endregion
                }

                // check FW used for server currently
                if (ClientStatic.ServerVersion >= 121127 &&
                    ClientStatic.ServerEnvironment != null &&
                    ClientStatic.ClientEnvironment != null &&
                    ClientStatic.ServerEnvironment.Length >= 2 &&
                    ClientStatic.ClientEnvironment.Length >= 2)
                {
                    // This is reached only when the server reports version 121127 or higher and
                    // both environment arrays hold at least two numbers. Elements 0 and 1 are
                    // compared, and an installer is considered only when either one differs.
                    ushort srvmaj = ClientStatic.ServerEnvironment[0];
                    ushort srvmin = ClientStatic.ServerEnvironment[1];
                    if (srvmaj != ClientStatic.ClientEnvironment[0] ||
                        srvmin != ClientStatic.ClientEnvironment[1])
                    {
                        // versions are different
                        // check SrvLib versions
                        string loupdir_srvlibpath = Path.Combine(updatedir, "lanvaria.SrvLib.dll");
                        // Compares the first two version numbers of the SrvLib library in the
                        // staging folder with those of the copy in the startup folder. The
                        // installer path runs only when both files exist, both versions have at
                        // least two numbers, and the numbers differ.
                        string mainsrvlibpath = Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.SrvLib.dll");
                        if (File.Exists(loupdir_srvlibpath) &&
                            File.Exists(mainsrvlibpath))
                        {
                            ushort[] loupdir_srvlibvers = lanvaria.Objects.FileOperator.GetFileVersionShorts(loupdir_srvlibpath);
                            ushort[] mainsrvlibvers = lanvaria.Objects.FileOperator.GetFileVersionShorts(mainsrvlibpath);

                            if (loupdir_srvlibvers != null &&
                                mainsrvlibvers != null &&
                                loupdir_srvlibvers.Length >= 2 &&
                                mainsrvlibvers.Length >= 2)
                            {
                                if (loupdir_srvlibvers[0] != mainsrvlibvers[0] ||
                                    loupdir_srvlibvers[1] != mainsrvlibvers[1])
                                {
                                    // The installer is fetched and run only when CheckFW returns
                                    // false and DownloadFW succeeds. DownloadFW sets
                                    // m_FwInstallerPath, which InstallFW reads, so this order is
                                    // required.
                                    if (!CheckFW(srvmaj, srvmin) &&
                                            DownloadFW(srvmaj, srvmin))
                                    {
                                        InstallFW(srvmaj, srvmin);
                                    }
                                }
                            }
                        }
                    }
                }

                #region Копирование файлов
                {
                    // начинаем копирование
                    string starterConfig = Path.Combine(LanvariaApp.AssemblyDirectory, @"lanvaria.ClientStarter4.exe.config");
                    // Chooses the configuration file that update*.config changes are applied to.
                    // The starter's config beside the assemblies comes first, then the current
                    // domain's config file, then the executable's .config. configFile stays empty
                    // when none of them exists, and then no changes are applied.
                    string domainConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    string exeConfig = Application.ExecutablePath + ".config";

                    string configFile = "";
                    if (File.Exists(starterConfig)) configFile = starterConfig;
                    else if (File.Exists(domainConfig)) configFile = domainConfig;
                    else if (File.Exists(exeConfig)) configFile = exeConfig;

                    bool newcfgupdated = false;
                    // listing new files
                    if (Directory.Exists(updatedir))
                    {
                        string[] newfiles = Directory.GetFiles(updatedir);
                        // Moves each staged file into the assembly folder. An older .old backup is
                        // deleted, the current file is renamed to .old, and the staged file takes
                        // its name. The next CheckUpdates removes the .old copies, and an error on
                        // one file is logged before the loop goes on.
                        foreach (string newfilepath in newfiles)
                        {
                            string newfile = Path.GetFileName(newfilepath);
                            try
                            {
                                string destdirpath = lanvaria.Objects.LanvariaApp.AssemblyDirectory;
                                string destpath = Path.Combine(destdirpath, newfile);
                                string backuppath = destpath + ".old";
                                if (File.Exists(backuppath))
                                {
                                    File.SetAttributes(backuppath, FileAttributes.Normal);
                                    File.Delete(backuppath);
                                }
                                if (File.Exists(destpath))
                                {
                                    File.Move(destpath, backuppath);
                                }
                                File.Move(newfilepath, destpath);
                                
                                // Matches by file name only. When a staged file has the same name
                                // as the chosen config, the config was replaced as a whole, and
                                // newcfgupdated stops the update*.config edits below.
                                if (Path.GetFileName(destpath).ToLower() == Path.GetFileName(configFile).ToLower())
                                {
                                    newcfgupdated = true;
                                }

                                string md5str = lanvaria.Objects.FileOperator.GetFileMD5(destpath);
                                ClientStatic.Log(string.Format("Moved new file '{0}' (*.old). md5={1}", newfile, md5str));
                            }
                            catch (Exception exs)
                            {
                                ClientStatic.Log("Error moving file '" + newfile + "'. " + exs.ToString());
                            }
                        }
                    }

                    #region настройки обновления файла configFile
                    try
                    {
                        string mdir = lanvaria.Objects.LanvariaApp.AssemblyDirectory;
                        string[] updatescfgfiles = Directory.GetFiles(mdir, "update*.config");
                        // The edits are skipped only when the config was replaced and update
                        // configs exist. Otherwise each update*.config in the assembly folder is
                        // applied in turn to the chosen config, each through its own .new and .old
                        // swap.
                        if (newcfgupdated && updatescfgfiles.Length > 0)
                        {
                            ClientStatic.Log("Config file found in LiveUpdate. Skip changing by updates");
                        }
                        else
                        {
                            for (int icfgupd = 0; icfgupd < updatescfgfiles.Length; icfgupd++)
                            {
                                string updfilepath = updatescfgfiles[icfgupd];
                                if (File.Exists(updfilepath) && configFile != "")
                                {
                                    UpdateConfigByXml(configFile, updfilepath);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex.ToString());
                    }
                    #endregion настройки обновления файла configFile

                    // RegisterComLib runs after the files are in place, and only when
                    // Utils.IsNullBool returns true for the RegisterCOM app setting, with false
                    // passed as its default.
                    string regcom = AppConfiguration.AppSettings["RegisterCOM"];
                    if (Utils.IsNullBool(regcom, false))
                    {
                        lanvaria.Objects.Utils.RegisterComLib();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception not handled above is logged and the thread sleeps for two seconds.
                // The method still returns true, so true does not mean that every file was moved.
                ClientStatic.Log(ex);
                System.Threading.Thread.Sleep(2000);
            }
            finally
            {
                // Runs on every exit, including the early returns. SaveVersionHash does nothing
                // when the staging folder does not exist.
                if (!savedversionhash)
                {
                    SaveVersionHash(Path.Combine(updatedir, m_VersionFileName));
                }
            }
            return true;
        }

        // check if fw was installed
        static private bool CheckFW(int maj, int min)
        {
            // Looks under the .NET Framework 4 Full setup key and returns true when any of its
            // subkeys holds an Install value equal to the integer 1; maj and min appear only in
            // the log line. A missing key, no matching subkey or any registry exception gives
            // false, and both keys are closed in finally.
            ClientStatic.Log(string.Format("Checking FW v{0}.{1}", maj, min));

            RegistryKey ndpkey = null;
            RegistryKey versionKey = null;
            try
            {
                bool found = false;

                ndpkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
                if (ndpkey != null)
                {
                    string[] versionNames = ndpkey.GetSubKeyNames();
                    for (int i = 0; i < versionNames.Length; i++)
                    {
                        versionKey = ndpkey.OpenSubKey(versionNames[i]);
                        if (versionKey != null)
                        {
                            object installValue = versionKey.GetValue("Install", 0);
                            versionKey.Close();
                            versionKey = null;
                            // GetValue returns a boxed value, so Equals(1) matches only an integer
                            // 1; a string value of 1 would not count.
                            if (installValue.Equals(1))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }

                if (!found)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (ndpkey != null) ndpkey.Close();
                if (versionKey != null) versionKey.Close();
            }
        }

        // download
        static private bool DownloadFW(int maj, int min)
        {
            // Copies every file of the server folder LiveUpdateFW\vMaj.Min into the same relative
            // folder under the work directory, then chooses an installer from it. It needs a
            // provider of type SCProvider_B, because the directory, MD5 and block download calls
            // used here belong to that type. A missing folder, a null listing or an empty listing
            // returns false.
            ClientStatic.Log(string.Format("Checking FW v{0}.{1} installer", maj, min));

            lanvaria.Service.SCProvider_B cpsc = CUP as lanvaria.Service.SCProvider_B;
            if (cpsc == null)
            {
                ClientStatic.Log("Only oktcp connection supports downloading fw installer");
                return false;
            }

            if (!cpsc.Files_DirectoryExists("LiveUpdateFW", true))
            {
                ClientStatic.Log(string.Format("FW installers not found on server", maj, min));
                return false;
            }
            if (!cpsc.Files_DirectoryExists(string.Format("LiveUpdateFW\\v{0}.{1}", maj, min), true))
            {
                ClientStatic.Log(string.Format("FW v{0}.{1} installer not found on server", maj, min));
                return false;
            }
            CDirInfo di = cpsc.Files_ShowDirectory(string.Format("LiveUpdateFW\\v{0}.{1}", maj, min), true, true, true, "");
            if (di == null)
            {
                ClientStatic.Log(string.Format("FW v{0}.{1} installer not found on server", maj, min));
                return false;
            }
            if (di.Files == null || di.Files.Length == 0)
            {
                ClientStatic.Log(string.Format("FW v{0}.{1} installer not found on server", maj, min));
                return false;
            }
            ClientStatic.Log(string.Format("Downloading FW v{0}.{1} installer", maj, min));
            string localinstallerdir = Path.Combine(LanvariaApp.WorkDirectory, string.Format("LiveUpdateFW\\v{0}.{1}", maj, min));
            if (!Directory.Exists(localinstallerdir))
            {
                Directory.CreateDirectory(localinstallerdir);
            }
            for(int icopyfw = 0; icopyfw < di.Files.Length; icopyfw++)
            {
                string fwfile = di.Files[icopyfw];
                string fwfilerelative = Path.Combine(string.Format("LiveUpdateFW\\v{0}.{1}", maj, min), fwfile);
                string installerpath = Path.Combine(localinstallerdir, fwfile);
                // Each file name from the server must resolve inside the local installer folder. A
                // name that resolves anywhere else stops the whole download with false.
                if (!IsInsideFolder(localinstallerdir, installerpath))
                {
                    ClientStatic.Log(string.Format("Invalid installer file name {0}", fwfile));
                    return false;
                }
                // An existing local copy is kept when its MD5 text equals the server's; otherwise
                // it is deleted and downloaded again.
                if (File.Exists(installerpath))
                {
                    string fwfile_md5str = cpsc.Files_GetMD5(fwfilerelative, true);
                    string localfile_md5str = FileOperator.GetFileMD5(installerpath);
                    if (fwfile_md5str != localfile_md5str)
                    {
                        File.Delete(installerpath);
                    }
                    else
                    {
                        continue;
                    }
                }

                if (!DownloadPartial(cpsc, fwfilerelative, true, installerpath))
                {
                    ClientStatic.Log(string.Format("Error downloading {0}", fwfile));
                    return false;
                }
                ClientStatic.Log(string.Format("Downloaded {0}", fwfile));
            }

            // An .exe is preferred over an .msi, and the first match in directory order is taken.
            // The choice is stored in m_FwInstallerPath for InstallFW.
            string[] ffw2 = Directory.GetFiles(localinstallerdir, "*.exe");
            if (ffw2 != null && ffw2.Length > 0)
            {
                m_FwInstallerPath = ffw2[0];
                ClientStatic.Log(string.Format("Selected for install {0}", m_FwInstallerPath));
                return true;
            }
            string[] ffw = Directory.GetFiles(localinstallerdir, "*.msi");
            if (ffw != null && ffw.Length > 0)
            {
                m_FwInstallerPath = ffw[0];
                ClientStatic.Log(string.Format("Selected for install {0}", m_FwInstallerPath));
                return true;
            }
            ClientStatic.Log("No executable installers found");
            return false;
        }

        /// <summary>
        /// Returns true when path, once resolved to a full path, lies below basedir. The base gets
        /// exactly one trailing separator, and the test is a case-insensitive prefix match. For
        /// base C:\W\v4.0 the prefix is C:\W\v4.0\, so C:\W\v4.0\a.exe passes, while
        /// C:\W\v4.0\..\a.exe resolves to C:\W\a.exe and fails. The base folder itself also fails.
        /// An empty base means the current directory, and a null path gives false.
        /// </summary>
        static private bool IsInsideFolder(string basedir, string path)
        {
            if (path == null) return false;
            string fullbase = Path.GetFullPath(string.IsNullOrEmpty(basedir) ? "." : basedir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullpath = Path.GetFullPath(path);
            return fullpath.StartsWith(fullbase, StringComparison.OrdinalIgnoreCase);
        }

        #region DownloadPartial
        /// <summary>
        /// Downloads one server file in 6 MB blocks into a uniquely named .tmp file under the temp
        /// Files folder, then moves it to destinationpath. pckindex is the byte offset of the next
        /// block and advances by the bytes received; an empty block ends the loop. For a 10 MB
        /// file, a 6 MB block is written at offset 0 and a 4 MB block at offset 6291456, and then a
        /// 0-byte reply stops the loop. A null buffer or a failed block write returns false.
        /// </summary>
        static private bool DownloadPartial(lanvaria.Service.SCProvider_B cpsc, string srvpath, bool isrelativesrvpath, string destinationpath)
        {
            // need temppath
            string tempFile = Path.Combine(LanvariaApp.TempDirectory, "Files");
            tempFile = Path.Combine(tempFile, Guid.NewGuid().ToString().Substring(0, 8) + ".tmp");

            long size = 0;
            int downloadedbytes = 0;
            int pckindex = 0;
            int bytesperpacket = 6 * 1024 * 1024;

            do
            {
                byte[] bufferbytes = null;
                cpsc.DownloadFileFromLiveUpdateNoDT(srvpath, isrelativesrvpath, pckindex, bytesperpacket, ref bufferbytes);
                if (bufferbytes == null)
                {
                    return false;
                }
                downloadedbytes = bufferbytes.Length;
                switch (downloadedbytes)
                {
                    case 0: // all downloaded
                        break;

                    default: // write
                        {
                            int nTempPckIndex = pckindex;

                            size += downloadedbytes;
                            pckindex += downloadedbytes;

                            if (!FileOperator.WriteFileBlockToPath(tempFile, DateTime.Now, bufferbytes, nTempPckIndex))
                            {
                                return false;
                            }
                        } break;
                }
            }
            while (downloadedbytes > 0); 

            // An empty server file creates no temp file and therefore returns false. Otherwise the
            // destination folder is created if needed and an existing destination file is
            // replaced.
            if (File.Exists(tempFile))
            {
                string dirpath = Path.GetDirectoryName(destinationpath);
                if (!Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }
                if (File.Exists(destinationpath))
                {
                    File.Delete(destinationpath);
                }
                File.Move(tempFile, destinationpath);
                return true;
            }
            return false;
        }
        #endregion

        #region registry access
        /// <summary>
        /// Writes a value under the FW subkey of the current user's software key, creating the
        /// subkey if needed. Errors are logged and not passed on.
        /// </summary>
        static public void Registry_Set(string key, object val)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\FW");
                if (regkey != null)
                {
                    regkey.SetValue(key, val);
                    regkey.Close();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("Registry", ex);
                if (regkey != null) regkey.Close();
            }
        }
        /// <summary>
        /// Returns def when the subkey or the value is missing. It also returns def when reading or
        /// the string cast throws, because result is replaced only after a successful cast.
        /// </summary>
        static public string Registry_GetString(string key, string def)
        {
            string result = def;
            RegistryKey regkey = null;
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey("Software\\lanvaria\\FW");
                if (regkey != null)
                {
                    result = (string)(regkey.GetValue(key, def));
                    regkey.Close();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("Registry", ex);
                if (regkey != null) regkey.Close();
            }
            return result;
        }
        /// <summary>
        /// Deletes the value, and the false argument means a value that does not exist raises no
        /// error. Errors are logged and not passed on.
        /// </summary>
        static public void Registry_DeleteValue(string key)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\lanvaria\\FW");
                if (regkey != null)
                {
                    regkey.DeleteValue(key, false);
                    regkey.Close();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("Registry", ex);
                if (regkey != null) regkey.Close();
            }
        }
        #endregion

        /// <summary>
        /// Installer path chosen by DownloadFW and run by InstallFW.
        /// </summary>
        static string m_FwInstallerPath = "";
        
        static private bool InstallFW(int maj, int min)
        {
            // Runs the chosen installer with /q /norestart and shows a notification until the
            // process exits. While the installer runs, its path is stored as InstallerPath in the
            // registry, and the value is removed afterwards. WaitForExit blocks the calling thread
            // for the whole install. A missing file returns false before the registry is touched;
            // a null process returns false after the path value has been written.
            ClientStatic.Log(string.Format("Try to install FW {0}.{1}...", maj, min));

            if (m_FwInstallerPath == null)
            {
                return false;
            }
            if (!File.Exists(m_FwInstallerPath))
            {
                return false;
            }
            // save instpath to reg 
            Registry_Set("InstallerPath", m_FwInstallerPath);

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(m_FwInstallerPath);
            psi.Arguments = " /q /norestart";
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi);
            if (proc == null)
            {
                return false;
            }
            ClientStatic.Log(string.Format("Installing FW {0}.{1}...", maj, min));
            // view msg
            string msgtext = string.Format("Installing Framework {0}.{1}.\r\nPlease, wait...", maj, min);
            CNotifyLogRecord notrec = new CNotifyLogRecord();
            notrec.TextInfo = msgtext;
            notrec.TextSender = "Updater";
            notrec.LogType = ENotifyLogType.Cancel;
            notrec.Id = Guid.NewGuid();
            notrec.AutoHide = false;
            notrec.NotifyDateTime = DateTime.Now;
            Guid nid = ClientStatic.Notify.Show(notrec);
            proc.WaitForExit();
            ClientStatic.Notify.Hide(nid);
            // remove installer path
            Registry_DeleteValue("InstallerPath");
            return true;
        }

        #region LoadFromServerCab
        /// <summary>
        /// Downloads the update archive for the given paths and extracts it with CabCompressor into
        /// ludir, reporting the byte count through size. Servers whose updater version is below
        /// 111107 answer in one request; later ones use the block protocol. Returns true only after
        /// extraction, and false on an empty archive, a failed download or an extraction error.
        /// </summary>
        static private bool LoadFromServerCab(string[] updatedpaths, ref long size, string tempdir, string ludir)
        {
            byte[] data = null;
            DateTime dt = DateTime.MinValue;

            #region old style
            bool oldupdaterver = true;
            int updatever = 0;
            try
            {
                updatever = CUP.GetUpdaterVersion();
                // If the version query throws, oldupdaterver stays true and the one-request path
                // is used.
                oldupdaterver = updatever < 111107;
            }
            catch { }

            if (oldupdaterver)
            {
                // The whole archive comes back in data together with a time stamp dt.
                // PutFileToPath writes it as lu.zip in the temp folder before extraction.
                size = CUP.GetUpdateFileArchiveCab(m_HostName, updatedpaths, ref data, ref dt);
                if (size > 0)
                {
                    // Size is logged in megabytes with the format ##0.00, so 1572864 bytes is
                    // logged as 1.50 Mb.
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("CabArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        ClientStatic.PutFileToPath(ctemppath, dt, data);

                        // extract
                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.CabCompressor.Extract(ctemppath, ludir);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }
            else
            #endregion
            {
                string tmpfile = Path.Combine(LanvariaApp.TempDirectory, "Files");
                tmpfile = Path.Combine(tmpfile, Guid.NewGuid().ToString().Substring(0, 8) + ".tmp");

                bool endup = true;
                long sizeall = 0;
                string updstate = "";
                int shutup = 0;
                // Block protocol: each round restarts at offset 0 and requests blocks of 66560
                // bytes, which are written at their offsets into one .tmp file. A reply of -1 or
                // -2, or a failed write, ends the round as failed; a reply of 0 ends it as
                // complete. A failed round is repeated while the failure count is 10 or less, so
                // up to 11 rounds run before false is returned.
                do
                {
                    int pckindex = 0;
                    int maxperpacket = 1024 * 65;
                    sizeall = 0;
                    updstate = "";
                    do
                    {
                        size = CUP.GetUpdateFileArchivePartialCab(m_HostName, updatedpaths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
                        switch (size)
                        {
                            case -2: endup = false; break;
                            case -1: endup = false; break;
                            case 0: endup = true; break; // докачали
                            default:
                                {
                                    // The block's start offset is saved before pckindex advances,
                                    // because the write needs it; for example, after two blocks of
                                    // 66560 bytes the third is written at offset 133120.
                                    int nPckindex = pckindex;

                                    sizeall += size;
                                    pckindex += (int)(size);

                                    if (!FileOperator.WriteFileBlockToPath(tmpfile, dt, data, nPckindex))
                                    {
                                        endup = false;
                                        size = -1;
                                    }
                                } break;
                        }
                    } while (size > 0);

                    if (endup)
                    {
                        break;
                    }
                    else
                    {
                        shutup++;
                    }
                } while (shutup <= 10);
                if (!endup) return false;

                // After a complete round, size holds that round's total byte count, which
                // GetUpdates tests before moving files. A complete but empty archive returns
                // false.
                size = sizeall;
                if (size > 0)
                {
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("ZipArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        // The block file is moved into the temp folder as lu.zip before
                        // extraction. The temp folder is created just above because GetUpdates
                        // only chooses its name.
                        File.Move(tmpfile, ctemppath);

                        // extract
                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.CabCompressor.Extract(ctemppath, ludir);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }
            return false;
        }
        #endregion

        #region LoadFromServerFC
        /// <summary>
        /// Same flow as LoadFromServerCab, including the version threshold and up to 11 block
        /// rounds. Here the server calls fetch the FC archive variants, and extraction uses
        /// FolderCompressor.Decode with 0 as its last argument.
        /// </summary>
        static private bool LoadFromServerFC(string[] updatedpaths, ref long size, string tempdir, string ludir)
        {
            byte[] data = null;
            DateTime dt = DateTime.MinValue;

            #region old style
            bool oldupdaterver = true;
            int updatever = 0;
            try
            {
                updatever = CUP.GetUpdaterVersion();
                oldupdaterver = updatever < 111107;
            }
            catch { }

            if (oldupdaterver)
            {
                size = CUP.GetUpdateFileArchiveFC(m_HostName, updatedpaths, ref data, ref dt);
                if (size > 0)
                {
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("CabArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        ClientStatic.PutFileToPath(ctemppath, dt, data);

                        // extract
                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.FolderCompressor.Decode(ctemppath, ludir, 0);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }
            else
            #endregion
            {
                string tmpfile = Path.Combine(LanvariaApp.TempDirectory, "Files");
                tmpfile = Path.Combine(tmpfile, Guid.NewGuid().ToString().Substring(0, 8) + ".tmp");

                bool endup = true;
                long sizeall = 0;
                string updstate = "";
                int shutup = 0;
                do
                {
                    int pckindex = 0;
                    int maxperpacket = 1024 * 65;
                    sizeall = 0;
                    updstate = "";
                    do
                    {
                        size = CUP.GetUpdateFileArchivePartialFC(m_HostName, updatedpaths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
                        switch (size)
                        {
                            case -2: endup = false; break;
                            case -1: endup = false; break;
                            case 0: endup = true; break; // докачали
                            default:
                                {
                                    int nPckindex = pckindex;

                                    sizeall += size;
                                    pckindex += (int)(size);

                                    if (!FileOperator.WriteFileBlockToPath(tmpfile, dt, data, nPckindex))
                                    {
                                        endup = false;
                                        size = -1;
                                    }
                                } break;
                        }
                    } while (size > 0);

                    if (endup)
                    {
                        break;
                    }
                    else
                    {
                        shutup++;
                    }
                } while (shutup <= 10);
                if (!endup) return false;

                size = sizeall;
                if (size > 0)
                {
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("ZipArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        File.Move(tmpfile, ctemppath);

                        // extract
                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.FolderCompressor.Decode(ctemppath, ludir, 0);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }
            
            return false;
        }
        #endregion

        #region LoadFromServerZip
        /// <summary>
        /// Downloads the zip update archive and unzips it into ludir with ZipLib.UnZip. Below
        /// updater version 111107 one request returns the whole archive. Above that, updatever
        /// chooses among three block calls: the dated call below 121127, the call without dates
        /// below 130416, and from 130416 the same call with a first request that also reports the
        /// total size for progress.
        /// </summary>
        static private bool LoadFromServerZip(string[] updatedpaths, ref long size, string tempdir, string ludir)
        {
            byte[] data = null;
            DateTime dt = DateTime.MinValue;

            #region old style
            bool oldupdaterver = true;
            int updatever = 0;
            try
            {
                updatever = CUP.GetUpdaterVersion();
            }
            catch { }
            // A failing version query leaves updatever at 0, which also selects the one-request
            // path below.
            oldupdaterver = updatever < 111107;

            if (oldupdaterver)
            {
                size = CUP.GetUpdateFileArchiveZip(m_HostName, updatedpaths, ref data, ref dt);
                if (size > 0)
                {
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("ZipArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        ClientStatic.PutFileToPath(ctemppath, dt, data);

                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.ZipLib.UnZip(ctemppath, ludir);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }
            else
            #endregion
            {
                string tmpfile = Path.Combine(LanvariaApp.TempDirectory, "Files");
                tmpfile = Path.Combine(tmpfile, Guid.NewGuid().ToString().Substring(0, 8) + ".tmp");

                bool endup = true;
                long sizeall = 0;
                string updstate = "";
                int shutup = 0;
                // nTotalBytes stays -1, and no percentage is reported, until a server of version
                // 130416 or later has sent the total.
                long nTotalBytes = -1;
                do
                {
                    int pckindex = 0;
                    int maxperpacket = 65536;
                    sizeall = 0;
                    updstate = "";

                    #region refresh load percentage
                    // Progress is reset to 0 at the start of every round, so a retry starts the
                    // percentage over.
                    if (m_LoadPercentageHandler != null &&
                        updatever >= 130416)
                    {
                        m_LoadPercentageHandler(0);
                    }
                    #endregion

                    do
                    {
                        if (updatever < 121127)
                        {
                            // old types
                            size = CUP.GetUpdateFileArchivePartialZip(m_HostName, updatedpaths, pckindex, maxperpacket, ref updstate, ref data, ref dt);
                        }
                        else if (updatever < 130416)
                        {
                            // no dates
                            size = CUP.GetUpdateFileArchivePartialZipNoDT(m_HostName, updatedpaths, pckindex, maxperpacket, ref updstate, ref data);
                            // The call without dates returns no time stamp, so the current time is
                            // used for the block writes.
                            dt = DateTime.Now;
                        }
                        else
                        {
                            #region 130416 and later
                            // From version 130416, the first request of each round is sent with
                            // offset -1. Its return value is the total archive size, and data
                            // already holds the first block. The code then takes the block's
                            // length as size and resets the offset to 0, so that block is written
                            // at offset 0 like any other. For a 200000-byte archive, 200000
                            // becomes nTotalBytes and the first 65536 bytes are written at offset
                            // 0.
                            if (pckindex == 0)
                            {
                                pckindex = -1;
                            }
                            size = CUP.GetUpdateFileArchivePartialZipNoDT(m_HostName, updatedpaths, pckindex, maxperpacket, ref updstate, ref data);
                            dt = DateTime.Now;
                            if (pckindex == -1)
                            {
                                nTotalBytes = size;
                                size = data.Length;
                                pckindex = 0;
                            }
                            #endregion

                        }
                        switch (size)
                        {
                            case -2: endup = false; break;
                            case -1: endup = false; break;
                            case 0: endup = true; break; // докачали
                            default:
                                {
                                    int nPckindex = pckindex;

                                    sizeall += size;
                                    pckindex += (int)(size);

                                    if (!FileOperator.WriteFileBlockToPath(tmpfile, dt, data, nPckindex))
                                    {
                                        endup = false;
                                        size = -1;
                                    }

                                    #region refresh load percentage
                                    if (nTotalBytes > 0 && m_LoadPercentageHandler != null)
                                    {
                                        // Percentage of bytes received in this round against the
                                        // reported total; for example 131072 of 262144 bytes gives
                                        // 50. sizeall is a long, so multiplying by 100 before
                                        // dividing does not overflow an int.
                                        m_LoadPercentageHandler((int)(sizeall * 100 / nTotalBytes));
                                    }
                                    #endregion

                                } break;
                        }
                    } while (size > 0);

                    if (endup)
                    {
                        break;
                    }
                    else
                    {
                        shutup++;
                    }
                } while (shutup <= 10);
                if (!endup) return false;

                #region refresh load percentage
                // 100 is reported only after a complete round, and only when the total was known.
                if (nTotalBytes > 0 && m_LoadPercentageHandler != null)
                {
                    m_LoadPercentageHandler(100);
                }
                #endregion

                size = sizeall;
                if (size > 0)
                {
                    double mbsize = ((double)size) / 1024 / 1024;
                    ClientStatic.Log("ZipArchive file downloaded, size = " + mbsize.ToString("##0.00") + " Mb");

                    Directory.CreateDirectory(tempdir);

                    try
                    {
                        string ctemppath = Path.Combine(tempdir, "lu.zip");

                        File.Move(tmpfile, ctemppath);

                        if (!Directory.Exists(ludir))
                        {
                            Directory.CreateDirectory(ludir);
                        }
                        lanvaria.Objects.ZipLib.UnZip(ctemppath, ludir);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                        return false;
                    }
                }
            }

            return false;
        }
        #endregion

        #region LoadVersionHash
        static private void LoadVersionHash(string versionfile)
        {
            // Replaces the contents of versionHash with the pairs read from versionfile, one
            // name###value line each, split at the first ###. For example a.dll###7 maps a.dll to
            // 7, and a later line with the same name overwrites it. A missing file leaves the map
            // empty. A line without ### makes Substring throw; the exception is logged, and the
            // pairs read before that line remain.
            versionHash.Clear();
            if (File.Exists(versionfile))
            {
                try
                {
                    StreamReader sr = new StreamReader(versionfile, Encoding.UTF8);
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        int sindex = line.IndexOf("###");
                        string key = line.Substring(0, sindex);
                        string value = line.Substring(sindex + 3, line.Length - sindex - 3);
                        versionHash[key] = value;
                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
        }
        #endregion

        #region SaveVersionHash
        static private void SaveVersionHash(string versionfile)
        {
            // Overwrites versionfile in UTF-8 with one key###value line for each entry of
            // versionHash, in the Hashtable's enumeration order. Nothing is written when the
            // staging folder is missing, and write errors are only logged.
            if (!Directory.Exists(updatedir))
            {
                return;
            }

            try
            {
                StreamWriter sw = new StreamWriter(versionfile, false, Encoding.UTF8);
                string key, value;
                foreach (DictionaryEntry deKeyValue in versionHash)
                {
                    key = (string)deKeyValue.Key;
                    value = (string)deKeyValue.Value;
                    sw.WriteLine(key + "###" + value);
                }
                sw.Flush();
                sw.Close();
                ClientStatic.Log("File '" + m_VersionFileName + "' was created.");
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        #endregion

        #region plugins
        /// <summary>
        /// Проверка обновлений плагинов
        /// </summary>
        static public void UpdateLocalPlugins()
        {
            // Switches the plugin folders between servers, using a saved copy for each server mark
            // at _Servers\<mark>.Save under the plugin folder. The previous mark is read from the
            // registry and the current one is written back before anything else, so the next call
            // compares against this mark even when the plugin folder is missing.
            string currentservermark = ClientStatic.CurrentServerMark;
            string currentservermarksave = currentservermark + ".Save";

            string plugpath = LanvariaApp.PluginDirectory;
            string mainplugdir = Path.Combine(plugpath, @"_Servers\" + currentservermarksave);

            string lastservmark = ClientStatic.Registry_GetString("CurrentServerMark_plugins", "");
            ClientStatic.Registry_Set("CurrentServerMark_plugins", currentservermark);

            if (!Directory.Exists(plugpath))
                return;

            // [0396e948-0ed5-464e-b062-47a3388b26fd]
            string[] localplugs = Directory.GetDirectories(plugpath, "[*");

            // equals
            if (lastservmark == currentservermark)
            {
                // Same server as last time: the saved copy is built from the current bracketed
                // plugin folders only when it does not exist yet, and the folders themselves are
                // left unchanged.
                if (!Directory.Exists(mainplugdir))
                {
                    for (int iplug = 0; iplug < localplugs.Length; iplug++)
                    {
                        FileOperator.DirectoryCopyInto(localplugs[iplug], mainplugdir);
                    }
                }
                return;
            }
            // not equal
            if (Directory.Exists(mainplugdir))
            {
                // delete all except not updated
                for (int pd = 0; pd < localplugs.Length; pd++)
                {
                    // Different server that already has a saved copy: each bracketed folder is
                    // deleted, with failures only logged, and then the saved folders are copied
                    // into the plugin folder. Without a saved copy, the current folders stay as
                    // they are.
                    try
                    {
                        Directory.Delete(localplugs[pd], true);
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                    }
                }
                // copy new from main folder
                FileOperator.DirectoryCopy(mainplugdir, plugpath);
            }
        }
        /// <summary>
        /// Обновляет плагины
        /// </summary>
        /// <param name="idsupdated"></param>
        /// <returns></returns>
        static public bool UpdatePluginsFull(ref ArrayList idsupdated)
        {
            // The caller's list is reused or created, and in either case cleared, so on return it
            // holds only the GUIDs extracted in this call.
            if (idsupdated == null)
            {
                idsupdated = new ArrayList();
            }
            idsupdated.Clear();

            #region lock
            // Every step runs under m_PluginUpdateLock, the same lock that the download, extract
            // and listing methods take, so two plugin updates cannot interleave their deletes and
            // copies.
            lock (m_PluginUpdateLock)
            {
                bool result = true;

                string currentservermark = ClientStatic.CurrentServerMark;
                string currentservermarksave = currentservermark + ".Save";

                string plugpath = LanvariaApp.PluginDirectory;
                string mainplugdir = Path.Combine(plugpath, @"_Servers\" + currentservermarksave);

                try
                {
                    ArrayList archinfo = ClientStatic.CP.Plugin_GetArchivesInfo();

                    // delete files except
                    Hashtable guidsaved = new Hashtable();
                    ArrayList guidstosave = new ArrayList();
                    for (int ia = 0; ia < archinfo.Count; ia++)
                    {
                        // Each archive info entry is an object array: element 0 is the plugin
                        // folder name in brackets, and element 1 is the archive path relative to
                        // the plugin folder.
                        object[] onearchinfo = archinfo[ia] as object[];
                        string archold = onearchinfo[0] as string;
                        string archnew = onearchinfo[1] as string;
                        string nOldDir = Path.Combine(plugpath, archold);
                        // An archive whose file already exists at its relative path counts as
                        // current: its folder name goes into guidstosave, and that folder is
                        // neither cleared nor downloaded again.
                        string nNewDir = Path.Combine(plugpath, archnew);

                        if (!guidsaved.Contains(archold))
                        {
                            // The folder name, with its first and last characters removed, is
                            // parsed as a Guid. A name that is not a bracketed GUID makes the
                            // constructor throw, and the outer catch turns that into a false
                            // result.
                            guidsaved[archold] = new Guid(archold.Remove(archold.Length - 1, 1).Remove(0, 1));
                        }

                        // if archive file formerly was extracted
                        // add to necessary update
                        if (File.Exists(nNewDir))
                        {
                            // not delete!
                            guidstosave.Add(archold);
                        }
                    }

                    // delete ALL unzipped archive folders, missed as missed on server
                    if (Directory.Exists(plugpath))
                    {
                        // Deletes every bracketed plugin folder whose name the server did not
                        // list, matching folder names exactly against the listed names; a failed
                        // delete is only logged.
                        string[] localdirs = Directory.GetDirectories(plugpath, "[*");
                        for (int islf = 0; islf < localdirs.Length; islf++)
                        {
                            string localsubfolder = localdirs[islf];
                            string localfoldername = Path.GetFileName(localsubfolder);
                            if (!guidsaved.Contains(localfoldername))
                            {
                                try
                                {
                                    Directory.Delete(localsubfolder, true);
                                }
                                catch (Exception ex)
                                {
                                    ClientStatic.Log(ex);
                                }
                            }

                        }
                    }

                    ArrayList archcab = new ArrayList();
                    ArrayList archfc = new ArrayList();
                    ArrayList archzip = new ArrayList();
                    Hashtable archsbyguid = new Hashtable();

                    // rename archive folders
                    // store in last valid folder
                    // summ all necesary download list
                    for (int ia = 0; ia < archinfo.Count; ia++)
                    {
                        object[] onearchinfo = archinfo[ia] as object[];
                        string archold = onearchinfo[0] as string;
                        string archnew = onearchinfo[1] as string;

                        // for not extracted only
                        if (!guidstosave.Contains(archold))
                        {
                            // The archive's folder must resolve inside the plugin folder, or the
                            // entry is skipped before its folder is recreated.
                            if (!IsInsideFolder(plugpath, Path.GetDirectoryName(Path.Combine(plugpath, archnew))))
                            {
                                ClientStatic.Log(string.Format("Skip plugin archive with invalid location '{0}'.", archnew));
                                continue;
                            }
                            // archsbyguid keeps, for each plugin folder, one slot per format: 0
                            // for cab, 1 for fc and 2 for zip. A later entry of the same format
                            // replaces an earlier one.
                            object[] nguidinfo = archsbyguid[archold] as object[];
                            if (nguidinfo == null)
                            {
                                nguidinfo = new object[3];
                                archsbyguid[archold] = nguidinfo;
                            }

                            string exx = Path.GetExtension(archnew);
                            if (exx.ToLower().EndsWith("cab"))
                            {
                                archcab.Add(archnew);
                                nguidinfo[0] = archnew;
                            }
                            else if (exx.ToLower().EndsWith("fc"))
                            {
                                // с расширением
                                archfc.Add(archnew);
                                nguidinfo[1] = archnew;
                            }
                            else if (exx.ToLower().EndsWith("zip"))
                            {
                                // с расширением
                                archzip.Add(archnew);
                                nguidinfo[2] = archnew;
                            }

                            try
                            {
                                // The archive's folder is deleted and recreated empty before the
                                // download, which removes any older archive left in it. An error
                                // is logged and processing continues.
                                string dirname = Path.GetDirectoryName(Path.Combine(plugpath, archnew));
                                if (Directory.Exists(dirname))
                                {
                                    Directory.Delete(dirname, true);
                                }
                                Directory.CreateDirectory(dirname);
                            }
                            catch (Exception ex2)
                            {
                                ClientStatic.Log(ex2);
                            }
                        }
                    }

                    // create needed cab list
                    ArrayList need2download = new ArrayList();
                    foreach (DictionaryEntry de in archsbyguid)
                    {
                        // One archive per plugin is requested, preferring zip, then cab, then fc.
                        // For example, a plugin listed with both a cab and a zip file is fetched
                        // as zip only.
                        object[] oaf = de.Value as object[];
                        if (oaf[2] != null)
                            need2download.Add(oaf[2]);
                        else if (oaf[0] != null)
                            need2download.Add(oaf[0]);
                        else if (oaf[1] != null)
                            need2download.Add(oaf[1]);
                    }

                    if (need2download.Count >= 0)
                    {
                        ArrayList archfilesloaded = new ArrayList();
                        // collect arch files locations
                        ArrayList files = ClientStatic.CP.Plugin_GetArchiveFiles(need2download);

                        for (int ii = 0; ii < files.Count; ii++)
                        {
                            CFileData fd = files[ii] as CFileData;
                            // fd.Location is the archive path relative to the plugin folder, and
                            // the plugin's own folder is two directory levels above it; for
                            // example [g]\Arch\p.zip gives [g].
                            string nArchNewFile = fd.Location;

                            long nFileSize = fd.Size;
                            DateTime nFileDatetime = fd.LastWrite;
                            byte[] nFileData = fd.Bytes;

                            string nOldDir = Path.GetDirectoryName(Path.GetDirectoryName(nArchNewFile));
                            nOldDir = Path.Combine(plugpath, nOldDir);
                            string nTemporaryPath = Path.Combine(plugpath, nArchNewFile);
                            // The plugin folder and the archive path must each resolve inside
                            // their parent folder; otherwise the file is skipped without counting
                            // as a failure.
                            if (!IsInsideFolder(plugpath, nOldDir) || !IsInsideFolder(nOldDir, nTemporaryPath))
                            {
                                ClientStatic.Log(string.Format("Skip plugin archive file with invalid location '{0}'.", nArchNewFile));
                                continue;
                            }
                            archfilesloaded.Add(nOldDir);

                            // The archive is written to its location, and the plugin's Files
                            // folder is emptied and recreated before extraction, so no files from
                            // an earlier version remain.
                            FileOperator.PutFileToPath(nTemporaryPath, fd);

                            // extracting
                            string nFilesPath = Path.Combine(nOldDir, "Files");
                            FileOperator.DirectoryDelete(nFilesPath);
                            Directory.CreateDirectory(nFilesPath);

                            try
                            {
                                // The extractor is chosen by the extension without its dot, in
                                // lower case. Any other extension extracts nothing, yet the plugin
                                // is still recorded as updated.
                                switch (Path.GetExtension(nArchNewFile).ToLower().TrimStart('.'))
                                {
                                    case "cab": lanvaria.Objects.CabCompressor.Extract(nTemporaryPath, nFilesPath); break;
                                    case "fc": lanvaria.Objects.FolderCompressor.Decode(nTemporaryPath, nFilesPath, 0); break;
                                    case "zip": lanvaria.Objects.ZipLib.UnZip(nTemporaryPath, nFilesPath); break;
                                }

                                // The plugin GUID is taken from the folder two levels above the
                                // archive, with its enclosing brackets removed; a plugin that
                                // appears twice is added once.
                                string nGuid = Path.GetDirectoryName(Path.GetDirectoryName(nArchNewFile));
                                nGuid = nGuid.Remove(0, 1);
                                nGuid = nGuid.Remove(nGuid.Length - 1, 1);
                                Guid updatedguid = new Guid(nGuid);
                                if (!idsupdated.Contains(updatedguid))
                                {
                                    idsupdated.Add(updatedguid);
                                }
                            }
                            catch (Exception ex)
                            {
                                // On an extraction or GUID error, the written archive file is
                                // deleted so it no longer counts as present. result becomes false,
                                // and no further archives are processed.
                                ClientStatic.Log(ex);
                                result = false;
                                if (File.Exists(nTemporaryPath))
                                {
                                    File.SetAttributes(nTemporaryPath, FileAttributes.Normal);
                                    File.Delete(nTemporaryPath);
                                }
                            }

                            if (!result) break;
                        }

                        // The saved copy for the current server is pruned the same way as the
                        // plugin folder: its subfolders whose names the server did not list are
                        // deleted.
                        if (Directory.Exists(mainplugdir))
                        {
                            // delete ALL unzipped archive folders, missed as missed on server
                            string[] localdirs = Directory.GetDirectories(mainplugdir);
                            for (int islf = 0; islf < localdirs.Length; islf++)
                            {
                                string localsubfolder = localdirs[islf];
                                string localfoldername = Path.GetFileName(localsubfolder);
                                if (!guidsaved.Contains(localfoldername))
                                {
                                    try
                                    {
                                        Directory.Delete(localsubfolder, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        ClientStatic.Log(ex);
                                    }
                                }

                            }
                        }

                        // Each plugin folder reached in the loop above replaces its counterpart in
                        // the saved copy, so a later switch back to this server restores the
                        // updated files.
                        for (int iz = 0; iz < archfilesloaded.Count; iz++)
                        {
                            string newpathtocopy = (string)archfilesloaded[iz];
                            string dirarchname = Path.Combine(mainplugdir, Path.GetFileName(newpathtocopy));

                            try
                            {
                                if (Directory.Exists(dirarchname))
                                {
                                    Directory.Delete(dirarchname, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                ClientStatic.Log(ex);
                            }

                            FileOperator.DirectoryCopy(newpathtocopy, dirarchname);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                    result = false;
                }

                return result;
            }
            #endregion
        }

        /// <summary>
        /// Скачивание архивов плагинов
        /// </summary>
        /// <returns></returns>
        static public ArrayList UpdatePlugins_DownloadArchive()
        {
            // First half of an update that is split over two calls. It downloads the missing
            // archives in the same way as UpdatePluginsFull and returns the GUIDs of the plugins
            // written, for UpdatePlugins_ExtractFiles. Unlike UpdatePluginsFull, it deletes no
            // unlisted plugin folders and extracts nothing. An exception is logged, and the GUIDs
            // collected so far are returned.
            ArrayList result = new ArrayList();

            #region lock
            lock (m_PluginUpdateLock)
            {
                try
                {
                    ArrayList archinfo = ClientStatic.CP.Plugin_GetArchivesInfo();

                    string currentservermark = ClientStatic.CurrentServerMark;
                    string currentservermarksave = currentservermark + ".Save";

                    string plugpath = LanvariaApp.PluginDirectory;
                    string mainplugdir = Path.Combine(plugpath, @"_Servers\" + currentservermarksave);

                    // delete files except
                    ArrayList guidstosave = new ArrayList();
                    for (int ia = 0; ia < archinfo.Count; ia++)
                    {
                        object[] onearchinfo = archinfo[ia] as object[];
                        string archold = onearchinfo[0] as string;
                        string archnew = onearchinfo[1] as string;
                        string nOldDir = Path.Combine(plugpath, archold);
                        string nNewDir = Path.Combine(plugpath, archnew);

                        // if archive file formerly was extracted
                        // add to necessary update
                        if (File.Exists(nNewDir))
                        {
                            // not delete!
                            guidstosave.Add(archold);
                        }
                    }

                    ArrayList archcab = new ArrayList();
                    ArrayList archfc = new ArrayList();
                    ArrayList archzip = new ArrayList();
                    Hashtable archsbyguid = new Hashtable();

                    // rename archive folders
                    // store in last valid folder
                    // summ all necesary download list
                    for (int ia = 0; ia < archinfo.Count; ia++)
                    {
                        object[] onearchinfo = archinfo[ia] as object[];
                        string archold = onearchinfo[0] as string;
                        string archnew = onearchinfo[1] as string;

                        // for not extracted only
                        if (!guidstosave.Contains(archold))
                        {
                            if (!IsInsideFolder(plugpath, Path.GetDirectoryName(Path.Combine(plugpath, archnew))))
                            {
                                ClientStatic.Log(string.Format("Skip plugin archive with invalid location '{0}'.", archnew));
                                continue;
                            }
                            object[] nguidinfo = archsbyguid[archold] as object[];
                            if (nguidinfo == null)
                            {
                                nguidinfo = new object[3];
                                archsbyguid[archold] = nguidinfo;
                            }

                            string exx = Path.GetExtension(archnew);
                            if (exx.ToLower().EndsWith("cab"))
                            {
                                archcab.Add(archnew);
                                nguidinfo[0] = archnew;
                            }
                            else if (exx.ToLower().EndsWith("fc"))
                            {
                                // с расширением
                                archfc.Add(archnew);
                                nguidinfo[1] = archnew;
                            }
                            else if (exx.ToLower().EndsWith("zip"))
                            {
                                // с расширением
                                archzip.Add(archnew);
                                nguidinfo[2] = archnew;
                            }

                            try
                            {
                                string dirname = Path.GetDirectoryName(Path.Combine(plugpath, archnew));
                                if (Directory.Exists(dirname))
                                {
                                    Directory.Delete(dirname, true);
                                }
                                Directory.CreateDirectory(dirname);
                            }
                            catch (Exception ex2)
                            {
                                ClientStatic.Log(ex2);
                            }
                        }
                    }

                    // create needed cab list
                    ArrayList need2download = new ArrayList();
                    foreach (DictionaryEntry de in archsbyguid)
                    {
                        object[] oaf = de.Value as object[];
                        if (oaf[2] != null)
                            need2download.Add(oaf[2]);
                        else if (oaf[0] != null)
                            need2download.Add(oaf[0]);
                        else if (oaf[1] != null)
                            need2download.Add(oaf[1]);
                    }

                    if (need2download.Count >= 0)
                    {
                        // collect arch files locations
                        ArrayList files = ClientStatic.CP.Plugin_GetArchiveFiles(need2download);

                        for (int ii = 0; ii < files.Count; ii++)
                        {
                            CFileData fd = files[ii] as CFileData;
                            string nArchNewFile = fd.Location;

                            long nFileSize = fd.Size;
                            DateTime nFileDatetime = fd.LastWrite;
                            byte[] nFileData = fd.Bytes;

                            string nTemporaryPath = Path.Combine(plugpath, nArchNewFile);
                            string nArchPluginDir = Path.Combine(plugpath, Path.GetDirectoryName(Path.GetDirectoryName(nArchNewFile)));
                            // Same containment check as in UpdatePluginsFull; a rejected file is
                            // skipped and its GUID is not returned.
                            if (!IsInsideFolder(plugpath, nArchPluginDir) || !IsInsideFolder(nArchPluginDir, nTemporaryPath))
                            {
                                ClientStatic.Log(string.Format("Skip plugin archive file with invalid location '{0}'.", nArchNewFile));
                                continue;
                            }
                            FileOperator.PutFileToPath(nTemporaryPath, fd);

                            // The GUID comes from the folder two levels above the archive path,
                            // with the brackets removed; a plugin that appears in several replies
                            // is added once.
                            string nGuid = Path.GetDirectoryName(Path.GetDirectoryName(nArchNewFile));
                            nGuid = nGuid.Remove(0, 1);
                            nGuid = nGuid.Remove(nGuid.Length - 1, 1);
                            Guid updatedguid = new Guid(nGuid);
                            if (!result.Contains(updatedguid))
                            {
                                result.Add(updatedguid);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Распаковка скачанных архивов плагинов и копирование их в папку текущего сервера
        /// </summary>
        /// <param name="guids"></param>
        static public void UpdatePlugins_ExtractFiles(ArrayList guids)
        {
            #region lock
            lock (m_PluginUpdateLock)
            {
                // Second half of the split update. For each GUID it extracts the first file of
                // [GUID]\Arch into [GUID]\Files, then copies each plugin folder into the current
                // server's saved copy. The folder name is built from Guid.ToString, the hyphenated
                // lower-case form, inside brackets.
                string currentservermark = ClientStatic.CurrentServerMark;
                string currentservermarksave = currentservermark + ".Save";

                string plugpath = LanvariaApp.PluginDirectory;
                string mainplugdir = Path.Combine(plugpath, @"_Servers\" + currentservermarksave);

                ArrayList archfilesloaded = new ArrayList();
                for (int ii = 0; ii < guids.Count; ii++)
                {
                    try
                    {
                        Guid nGuid = (Guid)guids[ii];

                        string nOldDir = Path.Combine(plugpath, @"[" + nGuid.ToString() + @"]");

                        // The folder is queued for copying before any check, so it is copied to
                        // the saved copy even when its archive is missing or extraction fails.
                        archfilesloaded.Add(nOldDir);

                        string nFilesPath = Path.Combine(nOldDir, "Files");
                        string nArchPath = Path.Combine(nOldDir, "Arch");

                        // A missing Arch folder makes GetFiles throw, and the exception is logged
                        // for that GUID; an empty Arch folder is logged and skipped. When several
                        // files are present, only the first in directory order is used.
                        string[] arcphfff = Directory.GetFiles(nArchPath);
                        string lastarchname = "";
                        if (arcphfff.Length == 0)
                        {
                            ClientStatic.Log(@"Plugin archive file was not found while extracting (" + nGuid.ToString() + ")");
                            continue;
                        }

                        FileOperator.DirectoryDelete(nFilesPath);
                        if (!Directory.Exists(nFilesPath))
                        {
                            Directory.CreateDirectory(nFilesPath);
                        }

                        lastarchname = arcphfff[0];

                        // extracting
                        string archext = Path.GetExtension(lastarchname);
                        // The format is chosen by how the extension ends. An unknown extension is
                        // logged, and the Files folder, already emptied, stays empty.
                        if (archext.ToLower().EndsWith("cab")) lanvaria.Objects.CabCompressor.Extract(lastarchname, nFilesPath);
                        else if (archext.ToLower().EndsWith("fc")) lanvaria.Objects.FolderCompressor.Decode(lastarchname, nFilesPath, 0);
                        else if (archext.ToLower().EndsWith("zip")) lanvaria.Objects.ZipLib.UnZip(lastarchname, nFilesPath);
                        else ClientStatic.Log(@"Incorrect file format while extracting plugin (" + nGuid.ToString() + ")");
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                    }
                }

                // save
                // copy files from updated to main folder
                for (int iz = 0; iz < archfilesloaded.Count; iz++)
                {
                    // Each queued folder replaces the folder of the same name in the saved copy; a
                    // failed delete is logged, and the copy is still attempted.
                    string newpathtocopy = (string)archfilesloaded[iz];
                    string dirarchname = Path.Combine(mainplugdir, Path.GetFileName(newpathtocopy));

                    try
                    {
                        if (Directory.Exists(dirarchname))
                        {
                            Directory.Delete(dirarchname, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                    }
                    FileOperator.DirectoryCopy(newpathtocopy, dirarchname);
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Для plugtool
        /// </summary>
        /// <param name="g"></param>
        static public void RemovePluginArchive(Guid g)
        {
            string currentservermark = ClientStatic.CurrentServerMark;
            string currentservermarksave = currentservermark + ".Save";

            string plugpath = LanvariaApp.PluginDirectory;
            string mainplugdir = Path.Combine(plugpath, @"_Servers\" + currentservermarksave);
            try
            {
                // Deletes only the Arch subfolder of the plugin folder [g], leaving the extracted
                // Files in place, so UpdatePlugins_ExtractFiles finds no archive for that plugin.
                // This method does not take m_PluginUpdateLock, and errors are only logged.
                string nOldDir = Path.Combine(plugpath, @"[" + g.ToString() + @"]");

                string nArchPath = Path.Combine(nOldDir, "Arch");
                if (Directory.Exists(nArchPath))
                {
                    Directory.Delete(nArchPath, true);
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        /// <summary>
        /// Lock object shared by UpdatePluginsFull, UpdatePlugins_DownloadArchive,
        /// UpdatePlugins_ExtractFiles and UpdatePlugins_GetForRemove; UpdateLocalPlugins and
        /// RemovePluginArchive run without it.
        /// </summary>
        static object m_PluginUpdateLock = new object();
        /// <summary>
        /// Запрашивание с сервера списка архивов плагинов
        /// </summary>
        /// <returns></returns>
        static public Hashtable UpdatePlugins_GetForRemove()
        {
            // Returns a map from each bracketed folder name that the server lists to its parsed
            // Guid; only element 0 of each entry is used. On any exception, including a name that
            // is not a bracketed GUID, the error is logged and the entries gathered so far are
            // returned.
            Hashtable result = new Hashtable();

            #region lock
            lock (m_PluginUpdateLock)
            {
                try
                {
                    ArrayList archinfo = ClientStatic.CP.Plugin_GetArchivesInfo();

                    string plugpath = LanvariaApp.PluginDirectory;

                    for (int ia = 0; ia < archinfo.Count; ia++)
                    {
                        object[] onearchinfo = archinfo[ia] as object[];
                        string archold = onearchinfo[0] as string;
                        string archnew = onearchinfo[1] as string;

                        if (!result.Contains(archold))
                        {
                            result[archold] = new Guid(archold.Remove(archold.Length - 1, 1).Remove(0, 1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
            #endregion

            return result;
        }
        #endregion

        #region update file by config
        private static bool UpdateConfigByXml(string file, string updatefile)
        {
            // Applies one update config to the target config file. It gathers appSettings keys and
            // address rules from updatefile, checks the rules against the client's addresses, then
            // edits a .new copy and swaps it in, keeping the previous file as .old. It returns
            // false without touching the target when the target is missing, the update has no
            // keys, the client is excluded, or reading throws.
            if (!File.Exists(file))
            {
                ClientStatic.Log(string.Format("Configuration file {0} not found in {1}", Path.GetFileName(file), Path.GetDirectoryName(file)));
                return false;
            }

            #region Read update values
            ConfigUpdate values;

            XmlDocument xmldoc;

            try
            {
                values = new ConfigUpdate();
                xmldoc = new XmlDocument();
                xmldoc.Load(updatefile);
                // Children are walked from last to first here and in GetUpdateNodes, so for a key
                // listed more than once, the first occurrence in the document is stored last and
                // wins.
                for (int i = xmldoc.ChildNodes.Count - 1; i >= 0; i--)
                {
                    GetUpdateNodes(xmldoc, xmldoc.ChildNodes[i], values);
                }
                if (values.KeyHash.Count == 0)
                {
                    ClientStatic.Log(string.Format("Configuration file {0}. Nothing to update.", Path.GetFileName(updatefile)));
                    return false;
                }
                ClientStatic.Log(string.Format("Configuration file {0}. Loaded {1} keys for update.", Path.GetFileName(updatefile), values.KeyHash.Count));
                ArrayList addrarr = ClientStatic.GetClientAddressList();
                // Skip rules win: if any client address, in lower case, is on the skip list, the
                // update is not applied, even when that address is also on the include list.
                if (values.SkipAddressHash.Count > 0)
                {
                    string nLocalAddr;
                    for (int i = 0; i < addrarr.Count; i++)
                    {
                        nLocalAddr = addrarr[i] as string;
                        if (values.SkipAddressHash.Contains(nLocalAddr.ToLower()))
                        {
                            ClientStatic.Log(string.Format("Configuration file {0}. Excluded from update ({1}).", Path.GetFileName(updatefile), nLocalAddr));
                            return false;
                        }
                    }
                }
                // A non-empty include list makes the update opt-in: at least one client address
                // must appear in it.
                if (values.IncludeAddressHash.Count > 0)
                {
                    bool finded;
                    finded = false;
                    string nLocalAddr;
                    for (int i = 0; i < addrarr.Count; i++)
                    {
                        nLocalAddr = addrarr[i] as string;
                        if (values.IncludeAddressHash.Contains(nLocalAddr.ToLower()))
                        {
                            finded = true;
                            break;
                        }
                    }
                    if (!finded)
                    {
                        ClientStatic.Log(string.Format("Configuration file {0}. Excluded from update (not found).", Path.GetFileName(updatefile)));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(string.Format("Configuration file {0} update exception: {1}", Path.GetFileName(file), ex.Message));
                return false;
            }
            #endregion

            #region Update
            try
            {
                string tempfile;
                string backupfile;
                // The edit runs on a copy, so the target is replaced only after the whole edited
                // document has been saved. The copy is set to Normal so that a read-only source
                // does not block the save. Any earlier .new or .old file is removed first, because
                // File.Copy without overwrite and File.Move throw when the destination exists.
                tempfile = string.Format("{0}.new", file);
                backupfile = string.Format("{0}.old", file);
                if (File.Exists(backupfile))
                {
                    File.SetAttributes(backupfile, FileAttributes.Normal);
                    File.Delete(backupfile);
                }
                if (File.Exists(tempfile))
                {
                    File.SetAttributes(tempfile, FileAttributes.Normal);
                    File.Delete(tempfile);
                }
                File.Copy(file, tempfile);
                File.SetAttributes(tempfile, FileAttributes.Normal);

                XmlDocument xmlmain;
                xmlmain = new XmlDocument();
                xmlmain.Load(tempfile);
                for (int i = xmlmain.ChildNodes.Count - 1; i >= 0; i--)
                {
                    CheckUpdateNodes(xmlmain, xmlmain.ChildNodes[i], values);
                }
                xmlmain.Save(tempfile);

                // The original is renamed to .old before the edited copy takes its name, so the
                // .old file is the previous config.
                File.Move(file, backupfile);
                File.Move(tempfile, file);

                ClientStatic.Log(string.Format("Configuration file {0}. Updated {1}, added {2}, removed {3}.", Path.GetFileName(file), values.UpdatedCount, values.AddedCount, values.RemovedCount));

                return true;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(string.Format("Configuration file {0} update exception: {1}", Path.GetFileName(file), ex.Message));
                return false;
            }
            #endregion

        }
        /// <summary>
        /// Carries one update file's state between the two tree walks. KeyHash maps each key to its
        /// new value, or to null when the key is to be removed or has already been applied. The
        /// counters feed the log line, and the two address sets hold lower-cased addresses from the
        /// updateAddress section.
        /// </summary>
        class ConfigUpdate
        {
            public Hashtable KeyHash = new Hashtable();
            public int UpdatedCount = 0;
            public int AddedCount = 0;
            public int RemovedCount = 0;
            public Hashtable IncludeAddressHash = new Hashtable();
            public Hashtable SkipAddressHash = new Hashtable();
        }
        private static void GetUpdateNodes(XmlDocument docupd, XmlNode node, ConfigUpdate context)
        {
            // Recursive walk of the update file that only records data. An add element directly
            // under appSettings stores its key with its value, or with null when it has no value
            // attribute, which later means removal; an add without a key is ignored. Elements
            // under an updateAddress element put their lower-cased address into the skip set when
            // named exclude or skip, and into the include set when named proceed or include.
            XmlAttribute attrkey, attrvalue;
            if (node.NodeType != XmlNodeType.Element)
                return;
            if (node.ParentNode == null) return;
            if (node.ParentNode.Name == "appSettings" &&
                node.Name == "add")
            {
                // copy values from 'new' file to 'current'
                attrkey = node.Attributes.GetNamedItem("key") as XmlAttribute;
                attrvalue = node.Attributes.GetNamedItem("value") as XmlAttribute;
                if (attrkey != null)
                {
                    context.KeyHash[attrkey.Value] = attrvalue != null ? attrvalue.Value : null;
                }
            }
            if (node.ParentNode.Name == "updateAddress")
            {
                XmlAttribute attraddr;
                attraddr = node.Attributes.GetNamedItem("address") as XmlAttribute;
                if (attraddr != null)
                {
                    string straddrlow;
                    straddrlow = attraddr.Value.ToLower();
                    switch (node.Name)
                    {
                        case "exclude":
                        case "skip":
                            context.SkipAddressHash[straddrlow] = straddrlow;
                            break;
                        case "proceed":
                        case "include":
                            context.IncludeAddressHash[straddrlow] = straddrlow;
                            break;
                    }
                }
            }
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                GetUpdateNodes(docupd, node.ChildNodes[i], context);
            }
        }

        // handles only update nodes
        // because need to delete non-used new nodes
        private static void CheckUpdateNodes(XmlDocument doc4, XmlNode node, ConfigUpdate context)
        {
            // Second walk, over the copy of the target config, for add elements under appSettings
            // whose key is in KeyHash. A null value removes the element and counts a removal. An
            // element without a value attribute is removed without counting, and its key stays
            // pending, so the key is added again below. Otherwise the value is replaced and
            // counted, and the key is set to null. Later elements with an applied key are
            // therefore removed, and only the last such element in the document remains.
            XmlAttribute attrkey, attrvalue;

            // do not process these node types
            if (node.NodeType != XmlNodeType.Element)
                return;

            if (node.ParentNode != null &&
                node.ParentNode.Name == "appSettings" &&
                node.Name == "add")
            {
                attrkey = node.Attributes.GetNamedItem("key") as XmlAttribute;
                attrvalue = node.Attributes.GetNamedItem("value") as XmlAttribute;

                if (attrkey != null)
                {
                    string keystring = attrkey.Value;

                    if (context.KeyHash.Contains(keystring))
                    {
                        // values defined
                        // update

                        string newvalue = context.KeyHash[keystring] as string;
                        // remove - descriptor for removeing
                        if (newvalue == null)
                        {
                            if (node.ParentNode != null)
                            {
                                node.ParentNode.RemoveChild(node);
                                context.RemovedCount++;
                            }
                        }
                        else
                        {
                            if (attrvalue == null)
                            {
                                // no current - remove node!
                                if (node.ParentNode != null)
                                {
                                    node.ParentNode.RemoveChild(node);
                                }
                            }
                            else
                            {
                                // replace value (exists!)
                                attrvalue.Value = newvalue;
                                context.UpdatedCount++;

                                context.KeyHash[keystring] = null;
                            }
                        }
                    }
                }
            }

            // Children are visited from last to first so that removing the current child does not
            // shift the indexes still to be visited.
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                CheckUpdateNodes(doc4, node.ChildNodes[i], context);
            }

            // Once its children are done, an appSettings element directly under configuration
            // receives a new add element for each key that still holds a value: keys not found in
            // the file, or keys whose node was removed above. The new elements are appended after
            // the walk and are not visited again. A file without such an appSettings element gets
            // no new keys.
            if (node.Name == "appSettings" &&
                node.ParentNode != null &&
                node.ParentNode.Name == "configuration")
            {
                // add new nodes
                foreach (DictionaryEntry de in context.KeyHash)
                {
                    string nKey = de.Key as string;
                    string nValue = de.Value as string;
                    if (nKey != null && nValue != null)
                    {
                        XmlElement newnode = doc4.CreateElement("add");

                        XmlAttribute attr1 = doc4.CreateAttribute("key");
                        attr1.Value = nKey;
                        XmlAttribute attr2 = doc4.CreateAttribute("value");
                        attr2.Value = nValue;

                        newnode.Attributes.Append(attr1);
                        newnode.Attributes.Append(attr2);

                        node.AppendChild(newnode);
                        context.AddedCount++;
                    }
                }
            }
        }

        #endregion update file by config
    }
}
