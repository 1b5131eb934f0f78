/*
 * Keeps an HTML page in a browser control and the form's data model in step for a visual form
 * designer. Picking an element goes through SetSelection, which classifies the element and asks
 * GetDataObject to find or create a data object in ItemCollection. The lookup key is the element's
 * id, unique class name or unique attribute name. SetSelection then highlights the element and
 * refreshes the object inspector. DataSyncForward writes data values into the DOM and
 * DataSyncRevert copies DOM state back into constant arguments; elements bound without a user pick
 * are recorded in Context.CheckedToDataElementCollection so their styles and properties can be
 * reverted later.
 */
using System;
using System.Linq;

using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using CefSharp;
using CefSharp.WinForms;

using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

using galriTra.WebFormDesignerCef.Common;
using galriTra.WebFormDesignerCef.Classes;

using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;

using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

namespace galriTra.WebFormDesignerCef
{
    /// <summary>
    /// Ñëóæåáíûé êëàññ
    /// </summary>
    public class WebDesigner : AbstractExecuter, lanvaria.Service.ScriptLogicSpace.Talk.WebForm.IClientExecuter
    {
        #region private props

        /// <summary>
        /// Border and background values of the element carrying the user highlight. SelectElement
        /// saves them before painting the orange frame, and ResetElementSelection writes them back.
        /// The struct holds one element's values at a time, so only the current highlight can be
        /// undone from it.
        /// </summary>
        SHtmlStyleParams m_SelectedStyle;
        /// <summary>
        /// Property window created on demand by ShowInspector. It is null, or disposed, until then,
        /// and every refresh path checks it for null before calling ShowObjectParams.
        /// </summary>
        public ObjectInspector Inspector;
        /// <summary>
        /// Element that currently carries the user-selection highlight. Only SelectElement with its
        /// user flag set assigns it, and ClearSelectedElement resets it to null after the styles
        /// are restored.
        /// </summary>
        IMyHtmlElement m_SelectedElement;
        /// <summary>
        /// Last element passed to SetSelection, whether it came from a user pick or a key-code
        /// move. A null pick resets it to null.
        /// </summary>
        IMyHtmlElement PreviousUserSelectedElement;

        public WebDesigner()
        {
            // Creates the selection context up front. The selection collections, the last
            // selection info and the checked-element list used throughout are all read through
            // Context, so they exist from construction on.
            m_Context = new Classes.Context();
        }
        #endregion

        public IMyHtmlElement SelectedElement
        {
            // Read-only view of the highlighted element. ResetElementSelection reads through this
            // property, so it sees null once ClearSelectedElement has run.
            get { return m_SelectedElement; }
        }

        /// <summary>
        /// Èíôîðìàöèÿ î ïîñëåäíåì âûáðàííîì ýëåìåíòå
        /// </summary>
        public CSelectionInfo SelectionInfo
        {
            // Read straight from the context, so it reflects the last Context.SetSelection call.
            // ShowInspector uses its CommonElementType to decide whether to hand the selected data
            // objects to a new inspector.
            get { return Context.m_LastSelectionInfo; }
        }

        public void InitStartCondition()
        {
            try
            {
                // Replaces the form's data with an empty DataWebForm, which drops every registered
                // data object. A failure is logged and not thrown, so the caller cannot tell
                // whether the reset happened.
                WebForm.Data = new DataWebForm();
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_Designer", ex);
            }
        }

        public void DeleteSelectedObjects()
        {
            try
            {

                // Both lists are filled before anything is cleared, because ClearSelection below
                // empties the context collections that are being read here.
                ArrayList DataObjectsToDelete = new ArrayList();
                ArrayList HTMLObjectsToDelete = new ArrayList();
                AbstractDataWebObject SelectedDataObject;

                // Each selected data object is cast to AbstractDataWebObject.
                // ClearDataItemCollection later removes from ItemCollection, and disposes, only
                // those that are AbstractDataWebObject_HtmlElement.
                foreach (IDataObject DataObject in Context.SelectedElementCollection)
                {
                    SelectedDataObject = (AbstractDataWebObject)DataObject;
                    DataObjectsToDelete.Add(SelectedDataObject);
                }
                ClearDataItemCollection(ref DataObjectsToDelete);

                foreach (IMyHtmlElement Element in Context.SelectedHTMLElementCollection)
                {
                    HTMLObjectsToDelete.Add(Element);
                }

                // Must come after the HTML elements are copied, since it empties
                // Context.SelectedHTMLElementCollection and removes the highlight from the
                // selected element.
                ClearSelection();

                foreach (IMyHtmlElement Element in HTMLObjectsToDelete)
                {
                    // Reverts each deleted element's saved styles and properties and drops its
                    // record from the checked-element list; an element without a record is
                    // skipped.
                    ClearCheckedElement(Element);
                }
                HTMLObjectsToDelete.Clear();
                HTMLObjectsToDelete = null;

                // The form is marked modified even when nothing was selected and both lists were
                // empty.
                SetModifierFlag();
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner,  DeleteSelectedObjects", ex);
            }
        }

        private void DeleteObject(IMyHtmlElement Element, AbstractDataWebObject DataObject)
        {
            // The one-element delete always clears the selection first.
            DeleteObject(Element, DataObject, true);
        }

        /// <summary>
        /// bNeedDeselect false keeps the selection the caller has just set; with true,
        /// ClearSelection would drop it before the element is reverted.
        /// </summary>
        private void DeleteObject(IMyHtmlElement Element, AbstractDataWebObject DataObject, bool bNeedDeselect)
        {
            try
            {
                ArrayList DataObjectsToDelete = new ArrayList();
                // Wrapped in a list so the shared ClearDataItemCollection path does the removal. A
                // null DataObject, for example from a failed cast by the caller, fails that
                // method's type test and is skipped.
                DataObjectsToDelete.Add(DataObject);
                ClearDataItemCollection(ref DataObjectsToDelete);
                if (bNeedDeselect)
                {
                    ClearSelection();
                }
                ClearCheckedElement(Element);
                DataObjectsToDelete.Clear();
                DataObjectsToDelete = null;
                SetModifierFlag();
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner,  DeleteObject", ex);
            }
        }

        /// <summary>
        /// Moves the selection with a key code. With a key code the first type check is skipped and
        /// a repeat of the same element is processed.
        /// </summary>
        public void MoveToParent()
        {
            // Acts only on a single selection; with zero or several selected elements nothing
            // happens.
            if (Context.SelectedHTMLElementCollection.Count == 1)
            {

                // SetSelection compares the key code only against zero. Any nonzero value
                // therefore behaves the same, and it also suppresses ClearSelection and the
                // missing-id warning when the move fails.
                SetSelection(Context.SelectedHTMLElementCollection[0], Keys.ControlKey);
            }
        }
        public void MoveToTop()
        {
            if (Context.SelectedHTMLElementCollection.Count == 1)
            {

                // A different nonzero key combination from MoveToParent. SetSelection treats both
                // alike, because it never inspects which keys were given.
                SetSelection(Context.SelectedHTMLElementCollection[0], Keys.LButton | Keys.ShiftKey | Keys.Shift);
            }
        }

        public void DeleteMoveToParent()
        {
            if (Context.SelectedHTMLElementCollection.Count == 1)
            {
                // Both parallel collections are read at index 0 before SetSelection can change
                // them. The data object is found by position, so the two collections must stay
                // aligned.
                IMyHtmlElement SelectedElement = Context.SelectedHTMLElementCollection[0];
                AbstractDataWebObject SelectedDataObject = Context.SelectedElementCollection[0] as AbstractDataWebObject;

                // The selection is moved first, and the old element is then deleted with
                // bNeedDeselect false so the new selection survives.
                SetSelection(SelectedElement, Keys.ControlKey);
                DeleteObject(SelectedElement, SelectedDataObject, false);


            }
        }

        public void DeleteMoveToTop()
        {
            if (Context.SelectedHTMLElementCollection.Count == 1)
            {
                IMyHtmlElement SelectedElement = Context.SelectedHTMLElementCollection[0];
                // Same pairing as DeleteMoveToParent: the element and its data object are taken by
                // the same index before the selection moves.
                AbstractDataWebObject SelectedDataObject = Context.SelectedElementCollection[0] as AbstractDataWebObject;

                // Moves the selection, then deletes the previous element and data object without
                // clearing the new selection.
                SetSelection(SelectedElement, Keys.LButton | Keys.ShiftKey | Keys.Shift);
                DeleteObject(SelectedElement, SelectedDataObject, false);


            }
        }

