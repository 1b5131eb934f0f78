/*
 * Menu and context-menu handlers for the drawing editor: importing settings, deleting objects
 * (optionally with everything nested in them), undo, editing polyline vertices, adding typed
 * objects, aligning the selection, starting a ring test, and rebuilding a whole level into a grid.
 * The handlers share editor state: the selection, the popup mouse position shifted by offsX and
 * offsY, m_Editor, m_CurrentLevel, and the level's object and line lists. Several editing commands
 * do nothing unless m_Editor is set. Import turns either JSON or a delimited table into one
 * hashtable of levels and objects, then hands it to ImportSettings.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;

using lanvaria.Objects;
using System.Text;
using lanvaria.HAL;

namespace galriTra.Admin.Workplaces.Drawing
{
    public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
    {
        /// <summary>
        /// Lets the user pick one file and reads it as text. The first non-blank character decides
        /// the format: a leading "{" means JSON, and anything else is parsed as a delimited table
        /// whose header must contain a type column. Both paths build a Hashtable for
        /// ImportSettings. Any exception is logged and shown as an error notification rather than
        /// propagated.
        /// </summary>
        private void miImportSettings_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Browsing starts in the user's documents folder. CheckFileExists makes the dialog
            // refuse names of files that do not exist, so the read below always gets an existing
            // path.
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.DefaultExt = "json";
            dlg.AddExtension = true;
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;

            // Each label comes from Lang.Get under a key built from m_LangPref, with the given
            // text as the fallback.
            string txtFilter = lanvaria.Objects.Lang.Get(m_LangPref + "jsontxtcsvfiles", "Файлы экспорта настроек");
            string txtFilterAll = lanvaria.Objects.Lang.Get(m_LangPref + "allfiles", "Все файлы");
            // The filter string separates label and pattern with "|", giving two entries: the
            // settings file types (json, csv, txt) and all files.
            dlg.Filter = txtFilter + " (*.json;*.csv;*.txt)|*.json;*.csv;*.txt|" + txtFilterAll + " (*.*)|*.*";

            string txt = "Выберите файл с настройками";
            txt = lanvaria.Objects.Lang.Get(m_LangPref + "selectsettingsfileimport", txt);

            dlg.Title = txt;
            // Cancelling the dialog leaves the editor unchanged.
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                string fn = dlg.FileName;
                Encoding encFile = Encoding.UTF8;
                // UTF-8 is passed as the encoding here, and the same encoding is given to the CSV
                // parser below so both reads agree.
                string str = lanvaria.Objects.FileOperator.ReadTextAuto(fn, encFile);

                // Leading whitespace is ignored, so a JSON file that begins with blank lines still
                // takes this branch.
                if (str.TrimStart().StartsWith("{"))
                {
                    // The root is expected to be a JSON object, which the parser returns as a
                    // Hashtable; it goes straight to ImportSettings.
                    Hashtable tbl = ParserJSON.Parse(str) as Hashtable;
                    ImportSettings(tbl);

                }
                else 
                {
                    // Only the header line is examined to find the delimiter. A trailing "\r" is
                    // trimmed so Windows line endings do not stick to the last column name.
                    int iLineEnd = str.IndexOf("\n");
                    string firstLine = "";

                    if (iLineEnd >= 0)
                        firstLine = str.Substring(0, iLineEnd).TrimEnd('\r');
                    else
                        firstLine = str;

                    // Default delimiter, kept when the header is exactly "type" with no
                    // neighbouring character.
                    char ch = ';';

                    // Scans each occurrence of "type" from position spi. The candidate delimiter
                    // is the character just before it, or just after it when it starts the line,
                    // and is accepted only if it is a tab, semicolon, comma or space. Example:
                    // "prototype;type;name" first matches inside "prototype" at index 5; the
                    // preceding 'o' is rejected, so the scan resumes at 6, matches at 10, and
                    // yields ';'. The search is case-sensitive and throws once no acceptable
                    // occurrence remains.
                    int spi = 0;
                    while(true)
                    { 
                        int ix = firstLine.IndexOf("type", spi);
                        if(ix < 0)
                            throw new Exception("Invalid CSV header line. Type column required.");
                        if (ix > 0)
                        {
                            ch = firstLine[ix-1];
                        }
                        else 
                        {
                            // For a header that starts with "type", such as "type,id", index 4
                            // holds ',' and that becomes the delimiter.
                            if (ix + 4 < firstLine.Length)
                                ch = firstLine[ix + 4];
                        }

                        if (ch == '\t' || ch == ';' || ch == ',' || ch == ' ')
                            break;
                        spi = ix + 1;
                    }

                    // The file is parsed again as a whole with the detected delimiter. A null or
                    // row-less result is treated as invalid.
                    DataTable csvTable = ParserCSV.ParseLumen(fn, encFile, true, ch);

                    if (csvTable == null || csvTable.Rows.Count == 0)
                        throw new Exception("Invalid CSV file");

                    // Column names and captions are lower-cased so that lookups such as "level"
                    // match headers written in any letter case.
                    for (int icol = 0; icol < csvTable.Columns.Count; icol++)
                    {
                        csvTable.Columns[icol].ColumnName = csvTable.Columns[icol].ColumnName.ToLower();
                        csvTable.Columns[icol].Caption = csvTable.Columns[icol].Caption.ToLower();
                    }

                    // Builds the same shape as the JSON path: a "levels" list whose entries each
                    // hold a "name" and an "objects" list. hashLevels maps a level name to its
                    // entry, so rows with the same level share one entry.
                    Hashtable tbl = new Hashtable();
                    // Rows without a usable level value go to this default level, whose name is
                    // localized.
                    string defLevelName = lanvaria.Objects.Lang.Get("cli.modules.admin.map.level0", "Основной слой");
                    ArrayList arrLevels = new ArrayList();
                    tbl["levels"] = arrLevels;
                    Hashtable hashLevels = new Hashtable();

                    for (int irw = 0; irw < csvTable.Rows.Count; irw++)
                    {
                        // Each row becomes one object: every non-null cell except "level" is
                        // stored as a string under its lower-cased column name.
                        Hashtable hash = new Hashtable();

                        string levelName = defLevelName;

                        for (int icol = 0; icol < csvTable.Columns.Count; icol++)
                        {
                            string columnName = csvTable.Columns[icol].ColumnName;
                            object value = csvTable.Rows[irw][icol];

                            // Null and DBNull cells are skipped, so their keys are absent from the
                            // object rather than present with an empty value.
                            if (value != null && !(value is System.DBNull))
                            {
                                switch (columnName)
                                {
                                    case "level":
                                        levelName = value.ToString();
                                        break;

                                    default:
                                        hash[columnName] = value.ToString();
                                        break;
                                }
                            }
                        }

                        // Levels are created on first use and appended in the order they first
                        // appear. Example: rows with levels A, B, A yield [A, B], with A holding
                        // two objects and B one.
                        Hashtable hashLevel = hashLevels[levelName] as Hashtable;
                        if (hashLevel == null)
                        {
                            hashLevel = new Hashtable();
                            arrLevels.Add(hashLevel);
                            hashLevels[levelName] = hashLevel;

                            hashLevel["name"] = levelName;
                            ArrayList arrObjects = new ArrayList();
                            hashLevel["objects"] = arrObjects;
                        }

                        ArrayList objs = hashLevel["objects"] as ArrayList;
                        objs.Add(hash);
                    }

                    ImportSettings(tbl);
                }
            }
            catch (Exception ex)
            {
                // All failures end here, including the header check and the empty-table check
                // above. The exception is logged, the user sees a localized error notice, and
                // nothing is rethrown.
                ClientStatic.Log(ex);

                string txtMessage = "Импорт настроек из выбранного файла невозможен.\r\n\r\nДополнительная информация в логе.";
                txtMessage = lanvaria.Objects.Lang.Get(m_LangPref + "notify.errorimport", "Импорт настроек из выбранного файла невозможен.\r\n\r\nДополнительная информация в логе.");
                ClientStatic.Notify.ShowError(txtMessage);
            }
        }

        #region Contextmenu
        /// <summary>
        /// Deletes exactly the current selection through OperationDeleteObject, only when m_Editor
        /// is set.
        /// </summary>
        private void miObjectDel_Click(object sender, EventArgs e)
        {
            if (!m_Editor) return;

            OperationDeleteObject(SelectedObjects);
        }

        /// <summary>
        /// Deletes the selection together with everything nested inside it. The selection is copied
        /// first so that growing the list does not modify SelectedObjects.
        /// </summary>
        private void miObjectDelGroup_Click(object sender, EventArgs e)
        {
            ArrayList arrayDelete = new ArrayList();
            for (int i = 0; i < SelectedObjects.Count; i++)
            {
                arrayDelete.Add(SelectedObjects[i]);
            }

            // Regions contribute their rooms. The loop re-reads Count, so appended items are also
            // visited. The Contains check prevents duplicates when a room is both selected and
            // inside a selected region.
            for (int i = 0; i < arrayDelete.Count; i++)
            {
                CObjectWP wp = (CObjectWP)arrayDelete[i];
                if (wp.Type == EObjectWPType.wptypeRegion)
                {
                    CObjectWPRegion region = (CObjectWPRegion)wp;
                    for (int j = 0; j < region.RoomColl.Count; j++)
                    {
                        if (!arrayDelete.Contains(region.RoomColl[j]))
                            arrayDelete.Add(region.RoomColl[j]);
                    }
                }
            }

            // This pass runs after the region pass so that rooms reached through a region also
            // contribute their objects. Example: one selected region with two rooms of three
            // objects each deletes nine items.
            for (int i = 0; i < arrayDelete.Count; i++)
            {
                CObjectWP wp = (CObjectWP)arrayDelete[i];
                if (wp.Type == EObjectWPType.wptypeRoom)
                {
                    CObjectWPRoom room = (CObjectWPRoom)wp;
                    for (int j = 0; j < room.ObjectColl.Count; j++)
                    {
                        if (!arrayDelete.Contains(room.ObjectColl[j]))
                            arrayDelete.Add(room.ObjectColl[j]);
                    }
                }
            }

            OperationDeleteObject(arrayDelete);
        }

        /// <summary>
        /// Undo is gated by m_Editor like the other editing commands.
        /// </summary>
        private void miUndo_Click(object sender, EventArgs e)
        {
            if (!m_Editor) return;

            OperationUndo();
        }

        /// <summary>
        /// Inserts a vertex into the selected polyline at the popup position, shifted by offsX and
        /// offsY into the coordinates the line's points use.
        /// </summary>
        private void miPointAdd_Click(object sender, EventArgs e)
        {
            if (!m_Editor) return;

            // A vertex is added only when the click is not on an existing vertex (InSelectionPoint
            // returns a negative index) and does lie on a segment.
            if (SelectedLine != null && SelectedLine.InSelectionPoint(1, 1, PopupMouseX + offsX, PopupMouseY + offsY) < 0)
            {
                int ind = SelectedLine.InSelectionInterval(1, 1, PopupMouseX + offsX, PopupMouseY + offsY);
                if (ind >= 0)
                {
                    // The segment index is taken as its first point, so inserting at ind + 1
                    // places the vertex between points ind and ind + 1. Example: a click on the
                    // segment from point 2 to point 3 inserts the new point at index 3.
                    SelectedLine.Points.Insert(ind + 1, new Point(PopupMouseX + offsX, PopupMouseY + offsY));
                    RedrawWindowSelf();
                }
            }
        }

        private void miPointDelete_Click(object sender, EventArgs e)
        {
            if (!m_Editor) return;

            if (SelectedLine != null)
            {
                int ind = SelectedLine.InSelectionPoint(1, 1, PopupMouseX + offsX, PopupMouseY + offsY);
                // The first and last points are never removed, so both line ends stay attached.
                // With four points, only indices 1 and 2 can be deleted.
                if (ind > 0 && ind < SelectedLine.Points.Count - 1)
                {
                    SelectedLine.Points.RemoveAt(ind);
                    RedrawWindowSelf();
                }
            }
        }

        /// <summary>
        /// Each add handler below passes its object type to miObjectAddFunc, which places the new
        /// object at the popup position.
        /// </summary>
        private void miAddSrv_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeServer);
        }

        private void miAddGate_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeSipGate);
        }

        private void miAddComp_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeComputer);
        }

        private void miAddSip_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeIpPhone);
        }

        private void miAddUsb_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeUSBPhone);
        }

        private void miAddFxs_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeAnalogPhone);
        }

        private void miAddVirt_Click(object sender, EventArgs e)
        {
            miObjectAddFunc(EObjectWPType.wptypeVirtualPhone);
        }

        /// <summary>
        /// Clears the selection with the false flag, then creates an object of the given type at
        /// the popup position. Unless Alt is held, the position first goes through
        /// GetPointArrangedCreating; holding Alt keeps the exact click position. Width and height
        /// are passed as zero.
        /// </summary>
        private void miObjectAddFunc(EObjectWPType wptype)
        {
            UnselectObjects(false);

            bool ctrl = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;

            Point arrangedPoint = new Point(PopupMouseX + offsX, PopupMouseY + offsY);
            if (!ctrl)
            {
                arrangedPoint = GetPointArrangedCreating(arrangedPoint);
            }

            CObjectWP wp = CreateNewObject(wptype, arrangedPoint.X, arrangedPoint.Y, 0, 0, true);

            // Servers are not assigned a level; every other type joins m_CurrentLevel.
            if (wp.Type != EObjectWPType.wptypeServer)
            {
                wp.Level = m_CurrentLevel;
            }

            // The creation is reported to the parent when it implements IWPEditorParent, and
            // otherwise to ObjectForm.
            if (Parent is IWPEditorParent)
                (Parent as IWPEditorParent).SetObjectCreated();
            else
                ObjectForm.SetObjectCreated();

        }

        private void miProperties_Click(object sender, EventArgs e)
        {
            SetProperties();
        }


        /// <summary>
        /// Moves each selected object so that its vertical centre equals the average centre, using
        /// integer division. Example: tops 10 and 50 with heights 20 and 40 give centres 20 and 70,
        /// an average of 45, and new tops 35 and 25. Only Top changes, and attached relation lines
        /// are re-routed before the redraw.
        /// </summary>
        private void miArrangeHor_Click(object sender, EventArgs e)
        {
            int summ = 0;
            for (int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                summ += wp.Top + wp.Height / 2;
            }
            summ /= SelCount;

            for (int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                wp.Top = summ - wp.Height / 2;
            }

            UpdateLinesForSelectedObjects();

            RedrawWindowSelf();
        }

        /// <summary>
        /// Same as the horizontal arrangement but on the x axis: each horizontal centre becomes the
        /// average of the centres, and only Left changes.
        /// </summary>
        private void miArrangeVer_Click(object sender, EventArgs e)
        {
            int summ = 0;
            for (int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                summ += wp.Left + wp.Width / 2;
            }
            summ /= SelCount;

            for (int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];
                wp.Left = summ - wp.Width / 2;
            }

            UpdateLinesForSelectedObjects();

            RedrawWindowSelf();
        }

        /// <summary>
        /// Collects the relation lines attached to selected objects, looked up in ObjectLineHash by
        /// object Id, and moves each line once. The Contains check keeps a line that joins two
        /// selected objects from being moved twice.
        /// </summary>
        private void UpdateLinesForSelectedObjects()
        {
            ArrayList arrayUpdItems = new ArrayList();

            for (int i = 0; i < SelCount; i++)
            {
                CObjectWP wp = (CObjectWP)SelectedObjects[i];

                if (ObjectLineHash.Contains(wp.Id))
                {
                    RelationLineItemCollection items = (RelationLineItemCollection)ObjectLineHash[wp.Id];
                    for (int j = 0; j < items.Count; j++)
                    {
                        CRelationLine line = items[j];
                        if (!arrayUpdItems.Contains(line))
                            arrayUpdItems.Add(line);
                    }
                }
            }

            for (int i = 0; i < arrayUpdItems.Count; i++)
            {
                CRelationLine line = (CRelationLine)arrayUpdItems[i];
                MoveRelationLine(line);
            }
        }

        /// <summary>
        /// Runs a ring test on the first selected object. Only analog phones are tested; any other
        /// type returns without a message.
        /// </summary>
        private void miTestRing_Click(object sender, System.EventArgs e)
        {
            CObjectWP wp = SelectedObjects[0] as CObjectWP;

            Guid id = Guid.Empty;
            HALChannelId hal_ChF = new HALChannelId();

            switch (wp.Type)
            {
                case EObjectWPType.wptypeAnalogPhone:
                    CObjectWPAnalogPhone phone = wp as CObjectWPAnalogPhone;
                    if (phone != null)
                    {
                        // A phone without a parent FXS has no internal line to test, so the user
                        // is told and the handler stops.
                        if (phone.ParentFXS != null)
                        {
                            id = phone.IntLine.ID;
                            hal_ChF = (HALChannelId)phone.IntLine.AdminTest_ChFA;
                        }
                        else
                        {
                            string txtParentNotLinked = "Невозможно запустить тест для неподсоединенного к серверу аппарата";
                            txtParentNotLinked = lanvaria.Objects.Lang.Get(m_LangPref + "notify.testnotlinked", "Невозможно запустить тест для неподсоединенного к серверу аппарата");
                            lanvariaMB.ShowInfo(txtParentNotLinked);
                            return;
                        }
                    }
                    break;
                default:
                    return;
            }


            // Starts test mode with the ID and channel of the phone's internal line, passing 5 as
            // the last argument. Ringing is requested only when the start returns
            // ETestModeResult.None; any other result shows a localized info message.
            ETestModeResult res = ClientStatic.CP.Admin_OfficeMap_TestMode_Start(id, hal_ChF, 5);
            if (res == lanvaria.Objects.ETestModeResult.None)
            {
                // звонок
                ClientStatic.CP.Admin_OfficeMap_TestMode_Ring(id, hal_ChF);
            }
            else
            {
                string txtTestCannotStart = "Невозможно запустить тестирование";
                txtTestCannotStart = lanvaria.Objects.Lang.Get(m_LangPref + "notify.testcannot", "Невозможно запустить тестирование");
				lanvariaMB.ShowInfo(txtTestCannotStart);
            }
        }
        /// <summary>
        /// Rebuilds the layout of the current level. It classifies objects by type, removes objects
        /// of unhandled types, and places gates, servers and each device type in fixed rows and
        /// columns. It then recomputes the route of every relation line on the level.
        /// </summary>
        private void miRebuildUnits_Click(object sender, System.EventArgs e)
        {
            ArrayList arraySrv = new ArrayList();
            ArrayList arrayComp = new ArrayList();
            ArrayList arrayFxs = new ArrayList();
            ArrayList arrayUsb = new ArrayList();
            ArrayList arraySip = new ArrayList();
            ArrayList arrayVirt = new ArrayList();
            ArrayList arrayGate = new ArrayList();
            ArrayList arrayGateUnused = new ArrayList();
            ArrayList arrayGateUsed = new ArrayList();

            ArrayList arrayRooms = new ArrayList();

            int SkippedGates = 0;

            // Counts gates in the whole script, not only this level. If there are any, servers,
            // devices and the bus line move 200 pixels down to leave room for the gate rows.
            for (int i = 0; i < m_Script.ObjectList.Count; i++)
            {
                CObjectWP wp = m_Script.ObjectList[i] as CObjectWP;
                switch (wp.Type)
                {
                    case EObjectWPType.wptypeSipGate:
                        SkippedGates++;
                        break;
                }
            }

            // Objects of unhandled types are removed from both the level list and the script. The
            // i-- compensates for the removal so the next element is not skipped.
            for (int i = 0; i < m_LevelObjectList.Count; i++)
            {
                CObjectWP wp = m_LevelObjectList[i] as CObjectWP;
                switch (wp.Type)
                {
                    case EObjectWPType.wptypeServer:
                        arraySrv.Add(wp);
                        break;
                    case EObjectWPType.wptypeComputer:
                        arrayComp.Add(wp);
                        arrayRooms.Add(wp);
                        break;
                    case EObjectWPType.wptypeAnalogPhone:
                        arrayFxs.Add(wp);
                        arrayRooms.Add(wp);
                        break;
                    case EObjectWPType.wptypeUSBPhone:
                        arrayUsb.Add(wp);
                        arrayRooms.Add(wp);
                        break;
                    case EObjectWPType.wptypeIpPhone:
                        arraySip.Add(wp);
                        arrayRooms.Add(wp);
                        break;
                    case EObjectWPType.wptypeVirtualPhone:
                        arrayVirt.Add(wp);
                        arrayRooms.Add(wp);
                        break;
                    case EObjectWPType.wptypeSipGate:
                        arrayGate.Add(wp);
                        // Gates are split by whether their TCPColl is empty.
                        if (((wp as CObjectWPSipGate).TCPColl.Count == 0))
                            arrayGateUnused.Add(wp);
                        else
                            arrayGateUsed.Add(wp);
                        break;
                    default:
                        m_LevelObjectList.RemoveAt(i);
                        m_Script.ObjectList.Remove(wp);
                        i--;
                        break;
                }
            }

            // Each list is sorted by the elements' own comparison, which fixes the placement order
            // within each group.
            arraySrv.Sort();
            arrayComp.Sort();
            arrayFxs.Sort();
            arrayUsb.Sort();
            arraySip.Sort();
            arrayVirt.Sort();
            arrayGate.Sort();
            arrayGateUnused.Sort();
            arrayGateUsed.Sort();

            // Device objects are detached from their rooms before being repositioned.
            for (int i = 0; i < arrayRooms.Count; i++)
            {
                CObjectWP wp = arrayRooms[i] as CObjectWP;
                wp.ParentRoom = null;
            }


            int nSizeComp = arrayComp.Count;
            int nSizeFxs = arrayFxs.Count;
            int nSizeUsb = arrayUsb.Count;
            int nSizeSip = arraySip.Count;
            int nSizeVirt = arrayVirt.Count;


            // Chooses nOpt, the number of rows per column, starting from the device count
            // excluding virtual phones. Candidates run from the scaled size (1.4 times plus one)
            // up to twice the unscaled size plus one. The candidate that minimizes total columns
            // times rows wins, and a tie keeps the smaller one. Example: 10 computers only give
            // nOptDiag 3, nOptSize 4, nOptMin 9 and a scaled start of 6. At 6 rows, computers need
            // 2 columns and each of the four empty types needs 1, so 6 × 6 = 36 is the minimum and
            // nOpt is 6.
            int nSizeRooms = nSizeComp + nSizeFxs + nSizeUsb + nSizeSip;
            int nOptDiag = (int)Math.Sqrt(nSizeRooms);
            if (nOptDiag == 0) nOptDiag = 1;
            int nOptSize = nSizeRooms / nOptDiag + 1;


            int nOptMin = nOptSize * 2 + 1;
            nOptSize = (int)(nOptSize * 1.4f) + 1;

            int nOpt = nOptSize;
            int nXComp = 0;
            int nXFxs = 0;
            int nXUsb = 0;
            int nXSip = 0;
            int nXVirt = 0;


            int nOptimConst = int.MaxValue;
            for (int i = nOptSize; i <= nOptMin; i++)
            {
                nXComp = (nSizeComp - 1) / i + 1;
                nXFxs = (nSizeFxs - 1) / i + 1;
                nXUsb = (nSizeUsb - 1) / i + 1;
                nXSip = (nSizeSip - 1) / i + 1;
                // An empty group still counts one column, because (0 - 1) / i is 0 under integer
                // division; every type therefore reserves at least one column.
                nXVirt = (nSizeVirt - 1) / i + 1;

                int nSumF = nXComp + nXFxs + nXUsb + nXSip + nXVirt;
                int nOptim = nSumF * i;
                if (nOptim < nOptimConst)
                {
                    nOptimConst = nOptim;
                    nOpt = i;
                }
            }
            if (nOpt == 0) nOpt = 1;

            nXComp = (nSizeComp - 1) / nOpt + 1;
            nXFxs = (nSizeFxs - 1) / nOpt + 1;
            nXUsb = (nSizeUsb - 1) / nOpt + 1;
            nXSip = (nSizeSip - 1) / nOpt + 1;
            nXVirt = (nSizeVirt - 1) / nOpt + 1;

            // Starting column of each device group, in the order computers, USB phones, analog
            // phones, IP phones, virtual phones. Each group begins right after the previous
            // group's columns.
            int x1 = 0;
            int x2 = x1 + nXComp;
            int x3 = x2 + nXUsb;
            int x4 = x3 + nXFxs;
            int x5 = x4 + nXSip;

            int BaseTop = 30;
            int top = BaseTop;

            // llHeigth is the y of the shared horizontal bus that device lines run along. It lies
            // above the first device row, which sits at top + 180.
            int llHeigth = 170;
            if (SkippedGates > 0)
            {
                top += 200;
                llHeigth += 200;
            }

            arrayGate.Sort();

            // Gates fill two rows 100 pixels apart starting at BaseTop, two per column, with
            // columns 120 pixels apart: index 0 goes to (100, 30), 1 to (100, 130), 2 to (220,
            // 30).
            for (int i = 0; i < arrayGate.Count; i++)
            {
                CObjectWP wp = arrayGate[i] as CObjectWP;
                wp.ParentRoom = null;
                wp.Left = 100 + (i / 2) * 120;
                wp.Top = BaseTop + (i % 2) * 100;
            }

            // Servers form a single row at top, 300 pixels apart.
            for (int i = 0; i < arraySrv.Count; i++)
            {
                CObjectWP wp = arraySrv[i] as CObjectWP;
                wp.ParentRoom = null;
                wp.Left = 100 + i * 300;
                wp.Top = top;
            }

            // Device i goes to column start + i / nOpt and row i % nOpt, with columns 150 pixels
            // and rows 60 pixels apart. With nOpt 6, computer 7 lands in the second column's
            // second row.
            for (int i = 0; i < arrayComp.Count; i++)
            {
                CObjectWP wp = arrayComp[i] as CObjectWP;
                int nX = x1 + (i / nOpt);
                int left = 100 + 150 * nX;
                int ntop = top + 180 + (i % nOpt) * 60;
                wp.Left = left;
                wp.Top = ntop;
            }

            for (int i = 0; i < arrayUsb.Count; i++)
            {
                CObjectWP wp = arrayUsb[i] as CObjectWP;
                int nX = x2 + (i / nOpt);
                int left = 100 + 150 * nX;
                int ntop = top + 180 + (i % nOpt) * 60;
                wp.Left = left;
                wp.Top = ntop;

            }

            for (int i = 0; i < arrayFxs.Count; i++)
            {
                CObjectWP wp = arrayFxs[i] as CObjectWP;
                int nX = x3 + (i / nOpt);
                int left = 100 + 150 * nX;
                int ntop = top + 180 + (i % nOpt) * 60;
                wp.Left = left;
                wp.Top = ntop;

            }

            for (int i = 0; i < arraySip.Count; i++)
            {
                CObjectWP wp = arraySip[i] as CObjectWP;
                int nX = x4 + (i / nOpt);
                int left = 100 + 150 * nX;
                int ntop = top + 180 + (i % nOpt) * 60;
                wp.Left = left;
                wp.Top = ntop;

            }

            for (int i = 0; i < arrayVirt.Count; i++)
            {
                CObjectWP wp = arrayVirt[i] as CObjectWP;
                int nX = x5 + (i / nOpt);
                int left = 100 + 150 * nX;
                int ntop = top + 180 + (i % nOpt) * 60;
                wp.Left = left;
                wp.Top = ntop;
            }


            // Replaces each line's points with an orthogonal route based on the new positions.
            for (int i = 0; i < m_LevelLineList.Count; i++)
            {
                CRelationLine line = m_LevelLineList[i] as CRelationLine;

                ERelationType rel = line.Type;
                CObjectWP obj1 = line.Object1;
                CObjectWP obj2 = line.Object2;

                // Endpoints are ordered so that obj1 has the smaller numeric type value; the route
                // chosen below depends on obj1's type.
                if ((int)obj1.Type > (int)obj2.Type)
                {
                    CObjectWP objTmp = obj1;
                    obj1 = obj2;
                    obj2 = objTmp;
                }

                // The relation type's numeric value minus 7, with 3 folded into 2, becomes an
                // offset index. It shifts parallel lines by a few pixels per step so they do not
                // overlap.
                int rels = (int)rel - 7;
                if (rels == 3) rels = 2;

                line.Points.Clear();
                // Every route starts at the centre of obj1.
                line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2));

                // Server-to-gate lines leave above the server and run across. A gate in the top
                // row (Top under 100) is reached through an extra detour at x = 40 and 100 pixels
                // higher; other gates are reached by going straight across and down.
                if (obj1.Type == EObjectWPType.wptypeServer && obj2.Type == EObjectWPType.wptypeSipGate)
                {
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 25 + rels * 5));
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40, obj1.Top + obj1.Height / 2 - 10 + rels * 5 - 40));
                    line.Points.Add(new Point(obj1.Left + obj1.Width / 2 + 40, obj1.Top - obj1.Height / 10 - 10 + rels * 5));
                    if (obj2.Top < 100)
                    {
                        line.Points.Add(new Point(40, obj1.Top - obj1.Height / 10 - 10 + rels * 5));
                        line.Points.Add(new Point(40, obj1.Top - obj1.Height / 10 - 10 + rels * 5 - 100));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj1.Top - obj1.Height / 10 - 10 + rels * 5 - 100));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 10 + rels * 5));
                    }
                    else
                    {
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj1.Top - obj1.Height / 10 - 10 + rels * 5));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 10 + rels * 5));
                    }
                }
                else
                {
                    // Server lines go right to twice the server's width, drop to the bus at
                    // llHeigth, and follow it to 60 pixels left of the device.
                    if (obj1.Type == EObjectWPType.wptypeServer)
                    {
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 10 + rels * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width * 2 - rels * 5, obj1.Top + obj1.Height / 2 - 10 + rels * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width * 2 - rels * 5, llHeigth + rels * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + rels * 5, llHeigth + rels * 5));
                    }
                    else if (obj1.Type == EObjectWPType.wptypeComputer)
                    {
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj1.Height / 2 - 6 + rels * 3));
                        line.Points.Add(new Point(obj1.Left - 60 + rels * 5, obj1.Top + obj2.Height / 2 - 6 + rels * 3));
                        line.Points.Add(new Point(obj1.Left - 60 + rels * 5, llHeigth + rels * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + rels * 5, llHeigth + rels * 5));
                    }
                    else if (obj1.Type == EObjectWPType.wptypeSipGate)
                    {
                        // Gate lines clear the start point and build their full path here. The
                        // path goes down below the gate, across to just right of the first
                        // server's column, down to the server row, right to twice the server
                        // width, down to the bus and into the device. The continue skips the
                        // shared ending below.
                        line.Points.Clear();
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2, obj1.Top + obj2.Height / 2));
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2 - rels * 5, obj1.Top + obj1.Height / 2 + rels * 5));
                        line.Points.Add(new Point(obj1.Left + obj1.Width / 2 - rels * 5, obj1.Top + obj1.Height + 30 + rels * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - rels * 5, obj1.Top + obj1.Height + 30 + rels * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX / 2 + 40 - rels * 5, top + StaticWP.m_SizeServerX / 2 - 10 + rels * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - rels * 5, top + StaticWP.m_SizeServerX / 2 - 10 + rels * 5));
                        line.Points.Add(new Point(100 + StaticWP.m_SizeServerX * 2 - rels * 5, llHeigth + rels * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + rels * 5, llHeigth + rels * 5));
                        line.Points.Add(new Point(obj2.Left - 60 + rels * 5, obj2.Top + obj2.Height / 2 - 6 + rels * 3));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 6 + rels * 3));
                        line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2));
                        continue;
                    }
                    // Shared ending for server and computer routes: down from the bus on the left
                    // of obj2 to its row, then right into its centre.
                    line.Points.Add(new Point(obj2.Left - 60 + rels * 5, obj2.Top + obj2.Height / 2 - 6 + rels * 3));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2 - 6 + rels * 3));
                    line.Points.Add(new Point(obj2.Left + obj2.Width / 2, obj2.Top + obj2.Height / 2));
                }
            }

            // Called once, after all objects and lines are placed, with the origin and true.
            Locate(new Point(0, 0), true);
        }
        #endregion

    }
}
