/*
 * Wraps each server request a plugin needs (database queries, configuration and path lookups,
 * logging, version, serial and license queries, HTTP session upkeep, plugin update and script
 * start) in a static method. Each method builds a CMapperXmlItemSetCollection named "query"
 * holding one item set, named after the command, with IdName "0" and the arguments added as
 * key/value items. It sends that collection through GeneralClass.GenerateOnQuery on the manager
 * stored by Init. All but Log then look for a reply set with the same command name and turn its
 * items into the result. Init must run before any other call, because every method uses that one
 * static manager. Exceptions inside each method's try block are caught there and become that
 * method's failure value (false, null or -1).
 */
using System;
using System.Text;
using System.Data;
using System.IO;

namespace WebClientPlugin
{
	/// <summary>
	/// Holds no instance state. The only shared state is the static manager reference, so every
	/// caller in the process sends through whichever GeneralClass was last passed to Init.
	/// </summary>
	class QueryToServer
	{
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        private static GeneralClass m_Manager = null;
        /// <summary>
        /// Установка экземпляра драйвера
        /// </summary>
        /// <param name="manager">Ссылка на экземпляр</param>
        public static void Init(GeneralClass manager)
        {
            // Overwrites any earlier manager. Any query made before this leaves m_Manager null, so
            // the call to GenerateOnQuery throws a NullReferenceException, and each method's catch
            // turns it into its failure value.
            m_Manager = manager;
        }

        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Выполнить хранимую процедуру на текущей БД LanvaRia
        /// </summary>
        /// <param name="sqltext">Выполняемый текст</param>
        /// <param name="dataset">Результат зароса</param>
        /// <returns>True - выполнено, иначе - False</returns>
        public static bool ExecDbProcSelf(string sqltext, out DataSet dataset)
        {
            // Set first because an out parameter must be assigned on every path, including the
            // early returns and the catch. It stays null unless a DataSet is created further down.
            dataset = null;
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "dbdataset";
                setSend.IdName = "0";
                // The SQL text is sent as Base64 of its UTF-8 bytes under sqltextb64utf8, so the
                // item carries plain Base64 whatever characters the SQL contains; for example
                // "SELECT 1" is sent as "U0VMRUNUIDE=".
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("sqltextb64utf8", Convert.ToBase64String(Encoding.UTF8.GetBytes(sqltext))));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                // Reply sets with other names are skipped. Every path inside the loop body
                // returns, so the first set named dbdataset decides the result. If no such set
                // exists, the loop ends and the method returns false.
                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "dbdataset") { continue; }