        private IMyHtmlElement GetElementByDataObject(string sId)
        {

            // Lookup order is id first, then unique class name, then unique attribute name, and
            // the first hit wins. Null is returned only when all three fail.
            IMyHtmlElement Element = BrowserControl.GetElementById(sId);

            if (Element != null)
            {
                return Element;
            }

            // A hit by class or attribute name rewrites the element id to sId, so the next lookup
            // succeeds by id. For example, an element with empty id and class name "field1",
            // looked up with "field1", ends up with id "field1".
            Element = BrowserControl.GetElementByUniqueClassName(sId);
            if (Element != null)
            {
                if (Element.Id != sId)
                {
                    (Element as MyHtmlElement).SetId(sId);
                }
                return Element;
            }

            Element = BrowserControl.GetElementByUniqueAttrName(sId);
            if (Element != null)
            {
                if (Element.Id != sId)
                {
                    (Element as MyHtmlElement).SetId(sId);
                }
                return Element;
            }
            return null;
        }



        public void PrepareDesignArea()
        {
            try
            {

                // Walks every data object in ItemCollection and finds its DOM element by the
                // stored element id. The data is pushed into the element, and the element is
                // recorded as checked. Data objects whose element is not on the page are left
                // untouched.
                DataWebForm DataForm = WebForm.Data as DataWebForm;
                ArrayList DataObjectsToDelete = new ArrayList();
                foreach (DictionaryEntry Entry in DataForm.ItemCollection)
                {

                    AbstractDataWebObject_HtmlElement DataObject = Entry.Value as AbstractDataWebObject_HtmlElement;
                    IMyHtmlElement Element = GetElementByDataObject(DataObject.ElementId.Name);
                    if (Element != null)
                    {
                        // DataSyncForward returns false only when the object's id is empty, and in
                        // that case it has already queued the object in DataObjectsToDelete.
                        bool IsSync = DataSyncForward(Element, DataObject, ref DataObjectsToDelete);
                        if (IsSync)
                        {
                            // The false flag records the element in CheckedToDataElementCollection
                            // with its current styles instead of painting the user highlight.
                            SelectElement(Element, false);
                        }
                        else
                        {
                            // An object with an empty id loses any selection, and any earlier
                            // record of its element is reverted; its removal from ItemCollection
                            // waits for the loop's end.
                            ClearSelection();
                            ClearCheckedElement(Element);
                        }
                    }
                }
                // Removal runs after the loop so ItemCollection is not changed while it is being
                // enumerated.
                ClearDataItemCollection(ref DataObjectsToDelete);

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, PrepareDesignArea", ex);
            }

        }


        public void PrepareDesignAreaLink()
        {
            try
            {
                // Same steps as PrepareDesignArea: find each data object's element, push the data,
                // record it as checked, then remove the queued objects. Only the log tag differs.
                DataWebForm DataForm = WebForm.Data as DataWebForm;
                ArrayList DataObjectsToDelete = new ArrayList();
                foreach (DictionaryEntry Entry in DataForm.ItemCollection)
                {
                    AbstractDataWebObject_HtmlElement DataObject = Entry.Value as AbstractDataWebObject_HtmlElement;
                    IMyHtmlElement Element = GetElementByDataObject(DataObject.ElementId.Name);
                    if (Element != null)
                    {
                        // A false result means the object had an empty id and was queued for
                        // removal.
                        bool IsSync = DataSyncForward(Element, DataObject, ref DataObjectsToDelete);
                        if (IsSync)
                        {
                            SelectElement(Element, false);
                        }
                        else
                        {
                            ClearSelection();
                            ClearCheckedElement(Element);
                        }
                    }
                }
                // Deferred removal, for the same enumeration reason as in PrepareDesignArea.
                ClearDataItemCollection(ref DataObjectsToDelete);

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, PrepareDesignAreaLink", ex);
            }
        }

        private void ClearDataItemCollection(ref ArrayList DataObjectsToDelete)
        {
            try
            {
                // The list may hold data objects or plain string keys, and each kind is removed
                // differently.
                DataWebForm DataForm = WebForm.Data as DataWebForm;
                foreach (object tmpObject in DataObjectsToDelete)
                {
                    if (tmpObject is AbstractDataWebObject_HtmlElement)
                    {
                        AbstractDataWebObject_HtmlElement DataObject = tmpObject as AbstractDataWebObject_HtmlElement;

                        string sKey = string.Empty;
                        // The key is found by a linear search for the same object reference in
                        // ItemCollection, so each deletion costs one pass over all entries.
                        foreach (DictionaryEntry Entry in DataForm.ItemCollection)
                        {
                            if (Entry.Value == tmpObject)
                            {

                                sKey = Entry.Key.ToString();
                                break;
                            }
                        }
                        // An object found under no key is still disposed below; only the removal
                        // is skipped.
                        if (sKey != string.Empty)
                        {
                            DataForm.ItemCollection.Remove(sKey);
                        }

                        DataObject.Dispose();
                    }
                    else if (tmpObject is string)
                    {
                        // A plain string is used directly as a key. An empty string or a key that
                        // is not present is ignored.
                        string sIdentificator = tmpObject.ToString();
                        if (sIdentificator != string.Empty &&
                            DataForm.ItemCollection.Contains(sIdentificator))
                        {
                            DataForm.ItemCollection.Remove(sIdentificator);
                        }
                    }
                }
                // Empties the caller's list once all items are processed. An exception partway
                // leaves the rest unprocessed and the list uncleared.
                DataObjectsToDelete.Clear();

            }
            catch (Exception ex)
            {

                ClientStatic.Log("_WebDesigner, ClearDataItemCollection", ex);
            }
        }


        public static void GenerateArchive(string sourcefilename, string scriptlocaladdress)
        {
            // Paths are built in the _StaticWeb folder beside the script. For example, script
            // "C:\s\a.xml" and source "page.html" give "C:\s\_StaticWeb\page.html", plus
            // "page.files" and "page.mht" in the same folder.
            string sTempPath = Path.Combine(Path.GetDirectoryName(scriptlocaladdress), "_StaticWeb");
            string sTempFile = Path.Combine(sTempPath, sourcefilename);
            string filesFile = Path.ChangeExtension(sTempFile, "files");

            // Sources that are already MHT archives need no conversion. The extension test is
            // case-insensitive through ToLower, so ".MHT" also returns here.
            switch (Path.GetExtension(sTempFile).ToLower())
            {
                case ".mht":
                case ".mhtml":
                    // nothing to do...
                    return;
            }

            // A missing source file is not treated as an error: the method returns without
            // creating an archive.
            if (File.Exists(sTempFile))
            {
                string exportUrl = "file://" + sTempFile.Replace("\\", "/");
                string mhtFile = Path.ChangeExtension(sTempFile, "mht");

                bool success = false;
                try
                {
                    success = galriTra.WebFormDesignerCef.Special.MTHML.SaveWebPageToMHTFile(exportUrl, mhtFile);
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("Error during mht-archive creation", ex);
                }
                // A false result and an exception from the saver both end in an exception to the
                // caller; an exception is logged first.
                if (!success)
                    throw new Exception("X");
            }
        }

        public void SaveCurrentDomDocumentToTemp()
        {
        }

        public void SaveData()
        {

        }

