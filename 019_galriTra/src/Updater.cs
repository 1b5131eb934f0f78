/*
 * Checks a server for newer program files and installs them next to the running assembly.
 * CheckUpdates must run first: it stores the server provider and host name, removes *.old backups
 * from the previous install, and builds the list of files to fetch in m_NeedUpdate. GetUpdates
 * then downloads an archive of those files and unpacks them into the LiveUpdate folder. It swaps
 * each file into the assembly folder, keeping the replaced copy as *.old. Finally it applies
 * update*.config rule files to the starter's config file. All state is held in static fields, so
 * the two calls share one provider, one file list and one version table.
 */
using System;
using System.IO; 
using System.Collections;
using System.Xml;
using lanvaria.Objects;
using lanvaria.Classes;
using lanvaria.SrvLib;
using lanvaria.BaseLib;
using System.Windows.Forms;

namespace galriTra
{
    /// <summary>
    /// Static-only holder for the update workflow; the private constructor keeps it from being
    /// instantiated.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Server provider set by the public CheckUpdates; every download and version query goes
        /// through it, so GetUpdates before any CheckUpdates has no provider to call.
        /// </summary>
        private static IClientUpdateProvider CUP = null;
        /// <summary>
        /// Folder under the work directory where downloaded files wait before being swapped in;
        /// assigned only in the private CheckUpdates.
        /// </summary>
        private static string updatedir = "";
        private static string maindir = "";
				/// <summary>
				/// Version table file: loaded from the assembly folder, but saved into updatedir so
				/// that the swap loop in GetUpdates moves it into the assembly folder with the
				/// other new files.
				/// </summary>
				private static string m_VersionFileName = "versions._f";
        /// <summary>
        /// File name to version string, stored on disk as one "name###version" line per entry.
        /// </summary>
        private static Hashtable versionHash = new Hashtable();
        private static string m_HostName = "";

        /// <summary>
        /// Files still to fetch, each as "filename###date"; null or empty means nothing to do.
        /// </summary>
        private static string[] m_NeedUpdate = null;

        private Updater()
        {
        }

        /// <summary>
        /// Returns true only when at least one file needs updating; the boolean from the private
        /// overload is ignored, so a failed check simply leaves m_NeedUpdate null.
        /// </summary>
        public static bool CheckUpdates(IClientUpdateProvider cup, string hostname)
        {
					// Cleared first so a failed check cannot leave the previous run's list in
					// place for GetUpdates.
					m_NeedUpdate = null;
					
					m_HostName = hostname;
					CUP = cup;

          if (Directory.Exists(LanvariaApp.AssemblyDirectory)) 
          {
            // The *.old files are the backups GetUpdates made when it swapped files in; by the
            // next check they can be removed, and a file that can't be deleted is only logged.
            string[] oldfiles = Directory.GetFiles(LanvariaApp.AssemblyDirectory, "*.old");
            if (oldfiles.Length == 0) BaseStatic.Log("Old files not found...");
            for (int i = 0; i < oldfiles.Length; i++)
            {
              string filep = oldfiles[i];
              string filen = Path.GetFileName(filep);

              try
              {
                File.Delete(filep);
                BaseStatic.Log("Deleted old '" + filen + "'.");
              }
              catch(Exception ex)
              {
                BaseStatic.Log("Error deleting old file '"+filen+"'. " + ex.ToString());
              }
            }
          }			
					
					CheckUpdates(ref m_NeedUpdate);
					if(m_NeedUpdate == null) return false;
					if(m_NeedUpdate.Length == 0) return false;
					
					return true;
        }
        