                    // Values under resultcode and sqlresultcode are both parsed, but only
                    // sqlresultcode is kept for the check below. A value that is not an integer
                    // makes int.Parse throw, and the catch turns that into false.
                    int resultcode = 0;
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        switch (set[j].Key)
                        {
                            case "resultcode":
                                int.Parse(set[j].Value);
                                break;
                            case "sqlresultcode":
                                resultcode = int.Parse(set[j].Value);
                                break;
                        }
                    }

                    // Any nonzero sqlresultcode, such as 1 or -1, means failure and leaves dataset
                    // null. A reply with no sqlresultcode keeps the default 0 and goes on as a
                    // success.
                    if (resultcode != 0)
                    {
                        return false;
                    }

                    //////////////////////////////////////////////////////////////////////////

                    if (set.SubSets.Count >= 0)
                    {
                        //////////////////////////////////////////////////////////////////////////
                        // Only 1 subset is supported by format
                        lanvaria.Classes.CMapperXmlItemSet setres = set.SubSets[0];
                        // Only the first subset is read. Its xmlb64 item carries the whole DataSet
                        // as Base64 text, which is decoded to bytes and loaded with
                        // DataSet.ReadXml from a MemoryStream.
                        for (int j = 0; j < setres.Count; j++)
                        {
                            switch (setres[j].Key)
                            {
                                case "xmlb64":
                                    string b64val = lanvaria.Classes.CMapperXmlItem.GetNameValue(setres[j]);
                                    byte[] buf_xml = Convert.FromBase64String(b64val);
                                    MemoryStream stream = new MemoryStream(buf_xml);
                                    // dataset is assigned before ReadXml runs. If ReadXml throws,
                                    // the catch returns false while dataset already refers to the
                                    // new DataSet, so callers should go by the return value and
                                    // not by dataset being null.
                                    dataset = new DataSet();
                                    dataset.ReadXml(stream);
                                    stream.Close();
                                    // The first xmlb64 item ends the method; any later items in
                                    // the subset are not looked at.
                                    return true;
                            }
                        }
                    }
                    // Reached when the subset has no xmlb64 item. The call counts as a success but
                    // dataset is still null, so callers must check dataset as well as the return
                    // value.
                    return true;

                }
                // No reply set named dbdataset was found.
                return false;
            }
            catch (Exception) { } finally {  }
            // Reached only after an exception. The empty catch keeps the failure from reaching the
            // caller.
            return false;
        }

        /// <summary>
        /// Выполнить хранимую процедуру на произвольной БД
        /// </summary>
        /// <param name="connectionstring">Строка подключения (ODBC)</param>
        /// <param name="sqltext">Выполняемый текст</param>
        /// <param name="dataset">Результат зароса</param>
        /// <returns>True - выполнено, иначе - False</returns>
        public static bool ExecDbProcOther(string connectionstring, string sqltext, out DataSet dataset)
        {
            // Follows the same flow as ExecDbProcSelf, with the set named dbarbitrarydataset. The
            // connection string is sent as a plain item next to the Base64 SQL text.
            dataset = null;
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "dbarbitrarydataset";
                setSend.IdName = "0";
                // direction is always sent as the string "2"; callers cannot change it.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("direction", "2"));
                // The connection string goes out unencoded. The SQL text on the next line gets the
                // same UTF-8 and Base64 treatment as in ExecDbProcSelf.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("connectionstring", connectionstring));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("sqltextb64utf8", Convert.ToBase64String(Encoding.UTF8.GetBytes(sqltext))));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    // Only a reply set named dbarbitrarydataset is read. The first one found
                    // decides the result, and with none the method returns false.
                    if (setCollectionResult[i].Name != "dbarbitrarydataset") { continue; }

                    int resultcode = 0;
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    // A non-integer value under resultcode or sqlresultcode makes int.Parse throw,
                    // which ends in false through the catch. Only sqlresultcode is used for the
                    // check.
                    for (int j = 0; j < set.Count; j++)
                    {
                        switch (set[j].Key)
                        {
                            case "resultcode":
                                int.Parse(set[j].Value);
                                break;
                            case "sqlresultcode":
                                resultcode = int.Parse(set[j].Value);
                                break;
                        }
                    }

                    // A nonzero sqlresultcode fails the call with dataset still null. A missing
                    // key counts as 0.
                    if (resultcode != 0)
                    {
                        return false;
                    }

                    //////////////////////////////////////////////////////////////////////////

                    if (set.SubSets.Count >= 0)
                    {
                        //////////////////////////////////////////////////////////////////////////
                        // Only 1 subset is supported by format
                        lanvaria.Classes.CMapperXmlItemSet setres = set.SubSets[0];
                        // The DataSet is rebuilt from the first xmlb64 item of the first subset,
                        // exactly as in ExecDbProcSelf.
                        for (int j = 0; j < setres.Count; j++)
                        {
                            switch (setres[j].Key)
                            {
                                case "xmlb64":
                                    string b64val = lanvaria.Classes.CMapperXmlItem.GetNameValue(setres[j]);
                                    byte[] buf_xml = Convert.FromBase64String(b64val);
                                    MemoryStream stream = new MemoryStream(buf_xml);
                                    dataset = new DataSet();
                                    // If ReadXml throws here, false is returned with dataset
                                    // already assigned.
                                    dataset.ReadXml(stream);
                                    stream.Close();
                                    return true;
                            }
                        }
                    }
                    // A successful reply with no xmlb64 item gives true with dataset still null.
                    return true;

                }
                return false;
            }
            catch (Exception) { } finally { }
            // Any exception ends here as false.
            return false;
        }

        /// <summary>
        /// Получить ключ из файла конфигурации
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns>Значение или Null</returns>
        public static string GetConfigurationValue(string key)
        {
            // Returns null on every failure and also when the value is empty. Callers therefore
            // cannot tell a missing key, an empty setting and a failed request apart.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getconfigvalue";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("configkey", key));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getconfigvalue") { continue; }

                    int resultcode = 0;
                    // Both locals are filled from the first getconfigvalue set only. If a key
                    // repeats in that set, the last occurrence wins.
                    string returnvalue = null;

                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        switch (set[j].Key)
                        {
                            case "resultcode":
                                // A non-integer resultcode throws here and the catch returns null.
                                resultcode = int.Parse(set[j].Value);
                                break;
                            case "returnvalue":
                                returnvalue = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                                break;
                        }
                    }

                    // Success here is resultcode exactly 100, not 0 as in the database methods. A
                    // reply with no resultcode keeps the default 0 and so yields null.
                    if (resultcode != 100)
                    {
                        return null;
                    }

                    // An empty string is turned into null, so a non-null return always has at
                    // least one character.
                    return string.IsNullOrEmpty(returnvalue) ? null : returnvalue;
                }
                return null;
            }
            catch (Exception) { } finally { }
            return null;
        }

        /// <summary>
        /// Получить общепринятые пути
        /// </summary>
        /// <returns>Список в виде Хеш-таблицы</returns>
        public static System.Collections.Hashtable GetPath()
        {
            // Builds a table of every item in the first reply set named getpath. null is returned
            // only when the request fails or no such set exists.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getpath";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getpath") { continue; }

                    // Each item becomes an entry keyed by its Key, and a repeated key keeps the
                    // last value. A getpath set with no items gives an empty table, not null.
                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    return result;
                }
                // No getpath set was in the reply.
                return null;
            }
            catch (Exception) { } finally {  }
            return null;
        }

        /// <summary>
        ///  Произвести запись в лог сервера LanvaRia WebClientList
        /// </summary>
        /// <param name="type">0 - Информация, 1 - Ошибка</param>
        /// <param name="text">Текст</param>
        public static bool Log(int type, string text)
        {
            // text must not be null, because Encoding.UTF8.GetBytes throws on null. The catch then
            // returns false and nothing is sent.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "log";
                setSend.IdName = "0";
                // type goes out as the integer passed in. Its range is not checked here.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("type", type));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("logstringb64utf8", Convert.ToBase64String(Encoding.UTF8.GetBytes(text))));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                // true means only that a reply came back. Its contents are not examined, so a
                // server-side logging failure still returns true.
                return true;
            }
            catch (Exception) { } finally { }
            return false;
        }

        /// <summary>
        /// Получить версию продукта
        /// </summary>
        /// <returns>Версия продукта</returns>
        public static string GetVersion()
        {
            // Returns null when the request fails or no getversion set comes back. Otherwise it
            // returns the version item, with "" passed to IsNullString as the fallback.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getversion";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getversion") { continue; }

                    // All items are copied into a table first, and then only the version key is
                    // read. Other items in the reply are ignored.
                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // If the set has no version item, the lookup yields null and the "" fallback
                    // applies.
                    return lanvaria.Objects.Utils.IsNullString(result["version"], "");
                }
                return null;
            }
            catch (Exception) { } finally {  }
            return null;
        }

        /// <summary>
        /// Получить серийный номер продукта
        /// </summary>
        /// <returns>Серийный номер</returns>
        public static string GetSerial()
        {
            // The command sent is getkeyid, and the answer is read from the keyid item of the
            // matching reply set.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getkeyid";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getkeyid") { continue; }

                    // As in GetVersion, items go into a table and only one key is taken from it.
                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // "" is the fallback when keyid is absent, while null is reserved for a failed
                    // request.
                    return lanvaria.Objects.Utils.IsNullString(result["keyid"], "");
                }
                return null;
            }
            catch (Exception) { } finally { }
            return null;
        }

        /// <summary>
        /// Получить информацию о лицензии продукта
        /// </summary>
        /// <returns>Текст лицензии</returns>
        public static System.Collections.Hashtable GetLicense()
        {
            // Sends getlicense with no filter items. The reply's json item is parsed into a
            // Hashtable.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getlicense";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                // Unlike the table-building methods, a getlicense set without a json item does not
                // end the search. The outer loop moves on to any further getlicense set before
                // returning null.
                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getlicense") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        switch (set[j].Key)
                        {
                            // The json text is parsed by ParserJSON.Parse. If the result is not a
                            // Hashtable, the as cast gives null, and that null is returned at once
                            // without looking at other sets.
                            case "json":
                                string json = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                                object oret = lanvaria.Objects.ParserJSON.Parse(json);
                                System.Collections.Hashtable htab = oret as System.Collections.Hashtable;
                                return htab;
                        }
                    }
                }
                return null;
            }
            catch (Exception) { } finally { }
            // A JSON parse that throws ends here as null.
            return null;
        }

        /// <summary>
        /// Uses the same reply handling as the parameterless GetLicense and adds three request
        /// items: products as given, plus skipempties and printdescription sent as 1 or 0.
        /// skipempties travels under the key skipzeroes.
        /// </summary>
        public static System.Collections.Hashtable GetLicense(string products, bool skipempties, bool printdescription)
        {
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getlicense";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("products", products));
                // The bool is sent as the integer 1 for true and 0 for false, and printdescription
                // is sent the same way below.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("skipzeroes", skipempties?1:0));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("printdescription", printdescription ? 1 : 0));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getlicense") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        switch (set[j].Key)
                        {
                            // The first json item in the first getlicense set that has one is
                            // parsed and returned. Anything that is not a Hashtable becomes null.
                            case "json":
                                string json = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                                object oret = lanvaria.Objects.ParserJSON.Parse(json);
                                System.Collections.Hashtable htab = oret as System.Collections.Hashtable;
                                return htab;
                        }
                    }
                }
                return null;
            }
            catch (Exception) { } finally { }
            return null;
        }

        /// <summary>
        /// Получить текущий язык
        /// </summary>
        /// <returns>буквенный код</returns>
        public static string GetCurrentLang()
        {
            // Returns the langcode item of the first getcurrentlanguage reply set. The result is
            // "" if that item is missing and null if the request fails.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "getcurrentlanguage";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "getcurrentlanguage") { continue; }

                    // Every item is copied into the table, but only langcode is used.
                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    return lanvaria.Objects.Utils.IsNullString(result["langcode"], "");
                }
                return null;
            }
            catch (Exception) { } finally {  }
            return null;
        }

        /// <summary>
        /// Обновить или создать объект сессии
        /// </summary>
        /// <param name="sessionid">идентификатор</param>
        /// <param name="userid">идентификатор пользователя</param>
        /// <param name="httpremoteaddress">ip адрес удаленного пользователя</param>
        /// <param name="storeintervalms">время в миллисекундах для одной записи</param>
        /// <param name="storetag">произвольная строка</param>
        /// <param name="createifnotexist">создать при отсутствии</param>
        /// <returns>идентификатор</returns>
        public static string UpdateHttpSession(string sessionid, Guid userid, string httpremoteaddress, uint storeintervalms, string storetag, bool createifnotexist)
        {
            // Creates or refreshes a session record on the server and returns the session id taken
            // from the reply. The result is null on failure and "" when the reply has no
            // sessionid.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "updatehttpsession";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("sessionid", sessionid));
                // userid goes out as a Guid value, and httpremoteaddress and storetag are sent as
                // given.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("userid", userid));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("httpremoteaddress", httpremoteaddress));
                // The interval goes under the key storeinterval as the unsigned value passed in.
                // Only the parameter name says it is in milliseconds.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("storeinterval", storeintervalms));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("storetag", storetag));
                // createifnotexist is sent as 1 or 0.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("createifnotexist", createifnotexist?1:0));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return null; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "updatehttpsession") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // The id comes from the reply, not from the sessionid argument, so callers
                    // should use the returned value.
                    return lanvaria.Objects.Utils.IsNullString(result["sessionid"], "");
                }
                return null;
            }
            catch (Exception) { } finally { }
            return null;
        }

        /// <summary>
        /// Удалить объекты сессий по метке
        /// </summary>
        /// <param name="storetag">произвольная строка</param>
        /// <returns>количество удаленных объектов</returns>
        public static int RemoveHttpSessionByTag(string storetag)
        {
            // Returns the count reported by the server. -1 is used for every failure, so 0 means
            // the request succeeded and nothing was removed.
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "removehttpsessionbytag";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("storetag", storetag));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return -1; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "removehttpsessionbytag") { continue; }

                    // All items are copied, and only removedcount is read from the table.
                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // A reply without removedcount falls back to -1, the same value used for a
                    // failed request.
                    return lanvaria.Objects.Utils.IsNullInt(result["removedcount"], -1);
                }
                return -1;
            }
            catch (Exception) { } finally { }
            return -1;
        }

        /// <summary>
        /// Asks the server to update a plugin from the archive at archivefilepath. Both async and
        /// removefileafterupdate are fixed at 1, so callers cannot choose a synchronous update or
        /// keep the file.
        /// </summary>
        public static bool UpdatePlugin(string archivefilepath)
        {
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "updatepluginfrompath";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("path", archivefilepath));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("async", 1));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("removefileafterupdate", 1));

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    // Only the first updatepluginfrompath reply set is read.
                    if (setCollectionResult[i].Name != "updatepluginfrompath") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // The result is the reply's success item, with false as the fallback. False
                    // therefore covers a reported failure, a missing item and any failed step.
                    return lanvaria.Objects.Utils.IsNullBool(result["success"], false);
                }
                return false;
            }
            catch (Exception) { } finally { }
            return false;
        }

        /// <summary>
        /// Sends the reloadpbxss command with no arguments and returns the success item of the
        /// first matching reply set. It returns false on any failure.
        /// </summary>
        public static bool ReloadPBXSS()
        {
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "reloadpbxss";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "reloadpbxss") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // A missing success item gives false, the same as a failed request.
                    return lanvaria.Objects.Utils.IsNullBool(result["success"], false);
                }
                return false;
            }
            catch (Exception) { } finally { }
            return false;
        }

        /// <summary>
        /// Запросить обновление лицензии
        /// </summary>
        public static bool DownloadLicense(string oktellversion)
        {
            // These version checks sit outside the try block, so any exception from
            // SemanticVersion reaches the caller. The version passed in is compared with the fixed
            // version 2.11.0.140704.
            SemanticVersion sem1380Version = new SemanticVersion(oktellversion);
            SemanticVersion sem2110Version = new SemanticVersion("2.11.0.140704");
            // A negative CompareTo result means the given version orders before the fixed one. In
            // that case false is returned and nothing is sent to the server; equal or higher
            // versions go on.
            int compareresult = sem1380Version.CompareTo(sem2110Version);
            if (compareresult < 0)
            {
                return false;
            }

            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "downloadlicense";
                setSend.IdName = "0";

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "downloadlicense") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetNameValue(set[j]);
                    }

                    // The reply's success item is the result, and false is the fallback when the
                    // item is missing.
                    return lanvaria.Objects.Utils.IsNullBool(result["success"], false);
                }
                return false;
            }
            catch (Exception) { } finally { }
            return false;
        }

        /// <summary>
        /// Запустить службу скриптов
        /// </summary>
        /// <param name="scriptnameorpath">название или путь</param>
        /// <param name="startparams">параметры для запуска</param>
        /// <param name="outparams">выходные параметры</param>
        /// <param name="async">запустить в качестве независимой задачи</param>
        /// <param name="timeoutsec">таймаут выполнения</param>
        /// <returns></returns>
        public static bool ExecSvcScript(string scriptnameorpath, string[] startparams, out string[] outparams, bool async, int timeoutsec)
        {
            // Set first so that every early return and the catch leave outparams null. Only a
            // fully successful start replaces it.
            outparams = null;
            try
            {
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionSend = new lanvaria.Classes.CMapperXmlItemSetCollection("query");
                lanvaria.Classes.CMapperXmlItemSet setSend = new lanvaria.Classes.CMapperXmlItemSet();
                setCollectionSend.Add(setSend);
                setSend.Name = "svcscriptstart";
                setSend.IdName = "0";
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("scriptname", scriptnameorpath));
                // async selects the startmode string "async" or "sync". timeoutsec is sent
                // unchanged under timeout.
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("startmode", async ? "async":"sync"));
                setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem("timeout", timeoutsec));
                // Parameters are numbered from 1: {"a", "b"} is sent as startparam1="a" and
                // startparam2="b". A null startparams throws here, before anything is sent, and
                // the method returns false.
                for (int i = 0; i < startparams.Length; i++)
                {
                    setSend.Add(lanvaria.Classes.CMapperXmlItem.GetItem(string.Format("startparam{0}", i+1), startparams[i]));
                }

                // Посылка и прем запроса
                lanvaria.Classes.CMapperXmlItemSetCollection setCollectionResult = m_Manager.GenerateOnQuery(setCollectionSend); if (setCollectionResult == null) { return false; }

                for (int i = 0; i < setCollectionResult.Count; i++)
                {
                    if (setCollectionResult[i].Name != "svcscriptstart") { continue; }

                    System.Collections.Hashtable result = new System.Collections.Hashtable();
                    lanvaria.Classes.CMapperXmlItemSet set = setCollectionResult[i];
                    for (int j = 0; j < set.Count; j++)
                    {
                        // Reply values here are read through CMapperXmlItem.GetValueName into the
                        // table. Repeated keys keep the last value.
                        result[set[j].Key] = lanvaria.Classes.CMapperXmlItem.GetValueName(set[j]);
                    }

                    // Two checks must both pass. started must be true, and then startresult must
                    // be exactly 0; a missing startresult falls back to -1 and fails.
                    bool started = lanvaria.Objects.Utils.IsNullBool(result["started"], false);
                    if (!started)
                    {
                        return false;
                    }

                    int startresult = lanvaria.Objects.Utils.IsNullInt(result["startresult"], -1);
                    if (startresult != 0)
                    {
                        return false;
                    }

                    // outparams always gets three entries, in the order returnvalue, returnvalue2,
                    // returnvalue3. Each missing one becomes "", whatever number of start
                    // parameters was sent.
                    string param1 = lanvaria.Objects.Utils.IsNullString(result["returnvalue"], "");
                    string param2 = lanvaria.Objects.Utils.IsNullString(result["returnvalue2"], "");
                    string param3 = lanvaria.Objects.Utils.IsNullString(result["returnvalue3"], "");

                    outparams = new string[] { param1, param2, param3 };

                    return true;
                }
                // No svcscriptstart set was in the reply, so outparams stays null.
                return false;
            }
            catch (Exception) { } finally { }
            // Any exception, including one from a null startparams, ends here as false with
            // outparams null.
            return false;
        }
	}
}
