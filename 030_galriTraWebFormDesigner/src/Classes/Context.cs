/*
 * Tracks the designer's current selection: the chosen HTML elements, their matching data objects,
 * and a CSelectionInfo summary of the last pick. SetSelection replaces the selection with one
 * item, SetMultipleSelection adds to it, and ClearSelection empties both selected lists and resets
 * the summary. Both selection calls ignore any area other than Designer. Exceptions in the public
 * methods are written through ClientStatic.Log and not rethrown.
 */
using System;
using System.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;

using mshtml;

namespace galriTra.WebFormDesigner.Classes
{
    public class Context
    {
        /// <summary>
        /// This list and the checked-to-data list are only exposed through properties; no method
        /// here changes them, so ClearSelection leaves their contents in place.
        /// </summary>
        protected ArrayList				m_ElementCollection;
        protected ArrayList				m_SelectedHTMLElementCollection;
        protected ArrayList				m_SelectedElementCollection;
        protected ArrayList				m_CheckedToDataElementCollection;
        public CSelectionInfo			m_LastSelectionInfo;


        public Context()
        {
            m_LastSelectionInfo = new CSelectionInfo();
            m_SelectedElementCollection = new ArrayList();
            m_SelectedHTMLElementCollection = new ArrayList();
            m_CheckedToDataElementCollection = new ArrayList();

            m_ElementCollection = new ArrayList();
        }


        #region public swojstwa

        public ArrayList	ElementCollection
        {
            get
            {
                return m_ElementCollection;
            }
        }


		public ArrayList SelectedHTMLElementCollection
		{
			get
			{
				return m_SelectedHTMLElementCollection;
			}
		}


        public ArrayList SelectedElementCollection
        {
            get
            {
                return m_SelectedElementCollection;
            }
        }

        public ArrayList CheckedToDataElementCollection
        {
            get
            {
                return m_CheckedToDataElementCollection;
            }
        }

        #endregion


        #region public metody

        public void ClearSelection()
        {
	        try
	        {
                RemoveAllSelectedElements();
                ClearLastSelection();
            }
			catch(Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Context, ClearSelection", ex);
			}
        }


        public void SetSelection(EWebFormObject eControlType, EDesignArea eSelectedLocation, IHTMLElement Element, IDataObject DataControl)
        {
	    	try
        	{
				if(eSelectedLocation != EDesignArea.Designer)
				    return;

            	// The old selection is dropped first, so afterwards each list holds at most the
            	// one item passed in; a null Element or DataControl leaves its list empty.
            	RemoveAllSelectedElements();

		        if(Element != null)
                    m_SelectedHTMLElementCollection.Add(Element);

		        if(DataControl != null)
                	m_SelectedElementCollection.Add(DataControl);

                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Single);
			}
			catch(Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Context, SetSelection", ex);
			}
        }


        public void SetMultipleSelection(EWebFormObject eControlType, EDesignArea eSelectedLocation, IDataObject DataControl)
        {
	    	try
        	{

				if(eSelectedLocation != EDesignArea.Designer)
				    return;

                // Nothing is cleared here, so calls accumulate: SetSelection with one data object
                // followed by two SetMultipleSelection calls leaves three data objects, while the
                // HTML list keeps only the element from SetSelection and the summary reads
                // Multiple.
                if(DataControl != null)
				    m_SelectedElementCollection.Add(DataControl);

                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Multiple);
			}
			catch(Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Context, SetMultipleSelection", ex);
			}
        }

        #endregion


        #region private metody

        private void ClearLastSelection()
        {
            m_LastSelectionInfo.Clear();
        }


        private void RemoveAllSelectedElements()
        {
            m_SelectedElementCollection.Clear();
            m_SelectedHTMLElementCollection.Clear();
        }

        #endregion
    }
}
