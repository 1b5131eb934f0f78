/*
 * Runs a batch of file requests held in a CMapperXmlItemSetCollection and builds an answer
 * collection in which each request set has one result set. ExecQuery walks the sets in order,
 * picks the operation from the set name, reads parameters from the set's items, checks the
 * required paths and passes them to ClientStatic. Each result set carries a resultcode and
 * resultdescription, plus extra items for the operation. A failure in one set is caught and
 * recorded in its own result set, so the later sets are still processed. The class keeps no state
 * between calls.
 */
using System;
using System.IO;
using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins.Connection;


namespace galriTra.Connection
{
    /// <summary>
    /// Holds only the static ExecQuery entry point, and nothing is stored between calls.
    /// </summary>
    public class FileManager
    {
        /// <summary>
        /// The private constructor keeps callers from creating instances, so ExecQuery is always
        /// reached through the type.
        /// </summary>
        private FileManager() { }


        /// <summary>
        /// Returns one result set for each input set, in the same order and with the same Name and
        /// IdName. A null input gives a single "commonresult" set with ErrorInputXml instead. An
        /// empty collection gives an empty result.
        /// </summary>
        public static CMapperXmlItemSetCollection ExecQuery(CMapperXmlItemSetCollection coll)
        {
            CMapperXmlItemSetCollection rColl_Incoming = new CMapperXmlItemSetCollection();
            // Shared by all branches to hold the localized error text, with the Russian text as
            // the fallback when Lang has no entry for the key.
            string s_ErrorDescription = "";

            // A null request is answered inside the returned collection, not with an exception, so
            // callers always get a collection they can read for resultcode.
            if (coll == null)
            {
                CMapperXmlItemSet childset = new CMapperXmlItemSet();
                rColl_Incoming.Add(childset);

                childset.Name = "commonresult";

                EQueryResult r = EQueryResult.ErrorInputXml;

                // Each resultcode item carries the numeric value of the EQueryResult together with
                // its enum name, and the other branches follow this pattern.
                childset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
                s_ErrorDescription = Lang.Get("cli.plugins.incorrectformat", "Неверный формат XML-запроса");
                childset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription));

                return rColl_Incoming;
            }

            // Each pass adds its result set before anything can fail, so a set that throws or has
            // an unknown name still shows up in the answer, matched by Name and IdName.
            for (int i = 0; i < coll.Count; i++)
            {
                CMapperXmlItemSet set = coll[i];
                CMapperXmlItemSet resultset = new CMapperXmlItemSet();

                rColl_Incoming.Add(resultset);
                resultset.Name = set.Name;
                // IdName is copied so the caller can pair each answer with the request that
                // produced it.
                resultset.IdName = set.IdName;

                try
                {
                    // Operation names are matched without regard to case. A null Name throws here,
                    // and the catch block records it for this set. A name that fits no case leaves
                    // the result set with only its Name and IdName and no resultcode.
                    switch (set.Name.ToLower())
                    {
                        #region UploadFileToServer
                        case "uploadfiletoserver":

                            EQueryResult r = EQueryResult.Success;
                            string sLocalPath = "", sServerPath = "";
                            bool IsServerPathRelative = false, IsServerPathFolder = false;

                            // Keys are lowercased and several aliases map to the same parameter.
                            // If a key appears more than once, the last one wins. Any key that is
                            // not recognized is skipped.
                            for (int k = 0; k < set.Count; k++)
                            {
                                CMapperXmlItem item = set[k];
                                string key = item.Key.ToLower();

                                switch (key)
                                {
                                    case "isrelative":
                                    case "serverpathisrelative":
                                        // A flag is set only when the value is exactly "1", and
                                        // any other value or a missing item leaves it false.
                                        IsServerPathRelative = (CMapperXmlItem.GetValueName(item) == "1");
                                        break;
                                    case "isfolder":
                                    case "serverpathisfolder":
                                        IsServerPathFolder = (CMapperXmlItem.GetValueName(item) == "1");
                                        break;
                                    case "serverpath":
                                    case "destination":
                                        sServerPath = CMapperXmlItem.GetNameValue(item);
                                        break;
                                    case "localpath":
                                    case "sourcepath":
                                    case "filepath":
                                    case "file":
                                    case "path":
                                        sLocalPath = CMapperXmlItem.GetNameValue(item);
                                        break;

                                }
                            }

                            // File.Exists returns false for an empty or missing path, so an absent
                            // localpath is reported here. Because this check runs first, a request
                            // that lacks both paths reports only 'localpath'.
                            if (! File.Exists(sLocalPath))
                            {
                                r = EQueryResult.IncorrectParameter;

                                resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
                                s_ErrorDescription = Lang.Get("cli.plugins.incorrectparam", "Неверно задан или пропущен параметр");
                                resultset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription + " ('localpath')"));

                                // This break leaves the switch, not the for loop, so the remaining
                                // request sets are still handled.
                                break;
                            }

                            if (sServerPath == string.Empty)
                            {
                                r = EQueryResult.IncorrectParameter;

                                resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
                                s_ErrorDescription = Lang.Get("cli.plugins.incorrectparam", "Неверно задан или пропущен параметр");
                                resultset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription + " ('serverpath')"));