        /// <summary>
        /// Tries the server's file list first and falls back to the version-comparison scheme if
        /// anything in that path throws. Both paths return true and write the result through the
        /// ref parameter; false comes only from an exception in the fallback.
        /// </summary>
        private static bool CheckUpdates(ref string[] updated)
        {
            maindir = LanvariaApp.AssemblyDirectory;
            updatedir = LanvariaApp.WorkDirectory + "\\LiveUpdate";

            try
            {
							ArrayList filesForUpdate = new ArrayList();
							// Each info string is a series of "key:value" pairs joined by "###",
							// with filename, modifydt and md5 as the recognised keys.
							string[] liveUpdateInfos = CUP.GetLiveUpdateFilesInfo();
							if (liveUpdateInfos != null)
							{
                for (int luIndex = 0; luIndex < liveUpdateInfos.Length; luIndex++)
                {
                    string singleInfo = liveUpdateInfos[luIndex];
                    string filename = "";
                    string md5 = "";
                    string modifyDt = "";

                    int sharpPos = 0;
                    // Splits off one pair per pass. For "filename:a.dll###md5:X", the first pass
                    // takes "filename:a.dll" and leaves "md5:X"; the second finds no "###", uses
                    // the rest, and ends the loop. Pairs without a colon and unknown keys are
                    // skipped.
                    while (true)
                    {
                        string nextPair = singleInfo;
                        sharpPos = singleInfo.IndexOf("###");
                        if (sharpPos >= 0)
                        {
                            nextPair = singleInfo.Substring(0, sharpPos);
                            singleInfo = singleInfo.Remove(0, sharpPos + 3);
                        }
                        int colPos = nextPair.IndexOf(":");
                        if (colPos >= 0)
                        {
                            string key = nextPair.Substring(0, colPos);
                            string val = nextPair.Remove(0, colPos + 1);
                            switch (key)
                            {
                                case "filename":
                                    filename = val;
                                    break;
                                case "modifydt":
                                    modifyDt = val;
                                    break;
                                case "md5":
                                    md5 = val;
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (sharpPos < 0)
                            break;
                    }
                    // An entry with no filename pair cannot be matched to a local file and is
                    // dropped.
                    if (filename == string.Empty)
                        continue;
                    string fullFilename = Path.Combine(maindir, filename);
                    if (!File.Exists(fullFilename))
                    {
                        lanvaria.LogServer.Log.Write("Selected for update: '" + filename + "' (not exists)");
                        // A missing local file is always selected. The stored form
                        // "filename###modifydt" is what GetUpdates later splits back into name and
                        // date.
                        filesForUpdate.Add(filename + "###" + modifyDt);
                    }
                    else
                    {
                        string md5FileExist = FileOperator.GetFileMD5(fullFilename);
                        // The string comparison is case-sensitive, so the server's md5 must be in
                        // the same letter case as FileOperator produces or every existing file is
                        // reselected.
                        if (!md5FileExist.Equals(md5))
                        {
                            lanvaria.LogServer.Log.Write("Selected for update: '" + filename + "' (md5 " + md5 + " -> " + md5FileExist + ")");
                            filesForUpdate.Add(filename + "###" + modifyDt);
                        }
                    }
                }
							}
	              if (filesForUpdate.Count == 0)
	              {
	                  // An empty selection yields null rather than an empty array; the public
	                  // CheckUpdates treats both as "no updates".
	                  updated = null;
	                  BaseStatic.Log("Updates not found");
	              }
	              else
	              {
	                  updated = new string[filesForUpdate.Count];
	                  for (int k = 0; k < filesForUpdate.Count; k++)
	                      updated[k] = (string) filesForUpdate[k];
										
	                  BaseStatic.Log("Updates found: " + filesForUpdate.Count.ToString());
	              }

              return true;
            }
            catch (Exception ex)
            {
                // Any exception in the new scheme, including a null provider or a parse error,
                // falls through to the older scheme below.
                BaseStatic.Log("New update technology caught exception. Using previous scheme.\n" + ex.ToString());
            }
            
						try
						{// для cup
							// versionHash is filled from disk only here, so after a successful
							// new-scheme check it holds only entries added during GetUpdates.
							LoadVersionHash(LanvariaApp.AssemblyDirectory + "\\" + m_VersionFileName);

							string [] myfiles = Directory.GetFiles(maindir);
									
							string [] sendform = new string [myfiles.Length];
							int needcount = 0;
							
							foreach (string currentwork in myfiles)
							{
								string myext = Path.GetExtension(currentwork);
								string myname = Path.GetFileNameWithoutExtension(currentwork);
								string filename = Path.GetFileName(currentwork);
								
  						  // A file known to the version table is reported with its stored version;
  						  // any other file is reported with its last write time formatted as
  						  // yyyyMMddHH, e.g. 14:30 on a given day gives that day followed by "14".
  						  if (versionHash.Contains(filename))
									sendform[needcount] = filename + "###" + (string) versionHash[filename];
								else
	              	sendform[needcount] = filename + "###" + File.GetLastWriteTime(currentwork).ToString("yyyyMMddHH");

							    needcount ++;
							}												
							// The server decides which of the reported files are out of date and
							// returns them in the same "name###date" form.
							updated = CUP.CheckVersions(sendform);

							return true;
            }
            catch(Exception ex)
            {
            	BaseStatic.Log(ex.ToString());
            	
            	return false;
            }

				}
				
				/// <summary>
				/// Uses the list left by the last CheckUpdates call, so the two must be called in
				/// that order.
				/// </summary>
				public static bool GetUpdates()
				{
					
					return GetUpdates(m_NeedUpdate);
				}
        /// <summary>
        /// Returns false when there is nothing to fetch or the download fails; returns true
        /// otherwise, even if later steps threw and were only logged.
        /// </summary>
        private static bool GetUpdates(string[] updated)
        {
					bool triedToUpdate = false;
					
					try
					{
            // Both a null and an empty list end here before any folder is created.
            if (updated != null)
            {
                if (updated.Length > 0)
                {
                    if (!Directory.Exists(updatedir))
                        Directory.CreateDirectory(updatedir);
                }
                else return false;
            }
            else return false;

            string [] updatedpaths = new string [updated.Length];
            Hashtable updatedDates = new Hashtable();
            
            // Splits "name###date" back apart; an entry with no separator is taken whole as the
            // file name with an empty date.
            for (int i = 0; i < updated.Length; i++)
            {
                string currentString = updated[i];
                      
                string fn = currentString;
                string dt = "";
                int poss = currentString.IndexOf("###");
                if (poss >= 0)
                {
                    fn = currentString.Substring(0, poss);
                    dt = currentString.Substring(poss + 3, currentString.Length - poss - 3);
                }
                
                updatedpaths[i] = fn;
                updatedDates[fn] = dt;
            }

            // A fresh GUID-named temp folder per call keeps the archive and unpacked files of one
            // run apart from any other run.
            string tempdir = LanvariaApp.TempDirectory + "\\lu_" + Guid.NewGuid();
            string ludir = tempdir + "\\LiveUpdate";

            long size = 0;
            
            int useUpdateFormat = BaseStatic.Registry_GetInt("updateformat", 0);
            // The registry value is overwritten before the switch, so the zip branch is the one
            // that runs; the cab and FC branches below are reached only if this assignment
            // changes.
            useUpdateFormat = 3;
            switch (useUpdateFormat)
            {
                case 3:
                    // Storing 10 makes a later run read the fallback format; the user is told to
                    // update by hand and nothing is swapped in.
                    if (!LoadFromServerZip(updatedpaths, out size, tempdir, ludir))
                    {
                        BaseStatic.Registry_Set("updateformat", 10);
                        string strMessage = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                        strMessage = Lang.Get("cli.notify.unablecopyupdates", strMessage);
                        MessageBox.Show(strMessage);
                        return false;
                    }
                    break;
                case 0:
                case 1:
                case 10:
                    // Cab is tried before FC, and the format that worked is stored so a later run
                    // can read it.
                    if (LoadFromServerCab(updatedpaths, out size, tempdir, ludir))
                    {
                        BaseStatic.Registry_Set("updateformat", 1);
                    }
                    else if (LoadFromServerFC(updatedpaths, out size, tempdir, ludir))
                    {
                        BaseStatic.Registry_Set("updateformat", 2);
                    }
                    else
                    {
                        BaseStatic.Registry_Set("updateformat", 10);
                        string strMessage = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                        strMessage = Lang.Get("cli.notify.unablecopyupdates", strMessage);
                        MessageBox.Show(strMessage);
                        return false;
                    }
                    break;
                case 2:
                    if (LoadFromServerFC(updatedpaths, out size, tempdir, ludir))
                    {
                        BaseStatic.Registry_Set("updateformat", 2);
                    }
                    else
                    {
                        BaseStatic.Registry_Set("updateformat", 10);
                        string strMessage = "Невозможно скопировать обновления. Информация в лог-журнале. \n\nОбновите сборки самостоятельно. Без обновления приложение может работать некорректно.";
                        strMessage = Lang.Get("cli.notify.unablecopyupdates", strMessage);
                        MessageBox.Show(strMessage);
                        return false;
                    }
                    break;
            }
            
            // size is the archive length reported by the server, so a positive value means an
            // archive arrived and ludir holds its contents.
            if (size > 0) // архивы загружались
            {
                try
                {
                    string [] somechanged = Directory.GetFiles(ludir);
                    for (int i = 0; i < somechanged.Length; i++)
                    {
                        string fileupdpath = updatedir + "\\" + Path.GetFileName(somechanged[i]);
                        if (File.Exists(fileupdpath)) File.Delete(fileupdpath);
                        // Clearing attributes such as read-only lets the file be moved now and
                        // replaced or deleted on a later run.
                        File.SetAttributes(somechanged[i], FileAttributes.Normal);
                        File.Move(somechanged[i], fileupdpath);
                    }
                }
                catch(Exception ex)
                {
                    BaseStatic.Log(ex);
                }
                finally
                {
                    try
                    {
                        // The temp folder is removed even when moving a file failed, so partly
                        // moved updates stay in updatedir for the swap below.
                        if (Directory.Exists(tempdir)) Directory.Delete(tempdir, true);
                    }
                    catch(Exception exi)
                    {
                       BaseStatic.Log(exi);
                    }
                }

                // Only logs the outcome per requested file, comparing the old copy in the assembly
                // folder with the new one in updatedir; a file missing from updatedir is reported
                // as a copy error.
                for (int i = 0; i < updatedpaths.Length; i++)
                {    
                    string fn = updatedpaths[i];
                    
                    string oldLastWrite = "";
                    if (File.Exists(LanvariaApp.AssemblyDirectory + "\\" + fn))
                        oldLastWrite = File.GetLastWriteTime(LanvariaApp.AssemblyDirectory + "\\" + fn).ToString();              
                    
                    string newLastWrite = "";
                    string verHashed = "?";
                    if (File.Exists(updatedir + "\\" + fn))
                    {
                        newLastWrite = File.GetLastWriteTime(updatedir + "\\" + fn).ToString();
                        object hashd = updatedDates[fn];
                        // The date part is always stored as a string, possibly empty, so any file
                        // that reached updatedir gets its server date written into the version
                        // table.
                        if (hashd is string)
                        {
                            verHashed = (string) hashd;
                            versionHash[fn] = verHashed;
                        }
                    }
                    
                    if (oldLastWrite == string.Empty)
                    {
                        if (newLastWrite == string.Empty)
                        {
                            BaseStatic.Log("Error copying new file '" + fn + "'");
                        }
                        else
                        {
                            BaseStatic.Log("New file was copied: '" + fn + "'; set ver. " + newLastWrite + "; hash ver. " + verHashed);
                        }
                    }
                    else
                    {
                        if (newLastWrite == string.Empty)
                        {
                            BaseStatic.Log("Error copying update of file '" + fn + "'; had ver. " + oldLastWrite + ".");
                        }
                        else
                        {
                            BaseStatic.Log("Update of file was copied: '" + fn + "'; set ver. " + newLastWrite + "; had ver. " + oldLastWrite + "; hash ver. " + verHashed);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    if (Directory.Exists(tempdir)) Directory.Delete(tempdir, true);
                }
                catch (Exception exi)
                {
                    BaseStatic.Log(exi);
                }
            }
            // Saved into updatedir before the swap loop so the version file is moved into the
            // assembly folder along with the other files.
            SaveVersionHash(updatedir + "\\" + m_VersionFileName);
            
            // Marks that the version table was saved, so the finally block does not save it a
            // second time.
            triedToUpdate = true;

            string inConfigFile = Path.Combine(LanvariaApp.AssemblyDirectory, "lanvaria.ClientStarter4.exe.config");
            string inConfigBkp = "";
            // inConfigBkp stays empty when there is no starter config, and the config rules below
            // are then skipped.
            if (File.Exists(inConfigFile))
            {
                inConfigBkp = inConfigFile;
            }

            bool replacedConfig = false;
            if (Directory.Exists(updatedir))
            {
                // Every file in updatedir is swapped in, including files left there by an earlier
                // run that failed to move them.
                string [] lonewfiles = Directory.GetFiles(updatedir);
                foreach (string filenf in lonewfiles)
                {
                    string filew = Path.GetFileName(filenf);
                    
                    try
                    {
                        string fromdir = LanvariaApp.AssemblyDirectory;

                        // The current file is renamed to *.old rather than deleted; on Windows a
                        // file in use can usually still be renamed. The next CheckUpdates removes
                        // these backups.
                        string move0_onewpath = Path.Combine(fromdir, filew);
                        string move1_oldpath = move0_onewpath + ".old"; // bkp
                        if (File.Exists(move1_oldpath)) File.Delete(move1_oldpath);
                        if (File.Exists(move0_onewpath))
                        {
                            File.Move(move0_onewpath, move1_oldpath);
                        }
                        File.Move(filenf, move0_onewpath);
                        // If a new copy of the starter config arrived, it already holds the wanted
                        // settings, and the rule files are not applied on top of it.
                        if (Path.GetFileName(move0_onewpath).ToLower() == Path.GetFileName(inConfigBkp).ToLower()) // заменил конфиг
                            replacedConfig = true;

                        string md5new = FileOperator.GetFileMD5(move0_onewpath);
                        
                        BaseStatic.Log(string.Format("Moved new file '{0}' (*.old). md5={1}", filew, md5new));
                    }
                    catch (Exception exmove)
                    {
                        BaseStatic.Log("Error moving file '" + filew + "'. " + exmove.ToString());
                    }
                }

                // делаем обновления конфигурации по правилам
                try
                {
                    // Rule files are read from the assembly folder, so a rule file delivered in
                    // this update is applied in the same run.
                    string [] coFiles = Directory.GetFiles(LanvariaApp.AssemblyDirectory, "update*.config");
                    if (replacedConfig && coFiles.Length > 0)
                    {
                        BaseStatic.Log("Config file found in LiveUpdate. Skip changing by updates");
                    }
                    else
                    {
                        foreach (string inXml in coFiles)
                        {
                            if (File.Exists(inXml))
                            {
                                // Each rule file is applied to the current config in turn, so a
                                // later file sees the changes of an earlier one.
                                if (inConfigBkp != string.Empty)
                                {
                                    UpdateConfigByXml(inConfigBkp, inXml);
                                }
                            }
                        }
                    }
                }
                catch (Exception exConf)
                {
                    BaseStatic.Log(exConf.ToString());
                }
                // Runs only when updatedir exists, after the files have been swapped in.
                if (Utils.IsNullBool(AppConfiguration.AppSettings["RegisterCOM"], false))
                {
                    Utils.RegisterComLib();
                }
            }
        }
        catch (Exception ex)
        {
            BaseStatic.Log(ex);
        }
		    finally
		    {
					// When the method left early or threw before the save at the end of the normal
					// path, the version table is still written.
					if(!triedToUpdate)
					   SaveVersionHash(updatedir + "\\" + m_VersionFileName);
			  }
        return true;
    }
		
        /// <summary>
        /// Shared state for one rule file, built by GetUpdateNodes and used by CheckUpdateNodes.
        /// The counters feed only the final log line.
        /// </summary>
        private class ConfigUpdate
        {
            public int UpdatedCount = 0;
            public int AddedCount = 0;
            public int RemovedCount = 0;

            /// <summary>
            /// Key to new value; a null value means remove the key, and CheckUpdateNodes also sets
            /// a value to null once it has applied it.
            /// </summary>
            public Hashtable KeyHash = new Hashtable();
            /// <summary>
            /// Lower-cased client addresses from the rule file; key and value are the same string,
            /// so only membership is used.
            /// </summary>
            public Hashtable IncludeAddressHash = new Hashtable();
            public Hashtable SkipAddressHash = new Hashtable();
        }

        /// <summary>
        /// Asks the server for a cab archive of the named files and unpacks it into ludir. A zero
        /// size means nothing was sent, and size is still written out so the caller can test it.
        /// </summary>
        private static bool LoadFromServerCab(string[] updatedpaths, out long size, string tempdir, string ludir)
        {
            byte[] arrdata;
            DateTime archdate;
            
            size = CUP.GetUpdateFileArchiveCab(m_HostName, updatedpaths, out arrdata, out archdate);

            if (size > 0)
            {
                // Size is logged in megabytes; 3,145,728 bytes gives 3.00 Mb.
                double mb = ((double)size) / 1024 / 1024;
                lanvaria.LogServer.Log.Write("CabArchive file downloaded, size = " + mb.ToString("##0.00") + " Mb");
                Directory.CreateDirectory(tempdir);
                try
                {
                    // The archive is saved as lu.zip whatever its format, and the temp folder is
                    // removed by GetUpdates.
                    string updatecabpath = tempdir + "\\lu.zip";
                    BaseStatic.PutFileToPath(updatecabpath, archdate, arrdata);
                    
                    if (!Directory.Exists(ludir)) Directory.CreateDirectory(ludir);
                    CabCompressor.Extract(updatecabpath, ludir);

                    return true;
                }
                catch (Exception ex)
                {
                    BaseStatic.Log(ex);
                    return false;
                }
            }
            else return false;
        }
        /// <summary>
        /// Same steps as LoadFromServerCab, but it asks for the FC archive and unpacks it with
        /// FolderCompressor.
        /// </summary>
        private static bool LoadFromServerFC(string[] updatedpaths, out long size, string tempdir, string ludir)
        {
            byte[] arrdata;
            DateTime archdate;
            
            size = CUP.GetUpdateFileArchiveFC(m_HostName, updatedpaths, out arrdata, out archdate);

            if (size > 0)
            {
                double mb = ((double)size) / 1024 / 1024;
                lanvaria.LogServer.Log.Write("CabArchive file downloaded, size = " + mb.ToString("##0.00") + " Mb");
                Directory.CreateDirectory(tempdir);
                try
                {
                    string updatecabpath = tempdir + "\\lu.zip";
                    BaseStatic.PutFileToPath(updatecabpath, archdate, arrdata);
                    
                    if (!Directory.Exists(ludir)) Directory.CreateDirectory(ludir);
                    FolderCompressor.Decode(updatecabpath, ludir);

                    return true;
                }
                catch (Exception ex)
                {
                    BaseStatic.Log(ex);
                    return false;
                }
            }
            else return false;
        }
        /// <summary>
        /// Same steps again for the zip archive, unpacked with ZipLib; this is the format
        /// GetUpdates actually uses.
        /// </summary>
        private static bool LoadFromServerZip(string[] updatedpaths, out long size, string tempdir, string ludir)
        {
            byte[] arrdata;
            DateTime archdate;
            
            size = CUP.GetUpdateFileArchiveZip(m_HostName, updatedpaths, out arrdata, out archdate);

            if (size > 0)
            {
                double mb = ((double)size) / 1024 / 1024;
                lanvaria.LogServer.Log.Write("ZipArchive file downloaded, size = " + mb.ToString("##0.00") + " Mb");
                Directory.CreateDirectory(tempdir);
                try
                {
                    string updatecabpath = tempdir + "\\lu.zip";
                    BaseStatic.PutFileToPath(updatecabpath, archdate, arrdata);
                    
                    if (!Directory.Exists(ludir)) Directory.CreateDirectory(ludir);
                    ZipLib.UnZip(updatecabpath, ludir);

                    return true;
                }
                catch (Exception ex)
                {
                    BaseStatic.Log(ex);
                    return false;
                }
            }
            else return false;
        }
        
        /// <summary>
        /// Rebuilds versionHash from "name###version" lines; a missing file leaves the table empty.
        /// </summary>
        private static void LoadVersionHash(string versionfile)
        {
            versionHash.Clear();
            if (File.Exists(versionfile))
            {
                try
                {
                    StreamReader sr = new StreamReader(versionfile, System.Text.Encoding.UTF8);
                    string nextstr = "";
                    while ((nextstr = sr.ReadLine()) != null)
                    {
                        // A line without "###" gives -1 here, so Substring throws; the catch logs
                        // it and the lines after it are not read.
                        int pos = nextstr.IndexOf("###");
                        string mykey = nextstr.Substring(0, pos);
                        string myvalue = nextstr.Substring(pos+3, nextstr.Length - pos - 3);
                        
                        versionHash[mykey] = myvalue;
                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    lanvaria.LogServer.Log.Write(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Rewrites the whole table. It does nothing if updatedir does not exist, so a run that
        /// never created the folder writes no version file.
        /// </summary>
        private static void SaveVersionHash(string versionfile)
        {
            if (!Directory.Exists(updatedir)) return;
            
            try
            {
                StreamWriter sw = new StreamWriter(versionfile, false, System.Text.Encoding.UTF8);
                foreach (DictionaryEntry entryver in versionHash)
                {
                    string entryverkey = (string) entryver.Key;
                    string entryverval = (string) entryver.Value;
                    sw.WriteLine(entryverkey + "###" + entryverval);
                }
                sw.Flush();
                sw.Close();
                lanvaria.LogServer.Log.Write("File '" + m_VersionFileName + "' was created.");
            }
            catch (Exception ex)
            {
                lanvaria.LogServer.Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Applies one rule file to a config file and returns true only when the config was
        /// rewritten. It stops with false if the rules have no keys, if any client address is on
        /// the skip list, or if an include list exists and no client address is on it.
        /// </summary>
        private static bool UpdateConfigByXml(string file, string updatefile)
        {
            if (!File.Exists(file))
            {
                BaseStatic.Log(string.Format("Configuration file {0} not found in {1}", Path.GetFileName(file), Path.GetDirectoryName(file)));
                return false;
            }
            
            try
            {
                ConfigUpdate context = new ConfigUpdate();
                XmlDocument doc3 = new XmlDocument();
                doc3.Load(updatefile);
                // Starting at the document's children lets the walk reach the root element, whose
                // parent is the document node.
                for (int i = doc3.ChildNodes.Count - 1; i >= 0; i--)
                {
                    GetUpdateNodes(doc3, doc3.ChildNodes[i], context);
                }

                if (context.KeyHash.Count == 0)
                {
                    BaseStatic.Log(string.Format("Configuration file {0}. Nothing to update.", Path.GetFileName(updatefile)));
                    return false;
                }
                BaseStatic.Log(string.Format("Configuration file {0}. Loaded {1} keys for update.", Path.GetFileName(updatefile), context.KeyHash.Count));
                    
                ArrayList listIPs = BaseStatic.GetClientAddressList();
                // Skip is checked first, so an address on both lists is excluded.
                if (context.SkipAddressHash.Count > 0)
                {
                    for (int i = 0; i < listIPs.Count; i++)
                    {
                        string current = listIPs[i] as string;
                        if (context.SkipAddressHash.Contains(current.ToLower()))
                        {
                            BaseStatic.Log(string.Format("Configuration file {0}. Excluded from update ({1}).", Path.GetFileName(updatefile), current));
                            return false;
                        }
                    }
                }
                if (context.IncludeAddressHash.Count > 0)
                {
                    bool includeFound = false;
                    for (int i = 0; i < listIPs.Count; i++)
                    {
                        string current = listIPs[i] as string;
                        if (context.IncludeAddressHash.Contains(current.ToLower()))
                        {
                            includeFound = true;
                            break;
                        }
                    }
                    if (!includeFound)
                    {
                        BaseStatic.Log(string.Format("Configuration file {0}. Excluded from update (not found).", Path.GetFileName(updatefile)));
                        return false;
                    }
                }
                
                // Leftover .new and .old files from an earlier run are deleted so the copy and
                // renames below cannot fail on an existing target.
                string newfile = string.Format("{0}.new", file);
                string oldfile = string.Format("{0}.old", file);
                if (File.Exists(oldfile))
                {
                    File.SetAttributes(oldfile, FileAttributes.Normal);
                    File.Delete(oldfile);
                }
                if (File.Exists(newfile))
                {
                    File.SetAttributes(newfile, FileAttributes.Normal);
                    File.Delete(newfile);
                }
                
                // save old
                 // переименуем в *.old
                // сохраняем измененный как INEW
                File.Copy(file, newfile);
                File.SetAttributes(newfile, FileAttributes.Normal);
                
                // The edits are made on the .new copy, so a failure while editing or saving leaves
                // the original config untouched.
                XmlDocument doc4 = new XmlDocument();
                doc4.Load(newfile);
                for (int i = doc4.ChildNodes.Count - 1; i >= 0; i--)
                {
                    CheckUpdateNodes(doc4, doc4.ChildNodes[i], context);
                }

                doc4.Save(newfile);

                // rename files
                File.Move(file, oldfile);
                // After the two moves, the original sits at *.old and the edited copy takes the
                // original name.
                File.Move(newfile, file);
                       
                BaseStatic.Log(string.Format("Configuration file {0}. Updated {1}, added {2}, removed {3}.", Path.GetFileName(file), context.UpdatedCount, context.AddedCount, context.RemovedCount));
             
                return true;
            }
            catch (Exception ex)
            {
                BaseStatic.Log(string.Format("Configuration file {0} update exception: {1}", Path.GetFileName(file), ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Walks the rule document depth-first and fills context. Children are visited last to
        /// first, so for two add elements with the same key under one appSettings, the earlier one
        /// in the file is read last and its value wins.
        /// </summary>
        private static void GetUpdateNodes(XmlDocument docupd, XmlNode node, ConfigUpdate context)
        {
            if (node.NodeType != XmlNodeType.Element) return;
            if (node.ParentNode == null) return;
            
            // Matches add elements under any element named appSettings, at any depth.
            if (node.ParentNode.Name == "appSettings" && node.Name == "add")
            {
                XmlAttribute attrKey = node.Attributes.GetNamedItem("key") as XmlAttribute;
                XmlAttribute attrValue = node.Attributes.GetNamedItem("value") as XmlAttribute;
                if (attrKey != null)
                {
                    // A missing value attribute stores null, which CheckUpdateNodes treats as
                    // "remove this key".
                    context.KeyHash[attrKey.Value] = attrValue != null ? attrValue.Value : null;
                }
            }

            // Only children of updateAddress with an address attribute count; proceed and include
            // mean the same, as do skip and exclude, and any other element name is ignored.
            if (node.ParentNode.Name == "updateAddress")
            {
                XmlAttribute attrValue = node.Attributes.GetNamedItem("address") as XmlAttribute;
                if (attrValue != null)
                {
                    string val = attrValue.Value.ToLower();
                    switch (node.Name) 
                    {
                        case "proceed":
                        case "include":
                            context.IncludeAddressHash[val] = val;
                            break;

                        case "skip":
                        case "exclude":
                            context.SkipAddressHash[val] = val;
                            break;
                    }
                }
            }
            
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                GetUpdateNodes(docupd, node.ChildNodes[i], context);
            }
        }
        
        /// <summary>
        /// Edits the config document in place using context. Children are visited last to first, so
        /// removing one does not shift the indexes of those still to be visited.
        /// </summary>
        private static void CheckUpdateNodes(XmlDocument doc4, XmlNode node, ConfigUpdate context)
        {
            if (node.NodeType != XmlNodeType.Element) return;

            // Only add elements whose key is in the rule table are touched; every other setting is
            // left as it is.
            if (node.ParentNode != null && node.ParentNode.Name == "appSettings" && node.Name == "add")
            {
                XmlAttribute attrKey = node.Attributes.GetNamedItem("key") as XmlAttribute;
                XmlAttribute attrValue = node.Attributes.GetNamedItem("value") as XmlAttribute;
                if (attrKey != null)
                {
                    string key = attrKey.Value;
                    if (context.KeyHash.Contains(key))
                    {
                        string newval = context.KeyHash[key] as string;
                        // A null value is either a removal rule or a key already applied. In the
                        // second case a duplicate add with the same key is removed here and
                        // counted as removed.
                        if (newval == null)
                        {
                            // remove
                            if (node.ParentNode != null)
                            {
                                node.ParentNode.RemoveChild(node);
                                context.RemovedCount ++;
                            }
                        }
                        else
                        {
                            // An add with no value attribute is dropped without counting; its key
                            // keeps its new value and is re-added as a complete element when its
                            // appSettings is finished.
                            if (attrValue == null)
                            {
                                if (node.ParentNode != null)
                                {
                                    node.ParentNode.RemoveChild(node);
                                }
                            }
                            else
                            {
                                attrValue.Value = newval;
                                context.UpdatedCount ++;
                                // Marking the key as applied keeps it from being appended again at
                                // the end of appSettings.
                                context.KeyHash[key] = null;
                            }
                        }
                    }
                }
            }
            
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                CheckUpdateNodes(doc4, node.ChildNodes[i], context);
            }

            // Runs after all children have been processed, so only keys not applied inside this
            // appSettings are appended. This happens only for an appSettings directly under
            // configuration.
            if (node.Name == "appSettings" && node.ParentNode != null && node.ParentNode.Name == "configuration")
            {
                // здесь добавляем все ключи которые еще не обновлены
                foreach (DictionaryEntry kv in context.KeyHash)
                {
                    string newKey = kv.Key as string;
                    string newValue = kv.Value as string;
                    // Removal rules and applied keys hold null and are skipped, so only new keys
                    // and keys whose element lacked a value are appended.
                    if (newKey != null && newValue != null)
                    {
                        XmlElement el = doc4.CreateElement("add");
                        XmlAttribute attKey = doc4.CreateAttribute("key");
                        attKey.Value = newKey;
                        XmlAttribute attValue = doc4.CreateAttribute("value");
                        attValue.Value = newValue;
                        el.Attributes.Append(attKey);
                        el.Attributes.Append(attValue);
                        
                        node.AppendChild(el);
                        
                        context.AddedCount ++;
                    }
                }
            }
        }
    }
}