        public void ShowInspector()
        {
            try
            {
                // First call, or any call after the window was disposed, builds a new inspector;
                // later calls toggle the existing one.
                if (Inspector == null || Inspector.IsDisposed)
                {


                    // Table and HTML-element selections open the inspector on the selected data
                    // objects; any other selection type opens it empty.
                    if (Context.m_LastSelectionInfo.CommonElementType == EWebFormObject.Table)
                    {
                        Inspector = new ObjectInspector(this, Context.SelectedElementCollection);
                    }
                    else if (Context.m_LastSelectionInfo.CommonElementType == EWebFormObject.HTMLElement)
                    {
                        Inspector = new ObjectInspector(this, Context.SelectedElementCollection);
                    }
                    else
                    {
                        Inspector = new ObjectInspector(this);
                    }

                    // Screen bounds of the designer's parent client area, used to place the window
                    // beside it.
                    Rectangle Rect = WebForm.Parent.RectangleToScreen(WebForm.Parent.ClientRectangle);


                    // Owned by the parent form so the tool window stays above that form.
                    Inspector.Owner = WebForm.ParentForm;
                    Inspector.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                    Inspector.StartPosition = FormStartPosition.Manual;

                    // Placed just left of the parent area, with its bottom 51 pixels below the
                    // area's bottom. For example, area left 300 and bottom 700 with a 250 by 400
                    // inspector gives Left 50 and Top 351.
                    Inspector.Left = Rect.Left -Inspector.Width;
                    Inspector.Top = Rect.Bottom - Inspector.Height + 51;

                    Inspector.Show();
                }
                else if (Inspector.Visible == false)
                {
                    // A hidden inspector gets its owner back before it is shown again, because
                    // hiding detaches it.
                    Inspector.Owner = WebForm.ParentForm;
                    Inspector.Show();
                }
                else if (Inspector.Visible == true)
                {
                    // Hiding also clears the owner, so the hidden window is no longer tied to the
                    // form until the next Show.
                    Inspector.Hide();
                    Inspector.Owner = null;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ShowInspector", ex);
            }
        }

        public void ClearOnPageExit()
        {
            // Drops the selection and forgets the checked-element records without reverting their
            // styles, unlike ClearCheckedElements.
            ClearSelection();
            Context.CheckedToDataElementCollection.Clear();
        }


        /// <summary>
        /// Î÷èñòêà ïğåäûäóùåãî âûäåëåíèÿ è óäàëåíèå âûäåëåííûõ îáúåêòîâ
        /// </summary>
        public void ClearSelection()
        {
            try
            {
                // Order matters: the context selection is emptied first and the highlight removed
                // second. The inspector then receives the now empty SelectedElementCollection.
                Context.ClearSelection();

                ClearSelectedElement();

                if (Inspector != null && Context != null)
                {
                    Inspector.ShowObjectParams(Context.SelectedElementCollection);
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ClearSelection", ex);
            }
        }

        /// <summary>
        /// set Selection :)
        /// </summary>
        /// <returns></returns>
        public bool SetSelection()
        {
            // Re-runs selection on the first selected element with no key code, so the full
            // classification and failure handling apply.
            return SetSelection(Keys.None);
        }

        public bool SetSelection(IMyHtmlElement Element)
        {
            return SetSelection(Element, Keys.None);
        }
        public bool SetSelection(Keys eKeyCode)
        {
            // Does nothing and returns false when nothing is selected.
            if (Context.SelectedHTMLElementCollection.Count > 0)
            {
                return SetSelection(Context.SelectedHTMLElementCollection[0], eKeyCode);
            }
            return false;
        }

        /// <summary>
        /// Snapshot of the four style values that the selection highlight overwrites.
        /// </summary>
        private struct SHtmlStyleParams
        {
            public string borderStyle;
            public string borderWidth;
            public string borderColor;
            public string backgroundColor;
        }

        public bool SetSelection(IMyHtmlElement Element, Keys eKeyCode)
        {
            try
            {
                if (Element == null)
                {
                    ClearSelection();
                    PreviousUserSelectedElement = null;
                    return false;
                }
                // Picking the same element again is processed: a user pick (after the click has
                // cleared the selection) and a key-code move from it alike.
                PreviousUserSelectedElement = Element;

                // eType starts as None_ObjectType. With a key code the body test below therefore
                // cannot match, and only the CheckHtmlElement after it sets the type.
                EWebFormObject eType = EWebFormObject.None_ObjectType;
                if (eKeyCode == 0)
                {
                    CheckHtmlElement(ref Element, ref eType);
                }
                // A pick that classifies as body climbs parent by parent, re-classifying each
                // ancestor, until one is a Script or the root is passed. Passing the root leaves
                // Element null.
                if (eType == EWebFormObject.HTMLObj_Body)
                {
                    do
                    {
                        Element = Element.GetParentElement();
                        if (Element == null)
                        {
                            break;
                        }
                        CheckHtmlElement(ref Element, ref eType);

                    } while (eType != EWebFormObject.Script);

                }
                // Classifies the final element; CheckHtmlElement takes Element by ref and can
                // replace it, so later steps use whatever element it leaves.
                CheckHtmlElement(ref Element, ref eType);

                IDataObject SelectedDataObject;
                // Unsupported types end the selection with a warning. Only a user pick, key code
                // zero, also clears the existing selection, so a failed keyboard move keeps the
                // old one.
                if (EWebFormObject.None_ObjectType == eType)
                {
                    if (eKeyCode == 0)
                    {
                        ClearSelection();
                    }

                    // Passed to Lang.Get together with the resource key, which returns the text
                    // shown in the warning.
                    string Mess = "Выбранный элемент не поддерживает предварительную установку значений";
                    Mess = lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.notify.notsupport", Mess);
                    ClientStatic.Notify.ShowWarning(Mess);
                    return false;
                }

                // GetDataObject may return an existing data object, or create and register a new
                // one. Either way it may rewrite the element's id to the key it used.
                GetDataObject(Element, eType, out SelectedDataObject);

                // No data object could be found or created. The pick fails, and nothing in the
                // context or the highlight changes.
                if (SelectedDataObject == null)
                {
                    switch (WebForm.WebFormSource.SourceType)
                    {
                        case EWebFormSrcType.File:
                            break;
                        case EWebFormSrcType.Iteraction:
                            break;

                    }

                    // The missing-id warning appears only for user picks and only when the element
                    // reports HasCustomId.
                    if (eKeyCode == 0)
                    {
                        if (Element.HasCustomId)
                        {
                            string Mess = "Для выбранного элемента не установлен идентификатор";
                            Mess = lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.notify.idnotset", Mess);
                            ClientStatic.Notify.ShowWarning(Mess);
                        }
                    }
                    return false;
                }
                // The context is updated before highlighting, so the inspector refresh below sees
                // the new SelectedElementCollection.
                Context.SetSelection(eType, EDesignArea.Designer, Element, SelectedDataObject);
                SelectElement(Element);
                if (Inspector != null)
                {
                    Inspector.ShowObjectParams(Context.SelectedElementCollection);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as a failed selection.
                ClientStatic.Log("_WebDesigner", ex);
                return false;
            }
            return true;
        }

        public void RefreshObjectInspector()
        {
            // Unlike SetSelection, this skips the refresh while the inspector is hidden.
            if (Inspector != null && Inspector.Visible)
            {
                Inspector.ShowObjectParams(Context.SelectedElementCollection);
            }
        }


        /// <summary>
        /// Îáåğíóòü ğàìêàìè
        /// </summary>
        /// <param name="sContent"></param>
        /// <returns></returns>
        private string GetVarName(string sContent)
        {
            // Non-constant arguments are shown in the page as their name in square brackets; for
            // example "UserName" becomes "[UserName]". An empty name stays empty.
            if (sContent != string.Empty)
            {
                return "[" + sContent + "]";
            }

            return string.Empty;
        }

        /// <summary>
        /// Âîññòàíàâëèâàåò èäåíòèôèêàòîğ ïî DOM
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="DataObject"></param>
        private void RestoreIdentificatorByDom(IMyHtmlElement Element, AbstractDataWebObject_HtmlElement DataObject)
        {
            try
            {
                // The stored id is overwritten only when JSQuery.CheckValueIsNullUndefinedOrEmpty
                // rejects nothing in the DOM id, so a blank DOM id never replaces a stored one.
                if (JSQuery.CheckValueIsNullUndefinedOrEmpty(Element.Id) == false)
                {
                    DataObject.ElementId.Name = Element.Id;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, RestoreIdentificatorByDom", ex);
            }
        }

        private bool GetBoolFromDataObjectDouble(lanvaria.Service.ScriptLogicSpace.CArgument Argument)
        {
            double dratDouble = 0;
            try
            {
                // Parses the argument's text with NumberStyles.Any and the current culture, and
                // any nonzero result means true. For example "1" and "-1" give true, "0" gives
                // false, and text that fails to parse leaves 0, so false.
                double.TryParse(Argument.ToString(), System.Globalization.NumberStyles.Any, null, out dratDouble);

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, GetBoolFromDataObjectDouble", ex);
            }

            return dratDouble != 0;
        }

        public void DataSync()
        {
            try
            {
                ArrayList DataObjectsToDelete = new ArrayList();
                bool IsSync;
                // Walks the two selection collections by the same index, so they must have the
                // same length and order.
                for (int i = 0; i < Context.SelectedHTMLElementCollection.Count; i++)
                {
                    IMyHtmlElement Element = Context.SelectedHTMLElementCollection[i];
                    AbstractDataWebObject DataObject = Context.SelectedElementCollection[i] as AbstractDataWebObject;
                    // Only AbstractDataWebObject_HtmlElement entries are synced; other selected
                    // data objects, such as the form's own data, are skipped.
                    if (DataObject is AbstractDataWebObject_HtmlElement)
                    {
                        AbstractDataWebObject_HtmlElement DataObject_HtmlElement = Context.SelectedElementCollection[i] as AbstractDataWebObject_HtmlElement;
                        IsSync = DataSyncForward(Element, DataObject_HtmlElement, ref DataObjectsToDelete);
                        // An empty-id object is deselected and its checked record reverted; the
                        // object itself is removed from ItemCollection after the loop.
                        if (IsSync == false)
                        {
                            ClearSelection();
                            ClearCheckedElement(Element);
                        }
                    }
                }
                ClearDataItemCollection(ref DataObjectsToDelete);

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, DataSync", ex);
            }
        }

        /// <summary>
        /// Ñèíõğîíèçàöèÿ âïåğåä
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="DataObject"></param>
        /// <returns></returns>
        public bool DataSyncForward(IMyHtmlElement Element, AbstractDataWebObject_HtmlElement DataObject, ref ArrayList ArrayToDelete)
        {
            try
            {
                // An empty id queues the object for removal by the caller and stops the sync. An
                // InvalidPropertyValueException from reading the id reaches the caller; any other
                // error is logged, and the sync goes on.
                string Id = (DataObject.ElementId).ToString();
                if (string.IsNullOrEmpty(Id))
                {
                    ArrayToDelete.Add(DataObject);
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex is InvalidPropertyValueException)
                {
                    throw ex;
                }
                else
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Ids, Ids", ex);
                }
            }

            // Labels take a constant as it is; any other argument is shown as its bracketed name,
            // e.g. a variable Title appears as [Title].
            if (DataObject is DataHtmlLabel)
            {
                try
                {
                    string Value = (DataObject.Value).ToString();
                    if (DataObject.Value.ArgType == EArgumentType.Const)
                    {
                        if (Element.InnerText != Value)
                        {
                            Element.InnerText = Value;
                        }
                    }
                    else
                    {
                        if (Element.InnerText != Value)
                        {
                            Element.InnerText = GetVarName(Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Labels", ex);
                }

            }
            else if (DataObject is DataHtmlInput
                  && (Element is MyHtmlInput || Element is MyHtmlTextArea))
            {
                try
                {
                    DataHtmlInput DataObject_HtmlInput = DataObject as DataHtmlInput;
                    if (Element is MyHtmlInput && (Element as MyHtmlInput).IsText)
                    {
                        MyHtmlInput HtmlInput = Element as MyHtmlInput;
                        string sTmpValue = (DataObject_HtmlInput.Value).ToString();
                        if (DataObject_HtmlInput.Value.ArgType == EArgumentType.Const)
                        {
                            if (HtmlInput.Value != sTmpValue)
                            {
                                HtmlInput.Value = sTmpValue;
                            }
                        }
                        else
                        {
                            if (HtmlInput.Value != sTmpValue)
                            {
                                HtmlInput.Value = GetVarName(sTmpValue);
                            }
                        }

                        if (DataObject_HtmlInput.Enabled.ArgType == EArgumentType.Const)
                        {
                            // Enabled maps to the DOM's inverse flag: Enabled 1 gives Disabled
                            // false, and Enabled 0 or unparsable text gives Disabled true.
                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataObject_HtmlInput.Enabled) == false);
                            if (HtmlInput.Disabled != bTmpDisable)
                            {
                                HtmlInput.Disabled = bTmpDisable;
                            }
                        }

                    }
                    else if (Element is MyHtmlTextArea)
                    {
                        // Text areas get the same value and disabled handling as text inputs.
                        MyHtmlTextArea HtmlTextArea = Element as MyHtmlTextArea;
                        string sTmpValue = (DataObject_HtmlInput.Value).ToString();
                        if (DataObject_HtmlInput.Value.ArgType == EArgumentType.Const)
                        {
                            if (HtmlTextArea.Value != sTmpValue)
                            {
                                HtmlTextArea.Value = sTmpValue;
                            }
                        }
                        else
                        {
                            if (HtmlTextArea.Value != sTmpValue)
                            {
                                HtmlTextArea.Value = GetVarName(sTmpValue);
                            }
                        }

                        if (DataObject_HtmlInput.Enabled.ArgType == EArgumentType.Const)
                        {
                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataObject_HtmlInput.Enabled) == false);
                            if (HtmlTextArea.Disabled != bTmpDisable)
                            {
                                HtmlTextArea.Disabled = bTmpDisable;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Text", ex);
                }
            }
            else if (DataObject is DataHtmlHref
                  && Element is MyHtmlAnchor)
            {
                try
                {
                    DataHtmlHref DataHref = DataObject as DataHtmlHref;
                    MyHtmlAnchor HtmlAnchor = Element as MyHtmlAnchor;

                    // Anchors take their caption from Value, their tooltip from TitleText and
                    // their target from HrefValue; each is handled separately.
                    string sTmpValue = (DataObject.Value).ToString();
                    if (DataHref.Value.ArgType == EArgumentType.Const)
                    {
                        if (HtmlAnchor.InnerText != sTmpValue)
                        {
                            // An empty constant caption is written as a single space rather than
                            // an empty string.
                            if (sTmpValue == string.Empty)
                            {
                                HtmlAnchor.InnerText = " ";
                            }
                            else
                            {
                                HtmlAnchor.InnerText = sTmpValue;
                            }
                        }
                    }
                    else
                    {
                        if (HtmlAnchor.InnerText != sTmpValue)
                        {
                            HtmlAnchor.InnerText = GetVarName(sTmpValue);
                        }
                    }

                    sTmpValue = (DataHref.TitleText).ToString();
                    if (DataHref.TitleText.ArgType == EArgumentType.Const)
                    {
                        if (Element.Title != sTmpValue)
                        {
                            Element.Title = sTmpValue;
                        }
                    }
                    else
                    {
                        if (Element.Title != sTmpValue)
                        {
                            Element.Title = GetVarName(sTmpValue);
                        }
                    }

                    // The link target is written only for constants; a variable target leaves the
                    // DOM href as it is.
                    sTmpValue = (DataHref.HrefValue).ToString();
                    if (DataHref.HrefValue.ArgType == EArgumentType.Const)
                    {
                        if (HtmlAnchor.HRef != sTmpValue)
                        {
                            HtmlAnchor.HRef = sTmpValue;
                        }
                    }

                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Href", ex);
                }
            }
            else if (DataObject is DataHtmlSelectBox
              && Element is MyHtmlInput)
            {
                try
                {
                    DataHtmlSelectBox DataCheckbox = DataObject as DataHtmlSelectBox;
                    if (Element is MyHtmlInput)
                    {
                        MyHtmlInput Input = Element as MyHtmlInput;
                        // Type is compared case-insensitively, so "CheckBox" also matches. Input
                        // types other than checkbox and radio are left alone.
                        if (Input.Type.ToLower() == "checkbox" || Input.Type.ToLower() == "radio")
                        {
                            // Checked uses the same number-to-bool rule as Enabled: "1" checks the
                            // box and "0" clears it. It is applied only when the argument is
                            // constant.
                            bool bTmpChecked = GetBoolFromDataObjectDouble(DataCheckbox.Checked);

                            if (DataCheckbox.Checked.ArgType == EArgumentType.Const)
                            {
                                if (Input.Checked != bTmpChecked)
                                {
                                    Input.Checked = bTmpChecked;
                                }
                            }
                            if (DataCheckbox.Value.ArgType == EArgumentType.Const)
                            {
                                if (Input.Value != DataCheckbox.Value.ToString())
                                {
                                    Input.Value = DataCheckbox.Value.ToString();
                                }
                            }

                            // The disabled state is worked out whether or not Enabled is constant,
                            // but it is written only for a constant.
                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataCheckbox.Enabled) == false);
                            if (DataCheckbox.Enabled.ArgType == EArgumentType.Const)
                            {
                                if (Input.Disabled != bTmpDisable)
                                {
                                    Input.Disabled = bTmpDisable;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Checkbox/ Radio", ex);
                }
            }

            // A separate if, not part of the else-if chain: the image and select checks run
            // whatever the chain above did, each guarded by its own type test.
            if (DataObject is DataHtmlImage && Element is MyHtmlImage)
            {
                try
                {
                    MyHtmlImage HtmlImage = Element as MyHtmlImage;
                    DataHtmlImage DataObject_HtmlImage = DataObject as DataHtmlImage;
                    // File images get a src next to the temp page. Any other image source type
                    // gets an empty src.
                    if (DataObject_HtmlImage.ImageSource.DataType == EImageDataType.ImageFile)
                    {
                        if (DataObject_HtmlImage.ImageSource.FileName != string.Empty)
                        {
                            if (HtmlImage.Src != DataObject_HtmlImage.ImageSource.FileName)
                            {
                                // For example, a temp file "page.htm" and image "C:\img\logo.png"
                                // give the src "page.files/logo.png".
                                HtmlImage.Src = Path.GetFileNameWithoutExtension(GetTempFileName()) + ".files/" + Path.GetFileName(DataObject_HtmlImage.ImageSource.FileName);
                            }
                        }
                    }
                    else
                    {
                        //Base64
                        HtmlImage.Src = "";
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Image", ex);
                }
            }

            if (DataObject is DataHtmlComboBox
              && Element is MyHtmlSelect)
            {
                try
                {
                    MyHtmlSelect HtmlSelect = Element as MyHtmlSelect;
                    DataHtmlComboBox DataHtmlSelect = DataObject as DataHtmlComboBox;


                    // Options are rebuilt only if every item's Id and Name are constants; one
                    // variable item keeps the page's existing options. An empty Values list passes
                    // the test and clears all options.
                    bool bCanBeComboBox = true;
                    for (int i = 0; i < DataHtmlSelect.Values.Count; i++)
                    {
                        FormComboBoxItem Val = DataHtmlSelect.Values[i] as FormComboBoxItem;
                        if (Val.Id.ArgType != EArgumentType.Const
                            || Val.Name.ArgType != EArgumentType.Const)
                        {
                            bCanBeComboBox = false;
                            break;
                        }
                    }
                    if (bCanBeComboBox == true)
                    {
                        HtmlSelect.ClearOptions();


                        // Each option is passed as a value/text pair; e.g. Id "1" and Name "Yes"
                        // give {"1", "Yes"}.
                        List<string[]> listOfValuesId = new List<string[]>();
                        for (int i = 0; i < DataHtmlSelect.Values.Count; i++)
                        {
                            FormComboBoxItem Val = DataHtmlSelect.Values[i] as FormComboBoxItem;
                            string sVal = Val.Id.ToString();
                            string sNam = Val.Name.ToString();

                            string[] item = new string[] { sVal, sNam };

                            listOfValuesId.Add(item);
                        }
                        HtmlSelect.SetOptions(listOfValuesId);

                    }

                    // Selecting by value comes after the rebuild, so the newly added options can
                    // be matched.
                    if (DataHtmlSelect.Value.ArgType == EArgumentType.Const)
                    {
                        HtmlSelect.SelectOptionByValue(DataHtmlSelect.Value.ToString());
                    }

                    if (DataHtmlSelect.Enabled.ArgType == EArgumentType.Const)
                    {
                        bool bTmpDisable = (GetBoolFromDataObjectDouble(DataHtmlSelect.Enabled) == false);
                        if (bTmpDisable != HtmlSelect.Disabled)
                        {
                            HtmlSelect.Disabled = bTmpDisable;
                        }
                    }




                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Select", ex);
                }
            }


            if (DataObject is DataHtmlComboBox
                  && Element is MyHtmlTable)
            {
            }
            // Every path past the id check reports success, even when no branch matched the pair
            // of types.
            return true;
        }

        /// <summary>
        /// Ñèíõğîíèçàöèÿ îáğàòíàÿ
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="DataObject"></param>
        public void DataSyncRevert(IMyHtmlElement Element, AbstractDataWebObject_HtmlElement DataObject)
        {
            // Works in the opposite direction to DataSyncForward: DOM state is copied back only
            // into constant arguments, and a null DOM text value does not overwrite the stored
            // data.
            if (DataObject is DataHtmlLabel)
            {
                try
                {
                    if (DataObject.Value.ArgType == EArgumentType.Const)
                    {
                        if (Element.InnerText != null && Element.InnerText != (DataObject.Value).ToString())
                        {
                            DataObject.Value.Value = Element.InnerText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSyncRevert, Labels", ex);
                }

            }
            else if (DataObject is DataHtmlInput
                    && (Element is MyHtmlInput || Element is MyHtmlTextArea))
            {
                try
                {
                    DataHtmlInput DataObject_HtmlInput = DataObject as DataHtmlInput;
                    // The input branch mirrors DataSyncForward: only text inputs and text areas
                    // are read back, and a DataHtmlInput on any other input changes nothing.
                    if (Element is MyHtmlInput && (Element as MyHtmlInput).IsText)
                    {
                        MyHtmlInput HtmlInput = Element as MyHtmlInput;
                        if (DataObject_HtmlInput.Value.ArgType == EArgumentType.Const)
                        {
                            if (HtmlInput.Value != null && HtmlInput.Value != (DataObject_HtmlInput.Value).ToString())
                            {
                                DataObject_HtmlInput.Value.Value = HtmlInput.Value;
                            }
                        }

                        if (DataObject_HtmlInput.Enabled.ArgType == EArgumentType.Const)
                        {
                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataObject_HtmlInput.Enabled) == false);
                            if (HtmlInput.Disabled != bTmpDisable)
                            {
                                // Stored back as 1 or 0 through Convert.ToInt32: an enabled DOM
                                // input gives 1, a disabled one gives 0.
                                DataObject_HtmlInput.Enabled.Value = Convert.ToInt32(!HtmlInput.Disabled);
                            }
                        }
                    }
                    else if (Element is MyHtmlTextArea)
                    {
                        MyHtmlTextArea HtmlInput = Element as MyHtmlTextArea;
                        if (DataObject_HtmlInput.Value.ArgType == EArgumentType.Const)
                        {
                            if (HtmlInput.Value != null && HtmlInput.Value != (DataObject_HtmlInput.Value).ToString())
                            {
                                DataObject_HtmlInput.Value.Value = HtmlInput.Value;
                            }
                        }

                        if (DataObject_HtmlInput.Enabled.ArgType == EArgumentType.Const)
                        {
                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataObject_HtmlInput.Enabled) == false);
                            if (HtmlInput.Disabled != bTmpDisable)
                            {
                                // Text areas store their enabled state in the same 1 or 0 form as
                                // text inputs.
                                DataObject_HtmlInput.Enabled.Value = Convert.ToInt32(!HtmlInput.Disabled);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Text", ex);
                }
            }
            else if (DataObject is DataHtmlHref
                    && Element is MyHtmlAnchor)
            {
                try
                {
                    DataHtmlHref DataHref = DataObject as DataHtmlHref;
                    MyHtmlAnchor HtmlAnchor = Element as MyHtmlAnchor;


                    // Caption, tooltip and target are each copied back only when that argument is
                    // constant and the DOM value is not null.
                    if (DataHref.Value.ArgType == EArgumentType.Const)
                    {
                        if (Element.InnerText != null && Element.InnerText != (DataObject.Value).ToString())
                        {
                            DataObject.Value.Value = Element.InnerText;
                        }
                    }

                    if (DataHref.TitleText.ArgType == EArgumentType.Const)
                    {
                        if (Element.Title != null && Element.Title != (DataHref.TitleText).ToString())
                        {
                            DataHref.TitleText.Value = Element.Title;
                        }
                    }

                    if (DataHref.HrefValue.ArgType == EArgumentType.Const)
                    {
                        if (HtmlAnchor.HRef != null && HtmlAnchor.HRef != (DataHref.HrefValue).ToString())
                        {
                            DataHref.HrefValue.Value = HtmlAnchor.HRef;
                        }
                    }


                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Href", ex);
                }
            }

            else if (DataObject is DataHtmlSelectBox
                    && Element is MyHtmlInput)
            {
                try
                {
                    DataHtmlSelectBox DataCheckbox = DataObject as DataHtmlSelectBox;
                    if (Element is MyHtmlInput)
                    {
                        MyHtmlInput Input = Element as MyHtmlInput;
                        // The checkbox and radio values are read back only for these input types;
                        // other inputs leave the data unchanged.
                        if (Input.Type == "checkbox" || Input.Type == "radio")
                        {
                            bool bTmpChecked = GetBoolFromDataObjectDouble(DataCheckbox.Checked);

                            if (DataCheckbox.Checked.ArgType == EArgumentType.Const)
                            {

                                // Checked becomes 1 if either the default or the live checked flag
                                // is set; e.g. DefaultChecked true and Checked false still store
                                // 1.
                                if (Input.DefaultChecked != bTmpChecked || Input.Checked != bTmpChecked)
                                {
                                    DataCheckbox.Checked.Value = Convert.ToInt32(Input.DefaultChecked || Input.Checked);
                                }
                            }
                            if (DataCheckbox.Value.ArgType == EArgumentType.Const)
                            {
                                string sValue = Input.Value;
                                if (sValue != null && sValue != (DataCheckbox.Value).ToString())
                                {
                                    DataCheckbox.Value.Value = sValue;
                                }
                            }

                            bool bTmpDisable = (GetBoolFromDataObjectDouble(DataCheckbox.Enabled) == false);
                            if (DataCheckbox.Enabled.ArgType == EArgumentType.Const)
                            {
                                bool bDisable = Input.Disabled;
                                // Disabled in the DOM is stored as Enabled 0, and enabled as 1,
                                // only when the flags disagree.
                                if (bDisable != bTmpDisable)
                                {
                                    DataCheckbox.Enabled.Value = Convert.ToInt32(!bDisable);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Checkbox/ Radio", ex);
                }
            }

            if (DataObject is DataHtmlImage && Element is MyHtmlImage)
            {
                try
                {
                    MyHtmlImage HtmlImage = Element as MyHtmlImage;
                    DataHtmlImage DataObject_HtmlImage = DataObject as DataHtmlImage;
                    if (DataObject_HtmlImage.ImageSource.DataType == EImageDataType.ImageFile)
                    {
                        if (HtmlImage.Src != null && HtmlImage.Src != DataObject_HtmlImage.ImageSource.FileName)
                        {
                            // The data file name takes the DOM src as it stands.
                            DataObject_HtmlImage.ImageSource.FileName = HtmlImage.Src;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Image", ex);
                }
            }

            if (DataObject is DataHtmlComboBox
              && Element is MyHtmlSelect)
            {
                try
                {
                    MyHtmlSelect HtmlSelect = Element as MyHtmlSelect;
                    DataHtmlComboBox DataHtmlSelect = DataObject as DataHtmlComboBox;

                    if (DataHtmlSelect.Value.ArgType == EArgumentType.Const)
                    {

                        try
                        {
                            // Reads the value of the selected option. Any error from the browser
                            // is swallowed and the stored value kept, and an empty value is not
                            // written.
                            int index = HtmlSelect.SelectedIndex;
                            string Text = HtmlSelect.GetOptionValue(index);
                            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(Text) == false)
                            {

                                DataHtmlSelect.Value.Value = Text;

                            }
                        }
                        catch { }
                    }

                    if (DataHtmlSelect.Enabled.ArgType == EArgumentType.Const)
                    {
                        bool bTmpDisable = (GetBoolFromDataObjectDouble(DataHtmlSelect.Enabled) == false);
                        if (bTmpDisable != HtmlSelect.Disabled)
                        {
                            // The select's enabled state is stored back as 1 or 0, only when it
                            // differs from the stored one.
                            DataHtmlSelect.Enabled.Value = Convert.ToInt32(!HtmlSelect.Disabled);
                        }
                    }




                }
                catch (Exception ex)
                {
                    ClientStatic.Log("_WebDesigner, DataSync, Input - Select", ex);
                }
            }


            if (DataObject is DataHtmlComboBox
                  && Element is MyHtmlTable)
            {
            }
        }

        public void UpdateDataElement(IMyHtmlElement Element)
        {

            try
            {
                // Acts only on an element in the current selection; its data object is found at
                // the same index in the parallel collection.
                if (Context.SelectedHTMLElementCollection.Contains(Element) == true)
                {
                    int Index = Context.SelectedHTMLElementCollection.IndexOf(Element);
                    AbstractDataWebObject_HtmlElement DataElement = Context.SelectedElementCollection[Index] as AbstractDataWebObject_HtmlElement;

                    // ComparedArgument comes from CArgument.GetAnotherExample on the current Value
                    // and is kept so it can be put back. Control is how that value was shown: a
                    // constant as its text, anything else in brackets.
                    CArgument ComparedArgument = CArgument.GetAnotherExample(DataElement.Value);
                    string Control = ComparedArgument.ToString();
                    if (DataElement.Value.ArgType != EArgumentType.Const)
                    {
                        Control = GetVarName(Control);
                    }



                    // Value is forced to Const so DataSyncRevert, which writes only into constant
                    // arguments, copies the DOM text into it.
                    DataElement.Value.ArgType = EArgumentType.Const;

                    DataSyncRevert(Element, DataElement);
                    string ApplyValue = DataElement.Value.ToString();
                    // If the DOM text equals how the old value was shown, e.g. "[Name]" for a
                    // variable, the original argument is restored with its type. Otherwise the
                    // edit stays as a constant, and the form is marked modified.
                    if (ApplyValue == Control)
                    {
                        DataElement.Value = ComparedArgument;
                    }
                    else
                    {
                        SetModifierFlag();
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, UpdateDataElement", ex);
            }
        }


        /// <summary>
        /// Óñòàíîâêà ôëàãà íà èçìåíåíèå
        /// </summary>
        public void SetModifierFlag()
        {
            // Only raises the flag; nothing in this class clears it.
            WebForm.IsModified = true;
        }
        /// <summary>
		/// Ìàññèâ îáúåêòîâ èäåíòèôèêàòîğîâ
		/// </summary>
        public CFormData FormData
        {
            set { m_FormData = value; }
            get { return m_FormData; }
        }

        /// <summary>
        /// Îáíîâëåíèå èíôîìğàöèè î èäåíòèôèêàòîğàõ îáúåêòîâ ôîğìû;
        /// </summary>
        public void RefreshFormData()
        {
            // Ids is emptied before the null checks, so with no form or no data it is left empty
            // rather than stale.
            m_FormData.Ids.Clear();

            if (WebForm == null || WebForm.Data == null)
            {
                return;
            }

            foreach (DictionaryEntry Pair in (WebForm.Data as DataWebForm).ItemCollection)
            {

                AbstractDataWebObject_HtmlElement DataObject = Pair.Value as AbstractDataWebObject_HtmlElement;
                IFormIdentificator FormId = DataObject.ElementId;
                // Maps each data object's Id to its element identifier.
                m_FormData.Ids.Add(DataObject.Id, FormId);

            }
        }
        #region private

        /// <summary>
        /// Must be assigned through FormData before RefreshFormData runs, because that method uses
        /// it before any check.
        /// </summary>
        CFormData m_FormData;

        /// <summary>
        /// Ïîëó÷åíèå àññîöèèğîâàííîãî ñ ıëåìåíòîì àáñòğàêòíîãî îáúåêòà äàííûõ
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="eType"></param>
        /// <param name="SelectedDataObject"></param>
        private void GetDataObject(IMyHtmlElement Element
            , EWebFormObject eType
            , out IDataObject SelectedDataObject)
        {
            SelectedDataObject = null;
            try
            {
                SelectedDataObject = null;

                // Generic HTML objects all map to the form's data object itself rather than to an
                // item in it.
                if (eType == EWebFormObject.HTMLObj_Other)
                {
                    SelectedDataObject = Data;
                    return;
                }


                // Lookup order is element id, then unique class name, then unique attribute name,
                // each used as a key into ItemCollection. A hit through the class or attribute
                // name also rewrites the element id to that key.
                string sId = Element.Id;
                bool CanFind_SId = !JSQuery.CheckValueIsNullUndefinedOrEmpty(sId);
                if (CanFind_SId && Data.ItemCollection.Contains(sId))
                {
                    SelectedDataObject = Data.ItemCollection[sId] as IDataObject;
                }

                if (SelectedDataObject != null)
                {
                    return;
                }
                string sUniqueClassName = Element.UniqueClassName;
                bool CanFind_UniqueClassName = !JSQuery.CheckValueIsNullUndefinedOrEmpty(sUniqueClassName);
                if (CanFind_UniqueClassName && Data.ItemCollection.Contains(sUniqueClassName))
                {
                    SelectedDataObject = Data.ItemCollection[sUniqueClassName] as IDataObject;
                    if (sUniqueClassName != Element.Id)
                    {
                        (Element as MyHtmlElement).SetId(sUniqueClassName);
                    }
                    if (SelectedDataObject != null)
                    {
                        return;
                    }
                }
                string sUniqueAttrName = Element.UniqueAttrName;
                bool CanFind_UniqueAttrName = !JSQuery.CheckValueIsNullUndefinedOrEmpty(sUniqueAttrName);
                if (CanFind_UniqueAttrName && Data.ItemCollection.Contains(sUniqueAttrName))
                {
                    SelectedDataObject = Data.ItemCollection[sUniqueAttrName] as IDataObject;
                    if (sUniqueAttrName != Element.Id)
                    {
                        (Element as MyHtmlElement).SetId(sUniqueAttrName);
                    }
                    if (SelectedDataObject != null)
                    {
                        return;
                    }
                }

                // Nothing matched. A new object is created under the element id, unless that id is
                // empty or starts with JSQuery.LocalIdPrefix. Next it is tried under the unique
                // class name, then, except for table rows, under the unique attribute name.
                if (CanFind_SId && sId.StartsWith(JSQuery.LocalIdPrefix) == false
                    && Data.ItemCollection.Contains(sId) == false)
                {
                    GenerateNewDataObjectById(Element, eType, out SelectedDataObject);
                    // The form is marked modified even when generation declines and returns null.
                    SetModifierFlag();
                    if (SelectedDataObject != null)
                    {
                        return;
                    }
                }

                if (SelectedDataObject == null)
                {
                    if (CanFind_UniqueClassName && Data.ItemCollection.Contains(sUniqueClassName) == false)
                    {
                        // For example, an element with an empty id and class name "c7" that is not
                        // in ItemCollection gets a new object keyed "c7", and its id becomes "c7".
                        GenerateNewDataObjectByUniqueClass(Element, eType, out SelectedDataObject);
                        if (sUniqueClassName != Element.Id)
                        {
                            (Element as MyHtmlElement).SetId(sUniqueClassName);
                        }
                        SetModifierFlag();
                        if (SelectedDataObject != null)
                        {
                            return;
                        }
                    }
                }

                // Table rows never get a data object generated from their unique attribute name.
                if (EWebFormObject.HTMLObj_Row != eType)
                {
                    if (SelectedDataObject == null)
                    {
                        if (CanFind_UniqueAttrName && Data.ItemCollection.Contains(sUniqueAttrName) == false)
                        {
                            GenerateNewDataObjectByUniqueName(Element, eType, out SelectedDataObject);
                            if (sUniqueAttrName != Element.Id)
                            {
                                (Element as MyHtmlElement).SetId(sUniqueAttrName);
                            }
                            SetModifierFlag();
                            if (SelectedDataObject != null)
                            {
                                return;
                            }
                        }
                    }
                }

                if (SelectedDataObject != null)
                {
                    return;
                }

                if (WebForm.WebFormSource.SourceType != EWebFormSrcType.File)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any error yields null, which SetSelection treats as a failed pick.
                SelectedDataObject = null;
                ClientStatic.Log("_WebDesigner, GetDataObject ", ex);
            }

        }


        /// <summary>
        /// Ãåíåğàöèÿ íîâîãî îáúåêòà äàííûõ
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="eType"></param>
        /// <param name="SelectedDataObject"></param>
        private void GenerateNewDataObjectById(IMyHtmlElement Element
                                                , EWebFormObject eType
                                                , out IDataObject SelectedDataObject)
        {
            SelectedDataObject = null;

            try
            {
                // The object is built before the checks. It is registered under
                // ElementId.ToString() only when the id is set and CheckIdentificatorUnique
                // accepts it.
                AbstractDataWebObject_HtmlElement NewDataObject = AbstractDataWebObject_HtmlElement.DataFactory(eType);

                bool IsUnique = CheckIdentificatorUnique(Element.Id, Element);

                if (JSQuery.CheckValueIsNullUndefinedOrEmpty(Element.Id) == false && IsUnique != false)
                {
                    NewDataObject.ElementId.Name = Element.Id;
                    Data.ItemCollection.Add(NewDataObject.ElementId.ToString(), NewDataObject);
                    SelectedDataObject = NewDataObject;

                    // DataSyncAndSelect copies the element's current DOM state into the new
                    // object, so a new binding starts from what the page shows.
                    DataSyncAndSelect(Element, SelectedDataObject);
                }
                else
                {
                    SelectedDataObject = null;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner", ex);
            }

        }


        /// <summary>
        /// Ãåíåğàöèÿ íîâîãî îáúåêòà äàííûõ
        /// åñëè îáúåêòà ñ èäåíòèôèêàöèîííûì èäåíòèôèêàòîğîì äëÿ ıòîãî ıëåìåíòà íåò
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="eType"></param>
        /// <param name="SelectedDataObject"></param>
        private void GenerateNewDataObjectByUniqueClass(IMyHtmlElement Element
                                                    , EWebFormObject eType
                                                    , out IDataObject SelectedDataObject)
        {
            SelectedDataObject = null;
            try
            {
                AbstractDataWebObject_HtmlElement NewDataObject = AbstractDataWebObject_HtmlElement.DataFactory(eType);
                string UniqueClassName = Element.UniqueClassName;
                // A null class name leaves the built object unregistered and the out value null.
                if (UniqueClassName == null)
                {
                    return;
                }
                // The element's name is set to the class name only when the element has inner
                // text.
                if ((Element.InnerText == null || Element.InnerText == string.Empty) == false && Element.Name != UniqueClassName)
                {
                    Element.Name = UniqueClassName;
                }

                // The id is aligned with the class name, so later lookups by id reach the same
                // key.
                if (Element.Id != UniqueClassName)
                {
                    (Element as MyHtmlElement).SetId(UniqueClassName);
                }

                NewDataObject.ElementId.Name = UniqueClassName;
                Data.ItemCollection.Add(NewDataObject.ElementId.ToString(), NewDataObject);
                SelectedDataObject = NewDataObject;

                DataSyncAndSelect(Element, SelectedDataObject);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner", ex);
            }

        }

        /// <summary>
        /// Ãåíåğàöèÿ íîâîãî îáúåêòà äàííûõ
        /// åñëè îáúåêòà ñ èäåíòèôèêàöèîííûì èäåíòèôèêàòîğîì äëÿ ıòîãî ıëåìåíòà íåò
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="eType"></param>
        /// <param name="SelectedDataObject"></param>
        private void GenerateNewDataObjectByUniqueName(IMyHtmlElement Element
                                                    , EWebFormObject eType
                                                    , out IDataObject SelectedDataObject)
        {
            SelectedDataObject = null;
            try
            {
                AbstractDataWebObject_HtmlElement NewDataObject = AbstractDataWebObject_HtmlElement.DataFactory(eType);
                // Same steps as the class-name variant, keyed by the unique attribute name: a null
                // name returns null, and the id is aligned with the name.
                string UniqueName = Element.UniqueAttrName;
                if (UniqueName == null)
                {
                    return;
                }
                if ((Element.InnerText == null || Element.InnerText == string.Empty) == false && Element.Name != UniqueName)
                {
                    Element.Name = UniqueName;
                }

                if (Element.Id != UniqueName)
                {
                    (Element as MyHtmlElement).SetId(UniqueName);
                }

                NewDataObject.ElementId.Name = UniqueName;
                Data.ItemCollection.Add(NewDataObject.ElementId.ToString(), NewDataObject);
                SelectedDataObject = NewDataObject;

                DataSyncAndSelect(Element, SelectedDataObject);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner", ex);
            }

        }

        /// <summary>
        /// Ãåíåğàöèÿ íîâîãî îáúåêòà äàííûõ
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="eType"></param>
        /// <param name="SelectedDataObject"></param>
        private void GenerateNewDataObjectByGuid(IMyHtmlElement Element
                                                , EWebFormObject eType
                                                , out IDataObject SelectedDataObject)
        {
            try
            {
                AbstractDataWebObject_HtmlElement NewDataObject = AbstractDataWebObject_HtmlElement.DataFactory(eType);


                (Element as MyHtmlElement).SetId(NewDataObject.Id.ToString());
                // The new object's own Id becomes the DOM id and the ItemCollection key, so this
                // binding needs no existing id, class or name.
                NewDataObject.ElementId.Name = Element.Id;
                Data.ItemCollection.Add(Element.Id, NewDataObject);
                SelectedDataObject = NewDataObject;


                DataSyncAndSelect(Element, SelectedDataObject);


            }
            catch (Exception ex)
            {
                SelectedDataObject = null;
                ClientStatic.Log("_WebDesigner", ex);
            }

        }



        /// <summary>
        /// Ñèíõğîíèçàöèÿ è ñîçäàíèå
        /// </summary>
        /// <param name="Element"></param>
        /// <param name="SelectedDataObject"></param>
        private void DataSyncAndSelect(IMyHtmlElement Element, IDataObject SelectedDataObject)
        {
            try
            {
                // Copies DOM state into the data first, then records the element as checked rather
                // than highlighted.
                DataSyncRevert(Element, SelectedDataObject as AbstractDataWebObject_HtmlElement);
                SelectElement(Element, false);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, DataSyncAndSelect", ex);
            }
        }

        private void ResetElementSelection()
        {
            try
            {

                // Writes the saved border and background back onto the highlighted element. It
                // does not clear m_SelectedElement; ClearSelectedElement does that.
                if (SelectedElement != null)
                {

                    if (SelectedElement is MyHtmlSelect)
                    {
                        SelectedElement.Style.borderStyle = m_SelectedStyle.borderStyle;
                        SelectedElement.Style.borderWidth = m_SelectedStyle.borderWidth;
                        SelectedElement.Style.borderColor = m_SelectedStyle.borderColor;
                        SelectedElement.Style.backgroundColor = m_SelectedStyle.backgroundColor;
                    }
                    else if (SelectedElement is MyHtmlTable)
                    {
                        MyHtmlTable HtmlTable = SelectedElement as MyHtmlTable;
                        SelectedElement.Style.borderStyle = m_SelectedStyle.borderStyle;
                        SelectedElement.Style.borderWidth = m_SelectedStyle.borderWidth;
                        SelectedElement.Style.borderColor = m_SelectedStyle.borderColor;
                        SelectedElement.Style.backgroundColor = m_SelectedStyle.backgroundColor;
                    }
                    else
                    {
                        SelectedElement.Style.borderStyle = m_SelectedStyle.borderStyle;
                        SelectedElement.Style.borderWidth = m_SelectedStyle.borderWidth;
                        SelectedElement.Style.borderColor = m_SelectedStyle.borderColor;
                        SelectedElement.Style.backgroundColor = m_SelectedStyle.backgroundColor;
                    }

                }

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ResetElementSelection", ex);
            }
        }

        /// <summary>
        /// Î÷èñòêà âûäåëåíèÿ
        /// </summary>
        private void ClearSelectedElement()
        {
            // Styles are restored before the reference is dropped, because ResetElementSelection
            // reads the element through SelectedElement.
            ResetElementSelection();
            m_SelectedElement = null;
        }

        private void SelectElement(IMyHtmlElement Element)
        {
            SelectElement(Element, true);
        }

        private void SelectElement(IMyHtmlElement Element, bool bIsUserSelected)
        {
            try
            {
                // User picks undo the previous highlight first, so only one element carries the
                // orange frame. Its original values are saved in m_SelectedStyle before the frame
                // is painted.
                if (bIsUserSelected)
                {
                    ResetElementSelection();

                    if (Element is MyHtmlSelect)
                    {
                        m_SelectedStyle.borderStyle = Element.Style.borderStyle;
                        m_SelectedStyle.borderWidth = Element.Style.borderWidth;
                        m_SelectedStyle.backgroundColor = Element.Style.backgroundColor;
                        m_SelectedStyle.borderColor = Element.Style.borderColor;

                        // The highlight is a 3-wide groove border in orange over an orange
                        // background; ResetElementSelection undoes exactly these four properties.
                        Element.Style.borderStyle = "groove";
                        Element.Style.borderWidth = "3";
                        Element.Style.backgroundColor = "orange";
                        Element.Style.borderColor = "orange";
                    }
                    else if (Element is MyHtmlTable)
                    {
                        MyHtmlTable HtmlTable = Element as MyHtmlTable;
                        m_SelectedStyle.borderStyle = Element.Style.borderStyle;
                        m_SelectedStyle.borderWidth = Element.Style.borderWidth;
                        m_SelectedStyle.backgroundColor = Element.Style.backgroundColor;
                        m_SelectedStyle.borderColor = Element.Style.borderColor;

                        Element.Style.borderStyle = "groove";
                        Element.Style.borderWidth = "3";
                        Element.Style.backgroundColor = "orange";
                        Element.Style.borderColor = "orange";
                    }
                    else
                    {
                        m_SelectedStyle.borderStyle = Element.Style.borderStyle;
                        m_SelectedStyle.borderWidth = Element.Style.borderWidth;
                        m_SelectedStyle.borderColor = Element.Style.borderColor;
                        m_SelectedStyle.backgroundColor = Element.Style.backgroundColor;

                        Element.Style.borderStyle = "groove";
                        Element.Style.borderWidth = "3";
                        Element.Style.borderColor = "orange";
                        Element.Style.backgroundColor = "orange";
                    }

                    m_SelectedElement = Element;


                }
                else
                {
                    // Non-user bindings paint nothing. A restore record keeps the current styles,
                    // name, value and text, plus the disabled and checked state where the element
                    // supports them.
                    SHtmlRestoreStyleElement RestoreElement = new SHtmlRestoreStyleElement(Element
                                                                                            , Element.Style.borderStyle
                                                                                            , Element.Style.borderWidth
                                                                                            , Element.Style.borderColor
                                                                                            , Element.Style.backgroundColor);
                    RestoreElement.SaveProperties(Element.Name, Element.Value, Element.InnerText);
                    if (Element is IMyHtmlDisablable)
                    {
                        RestoreElement.xdisabled = (Element as IMyHtmlDisablable).Disabled;
                    }
                    if (Element is IMyHtmlCheckable)
                    {
                        RestoreElement.xchecked = (Element as IMyHtmlCheckable).Checked;
                        RestoreElement.xdefaultchecked = (Element as IMyHtmlCheckable).Checked;
                    }
                    // Nothing checks for an existing record of the same element, so each binding
                    // adds its own record.
                    Context.CheckedToDataElementCollection.Add(RestoreElement);
                }


            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, SelectElement", ex);
            }
        }

        /// <summary>
        /// Î÷èñòêè îáúåêòîâ äàííûõ
        /// </summary>
        /// <param name="bIsDispose"></param>
        public void ClearCheckedElements(bool bIsDispose)
        {
            try
            {
                // Styles are reverted only while the document is ready; otherwise, when disposing,
                // the records are just dropped and the DOM is not touched.
                if (BrowserControl.IsDocumentReady)
                {
                    foreach (SHtmlRestoreStyleElement SCheckedElement in Context.CheckedToDataElementCollection)
                    {
                        SCheckedElement.RevertStyles();
                        if (bIsDispose)
                        {
                            SCheckedElement.Clear();
                        }
                    }



                    // Without bIsDispose the records stay, so RestoreCheckedElements can apply
                    // their styles again later.
                    if (bIsDispose)
                    {
                        Context.CheckedToDataElementCollection.Clear();
                    }
                }
                else
                {
                    if (bIsDispose)
                    {
                        Context.CheckedToDataElementCollection.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ClearCheckedElements", ex);
            }
        }

        public void ClearCheckedElement(IMyHtmlElement destElement)
        {
            try
            {
                // i counts the records visited and ends on the matching index; e.g. a match at the
                // third record gives i 2. Only the first record with the same UniqueId is reverted
                // and removed.
                int i = -1;
                bool bFound = false;
                foreach (SHtmlRestoreStyleElement SCheckedElement in Context.CheckedToDataElementCollection)
                {
                    if (SCheckedElement.Element.UniqueId == destElement.UniqueId)
                    {
                        SCheckedElement.RevertStyles();
                        SCheckedElement.Clear();
                        i++;
                        bFound = true;

                        break;
                    }
                    i++;
                }
                // Removal happens after the loop, so the collection is not changed while it is
                // being enumerated.
                if (bFound && i != -1)
                {
                    Context.CheckedToDataElementCollection.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ClearCheckedElement", ex);
            }
        }


        public void ClearCheckedElement(SHtmlRestoreStyleElement SCheckedElement)
        {
            try
            {

                // The record is reverted and cleared before it is removed from the checked-element
                // list.
                SCheckedElement.RevertStyles();
                SCheckedElement.Clear();
                Context.CheckedToDataElementCollection.Remove(SCheckedElement);

            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, ClearCheckedElement", ex);
            }
        }


        /// <summary>
        /// Âîññòàíîâëåíèå ñòèëåé îáúåêòîâ äàííûõ
        /// </summary>
        public void RestoreCheckedElements()
        {
            try
            {
                // Re-applies the checked styles to every recorded element; this pairs with
                // ClearCheckedElements(false), which reverts styles but keeps the records.
                foreach (SHtmlRestoreStyleElement SCheckedElement in Context.CheckedToDataElementCollection)
                {
                    SCheckedElement.SetCheckedStyles();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner, RestoreCheckedElements", ex);
            }
        }        
        #endregion
    }
}
