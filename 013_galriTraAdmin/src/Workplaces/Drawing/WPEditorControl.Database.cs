/*
 * Loads, saves and exports the workplace map edited by this control. ReloadDB reads the map script
 * from the server as XML into m_Script, rebuilds the object-to-line index and the highest id and
 * layer, then calls UpdateWorkPlaces to replace the stored lines and settings on each device with
 * the server's current ones. SaveDB writes m_Script back to XML and sends it to the server,
 * reporting the first error it gets. SaveToBitmap renders the whole field into an image file.
 * Shared state: m_Script, m_ErrorMap, m_LoadSaveTime and ModifiedFlag; m_Editor is set only by the
 * Load handler, and SaveDB refuses to run until it is set.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Classes;
using lanvaria.Objects;
using galriTra.Admin.Workplaces.Drawing;
using System.Xml;
using System.IO;
using System.Text;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms.VisualStyles;

namespace galriTra.Admin.Workplaces.Drawing
{
     public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
     {
        /// <summary>
        /// True after a load failure that the user chose not to clear. ReloadDB sets it, and SaveDB
        /// then asks for confirmation before writing to the server.
        /// </summary>
        public bool ErrorMap
        {
            get { return m_ErrorMap; }
        }

        /// <summary>
        /// Сохранить карту в файл как изображение
        /// </summary>
        /// <param name="filepath">полный путь к файлу изображения</param>
        /// <param name="autoscale">режим автоматического масштабирования</param>
        /// <param name="usedscale">принудительный масштаб</param>
        public void SaveToBitmap(string filepath, bool autoscale, float usedscale)
        {
            try
            {
                //создаем папку, если такой не существует
                string dirName = Path.GetDirectoryName(filepath);
                if (!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);

                //удаляем старый файл, если он существует
                if (System.IO.File.Exists(filepath))
                    System.IO.File.Delete(filepath);

                // Image size starts at the full field size at scale 1. Both branches below keep
                // the pixel count at or under 100,000,000 (scaleTo).
                float scale = 1;
                int width = m_FieldRect.Width;
                int height = m_FieldRect.Height;
                // The product is computed as long so that large fields cannot overflow int before
                // the comparison.
                long picturelength = (long)width * height;
                long scaleTo = 100000000;
                if (autoscale)
                {
                    if (picturelength > scaleTo)//масштабируем
                    {
                        // Square root of the area ratio, so each side shrinks by the same factor
                        // and the aspect ratio is kept. Example: a 20000×10000 field (200,000,000
                        // px) gives scale √0.5 ≈ 0.7071, an image of 14142×7071 (about 99,998,000
                        // px).
                        scale = (float)Math.Sqrt((double)scaleTo / picturelength);
                        width = (int)(m_FieldRect.Width * scale);
                        height = (int)(m_FieldRect.Height * scale);
                    }
                }
                else//usedscale>0
                {
                    // With a forced scale the image is not shrunk. It is refused instead. Example:
                    // a 4000×3000 field at scale 3 gives 12000×9000 = 108,000,000 px, so a warning
                    // is shown and nothing is saved.
                    scale = usedscale;
                    width = (int)(m_FieldRect.Width * scale);
                    height = (int)(m_FieldRect.Height * scale);
                    picturelength = (long)width * height;
                    if (picturelength > 100000000)
                    {
                        string text = "Слишком большое изображение при выбранном масштабе. Попробуйте уменьшить масштаб.";
                        text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.saveimagetoolarge", text);
                        ClientStatic.Notify.ShowWarning(text);
                        return;
                    }
                }                

                //готовим изображение
                using (Bitmap map = new Bitmap(width, height, pf))
                {
                using (Graphics g = Graphics.FromImage(map))
                {
                // Rendering settings are applied to the bitmap's Graphics before any drawing.
                SetRenderingForGraphics(g);

                // The transform lets RedrawFull draw in field coordinates while the output fills
                // the scaled bitmap. At scale 1 no transform is needed.
                if (scale != 1)
                    g.ScaleTransform(scale, scale);
                RedrawFull(g);
                g.Dispose();
                }

                // The format comes from the extension, with the dot removed and lowercased, so
                // "Map.JPG" and "map.jpeg" both save as JPEG. Any other extension uses the plain
                // Save overload.
                switch (Path.GetExtension(filepath).Trim('.').ToLower())
                {
                    case "bmp":
                        map.Save(filepath, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;
                    case "jpg":
                    case "jpeg":
                        map.Save(filepath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;
                    case "png":
                        map.Save(filepath, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    default:
                        map.Save(filepath);
                        break;
                }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from creating the folder through saving the file, is logged and
                // shown as one localized error. Nothing is rethrown to the caller.
                ClientStatic.Log(ex);
                string text = "Ошибка при сохранении изображения";
                text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.saveimageerror", text);
                ClientStatic.Notify.ShowError(text);
            }
        }

        /// <summary>
        /// GDI objects are created only once, guarded by m_GDIcreated. The docking change is
        /// skipped in the designer.
        /// </summary>
        private void WPEditorControl_Load(object sender, EventArgs e)
        {            
            if (!m_GDIcreated)
            {
                CreateGDIObjects();
            }

            // The 4x line-number option is re-read from the server configuration on load, reload
            // and save, with false passed as the default, so UpdateLineNumber calls use the
            // current server setting.
            ParentAdminWorkplaces.Use4xLineNumbers = lanvaria.Objects.Utils.IsNullBool(ClientStatic.CP.System_GetServerConfigurationValue("Use4xLineNumbers"), false);

            if (!DesignMode)
                Dock = DockStyle.Fill;
            
            // Marks the control as a live editor. SaveDB returns false until this has run.
            m_Editor = true;

            RedrawWindow();
        }

        /// <summary>
        /// True for five seconds after the last successful reload or database save. m_LoadSaveTime
        /// is set only on those paths, so a failed load or a failed database write does not refresh
        /// it.
        /// </summary>
        public bool IsActual
        {
            get 
            {
                return (DateTime.Now - m_LoadSaveTime).TotalSeconds < 5;
            }
        }

        /// <summary>
        /// Запуск перерисовки окна
        /// </summary>
        public void DrawStart()
        {
            RedrawWindowSelf();
        }        

        public void ReloadDB()
        {
            // Declared outside the try so that the finally block can close it even when reading
            // throws.
            XmlTextReader reader = null;

            // The previous script is disposed and replaced before reading. If the stream is
            // missing or reading fails, the editor keeps a new empty script rather than the old
            // map.
            m_Script?.Dispose();
            m_Script = new CWPScript();
            m_ErrorMap = false;

            ParentAdminWorkplaces.Use4xLineNumbers = lanvaria.Objects.Utils.IsNullBool(ClientStatic.CP.System_GetServerConfigurationValue("Use4xLineNumbers"), false);

            // errorStep holds localized text for the current stage. It fills the {0} placeholder
            // of the load-error question shown further down.
            string step = "";
            string errorStep = "";

            step = " на этапе чтения сценария";
            errorStep = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorload_read", step);

            try
            {
                // A null array from the server leaves stream null. The map then loads as empty,
                // and ModifiedFlag is still cleared.
                byte[] streamByte = ClientStatic.CP.Admin_LoadWPStreamArray();
                MemoryStream stream = null;
                if (streamByte != null)
                    stream = new MemoryStream(streamByte);

                // The selection is dropped before the script content is replaced.
                UnselectObjects(false);
                if (stream != null)
                {
                    #region log
                    // The raw XML is dumped only when the LogXmlStreams setting is exactly "1".
                    // Files go to a Log\Xml folder under the work directory, or under LOG_root if
                    // that is set. The second-level timestamp means two loads within the same
                    // second write to the same file.
                    if (AppConfiguration.AppSettings["LogXmlStreams"]=="1")
                    {
                        string logRoot = Path.Combine(LanvariaApp.WorkDirectory, "Log");
                        string logRootPath = AppConfiguration.AppSettings["LOG_root"];
                        if (logRootPath != null && logRootPath != string.Empty)
                        {
                            logRoot = Path.Combine(LanvariaApp.WorkDirectory, logRootPath);
                        }
                        try
                        {
                            string strDT = DateTime.Now.ToString("yyMMdd HHmmss");
                            String path = Path.Combine(logRoot, "Xml");
                            Directory.CreateDirectory(path);
                            path = Path.Combine(path, "map_read " + strDT + ".xml");
                            FileStream fs = new FileStream(path, FileMode.Create);
                            fs.Write(stream.ToArray(), 0, (int)stream.Length);
                            fs.Close();
                        }
                        catch (Exception ex)
                        {
                            ClientStatic.Log(ex);
                        }                        
                    }
#endregion
                    reader = new XmlTextReader(stream);
                    // With no resolver, external resources named in the XML are not fetched.
                    // Whitespace nodes are skipped, so ReadFromXml sees only content nodes.
                    reader.XmlResolver = null;
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    m_Script.ReadFromXml(reader);
                }                
                // This line is reached only if reading finished without throwing.
                ModifiedFlag = false;
            }
            catch (Exception ex)
            {
                // A read failure sets the error flag but does not stop the method. The linking
                // stage below still runs on whatever the script holds.
                ClientStatic.Log("WPEditorControl ReloadDB", ex);
                m_ErrorMap = true;                
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            try
            {
                step = " на этапе построения связей";
                errorStep = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorload_links", step);

                #region ObjectLineHash
                // Each relation line is added to the collection of both endpoint objects, keyed by
                // object Id. A line joining objects 3 and 7 therefore appears under key 3 and
                // under key 7. A logic-type line touching a USB phone on either end is retyped as
                // a USB relation before indexing.
                for (int i = 0; i < m_Script.LineList.Count; i++)
                {
                    CRelationLine line = (CRelationLine)m_Script.LineList[i];

                    if (line.Type == ERelationType.rtypeLogic)
                    {
                        if (line.Object1 is CObjectWPUSBPhone || line.Object2 is CObjectWPUSBPhone)
                            line.Type = ERelationType.rtypeUSB;
                    }

                    if (!ObjectLineHash.Contains(line.Object1.Id))
                        ObjectLineHash.Add(line.Object1.Id, new RelationLineItemCollection());
                    if (!ObjectLineHash.Contains(line.Object2.Id))
                        ObjectLineHash.Add(line.Object2.Id, new RelationLineItemCollection());
                    RelationLineItemCollection lineLogo;
                    lineLogo = (RelationLineItemCollection)ObjectLineHash[line.Object1.Id];
                    lineLogo.Add(line);
                    lineLogo = (RelationLineItemCollection)ObjectLineHash[line.Object2.Id];
                    lineLogo.Add(line);
                }
                #endregion

                #region task max id, layer
                // Highest object id and layer found in the loaded script, stored on it. Both start
                // at 0, so an empty map yields 0 for each.
                int maxId = 0;
                int maxLayer = 0;
                for (int i = 0; i < m_Script.ObjectList.Count; i++)
                {
                    CObjectWP obj = (CObjectWP)m_Script.ObjectList[i];
                    if (obj.Id > maxId)
                        maxId = obj.Id;
                    if (obj.Layer > maxLayer)
                        maxLayer = obj.Layer;
                }
                m_Script.MaxId = maxId;
                m_Script.MaxLayer = maxLayer;
                #endregion
                
                step = " на этапе обновления данных";
                errorStep = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorload_update", step);
                // Runs only if linking succeeded. It pulls current line, stream and group data
                // from the server into the loaded objects.
                UpdateWorkPlaces();
                
                m_LoadSaveTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("WPEditorControl ReloadDB", ex);
                m_ErrorMap = true;
            }

            // On any load error the user may clear the map. Yes gives an empty script and clears
            // the error flag. No keeps the partly loaded map with m_ErrorMap still true, so SaveDB
            // will ask again before saving.
            if (m_ErrorMap)
            {
                string text = "Ошибка при загрузке карты{0}.\nДополнительная информация в логе.\n\n\nОчистить карту?";
                text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorloadmap", text);
                text = string.Format(text, errorStep);

                DialogResult clear = lanvariaMB.ShowQuestion(text);
                if (clear == DialogResult.Yes)
                {
                    m_Script.Dispose();
                    m_Script = new CWPScript();
                    m_ErrorMap = false;
                }
                else
                {
                    text = "\nОшибки при открытии в случае сохранения могут привести к некорректной работе сервера.\nБудьте внимательны!\n";
                    text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorloadmapinfo", text);
                    ClientStatic.Notify.ShowWarning(text);
                }
            }

            // Search results and the search cursor refer to objects of the previous map, so both
            // are reset.
            m_SearchObjects.Clear();
            m_SearchNext = 0;

            // Level list and current level are rebuilt from the new script before the redraw.
            UpdateLevelsOnLoad();
            RedrawWindowSelf();
        }

        public bool SaveDB()
        {
            // Nothing is saved unless the Load handler has marked the control as an editor.
            if (!m_Editor)
                return false;

            // Saving a map that failed to load needs explicit confirmation. Any answer but Yes
            // returns false without writing.
            if (m_ErrorMap)
            {
                string question = "При открытии карты возникли ошибки. Сохранение может привести к нарушениям в работе сервера. Продолжить?";
                question = lanvaria.Objects.Lang.Get(m_LangPref + "notify.openerrorsavequery", question);
                if (lanvariaMB.ShowQuestion(question) != DialogResult.Yes)
                    return false;
            }

            ParentAdminWorkplaces.Use4xLineNumbers = lanvaria.Objects.Utils.IsNullBool(ClientStatic.CP.System_GetServerConfigurationValue("Use4xLineNumbers"), false);

            bool result = true;
            XmlTextWriter xmlWriter = null;

            try
            {
                MemoryStream ms = new MemoryStream();
                // The XML is built in memory as indented UTF-8 and tagged with the current user's
                // name.
                xmlWriter = new XmlTextWriter(ms, Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();

                string user = ClientStatic.User.Name;
                m_Script.WriteToXml(xmlWriter, user);

                xmlWriter.WriteEndDocument();
                // Flush pushes the writer's buffered output into ms. Without it, ToArray below
                // could miss the end of the document.
                xmlWriter.Flush();

                #region log
                if (AppConfiguration.AppSettings["LogXmlStreams"] == "1")
                {
                    string logRoot = Path.Combine(LanvariaApp.WorkDirectory, "Log");
                    string logRootPath = AppConfiguration.AppSettings["LOG_root"];
                    if (logRootPath != null && logRootPath != string.Empty)
                    {
                        logRoot = Path.Combine(LanvariaApp.WorkDirectory, logRootPath);
                    }
                    try
                    {
                        string strDT = DateTime.Now.ToString("yyMMdd HHmmss");
                        String path = Path.Combine(logRoot, "Xml");
                        Directory.CreateDirectory(path);                        
                        path = Path.Combine(path, "map_save " + strDT + ".xml");
                        FileStream fs = new FileStream(path, FileMode.Create);
                        fs.Write(ms.ToArray(), 0, (int)ms.Length);
                        fs.Close();
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log(ex);
                    }                                       
                }
#endregion

                // SaveWorkPlaces returns null when there were no errors. Otherwise its slots 0, 1
                // and 2 are checked in that order. Going by the messages, 0 is the database write,
                // 1 is applying changes on the server and 2 is preparing the data. The else-if
                // chain reports only the first non-null slot.
                Exception[] errors = SaveWorkPlaces(ms.ToArray());

                if(errors!=null)
                {
                    if (errors[0] != null)
                    {
                        result = false;
                        ClientStatic.Log("SaveWorkPlaces", errors[0]);
                        string text = "Не удалось сохранить поток данных на сервере.\nПри сохранении в БД возникла ошибка.\n\nДополнительная информация в логе.";
                        text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorsave_db", text);
                        lanvariaMB.ShowError(text);
                    }
                    else if (errors[1] != null)
                    {
                        result = false;
                        ClientStatic.Log("SaveWorkPlaces", errors[1]);
                        string text = "Сохранение было произведено, однако в момент применения изменений на сервере возникла ошибка.\n\nДополнительная информация в логе.";
                        text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorsave_pbxss", text);
                        lanvariaMB.ShowAlert(text);
                    }
                    else if (errors[2] != null)
                    {
                        result = false;
                        ClientStatic.Log("SaveWorkPlaces", errors[2]);
                        string text = "Не удалось сохранить поток данных на сервере.\nПри подготовке данных для сохранения возникла ошибка.\n\nДополнительная информация в логе.";
                        text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorsave_data", text);
                        lanvariaMB.ShowError(text);
                    }
                }

                // This runs when the data reached the database, so the map counts as unmodified
                // and the load/save time is refreshed.
                if (errors == null || (errors[0] == null && errors[2] == null))
                {
                    ModifiedFlag = false;
                    m_LoadSaveTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Failures while building the XML or calling the server land here. They are
                // reported as a script-preparation error and leave ModifiedFlag unchanged.
                result = false;
                ClientStatic.Log("WPEditorControl SaveDB", ex);
                string text = "Не удалось сохранить поток данных на сервере.\nПри подготовке сценария карты возникла ошибка.\n\nДополнительная информация в логе.";
                text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorsave_m_Script", text);
                lanvariaMB.ShowError(text);                
            }
            finally
            {
                // The writer is closed on every path, which also closes the underlying memory
                // stream.
                if (xmlWriter != null)
                    xmlWriter.Close();
            }

            // The success notice and the true return happen only when no error slot was set and
            // nothing threw.
            if (result)
            {
                string text = "Карта успешно сохранена";
                text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.savesuccess", text);
                ClientStatic.Notify.ShowInfo(text);
                return true;
            }
            return false;
        }        

        /// <summary>
        /// The level combo box is refilled from m_Script.Levels, an int key to name map. Items are
        /// sorted by the box, and the current level is reset to 0 before RefreshLevel runs.
        /// </summary>
        private void UpdateLevelsOnLoad()
        {
            cbLevel.Properties.Items.Clear();

            IDictionaryEnumerator enumLevels = m_Script.Levels.GetEnumerator(); 
            while (enumLevels.MoveNext())
            {
                CObjectString ObjItem = new CObjectString((int)enumLevels.Key, (string)enumLevels.Value);
                cbLevel.Properties.Items.Add(ObjItem);
            }
            cbLevel.Properties.Sorted = true;

            m_CurrentLevel = 0;
            
            RefreshLevel();
        }

        /// <summary>
        /// Pulls the current external lines, internal lines, line streams, IP stream settings and
        /// groups from the server. It updates each map object in place from that data, then
        /// recomputes line numbers in a second pass. ReloadDB calls it after the script is read and
        /// its lines are indexed.
        /// </summary>
        private void UpdateWorkPlaces()
        {
            ExtLineItemCollection externalLines = ClientStatic.CP.Admin_LinesExt_GetAll();
            IntLineItemCollection internalLines = ClientStatic.CP.Admin_LinesInt_GetAll();
            LineStreamCollection linesStreams = ClientStatic.CP.Admin_LineStream_GetAll_woLines();

            //Параметрами IP конфига дополняем SIP шлюзы и линии
            string ipStreamConfig = ClientStatic.CP.Admin_WP_GetIPStreamConfig();
            // The parsed settings are a Hashtable looked up further down by sip gate GUID, by sip
            // stream Id and by IP phone line GUID.
            Hashtable streamParams = Xml.XmlIpConfigParser.FromXmlString(ipStreamConfig);

            #region log
            // When XML stream logging is on, both the raw configuration string and its JSON form
            // are written to Log\Xml, each in its own try so one failing write does not stop the
            // other.
            if (AppConfiguration.AppSettings["LogXmlStreams"] == "1")
            {                        
                ParserJSON.UseUnicodeEscape = false;
                ParserJSON.UseIndents = true;
                String paramsStr = ParserJSON.GetString(streamParams);
                string logRoot = Path.Combine(LanvariaApp.WorkDirectory, "Log");
                string logRootPath = AppConfiguration.AppSettings["LOG_root"];
                if (logRootPath != null && logRootPath != string.Empty)
                {
                    logRoot = Path.Combine(LanvariaApp.WorkDirectory, logRootPath);
                }

                try
                {
                    string strDT = DateTime.Now.ToString("yyMMdd HHmmss");
                    String path = Path.Combine(logRoot, "Xml");
                    Directory.CreateDirectory(path);
                    path = Path.Combine(path, "hwmap_readr " + strDT + ".xml");
                    FileStream fs = new FileStream(path, FileMode.Create);
                    Byte[] info = new UTF8Encoding(true).GetBytes(ipStreamConfig);
                    fs.Write(info, 0, info.Length);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }

                try
                {
                    string strDT = DateTime.Now.ToString("yyMMdd HHmmss");
                    String path = Path.Combine(logRoot, "Xml");
                    Directory.CreateDirectory(path);
                    path = Path.Combine(path, "hwmap_readp " + strDT + ".xml");
                    FileStream fs = new FileStream(path, FileMode.Create);
                    Byte[] info = new UTF8Encoding(true).GetBytes(paramsStr);
                    fs.Write(info, 0, info.Length);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }            
#endregion            

            // Each line's parent stream takes its display name from the stream list by id. If the
            // id is not found, the name stays as it is.
            for (int i = 0; i < externalLines.Count; i++)
            {
                CExtLine extLine = externalLines[i];                
                CLineStream lineStream = linesStreams.GetById(extLine.ParentStream.Id);
                if (lineStream != null)
                    extLine.ParentStream.SetName(lineStream.Name);
            }

            for (int i = 0; i < internalLines.Count; i++)
            {
                CIntLine intLine = internalLines[i];
                CLineStream lineStream = linesStreams.GetById(intLine.ParentStream.Id);
                if (lineStream != null)
                    intLine.ParentStream.SetName(lineStream.Name);
            }

            GuidStringItemCollection groups = ClientStatic.CP.Info_GetAllGroupsGS_DB();
            m_Script.Groups = groups;

            #region 2 stage updating

            // Objects are handled by type. Lines on map objects are swapped for the server's
            // objects with the same id, so later edits and saves use current line data.
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP oWP = (CObjectWP)m_Script.ObjectList[i];

                #region server && portsip
                if (oWP.Type == EObjectWPType.wptypeServer)
                {
                    CObjectWPServer os = oWP as CObjectWPServer;

                    // The loop runs backwards because RemoveAt shifts later items down. Lines the
                    // server no longer has are dropped from the server object.
                    for (int j = os.ExtLines.Count - 1; j >= 0; j--)
                    {
                        CExtLine ext = os.ExtLines[j];
                        ext = externalLines.GetById(ext.ID);

                        if (ext != null)
                            os.ExtLines[j] = ext;
                        else
                            os.ExtLines.RemoveAt(j);
                    }

                    for (int j = os.IntLines.Count - 1; j >= 0; j--)
                    {
                        CIntLine ext = os.IntLines[j];
                        ext = internalLines.GetById(ext.ID);

                        if (ext != null)
                            os.IntLines[j] = ext;
                        else
                            os.IntLines.RemoveAt(j);
                    }
                } 
#endregion

                #region sipgate
                if (oWP.Type == EObjectWPType.wptypeSipGate)
                {
                    CObjectWPSipGate os = oWP as CObjectWPSipGate;

                    // A missing gate entry gives null from the Hashtable, and the gate keeps its
                    // loaded settings.
                    Hashtable gateParams = streamParams[os.GUID] as Hashtable;                    
                    if (gateParams!=null)
                        Xml.XmlIpConfigParser.UpdateGateByHashparams(os, gateParams);

                    for (int j = 0; j < os.SipStreams.Count; j++)
                    {
                        CSipChannelStream cs = os.SipStreams[j];

                        switch (cs.LineType)
                        {
                            case ESipStreamLineType.External:
                                {
                                    // Unlike on a server, gate lines the server does not know are
                                    // kept. Their line type is set from the gate's registration
                                    // type, and they are attached to this channel stream by its id
                                    // and name.
                                    for (int k = 0; k < cs.ExtLines.Count; k++)
                                    {
                                        CExtLine ext = cs.ExtLines[k];
                                        ext = externalLines.GetById(ext.ID);

                                        if (ext != null)
                                        {
                                            cs.ExtLines[k] = ext;
                                        }
                                        else
                                        {
                                            ext = cs.ExtLines[k];
                                            switch (os.RegType)
                                            {
                                                case ESipGateRegType.PortSIP_Simplex:
                                                    ext.LineType=ELineType.ltSIPsimpl;break;
                                                case ESipGateRegType.SpecIpTel:
                                                    ext.LineType=ELineType.ltMoip;break;
                                                case ESipGateRegType.ASTRAtelecom:
                                                    ext.LineType = ELineType.ltASTRA; break;
                                                default:
                                                    ext.LineType=ELineType.ltSIP;break;
                                            }
                                            ext.ParentStream.SetIdName(cs.Id, cs.Name);
                                        }
                                    }
                                } break;
                            case ESipStreamLineType.Internal:
                                {
                                    for (int k = 0; k < cs.IntLines.Count; k++)
                                    {
                                        CIntLine ext = cs.IntLines[k];
                                        ext = internalLines.GetById(ext.ID);

                                        if (ext != null)
                                        {
                                            cs.IntLines[k] = ext;
                                        }
                                        else
                                        {
                                            // Unknown internal lines on a sip stream are kept the
                                            // same way, always typed ltPortSIPios.
                                            ext = cs.IntLines[k];
                                            ext.LineType = ELineType.ltPortSIPios;
                                            ext.ParentStream.SetIdName(cs.Id, cs.Name);
                                        }
                                    }
                                } break;
                        }

                        // Per-stream settings are applied after the lines, keyed by the stream's
                        // Id.
                        Hashtable streamParam = streamParams[cs.Id] as Hashtable;
                        if (streamParam != null)
                            Xml.XmlIpConfigParser.UpdateStreamByHashparams(cs, streamParam);
                    }
                }
                #endregion

                #region phone
                if (oWP.Type == EObjectWPType.wptypeAnalogPhone)
                {
                    CObjectWPAnalogPhone wpphone = oWP as CObjectWPAnalogPhone;

                    // Analog phones without a parent FXS are left untouched. Those with one either
                    // take the server line, with its department and caption, or lose their line
                    // GUID and department if the server has no such line.
                    if (wpphone.ParentFXS != null)
                    {
                        wpphone.IntLine = internalLines.GetById(wpphone.LineGuid);

                        if (wpphone.IntLine == null)
                        {
                            wpphone.LineGuid = Guid.Empty;
                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            wpphone.Department = wpphone.IntLine.Department;
                            wpphone.Name = wpphone.IntLine.Caption;
                        }
                    }
                }
#endregion

                #region usbphone
                if (oWP.Type == EObjectWPType.wptypeUSBPhone)
                {
                    CObjectWPUSBPhone wpphone = oWP as CObjectWPUSBPhone;
                    bool needUpd = false;
                    // The phone is rebuilt when it has no line GUID, no logic parent, or a
                    // computer parent that is not on a LAN. It is also rebuilt below when the
                    // server has no line with its GUID.
                    if (wpphone.LineGuid == Guid.Empty || wpphone.ParentLogic == null)
                    {
                        needUpd = true;
                    }
                    else
                    {
                        if (wpphone.ParentLogic is CObjectWPComputer && (wpphone.ParentLogic as CObjectWPComputer).ParentLAN == null)
                            needUpd = true;
                    }

                    if (!needUpd)
                    {
                        wpphone.IntLine = internalLines.GetById(wpphone.LineGuid);

                        if (wpphone.IntLine == null)
                        {
                            needUpd = true;
                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            wpphone.Department = wpphone.IntLine.Department;
                            wpphone.Name = wpphone.IntLine.Caption;
                        }
                    }

                    if (needUpd)
                    {
                        // With no line GUID the phone ends up with no line at all. Otherwise it
                        // gets a placeholder USB-type line holding only the GUID, which
                        // UpdateUSBIntLine then works on. The department is cleared in both cases.
                        if (wpphone.LineGuid.CompareTo(Guid.Empty) == 0)
                        {
                            wpphone.IntLine = null;
                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            wpphone.IntLine = new CIntLine();
                            wpphone.IntLine.ID = wpphone.LineGuid;
                            wpphone.IntLine.LineType = ELineType.ltUSB;
                            UpdateUSBIntLine(wpphone);

                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                    }
                }
                #endregion

                #region wp ip phone
                if (oWP.Type == EObjectWPType.wptypeIpPhone)
                {
                    CObjectWPIpPhone ipPhone = oWP as CObjectWPIpPhone;
                    bool needUpd = false;
                    // An IP phone needs both a line GUID and a LAN parent before the server line
                    // is looked up.
                    if (ipPhone.LineGuid == Guid.Empty || ipPhone.ParentLAN == null)
                    {
                        needUpd = true;
                    }

                    if (!needUpd)
                    {
                        ipPhone.IntLine = internalLines.GetById(ipPhone.LineGuid);

                        if (ipPhone.IntLine == null)
                        {
                            needUpd = true;
                            ipPhone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            ipPhone.Department = ipPhone.IntLine.Department;
                            ipPhone.Name = ipPhone.IntLine.Caption;

                            // A resolved line also supplies the phone's SIP account name.
                            ipPhone.AccountName = ipPhone.IntLine.SipUser;
                        }
                    }

                    if (needUpd)
                    {
                        if (ipPhone.LineGuid.Equals(Guid.Empty))
                        {
                            ipPhone.IntLine = null;
                            ipPhone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            // The placeholder IP-type line carries only the stored GUID before
                            // UpdateIPIntLine runs on it.
                            ipPhone.IntLine = new CIntLine();
                            ipPhone.IntLine.ID = ipPhone.LineGuid;
                            ipPhone.IntLine.LineType = ELineType.ltIp;
                            UpdateIPIntLine(ipPhone);

                            ipPhone.Department = new CGuidString(Guid.Empty, "");
                        }
                    }

                    // IP-config settings for the phone are keyed by its line GUID. They are
                    // applied whether or not the line was resolved.
                    Hashtable streamParam = streamParams[ipPhone.LineGuid] as Hashtable;
                    if (streamParam != null)
                        Xml.XmlIpConfigParser.UpdateIpPhoneByHashparams(ipPhone, streamParam);
                }
#endregion

                #region virtual phone
                if (oWP.Type == EObjectWPType.wptypeVirtualPhone)
                {
                    CObjectWPVirtualPhone wpphone = oWP as CObjectWPVirtualPhone;
                    bool needUpd = false;
                    // Virtual phones follow the same pattern, with the virtual parent in place of
                    // the LAN or logic parent. A resolved line also sets AccountNumber from the
                    // line's Address.
                    if (wpphone.LineGuid == Guid.Empty || wpphone.ParentVirtual == null)
                    {
                        needUpd = true;
                    }

                    if (!needUpd)
                    {
                        wpphone.IntLine = internalLines.GetById(wpphone.LineGuid);

                        if (wpphone.IntLine == null)
                        {
                            needUpd = true;
                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            wpphone.Department = wpphone.IntLine.Department;
                            wpphone.Name = wpphone.IntLine.Caption;
                            wpphone.AccountNumber = wpphone.IntLine.Address;
                        }
                    }

                    if (needUpd)
                    {
                        if (wpphone.LineGuid.CompareTo(Guid.Empty) == 0)
                        {
                            wpphone.IntLine = null;
                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                        else
                        {
                            wpphone.IntLine = new CIntLine();
                            wpphone.IntLine.ID = wpphone.LineGuid;
                            wpphone.IntLine.LineType = ELineType.ltVirtual;
                            UpdateVirtIntLine(wpphone);

                            wpphone.Department = new CGuidString(Guid.Empty, "");
                        }
                    }
                }
#endregion
            }

            #region update line number
            // This runs as a separate pass after every object has its final lines, so numbering
            // sees the resolved data for all devices.
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP oWP = (CObjectWP)m_Script.ObjectList[i];

                if (oWP.Type == EObjectWPType.wptypeServer)
                {
                    CObjectWPServer wpServer = oWP as CObjectWPServer;
                    m_Script.UpdateLineNumber(wpServer, wpServer.ExtLines, wpServer.IntLines);
                    m_Script.UpdateLineNumber(wpServer);
                }

                //устройства
                if (oWP is IWPPhone)
                {
                    IWPPhone wpPhone = oWP as IWPPhone;
                    // Only phones whose line has a system number string shorter than five
                    // characters are renumbered. Phones with no line are skipped.
                    if (wpPhone.IntLine != null && wpPhone.IntLine.SystemNumStr.Length < 5)
                    {
                        CObjectWPServer wpServer = null;
                        if (wpPhone is CObjectWPIpPhone)
                        {
                            CObjectWPIpPhone ipPhone = wpPhone as CObjectWPIpPhone;
                            wpServer = ipPhone.ParentLAN as CObjectWPServer;
                            if (wpServer != null)
                                m_Script.UpdateLineNumber(wpServer, ipPhone, ipPhone.IntLine);
                        }
                        else if (wpPhone is CObjectWPUSBPhone)
                        {
                            CObjectWPUSBPhone usbPhone = wpPhone as CObjectWPUSBPhone;
                            wpServer = usbPhone.ParentLogic as CObjectWPServer;
                            // A USB phone's server is either its direct logic parent or, through a
                            // computer parent, that computer's LAN parent. If neither is a server,
                            // no number is assigned.
                            if(wpServer==null && usbPhone.ParentLogic is CObjectWPComputer)
                                wpServer = (usbPhone.ParentLogic as CObjectWPComputer).ParentLAN as CObjectWPServer;

                            if (wpServer != null)
                                m_Script.UpdateLineNumber(wpServer, usbPhone, usbPhone.IntLine);
                        }
                        else if (wpPhone is CObjectWPVirtualPhone)
                        {
                            CObjectWPVirtualPhone virtPhone = wpPhone as CObjectWPVirtualPhone;
                            wpServer = virtPhone.ParentVirtual as CObjectWPServer;
                            // A virtual phone's server is either its direct virtual parent or the
                            // LAN parent of a sip gate it hangs off.
                            if(wpServer==null && virtPhone.ParentVirtual is CObjectWPSipGate)
                                wpServer = (virtPhone.ParentVirtual as CObjectWPSipGate).ParentLAN as CObjectWPServer;

                            if (wpServer != null)
                                m_Script.UpdateLineNumber(wpServer, virtPhone, virtPhone.IntLine);
                        }
                    }
                }
            }
#endregion            
        }
#endregion
    }
}
