/*
 * Shows a web form in a browser control and moves values between a shared list and the page's HTML
 * elements. Execute picks a fresh temp folder id and then loads the source in one of two ways. For
 * a file source, it moves the prepared folder from HtmlFileInfo into that folder and opens the
 * HTML file as a file URL. For a network source, it navigates to the stored link. InsertValues
 * writes each entry of Values into the matching element, and GetUserValues reads user input back
 * into the same entries. Both find elements through GetElementByDataObject.
 */
using System;

using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;

using System.IO.Compression;


using System.Xml.Serialization;


namespace galriTra.WebFormDesignerCef
{
    /// <summary>
    /// Исполнитель WebForm-ы
    /// </summary>
    public class Runner : Common.AbstractExecuter
    {
        /// <summary>
        /// Set to a new Guid on each Execute, so every run gets its own subfolder under
        /// WebFormSources; GetTempSourceDir, GetTempSourcePath and ClearTempMhtFileDir all build
        /// their paths from the current value.
        /// </summary>
        private Guid m_TempMhtFileFolderId;
        /// <summary>
        /// Each item is expected to be an ArrayList: index 0 is the element id, and indexes 1 to 3
        /// hold data whose meaning depends on the element kind (value, enabled flag, checked flag,
        /// href, title, option or table XML, header type).
        /// </summary>
        ArrayList m_Values;
        /// <summary>
        /// Supplies the Folder that PrepareSourceFile moves into the temp directory and the
        /// FileName of the HTML page inside it; with no value set, a file source navigates to a
        /// blank page.
        /// </summary>
        SHtmlFileInfo m_HtmlFileInfo;
        /// <summary>
        /// Starts as rmRunTime in the constructor and otherwise changes only through the Mode
        /// property.
        /// </summary>
        ERunnerMode m_eRunnerMode;
        public Runner()
        {
            this.m_eRunnerMode = ERunnerMode.rmRunTime;
        }

        #region Свойства
        /// <summary>
        /// The same list is read by InsertValues and written back by GetUserValues, so callers see
        /// user input in the objects they passed in.
        /// </summary>
        public ArrayList Values
        {
            get
            {
                return this.m_Values;
            }
            set
            {
                this.m_Values = value;
            }
        }
        /// <summary>
        /// Структура, хранящая информацию о загнанном в хранилище файле
        /// </summary>
        public SHtmlFileInfo HtmlFileInfo
        {
            get
            {
                return this.m_HtmlFileInfo;
            }
            set
            {
                this.m_HtmlFileInfo = value;
            }
        }

