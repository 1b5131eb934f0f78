/*
 * Serves file and directory requests that arrive as binary packets: each is parsed into a
 * QueryData, usually queued by the GetMD5 digest of its mapped path, handled by an operation
 * method and answered with a framed reply. Roots registered with SetDir rewrite client paths onto
 * real storage; other paths go to a hashed UnknownPath tree under the base directory. Open streams
 * and known paths sit in shared synchronized tables keyed by that digest, so a file can be named
 * by hash. A timer closes idle handles and drops stale paths, optionally mirrored to a database.
 * SetTcpManager must be called before the first reply.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text ;
using System.Configuration;
using System.Security.Cryptography;
using System.Globalization;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace lanvaria.FileService
{
    /// <summary>
    /// All state is static and shared by every handler thread; the synchronized Hashtables guard
    /// single operations, while per-file ordering comes from the queue routing in IncomingMessage.
    /// </summary>
    public class FileServer
    {
        static Tcp.TcpConnection m_TCP = null;      
        /// <summary>
        /// Root of the store; after the static constructor it always ends with a backslash, and
        /// SetDir subdirectories and the UnknownPath tree are placed under it.
        /// </summary>
        static string m_BaseDir="";
        /// <summary>
        /// Set from UseDatabase=1; when on, the DB_ helpers mirror m_PathsByHash to the database,
        /// otherwise they return at once.
        /// </summary>
        static bool m_UseDatabase = false;
        /// <summary>
        /// Serves only as the key object passed to the global timer registration.
        /// </summary>
        static object m_ClearTimerObj = new object();
        static bool m_LogQueries = false;
        static bool m_LogDebug = false;
        static bool m_LogUnknownPath = false;
        /// <summary>
        /// Number of hash-routed queues, read from HandlerThreadCount with a default of 10; a value
        /// of 1 or less makes IncomingMessage run each query on the receiving thread.
        /// </summary>
        static int m_HandlerThreadCount = 10;
        /// <summary>
        /// Holds m_HandlerThreadCount + 2 queues: indexes 0..count-1 take hash-routed queries
        /// (count-1 also takes Init and SetDir), and index count takes queries with neither path
        /// nor hash.
        /// </summary>
        static Service.ThreadedQueue[] m_HandlerThreads = null;
        /// <summary>
        /// Set by SetTcpManager; Send writes every reply through it, so it must be set before the
        /// first query is handled.
        /// </summary>
        static Net.FileServerTCP m_Manager = null;

        /// <summary>
        /// Hash to FilePath holding the lower-cased mapped path. Entries outlive handle closure,
        /// let later requests name a file by hash alone, and are dropped by File_Close, Init with
        /// clear, or a day without access in Timer_Tick.
        /// </summary>
        static Hashtable m_PathsByHash = Hashtable.Synchronized(new Hashtable());  
        /// <summary>
        /// Hash to open FileHandle, so there is at most one stream per file. Handles are closed on
        /// a mode change, explicit close, delete, rename, copy or mix of the file, or inactivity.
        /// </summary>
        static Hashtable m_HandlesByHash = Hashtable.Synchronized(new Hashtable());            
        /// <summary>
        /// Client root (lower-cased, no trailing backslash) to SubPathCategory; filled by
        /// Oper_SetDir and scanned by UpdatePath to map client paths.
        /// </summary>
        static Hashtable m_Dirs = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// TickCount of the last forced memory cleanup; starts at 0 and Timer_Tick compares against
        /// it with unsigned subtraction.
        /// </summary>
        static uint m_GCTick = 0;

        /// <summary>
        /// Runs once before first use of the class: sizes the queues, resolves the base directory,
        /// reads the log and database switches, calls HALServerSvc.StartService, loads saved paths
        /// and starts the cleanup timer. The timer is registered only after the path table has been
        /// loaded.
        /// </summary>
        static FileServer()
        {
            m_TCP = new Tcp.TcpConnection();           
            try
            {
                // A missing, empty or unparsable setting keeps the default of 10, because the
                // empty catch swallows the parse exception.
                string strHandlerThreadCount = Classes.AppConfiguration.AppSettings["HandlerThreadCount"];
                if (strHandlerThreadCount != null && strHandlerThreadCount != "")
                {
                    FileServer.m_HandlerThreadCount = int.Parse(strHandlerThreadCount);
                }
            }
            catch { }

            m_HandlerThreads = new Service.ThreadedQueue[m_HandlerThreadCount + 2];
            // Every queue calls the same OnHandlerThreadFunc with the QueryData registered to it,
            // and each queue is given its index through SetLogInfo.
            MethodInvokerObject handlerInvoker = new MethodInvokerObject(OnHandlerThreadFunc);
            for (int i = 0; i < m_HandlerThreadCount + 2; i++)
            {
                m_HandlerThreads[i] = new Service.ThreadedQueue(handlerInvoker);
                m_HandlerThreads[i].SetLogInfo("FileServer", i.ToString(), false);
            }
                
            // BaseDir is read through ConfigurationSettings, while the other switches come from
            // Classes.AppConfiguration; an empty value means a Whare folder next to the executing
            // assembly.
            m_BaseDir = ConfigurationSettings.AppSettings["BaseDir"];            
            try
            {
                if (m_BaseDir == null || m_BaseDir == "")
                {
                    m_BaseDir  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    m_BaseDir = Path.Combine(m_BaseDir, "Whare");                    
                }
                // If the directory cannot be created the error is logged and the process's current
                // directory is used instead.
                Directory.CreateDirectory(m_BaseDir);                             
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                m_BaseDir = Directory.GetCurrentDirectory();
            }
            // The trailing backslash makes m_BaseDir a directory prefix; Oper_SetDir trims it
            // again before storing a base path.
            if (!m_BaseDir.EndsWith("\\"))
            {
                m_BaseDir += "\\";
            }

            // Each switch is on only when its setting is exactly "1".
            m_LogQueries = Classes.AppConfiguration.AppSettings["LogQueries"] == "1";
            m_LogDebug = Classes.AppConfiguration.AppSettings["LogDebug"] == "1";
            m_UseDatabase = Classes.AppConfiguration.AppSettings["UseDatabase"] == "1";
            m_LogUnknownPath = Classes.AppConfiguration.AppSettings["LogUnknownPath"] == "1";

            lanvaria.HAL.HALServerSvc.StartService("", "");
            
            if (m_UseDatabase)
            {
                // Procedures are created before DB_LoadPaths reads the saved hash-to-path pairs
                // into m_PathsByHash, so hashes handed out before a restart still resolve.
                DBProvider.DB.CreateProcedures();
            }
            DB_LoadPaths();

            MethodInvokerSimple tickInvoker = new MethodInvokerSimple(Timer_Tick);
            // Timer_Tick is registered under m_ClearTimerObj with 10000 as the timer argument; it
            // closes idle handles and forgets old paths.
            lanvaria.Service.GlobalTimer.StartTimer(m_ClearTimerObj, 10000, tickInvoker, false);

            // Replies are serialized compactly, without indentation or Unicode escaping, which
            // keeps reply headers short.
            Objects.ParserJSON.UseIndents = false;
            Objects.ParserJSON.UseUnicodeEscape = false;
        }

        public static void SetTcpManager(Net.FileServerTCP manager)
        {
            m_Manager = manager;
        }

        /// <summary>
        /// Entry point for each received packet: parses it, answers parse failures asynchronously,
        /// then queues the query. Routing uses the same digest of the lower-cased mapped path that
        /// the handlers use as handle key, so requests whose first path or hash names the same file
        /// go to one queue and run in arrival order. Example: hash "a1b2..." gives 0xa1b2 = 41394,
        /// and 41394 % 10 = 4 with the default count.
        /// </summary>
        public static void IncomingMessage(Tcp.FileServer.CFileServerConnection conn, byte[] content)
        {            
            try
            {               
                QueryData query = ParseContent(content);
                // The connection is attached before any error reply, since Send addresses the
                // reply through query.conn.
                query.conn = conn;
                if (!query.isSuccessfullyParsed)
                {                  
                    SendErrorAsync(query, "Parse error: " + query.parseErrorText);                    
                    return;
                }
                if (m_HandlerThreadCount > 1)
                {
                    int threadnum = 0;
                    string path = query.paramhash["path"] as string;
                    string hash = query.paramhash["hash"] as string;
                    // Two-file operations (rename, copy, log obtain) carry path1/hash1 and are
                    // routed by their first file only.
                    if (path == null && hash == null)
                    {
                        path = query.paramhash["path1"] as string;
                        hash = query.paramhash["hash1"] as string;
                    }
                    if (hash != null && hash != "")
                    {
                        // Only the first four hex digits are used; a hash shorter than four
                        // characters or with non-hex digits throws, and the catch below logs it
                        // without replying.
                        threadnum = int.Parse(hash.Substring(0, 4), NumberStyles.HexNumber) % m_HandlerThreadCount;
                    }
                    else if (path != null && path != "")
                    {
                        SubPathCategory cat = null;
                        // UpdatePath runs again inside the handler; while m_Dirs is unchanged both
                        // calls map the path the same way, so a path and its hash reach the same
                        // queue.
                        path = UpdatePath(query, path, out cat);
                        hash = GetMD5(path.ToLower());
                        threadnum = int.Parse(hash.Substring(0, 4), NumberStyles.HexNumber) % m_HandlerThreadCount;
                    }
                    else if (query.operation == EOperation.Init || query.operation == EOperation.SetDirType)
                    {
                        // Init and SetDir share the last hash-routed queue, so they run in order
                        // with each other and with file queries that hash to that index.
                        threadnum = m_HandlerThreadCount - 1;
                    }
                    else
                    {
                        // Queries carrying neither a path nor a hash go to the extra queue at
                        // index m_HandlerThreadCount.
                        threadnum = m_HandlerThreadCount;
                    }
                    m_HandlerThreads[threadnum].RegisterMessage(query);                    
                }
                else
                {
                    // With one handler thread or fewer, the query runs synchronously on the
                    // caller's thread.
                    OnHandlerThreadFunc(query);
                }                
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
            }
        }

        /// <summary>
        /// Runs on a queue thread: optional request log, then dispatch on the operation code. A
        /// code not listed matches no case and gets no reply. Any exception a handler lets escape
        /// becomes an error reply; if sending that fails too, it is only logged.
        /// </summary>
        static void OnHandlerThreadFunc(object param)
        {   
            QueryData query = param as QueryData;

            if (m_LogQueries)
            {
                LogServer.TcpLog.Write(string.Format("---> ({0}) {1} len={2}. {3}", query.qid, query.operation, query.content.Length, query.header));
            }

            try
            {
                switch (query.operation)
                {
                    case EOperation.Init:
                        Oper_Init(query);
                        break;

                    case EOperation.SetDirType:
                        Oper_SetDir(query);
                        break;

                    case EOperation.FileCreateNew:
                        File_CreateNew(query);
                        break;

                    case EOperation.FileOpenAppend:
                        File_OpenAppend(query);
                        break;

                    case EOperation.FileOpenRW:
                        File_OpenRW(query);
                        break;

                    case EOperation.FileOpenR:
                        File_OpenR(query);
                        break;

                    case EOperation.FileClose:
                        File_Close(query);
                        break;

                    case EOperation.FileWrite:
                        File_Write(query);
                        break;

                    case EOperation.FileWriteAt:
                        File_WriteAt(query);
                        break;

                    case EOperation.FileDelete:
                        File_Delete(query);
                        break;

                    case EOperation.FileRename:
                        File_Rename(query);
                        break;

                    case EOperation.FileCopy:
                        File_Copy(query);
                        break;

                    case EOperation.FileChangePos:
                        File_ChangePos(query);
                        break;

                    case EOperation.FileCheckExists:
                        File_CheckExists(query);
                        break;

                    case EOperation.FileGetSize:
                        File_GetSize(query);
                        break;

                    case EOperation.FileGetData:
                        File_GetData(query);
                        break;

                    case EOperation.FileGetLWTime:
                        File_GetLWTime(query);
                        break;

                    case EOperation.FileGetCreationTime:
                        File_GetCreationTime(query);
                        break;

                    case EOperation.DirectoryCheckExists:
                        Directory_CheckExists(query);
                        break;

                    case EOperation.DirectoryGetFileCount:
                        Directory_GetFileCount(query);
                        break;

                    case EOperation.DirectoryGetDirCount:
                        Directory_GetDirCount(query);
                        break;

                    case EOperation.DirectoryGetFiles:
                        Directory_GetFiles(query);
                        break;

                    case EOperation.DirectoryGetDirs:
                        Directory_GetDirs(query);
                        break;

                    case EOperation.DirectoryCreate:
                        Directory_Create(query);
                        break;

                    case EOperation.DirectoryDelete:
                        Directory_Delete(query);
                        break;

                    case EOperation.DirectoryRename:
                        Directory_Rename(query);
                        break;

                    case EOperation.DirectoryCopy:
                        Directory_Copy(query);
                        break;

                    case EOperation.DirectoryGetCreationTime:
                        Directory_GetCreationTime(query);
                        break;

                    case EOperation.FileSetAttribs:
                        File_SetAttribs(query);
                        break;

                    case EOperation.FileGetAttribs:
                        File_GetAttribs(query);
                        break;

                    case EOperation.RecordMix:
                        Record_Mix(query);
                        break;

                    case EOperation.LogObtain:
                        Log_Obtain(query);
                        break;
                }
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                if (m_LogQueries)
                {
                    LogServer.TcpLog.Write(string.Format("<-X- ({0}) {1}. Exception", query.qid, query.operation));
                }
                try
                {
                    SendError(query, "Error processing query. " + E.Message);
                }
                catch (Exception E2)
                {
                    LogServer.Log.Write(E2.ToString());
                }
            }
        }

        /// <summary>
        /// Digest string used as handle and path key and for queue routing; callers pass the
        /// lower-cased mapped path so case variants share one key.
        /// </summary>
        static string GetMD5(string val)
        {
            return Lanvaria.Common.Crypto.MD5Calculator.GetMD5_ANSI(val);
        }

        /// <summary>
        /// Request layout (BitConverter, machine byte order): bytes 0-3 query id, 4-5 operation,
        /// 6-7 offset where the payload begins, byte 9 packet mode (1 = RAW, anything else JSON),
        /// and the UTF-8 header from byte 20 up to that offset. Example: offset 52 gives a 32-byte
        /// header at 20..51 and payload from 52. On any exception the query comes back with
        /// isSuccessfullyParsed still false.
        /// </summary>
        static QueryData ParseContent(byte[] content)
        {
            QueryData query = new QueryData();
            try
            {
                // Receive tick stamped on every handle and path this query touches; Timer_Tick
                // measures idleness from it.
                query.rcvTick = (uint)Environment.TickCount;
                query.qid = BitConverter.ToUInt32(content, 0); ;
                short operation = BitConverter.ToInt16(content, 4);
                query.operation = (EOperation)operation;
                query.datastartidx = BitConverter.ToUInt16(content, 6);
                // Clamped to the buffer length so the header read stays inside the packet; an
                // offset below 20 makes the header length negative and throws into the catch.
                if (query.datastartidx > content.Length) query.datastartidx = content.Length;
                query.packetmode = ((content[9] == 1) ? EPacketMode.RAW : EPacketMode.JSON); 
                query.header = Encoding.UTF8.GetString(content, 20, query.datastartidx - 20);
                query.content = content;
                switch (query.packetmode)
                {                    
                    case EPacketMode.JSON:
                        object parsedObject = Objects.ParserJSON.Parse(query.header);
                        // The header must be a JSON object; arrays or scalars fail the cast and
                        // are rejected.
                        query.paramhash = parsedObject as Hashtable;
                        if (query.paramhash == null)
                        {
                            query.parseErrorText = "JSON header format error";
                            return query;
                        }
                        break;

                    // RAW mode carries no JSON: the header is the bare hash or path, and only the
                    // file-level operations below are accepted.
                    case EPacketMode.RAW:
                        switch (query.operation)
                        {
                            case EOperation.FileChangePos:
                                query.paramhash = new Hashtable();
                                query.paramhash["hash"] = Encoding.UTF8.GetString(content, 20, query.datastartidx - 20);
                                // For RAW seeks and positioned writes, a 4-byte origin and a
                                // 4-byte offset follow the header and the payload start moves past
                                // them. Example: offset 52 puts origin at 52..55, offset at 56..59
                                // and payload from 60.
                                query.paramhash["seekorigin"] = BitConverter.ToInt32(content, query.datastartidx);
                                query.paramhash["offset"] = BitConverter.ToInt32(content, query.datastartidx + 4);
                                query.datastartidx += 8;
                                break;

                            case EOperation.FileClose:
                                query.paramhash = new Hashtable();
                                query.paramhash["hash"] = query.header;
                                break;

                            case EOperation.FileWrite:
                                query.paramhash = new Hashtable();
                                query.paramhash["hash"] = query.header;
                                break;

                            case EOperation.FileWriteAt:
                                query.paramhash = new Hashtable();
                                query.paramhash["hash"] = Encoding.UTF8.GetString(content, 20, query.datastartidx - 20);
                                query.paramhash["seekorigin"] = BitConverter.ToInt32(content, query.datastartidx);
                                query.paramhash["offset"] = BitConverter.ToInt32(content, query.datastartidx + 4);
                                query.datastartidx += 8;
                                break;

                            case EOperation.FileCreateNew:
                            case EOperation.FileOpenAppend:
                            case EOperation.FileOpenRW:
                            case EOperation.FileOpenR:
                                query.paramhash = new Hashtable();
                                query.paramhash["path"] = query.header;
                                break;

                            default:
                                // Any other operation in RAW mode is rejected with a parse error.
                                query.parseErrorText = "Operation not allowed in raw mode";
                                return query;
                        }
                        break;
                }
                query.isSuccessfullyParsed = true;
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                return query;
            }
            return query;
        }

        /// <summary>
        /// Optional parameter lookup: returns def when the key is missing or its runtime type
        /// differs from def's, for example a string "5" where int 0 is the default; with a null
        /// default any value passes.
        /// </summary>
        static object GetFromHash(QueryData query, string key,  object def)
        {
            object obj = query.paramhash[key];
            if (obj == null)
                return def;
            if (def == null)
                return obj;
            if (obj.GetType() == def.GetType())
                return obj;
            return def;
        }

        /// <summary>
        /// Required parameter lookup: a missing or wrongly typed value sends an error reply at once
        /// and sets isErrorParamDetected. Callers read several parameters and then check the flag
        /// once, so each failing lookup sends its own reply.
        /// </summary>
        static object GetFromHashE(QueryData query, string key, object def)
        {
            object obj = query.paramhash[key];  
            if (obj == null)
            {
                query.isErrorParamDetected = true;
                SendError(query, string.Format("Parameter '{0}' not found", key));
                return def;
            }            
            if (def == null)
                return obj;
            if (obj.GetType() != def.GetType())
            { 
                query.isErrorParamDetected = true;
                SendError(query, string.Format("Parameter '{0}' type is invalid. Expected {1}, found {2}", key, def.GetType().Name, obj.GetType().Name));
                return def;
            }
            return obj;
        }

        /// <summary>
        /// Resolves a file reference: a non-empty hash takes priority and must already be in
        /// m_PathsByHash; otherwise the path is mapped by UpdatePath and hashed. Returns false
        /// after sending an error, so callers just return. Example: an unknown hash fails with "not
        /// found in path hash" even if a path is also given.
        /// </summary>
        static bool GetPathAndHash(QueryData query, string pathkey, string hashkey, out string pathval, out string hashval)
        {           
            hashval = (string)GetFromHash(query, hashkey, "");
            pathval = (string)GetFromHash(query, pathkey, "");
            if (hashval != "")
            {
                FilePath fp = m_PathsByHash[hashval] as FilePath;
                if (fp != null)
                {
                    // Paths from the table are the lower-cased form stored by CreateHandle;
                    // refreshing lastAccess keeps Timer_Tick from dropping the entry.
                    pathval = fp.path;
                    fp.lastAccess = query.rcvTick;
                }
                else
                {
                    query.isErrorParamDetected = true;
                    SendError(query, string.Format("File hashcode '{0}' not found in path hash", hashval));
                    return false;
                }
            }
            else if (pathval != "")
            {
                SubPathCategory cat = null;
                pathval = UpdatePath(query, pathval, out cat);
                hashval = GetMD5(pathval.ToLower());
            }
            else
            {
                query.isErrorParamDetected = true;
                SendError(query, string.Format("Path parameters empty or were not set ('{0}', '{1}')", hashkey, pathkey));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a client path to a real one. The first registered root, in Hashtable order rather
        /// than longest first, that equals the path or prefixes it at a backslash wins, and the
        /// rest is joined onto that root's BasePath. Example: root "c:\rec" with BasePath
        /// "d:\store\rec" maps "C:\Rec\a\b.wav" to "d:\store\rec\a\b.wav". cat is non-null only
        /// when such a mapping is returned.
        /// </summary>
        static string UpdatePath(QueryData query, string path, out SubPathCategory cat)
        {
            string relpath = path.ToLower();         
            IDictionaryEnumerator en = m_Dirs.GetEnumerator();
            while (en.MoveNext())
            {
                string dirroot = (string)en.Key;
                // Matching at a backslash keeps root "c:\rec" from claiming "c:\records\x".
                if (relpath == dirroot || relpath.StartsWith(dirroot + "\\"))
                {
                    cat = en.Value as SubPathCategory;
                    cat.LastAccessTick = query.rcvTick;
                    string newroot = cat.BasePath;
                    // The prefix is cut from the original string, so the remainder keeps the
                    // caller's casing.
                    string subpath = path.Remove(0, dirroot.Length);
                    string mapped = Path.Combine(newroot, subpath.TrimStart('\\'));
                    // A remainder whose ".." segments climb out of BasePath is not mapped; the
                    // loop stops and the path falls through to the UnknownPath tree.
                    if (IsInsideDir(newroot, mapped))
                    {
                        return mapped;
                    }
                    break;
                }
            }
            cat = null;

            string dirmd5 = GetMD5(relpath);            
            // Unregistered paths go under BaseDir\UnknownPath, spread by the digest of the
            // lower-cased client path: three two-character levels, then the rest of the digest,
            // then the original file name. The same client path always lands on the same file.
            string fspath = Path.Combine(m_BaseDir, String.Format("UnknownPath\\{0}\\{1}\\{2}\\{3}\\{4}", dirmd5.Substring(0, 2), dirmd5.Substring(2, 2), dirmd5.Substring(4, 2), dirmd5.Remove(0, 6), Path.GetFileName(path)));
            // Optional diagnostic: writes, per digest, a text file naming the client path, the
            // chosen path and every registered root; FileMode.Create overwrites it each time, and
            // any failure is ignored.
            if (m_LogUnknownPath)
            {
                try
                {
                    StringBuilder logstring = new StringBuilder();
                    logstring.Append(string.Format("DateTime: {0}\r\n", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff")));
                    logstring.Append(string.Format("Base path: '{0}'\r\n", path));
                    logstring.Append(string.Format("FS path: '{0}'\r\n", fspath));
                    logstring.Append("\r\n");
                    logstring.Append(string.Format("Registered paths ({0}):\r\n", m_Dirs.Count));
                    // Reset reuses the enumerator from the matching loop to list all roots.
                    en.Reset();
                    while (en.MoveNext())
                    {
                        string dirroot = (string)en.Key;
                        logstring.Append(dirroot);
                        logstring.Append("\r\n");
                    }

                    FileStream fs = null;
                    try
                    {
                        string dir = Path.Combine(m_BaseDir, "UnknownPath\\_LogUnknown");
                        string file = Path.Combine(dir, String.Format("{0}\\{1}\\{2}\\{3}.txt", dirmd5.Substring(0, 2), dirmd5.Substring(2, 2), dirmd5.Substring(4, 2), dirmd5.Remove(0, 6)));                 
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        fs = new FileStream(file, FileMode.Create, FileAccess.Write);
                        byte[] content = Encoding.Default.GetBytes(logstring.ToString());
                        fs.Write(content, 0, content.Length);
                        fs.Flush();
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
                catch
                { }
            }
            return fspath;
        }

        /// <summary>
        /// Both sides are made absolute and given exactly one trailing separator, so ".." segments
        /// are resolved and "d:\store\rec2" is not taken as inside "d:\store\rec". The comparison
        /// ignores case, and any path error counts as outside.
        /// </summary>
        static bool IsInsideDir(string baseDir, string path)
        {
            try
            {
                char sep = Path.DirectorySeparatorChar;
                string root = Path.GetFullPath(baseDir.Replace('\\', sep)).TrimEnd(sep) + sep;
                string full = Path.GetFullPath(path.Replace('\\', sep)).TrimEnd(sep) + sep;
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Closes and forgets the open stream for a hash, if any; the path entry stays. The handle
        /// is locked while it is closed and removed.
        /// </summary>
        static void CloseHandle(string hash)
        {
            FileHandle hnd = m_HandlesByHash[hash] as FileHandle;
            if (hnd != null)
            {
                lock (hnd)
                {
                    hnd.fileStream.Close();
                    m_HandlesByHash.Remove(hash);
                }
            }
        }

        /// <summary>
        /// Returns a handle opened with exactly the given mode and access untouched; any other
        /// handle for the hash is closed and removed, and null is returned.
        /// </summary>
        static FileHandle CloseHandleIfNotMode(string hash, FileMode mode, FileAccess access)
        {
            FileHandle hnd = m_HandlesByHash[hash] as FileHandle;
            if (hnd != null)
            {
                if (hnd.fileMode == mode && hnd.fileAccess == access)
                {
                    return hnd;
                }
                lock (hnd)
                {                    
                    hnd.fileStream.Close();
                    m_HandlesByHash.Remove(hash);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the file, creating its directory first, and registers it in both tables and the
        /// database. FileShare.ReadWrite lets File_GetSize and other streams open the file while
        /// this handle stays open. Any failure, such as FileMode.Open on a missing file, is logged
        /// and yields null, which callers turn into an error reply.
        /// </summary>
        static FileHandle CreateHandle(QueryData query, string path, string hash, FileMode mode, FileAccess access)
        {
            FileHandle hnd = null;
            FileStream fs = null;
            try
            {
                string dpath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dpath))
                {
                    Directory.CreateDirectory(dpath);
                }
                fs = new FileStream(path, mode, access, FileShare.ReadWrite);

                hnd = new FileHandle();
                hnd.path = path;
                hnd.hash = hash;
                hnd.fileStream = fs;
                hnd.lastAccess = query.rcvTick;
                hnd.fileMode = mode;
                hnd.fileAccess = access;
                m_HandlesByHash[hash] = hnd;

                FilePath fp = new FilePath();
                // The path table keeps the lower-cased path; hash-only requests later work with
                // this form.
                fp.path = path.ToLower();
                fp.hash = hash;
                fp.lastAccess = query.rcvTick;
                m_PathsByHash[hash] = fp;
                DB_AddPath(fp);
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
            }
            return hnd;
        }

        /// <summary>
        /// Reuses an open handle whose mode and access match; otherwise reopens. A mismatched
        /// handle is closed and its own stored path is used, and an empty path falls back to
        /// m_PathsByHash. Example: a file open for Write that is then opened for Read is closed and
        /// reopened with FileMode.Open, starting at position 0.
        /// </summary>
        static FileHandle CheckCreateHandle(QueryData query, string path, string hash, FileMode mode, FileAccess access)
        {
            FileHandle hnd = m_HandlesByHash[hash] as FileHandle;
            if (hnd != null)
            {
                if (hnd.fileMode == mode && hnd.fileAccess == access)
                {
                    hnd.lastAccess = query.rcvTick;
                    return hnd;
                }
                else
                {
                    path = hnd.path;
                    lock (hnd)
                    {                        
                        hnd.fileStream.Close();
                        m_HandlesByHash.Remove(hash);
                    }
                }
            }

            if (path == "")
            {
                FilePath fp = m_PathsByHash[hash] as FilePath;
                if (fp != null)
                {
                    path = fp.path;
                    fp.lastAccess = query.rcvTick;
                }
            }

            if (path == null || path == "")
            {               
                return null;                
            }

            hnd = CreateHandle(query, path, hash, mode, access);
            return hnd;
        }            

        /// <summary>
        /// Looks up without opening anything; refreshing lastAccess keeps an active handle from
        /// being closed by Timer_Tick.
        /// </summary>
        static FileHandle GetHandle(QueryData query, string hash)
        {            
            FileHandle hnd = m_HandlesByHash[hash] as FileHandle;
            if (hnd != null)
            {
                hnd.lastAccess = query.rcvTick;
                return hnd;
            }            
            return null;
        }

        /// <summary>
        /// With clear given as "1" or true, closes every handle and empties the handle, path and
        /// root tables plus the database copy; with or without it, replies with an empty header.
        /// </summary>
        static void Oper_Init(QueryData query)
        {   
            object clear = query.paramhash["clear"];
            if ((clear is string && clear.Equals("1") ) || (clear is bool && (bool)clear))
            {
                // Iterates a snapshot because CloseHandle removes entries from the table being
                // walked.
                DictionaryEntry[] dec = new DictionaryEntry[m_HandlesByHash.Count];
                m_HandlesByHash.CopyTo(dec, 0);
                for (int i = 0; i < dec.Length; i++)
                {
                    FileHandle fh = dec[i].Value as FileHandle;                    
                    CloseHandle(fh.hash);
                }
                m_HandlesByHash.Clear();
                m_PathsByHash.Clear();

                m_Dirs.Clear();

                DB_ClearPaths();
            }

            if (m_LogDebug)
            {
                LogServer.TcpLog.Write(string.Format("Inited by {0}. im='{1}'. clear='{2}'", query.conn.RemoteEP.ToString(), query.paramhash["im"], query.paramhash["clear"]));
            }

            Hashtable headerhash = new Hashtable();
            SendAnswer(query, headerhash, null);  
        }

        /// <summary>
        /// Registers a client root. Example: path "C:\Rec" with subdir "Calls" uses setting
        /// BaseDir_calls if present, else BaseDir\Calls, and is stored under key "c:\rec".
        /// inactivetimeout is in TickCount milliseconds, defaults to 600000 (ten minutes) and
        /// becomes the idle timeout of handles opened under this root. Registering the same root
        /// again replaces it.
        /// </summary>
        static void Oper_SetDir(QueryData query)
        {            
            string path = (string)GetFromHashE(query, "path", "");
            string subdir = (string)GetFromHash(query, "subdir", "");
            int inactiveTimeout = (int)GetFromHash(query, "inactivetimeout", 600 * 1000);
            if (query.isErrorParamDetected) return;

            // The backslash is added and later trimmed from the key, so "c:\rec" and "c:\rec\"
            // register the same root.
            if (!path.EndsWith("\\")) path += "\\";

            string basedir = m_BaseDir;            
            if (subdir != "")
            {
                basedir = Classes.AppConfiguration.AppSettings["BaseDir_" + subdir.ToLower()];
                if (basedir == null || basedir == "")
                {
                    basedir = Path.Combine(m_BaseDir, subdir);
                    // A subdir built under m_BaseDir must stay inside it; a configured BaseDir_
                    // value is used as given.
                    if (!IsInsideDir(m_BaseDir, basedir))
                    {
                        SendError(query, string.Format("Invalid subdir '{0}'", subdir));
                        return;
                    }
                }                
            }          
            basedir = basedir.TrimEnd('\\');

            SubPathCategory cat = new SubPathCategory();
            cat.Path = path.ToLower();
            cat.BasePath = basedir;
            cat.CloseTimeout = inactiveTimeout;

            m_Dirs[path.ToLower().TrimEnd('\\')] = cat;

            if (m_LogDebug)
            {
                LogServer.TcpLog.Write(string.Format("SetDir by {0}", query.conn.RemoteEP.ToString()));
            }

            Hashtable headerhash = new Hashtable();
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Any open handle is closed first, so FileMode.Create truncates the file and a fresh Write
        /// stream is made even when one with the same mode exists. The reply carries the hash,
        /// which the client can use instead of the path afterwards.
        /// </summary>
        static void File_CreateNew(QueryData query)
        {            
            string path = (string)GetFromHashE(query, "path", "");
            if (query.isErrorParamDetected) return;
            SubPathCategory cat = null;
            path = UpdatePath(query, path, out cat);            
            string hash = GetMD5(path.ToLower());
            FileMode mode = FileMode.Create;
            FileAccess access = FileAccess.Write;            
            CloseHandle(hash);
            FileHandle hnd = CreateHandle(query, path, hash, mode, access);
            if (hnd == null)
            {
                SendError(query, "File could not be created");
                return;
            }
            if (cat != null)
            {
                // Without a matching root the handle keeps FileHandle's own default timeout.
                hnd.inactiveTimeout = cat.CloseTimeout;
            }
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Append opens write-only at the end of the file, creating it if missing; an existing
        /// Append handle is reused at its current position.
        /// </summary>
        static void File_OpenAppend(QueryData query)
        {
            string path = (string)GetFromHashE(query, "path", "");
            if (query.isErrorParamDetected) return;
            SubPathCategory cat = null;
            path = UpdatePath(query, path, out cat);          
            string hash = GetMD5(path.ToLower());
            FileMode mode = FileMode.Append;
            FileAccess access = FileAccess.Write;         
            FileHandle hnd = CheckCreateHandle(query, path, hash, mode, access);            
            if (hnd == null)
            {
                SendError(query, "File could not be opened for append");
                return;
            }
            if (cat != null)
            {
                hnd.inactiveTimeout = cat.CloseTimeout;
            }
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// OpenOrCreate with ReadWrite, so the handle can serve reads, writes and seeks.
        /// </summary>
        static void File_OpenRW(QueryData query)
        {
            string path = (string)GetFromHashE(query, "path", "");
            if (query.isErrorParamDetected) return;
            SubPathCategory cat = null;
            path = UpdatePath(query, path, out cat);            
            string hash = GetMD5(path.ToLower());
            FileMode mode = FileMode.OpenOrCreate;
            FileAccess access = FileAccess.ReadWrite;         
            FileHandle hnd = CheckCreateHandle(query, path, hash, mode, access);            
            if (hnd == null)
            {
                SendError(query, "File could not be opened for RW");
                return;
            }
            if (cat != null)
            {
                hnd.inactiveTimeout = cat.CloseTimeout;
            }
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// FileMode.Open, so a missing file fails in CreateHandle and is reported as an error.
        /// </summary>
        static void File_OpenR(QueryData query)
        {
            string path = (string)GetFromHashE(query, "path", "");
            if (query.isErrorParamDetected) return;
            SubPathCategory cat = null;
            path = UpdatePath(query, path, out cat);           
            string hash = GetMD5(path.ToLower());
            FileMode mode = FileMode.Open;
            FileAccess access = FileAccess.Read;           
            FileHandle hnd = CheckCreateHandle(query, path, hash, mode, access);
            if (hnd == null)
            {
                SendError(query, "File could not be opened for R");
                return;
            }
            if (cat != null)
            {
                hnd.inactiveTimeout = cat.CloseTimeout;
            }
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Closes the handle and forgets the hash in memory and database, so later hash-only
        /// requests for this file fail until it is opened again. No reply is sent on the success
        /// path.
        /// </summary>
        static void File_Close(QueryData query)
        {            
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            CloseHandle(hash);

            FilePath fp = m_PathsByHash[hash] as FilePath;
            if (fp != null)
            {
                m_PathsByHash.Remove(fp.hash);
                ArrayList list = new ArrayList();
                list.Add(fp.hash);
                DB_RemovePaths(list);
            }
        }

        /// <summary>
        /// Writes the whole payload, from datastartidx to the end, at the handle's current position
        /// and flushes. A handle that cannot write is replaced by an OpenOrCreate Write handle,
        /// which starts at offset 0. Only failures are answered; a successful write sends nothing.
        /// </summary>
        static void File_Write(QueryData query)
        {           
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            FileMode mode = FileMode.OpenOrCreate;
            FileAccess access = FileAccess.Write;
            FileHandle hnd = GetHandle(query, hash);
            if (hnd != null)
            {
                if (!hnd.fileStream.CanWrite)
                {
                    CloseHandle(hash);
                    hnd = null;
                }
            }            
            if (hnd == null)
            {
                hnd = CheckCreateHandle(query, path, hash, mode, access);
                if (hnd == null)
                {
                   SendError(query, "File could not be opened for W");
                   return;
                }
            }            
            try
            {
                hnd.fileStream.Write(query.content, query.datastartidx, query.content.Length - query.datastartidx);
                hnd.fileStream.Flush();
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error writing file. " + E.Message);
                return;
            }
        }

        /// <summary>
        /// Seeks by offset from seekorigin (SeekOrigin values 0 begin, 1 current, 2 end), then
        /// writes and flushes. Example: offset 100 with origin 0 writes the payload from byte 100;
        /// a position past the end grows the file when written. As with File_Write, success sends
        /// no reply.
        /// </summary>
        static void File_WriteAt(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }            
            // offset is required and must be an int; seekorigin is optional and defaults to 0.
            int offset = (int)GetFromHashE(query, "offset", -1);
            int origin = (int)GetFromHash(query, "seekorigin", 0);
            SeekOrigin so = (SeekOrigin)origin;
            if (query.isErrorParamDetected) return;

            FileMode mode = FileMode.OpenOrCreate;
            FileAccess access = FileAccess.Write;
            FileHandle hnd = GetHandle(query, hash);
            if (hnd != null)
            {
                if (!hnd.fileStream.CanSeek || !hnd.fileStream.CanWrite)
                {
                    CloseHandle(hash);
                    hnd = null;
                }
            }            
            if (hnd == null)
            {
                hnd = CheckCreateHandle(query, path, hash,  mode, access);
                if (hnd == null)
                {                    
                    SendError(query, "File could not be opened for W");
                    return;
                }
            }            
            try
            {
                hnd.fileStream.Seek(offset, so);
                hnd.fileStream.Write(query.content, query.datastartidx, query.content.Length - query.datastartidx);
                hnd.fileStream.Flush();
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error writing file. " + E.Message);
                return;
            }
        }

        static void CheckDeleteDirectoryOfMovedFile(string path)
        {
            string newpath = Path.GetDirectoryName(path).ToLower();
            while (newpath.IndexOf("\\unknownpath\\") > 0)
            {
                string[] files = Directory.GetFiles(newpath);
                string[] dirs = Directory.GetDirectories(newpath);
                if (files.Length == 0 && dirs.Length == 0)
                {
                    Objects.FileOperator.DirectoryDelete(newpath);
                    newpath = Path.GetDirectoryName(newpath);                   
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The handle is closed first so no stream of this server keeps the file open. A missing
        /// file is not an error, and the hash stays in m_PathsByHash, so it still resolves
        /// afterwards.
        /// </summary>
        static void File_Delete(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            CloseHandle(hash);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                CheckDeleteDirectoryOfMovedFile(path);
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error deleting file. " + E.Message);
                return;
            }

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Both references are resolved before anything changes. Handles on both files are closed,
        /// the target's directory is created, an existing target is deleted only when the source
        /// exists, and then the move runs. When the source is missing nothing moves and a success
        /// reply is still sent with both hashes.
        /// </summary>
        static void File_Rename(QueryData query)
        {            
            string path1;
            string hash1;
            if (!GetPathAndHash(query, "path1", "hash1", out path1, out hash1))
            {
                return;
            }            
            string path2;
            string hash2;  
            if (!GetPathAndHash(query, "path2", "hash2", out path2, out hash2))
            {
                return;
            }            
            CloseHandle(hash1);
            CloseHandle(hash2);

            string dpath;
            try
            {
                dpath = Path.GetDirectoryName(path2);
                Directory.CreateDirectory(dpath);
                if (File.Exists(path1) && File.Exists(path2))
                {
                    File.Delete(path2);
                }
                if (File.Exists(path1))
                {                                           
                    File.Move(path1, path2);                                    
                }
                // Prunes the source's old directory when it lies in the UnknownPath tree and is
                // now empty.
                CheckDeleteDirectoryOfMovedFile(path1);
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error moving file. " + E.Message);
                return;
            }           
            Hashtable headerhash = new Hashtable();
            headerhash["hash1"] = hash1;
            headerhash["hash2"] = hash2;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Same steps as File_Rename but copies, so the source stays in place and no directory is
        /// pruned.
        /// </summary>
        static void File_Copy(QueryData query)
        {
            string path1;
            string hash1;
            if (!GetPathAndHash(query, "path1", "hash1", out path1, out hash1))
            {
                return;
            }
            string path2;
            string hash2;
            if (!GetPathAndHash(query, "path2", "hash2", out path2, out hash2))
            {
                return;
            }
            CloseHandle(hash1);
            CloseHandle(hash2);
            
            string dpath;
            try
            {
                dpath = Path.GetDirectoryName(path2);
                Directory.CreateDirectory(dpath);
                if (File.Exists(path1) && File.Exists(path2))
                {
                    File.Delete(path2);
                }
                if (File.Exists(path1))
                {
                    File.Copy(path1, path2, true);
                }
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error copying file. " + E.Message);
                return;
            }           
            Hashtable headerhash = new Hashtable();
            headerhash["hash1"] = hash1;
            headerhash["hash2"] = hash2;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Uses the open handle if it can seek, else opens an OpenOrCreate ReadWrite one. Example:
        /// length 100, position 90, offset 20 with SeekOrigin.Current gives 110 &gt; 100, so an
        /// error is sent. The reply carries the new position as an int; in RAW mode only the hash
        /// reaches the client.
        /// </summary>
        static void File_ChangePos(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }            
            int offset = (int)GetFromHashE(query, "offset", -1);
            int origin = (int)GetFromHash(query, "seekorigin", 0);
            SeekOrigin so = (SeekOrigin)origin;
            if (query.isErrorParamDetected) return;

            FileMode mode = FileMode.OpenOrCreate;
            FileAccess access = FileAccess.ReadWrite;
            FileHandle hnd = GetHandle(query, hash);
            if (hnd != null)
            {
                if (!hnd.fileStream.CanSeek)
                {
                    CloseHandle(hash);
                    hnd = null;
                }
            }            
            if (hnd == null)
            {
                hnd = CheckCreateHandle(query, path, hash, mode, access);
                if (hnd == null)
                {
                    SendError(query, "File could not be opened for RW");
                    return;
                }
            }

            int newpos = 0;
            try
            {
                // This check compares the raw offset with the length whatever the origin; negative
                // offsets pass it and are left to Seek, which throws if the position would fall
                // before the start of the file.
                if (offset > hnd.fileStream.Length)
                {
                    SendError(query, string.Format("Invalid offset {0}. Should be lower than size {1}", offset, hnd.fileStream.Length));
                    return;
                }
                if (so == SeekOrigin.Current)
                {
                    if (hnd.fileStream.Position + offset > hnd.fileStream.Length)
                    {
                        SendError(query, string.Format("Invalid offset {0} for current origin. Position {1} + offset {0} should be lower than size {2}", offset, hnd.fileStream.Position, hnd.fileStream.Length));
                        return;
                    }
                }
                
                hnd.fileStream.Seek(offset, so);
                newpos = (int)(hnd.fileStream.Position);
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error seeking file. " + E.Message);
                return;
            }  
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["currentposition"] = newpos;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Works from the mapped path alone; no handle is opened.
        /// </summary>
        static void File_CheckExists(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            bool exists = System.IO.File.Exists(path);
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["exists"] = exists;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Uses a short-lived stream of its own instead of the handle table, so no handle is
        /// created or moved; FileShare.ReadWrite lets it open while a handle is writing.
        /// </summary>
        static void File_GetSize(QueryData query)
        {          
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            long size = -1;
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                size = fs.Length;
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error getting size. " + E.Message);
                return;
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;            
            headerhash["size"] = size;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Reads through a readable, seekable handle. offset &gt;= 0 seeks first; a negative offset
        /// reads from the current position. Example: a 100-byte file, offset 60 from Begin, length
        /// 1000: length becomes 40 and bytes 60..99 are sent as payload with from = 60. A negative
        /// length makes the array allocation throw and is reported as an error.
        /// </summary>
        static void File_GetData(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            int offset = (int)GetFromHashE(query, "offset", -1);
            int length = (int)GetFromHashE(query, "length", -1);
            int origin = (int)GetFromHash(query, "seekorigin", 0);
            SeekOrigin so = (SeekOrigin)origin;
            if (query.isErrorParamDetected) return;
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }
            FileMode mode = FileMode.Open;
            FileAccess access = FileAccess.Read;
            FileHandle hnd = GetHandle(query, hash);
            if (hnd != null)
            {
                // Handles that cannot read or seek, such as Append ones, are closed and replaced;
                // a ReadWrite handle passes and is reused at its position.
                if (!hnd.fileStream.CanRead || !hnd.fileStream.CanSeek)
                {
                    CloseHandle(hash);
                    hnd = null;
                }
            }            
            if (hnd == null)
            {
                hnd = CheckCreateHandle(query, path, hash, mode, access);
                if (hnd == null)
                {
                    SendError(query, "File could not be opened for R");
                    return;
                }
            }           

            byte[] content = null;
            int from = 0;  
            try
            {
                long total = hnd.fileStream.Length;
                if (offset >= 0)
                {
                    if (so == SeekOrigin.Current)
                    {
                        if (hnd.fileStream.Position + offset > total)
                        {
                            SendError(query, string.Format("Invalid offset {0} for current origin. Position {1} + offset {0} should be lower than size {2}", offset, hnd.fileStream.Position, total));
                            return;
                        }
                    }
                    hnd.fileStream.Seek(offset, so);
                }

                from = (int)hnd.fileStream.Position;
                length = (int)Math.Min(length, total - from);
                content = new byte[length];
                hnd.fileStream.Read(content, 0, content.Length);
            }
            catch (Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error getting data. " + E.Message);
                return;
            }
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["from"] = from;
            headerhash["length"] = length;
            SendAnswer(query, headerhash, content);
        }

        /// <summary>
        /// Last write time in local time, formatted with the client's dtformat or a millisecond
        /// default; an invalid format string throws and becomes the generic error reply.
        /// </summary>
        static void File_GetLWTime(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }           
            string dtformat = (string)GetFromHash(query, "dtformat", "yyyy-MM-dd HH:mm:ss.fff");
            
            DateTime size = DateTime.MinValue;
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }            
            size = File.GetLastWriteTime(path);
           
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["lwt"] = size.ToString(dtformat);
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Returns the creation time under the same "lwt" key that File_GetLWTime uses.
        /// </summary>
        static void File_GetCreationTime(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            string dtformat = (string)GetFromHash(query, "dtformat", "yyyy-MM-dd HH:mm:ss.fff");

            DateTime size = DateTime.MinValue;
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }
            size = File.GetCreationTime(path);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["lwt"] = size.ToString(dtformat);
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Directory references go through the same mapping as files, so a directory under a
        /// registered root maps onto its BasePath.
        /// </summary>
        static void Directory_CheckExists(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            bool exists = System.IO.Directory.Exists(path);
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["exists"] = exists;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// CreateDirectory also creates missing parents and succeeds when the directory already
        /// exists.
        /// </summary>
        static void Directory_Create(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            System.IO.Directory.CreateDirectory(path);
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// The "exists" field carries the check made after deletion and is true when the directory
        /// is gone.
        /// </summary>
        static void Directory_Delete( QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");                
                return;
            }
            Objects.FileOperator.DirectoryDelete(path);
            bool result = !System.IO.Directory.Exists(path);
            CheckDeleteDirectoryOfMovedFile(path);
            
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["exists"] = result;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Delegates to FileOperator.DirectoryCopy; open handles inside either tree are left as
        /// they are.
        /// </summary>
        static void Directory_Copy(QueryData query)
        {
            string path1;
            string hash1;
            if (!GetPathAndHash(query, "path1", "hash1", out path1, out hash1))
            {
                return;
            }
            string path2;
            string hash2;
            if (!GetPathAndHash(query, "path2", "hash2", out path2, out hash2))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path1))
            {
                SendError(query, "Directory not found");
                return;
            }
            Objects.FileOperator.DirectoryCopy(path1, path2);
            Hashtable headerhash = new Hashtable();
            headerhash["hash1"] = hash1;
            headerhash["hash2"] = hash2;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Directory.Move throws when path2 already exists; the exception reaches
        /// OnHandlerThreadFunc, which sends the generic error reply.
        /// </summary>
        static void Directory_Rename(QueryData query)
        {
            string path1;
            string hash1;
            if (!GetPathAndHash(query, "path1", "hash1", out path1, out hash1))
            {
                return;
            }
            string path2;
            string hash2;
            if (!GetPathAndHash(query, "path2", "hash2", out path2, out hash2))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path1))
            {
                SendError(query, "Directory not found");
                return;
            }
            System.IO.Directory.Move(path1, path2);
            CheckDeleteDirectoryOfMovedFile(path1);
            Hashtable headerhash = new Hashtable();
            headerhash["hash1"] = hash1;
            headerhash["hash2"] = hash2;
            SendAnswer(query, headerhash, null);
        }
        
        /// <summary>
        /// Returns file names only, one page at a time. The page ends at partfrom + partcount or at
        /// the end of the list; a sum that overflows int turns negative and is replaced by the full
        /// length. Example: partfrom 5 with the default partcount int.MaxValue overflows, so names
        /// from index 5 to the end are sent.
        /// </summary>
        static void Directory_GetFiles(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");                
                return;
            }
            string pattern = (string)GetFromHash(query, "pattern", "");
            int partfrom = (int)GetFromHash(query, "partfrom", 0);
            int partcount = (int)GetFromHash(query, "partcount", int.MaxValue);

            string[] files = null;
            if (pattern == "")
                files = Directory.GetFiles(path);
            else
                files = Directory.GetFiles(path, pattern);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            ArrayList list = new ArrayList();
            headerhash["files"] = list;
            int namesLength = 0;
            int partto = Math.Min(files.Length, partfrom + partcount);
            if (partto < 0) partto = files.Length;
            partcount = partto - partfrom;
            for (int i = partfrom; i < partto; i++)
            {
                string filename = Path.GetFileName(files[i]);
                list.Add(filename);
                namesLength += filename.Length;
                // Once the names total more than 32767 characters the page stops after the name
                // that crossed the limit. Example: partfrom 0 crossing at index 3 sends four names
                // with partcount 4 and partto 3, so partto is then the last index sent rather than
                // one past it.
                if (namesLength > 32767)
                {
                    partcount = i + 1 - partfrom;
                    partto = i;
                    break;
                }
            }            
            // totalfound is the full match count, which lets the client ask for further pages.
            headerhash["totalfound"] = files.Length;
            headerhash["partfrom"] = partfrom;
            headerhash["partcount"] = partcount;
            headerhash["partto"] = partto;            
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Same paging and 32767-character cap as Directory_GetFiles, over subdirectory names
        /// returned under "directories".
        /// </summary>
        static void Directory_GetDirs(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");                
                return;
            }
            string pattern = (string)GetFromHash(query, "pattern", "");
            int partfrom = (int)GetFromHash(query, "partfrom", 0);
            int partcount = (int)GetFromHash(query, "partcount", int.MaxValue);

            string[] dirs = null;
            if (pattern == "")
                dirs = Directory.GetDirectories(path);
            else
                dirs = Directory.GetDirectories(path, pattern);
            
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            ArrayList list = new ArrayList();
            headerhash["directories"] = list;
            int namesLength = 0;
            int partto = Math.Min(dirs.Length, partfrom + partcount);
            if (partto < 0) partto = dirs.Length;
            partcount = partto - partfrom;
            for (int i = partfrom; i < partto; i++)
            {
                string dirname = Path.GetFileName(dirs[i]);
                list.Add(dirname);
                namesLength += dirname.Length;
                if (namesLength > 32767)                
                {
                    partcount = i + 1 - partfrom;
                    partto = i;
                    break;
                }
            }                         
            headerhash["totalfound"] = dirs.Length;
            headerhash["partfrom"] = partfrom;
            headerhash["partcount"] = partcount;
            headerhash["partto"] = partto;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Counts only; the pattern follows Directory.GetFiles wildcard rules and subdirectories
        /// are not searched.
        /// </summary>
        static void Directory_GetFileCount(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");                
                return;
            }
            string pattern = (string)GetFromHash(query, "pattern", "");

            string[] files = null;
            if (pattern == "")
                files = Directory.GetFiles(path);
            else
                files = Directory.GetFiles(path, pattern);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["totalfound"] = files.Length;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Counterpart of Directory_GetFileCount for immediate subdirectories.
        /// </summary>
        static void Directory_GetDirCount(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");
                return;
            }
            string pattern = (string)GetFromHash(query, "pattern", "");

            string[] dirs = null;
            if (pattern == "")
                dirs = Directory.GetDirectories(path);
            else
                dirs = Directory.GetDirectories(path, pattern);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["totalfound"] = dirs.Length;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Like File_GetCreationTime but for a directory; the value again goes under "lwt".
        /// </summary>
        static void Directory_GetCreationTime(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            string dtformat = (string)GetFromHash(query, "dtformat", "yyyy-MM-dd HH:mm:ss.fff");

            DateTime size = DateTime.MinValue;
            if (!System.IO.Directory.Exists(path))
            {
                SendError(query, "Directory not found");
                return;
            }
            size = Directory.GetCreationTime(path);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;
            headerhash["lwt"] = size.ToString(dtformat);
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// attr is the integer value of FileAttributes and replaces the file's attributes as a
        /// whole; for example 1 sets ReadOnly and clears the others.
        /// </summary>
        static void File_SetAttribs(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }
            int attr = (int)GetFromHashE(query, "attr", -1);
            if (query.isErrorParamDetected) return;
            FileAttributes fa = (FileAttributes)attr;            
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }
            System.IO.File.SetAttributes(path, fa);            
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;            
            SendAnswer(query, headerhash, null);
        }

        static void File_GetAttribs(QueryData query)
        {
            string path;
            string hash;
            if (!GetPathAndHash(query, "path", "hash", out path, out hash))
            {
                return;
            }            
            if (!System.IO.File.Exists(path))
            {
                SendError(query, "File not found");
                return;
            }
            FileAttributes fa = System.IO.File.GetAttributes(path);
            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = hash;            
            // Returned as the integer FileAttributes value, the same form File_SetAttribs accepts.
            headerhash["attr"] = (int)fa;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Maps every source path and closes any handle on it before mixing, so no stream of this
        /// server holds a source during HALServerSvc.MixFiles. The target directory is created
        /// first, and the reply returns the target hash.
        /// </summary>
        static void Record_Mix(QueryData query)
        {
            string tpath;
            string thash;
            if (!GetPathAndHash(query, "targetpath", "targethash", out tpath, out thash))
            {
                return;
            }
            ArrayList paths = (ArrayList)GetFromHashE(query, "sourcepaths", new ArrayList());
            if (query.isErrorParamDetected) return;
            string[] plist = new string[paths.Count];
            for (int i = 0; i < paths.Count; i++)
            {
                string path = paths[i] as string;
                SubPathCategory cat = null;
                path = UpdatePath(query, path, out cat);
                plist[i] = path;
                string hash = GetMD5(path.ToLower());
                CloseHandle(hash);
            }
            HAL.HALMixMode mixmode = HAL.HALMixMode.MIX_RTP_ASHEAR;
            HAL.HALMixCodec mixcodec = HAL.HALMixCodec.MIX_CODEC_PCM;
            // GetFromHash gets the enum's int value as default, so only an int parameter replaces
            // MIX_RTP_ASHEAR or MIX_CODEC_PCM.
            mixmode = (HAL.HALMixMode)GetFromHash(query, "mixmode", (int)mixmode);
            mixcodec = (HAL.HALMixCodec)GetFromHash(query, "mixcodec", (int)mixcodec);
            
            try
            {
                string dpath = Path.GetDirectoryName(tpath);
                if (!Directory.Exists(dpath))
                {
                    Directory.CreateDirectory(dpath);
                }                
                HAL.HALServerSvc.MixFiles(tpath, plist, mixmode, mixcodec);
            }
            catch(Exception E)
            {
                LogServer.Log.Write(E.ToString());
                SendError(query, "Error mixing recordings. " + E.Message);
                return;
            }

            Hashtable headerhash = new Hashtable();           
            headerhash["targethash"] = thash;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Reads source path1 and writes target path2 through LogObtainer.Obtain for the span
        /// tstart..tstop. Both times are parsed with dtformat and the current culture (null
        /// provider); the target directory is created, and the reply carries Obtain's boolean
        /// result with the target hash.
        /// </summary>
        static void Log_Obtain(QueryData query)
        {
            string spath;
            string shash;
            if (!GetPathAndHash(query, "path1", "hash1", out spath, out shash))
            {
                return;
            }
            string tpath;
            string thash;
            if (!GetPathAndHash(query, "path2", "hash2", out tpath, out thash))
            {
                return;
            }
            string dtformat = (string)GetFromHash(query, "dtformat", "yyyy-MM-dd HH:mm:ss.fff");
            
            if (!System.IO.File.Exists(spath))
            {
                SendError(query, "File not found");
                return;
            }
            string tstart = (string)GetFromHashE(query, "tstart", ""); 
            string tstop = (string)GetFromHashE(query, "tstop", "");
            if (query.isErrorParamDetected) return;

            DateTime dtstart = DateTime.MinValue;
            DateTime dtstop = DateTime.MinValue;
            try
            {
                dtstart = DateTime.ParseExact(tstart, dtformat, null);               
                dtstop = DateTime.ParseExact(tstop, dtformat, null);                
            }
            catch
            {
                SendError(query, "Error parsing DateTime");
                return;
            }

            string dpath = Path.GetDirectoryName(tpath);
            if (!Directory.Exists(dpath))
            {
                Directory.CreateDirectory(dpath);
            }
            bool result = Objects.LogObtainer.Obtain(spath, tpath, dtstart, dtstop);

            Hashtable headerhash = new Hashtable();
            headerhash["hash"] = thash;
            headerhash["result"] = result;
            SendAnswer(query, headerhash, null);
        }

        /// <summary>
        /// Periodic maintenance. Tick differences use uint arithmetic, so TickCount wraparound
        /// still yields elapsed milliseconds. Example: last 4294967000, now 200: 200 - 4294967000
        /// wraps to 496.
        /// </summary>
        static void Timer_Tick()
        {
            uint ct = (uint)Environment.TickCount;
            // Memory cleanup runs at most once per 60000 ms.
            if (ct - m_GCTick > 60 * 1000)
            {
                LogServer.Log.Write("GC Collect...");
                lanvaria.Classes.Memory.ForceClearSpace(Process.GetCurrentProcess().Handle, true);
                m_GCTick = ct;
            }

            LogServer.Log.Write("Seeding hashes...");

            int handlecount = m_HandlesByHash.Count;
            int handleclosed = 0;
            // Works on a snapshot so CloseHandle can remove entries during the loop.
            DictionaryEntry[] dec = new DictionaryEntry[m_HandlesByHash.Count];
            m_HandlesByHash.CopyTo(dec, 0);
            for (int i = 0; i < dec.Length; i++)
            {
                FileHandle fh = dec[i].Value as FileHandle;
                int timeout = fh.inactiveTimeout;
                uint d = ct - fh.lastAccess;
                // The d < int.MaxValue bound skips handles stamped after ct was read, by a query
                // received during this tick, whose difference wraps to a huge value. Example:
                // lastAccess = ct + 5 gives d = 4294967291, which is skipped.
                if (d > timeout && d < int.MaxValue)
                {
                    CloseHandle(fh.hash);
                    handleclosed++;
                }
            }

            int pathcount = m_PathsByHash.Count;
            int pathremoved = 0;

            dec = new DictionaryEntry[m_PathsByHash.Count];
            m_PathsByHash.CopyTo(dec, 0);
            ArrayList pathlist = new ArrayList();
            for (int i = 0; i < dec.Length; i++)
            {
                FilePath fp = dec[i].Value as FilePath;
                uint d = ct - fp.lastAccess;
                // Paths idle longer than 86400000 ms (one day) are forgotten in memory, then
                // removed from the database in one batch. Closing a handle by timeout does not
                // remove its path, so the hash keeps resolving until a day passes without access.
                if (d > 86400 * 1000 && d < int.MaxValue)
                {
                    m_PathsByHash.Remove(fp.hash);
                    pathlist.Add(fp.hash);
                    pathremoved++;
                }
            }
            if (pathlist.Count > 0)
            {
                DB_RemovePaths(pathlist);
            }
            LogServer.Log.Write(string.Format("Data was seeded: hc={0}, closed={1}, remain={2}. pc={3}, removed={4}, remain={5}", handlecount, handleclosed, m_HandlesByHash.Count, pathcount, pathremoved, m_PathsByHash.Count));
        }

        delegate void SendErrorInvoker(QueryData query, string errormsg);
        /// <summary>
        /// Builds an error reply: a JSON object with error and errormsg in JSON mode, the bare
        /// message text in RAW mode, flagged by the error byte that Send sets.
        /// </summary>
        static void SendError(QueryData query, string errormsg)
        {
            Hashtable headerhash = new Hashtable();
            headerhash["error"] = true;
            headerhash["errormsg"] = errormsg;

            string resultstr = "";
            switch (query.packetmode)
            {                
                case EPacketMode.JSON:
                    resultstr = Objects.ParserJSON.GetString(headerhash);
                    break;

                case EPacketMode.RAW:
                    resultstr = errormsg;
                    break;
            }

            byte[] headerbytes = Encoding.UTF8.GetBytes(resultstr);
            Send(query, headerbytes, null, true);
        }

        /// <summary>
        /// Runs SendError through ResourceCounter.StartThread, so IncomingMessage returns without
        /// waiting on the send.
        /// </summary>
        static void SendErrorAsync(QueryData query, string errormsg)
        {
            SendErrorInvoker invoker = new SendErrorInvoker(SendError);
            Service.ResourceCounter.StartThread(invoker, new object[] { query, errormsg});          
        }

        /// <summary>
        /// In RAW mode the header is only the "hash" string, and an answer without it is turned
        /// into an error; other fields are dropped. data, such as File_GetData's bytes, follows the
        /// header.
        /// </summary>
        static void SendAnswer(QueryData query, Hashtable headerhash, byte[] data)
        {          
            string resultstr = "";
            switch (query.packetmode)
            {
                case EPacketMode.JSON:
                    resultstr  =  Objects.ParserJSON.GetString(headerhash);
                    break;

                case EPacketMode.RAW:
                    resultstr =  headerhash["hash"] as string;
                    if (resultstr == null)
                    {
                        SendError(query, "Incorrect RAW answer");
                        return;
                    }
                    break;
            }

            byte[] headerbytes = Encoding.UTF8.GetBytes(resultstr);
            Send(query, headerbytes, data, false);
         
        }

        /// <summary>
        /// Reply frame: byte 0 is 0xff; byte 1 is 0xff with a 2-byte total length at 2-3, or 0xfe
        /// with a 4-byte length at 2-5 once the frame exceeds 0xFFFF bytes. From byte 20 the
        /// request layout repeats shifted by 20: query id 20-23, operation 24-25, data offset 26-27
        /// counted from byte 20, error flag 28, packet mode 29, header at 40, data after it.
        /// Example: 30-byte header and 100 data bytes give 170 bytes, offset 50, data at 70.
        /// </summary>
        static void Send(QueryData query, byte[] headerbytes, byte[] data, bool iserror)
        {
            int allsize = 40 + headerbytes.Length;
            if (data != null)
            {
                allsize += data.Length;
            }
            // Bytes 6-19 and 30-39 are not written and stay zero.
            byte[] resp = new byte[allsize];
            resp[0] = 0xff;
            resp[1] = (byte)(resp.Length > 0xFFFF ? 0xfe : 0xff);
            byte[] ba = resp.Length > 0xFFFF ? BitConverter.GetBytes(resp.Length) : BitConverter.GetBytes((UInt16)resp.Length);
            Array.Copy(ba, 0, resp, 2, ba.Length);
            ba = BitConverter.GetBytes(query.qid);
            Array.Copy(ba, 0, resp, 20, ba.Length);
            ba = BitConverter.GetBytes((UInt16)query.operation);
            Array.Copy(ba, 0, resp, 24, ba.Length);
            ba = BitConverter.GetBytes((UInt16)(20 + headerbytes.Length));
            Array.Copy(ba, 0, resp, 26, ba.Length);
            resp[28] = (byte)(iserror ? 1 : 0);
            resp[29] = (byte)query.packetmode;
            Array.Copy(headerbytes, 0, resp, 40, headerbytes.Length);
            if (data != null)
            {
                Array.Copy(data, 0, resp, 40 + headerbytes.Length, data.Length);
            }
            // m_Manager must already be set by SetTcpManager; the reply is logged only after it
            // has been handed over.
            m_Manager.SendRaw(query.conn, resp);

            if (m_LogQueries)
            {
                LogServer.TcpLog.Write(string.Format("<--- ({0}) {1}", query.qid, Encoding.UTF8.GetString(headerbytes)));
            }
        }

        /// <summary>
        /// The DB_ helpers do nothing unless UseDatabase is on; with it they keep the database in
        /// step with m_PathsByHash.
        /// </summary>
        static void DB_RemovePaths(ArrayList list)
        {
            if (!m_UseDatabase) return;
            DBProvider.DB.RemovePaths(list);
        }  
        
        static void DB_AddPath(FilePath fp)
        {
            if (!m_UseDatabase) return;
            DBProvider.DB.AddPath(fp.hash, fp.path);
        }

        /// <summary>
        /// Fills m_PathsByHash from the database at startup; with LogDebug on, each loaded hash and
        /// path is written to the TCP log.
        /// </summary>
        static void DB_LoadPaths()
        {            
            if (!m_UseDatabase) return;
            DBProvider.DB.LoadPaths(m_PathsByHash);
            if (m_LogDebug)
            {
                IDictionaryEnumerator en = m_PathsByHash.GetEnumerator();
                while(en.MoveNext())
                {
                    LogServer.TcpLog.Write(string.Format("{0} -> {1}", en.Key, ((FilePath)en.Value).path));
                }
            }
        }

        static void DB_ClearPaths()
        {
            if (!m_UseDatabase) return;
            DBProvider.DB.ClearPaths();
        }
    }
}
