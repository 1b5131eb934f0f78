/*
 * Tracks what is selected in the designer: a list of HTML elements, a list of data objects, and a
 * CSelectionInfo describing the kind of selection. The constructor creates all of them, and the
 * shown methods only clear or append, so the exposed list references stay the same. SetSelection
 * replaces the selection with one element, while SetMultipleSelection appends one data object per
 * call. Both ignore calls whose area is not the Designer, and errors are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;

namespace galriTra.WebFormDesignerCef.Classes
{
    /// <summary>
    /// Данные об выделенных элементах
    /// </summary>
    public class Context
    {
        protected List<IMyHtmlElement> m_SelectedHTMLElementCollection = null;
        public List<IMyHtmlElement> SelectedHTMLElementCollection { get { return m_SelectedHTMLElementCollection; } }

        protected List<IDataObject> m_SelectedElementCollection = null;
        public List<IDataObject> SelectedElementCollection { get { return m_SelectedElementCollection; } }

        /// <summary>
        /// ClearSelection and the selection setters leave this list as it is.
        /// </summary>
        protected List<SHtmlRestoreStyleElement> m_CheckedToDataElementCollection = null;
        public List<SHtmlRestoreStyleElement> CheckedToDataElementCollection { get { return m_CheckedToDataElementCollection; } }

        public CSelectionInfo m_LastSelectionInfo = null;

        public void ClearSelection()
        {
            try
            {
                RemoveAllSelectedElements();
                ClearLastSelection();
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, Context, ClearSelection", ex); }
        }

        /// <summary>
        /// Empties both lists, adds the HTML element and the data object each when not null, and
        /// marks the info Single. A location other than Designer changes nothing.
        /// </summary>
        public void SetSelection
            (
                EWebFormObject eControlType,
                EDesignArea eSelectedLocation,
                IMyHtmlElement Element,
                lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject DataControl
            )
        {
            try
            {
                if (eSelectedLocation != EDesignArea.Designer) { return; }

                RemoveAllSelectedElements();
                if (Element != null) SelectedHTMLElementCollection.Add(Element);
                if (DataControl != null) SelectedElementCollection.Add(DataControl);
                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Single);
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, Context, SetSelection", ex); }

        }

        /// <summary>
        /// Appends without clearing, so repeated calls build up the list, and marks the info
        /// Multiple. The HTML element list keeps whatever it already held.
        /// </summary>
        public void SetMultipleSelection
            (
                EWebFormObject eControlType,
                EDesignArea eSelectedLocation,
                lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject DataControl
            )
        {
            try
            {
                if (eSelectedLocation != EDesignArea.Designer) { return; }

                if (DataControl != null) SelectedElementCollection.Add(DataControl);
                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Multiple);
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, Context, SetMultipleSelection", ex); }
        }

        private void ClearLastSelection()
        {
            m_LastSelectionInfo.Clear();
        }

        private void RemoveAllSelectedElements()
        {
            m_SelectedElementCollection.Clear();
            m_SelectedHTMLElementCollection.Clear();
        }

        /// <summary>
        /// Creates every collection up front, so the list properties are not null after
        /// construction.
        /// </summary>
        public Context()
        {
            m_LastSelectionInfo = new CSelectionInfo();
            m_SelectedElementCollection = new List<IDataObject>();
            m_SelectedHTMLElementCollection = new List<IMyHtmlElement>();
            m_CheckedToDataElementCollection = new List<SHtmlRestoreStyleElement>();
        }
    }
}