        public ERunnerMode Mode
        {
            get
            {
                return this.m_eRunnerMode;
            }
            set
            {
                this.m_eRunnerMode = value;
            }
        }
        #endregion
        /// <summary>
        ///  вызываем метод исполнения
        /// </summary>
        public void Execute()
        {
            // A new id is created before loading, so the source of this run is moved into a folder
            // no earlier run used. ClearTempMhtFileDir must be called before the next Execute if
            // it is meant to remove this run's folder.
            this.m_TempMhtFileFolderId = Guid.NewGuid();
            this.PrepareBrowserByServerSource();
        }
        /// <summary>
        /// Разобрать объект, открыть браузер, подготовить сурс в виде
        /// внутреннего файла или ссылки
        /// </summary>
        private void PrepareBrowserByServerSource()
        {
            // With no source object, the browser is blanked and the loading flag is left
            // unchanged.
            if (this.WebFormSource == null)
            {
                this.BrowserControl.NavigateBlank();
                return;
            }

            // Cleared before any navigation starts; the flag lives in the base class.
            bIsSourceLoaded = false;
            switch (this.WebFormSource.SourceType)
            {
                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_FILE:
                    // The browser settings and the navigation are done under one lock, so another
                    // thread locking the same control cannot change the settings between these
                    // steps.
                    lock (this.BrowserControl)
                    {
                        // Local files need no proxy and no network access, and silent mode is
                        // switched on for them; the network case below does the opposite.
                        this.ClearBrowserProxySettings();
                        this.BrowserControl.IsOffline = true;
                        this.BrowserControl.IsSilent = true;
                        bool bPrepared = PrepareSourceFile();
                        if (bPrepared)
                        {
                            // The file is checked again here because the path is rebuilt from the
                            // current folder id and file name.
                            String sPath = GetTempSourcePath();
                            if (File.Exists(sPath))
                            {
                                sPath = "file:///" + sPath.Replace("\\", "/");
                                this.BrowserControl.Navigate(sPath);
                            }
                            else
                            {
                                this.BrowserControl.NavigateBlank();
                            }
                        }
                        else
                        {
                            this.BrowserControl.NavigateBlank();
                        }
                    }
                    break;
                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_NET:
                    lock (this.BrowserControl)
                    {
                        this.SetBrowserProxySettings();
                        this.BrowserControl.IsOffline = false;
                        this.BrowserControl.IsSilent = false;
                        // The link is taken from Link.Value through ToString, and an empty string
                        // leads to a blank page instead of a navigation.
                        String sLink = this.WebFormSource.Link.Value.ToString();
                        if (sLink != string.Empty)
                        {
                            this.BrowserControl.Navigate(sLink);
                        }
                        else
                        {
                            this.BrowserControl.NavigateBlank();
                        }
                    }
                    break;
                default:
                    {
                        // Source types other than file and network return without navigating, so
                        // the browser keeps whatever it was showing.
                        return;
                    }
            }
        }
        /// <summary>
        /// Вытаскивание в темп 
        /// </summary>
        /// <returns></returns>
        private bool PrepareSourceFile()
        {
            // Returns false when no file info was set, and the caller then shows a blank page.
            if (this.m_HtmlFileInfo == null)
            {
                return false;
            }
            try
            {
                String sPath = this.GetTempSourceDir();
                if (!Directory.Exists(sPath))
                {
                    // The target folder is created and then handed to FileOperator.DirectoryDelete
                    // before the move. Directory.Move throws an IOException if the destination
                    // already exists.
                    Directory.CreateDirectory(sPath);
                }
                if (Directory.Exists(sPath))
                {
                    lanvaria.Objects.FileOperator.DirectoryDelete(sPath);
                }
                // Moves the whole source folder, not a copy, so after a successful call the folder
                // named in HtmlFileInfo.Folder is no longer at its old location.
                Directory.Move(m_HtmlFileInfo.Folder, sPath);
                String sFullPath = GetTempSourcePath();
                // Succeeds only if the moved folder contains the file named in
                // HtmlFileInfo.FileName.
                if (!File.Exists(sFullPath))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any IO failure (missing source folder, locked files, move across volumes) is
                // logged and reported as false, and the caller then shows a blank page.
                ClientStatic.Log(ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Удалить дирректорию куда шлалось содержимое 
        /// из Mht файла
        /// </summary>
        public void ClearTempMhtFileDir()
        {
            // Builds the path from the current folder id, so it targets the folder of the most
            // recent Execute.
            lanvaria.Objects.FileOperator.DirectoryDelete(GetTempSourceDir());
        }
        /// <summary>
        /// Метод Предварительного просмотра
        /// </summary>
        public void Preview()
        {
            try
            {
                // Loads the page through the base-class method PrepareBrowserBySource instead of
                // the server-source path used by Execute, and any exception is logged instead of
                // passed to the caller.
                this.PrepareBrowserBySource();
                InsertClientValues();
            }
            catch (Exception e)
            {
                ClientStatic.Log("_WebDesigner", e);
            }
        }

        private void InsertClientValues()
        {
        }

        /// <summary>
        /// Метод заполнения значений полей
        /// </summary>
        public void InsertValues()
        {

            // The outer try also catches the NullReferenceException raised when Values is null, so
            // an unset list is logged and nothing is written.
            int iCounter = 0;
            try
            {
                ClientStatic.Log("Inserting Values To WebForm");
                IMyHtmlElement objHtml = null;
                ArrayList xarrValues = null;
                for (int n = 0; n < Values.Count; n++)
                {
                    try
                    {
                        // Each entry has its own try block, so a malformed entry or a failed
                        // element update is logged and the loop goes on to the next entry.
                        xarrValues = Values[n] as ArrayList;
                        String sId = xarrValues[0].ToString();
                        objHtml = this.GetElementByDataObject(sId);
                        // Missing elements are logged only for file sources. For network pages
                        // they are skipped without a log entry.
                        if (objHtml == null)
                        {
                            switch (this.WebForm.WebFormSource.SourceType)
                            {
                                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_FILE:
                                    ClientStatic.Log("HtmlElement with id/class '" + sId + "' not found");
                                    break;
                                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_NET:
                                    break;
                            }
                            continue;
                        }

                        // Starts as WEB_WEB_FORM, and CheckHtmlElement fills in the real kind
                        // through the ref argument; it may also replace objHtml, so the type
                        // checks below use the element it returns.
                        lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject eEl = lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_WEB_FORM;
                        this.CheckHtmlElement(ref objHtml, ref eEl);
                        switch (eEl)
                        {
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_LABEL:
                                {
                                    // Labels take only index 1, written as inner text.
                                    objHtml.InnerText = xarrValues[1].ToString();
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_LINK:
                                {
                                    if (objHtml is MyHtmlAnchor)
                                    {
                                        MyHtmlAnchor objLabel = objHtml as MyHtmlAnchor;
                                        objLabel.InnerText = xarrValues[1].ToString();
                                        // For links, index 1 is the text, index 2 the href and
                                        // index 3 the title, each converted with ToString.
                                        objLabel.HRef = xarrValues[2].ToString();
                                        objLabel.Title = xarrValues[3].ToString();
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_TEXT_BOX:
                                {
                                    if (objHtml is MyHtmlTextArea)
                                    {
                                        MyHtmlTextArea objTextBox = objHtml as MyHtmlTextArea;
                                        objTextBox.Value = xarrValues[1].ToString();
                                        objTextBox.Disabled = Convert.ToDouble(xarrValues[2]) != 1;
                                    }
                                    else if (objHtml is MyHtmlInput)
                                    {
                                        MyHtmlInput objTextBox = objHtml as MyHtmlInput;
                                        // Non-text inputs, such as checkboxes that report
                                        // WEB_TEXT_BOX, are left unchanged.
                                        if (objTextBox.IsText)
                                        {
                                            objTextBox.Value = xarrValues[1].ToString();
                                            objTextBox.Disabled = Convert.ToDouble(xarrValues[2]) != 1;
                                        }
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_CHECK_BOX:
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_RADIO_BTN:
                                {
                                    if (objHtml is MyHtmlInput)
                                    {
                                        MyHtmlInput objTextBox = objHtml as MyHtmlInput;
                                        objTextBox.Value = xarrValues[1].ToString();
                                        objTextBox.Disabled = Convert.ToDouble(xarrValues[2]) != 1;
                                        // Index 3 is the checked flag: any nonzero number checks
                                        // the box, and 0 clears it.
                                        objTextBox.Checked = Convert.ToDouble(xarrValues[3]) != 0;
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_COMBO_BOX:
                                {
                                    if (objHtml is MyHtmlSelect)
                                    {
                                        MyHtmlSelect objTextBox = objHtml as MyHtmlSelect;
                                        String sValue = xarrValues[1].ToString();
                                        objTextBox.Disabled = Convert.ToDouble(xarrValues[2]) != 1;

                                        // Index 3 holds the option list as bytes of DataSet XML,
                                        // and ReadXml builds the tables from them.
                                        byte[] b = xarrValues[3] as byte[];


                                        MemoryStream ms = new MemoryStream(b);
                                        DataSet ds = new DataSet();
                                        ds.ReadXml(ms);
                                        ArrayList arrValues = new ArrayList();
                                        // Only the first table is used. Its rows are collected as
                                        // object arrays, and the first two columns become the
                                        // option value and text.
                                        if (ds.Tables.Count > 0)
                                        {
                                            DataTable dt = ds.Tables[0];
                                            for (int p = 0; p < dt.Rows.Count; p++)
                                            {
                                                arrValues.Add(dt.Rows[p].ItemArray);
                                            }
                                        }

                                        // The existing options are replaced only when the XML
                                        // gives at least one row, so an empty list keeps the
                                        // options already on the page.
                                        if (arrValues.Count > 0)
                                        {
                                            objTextBox.ClearOptions();
                                            List<string[]> lst = new List<string[]>();
                                            foreach (object[] row in arrValues)
                                            {
                                                String optionValue = row[0].ToString();
                                                String optionText = row[1].ToString();
                                                String[] option = new String[] { optionValue, optionText };
                                                lst.Add(option);
                                            }

                                            objTextBox.SetOptions(lst);
                                        }

                                        // The value from index 1 is selected after the options are
                                        // set, so it can match an option that was just added.
                                        objTextBox.SelectOptionByValue(sValue);
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_IMAGE:
                                {
                                    if (objHtml is MyHtmlImage)
                                    {
                                        MyHtmlImage objTextBox = objHtml as MyHtmlImage;
                                        Object obj = xarrValues[2];
                                        // A string in index 2 is taken as a file name inside the
                                        // page's companion folder. For example, FileName form.mht
                                        // with logo.png gives the Src form.files/logo.png.
                                        if (obj is String)
                                        {
                                            objTextBox.Src = System.IO.Path.GetFileNameWithoutExtension(this.WebFormSource.FileName) + ".files/" + obj.ToString();
                                        }
                                        else if (obj is Byte[])
                                        { }
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_TABLE:
                                {
                                    if (objHtml is MyHtmlTable)
                                    {
                                        MyHtmlTable objTextBox = objHtml as MyHtmlTable;
                                        // Index 2 holds the table data as DataSet XML bytes, and
                                        // index 3 holds the header type that decides which HTML
                                        // row the data starts in.
                                        Object objValue = xarrValues[2];
                                        byte[] b = objValue as byte[];

                                        MemoryStream ms = new MemoryStream(b);
                                        DataSet ds = new DataSet();
                                        ds.ReadXml(ms);
                                        if (ds.Tables.Count > 0)
                                        {
                                            DataTable objTable = ds.Tables[0];
                                            int iColCount = objTable.Columns.Count;
                                            int iHeaderType = Convert.ToInt32(xarrValues[3]);
                                            int iTopCounter = 0;
                                            // This offset is the HTML row that gets data row 0.
                                            // Type 1 starts data in row 0. Type 2 starts data in
                                            // row 1 and leaves row 0 as it is. Type 3 also starts
                                            // in row 1, but first writes the DataTable column
                                            // names into row 0. Other values keep the offset at
                                            // -1.
                                            int iLocklHeaderRowIndex = -1;
                                            if (iHeaderType == 1)
                                            {
                                                iLocklHeaderRowIndex = 0;
                                            }
                                            else if (iHeaderType == 2)
                                            {
                                                iLocklHeaderRowIndex = 1;
                                            }
                                            else if (iHeaderType == 3)
                                            {
                                                iLocklHeaderRowIndex = 1;
                                                // Header cells are filled only up to the smaller of
                                                // the HTML column count in row 0 and the DataTable
                                                // column count.
                                                int iColCount2 = objTextBox.GetColumnCount(0);
                                                iTopCounter = iColCount2;
                                                for (int j = 0; j < iColCount2; j++)
                                                {
                                                    if (iColCount <= j)
                                                    {
                                                        break;
                                                    }
                                                    objTextBox.SetCellInnerText(0, j, objTable.Columns[j].ColumnName);
                                                }
                                            }

                                            int iRowCount = objTextBox.GetRowCount();
                                            // Fills the rows that already exist in the HTML. HTML
                                            // row j shows data row j minus the offset, and the
                                            // loop stops when the data runs out. Cells are written
                                            // up to the smaller of that row's HTML cell count and
                                            // the data column count.
                                            for (int j = iLocklHeaderRowIndex; j < iRowCount; j++)
                                            {
                                                if (objTable.Rows.Count <= j - iLocklHeaderRowIndex)
                                                {
                                                    break;
                                                }
                                                int iColCount2 = objTextBox.GetColumnCount(j);
                                                // Keeps the cell count of the last visited row. Rows
                                                // added later get that many cells.
                                                iTopCounter = iColCount2;
                                                for (int z = 0; z < iColCount2; z++)
                                                {
                                                    if (iColCount <= z)
                                                    {
                                                        break;
                                                    }
                                                    objTextBox.SetCellInnerText(j, z, Convert.ToString(objTable.Rows[j - iLocklHeaderRowIndex][z]));
                                                }
                                            }

                                            int iColCount3 = iTopCounter;
                                            int iMaxRow = iRowCount - 1;
                                            // Rows are appended only when the data has more rows
                                            // than the existing rows can show after the offset.
                                            // Example: with 3 HTML rows, offset 1 and 5 data rows,
                                            // rows 1 and 2 take data rows 0 and 1, and rows 3 to 5
                                            // are added for data rows 2 to 4.
                                            if (objTable.Rows.Count > iRowCount - iLocklHeaderRowIndex)
                                            {
                                                for (int j = iRowCount; j < objTable.Rows.Count + iLocklHeaderRowIndex; j++)
                                                {
                                                    // AddRow comes before AddCell(j), because the cells
                                                    // are added to the new row by its index j.
                                                    objTextBox.AddRow();
                                                    for (int z = 0; z < iColCount3; z++)
                                                    {
                                                        objTextBox.AddCell(j);
                                                        int iMatchRow = -1;
                                                        // Each new cell copies the attributes of the cell in
                                                        // the same column of an existing row. With more than
                                                        // two existing rows, even rows copy from the last
                                                        // row and odd rows from the one before it, so an
                                                        // alternating style continues. With exactly two
                                                        // rows, all new rows copy the last row, and with one
                                                        // row nothing is copied.
                                                        if (iMaxRow > 1)
                                                        {
                                                            if (j % 2 == 0)
                                                            {
                                                                iMatchRow = iMaxRow;
                                                            }
                                                            else
                                                            {
                                                                iMatchRow = iMaxRow - 1;
                                                            }
                                                        }
                                                        else if (iMaxRow == 1)
                                                        {
                                                            iMatchRow = iMaxRow;
                                                        }
                                                        if (iMatchRow >= 0)
                                                        {
                                                            objTextBox.CopyAttributesFromCellToCell(iMatchRow, z, j, z);
                                                        }
                                                        // Cells past the data's column count are still
                                                        // created and styled but left without text.
                                                        if (z < iColCount)
                                                        {
                                                            objTextBox.SetCellInnerText(j, z, Convert.ToString(objTable.Rows[j - iLocklHeaderRowIndex][z]));
                                                        }
                                                    }
                                                }
                                            }


                                        }
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_BUTTON:
                                {
                                    break;
                                }

                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("_WebDesigner", ex);
                    }
                    iCounter++;
                }

            }
            catch (Exception e)
            {
                ClientStatic.Log("_WebDesigner", e);
            }
        }

        /// <summary>
        /// Метод заполняющий значения переменных из полей формы
        /// </summary>
        public void GetUserValues()
        {
            // Returns early when Values is null. Unlike InsertValues, it does not go through the
            // exception handler for that case.
            if (Values == null)
            {
                return;
            }

            try
            {
                ClientStatic.Log("Getting Values From WebForm");
                IMyHtmlElement objHtml = null;
                String sValue = null;
                ArrayList xarrValues = null;
                for (int n = 0; n < Values.Count; n++)
                {
                    try
                    {
                        // Each entry has its own try block, so one failed read is logged and the
                        // other entries are still collected.
                        xarrValues = Values[n] as ArrayList;
                        String sId = xarrValues[0].ToString();
                        objHtml = GetElementByDataObject(sId);
                        if (objHtml == null)
                        {
                            switch (this.WebForm.WebFormSource.SourceType)
                            {
                                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_FILE:
                                    ClientStatic.Log("HtmlElement with id/class '" + sId + "' not found");
                                    break;
                                case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.WEB_FORM_NET:
                                    break;
                            }
                            continue;
                        }

                        lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject eEl = lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_WEB_FORM;
                        this.CheckHtmlElement(ref objHtml, ref eEl);
                        switch (eEl)
                        {
                            // Labels, links, images, buttons and tables are display-only here, and
                            // their entries are left unchanged.
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_LABEL:
                                {
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_LINK:
                                {
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_TEXT_BOX:
                                {
                                    if (objHtml is MyHtmlTextArea)
                                    {
                                        MyHtmlTextArea objTextBox = objHtml as MyHtmlTextArea;
                                        sValue = objTextBox.Value;
                                        // The entry is overwritten only when
                                        // JSQuery.CheckValueIsNullUndefinedOrEmpty returns false.
                                        // A value it flags keeps whatever was in index 1 before.
                                        if (!JSQuery.CheckValueIsNullUndefinedOrEmpty(sValue))
                                        {
                                            xarrValues[1] = sValue;
                                        }
                                    }
                                    else if (objHtml is MyHtmlInput)
                                    {
                                        MyHtmlInput objTextBox = objHtml as MyHtmlInput;
                                        if (objTextBox.IsText)
                                        {
                                            sValue = objTextBox.Value;
                                            if (!JSQuery.CheckValueIsNullUndefinedOrEmpty(sValue))
                                            {
                                                xarrValues[1] = sValue;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_CHECK_BOX:
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_RADIO_BTN:
                                {
                                    if (objHtml is MyHtmlInput)
                                    {
                                        MyHtmlInput objTextBox = objHtml as MyHtmlInput;
                                        sValue = objTextBox.Value;
                                        if (!JSQuery.CheckValueIsNullUndefinedOrEmpty(sValue))
                                        {
                                            xarrValues[1] = sValue;
                                        }
                                        // The checked state is always written back to index 3 as 1
                                        // or 0, the same encoding InsertValues reads.
                                        xarrValues[3] = objTextBox.Checked ? 1 : 0;
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_COMBO_BOX:
                                {
                                    if (objHtml is MyHtmlSelect)
                                    {
                                        MyHtmlSelect objCombo = objHtml as MyHtmlSelect;
                                        // For selects, the result of the check is not used: index
                                        // 1 is set to the selected option value, which is null or
                                        // empty when the select gives nothing.
                                        xarrValues[1] = null;
                                        sValue = objCombo.GetSelectedOptionValue();
                                        JSQuery.CheckValueIsNullUndefinedOrEmpty(sValue);
                                        xarrValues[1] = sValue;
                                    }
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_IMAGE:
                                {
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_BUTTON:
                                {
                                    break;
                                }
                            case lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EWebFormObject.WEB_TABLE:
                                {
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("_WebDesigner, Ошибка при взятии значения из контрола", ex);
                    }
                }
            }
            catch (Exception e)
            {
                ClientStatic.Log("_WebDesigner, Ошибка при взятии значений из контролов", e);
            }
        }
        /// <summary>
        /// Looks an element up in three steps: by id, then by a unique class name, then by a unique
        /// attribute name. The second and third steps give the found element the id sId, so later
        /// lookups for the same key succeed in the first step. Returns null when all three fail.
        /// </summary>
        private IMyHtmlElement GetElementByDataObject(String sId)
        {
            IMyHtmlElement oHtml = this.BrowserControl.GetElementById(sId);
            if (oHtml != null)
            {
                return oHtml;
            }
            else
            {
                oHtml = this.BrowserControl.GetElementByUniqueClassName(sId);
                if (oHtml != null)
                {
                    if (oHtml.Id != sId)
                    {
                        (oHtml as MyHtmlElement).SetId(sId);
                    }
                    return oHtml;
                }
                else
                {
                    oHtml = this.BrowserControl.GetElementByUniqueAttrName(sId);
                    if (oHtml != null)
                    {
                        if (oHtml.Id != sId)
                        {
                            (oHtml as MyHtmlElement).SetId(sId);
                        }
                        return oHtml;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds TempDirectory\WebFormSources\&lt;folder id&gt;\ with a trailing backslash, so
        /// each Execute gets its own folder, named by the id that Execute creates.
        /// </summary>
        protected String GetTempSourceDir()
        {
            String sPath = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.TempDirectory, "WebFormSources");

            sPath = System.IO.Path.Combine(sPath, this.m_TempMhtFileFolderId.ToString());
            if (!sPath.EndsWith("\\"))
                sPath = sPath += "\\";

            return sPath;
        }

        /// <summary>
        /// Combines the per-run folder with HtmlFileInfo.FileName, so HtmlFileInfo must be set
        /// before this is called.
        /// </summary>
        protected String GetTempSourcePath()
        {
            String sPath = this.GetTempSourceDir();
            if (sPath != null)
            {
                return System.IO.Path.Combine(sPath, this.m_HtmlFileInfo.FileName);
            }
            return null;
        }
    }
}
