/*
 * Provides a client for a remote file service, with local System.IO fallbacks. Each public
 * operation packs its arguments into a Hashtable. SendQuery or SendCommand serializes that table
 * to JSON, and Send frames it behind a 40-byte prefix that carries a query id and an operation
 * code. Queries register a QueryData by id in a synchronized table and wait up to 30 seconds on
 * its event, then read isEvented, isError and the reply fields; commands are fire-and-forget. The
 * Check_ methods choose between these remote calls and local System.IO calls based on
 * m_IsConfigured, and a shared instance with the Log suffix is built by the static constructor and
 * can be replaced through Reinit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.IO;
using System.Data;
using System.Net.Sockets;

namespace ActivationLib.Objects
{
    class FileServerManager
    {
        /// <summary>
        /// Runs once, before the first use of any static member. The global timer is initialized
        /// before the shared Log instance is created.
        /// </summary>
        static FileServerManager() 
        {
            Service.GlobalTimer.Init();
            Reinit();
        }

        /// <summary>
        /// Returns whatever instance the last Reinit call stored. A reference taken before a later
        /// Reinit keeps pointing at the older instance.
        /// </summary>
        public static FileServerManager Log { get { return m_LogFS; } }


        /// <summary>
        /// Replaces the shared instance with a fresh one, so query ids and registered queries start
        /// over on the new object.
        /// </summary>
        public static void Reinit() 
        {
            m_LogFS = new FileServerManager("Log");
        }



        private static FileServerManager m_LogFS;


        /// <summary>
        /// Set only by the constructor; the shared instance gets "Log".
        /// </summary>
        string m_Suffix = "";



        /// <summary>
        /// Maps a query id to its pending QueryData while SendQuery waits. The table is wrapped
        /// with Hashtable.Synchronized because several threads can issue queries at once on the
        /// same instance.
        /// </summary>
        Hashtable m_RegisteredQueries = Hashtable.Synchronized(new Hashtable());


        /// <summary>
        /// Volatile so that readers on other threads see the latest value without locking.
        /// </summary>
        volatile bool m_IsReady;
        volatile bool m_IsConfigured;


        /// <summary>
        /// Advanced only through Interlocked.Increment, so concurrent callers get distinct ids. The
        /// first id is 1, and after int.MaxValue it wraps to int.MinValue.
        /// </summary>
        int m_QueryId;


        public FileServerManager(string suffix)
        {
            m_Suffix = suffix;
        }


        public bool IsReady { get { return m_IsReady; } }
        public bool IsConfigured { get { return m_IsConfigured; } }



        /// <summary>
        /// Returns the "hash" string from the reply, which callers pass to the _hash overloads of
        /// write and close. Returns "" when the reply is missing or flagged as an error, so an
        /// empty result means failure rather than a valid handle.
        /// </summary>
        public string FileCreate(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileCreateNew, param, null, ref query);

            if (!query.isEvented) return "";

            if (query.isError)
                return "";

            return (string)query.paramhash["hash"];


        }


        /// <summary>
        /// Same contract as FileCreate but sends FileOpenAppend. Returns the reply's "hash", or ""
        /// on a missing or failed reply.
        /// </summary>
        public string FileOpenAppend(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileOpenAppend, param, null, ref query);

            if (!query.isEvented) return "";

            if (query.isError)
                return "";

            return (string)query.paramhash["hash"];


        }

        /// <summary>
        /// Same contract as FileCreate with the FileOpenR code. Returns the reply's "hash", or ""
        /// on failure.
        /// </summary>
        public string FileOpenR(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileOpenR, param, null, ref query);

            if (!query.isEvented) return "";

            if (query.isError)
                return "";

            return (string)query.paramhash["hash"];


        }

        /// <summary>
        /// Same contract as FileCreate with the FileOpenRW code. Returns the reply's "hash", or ""
        /// on failure.
        /// </summary>
        public string FileOpenRW(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileOpenRW, param, null, ref query);

            if (!query.isEvented) return "";

            if (query.isError)
                return "";

            return (string)query.paramhash["hash"];


        }

        /// <summary>
        /// Sent as a command, so nothing is awaited and the caller gets no indication of whether
        /// the close succeeded.
        /// </summary>
        public void FileClose_hash(string hash)
        {
            Hashtable param = new Hashtable();
            param["hash"] = hash;

            SendCommand(EOperation.FileClose, param, null);

            return;
        }

        /// <summary>
        /// Identifies the file by path instead of by hash, using the same FileClose code;
        /// FileDownload closes this way.
        /// </summary>
        public void FileClose_path(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            SendCommand(EOperation.FileClose, param, null);

            return;
        }

        /// <summary>
        /// The bytes are appended after the JSON header in one frame. There is no reply, so write
        /// failures are not reported back.
        /// </summary>
        public void FileWrite_hash(string hash, byte[] bytes)
        {
            Hashtable param = new Hashtable();
            param["hash"] = hash;

            SendCommand(EOperation.FileWrite, param, bytes);
            
            return;
        }

        /// <summary>
        /// Path-addressed variant of FileWrite_hash, with the same framing and no reply.
        /// </summary>
        public void FileWrite_path(string path, byte[] bytes)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            SendCommand(EOperation.FileWrite, param, bytes);

            return;
        }


        /// <summary>
        /// Returns true only when a reply arrived without the error flag. The reply's parameters
        /// are not inspected.
        /// </summary>
        public bool FileDelete(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileDelete, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// Sends the source and target as path1 and path2. Returns true only when a non-error reply
        /// arrived.
        /// </summary>
        public bool FileRename(string path1, string path2) {

            Hashtable param = new Hashtable();
            param["path1"] = path1;
            param["path2"] = path2;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileRename, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// Same shape as FileRename but with the FileCopy code; the result depends only on the
        /// reply flags.
        /// </summary>
        public bool FileCopy(string path1, string path2)
        {
            Hashtable param = new Hashtable();
            param["path1"] = path1;
            param["path2"] = path2;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileCopy, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// The SeekOrigin is sent as its integer value (Begin 0, Current 1, End 2), and offset is a
        /// 32-bit int.
        /// </summary>
        public bool FileChangePos(string path, int offset, SeekOrigin seekorigin)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;
            param["offset"] = offset;
            param["seekorigin"] = (int)seekorigin;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileChangePos, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }


        /// <summary>
        /// Returns -1 on failure, so a real count of 0 can be told apart from an error.
        /// </summary>
        public int DirectoryGetFileCount(string path, string pattern)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;
            param["pattern"] = pattern;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryGetFileCount, param, null, ref query);

            if (!query.isEvented) return -1;

            if (query.isError)
                return -1;

            return (int)query.paramhash["totalfound"];
        }


        /// <summary>
        /// Same contract as DirectoryGetFileCount, with -1 meaning no reply or an error reply.
        /// </summary>
        public int DirectoryGetDirCount(string path, string pattern)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;
            param["pattern"] = pattern;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryGetDirCount, param, null, ref query);

            if (!query.isEvented) return -1;

            if (query.isError)
                return -1;

            return (int)query.paramhash["totalfound"];
        }



        /// <summary>
        /// Collects file names page by page and returns each as cleanpath plus a backslash plus the
        /// name. The registered table drops any name a later page repeats, while filelist keeps the
        /// order of first arrival. An error or missing reply ends the loop, and the names gathered
        /// so far are still returned.
        /// </summary>
        public string[] DirectoryGetFiles(string path, string pattern)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;
            param["pattern"] = pattern;

            Hashtable registered = new Hashtable();
            ArrayList filelist = new ArrayList();


            int totalfound = 0;
            int partfrom = 0;
            int partcount = 0;
            int nextfrom = 0;

            // Removes trailing backslashes so the join on the next lines yields a single
            // separator; for example, "D:\rec\" becomes "D:\rec".
            string cleanpath = path.TrimEnd('\\');

            do
            {
                param["partfrom"] = nextfrom;
                // Requests as many entries as the server will give from nextfrom onward; the
                // reply's partcount says how many it actually returned.
                param["partcount"] = int.MaxValue;

                QueryData query = new QueryData();

                SendQuery(EOperation.DirectoryGetFiles, param, null, ref query);

                if (!query.isEvented) break;

                if (query.isError)
                    break;

                totalfound = (int)query.paramhash["totalfound"];
                partcount = (int)query.paramhash["partcount"];
                partfrom = (int)query.paramhash["partfrom"];
                ArrayList files = query.paramhash["files"] as ArrayList;

                // The next page starts right after this one. For example, partfrom 0 with
                // partcount 100 makes the next request start at 100.
                nextfrom = partfrom + partcount;

                for (int i = 0; i < files.Count; i++)
                {
                    string filepath = string.Format("{0}\\{1}", cleanpath, (string)files[i]);

                    if (registered.Contains(filepath))
                        continue;
                    registered[filepath] = true;

                    filelist.Add(filepath);
                }


            } while (partcount > 0 && partcount < totalfound);

            string[] ret = new string[filelist.Count];
            filelist.CopyTo(ret, 0);
            return ret;
        }



        /// <summary>
        /// Mirrors DirectoryGetFiles but reads the "directories" list. Each returned path is
        /// cleanpath plus a backslash plus the name, duplicates are dropped and partial results are
        /// kept on error.
        /// </summary>
        public string[] DirectoryGetDirs(string path, string pattern)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;
            param["pattern"] = pattern;

            Hashtable registered = new Hashtable();
            ArrayList dirlist = new ArrayList();


            int totalfound = 0;
            int partfrom = 0;
            int partcount = 0;
            int nextfrom = 0;

            // Strips trailing backslashes so the joined paths have exactly one separator before
            // each directory name.
            string cleanpath = path.TrimEnd('\\');

            do
            {
                param["partfrom"] = nextfrom;
                param["partcount"] = int.MaxValue;

                QueryData query = new QueryData();

                SendQuery(EOperation.DirectoryGetDirs, param, null, ref query);

                if (!query.isEvented) break;

                if (query.isError)
                    break;

                totalfound = (int)query.paramhash["totalfound"];
                partcount = (int)query.paramhash["partcount"];
                partfrom = (int)query.paramhash["partfrom"];
                ArrayList directories = query.paramhash["directories"] as ArrayList;

                // Advances the paging cursor by the size of the page just received, the same way
                // DirectoryGetFiles does.
                nextfrom = partfrom + partcount;

                for (int i = 0; i < directories.Count; i++)
                {
                    string dirpath = string.Format("{0}\\{1}", cleanpath, (string)directories[i]);

                    if (registered.Contains(dirpath))
                        continue;
                    registered[dirpath] = true;

                    dirlist.Add(dirpath);
                }


            } while (partcount > 0 && partcount < totalfound);
            
            string[] ret = new string[dirlist.Count];
            dirlist.CopyTo(ret, 0);
            return ret;
        }

        

        /// <summary>
        /// Returns true only when a non-error reply arrived. No recursive flag is sent, so both
        /// Check_DirectoryDelete overloads issue this same request.
        /// </summary>
        public bool DirectoryDelete(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryDelete, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// Copies path1 to path2 on the server. The result comes only from the reply flags.
        /// </summary>
        public bool DirectoryCopy(string path1, string path2)
        {
            Hashtable param = new Hashtable();
            param["path1"] = path1;
            param["path2"] = path2;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryCopy, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// Renames path1 to path2 on the server. Returns false on a missing or error reply.
        /// </summary>
        public bool DirectoryRename(string path1, string path2)
        {
            Hashtable param = new Hashtable();
            param["path1"] = path1;
            param["path2"] = path2;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryRename, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }


        /// <summary>
        /// Success requires more than a non-error reply: the reply must also carry a "hash" key,
        /// otherwise the method returns false.
        /// </summary>
        public bool DirectoryCreate(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryCreate, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return query.paramhash.Contains("hash");
        }


        /// <summary>
        /// Returns false both when the directory is absent and when the query fails, so a caller
        /// cannot tell the two apart.
        /// </summary>
        public bool DirectoryCheckExists(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryCheckExists, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return (bool)query.paramhash["exists"];
        }

        /// <summary>
        /// The date format is sent to the server as dtformat and reused to parse the reply, so both
        /// sides must use exactly this pattern. The value is read from the "lwt" key, and
        /// DateTime.MinValue means no reply or an error.
        /// </summary>
        public DateTime DirectoryGetCreationTime(string path) {
            string format = "dd.MM.yyyy HH:mm:ss.fff";

            Hashtable param = new Hashtable();
            param["path"] = path;
            param["dtformat"] = format;

            QueryData query = new QueryData();

            SendQuery(EOperation.DirectoryGetCreationTime, param, null, ref query);

            if (!query.isEvented) return DateTime.MinValue;

            if (query.isError)
                return DateTime.MinValue;

            // ParseExact is given a null provider, so the current culture applies. It throws a
            // FormatException if the text does not match the format.
            return DateTime.ParseExact((string)query.paramhash["lwt"], format, null);
        }


        /// <summary>
        /// Returns -1 on failure. The reply's "size" value is unboxed as an int before being
        /// widened to long.
        /// </summary>
        public long FileGetSize(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileGetSize, param, null, ref query);

            if (!query.isEvented)
                return -1;

            if (query.isError)
                return -1;

            return (int)query.paramhash["size"];
        }


        /// <summary>
        /// A missing directory and a failed query both produce false.
        /// </summary>
        public bool FileCheckExists(string path)
        {
            Hashtable param = new Hashtable();
            param["path"] = path;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileCheckExists, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return (bool)query.paramhash["exists"];
        }


        /// <summary>
        /// Sends the same dtformat used for parsing and reads the "lwt" key. Returns
        /// DateTime.MinValue on a missing or error reply.
        /// </summary>
        public DateTime FileGetLWTime(string path)
        {
            string format = "dd.MM.yyyy HH:mm:ss.fff";

            Hashtable param = new Hashtable();
            param["path"] = path;
            param["dtformat"] = format;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileGetLWTime, param, null, ref query);

            if (!query.isEvented) return DateTime.MinValue;

            if (query.isError)
                return DateTime.MinValue;

            return DateTime.ParseExact((string)query.paramhash["lwt"], format, null);
        }

        /// <summary>
        /// Reads the same "lwt" reply key as FileGetLWTime and parses it with the same format.
        /// </summary>
        public DateTime FileGetCreationTime(string path)
        {
            string format = "dd.MM.yyyy HH:mm:ss.fff";

            Hashtable param = new Hashtable();
            param["path"] = path;
            param["dtformat"] = format;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileGetCreationTime, param, null, ref query);

            if (!query.isEvented) return DateTime.MinValue;

            if (query.isError)
                return DateTime.MinValue;

            return DateTime.ParseExact((string)query.paramhash["lwt"], format, null);
        }


        /// <summary>
        /// Reads up to length bytes starting at from, measured from the beginning of the file.
        /// Returns null when the reply is missing or an error.
        /// </summary>
        public byte[] FileGetData(string path, int from, int length) {

            Hashtable param = new Hashtable();
            param["path"] = path;
            param["offset"] = from;
            param["length"] = length;
            param["seekorigin"] = (int)SeekOrigin.Begin;

            QueryData query = new QueryData();

            SendQuery(EOperation.FileGetData, param, null, ref query);

            if (!query.isEvented)
                return null;

            if (query.isError)
                return null;

            // The byte count is capped three ways: by the requested length, by the length the
            // server reports, and by the bytes actually present after datastartidx. For example, a
            // request of 100, a reported 80 and 70 available bytes give a 70-byte array.
            int qlength = Math.Min(length, (int)query.paramhash["length"]);

            int len = Math.Min(qlength, query.content.Length - query.datastartidx);

            byte[] rfile = new byte[len];
            Array.Copy(query.content, query.datastartidx, rfile, 0, len);
        
            return rfile;
        }


        /// <summary>
        /// Copies a remote file to a local path in chunks of 32767 bytes. Every failure exit,
        /// including an early return or a caught exception, passes through finally, which closes
        /// the stream and deletes the local file unless success was set.
        /// </summary>
        public bool FileDownload(string remotepath, string localpath)
        {

            bool success = false;

            FileStream fsLocal = null;

            int qfrom = 0;
            int qlength = 0;
            

            try
            {
                Hashtable param = new Hashtable();
                param["path"] = remotepath;
                param["seekorigin"] = (int)SeekOrigin.Begin;

                int pos = 0;
                // Each request asks for at most 32767 bytes; pos moves forward by the bytes
                // actually written.
                int portion = 32767;

                do
                {
                    param["offset"] = pos;
                    param["length"] = portion;

                    QueryData query = new QueryData();

                    SendQuery(EOperation.FileGetData, param, null, ref query);

                    if (!query.isEvented)
                        return false;

                    if (query.isError)
                        return false;

                    qfrom = (int)query.paramhash["from"];
                    // The loop ends once a reply reports a length of 0. A file of 70000 bytes
                    // therefore takes replies of 32767, 32767 and 4466 bytes, then a final reply
                    // with length 0.
                    qlength = Math.Min(portion, (int)query.paramhash["length"]);

                    int len = Math.Min(qlength, query.content.Length-query.datastartidx);

                    // The next offset is computed from the server's reported start ("from") rather
                    // than from the local pos, so the reply decides where the following chunk
                    // begins.
                    pos = qfrom + len;


                    // The local directory and file are created only after the first reply
                    // succeeds. A failure on the first query therefore creates nothing locally,
                    // although finally still attempts the delete.
                    if (fsLocal == null)
                    {
                        string active = Path.GetDirectoryName(localpath);
                        
                        if (!Directory.Exists(active))
                        {
                            Directory.CreateDirectory(active);
                        }

                        // FileMode.Create truncates any existing file at localpath.
                        fsLocal = new FileStream(localpath, FileMode.Create, FileAccess.Write);
                    }
                    fsLocal.Write(query.content, query.datastartidx, len);
                    // The stream is flushed after every chunk, so bytes already received are on
                    // disk before the next query.
                    fsLocal.Flush();

                } while (qlength > 0);

                // success is set before the close command is sent. If sending the close throws,
                // the method returns false from catch, but the downloaded file is kept.
                success = true;
                // Reuses the path-based param table, so the close is addressed by path rather than
                // by a hash.
                SendCommand(EOperation.FileClose, param, null);

                return true;
            }
            catch (Exception e)
            {
                LogServer.Log.Write(e.ToString());
                return false;
            }
            finally 
            {
                if (fsLocal != null) fsLocal.Close();
                if (!success)
                {
                    try
                    {
                        // Deleting a local file that was never created does not throw, and any
                        // other error here is swallowed so it cannot replace the original outcome.
                        File.Delete(localpath);
                    }
                    catch { }
                }
            }
        }



        /// <summary>
        /// Creates the remote file, then streams the local file to it in chunks of at most 32767
        /// bytes. If anything fails after the remote file exists, finally asks the server to delete
        /// it.
        /// </summary>
        public bool FileUpload(string remotepath, string localpath)
        {
            if (!File.Exists(localpath)) return false;

            bool success = false;

            FileStream fsLocal = null;
            Hashtable param = null;



            try
            {
                param = new Hashtable();
                param["path"] = remotepath;

                QueryData query = new QueryData();

                SendQuery(EOperation.FileCreateNew, param, null, ref query);

                if (!query.isEvented)
                    return false;

                if (query.isError)
                    return false;

                // From here on, param is replaced by a table holding only this hash, which the
                // writes, the close and the cleanup delete all use.
                string quaryhash = (string)query.paramhash["hash"];

                param = new Hashtable();
                param["hash"] = quaryhash;
                fsLocal = new FileStream(localpath, FileMode.Open, FileAccess.Read);


                

                long locallength = fsLocal.Length;
                int from = 0;

                do
                {


                    // The chunk size is the smaller of 32767 and the bytes still left. A
                    // 70000-byte file goes out as 32767, 32767 and 4466 bytes. An empty file still
                    // sends one zero-length write, because the do-while body runs once before the
                    // check.
                    byte[] content = new byte[Math.Min(32767, locallength - from)];
                    int readbytes = fsLocal.Read(content, 0, content.Length);
                    from += readbytes;


                    // Each write is a command with no reply, so the loop cannot detect a rejected
                    // chunk.
                    SendCommand(EOperation.FileWrite, param, content);

                } while (from < locallength);

                success = true;
                SendCommand(EOperation.FileClose, param, null);

                return true;

            }
            catch (Exception e)
            {
                LogServer.Log.Write(e.ToString());
                return false;
            }
            finally
            {
                if (fsLocal != null) fsLocal.Close();
                // Contains("hash") holds only once the second param table exists, which is after
                // the remote file was created. So a failure before creation sends no delete.
                if (!success && param!=null && param.Contains("hash"))
                {
                    try
                    {
                        SendCommand(EOperation.FileDelete, param, null);
                    }
                    catch { }
                }
            }
        }




        /// <summary>
        /// Asks the server to build filedest from filesrc, limited to the range tstart to tstop.
        /// Both times are sent as text in the same format that is passed as dtformat.
        /// </summary>
        public bool LogObtain(string filesrc, string filedest, DateTime tstart, DateTime tstop)
        {
            string format = "dd.MM.yyyy HH:mm:ss.fff";

            Hashtable param = new Hashtable();
            param["path1"] = filesrc;
            param["path2"] = filedest;
            param["dtformat"] = format;
            param["tstart"] = tstart.ToString(format);
            param["tstop"] = tstop.ToString(format);



            QueryData query = new QueryData();

            SendQuery(EOperation.LogObtain, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            // The outcome comes from the reply's "result" flag, so a non-error reply can still
            // return false.
            return (bool)query.paramhash["result"];
        }


        /// <summary>
        /// The sources are copied into an ArrayList so they are serialized as a list under
        /// "sourcepaths". A null array makes AddRange throw ArgumentNullException before anything
        /// is sent.
        /// </summary>
        public bool RecordMix(string target, string[] sources, int mixmode, int mixcodec)
        {
            Hashtable param = new Hashtable();
            param["targetpath"] = target;

            ArrayList sourcelist = new ArrayList();
            sourcelist.AddRange(sources);
            param["sourcepaths"] = sourcelist;
            param["mixmode"] = mixmode;
            param["mixcodec"] = mixcodec;

            QueryData query = new QueryData();

            SendQuery(EOperation.RecordMix, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            return true;
        }

        /// <summary>
        /// Both out values are set to 0 first, so they hold defined values on every early return.
        /// </summary>
        public bool ComputeVoices(string[] sources, out int avms, out int bvms)
        {
            avms = 0;
            bvms = 0;
            Hashtable param = new Hashtable();

            ArrayList sourcelist = new ArrayList();
            sourcelist.AddRange(sources);
            param["sourcepaths"] = sourcelist;

            QueryData query = new QueryData();

            SendQuery(EOperation.ComputeVoices, param, null, ref query);

            if (!query.isEvented) return false;

            if (query.isError)
                return false;

            avms = Utils.IsNullInt(query.paramhash["avms"], 0);
            bvms = Utils.IsNullInt(query.paramhash["bvms"], 0);
            
            return true;
        }

        /// <summary>
        /// Holds the state of one pending query. SendQuery fills qid, operation and mre, and the
        /// reply fields are read by the public methods once the wait ends.
        /// </summary>
        private class QueryData
        {
            public QueryData()
            {
                // Records Environment.TickCount, the milliseconds since system start, as a uint so
                // its wraparound past int.MaxValue stays positive.
                tick = (uint)Environment.TickCount;
            }

            public int qid;
            public uint tick;
            public System.Threading.ManualResetEvent mre;
            public Hashtable paramhash;
            
            public volatile bool isDisposed;
            public volatile bool isEvented;
            public volatile bool isError;
            /// <summary>
            /// The raw reply bytes. Payload data begins at datastartidx, which is why FileGetData
            /// and FileDownload copy from that offset.
            /// </summary>
            public byte[] content;
            public int datastartidx;

            public string errorText = "";
            public string header = "";

            public EOperation operation;
        }



        /// <summary>
        /// These values are sent on the wire as a ushort at offset 24 of the frame, so every code
        /// must stay below 65536.
        /// </summary>
        public enum EOperation : int
        {
            None = 0,

            Init = 11,
            SetDirType = 12,

            FileCreateNew = 101,
            FileOpenAppend = 102,
            FileOpenRW = 103,
            FileOpenR = 104,
            FileClose = 105,

            FileWrite = 111,
            FileWriteAt = 112,

            FileDelete = 121,
            FileRename = 122,
            FileCopy   = 123,

            FileChangePos   = 131,

            FileCheckExists = 142,
            FileGetSize = 141,
            FileGetData = 143,
            FileGetLWTime = 144,
            FileGetCreationTime = 145,

            FileSetAttribs  = 151,
            FileGetAttribs  = 152,

            DirectoryCheckExists = 161,
            DirectoryGetFileCount = 162,
            DirectoryGetDirCount = 163,
            DirectoryGetFiles = 164,
            DirectoryGetDirs = 165,
            DirectoryDelete = 166,
            DirectoryRename = 167,
            DirectoryCopy = 168,
            DirectoryGetCreationTime = 169,
            DirectoryCreate = 170,

            RecordMix   = 201,
            ComputeVoices = 251,

            LogObtain   = 301,
        }


        /// <summary>
        /// Sends one request and blocks the calling thread for up to 30 seconds. The QueryData is
        /// registered by id for the duration of the wait, and finally always disposes the event and
        /// unregisters the id, even when Send throws.
        /// </summary>
        void SendQuery(EOperation operation, Hashtable header, byte[] data, ref QueryData query)
        {
            string strheader = ParserJSON.GetString(header);
            byte[] headerbytes = Encoding.UTF8.GetBytes(strheader);

            System.Threading.ManualResetEvent mre = Service.ResourceCounter.CreateEvent(false);


            // A fresh id is taken for each call, so a reply can be matched to exactly one
            // registered QueryData.
            int queryid = System.Threading.Interlocked.Increment(ref m_QueryId);

            try
            {
                if (query == null) query = new QueryData();

                query.qid = queryid;
                query.operation = operation;
                query.mre = mre;
                // The query is registered before Send, so it can already be found by id if a reply
                // arrives immediately.
                m_RegisteredQueries[queryid] = query;

                Send(queryid, (int)operation, headerbytes, data);

                // WaitOne returns false on timeout. The caller then learns the outcome only
                // through query.isEvented and query.isError.
                bool evented = query.mre.WaitOne(30000, false);
                
                query.isDisposed = true;

                // When the query is marked evented yet the wait reported a timeout, a 10 ms pause
                // runs before finally disposes the event.
                if (query.isEvented && !evented)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                // The event reference is cleared before disposal, and the id is removed last, so a
                // later lookup by this id finds nothing.
                query.mre = null;
                Service.ResourceCounter.DisposeEvent(ref mre);
                m_RegisteredQueries.Remove(queryid);
            }
        }


        /// <summary>
        /// Consumes a query id like SendQuery but registers nothing and does not wait, so no reply
        /// is ever matched to it.
        /// </summary>
        void SendCommand(EOperation operation, Hashtable header, byte[] data)
        {
            string strheader = ParserJSON.GetString(header);
            byte[] headerbytes = Encoding.UTF8.GetBytes(strheader);

            int queryid = System.Threading.Interlocked.Increment(ref m_QueryId);

            Send(queryid, (int)operation, headerbytes, data);
        }






        /// <summary>
        /// Builds one frame: a 40-byte prefix, then the UTF-8 JSON header, then the optional data.
        /// The prefix holds the marker and length at offset 0, the query id at 20, the operation at
        /// 24, the header offset value at 26 and two zero bytes at 28 and 29; all other prefix
        /// bytes stay zero.
        /// </summary>
        void Send(int queryid, int operation, byte[] headerbytes, byte[] data)
        {
            // For example, a 100-byte header with a 32767-byte chunk gives 40 + 100 + 32767 =
            // 32907 bytes, which takes the short-length branch.
            int len = 40 + headerbytes.Length;
            if (data != null) len += data.Length;
            byte[] buffer = new byte[len];



            // A total above 0xFFFF (65535) does not fit in a ushort. Those frames start with FF FE
            // and a 4-byte length at offsets 2 to 5; the others start with FF FF and a 2-byte
            // length at offsets 2 and 3.
            if (buffer.Length > 0xFFFF)
            {

                buffer[0] = 0xFF; buffer[1] = 0xFE;
                byte[] b1 = BitConverter.GetBytes(buffer.Length);
                Array.Copy(b1, 0, buffer, 2, b1.Length);
            }
            else
            {

                buffer[0] = 0xFF; buffer[1] = 0xFF;
                // BitConverter writes in the machine's byte order, and the same applies to the
                // query id, operation and offset fields below.
                byte[] b1 = BitConverter.GetBytes((ushort)buffer.Length);
                Array.Copy(b1, 0, buffer, 2, b1.Length);
            }


            byte[] bqueryid = BitConverter.GetBytes(queryid);
            Array.Copy(bqueryid, 0, buffer, 20, bqueryid.Length);

            byte[] ioperation = BitConverter.GetBytes((ushort)operation);
            Array.Copy(ioperation, 0, buffer, 24, ioperation.Length);

            // The value stored is 20 plus the header length, not the absolute offset 40 at which
            // the header is copied.
            byte[] ihoffset = BitConverter.GetBytes((ushort)(20+headerbytes.Length));
            Array.Copy(ihoffset, 0, buffer, 26, ihoffset.Length);

            buffer[28] = 0; //source kod
            buffer[29] = 0; //reserved

            Array.Copy(headerbytes, 0, buffer, 40, headerbytes.Length);

            if (data != null)
            {
                Array.Copy(data, 0, buffer, 40+headerbytes.Length, data.Length);
            }

        }













        /// <summary>
        /// Like every Check_ method, this uses the remote query when IsConfigured is set and local
        /// System.IO otherwise. The remote branch reports failures as sentinel values, while the
        /// local branch can throw.
        /// </summary>
        public bool Check_FileExists(string path)
        {
            if (this.IsConfigured)
            {
                return FileCheckExists(path);
            }
            return File.Exists(path);
        }

        /// <summary>
        /// The remote branch returns -1 on failure; the local branch's result comes from
        /// FileOperator.GetFileSize.
        /// </summary>
        public long Check_FileGetSize(string path)
        {
            if (m_IsConfigured)
            {
                return FileGetSize(path);
            }
            return Objects.FileOperator.GetFileSize(path);
        }



        /// <summary>
        /// The remote branch returns DateTime.MinValue on failure, while File.GetLastWriteTime
        /// handles a missing file by its own rules.
        /// </summary>
        public DateTime Check_FileGetLastWriteTime(string path)
        {
            if (m_IsConfigured)
            {
                return this.FileGetLWTime(path);
            }
            return File.GetLastWriteTime(path);
        }


        public DateTime Check_FileGetCreationTime(string path)
        {
            if (m_IsConfigured)
            {
                return this.FileGetCreationTime(path);
            }
            return File.GetCreationTime(path);
        }



        /// <summary>
        /// The local branch always returns true once File.Delete completes, because errors surface
        /// as exceptions instead of false.
        /// </summary>
        public bool Check_FileDelete(string path)
        {
            if (m_IsConfigured)
            {
                return this.FileDelete(path);
            }
            File.Delete(path);
            return true;
        }



        /// <summary>
        /// Remote moves are sent as FileRename. Locally, File.Move throws if the destination
        /// already exists.
        /// </summary>
        public bool Check_FileMove(string source, string destination)
        {
            if (m_IsConfigured)
            {
                return this.FileRename(source, destination);
            }
            File.Move(source, destination);
            return true;
        }



        /// <summary>
        /// Remote failures give DateTime.MinValue; the local call relies on
        /// Directory.GetCreationTime.
        /// </summary>
        public DateTime Check_DirectoryGetCreationTime(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryGetCreationTime(path);
            }
            return Directory.GetCreationTime(path);
        }


        public bool Check_DirectoryExists(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryCheckExists(path);
            }
            return Directory.Exists(path);
        }


        /// <summary>
        /// The local branch returns true whenever Directory.CreateDirectory returns. The remote
        /// branch also requires the reply to carry a "hash" key.
        /// </summary>
        public bool Check_DirectoryCreate(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryCreate(path);
            }
            DirectoryInfo di = Directory.CreateDirectory(path);
            return (di != null);
        }



        /// <summary>
        /// Locally, Directory.Delete without the recursive flag throws if the directory is not
        /// empty.
        /// </summary>
        public bool Check_DirectoryDelete(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryDelete(path);
            }
             Directory.Delete(path);
             return true;
        }

        /// <summary>
        /// The recursive flag is passed only to the local Directory.Delete; the remote branch sends
        /// the same request as the single-argument overload.
        /// </summary>
        public bool Check_DirectoryDelete(string path, bool recursive)
        {
            if (m_IsConfigured)
            {
                return DirectoryDelete(path);
            }
            Directory.Delete(path, recursive);
            return true;
        }


        /// <summary>
        /// Remote results are full paths built from the given path, whereas Directory.GetFiles
        /// returns paths in whatever form the given path was written.
        /// </summary>
        public string[] Check_DirectoryGetFiles(string path, string pattern)
        {
            if (m_IsConfigured)
            {
                return DirectoryGetFiles(path, pattern);
            }
            return Directory.GetFiles(path, pattern);
        }


        /// <summary>
        /// Sends an empty pattern remotely, while the local call lists all files with no pattern
        /// argument.
        /// </summary>
        public string[] Check_DirectoryGetFiles(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryGetFiles(path, "");
            }
            return Directory.GetFiles(path);
        }



        /// <summary>
        /// Remote results are joined from the trimmed path and the returned names, matching the
        /// shape of DirectoryGetFiles.
        /// </summary>
        public string[] Check_DirectoryGetDirectories(string path, string pattern)
        {
            if (m_IsConfigured)
            {
                return DirectoryGetDirs(path, pattern);
            }
            return Directory.GetDirectories(path, pattern);
        }


        /// <summary>
        /// Sends an empty pattern in the remote branch; the local branch calls
        /// Directory.GetDirectories without a pattern.
        /// </summary>
        public string[] Check_DirectoryGetDirectories(string path)
        {
            if (m_IsConfigured)
            {
                return DirectoryGetDirs(path, "");
            }
            return Directory.GetDirectories(path);
        }




        /// <summary>
        /// In remote mode, downloads the file into a unique temporary folder, parses the local
        /// copy, then removes the copy and the folder. Exceptions are logged and null is returned.
        /// </summary>
        public CFileData Check_GetFileFromPath(string path)
        {
            if (m_IsConfigured)
            {
                CFileData ret = null;
                try
                {
                    // A new Guid per call keeps concurrent downloads of files with the same name
                    // from sharing a folder.
                    string tmpdir = Path.Combine(LanvariaApp.TempDirectory, string.Format("RecFiles\\{0}",Guid.NewGuid().ToString()));
                    string copypath = Path.Combine(tmpdir, Path.GetFileName(path));
                    Directory.CreateDirectory(tmpdir);

                    // The bool result of the download is not checked, so a failed download shows
                    // up only through what FileOperator.GetFileFromPath does with the missing
                    // file.
                    FileDownload(path, copypath);
                    
                    ret = FileOperator.GetFileFromPath(copypath);
                    File.Delete(copypath);
                    FileOperator.DirectoryDelete(tmpdir);
                }
                catch (Exception e) 
                {
                    LogServer.Log.Write(e.ToString());
                }
                return ret;
            }
            else 
            {
                return Objects.FileOperator.GetFileFromPath(path);
            }
        }



        /// <summary>
        /// Like Check_GetFileFromPath, but the temporary folder is kept and handed to the result
        /// through DirectoryForDelete, so removing it becomes the result's job. In local mode the
        /// file is opened in place with false and 0.
        /// </summary>
        public CFileDataStore Check_GetFileFromPath_PartialTemp(string path)
        {
            if (m_IsConfigured)
            {
                CFileDataStore ret = null;
                try
                {
                    string tmpdir = Path.Combine(LanvariaApp.TempDirectory, string.Format("RecFiles\\{0}", Guid.NewGuid().ToString()));
                    string copypath = Path.Combine(tmpdir, Path.GetFileName(path));
                    Directory.CreateDirectory(tmpdir);

                    FileDownload(path, copypath);

                    ret = FileOperator.GetFileFromPath_PartialTemp_Server(copypath, true, 600000u);
                    ret.DirectoryForDelete = tmpdir;
                }
                catch (Exception e)
                {
                    LogServer.Log.Write(e.ToString());
                }
                return ret;
            }
            else
            {
                return Objects.FileOperator.GetFileFromPath_PartialTemp_Server(path, false, 0);
            }
        }



        /// <summary>
        /// In remote mode the server builds filedest, the file is downloaded to the same path
        /// locally, and finally always sends a delete for the remote filedest. That delete also
        /// runs when LogObtain returns false. The returned value is the download result.
        /// </summary>
        public bool Check_LogObtain(string filesrc, string filedest, DateTime tstart, DateTime tstop)
        {
            if (m_IsConfigured)
            {
                bool result = false;
                try
                {
                    result = this.LogObtain(filesrc, filedest, tstart, tstop);
                    if (!result) return false;

                    result = this.FileDownload(filedest, filedest);
                }
                finally
                {
                    FileDelete(filedest);
                }
                return result;
            }
            else
            {
                // Without remote configuration the log is produced locally by LogObtainer.Obtain
                // with the same arguments.
                return LogObtainer.Obtain(filesrc, filedest, tstart, tstop);
            }
        }
    }
}
