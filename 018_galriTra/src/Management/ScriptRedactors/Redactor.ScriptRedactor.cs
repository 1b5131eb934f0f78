/*
 * Loads a script file into the redactor's script model, rebuilds the transfer lines between its
 * objects and draws them, and also serves a read-only mode that first fetches the script from the
 * server. OpenFile parses XML or JSON into m_ScriptH and indexes the loaded lines in
 * ObjectLineHash, keyed by object Id. It then derives further lines from menu pairs, radio pairs
 * and properties marked as transfers, before RebuildAllLines lays them out. RebuildAllLines and
 * Locate depend on the shared SelectedObjects list, and the offsX/offsY view offsets are kept in
 * step with the two scrollbars. The remaining methods reset transient state, lay out the
 * scrollbars and canvas, seed a new script with starting objects, set default colours and scroll
 * on the mouse wheel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.SVC;
using Encoding = System.Text.Encoding;

namespace galriTra.Management.ScriptRedactors
{
    #region Redactor

    public partial class ScriptRedactor : UserControl, IRedactorProperties, IClientKeyDown, IgalriTraKeyUp
    {
        #region Methods

        #region Работа с файлами

        /// <summary>
        /// Parses by file extension, then builds the line index and derived lines whatever the
        /// outcome. A parse exception is caught and logged, and ErrorOnOpening is set, so the steps
        /// below still run on whatever was read. A file with any other extension matches no case,
        /// reads nothing, and is still treated as a successful open.
        /// </summary>
        public void OpenFile(string localpath)
        {
            try
            {
                // Reset first so a failure flag left by an earlier open does not mark this file as
                // broken.
                m_ScriptH.ErrorOnOpening = false;
                m_ScriptH.LocalAddress = localpath;
                if (Parent is IRedactorChangeParent)
                {//Обновить қ родителю
                    // GetDirectoryName followed by GetFileName gives the name of the folder
                    // holding the file, so "...\Main\script.xml" shows "Main". The error message
                    // below uses the same folder name.
                    var path = Path.GetFileName(Path.GetDirectoryName(localpath));
                    ((IRedactorChangeParent)Parent).SetTextProperty(path);
                }
                // Leading dots are trimmed and the result lowercased, so "Script.XML" yields "xml"
                // and matches the first case.
                string ext = System.IO.Path.GetExtension(localpath).Trim('.').ToLower();
                switch (ext)
                {
                    case "xml":
                        XmlTextReader scrReader = null;
                        try
                        {
                            scrReader = new XmlTextReader(localpath);
                            // With no resolver, the reader does not fetch external entities or
                            // DTDs that the file names, and WhitespaceHandling.None keeps
                            // whitespace-only nodes away from ReadFromXml.
                            scrReader.XmlResolver = null;
                            scrReader.WhitespaceHandling = WhitespaceHandling.None;
                            m_ScriptH.ReadFromXml(scrReader);
                        }
                        finally
                        {
                            // The finally block closes the reader even when ReadFromXml throws,
                            // and the exception then reaches the outer catch.
                            if (scrReader != null) scrReader.Close();
                        }           
                        break;
                    case "json":
                        var text = FileOperator.ReadTextFileUTF8(localpath);
                        var root = ParserJSON.Parse(text);
                        m_ScriptH.ParseJson(root);
                        break;
                }
                // Reached only when parsing did not throw, so ModifiedFlag is cleared only for a
                // clean load.
                ShiftToZero();
                ModifiedFlag = false;
            }
            catch (Exception e)
            {
                m_ScriptH.ErrorOnOpening = true;
                ClientStatic.Log("ScriptRedactor OpenFile", e);
            }
            // поставить ширину и высоту для всех объектов, которые не CObjectHMenu
            for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
            {
                // Only MSPlugin objects and comment frames keep their loaded size; every other
                // object is reset to the redactor's uniform m_ObjectSizeX by m_ObjectSizeY, so
                // sizes stored in the file are ignored for them. This runs even after a failed
                // open, on whatever objects were read before the exception.
                CObjectH obj = m_ScriptH.ObjectList[i] as CObjectH;
                if (obj.TypeH != EObjectH.MSPlugin && obj.TypeH != EObjectH.Comment)
                {
                    obj.Width = m_ObjectSizeX;
                    obj.Height = m_ObjectSizeY;
                }
            }

            // After a failure the redactor marks the script as modified and warns the user. The
            // loaded lines are then not indexed, so the existence checks below find none of the
            // file's lines.
            if (m_ScriptH.ErrorOnOpening)
            {
                ModifiedFlag = true;
                string text = "Ошибка при открытии файла сценария «{0}»\n\nБудьте осторожны, сценарий может вести себя некорретно.";
                // Lang.Get looks up a localized message under the redactor's prefix and falls back
                // to the Russian default text. Its {0} is filled with the folder name.
                text = Lang.Get(m_LangPref + "notify.scriptopenerror", text);
                text = string.Format(text, Path.GetFileName(Path.GetDirectoryName(localpath)));
                lanvariaMB.ShowError(text);
            }
            else
            {
                // Each line with both ends set is appended to the lists of both end objects, so
                // one line appears under two Ids. A line whose ends are the same object is added
                // twice to the same list. Lists are created on first use with room for 50 lines,
                // and lines missing an end are skipped. OpenFile never clears ObjectLineHash;
                // ClearTemp does.
                for (int i = 0; i < m_ScriptH.LineList.Count; i++)
                {
                    CTransferLine transLine = (CTransferLine)m_ScriptH.LineList[i];
                    if (transLine.object1 != null && transLine.object2 != null)
                    {
                        if (!ObjectLineHash.Contains(transLine.object1.Id))
                            ObjectLineHash.Add(transLine.object1.Id, new ArrayList(50));
                        if (!ObjectLineHash.Contains(transLine.object2.Id))
                            ObjectLineHash.Add(transLine.object2.Id, new ArrayList(50));

                        ArrayList ar = (ArrayList)ObjectLineHash[transLine.object1.Id];
                        ar.Add(transLine);
                        ar = (ArrayList)ObjectLineHash[transLine.object2.Id];
                        ar.Add(transLine);
                    }
                }
            }
            // Second pass: for every link held in object data, it looks for an existing line
            // between the two objects in either direction. A match is tagged with the property it
            // came from. Otherwise the target is looked up by Id in ObjectList: if found, a new
            // line is built to that instance, and if not, the dangling reference is cleared.
            for (int i = 0; i < m_ScriptH.ObjectList.Count; i++)
            {
                CObjectH obj = m_ScriptH.ObjectList[i] as CObjectH;
                Type objType = obj.GetType();
                // Read once per object and used by the attribute-driven loop at the end of this
                // iteration.
                PropertyInfo[] objProperties = objType.GetProperties();
                if (obj is CObjectHMenu)
                {//Для объектов меню особый случай: Pairs не объявлены в атрибутах. Поэтому так
                    var mnu = obj as CObjectHMenu;
                    var propertyName = "Pairs";
                    for (int j = 0; j < mnu.Pairs.Arr.Count; j++)
                    {
                        var pair = mnu.Pairs.Arr[j] as CMenuPair;
                        var dest = pair.Object;
                        if (dest != null)
                        {//Добавить транслиний между ними

                            // The argument text becomes the line title. One longer than 30
                            // characters is cut to its first 30 plus "...", so a 40-character
                            // argument gives a 33-character title.
                            string title = "";
                            if (pair.Argument != null)
                            {
                                title = pair.Argument.ToString();
                                //Урежим, что не влезло при создании
                                if (title.Length > 30) title = title.Substring(0, 30) + "...";
                            }
                            ETransferLineSense sence = ETransferLineSense.MenuPair; //Она самая общая
                            bool exist = false;
                            // A line counts as existing only if it joins the same two objects, has
                            // the same sense and has exactly the same title. A line with the same
                            // ends but another title does not match, so a new one is built.
                            ArrayList aLines = (ArrayList)ObjectLineHash[obj.Id];
                            if (aLines != null)
                            {
                                for (int m = 0; m < aLines.Count; m++)
                                {
                                    CTransferLine oneLine = aLines[m] as CTransferLine;
                                    if (oneLine != null)
                                    {//Если существует, то не создаем
                                        if ((oneLine.object1.Id == obj.Id && oneLine.object2.Id == dest.Id)
                                             || (oneLine.object2.Id == obj.Id && oneLine.object1.Id == dest.Id))
                                        {
                                            if (oneLine.Sense == sence && oneLine.Title == title)
                                            {
                                                exist = true;
                                                // Tagging the matched line with "Pairs" ties it back
                                                // to the menu pairs it represents.
                                                oneLine.PropertyName = propertyName;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!exist)
                            {//Если связи не существует, сцепить объекты
                                // The target is looked up by Id rather than through the pair's own
                                // reference, so the new line joins the instance actually held in
                                // ObjectList. That instance then replaces dest.
                                CObjectH found = null;
                                for (int t = 0; t < m_ScriptH.ObjectList.Count; ++t)
                                {
                                    found = m_ScriptH.ObjectList[t] as CObjectH;
                                    if (found.Id == dest.Id) break;
                                    found = null;
                                }
                                //Он может не существовать в принципе - при обращении по uid или по номеру вместо меню
                                if (found == null)
                                {//То уд. ссылку
                                    pair.Object = null;
                                }
                                else
                                {
                                    dest = found;
                                    BuildTransferLine(obj, dest, sence, title, propertyName);
                                }
                            }
                        }
                    }
                }
                //транслинии между меню и радио объекта
                if (obj is CObjectHDlgRadio)
                {
                    var dlgRadio = obj as CObjectHDlgRadio;
                    var propertyName = "RadioPairs";
                    // Unlike menu Pairs, both the radio pair container and its array may be null
                    // here, and then no radio lines are derived.
                    if ((dlgRadio.RadioPairs != null) && (dlgRadio.RadioPairs.Arr != null))
                    {
                        for (int j = 0; j < dlgRadio.RadioPairs.Arr.Count; j++)
                        {
                            var pair = dlgRadio.RadioPairs.Arr[j] as CRadioPair;
                            var dest = (CObjectH)pair.RadioObject;
                            if (dest != null)
                            {//Добавить транслиний между ними

                                // Titles carry the one-based pair position, so a third pair
                                // labelled "Yes" gives "(3): Yes". They are cut at 30 characters
                                // plus "..." like menu titles.
                                string title = "(" + (j + 1) + "): ";
                                title += pair.RadioLabel;
                                if (title.Length > 30) title = title.Substring(0, 30) + "...";

                                ETransferLineSense sence = ETransferLineSense.MenuPair; //Она самая общая
                                bool exist = false;
                                ArrayList aLines = (ArrayList)ObjectLineHash[obj.Id];
                                if (aLines != null)
                                {
                                    for (int m = 0; m < aLines.Count; m++)
                                    {
                                        CTransferLine oneLine = aLines[m] as CTransferLine;
                                        if (oneLine != null)
                                        {//Если существует, то не создаем
                                            if ((oneLine.object1.Id == obj.Id && oneLine.object2.Id == dest.Id)
                                                 || (oneLine.object2.Id == obj.Id && oneLine.object1.Id == dest.Id))
                                            {
                                                if (oneLine.Sense == sence && oneLine.Title == title)
                                                {
                                                    exist = true;
                                                    // A matched radio line is tagged with "RadioPairs",
                                                    // following the menu case.
                                                    oneLine.PropertyName = propertyName;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!exist)
                                {//Если связи не существует, сцепить объекты
                                    CObjectH found = null;
                                    for (int t = 0; t < m_ScriptH.ObjectList.Count; ++t)
                                    {
                                        found = m_ScriptH.ObjectList[t] as CObjectH;
                                        if (found.Id == dest.Id) break;
                                        found = null;
                                    }
                                    //Он может не существовать в принципе - при обращении по uid или по номеру вместо меню
                                    if (found == null)
                                    {//То уд. ссылку
                                        // The missing target is dropped from the radio pair
                                        // itself, so it no longer refers to an object outside
                                        // ObjectList.
                                        pair.RadioObject = null;
                                    }
                                    else
                                    {
                                        dest = found;
                                        BuildTransferLine(obj, dest, sence, title, propertyName);
                                    }
                                }
                            }
                        }
                    }
                }

                //транслинии между объектами указанными через InspectorParams()
                foreach (PropertyInfo prop in objProperties)
                {
                    // Only properties visible in the Redactor application take part. Of these,
                    // only those whose first InspectorParams attribute has the transfer edit type
                    // make lines.
                    if (ScriptClientApp.CanViewPropertyOnApp(prop, EClientApp.Redactor))
                    {
                        object[] attributes = prop.GetCustomAttributes(typeof(InspectorParams), true);
                        if (attributes.Length != 0)
                        {
                            InspectorParams insPar = (InspectorParams)attributes[0];
                            if (insPar.FillEditType == EFillEditType.InspectorComboBoxTransfer)
                            {//Показываем только свойства, означающие трансферы
                                // A null value or one that is not a CObjectH yields no line.
                                var dest = prop.GetValue(obj, null) as CObjectH;
                                if (dest != null)
                                {//Добавить транслиний между ними
                                    // The sense starts from the property name, and
                                    // GetTransferTitle may change both the sense and the title
                                    // through its ref arguments.
                                    var sence = Redactor.GetTransferSenseByName(prop.Name);
                                    string title = "";
                                    GetTransferTitle(prop, obj, ref sence, ref title);
                                    bool exist = false;
                                    ArrayList aLines = (ArrayList)ObjectLineHash[obj.Id];
                                    if (aLines != null)
                                    {
                                        for (int m = 0; m < aLines.Count; m++)
                                        {
                                            CTransferLine oneLine = aLines[m] as CTransferLine;
                                            if (oneLine != null)
                                            {//Если существует, то не создаем
                                                if ((oneLine.object1.Id == obj.Id && oneLine.object2.Id == dest.Id)
                                                     || (oneLine.object2.Id == obj.Id && oneLine.object1.Id == dest.Id))
                                                {
                                                    // This check is looser than the pair checks. Once
                                                    // the sense matches, the sense and title are
                                                    // recomputed for this property, using the line's
                                                    // object1 and falling back to a default title by
                                                    // sense and object type. The line counts as existing
                                                    // if its sense, property name or title equals those
                                                    // values. A matched line has its property name and
                                                    // title overwritten.
                                                    if (oneLine.Sense == sence)
                                                    {
                                                        string propertyName = prop.Name;
                                                        var sense_tmp = Redactor.GetTransferSenseByName(propertyName);
                                                        var title_tmp = "";
                                                        GetTransferTitle(prop, oneLine.object1, ref sense_tmp, ref title_tmp);
                                                        //Для тех линий, у которых имя не совпадает со стандартным сентэ
                                                        if (title_tmp == "") title_tmp = GetTransferTitle(sense_tmp, obj.Type2);

                                                        if (oneLine.Sense == sense_tmp || oneLine.PropertyName == propertyName || oneLine.Title == title_tmp)
                                                        {
                                                            exist = true;
                                                            oneLine.PropertyName = propertyName;
                                                            oneLine.Title = title_tmp;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (!exist)
                                    {//Если связи не существует, сцепить объекты
                                        CObjectH found = null;
                                        for (int j = 0; j < m_ScriptH.ObjectList.Count; ++j)
                                        {
                                            found = m_ScriptH.ObjectList[j] as CObjectH;
                                            if (found.Id == dest.Id) break;
                                            found = null;
                                        }
                                        //Он может не существовать в принципе - при обращении по uid или по номеру вместо меню
                                        if (found == null)
                                        {//То уд. ссылку
                                            // With no such object in the list, the property itself
                                            // is cleared through reflection.
                                            prop.SetValue(obj, null, null);
                                        }
                                        else
                                        {
                                            dest = found;
                                            // The property name is stored on the new line, so the
                                            // existence check above recognizes it on a later pass.
                                            BuildTransferLine(obj, dest, sence, title, prop.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Lays out every derived line, then redraws. With no selection, RebuildAllLines moves
            // all lines.
            RebuildAllLines();

            RedrawWindowSelf();
        }

        /// <summary>
        /// Resets transient editing state only: selection, the line index, objects being
        /// transferred, mouse and frame-drawn flags, and the view offsets with their scrollbars.
        /// The script model is left untouched. Any exception is logged and the remaining steps are
        /// skipped.
        /// </summary>
        public void ClearTemp()
        {
            try
            {
                SelectedObjects.Clear();
                ObjectLineHash.Clear();
                m_TransferingObjects.Clear();
                ResetFlags();
                MBLeft = false;
                MBRight = false;
                m_SelectionFrameDrawn = false;
                m_MovingFrameDrawn = false;
                m_TransferDrawn = false;
                m_TransferSelectedDrawn = false;
                m_RegionFrameDrawn = false;
                m_RegionResizingFrameDrawn = false;
                // offsX and offsY mirror the scrollbar values, so both pairs are zeroed together.
                offsX = 0;
                offsY = 0;
                ScrollH.Value = 0;
                ScrollV.Value = 0;
            }
            catch (Exception e)
            {
                ClientStatic.Log(e.ToString());
            }
        }

        #endregion

        #region External Methods

        /// <summary>
        /// Получить лист выделенных объектов
        /// </summary>
        /// <returns> Array List </returns>
        public ArrayList GetSelectedObjects()
        {
            // The control's own list is returned, so changes a caller makes to it change the
            // redactor's selection.
            return SelectedObjects;
        }

        /// <summary>
        /// Обновить положение редактора относительно размера.
        /// Данный метод должен вызываться родителем при изменении собственных размеров.
        /// </summary>
        public void UpdateRedactorSizes()
        {
            try
            {
                // SuspendLayout and ResumeLayout batch the moves below into one layout pass.
                this.SuspendLayout();
                //Пересчитать границы 
                int tempWidth = this.Width - ScrollV.Width;
                int tempHeight = this.Height - ScrollH.Height;

                // The vertical bar sits at the right edge, the horizontal bar at the bottom,
                // SchemeBox fills the corner square, and pBox fills the rest. For an 800x600
                // control with 17-pixel bars, pBox is 783x583 and SchemeBox sits at (783, 583).
                ScrollV.Left = tempWidth;
                ScrollH.Top = tempHeight;
                SchemeBox.Left = tempWidth;
                SchemeBox.Top = tempHeight;
                pBox.Width = tempWidth;
                pBox.Height = tempHeight;
                //Спинаем углы
                pBox.Left = 0;
                pBox.Top = 0;
                ScrollV.Height = tempHeight;
                ScrollH.Width = tempWidth;

                ScrollV.Top = 0;
                ScrollH.Left = 0;
                this.ResumeLayout();
            }
            catch (Exception e)
            {
                ClientStatic.Log(e.ToString());
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Перепостроить все линии
        /// </summary>
        public void RebuildAllLines()
        {
            try
            {
                // The line type comes from the parent when it implements IRedactorChangeParent,
                // and defaults otherwise. Only Line or Curved replaces a line's own type; any
                // other value keeps each line's type.
                ETransferLineType currentLineType = default(ETransferLineType);
                if (Parent is IRedactorChangeParent)
                    currentLineType = (ETransferLineType)((IRedactorChangeParent)Parent).GetCurrentLineType();

                for (int i = 0; i < m_ScriptH.LineList.Count; i++)
                {
                    CTransferLine line = (CTransferLine)m_ScriptH.LineList[i];
                    // With several objects selected, only lines joining two selected objects are
                    // moved. With exactly one selected, only lines whose object1 is that object
                    // are moved, and lines ending at it are left. With none selected, every line
                    // is moved.
                    if (SelectedObjects.Count > 1)
                    {
                        if (SelectedObjects.Contains(line.object1)
                                && SelectedObjects.Contains(line.object2))
                        {
                            if (currentLineType == ETransferLineType.Line || currentLineType == ETransferLineType.Curved) { line.Type = currentLineType; }
                            MoveTransferLine(ref line);
                        }
                    }
                    else if (SelectedObjects.Count == 1)
                    {
                        if (SelectedObjects.Contains(line.object1))
                        {
                            if (currentLineType == ETransferLineType.Line || currentLineType == ETransferLineType.Curved) { line.Type = currentLineType; }
                            MoveTransferLine(ref line);
                        }
                    }
                    else
                    {
                        if (currentLineType == ETransferLineType.Line || currentLineType == ETransferLineType.Curved) { line.Type = currentLineType; }
                        MoveTransferLine(ref line);
                    }
                }
                RedrawWindowSelf();
            }
            catch (Exception e)
            {
                ClientStatic.Log(e.ToString());
            }
        }

        /// <summary>
        /// Same as RebuildAllLines but ignores the selection, so every line is moved.
        /// </summary>
        public void RebuildAllLinesViewer()
        {
            try
            {
                ETransferLineType currentLineType = default(ETransferLineType);
                if (Parent is IRedactorChangeParent)
                    currentLineType = (ETransferLineType)((IRedactorChangeParent)Parent).GetCurrentLineType();

                for (int i = 0; i < m_ScriptH.LineList.Count; i++)
                {
                    CTransferLine line = (CTransferLine)m_ScriptH.LineList[i];
                    if (currentLineType == ETransferLineType.Line || currentLineType == ETransferLineType.Curved) { line.Type = currentLineType; }
                    MoveTransferLine(ref line);
                }
                RedrawWindowSelf();
            }
            catch (Exception e)
            {
                ClientStatic.Log(e.ToString());
            }
        }

        /// <summary>
        /// Сделать новый скрипт
        /// </summary>
        public void SetNewScript()
        {
            // Marks the control as an editor and creates the starting objects for the script type,
            // at (50, 20). A type outside the three cases creates nothing.
            try
            {
                m_Editor = true;
                int ID = 0;
                int start_x = 50, start_y = 20;
                CObject startA = null;
                switch (m_ScriptType)
                {
                    case EScriptType.IVR:
                        ID = 101;
                        // For IVR, ID 101 is created as the start object and ID 202 as the hang-up
                        // object, three object widths to the right. With a width of 32 it lands at
                        // x = 50 + 96 = 146.
                        CObjectHStart startIVR = (CObjectHStart)CreateNewObject(ID, start_x, start_y);
                        startIVR.Selected = false;
                        startIVR.PrevSelected = false;
                        ID = 202;
                        CObjectHHangOn hang_IVR = (CObjectHHangOn)CreateNewObject(ID, start_x + m_ObjectSizeX * 3, start_y);

                        hang_IVR.Selected = false;
                        hang_IVR.PrevSelected = false;
                        // The start object's Transfer property and the built line are set together
                        // under the same "Transfer" name. This matches how OpenFile recognizes
                        // property-based lines.
                        startIVR.Transfer = hang_IVR;
                        ETransferLineSense lineSense = ETransferLineSense.Unknown;
                        string lineText = "";
                        string pPropertyName = "Transfer";
                        BuildTransferLine(startIVR, hang_IVR, lineSense, lineText, pPropertyName);
                        break;
                    case EScriptType.Talk:
                        ID = 101;
                        startA = CreateNewObject(ID, start_x, start_y);
                        startA.Selected = false;
                        startA.PrevSelected = false;
                        break;
                    case EScriptType.SVC:
                        ID = 101;
                        startA = CreateNewObject(ID, start_x, start_y);
                        startA.Selected = false;
                        startA.PrevSelected = false;
                        break;
                }
                // Lines are laid out before UnselectObjects, so the new script ends with nothing
                // selected.
                RebuildAllLines();
                UnselectObjects();
            }
            catch (Exception e) { ClientStatic.Log(e.ToString()); }
        }

        /// <summary>
        /// Есть выделение и надо найти этот объект и прокрутить рамку к нему
        /// Выделяется всегжа другой ноой снимается старое
        /// </summary>
        /// <param name="obj"></param>
        public void Locate(CObject obj)
        {
            // Replaces any selection with obj and scrolls only as far as needed to bring it into
            // view. The horizontal margin is half the view width less MaxTitleWidth, and the
            // vertical margin is half the height less 30.
            UnselectObjects();
            SelectedObjects.Add(obj);
            obj.Selected = true;
            obj.PrevSelected = true;

            int selectedX = obj.Left;
            int selectedY = obj.Top;
            int offsetX = (pBox.Width - MaxTitleWidth) / 2;
            int offsetY = (pBox.Height - 30) / 2;

            // The first two checks scroll left or up when the object lies before the margin, never
            // past the field's top-left corner.
            if (offsX > selectedX - offsetX)
            {
                offsX = Math.Max(m_FieldRect.Left, selectedX - offsetX);
                ScrollH.Value = offsX;
            }
            if (offsY > selectedY - offsetY)
            {
                offsY = Math.Max(m_FieldRect.Top, selectedY - offsetY);
                ScrollV.Value = offsY;
            }
            // Scrolls right when the object's right edge plus margin passes the view, capped at
            // RealMaxX minus the view width. For an 800x600 view with MaxTitleWidth 100, an object
            // at Left 1000 and width 32, and offsX 0: offsetX is 350, the limit is 1000 + 32 + 350
            // - 750 = 632, and offsX becomes 632 if RealMaxX allows it.
            if (offsX < selectedX + obj.Width + offsetX - (pBox.Width - MaxTitleWidth/2))
            {
                offsX = Math.Max(m_FieldRect.Left, Math.Min(selectedX + obj.Width + offsetX - (pBox.Width - MaxTitleWidth / 2), RealMaxX - pBox.Width));
                ScrollH.Value = offsX;
            }
            // The vertical check measures against the full view height, with no title allowance.
            if (offsY + pBox.Height < selectedY + obj.Height + offsetY)
            {
                offsY = Math.Max(m_FieldRect.Top, Math.Min(selectedY + obj.Height + offsetY - pBox.Height, RealMaxY - pBox.Height));
                ScrollV.Value = offsY;
            }
            ScrollH.Refresh();
            ScrollV.Refresh();
            RedrawWindowSelf();
            // Called after the redraw with the one-object selection built above.
            MakeChangeSelectionArray(SelectedObjects);
        }

        /// <summary>
        /// Returns the local path under the work directory, or "" when the server reports no such
        /// script. The file is copied only when its MD5 differs from the server's or no local file
        /// exists. The path is returned even if the copy fails, so the caller checks File.Exists.
        /// If ServerPath is rooted, Path.Combine returns it unchanged.
        /// </summary>
        private string DownloadScriptFromServer(EScriptType type, Guid projectId, string scriptname)
        {
            var resultPath = "";
            var scriptInfo = ClientStatic.CP.GetServerScriptInfo(type, projectId, scriptname);
            if (scriptInfo == null)
                return resultPath;
            resultPath = Path.Combine(LanvariaApp.WorkDirectory, scriptInfo.ServerPath);
            string localMD5 = "";
            if (File.Exists(resultPath))
                localMD5 = FileOperator.GetFileMD5(resultPath);
            // A missing local file leaves localMD5 empty, which always forces a copy.
            if (scriptInfo.ServerMD5 != localMD5 || localMD5 == "")
                BaseControl.StaticCopyFullScriptFromNet(scriptInfo.ServerPath, resultPath);

            return resultPath;
        }

        /// <summary>
        /// Инициализация только для просмотра
        /// </summary>
        /// <param name="scriptname"></param>

        public void InitSelfForSelectingOnly(EScriptType type, string scriptname, Guid projectId)
        {
            // Read-only mode: the old model is disposed and a new empty one made for the type,
            // then colours and GDI objects are set before m_ScriptType. An empty name shows an
            // empty canvas. Otherwise the script is downloaded and opened, and lines are laid out
            // again ignoring any selection. Exceptions are logged.
            try
            {
                m_Editor = false;
                if (m_ScriptH != null) m_ScriptH.Dispose();
                switch (type)
                {
                    case EScriptType.IVR:
                        m_ScriptH = new CIVRScript();
                        break;
                    case EScriptType.Talk:
                        m_ScriptH = new CTalkScript();
                        break;
                    case EScriptType.SVC:
                        m_ScriptH = new CSVCScript();
                        break;
                }
                InitProperties(type);
                UpdateGDI();
                m_ScriptType = type;
                if ("" == scriptname) { RedrawWindowSelf(); return; }
                var scriptPath = DownloadScriptFromServer(type, projectId, scriptname);
                // When the download leaves no file, OpenFile is skipped and the empty model is
                // drawn.
                if (File.Exists(scriptPath))
                    OpenFile(scriptPath);

                RebuildAllLinesViewer();
                RedrawWindowSelf();
            }
            catch (Exception e) { ClientStatic.Log(e.ToString()); }
        }

        /// <summary>
        /// Writes defaults through IRedactorProperties: 32x32 objects, white backgrounds, gray
        /// lines for every sense, and fixed border colours. Only the moving-transfer colour depends
        /// on m_ApiRevers.
        /// </summary>
        private void LoadColors(IRedactorProperties newMDIChild)
        {
            newMDIChild.ObjectSizeX = 32;
            newMDIChild.ObjectSizeY = 32;
            newMDIChild.ColorBack = Color.White;
            newMDIChild.ColorBackObjGrad1 = Color.White;
            newMDIChild.ColorBackObjGrad2 = Color.FromArgb(246, 246, 232);
            newMDIChild.ColorLineMenu = Color.Gray;
            newMDIChild.ColorLineTrue = Color.Gray;
            newMDIChild.ColorLineFalse = Color.Gray;
            newMDIChild.ColorLineDefault = Color.Gray;
            newMDIChild.ColorLineNormal = Color.Gray;
            newMDIChild.ColorSelectedObjectBorder = Color.FromArgb(72, 93, 110);
            newMDIChild.ColorMovingObjectBorder = Color.FromArgb(236, 230, 66);
            newMDIChild.ColorObjectBorder = Color.FromArgb(140, 138, 94);
            if (m_ApiRevers)
                newMDIChild.ColorMovingTransferYes = Color.Blue;
            else
                newMDIChild.ColorMovingTransferYes = Color.FromArgb(236, 230, 66);
        }

        /// <summary>
        /// All three script types load the same defaults, and any other type leaves the properties
        /// unchanged.
        /// </summary>
        public void InitProperties(EScriptType type)
        {
            try
            {
                switch (type)
                {
                    case EScriptType.IVR:
                        LoadColors(this);
                        break;
                    case EScriptType.Talk:
                        LoadColors(this);
                        break;
                    case EScriptType.SVC:
                        LoadColors(this);
                        break;
                }
            }
            catch (Exception e)
            {
                ClientStatic.Log(e.ToString());
            }
        }
        #endregion

        #region Other

        #region ScrollWithMouseWheel

        /// <summary>
        /// The event point is converted to screen coordinates through ParentForm, then into
        /// ScrollH's coordinates. Over the horizontal bar, or with Ctrl held, the wheel scrolls
        /// horizontally; otherwise it scrolls vertically. A hidden target bar ignores the wheel.
        /// </summary>
        void ScriptRedactor_MouseWheel(object sender, MouseEventArgs e)
        {
            // Returning on zero also keeps the vertical branch from dividing by zero.
            if (0 == e.Delta)
                return;
            var cPosition = new Point(e.X, e.Y);
            var childForm = ParentForm;
            cPosition = childForm.PointToScreen(cPosition);
            cPosition = ScrollH.PointToClient(cPosition);
            
            bool m_ctrlPress = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            if (ScrollH.ClientRectangle.Contains(cPosition) || m_ctrlPress)
            {
                if (!ScrollH.Visible) return;
                int delta = e.Delta;
                // The horizontal step is the raw Delta, typically 120 per notch. It is clamped to
                // Maximum - LargeChange, the highest value a user can drag to.
                int newPos = Math.Max(Math.Min(ScrollH.Value - delta, ScrollH.Maximum - ScrollH.LargeChange), ScrollH.Minimum);
                ScrollH.Value = newPos;
                ScrollH.Update();
                var scrollEvnt = new ScrollEventArgs(ScrollEventType.ThumbPosition, newPos);
                // Setting Value does not raise the Scroll event, so the handler is called directly
                // to move the view.
                ScrollH_Scroll(null, scrollEvnt);
            }
            else
            {
                if (!ScrollV.Visible) return;
                // Only the sign of Delta is used: one notch scrolls five SmallChange steps. With
                // Delta -120 and SmallChange 10, delta is -50 and the bar moves 50 down.
                int delta = e.Delta / Math.Abs(e.Delta) * ScrollV.SmallChange * 5;
                int newPos = Math.Max(Math.Min(ScrollV.Value - delta, ScrollV.Maximum - ScrollV.LargeChange),
                    ScrollV.Minimum);
                ScrollV.Value = newPos;
                ScrollV.Update();
                var scrollEvnt = new ScrollEventArgs(ScrollEventType.ThumbPosition, newPos);
                ScrollV_Scroll(null, scrollEvnt);
            }
        }
        #endregion

        #endregion
        #endregion
    }
    #endregion


}
