/*
 * Defines a view of personal items that exposes their collection, settings, selection, tab and
 * view mode, and offers search, refresh and per-id state updates, plus popup and search-free
 * events.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	public delegate void PopupClickedBtn(object Tag);

    public interface IPersonalViewControl
    {
	    System.Collections.ArrayList Selected { get; }

	    ObjectPersonalItemCollection
	        Objects { get; set; }

        Hashtable ObjectSettingsHash { get; set; }

		/// <summary>
		/// Has the same parameters as UpdateVisualStateHandler, so that delegate can point at this
		/// method.
		/// </summary>
		void UpdateState(Guid numid, EUserState nstate);
	    EPersonalTab Tab { get; set; }
        EPersonalViewMode View { get; set; }

        void RefreshView();

	    event PopupClickedBtn OnPopup;
	    event MethodInvoker OnSearchFree;

        void Search(String s);

        bool IsModified { get; }
    }

}