                                break;
                            }

                            // In folder mode the local file name is added to the server folder.
                            // For example, serverpath "backup" and localpath "C:\data\report.txt"
                            // become "backup\report.txt" on Windows.
                            if (IsServerPathFolder)
                            {
                                sServerPath = Path.Combine(sServerPath, Path.GetFileName(sLocalPath));
                            }


                            // ----------------------------- SEND TO SERVER ----------------------

                            string result = ClientStatic.Files_UploadToServer(sLocalPath, sServerPath, IsServerPathRelative);


                            // Success is set only after the upload call returns. If that call
                            // throws, control goes to the catch block and this item is never
                            // added.
                            r = EQueryResult.Success;
                            resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
                            resultset.Add(CMapperXmlItem.GetItem("resultdescription", r.ToString()));
                            // The string returned by the upload call is given back to the caller
                            // as the server file path.
                            resultset.Add(CMapperXmlItem.GetItem("serverfilepath", null, result));

                            break;
                        #endregion

                        #region DownloadFileFromServer
                        case "downloadfilefromserver":

                            EQueryResult r2 = EQueryResult.Success;
                            string sLocalPath2 = "", sServerPath2 = "";
                            bool IsServerPathRelative2 = false;

                            // Parses the same path keys as the upload branch but has no folder
                            // flag. Here localpath is the target on the client side, and it stays
                            // an empty string when no localpath item is given.
                            for (int k = 0; k < set.Count; k++)
                            {
                                CMapperXmlItem item = set[k];
                                string key = item.Key.ToLower();

                                switch (key)
                                {
                                    case "isrelative":
                                    case "serverpathisrelative":
                                        IsServerPathRelative2 = (CMapperXmlItem.GetValueName(item) == "1");
                                        break;
                                    case "serverpath":
                                    case "destination":
                                        sServerPath2 = CMapperXmlItem.GetNameValue(item);
                                        break;
                                    case "localpath":
                                    case "sourcepath":
                                    case "filepath":
                                    case "file":
                                    case "path":
                                        sLocalPath2 = CMapperXmlItem.GetNameValue(item);
                                        break;

                                }
                            }

                            // Only serverpath is required in this branch, and the local path is
                            // passed on as it is, without any check.
                            if (sServerPath2 == string.Empty)
                            {
                                r2 = EQueryResult.IncorrectParameter;

                                resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r2).ToString(), r2.ToString()));
                                s_ErrorDescription = Lang.Get("cli.plugins.incorrectparam", "Неверно задан или пропущен параметр");
                                resultset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription + " ('serverpath')"));

                                break;
                            }
                            
                            // ----------------------------- SEND TO SERVER ----------------------

                            bool result2 = ClientStatic.Files_DownloadFromServer(sServerPath2, IsServerPathRelative2, sLocalPath2);

                            // resultcode reports Success once the call returns, even when nothing
                            // was downloaded. The real outcome is given in the downloadresult item
                            // that follows.
                            r2 = EQueryResult.Success;
                            resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r2).ToString(), r2.ToString()));
                            resultset.Add(CMapperXmlItem.GetItem("resultdescription", r2.ToString()));

                            // Only a successful download is logged. A false result is reported as
                            // "not found".
                            if (result2)
                            {
                                ClientStatic.Log("File was downloaded: SRV\\" + sServerPath2 + " into CLI\\" + sLocalPath2);
                                resultset.Add(CMapperXmlItem.GetItem("downloadresult", "1", "success"));
                            }
                            else
                                resultset.Add(CMapperXmlItem.GetItem("downloadresult", "0", "not found"));

                            break;
                        #endregion

                        #region DeleteFileFromServer
                        case "deletefilefromserver":

                            EQueryResult r3 = EQueryResult.Success;
                            string sServerPath3 = "";
                            bool IsServerPathRelative3 = false;

                            // Reads only the server path and the relative flag, and any local-path
                            // keys are skipped for deletes.
                            for (int k = 0; k < set.Count; k++)
                            {
                                CMapperXmlItem item = set[k];
                                string key = item.Key.ToLower();

                                switch (key)
                                {
                                    case "isrelative":
                                    case "serverpathisrelative":
                                        IsServerPathRelative3 = (CMapperXmlItem.GetValueName(item) == "1");
                                        break;
                                    case "serverpath":
                                    case "destination":
                                        sServerPath3 = CMapperXmlItem.GetNameValue(item);
                                        break;
                                }
                            }

                            // An empty serverpath ends this set with IncorrectParameter before
                            // anything is sent to the server.
                            if (sServerPath3 == string.Empty)
                            {
                                r3 = EQueryResult.IncorrectParameter;

                                resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r3).ToString(), r3.ToString()));
                                s_ErrorDescription = Lang.Get("cli.plugins.incorrectparam", "Неверно задан или пропущен параметр");
                                resultset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription + " ('serverpath')"));

                                break;
                            }

                            // ----------------------------- SEND TO SERVER ----------------------

                            bool result3 = ClientStatic.CP.Files_Delete(sServerPath3, IsServerPathRelative3);

                            // As with downloads, resultcode means the call finished without
                            // throwing. Whether anything was deleted is given by deleteresult,
                            // where "0" covers both a missing file and a refused delete.
                            r3 = EQueryResult.Success;
                            resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r3).ToString(), r3.ToString()));
                            resultset.Add(CMapperXmlItem.GetItem("resultdescription", r3.ToString()));

                            if (result3)
                                resultset.Add(CMapperXmlItem.GetItem("deleteresult", "1", "success"));
                            else
                                resultset.Add(CMapperXmlItem.GetItem("deleteresult", "0", "not found or access denied"));

                            break;
                        #endregion
                       
                        #region ShowDirectoryOnServer
                        case "showdirectoryonserver":

                            EQueryResult r4 = EQueryResult.Success;
                            string sServerPath4 = "";
                            bool IsServerPathRelative4 = false, IsShowFiles = false, IsShowDirs = false;
                            string SearchPattern = "";

                            // Besides the path keys, this branch also reads listing options:
                            // showfiles or files, showdirs or dirs, and searchpattern or pattern.
                            for (int k = 0; k < set.Count; k++)
                            {
                                CMapperXmlItem item = set[k];
                                string key = item.Key.ToLower();

                                switch (key)
                                {
                                    case "isrelative":
                                    case "serverpathisrelative":
                                        IsServerPathRelative4 = (CMapperXmlItem.GetValueName(item) == "1");
                                        break;
                                    case "serverpath":
                                    case "destination":
                                        sServerPath4 = CMapperXmlItem.GetNameValue(item);
                                        break;
                                    case "showfiles":
                                    case "files":
                                        // The show flags are true for any value except "0", but
                                        // they stay false when their item is missing, so leaving
                                        // out both keys asks for neither list. They are read
                                        // through GetNameValue, unlike isrelative, which uses
                                        // GetValueName.
                                        IsShowFiles = (CMapperXmlItem.GetNameValue(item) != "0");
                                        break;
                                    case "showdirs":
                                    case "dirs":
                                        IsShowDirs = (CMapperXmlItem.GetNameValue(item) != "0");
                                        break;
                                    case "searchpattern":
                                    case "pattern":
                                        // An empty pattern is passed through unchanged when the
                                        // request gives none.
                                        SearchPattern = CMapperXmlItem.GetNameValue(item);
                                        break;
                                }
                            }

                            if (sServerPath4 == string.Empty)
                            {
                                r4 = EQueryResult.IncorrectParameter;

                                resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r4).ToString(), r4.ToString()));
                                s_ErrorDescription = Lang.Get("cli.plugins.incorrectparam", "Неверно задан или пропущен параметр");
                                resultset.Add(CMapperXmlItem.GetItem("resultdescription", s_ErrorDescription + " ('serverpath')"));

                                break;
                            }                            

                            // ----------------------------- SEND TO SERVER ----------------------

                            CDirInfo info = ClientStatic.CP.Files_ShowDirectory(sServerPath4, IsServerPathRelative4, IsShowFiles, IsShowDirs, SearchPattern);
                            
                            r4 = EQueryResult.Success;
                            resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r4).ToString(), r4.ToString()));
                            resultset.Add(CMapperXmlItem.GetItem("resultdescription", r4.ToString()));


                            // A null result and a directory that does not exist are both reported
                            // as "directorynotfound", while resultcode still shows Success.
                            if (info == null || (!info.DirectoryExists))
                                resultset.Add(CMapperXmlItem.GetItem("showdirectoryresult", "0", "directorynotfound"));
                            else
                            {
                                resultset.Add(CMapperXmlItem.GetItem("showdirectoryresult", "1", "success"));

                                // This checks the ShowDirectories flag returned by the server and
                                // not the request flag. A null Directories array adds no
                                // "directories" subset at all, which is different from an empty
                                // list.
                                if (info.ShowDirectories && info.Directories != null)
                                {
                                    // Both lists go under one subset container named
                                    // "consistence". Setting the name again in the files block
                                    // keeps it right when only files are returned.
                                    resultset.SubSets.Name = "consistence";
                                    CMapperXmlItemSet directories = new CMapperXmlItemSet();
                                    directories.Name = "directories";
                                    resultset.SubSets.Add(directories);

                                    for (int jj = 0; jj < info.Directories.Length; jj++)
                                    {
                                        string value = info.Directories[jj];
                                        // Each entry is a Simple item keyed "dir" that carries its
                                        // zero-based index as text and the entry string. For
                                        // example, a second directory "logs" gives "dir", "1",
                                        // "logs".
                                        directories.Add(new CMapperXmlItem(CMapperXmlItem.EItemType.Simple, "dir", jj.ToString(), value));
                                    }
                                }

                                // This works the same way for files. Because this block comes
                                // after the directories block, "files" always follows
                                // "directories" when both are present.
                                if (info.ShowFiles && info.Files != null)
                                {
                                    resultset.SubSets.Name = "consistence";
                                    CMapperXmlItemSet _files = new CMapperXmlItemSet();
                                    _files.Name = "files";
                                    resultset.SubSets.Add(_files);

                                    for (int jj = 0; jj < info.Files.Length; jj++)
                                    {
                                        string value = info.Files[jj];
                                        _files.Add(new CMapperXmlItem(CMapperXmlItem.EItemType.Simple, "file", jj.ToString(), value));
                                    }
                                }
                            }

                            break;
                            #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in one set is recorded only in that set's result. Items
                    // already added to the set stay, and the Exception code, the message and the
                    // full trace are added after them. The loop then moves on to the next set.
                    EQueryResult r = EQueryResult.Exception;
                    resultset.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
                    resultset.Add(CMapperXmlItem.GetItem("resultdescription", ex.Message));
                    resultset.Add(CMapperXmlItem.GetItem("resultfulltrace", ex.ToString()));
                }
            }

            // The result holds one set for each input set, in input order, whether each one
            // succeeded, failed validation or threw.
            return rColl_Incoming;
        }
    }
}
