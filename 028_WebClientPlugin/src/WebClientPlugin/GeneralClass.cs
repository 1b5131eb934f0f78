/*
 * Implements a plugin object that a host drives through string-in, XML-out methods. It describes
 * its forms and their input and output parameters, runs the selected form in PrepareShow, and
 * reacts to lifecycle messages in DoQuery. GetForms, GetInputParams, GetOutputParams and
 * PrepareShow share one rule: a form id equal to m_IdFormService selects the built-in service
 * dispatcher, and any other id is looked up among the dynamic methods. The service path decodes a
 * Base64 UTF-8 JSON request, checks a cached license result and routes the method name to a
 * Service handler. It then replies with Base64 JSON carrying result, error and errormsg. The
 * OnQuery event carries XML queries from the plugin back to the host, through GenerateOnQuery and
 * control_OnQuery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Classes;
using System.Reflection;
using System.IO;

using DWORD = System.UInt32;
using lanvaria.Objects;

namespace WebClientPlugin
{
    /// <summary>
    /// Marked serializable, but both delegate fields are excluded from serialization, so a
    /// deserialized instance starts with no OnQuery subscribers and no h_PluginQuery delegate.
    /// </summary>
    [Serializable]
    public class GeneralClass
    {
        /// <summary>
        /// Backing store for the OnQuery event; control_OnQuery and GenerateOnQuery read it
        /// directly and treat null as having no subscribers.
        /// </summary>
        [NonSerialized()]
        private PluginQueryInvoker m_OnQuery;

        /// <summary>
        /// Delegate bound to control_OnQuery, created once in the constructor.
        /// </summary>
        [NonSerialized()]
        private PluginQueryInvoker h_PluginQuery;

        /// <summary>
        /// Custom accessors update m_OnQuery with a lock-free compare-and-swap loop, so concurrent
        /// add and remove calls do not overwrite each other's subscriber changes.
        /// </summary>
        public event PluginQueryInvoker OnQuery
        {
            add
            {
                // Take a snapshot and build the combined delegate from it; publish the result only
                // if m_OnQuery still equals the snapshot, otherwise retry against the newer value.
                PluginQueryInvoker current = m_OnQuery;
                PluginQueryInvoker snapshot;
                do
                {
                    snapshot = current;
                    PluginQueryInvoker updated = (PluginQueryInvoker)Delegate.Combine(snapshot, value);
                    // CompareExchange returns the value that was in the field before the call; if
                    // it equals the snapshot the swap took effect and the loop ends, otherwise
                    // another thread changed the field first.
                    current = Interlocked.CompareExchange<PluginQueryInvoker>(ref m_OnQuery, updated, snapshot);
                }
                while (current != snapshot);
            }
            // Same retry loop as add, but with Delegate.Remove; removing a handler that is not
            // subscribed leaves the delegate unchanged, and removing the last one stores null.
            remove
            {
                PluginQueryInvoker current = m_OnQuery;
                PluginQueryInvoker snapshot;
                do
                {
                    snapshot = current;
                    PluginQueryInvoker updated = (PluginQueryInvoker)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange<PluginQueryInvoker>(ref m_OnQuery, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        /// <summary>
        /// Set by the first 'started' message in DoQuery so the installer steps run once per
        /// instance; later 'started' messages return immediately.
        /// </summary>
        private volatile bool m_PluginStartedHandled = false;

        /// <summary>
        /// Id of the built-in service form; GetForms lists it first, and the parameter and
        /// execution methods compare the requested idform against it to choose the service path
        /// over the dynamic-method path.
        /// </summary>
        private Guid m_IdFormService = new Guid("9E37F832-5429-49FA-8353-9E6C4FFA805E");

        /// <summary>
        /// True until the first CheckLicense call, forcing that call to query the license whatever
        /// the elapsed-tick comparison says.
        /// </summary>
        private volatile bool m_FirstLicenseCheck = true;
        /// <summary>
        /// Cached outcome of the last license query; it also selects the cache lifetime in
        /// CheckLicense: 3600000 ms (one hour) when granted and 20000 ms (twenty seconds) when
        /// denied, so a denial is rechecked much sooner.
        /// </summary>
        private bool m_AllowLicense = false;
        /// <summary>
        /// Environment.TickCount at the last license query, stored as an unsigned 32-bit value so
        /// the subtraction in CheckLicense stays correct when the tick counter wraps.
        /// </summary>
        private volatile DWORD m_LastLicenseCheckTick = 0;

        /// <summary>
        /// Registers this instance with Service and QueryToServer first. It then sets the JSON
        /// options on the ParserJSON type rather than on an instance, so every ParserJSON caller in
        /// the process shares them.
        /// </summary>
        public GeneralClass()
        {
            h_PluginQuery = new PluginQueryInvoker(control_OnQuery);
            
            Service.Init(this);
            QueryToServer.Init(this);
            
            ParserJSON.UseIndents = false;
            ParserJSON.UseUnicodeEscape = false;
        }

        /// <summary>
        /// Fixed identity of the plugin, separate from the form ids it exposes; each call returns a
        /// new but equal Guid.
        /// </summary>
        public Guid GetId()
        {
            return new Guid("C71615EA-8088-440B-AF71-ED5EBFF395D8");
        }


        /// <summary>
        /// Ignores the version the caller reports and answers with the same fixed interface number
        /// every time.
        /// </summary>
        public int GetInterfaceVersion(int lastknownversion)
        {
            return 81022;
        }

        /// <summary>
        /// Returns the appVersion from WWW/manifest.json. Falls back to the built-in default when
        /// the file is missing, its JSON is not an object, or appVersion is absent or blank.
        /// </summary>
        public string GetModuleVersion()
        {
            // Use simple version file WWW/manifest.json, {folder}/WWW/manifest.json
            const string loc_VersionDefault = "1.0.2";

            string version = loc_VersionDefault;
            
            // Uses the location of the plugin assembly itself, not the host process. For example,
            // a plugin at C:\Plugins\WebClient\WebClientPlugin.dll reads
            // C:\Plugins\WebClient\WWW\manifest.json.
            string asmpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string folder = Path.GetDirectoryName(asmpath);
            string path = Path.Combine(folder, "WWW");
            string file = Path.Combine(path, "manifest.json");

            // ReadTextFileUTF8 sits outside the try block, so an error while reading the file is
            // not caught here; only parsing and version handling are guarded.
            if (File.Exists(file))
            {
                string text = FileOperator.ReadTextFileUTF8(file);
                try
                {
                    object res = ParserJSON.Parse(text);
                    Hashtable manifest = res as Hashtable;
                    string manifestVersion = Utils.IsNullString(manifest["appVersion"], "");
                    if (!String.IsNullOrWhiteSpace(manifestVersion))
                    {
                        // The SemanticVersion object is not kept. If its constructor throws for
                        // this string, the empty catch swallows the exception and the default
                        // version is returned instead of the manifest value.
                        SemanticVersion semVersion = new SemanticVersion(manifestVersion);
                        return manifestVersion;
                    }
                }
                catch
                {
                }
            }

            return version;
        }

        public string GetModuleName()
        {
            return "WebClient service plugin";
        }

        /// <summary>
        /// Passes the database update string produced by Installer to the host unchanged.
        /// </summary>
        public string GetDBUpdate()
        {
            // выдать строку updatedbds для обновления базы данных и обьединения её с базой ядра
            return Installer.GetDbUpdateString();
        }


        /// <summary>
        /// Builds the list of selectable forms: the service form first, then one entry per dynamic
        /// method, each with controltype none and module scriptcomponent.
        /// </summary>
        public string GetForms()
        {
            // выдать строку с описанием форм настроек
            CMapperXmlItemSetCollection icoll = new CMapperXmlItemSetCollection("forms");
            CMapperXmlItemSet iset = new CMapperXmlItemSet();
            icoll.Add(iset);
            // These id values are what GetInputParams, GetOutputParams and PrepareShow later
            // compare the incoming idform against.
            iset.Add(CMapperXmlItem.GetItem("id", m_IdFormService.ToString()));
            iset.Add(CMapperXmlItem.GetItem("name", "Dynamic method"));
            iset.Add(CMapperXmlItem.GetItem("description", "Provides service functions of webclient"));
            iset.Add(CMapperXmlItem.GetItem("controltype", 2, "none"));
            iset.Add(CMapperXmlItem.GetItem("module", 2, "scriptcomponent"));

            // Any exception while listing dynamic methods is swallowed, so the host still receives
            // the service form and whatever entries were added before the failure.
            try
            {
                List<DynamicMethods.DynMethodInfo> dlist = DynamicMethods.DynMethodService.GetDynamicMethodsAll();
                if (dlist != null && dlist.Count > 0)
                {
                    for (int i = 0; i < dlist.Count; i++)
                    {
                        DynamicMethods.DynMethodInfo dinfo = dlist[i];

                        iset = new CMapperXmlItemSet();
                        icoll.Add(iset);
                        iset.Add(CMapperXmlItem.GetItem("id", dinfo.Id.ToString()));
                        // The format places ModuleCode before Name: for ModuleCode 'CRM' and Name
                        // 'Export', the displayed name is 'CRM. Export'.
                        iset.Add(CMapperXmlItem.GetItem("name", String.Format("{1}. {0}", dinfo.Name, dinfo.ModuleCode)));
                        iset.Add(CMapperXmlItem.GetItem("description", dinfo.Description));
                        iset.Add(CMapperXmlItem.GetItem("controltype", 2, "none"));
                        iset.Add(CMapperXmlItem.GetItem("module", 2, "scriptcomponent"));
                    }
                }
            }
            catch
            {
            }


            return icoll.WriteToXml("availableforms");
        }

        /// <summary>
        /// Describes the input parameters of the form named by idform. Returns a fixed sample list
        /// when no valid id is found, the method and inputdata strings for the service form, or the
        /// parameters declared by the matching dynamic method.
        /// </summary>
        public string GetInputParams(string xml)
        {
            // выдать информацию о входных параметрах
            CMapperXmlItemSetCollection iparams = new CMapperXmlItemSetCollection("inputparams");
            Guid idform = Guid.Empty;
            CMapperXmlItemSetCollection icoll;
            CMapperXmlItemSet iset;
            bool idform_invalid = true;
            int i;
            CMapperXmlItem item;
            string idform_str;

            // A null collection is treated like a missing id and leads to the sample parameter
            // list.
            icoll = CMapperXmlItemSetCollection.FromXml(xml);
            if (icoll == null)
                idform_invalid = true;
            else
            {
                // Only the first item set is searched for idform; items in any other set are
                // ignored.
                iset = icoll[0];
                for (i = 0; i < iset.Count; i++)
                {
                    item = iset[i];
                    switch (item.Key.ToLower())
                    {
                        case "idform":
                            {
                                // A value that is not a valid Guid makes the constructor throw;
                                // the catch leaves idform as Guid.Empty, which the check below
                                // treats as invalid.
                                idform_str = CMapperXmlItem.GetValueName(item);
                                try
                                {
                                    idform = new Guid(idform_str);
                                }
                                catch
                                {
                                }
                            }
                            break;
                    }
                }

                if (idform == Guid.Empty)
                    idform_invalid = true;
                else
                    idform_invalid = false;
            }

            // The sample list shows one parameter of each kind with paramtype codes 1, 2, 5, 4, 6
            // and 7: string, int, table, argument, tablequery with an embedded query, and
            // fixedlist with inline categories.
            if (idform_invalid)
            {
                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "operator"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Оператор"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Имя текущего оператора"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "clientid"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 2, "int"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Код клиента"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Код обрабатываемого клиента"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "clientname"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Имя клиента"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Имя обрабатываемого клиента"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "products"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 5, "table"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Товары"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Набор товаров (Id, Name, Set)"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "arbitraryarg"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 4, "argument"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Какой нибудь аргумент"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Будет отображен на форме в заголовке просто"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "users"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 6, "tablequery"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Пользователи"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Пользователи (Id, Name)"));

                // A tablequery parameter carries its data source as a 'query' subset holding a
                // connection type, an empty connection string and the SQL text.
                iset.SubSets.Name = "query";
                CMapperXmlItemSet iset2 = new CMapperXmlItemSet();
                iset.SubSets.Add(iset2);
                iset2.Name = "query";
                iset2.Add(CMapperXmlItem.GetItem("connectiontype", "1", "sql"));
                iset2.Add(CMapperXmlItem.GetItem("connectionstring", ""));
                iset2.Add(CMapperXmlItem.GetItem("sqltext", "Select Id, Name From A_Users"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "categories"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 7, "fixedlist"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Варианты"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Категории"));

                // A fixedlist parameter lists its choices as 'category' subsets, each identified
                // by IdName and repeating that value in its id item.
                iset.SubSets.Name = "categories";
                iset2 = new CMapperXmlItemSet();
                iset.SubSets.Add(iset2);
                iset2.Name = "category";
                iset2.IdName = "0";
                iset2.Add(CMapperXmlItem.GetItem("id", "0"));
                iset2.Add(CMapperXmlItem.GetItem("name", "Товары"));

                iset2 = new CMapperXmlItemSet();
                iset.SubSets.Add(iset2);
                iset2.Name = "category";
                iset2.IdName = "1";
                iset2.Add(CMapperXmlItem.GetItem("id", "1"));
                iset2.Add(CMapperXmlItem.GetItem("name", "Услуги"));

                return iparams.WriteToXml("input");
            }

            // The service form has exactly two inputs, both strings: the method name and the JSON
            // request, encoded as UTF-8 and then Base64, which PrepareShow decodes.
            if (idform.Equals(m_IdFormService) || idform.Equals(Guid.Empty))
            {
                //service - methodstr, contentkeyinfo
                CMapperXmlItemSet iset2 = new CMapperXmlItemSet();
                iset2 = new CMapperXmlItemSet();
                iparams.Add(iset2);
                iset2.Add(CMapperXmlItem.GetItem("paramkey", "method"));
                iset2.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                iset2.Add(CMapperXmlItem.GetItem("paramname", "1. Method"));
                iset2.Add(CMapperXmlItem.GetItem("paramdescription", "Method string parameter"));

                iset2 = new CMapperXmlItemSet();
                iparams.Add(iset2);
                iset2.Add(CMapperXmlItem.GetItem("paramkey", "inputdata"));
                iset2.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                iset2.Add(CMapperXmlItem.GetItem("paramname", "2. Input data"));
                iset2.Add(CMapperXmlItem.GetItem("paramdescription", "Base64 over Utf-8 encoded json parameter object"));
            }
            else
            {
                // An id that matches no dynamic method produces an empty inputparams collection
                // rather than an error.
                DynamicMethods.DynMethodInfo dinfo = DynamicMethods.DynMethodService.GetDynamicMethod(idform, false);
                if (dinfo != null)
                {
                    Hashtable hparamdesc;
                    string paramkey;
                    string paramtype;
                    int paramdatatype;
                    string paramName;
                    string paramDescr;

                    for (int j = 0; j < dinfo.InputParams.Count; j++)
                    {
                        hparamdesc = dinfo.InputParams[j];

                        // A parameter without a key falls back to its 1-based position, so the
                        // third keyless parameter gets key '3'. GetOutputParams and PrepareShow
                        // apply the same rule to output parameters.
                        paramkey = Utils.IsNullString(hparamdesc["key"], (j + 1).ToString());

                        paramtype = Utils.IsNullString(hparamdesc["type"], "any");
                        // Maps the declared type name, without regard to case, to the host's
                        // paramtype code. The codes are 1 for string, 2 for any numeric name, 3
                        // for datetime, 7 for list, and 4 for arg, any and every unrecognised
                        // name. For example, 'Decimal' gives 2 and 'bool' gives 4; the declared
                        // type name is passed alongside the code.
                        paramdatatype = 4;
                        switch (paramtype.ToLower())
                        {
                            case "string":
                                paramdatatype = 1;
                                break;
                            case "int":
                            case "float":
                            case "double":
                            case "int64":
                            case "uint":
                            case "decimal":
                            case "num":
                            case "number":
                            case "numeric":
                                paramdatatype = 2;
                                break;
                            case "datetime":
                                paramdatatype = 3;
                                break;
                            case "list":
                                paramdatatype = 7;
                                break;
                            case "arg":
                                paramdatatype = 4;
                                break;
                            case "any":
                                paramdatatype = 4;
                                break;
                            default:
                                paramdatatype = 4;
                                break;
                        }

                        // The name lookup tries a plain string first, then a language table
                        // through Service.GetLangValue, and finally '?', so every listed parameter
                        // has a visible name.
                        paramName = Utils.IsNullStringStrict(hparamdesc["name"], "");
                        if (string.IsNullOrEmpty(paramName))
                            paramName = Service.GetLangValue(hparamdesc["name"] as Hashtable);
                        if (string.IsNullOrEmpty(paramName))
                            paramName = "?";

                        // The description uses the same string-then-language-table lookup but has
                        // no '?' fallback, so it can be left without text.
                        paramDescr = Utils.IsNullStringStrict(hparamdesc["description"], "");
                        if (string.IsNullOrEmpty(paramDescr))
                            paramDescr = Service.GetLangValue(hparamdesc["description"] as Hashtable);

                        CMapperXmlItemSet iset2 = new CMapperXmlItemSet();
                        iparams.Add(iset2);
                        iset2.Add(CMapperXmlItem.GetItem("paramkey", paramkey));
                        iset2.Add(CMapperXmlItem.GetItem("paramtype", paramdatatype, paramtype));
                        // Display names are prefixed with the 1-based position: a second parameter
                        // named 'Amount' shows as '2. Amount'.
                        iset2.Add(CMapperXmlItem.GetItem("paramname", string.Format("{0}. {1}", (j + 1), paramName)));
                        iset2.Add(CMapperXmlItem.GetItem("paramdescription", paramDescr));

                        // For list parameters, all choices go into a single subset, with an id
                        // item and then a name item added for each valid entry. The choices are
                        // therefore paired by order, not by separate subsets.
                        if (paramdatatype == 7)
                        {
                            // Categories
                            CMapperXmlItemSet icatset2 = new CMapperXmlItemSet();
                            iset2.SubSets.Add(icatset2);
                            // A missing or non-list items value leaves the subset empty. Entries
                            // that are not objects or have a blank id are skipped, and a missing
                            // name becomes '?'.
                            IList catlist = hparamdesc["items"] as IList;
                            if (catlist != null)
                            {
                                for (int k = 0; k < catlist.Count; k++)
                                {
                                    Hashtable hcat = catlist[k] as Hashtable;
                                    if (hcat != null)
                                    {
                                        string hcat_id = Utils.IsNullString(hcat["id"], "");
                                        if (!String.IsNullOrWhiteSpace(hcat_id))
                                        {
                                            icatset2.Add(CMapperXmlItem.GetItem("id", hcat_id));
                                            string hcat_name = Utils.IsNullStringStrict(hcat["name"], "");
                                            if (string.IsNullOrEmpty(hcat_name))
                                                hcat_name = Service.GetLangValue(hcat["name"] as Hashtable);
                                            if (string.IsNullOrEmpty(hcat_name))
                                                hcat_name = "?";
                                            icatset2.Add(CMapperXmlItem.GetItem("name", hcat_name));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return iparams.WriteToXml("input");
        }

        /// <summary>
        /// Mirrors GetInputParams for outputs, with the same idform parsing. A missing id gives a
        /// fixed sample list, the service form gives a single Base64 JSON string, and any other id
        /// gives the declared outputs of the dynamic method.
        /// </summary>
        public string GetOutputParams(string xml)
        {
            // выдать информацию о выходных параметрах
            CMapperXmlItemSetCollection iparams = new CMapperXmlItemSetCollection("outputparams");
            Guid idform = Guid.Empty;
            CMapperXmlItemSetCollection icoll;
            CMapperXmlItemSet iset;
            bool idform_invalid = true;
            int i;
            CMapperXmlItem item;
            string idform_str;

            icoll = CMapperXmlItemSetCollection.FromXml(xml);
            if (icoll == null)
                idform_invalid = true;
            else
            {
                iset = icoll[0];
                for (i = 0; i < iset.Count; i++)
                {
                    item = iset[i];
                    switch (item.Key.ToLower())
                    {
                        case "idform":
                            {
                                idform_str = CMapperXmlItem.GetValueName(item);
                                try
                                {
                                    idform = new Guid(idform_str);
                                }
                                catch
                                {
                                }
                            }
                            break;
                    }
                }

                if (idform == Guid.Empty)
                    idform_invalid = true;
                else
                    idform_invalid = false;
            }

            // The sample outputs include a datetime parameter that also states the dd.MM.yyyy
            // HH:mm:ss format for its value.
            if (idform_invalid)
            {
                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "selectedproduct"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 2, "int"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Выбранный товар"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Код (id) выбранного товара"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "info"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 4, "variable"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Какое нибудь значение"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Чтобы в сценарии всплыло как уведомление следующим компонентом после завершения работы с формой"));

                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "dt"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 3, "datetime"));
                iset.Add(CMapperXmlItem.GetItem("datetimeformat", "dd.MM.yyyy HH:mm:ss"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "Время показа"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "дата время тест"));

                return iparams.WriteToXml("output");
            }

            // outputdata is the only service output; PrepareShow fills it with the Base64-encoded
            // UTF-8 JSON reply.
            if (idform.Equals(m_IdFormService) || idform.Equals(Guid.Empty))
            {
                iset = new CMapperXmlItemSet();
                iparams.Add(iset);
                iset.Add(CMapperXmlItem.GetItem("paramkey", "outputdata"));
                iset.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                iset.Add(CMapperXmlItem.GetItem("paramname", "1. Output data"));
                iset.Add(CMapperXmlItem.GetItem("paramdescription", "Base64 over Utf-8 encoded json result object"));
            }
            else
            {
                DynamicMethods.DynMethodInfo dinfo = DynamicMethods.DynMethodService.GetDynamicMethod(idform, false);
                if (dinfo != null)
                {
                    Hashtable hparamdesc;
                    string paramkey;
                    string paramtype;
                    int paramdatatype;
                    string paramName;
                    string paramDescr;

                    for (int j = 0; j < dinfo.OutputParams.Count; j++)
                    {
                        hparamdesc = dinfo.OutputParams[j];

                        paramkey = Utils.IsNullString(hparamdesc["key"], (j + 1).ToString());

                        // Output types default to 'var' instead of 'any', and there is no code 7
                        // case here, so a 'list' output falls into the default code 4.
                        paramtype = Utils.IsNullString(hparamdesc["type"], "var");
                        paramdatatype = 4;
                        switch (paramtype.ToLower())
                        {
                            case "string":
                                paramdatatype = 1;
                                break;
                            case "int":
                            case "float":
                            case "double":
                            case "int64":
                            case "uint":
                            case "decimal":
                            case "num":
                            case "number":
                            case "numeric":
                                paramdatatype = 2;
                                break;
                            case "datetime":
                                paramdatatype = 3;
                                break;
                            case "var":
                                paramdatatype = 4;
                                break;
                            case "any":
                                paramdatatype = 4;
                                break;
                            default:
                                paramdatatype = 4;
                                break;
                        }

                        paramName = Utils.IsNullStringStrict(hparamdesc["name"], "");
                        if (string.IsNullOrEmpty(paramName))
                            paramName = Service.GetLangValue(hparamdesc["name"] as Hashtable);
                        if (string.IsNullOrEmpty(paramName))
                            paramName = "?";

                        paramDescr = Utils.IsNullStringStrict(hparamdesc["description"], "");
                        if (string.IsNullOrEmpty(paramDescr))
                            paramDescr = Service.GetLangValue(hparamdesc["description"] as Hashtable);

                        // Unlike list inputs, outputs never get a categories subset.
                        iset = new CMapperXmlItemSet();
                        iparams.Add(iset);
                        iset.Add(CMapperXmlItem.GetItem("paramkey", paramkey));
                        iset.Add(CMapperXmlItem.GetItem("paramtype", paramdatatype, paramtype));
                        iset.Add(CMapperXmlItem.GetItem("paramname", string.Format("{0}. {1}", (j + 1), paramName)));
                        iset.Add(CMapperXmlItem.GetItem("paramdescription", paramDescr));

                    }
                }
            }

            return iparams.WriteToXml("output");
        }

        /// <summary>
        /// Has no design view and answers with an empty string.
        /// </summary>
        public string ShowDesign(string xml)
        {
            // вывести форму в режиме дизайна,
            // например тестовой страницы

            return "";
        }

        /// <summary>
        /// Runs the selected form. It collects every plain item into cparams and every parameter
        /// value under the 'input' set into funcparams, then serves a service request or executes a
        /// dynamic method. The result comes back wrapped in a 'result' XML document.
        /// </summary>
        public string PrepareShow(string xml)
        {
            Guid idform = Guid.Empty;

            CMapperXmlItemSetCollection iparams = CMapperXmlItemSetCollection.FromXml(xml);
            Hashtable cparams = new Hashtable();
            Hashtable funcparams = new Hashtable();

            if (iparams != null)
            {
                for (int i = 0; i < iparams.Count; i++)
                {
                    CMapperXmlItemSet iset = iparams[i];
                    for (int j = 0; j < iset.Count; j++)
                    {
                        CMapperXmlItem item = iset[j];

                        // Keys are compared in lower case. idform is handled separately, and every
                        // other key from any set goes into cparams, where a later duplicate
                        // overwrites an earlier one.
                        switch (item.Key.ToLower())
                        {
                            case "idform":
                                {
                                    string idform_str = CMapperXmlItem.GetValueName(item);
                                    try
                                    {
                                        idform = new Guid(idform_str);
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;

                            default:
                                cparams[item.Key.ToLower()] = CMapperXmlItem.GetValueName(item);
                                break;
                        }
                    }

                    // Only subsets of a set named 'input' (any case) are read as parameters, and
                    // only those that have an IdName. For a subset with IdName 'Method' and
                    // paramvalue 'getlicense', funcparams['method'] becomes 'getlicense'.
                    if (iset.Name != null && iset.Name.ToLower() == "input" && iset.SubSets != null)
                    {
                        for (int j = 0; j < iset.SubSets.Count; j++)
                        {
                            CMapperXmlItemSet iset3 = iset.SubSets[j];
                            if (iset3.IdName != null)
                            {
                                for (int k = 0; k < iset3.Count; k++)
                                {
                                    CMapperXmlItem item = iset3[k];
                                    switch (item.Key.ToLower())
                                    {
                                        case "paramvalue":
                                            funcparams[iset3.IdName.ToLower()] = CMapperXmlItem.GetValueName(item);
                                            break;
                                    }
                                }
                            }
                        }
                    }


                }
            }

            // An absent or unparsable idform stays Guid.Empty and is treated as a service request
            // here, unlike GetInputParams and GetOutputParams, which answer it with sample lists.
            if (idform.Equals(m_IdFormService) || idform.Equals(Guid.Empty))
            {
                Hashtable hresult = null;

                // Caller context supplied by the host: the user identity and, for HTTP calls, the
                // request headers and remote address. Each value has a default when absent;
                // httpaccess, for example, is false unless the item sets it.
                Guid userid = Utils.IsNullGuid(cparams["userid"], Guid.Empty);
                string userlogin = Utils.IsNullString(cparams["userlogin"], "");
                bool httpaccess = Utils.IsNullBool(cparams["httpaccess"], false);
                string httpheaders = Utils.IsNullString(cparams["httpheaders"], "");
                string httpremoteaddress = Utils.IsNullString(cparams["httpremoteaddress"], "");

                // method and inputdata are the two service inputs declared by GetInputParams, and
                // missing values become empty strings. Outside HTTP calls, an empty method ends in
                // error 102.
                string requestmethod = Utils.IsNullString(funcparams["method"], "");
                string requestinputdata = Utils.IsNullString(funcparams["inputdata"], "");
                string responseheaders = "";

                // allowMethod gates dispatch; a failed license check clears it, and so does an
                // HTTP request for a method outside the two allowed ones.
                bool allowMethod = true;
                // A denied license produces error 107 and skips decoding, dispatch and the
                // normalisation below, so the reply carries exactly these three keys.
                if (!CheckLicense())
                {
                    allowMethod = false;
                    hresult = new Hashtable();
                    hresult["result"] = 0;
                    hresult["error"] = 107;
                    hresult["errormsg"] = "OkApp license not found";
                }
                else
                {
                    Hashtable hobj = null;
                    // An empty or blank inputdata leaves hobj null, and the handlers then receive
                    // null as their request object.
                    if (!string.IsNullOrWhiteSpace(requestinputdata))
                    {
                        try
                        {
                            // The request is Base64 text of UTF-8 JSON; for example,
                            // 'eyJhIjoxfQ==' decodes to {"a":1}. Valid JSON that is not an object
                            // leaves hobj null through the as-cast.
                            string jsonobj = Encoding.UTF8.GetString(Convert.FromBase64String(requestinputdata));
                            object oobj = ParserJSON.Parse(jsonobj);

                            hobj = oobj as Hashtable;
                        }
                        catch (Exception exobj)
                        {
                            hresult = new Hashtable();
                            hresult["result"] = 0;
                            hresult["error"] = 101;
                            hresult["errormsg"] = "parsing error: " + exobj.Message;
                            // A Base64 or JSON failure jumps straight to building the reply with
                            // error 101, skipping dispatch and result normalisation.
                            goto ongetresult;
                        }
                    }

                    // Host-supplied context is written into the request object, replacing any
                    // userid, userlogin or http fields the caller put in the JSON. When userid is
                    // empty or httpaccess is false, those fields stay as the caller sent them.
                    if (hobj != null)
                    {
                        if (userid != Guid.Empty)
                        {
                            hobj["userid"] = userid;
                            hobj["userlogin"] = userlogin;
                        }

                        if (httpaccess)
                        {
                            hobj["httpaccess"] = httpaccess;
                            hobj["httpheaders"] = httpheaders;
                            hobj["httpremoteaddress"] = httpremoteaddress;
                        }
                    }

                    // Any exception thrown during the HTTP method check or inside a handler is
                    // caught below and reported as error 103 with the exception message.
                    try
                    {
                        // HTTP requests may reach only objectlogin and execmoduledbproc. Any other
                        // method name, matched case-sensitively, gets error 106 without running.
                        if (httpaccess)
                        {
                            if (allowMethod == true)
                            {
                                switch (requestmethod)
                                {
                                    case "objectlogin":
                                    case "execmoduledbproc":
                                        allowMethod = true;
                                        break;
                                    default:
                                        allowMethod = false;
                                        hresult = new Hashtable();
                                        hresult["result"] = 0;
                                        hresult["error"] = 106;
                                        hresult["errormsg"] = "undefined or unknown method";
                                        break;
                                }
                            }
                        }
                        if (allowMethod)
                        {
                            // Method names are matched exactly and case-sensitively. Several
                            // aliases map to one Service handler; for example, getsettings,
                            // getobjectprivilegesettings and getmoduleobjectprivilegesettings all
                            // call GetObjectPrivileges.
                            switch (requestmethod)
                            {
                                // The update, install, update-module and remove handlers also log
                                // their outcome at level 2, adding the error code and message only
                                // on failure.
                                case "updateapplication":
                                    {
                                        hresult = Service.UpdateApplication(hobj);
                                        bool result = Utils.IsNullBool(hresult["result"], false);
                                        int error_code = Utils.IsNullInt(hresult["error"], 0);
                                        string error_msg = Utils.IsNullString(hresult["errormsg"], "");
                                        if (result)
                                            QueryToServer.Log(2, String.Format("UpdateApplication result={0}", result));
                                        else
                                            QueryToServer.Log(2, String.Format("UpdateApplication result={0} (code={1}, msg='{2}')", result, error_code, error_msg));
                                    }
                                    break;

                                case "installmodule":
                                    {
                                        // The log names the module by its source path when one was
                                        // given, otherwise by moduleid. Both values are read only
                                        // when hobj exists, so a null request skips these lookups.
                                        string srcmoduledirpath = (hobj != null) ? Utils.IsNullString(hobj["path"], "") : "";
                                        string moduleid = (hobj != null) ? Utils.IsNullString(hobj["moduleid"], "") : "";

                                        hresult = Service.InstallModule(hobj);
                                        bool result = Utils.IsNullBool(hresult["result"], false);
                                        int error_code = Utils.IsNullInt(hresult["error"], 0);
                                        string error_msg = Utils.IsNullString(hresult["errormsg"], "");
                                        if (result)
                                            QueryToServer.Log(2, String.Format("InstallModule '{0}' result={1}", string.IsNullOrEmpty(srcmoduledirpath) ? moduleid : srcmoduledirpath, result));
                                        else
                                            QueryToServer.Log(2, String.Format("InstallModule '{0}' result={1} (code={2}, msg='{3}')", string.IsNullOrEmpty(srcmoduledirpath) ? moduleid : srcmoduledirpath, result, error_code, error_msg));
                                    }
                                    break;

                                case "updatemodule":
                                    {
                                        string srcmoduledirpath = (hobj != null) ? Utils.IsNullString(hobj["path"], "") : "";
                                        string moduleid = (hobj != null) ? Utils.IsNullString(hobj["moduleid"], "") : "";

                                        hresult = Service.UpdateModule(hobj);
                                        bool result = Utils.IsNullBool(hresult["result"], false);
                                        int error_code = Utils.IsNullInt(hresult["error"], 0);
                                        string error_msg = Utils.IsNullString(hresult["errormsg"], "");
                                        if (result)
                                            QueryToServer.Log(2, String.Format("UpdateModule '{0}' result={1}", string.IsNullOrEmpty(srcmoduledirpath) ? moduleid : srcmoduledirpath, result));
                                        else
                                            QueryToServer.Log(2, String.Format("UpdateModule '{0}' result={1} (code={2}, msg='{3}')", string.IsNullOrEmpty(srcmoduledirpath) ? moduleid : srcmoduledirpath, result, error_code, error_msg));
                                    }
                                    break;

                                case "removemodule":
                                    {
                                        string moduleid = (hobj != null) ? Utils.IsNullString(hobj["moduleid"], "") : "";

                                        hresult = Service.RemoveModule(hobj);
                                        bool result = Utils.IsNullBool(hresult["result"], false);
                                        int error_code = Utils.IsNullInt(hresult["error"], 0);
                                        string error_msg = Utils.IsNullString(hresult["errormsg"], "");
                                        if (result)
                                            QueryToServer.Log(2, String.Format("RemoveModule '{0}' result={1}", moduleid, result));
                                        else
                                            QueryToServer.Log(2, String.Format("RemoveModule '{0}' result={1} (code={2}, msg='{3}')", moduleid, result, error_code, error_msg));
                                    }
                                    break;

                                case "getinstalledmodules":
                                    hresult = Service.GetInstalledModules(hobj);
                                    break;

                                case "reloadlicense":
                                    hresult = Service.ReloadLicense(hobj);
                                    break;

                                case "checkroleprivilege":
                                    hresult = Service.CheckRolePrivilege(hobj);
                                    break;

                                case "checkmoduleprivilege":
                                    hresult = Service.CheckModulePrivilege(hobj);
                                    break;

                                case "getmoduleprivileges":
                                    hresult = Service.GetModulePrivileges(hobj);
                                    break;


                                case "getsubjects":
                                case "getobjecttypesubjects":
                                case "getmoduleobjectprivilegesubjects":
                                    hresult = Service.GetPrivilegeSubjects(hobj);
                                    break;

                                case "getprivileges":
                                case "getobjecttypeprivileges":
                                case "getmoduleobjectprivileges":
                                    hresult = Service.GetObjectTypePrivileges(hobj);
                                    break;

                                case "getobjectprivilegesforuser":
                                    hresult = Service.GetObjectPrivilegesForUser(hobj);
                                    break;

                                case "getsettings":
                                case "getobjectprivilegesettings":
                                case "getmoduleobjectprivilegesettings":
                                    hresult = Service.GetObjectPrivileges(hobj);
                                    break;

                                case "setsettings":
                                case "setobjectprivilegesettings":
                                case "setmoduleobjectprivilegesettings":
                                    hresult = Service.SetObjectPrivilege(hobj);
                                    break;

                                case "getobjectpublicaccess":
                                    hresult = Service.GetObjectPublicAccessSettings(hobj);
                                    break;

                                case "setobjectpublicaccess":
                                    hresult = Service.SetObjectPublicAccessSettings(hobj);
                                    break;

                                // These two handlers can return HTTP response headers in an
                                // internal_OutHttpHeadersRN entry. For HTTP calls that entry is
                                // removed from the JSON reply and kept in responseheaders, which
                                // later goes into the 'common' set.
                                case "objectlogin":
                                    hresult = Service.PublicAccessLogin(hobj);
                                    if (httpaccess)
                                    {
                                        responseheaders = Utils.IsNullString(hresult["internal_OutHttpHeadersRN"], "");
                                        hresult.Remove("internal_OutHttpHeadersRN");
                                    }
                                    break;

                                case "execmoduledbproc":
                                    hresult = Service.ExecModuleDbProc(hobj);
                                    if (httpaccess)
                                    {
                                        responseheaders = Utils.IsNullString(hresult["internal_OutHttpHeadersRN"], "");
                                        hresult.Remove("internal_OutHttpHeadersRN");
                                    }
                                    break;

                                case "getlicense":
                                    hresult = Service.GetLicense(hobj);
                                    break;

                                case "setuserdata":
                                    hresult = Service.SetUserData(hobj);
                                    break;

                                case "getuserdata":
                                    hresult = Service.GetUserData(hobj);
                                    break;

                                // Unknown method names get error 102, distinct from 106, which is
                                // used for methods blocked on HTTP calls.
                                default:
                                    hresult = new Hashtable();
                                    hresult["result"] = 0;
                                    hresult["error"] = 102;
                                    hresult["errormsg"] = "undefined or unknown method";
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging has its own try block, so a failure while logging cannot prevent
                        // the error 103 reply that follows.
                        try
                        {
                            QueryToServer.Log(0, ex.ToString());
                        }
                        catch
                        {
                        }
                        hresult = new Hashtable();
                        hresult["result"] = 0;
                        hresult["error"] = 103;
                        hresult["errormsg"] = "error executing method: " + ex.Message;
                    }

                    // Normalises the result: null becomes error 104, an empty table becomes error
                    // 105, and a table without an 'error' key is marked as success. A table that
                    // already contains 'error' is returned as the handler built it.
                    if (hresult == null)
                    {
                        hresult = new Hashtable();
                        hresult["result"] = 0;
                        hresult["error"] = 104;
                        hresult["errormsg"] = "error executing method";
                    }
                    else if (hresult.Count == 0)
                    {
                        // An empty table is reused rather than replaced, so the reply is exactly
                        // result 0, error 105 and errormsg.
                        hresult["result"] = 0;
                        hresult["error"] = 105;
                        hresult["errormsg"] = "error executing method";
                    }
                    else if (!hresult.Contains("error"))
                    {
                        // Success is inferred from the missing 'error' key, so a handler that
                        // reports result false without an error key is still turned into result 1
                        // here.
                        hresult["result"] = 1;
                        hresult["error"] = 0;
                        hresult["errormsg"] = "";
                    }
                }


            // Reached through normal flow and through the goto after a decoding failure; hresult
            // is non-null on every path that arrives here.
            ongetresult:

                CMapperXmlItemSetCollection ciresult = new CMapperXmlItemSetCollection();

                // The reply has an 'output' set holding one 'parameter' subset with IdName
                // outputdata, typed as a string with base64 disposition and json format, matching
                // what GetOutputParams declares.
                CMapperXmlItemSet outset = new CMapperXmlItemSet();
                outset.Name = "output";
                ciresult.Add(outset);

                CMapperXmlItemSet paramset = new CMapperXmlItemSet();
                outset.SubSets.Add(paramset);
                paramset.Name = "parameter";
                paramset.IdName = "outputdata";
                // The reply table is serialised to JSON, encoded as UTF-8 and then as Base64, the
                // reverse of how inputdata was read.
                string strresult = Convert.ToBase64String(Encoding.UTF8.GetBytes(ParserJSON.GetString(hresult)));
                paramset.Add(CMapperXmlItem.GetItem("paramkey", "outputdata"));
                paramset.Add(CMapperXmlItem.GetItem("paramvalue", strresult));
                paramset.Add(CMapperXmlItem.GetItem("paramtype", 1, "string"));
                paramset.Add(CMapperXmlItem.GetItem("paramdisposition", "base64"));
                paramset.Add(CMapperXmlItem.GetItem("paramformat", "json"));

                // HTTP calls always get a 'common' set, even when it is empty; the httpheaders
                // item is added only when a handler supplied response headers.
                if (httpaccess)
                {
                    CMapperXmlItemSet commonset = new CMapperXmlItemSet();
                    commonset.Name = "common";
                    ciresult.Add(commonset);
                    if (!string.IsNullOrEmpty(responseheaders))
                    {
                        commonset.Add(CMapperXmlItem.GetItem("httpheaders", responseheaders));
                    }
                }

                return CMapperXmlItemSetCollection.ToXml("result", ciresult);
            }

            // Dynamic-method path: the method is executed with funcparams. Each declared output
            // whose key has a non-null value in the returned table becomes a 'parameter' subset;
            // keys in the result that are not declared outputs are dropped.
            CMapperXmlItemSetCollection iparams2 = new CMapperXmlItemSetCollection();
            // An unknown id, or a null result from ExecDynamicMethod, yields a 'result' document
            // with no sets at all.
            DynamicMethods.DynMethodInfo dinfo = DynamicMethods.DynMethodService.GetDynamicMethod(idform, true);
            if (dinfo != null)
            {
                Hashtable fres = DynamicMethods.DynMethodService.ExecDynamicMethod(idform, dinfo, funcparams);
                if (fres != null)
                {
                    CMapperXmlItemSet outset = new CMapperXmlItemSet();
                    outset.Name = "output";
                    iparams2.Add(outset);

                    Hashtable hparamdesc;
                    for (int j = 0; j < dinfo.OutputParams.Count; j++)
                    {
                        hparamdesc = dinfo.OutputParams[j];

                        // Uses the same key fallback as GetOutputParams, so a keyless second
                        // output is looked up in the result as '2'.
                        string paramkey = Utils.IsNullString(hparamdesc["key"], (j + 1).ToString());

                        object paramvalue = fres[paramkey];

                        // Null values are left out rather than written as empty parameters.
                        if (paramvalue != null)
                        {
                            CMapperXmlItemSet paramset = new CMapperXmlItemSet();
                            outset.SubSets.Add(paramset);
                            paramset.Name = "parameter";
                            paramset.IdName = paramkey;
                            paramset.Add(CMapperXmlItem.GetItem("paramkey", paramkey));
                            paramset.Add(CMapperXmlItem.GetItem("paramvalue", paramvalue));
                        }
                    }
                }
            }

            // Returns the dynamic-method result under the same 'result' root as the service path.
            return CMapperXmlItemSetCollection.ToXml("result", iparams2);

        }

        /// <summary>
        /// Reports an empty fill-info collection whatever the input.
        /// </summary>
        public string GetCurrentFillInfo(string xml)
        {
            // выдать информацию о текущей обработке сценария клиентом 

            CMapperXmlItemSetCollection icurfilinfo = new CMapperXmlItemSetCollection("currentfillinfo");

            return icurfilinfo.WriteToXml("currentfillinfo");
        }

        /// <summary>
        /// There is nothing to interrupt, so this returns an empty string.
        /// </summary>
        public string StopShow(string xml)
        {
            // прервать показ формы

            return "";
        }

        /// <summary>
        /// Provides no Windows Forms control; callers receive null.
        /// </summary>
        public System.Windows.Forms.Control CreateControl(string xml)
        {
            return null;
        }

        
        /// <summary>
        /// Returns an 'output' document with one empty 'output' set, whatever the input.
        /// </summary>
        public string GetControlResult(string xml)
        {
            CMapperXmlItemSetCollection icoll = new CMapperXmlItemSetCollection();
            CMapperXmlItemSet iset = new CMapperXmlItemSet();
            iset.Name = "output";
            icoll.Add(iset);

            return CMapperXmlItemSetCollection.ToXml("output", icoll);
        }
        

        /// <summary>
        /// Handles host notifications, each item set identified by its IdName code; only the loaded
        /// and started codes cause any action. Sets with other codes are ignored, and every return
        /// value is an empty string.
        /// </summary>
        public string DoQuery(string xml)
        {
            CMapperXmlItemSetCollection icoll = CMapperXmlItemSetCollection.FromXml(xml);
            if (icoll != null)
            {
                for (int i = 0; i < icoll.Count; i++)
                {
                    CMapperXmlItemSet iset = icoll[i];

                    switch (iset.IdName)
                    {
                        case "20403":  // onquery
                            break;

                        case "20401": // loaded
                            lanvaria.LogServer.CommonLog.Write("WebClientPlugin", "Module loaded");
                            break;

                        case "20402": // started
                            // A repeated started notification returns at once, which also skips
                            // any sets that follow it in the same message.
                            if (m_PluginStartedHandled)
                                return "";

                            lanvaria.LogServer.CommonLog.Write("WebClientPlugin", "Module started");
                            // The flag is set before the installer steps, so if one of them
                            // throws, later started notifications do not retry them.
                            m_PluginStartedHandled = true;

                            // Initial actions

                            // Check file

                            Installer.CheckInstallConfig();

                            // These run after CheckInstallConfig and in this order; DoQuery does
                            // not catch an exception from any of them.
                            Installer.SetTrustworthyToDB();
                            Installer.SetGrantAccessForSQL2000();
                            break;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Forwards the XML to the OnQuery subscribers and returns the reply, or an empty string
        /// when there are none. With several subscribers, the returned value comes from the last
        /// delegate invoked.
        /// </summary>
        private string control_OnQuery(string xml)
        {
            if (m_OnQuery != null)
            {
                return m_OnQuery.Invoke(xml);
            }

            return "";
        }

        /// <summary>
        /// Sends queries from plugin code to the host: writes the collection under a 'queries'
        /// root, passes it to the OnQuery subscribers and parses their XML reply back into a
        /// collection.
        /// </summary>
        public CMapperXmlItemSetCollection GenerateOnQuery(CMapperXmlItemSetCollection xmlquery)
        {
            // Returns null without serialising anything when there is no subscriber.
            if (m_OnQuery == null)
                return null;

            string qresult;
            CMapperXmlItemSetCollection qicoll;
            string qxml = CMapperXmlItemSetCollection.ToXml("queries", xmlquery);
            qresult = m_OnQuery.Invoke(qxml);
            qicoll = CMapperXmlItemSetCollection.FromXml(qresult);
            return qicoll;
        }

        
        /// <summary>
        /// Decides whether service methods may run and caches the answer. A granted license is
        /// reused for an hour and a denial for twenty seconds before Service.GetLicense is asked
        /// again.
        /// </summary>
        private bool CheckLicense()
        {
            DWORD tick = (DWORD)Environment.TickCount;
            // Unsigned subtraction gives the elapsed milliseconds even across a TickCount wrap:
            // with the last check at 4294967000 and the current tick at 296, timespan is 592.
            DWORD timespan = tick - m_LastLicenseCheckTick;
            if (!m_FirstLicenseCheck && timespan < (m_AllowLicense == true ? (DWORD)3600000 : (DWORD)20000))
                return m_AllowLicense;

            // The timestamp and first-check flag are updated before the query. If the query
            // throws, calls within the new window still return the previous m_AllowLicense value.
            m_LastLicenseCheckTick = tick;
            m_FirstLicenseCheck = false;

            Hashtable hlicreq = new Hashtable();
            hlicreq["product"] = "2000";
            hlicreq["printdescription"] = false;
            hlicreq["skipempties"] = true;

            Hashtable hlic = Service.GetLicense(hlicreq);

            // Access is granted only when the reply exists, reports result true, contains a
            // license object, and that object lists at least one entry under 'licenses'; failing
            // any step caches a denial.
            if (hlic == null)
            {
                m_AllowLicense = false;
                return m_AllowLicense;
            }

            if (!Utils.IsNullBool(hlic["result"], false))
            {
                m_AllowLicense = false;
                return m_AllowLicense;
            }

            Hashtable hlicense = hlic["license"] as Hashtable;
            if (hlicense == null)
            {
                m_AllowLicense = false;
                return m_AllowLicense;
            }

            IList eachProducts = hlicense["licenses"] as IList;
            if (eachProducts == null || eachProducts.Count == 0)
            {
                m_AllowLicense = false;
                return m_AllowLicense;
            }

            // Any non-empty licenses list counts as granted; the individual entries are not
            // inspected.
            m_AllowLicense = true;
            return m_AllowLicense;
        }

    }
}
