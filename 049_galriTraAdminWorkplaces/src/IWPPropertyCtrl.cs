/*
 * Defines a contract for a control that holds an untyped list of objects, raises a close event and
 * saves edits on request.
 */
using galriTra.Admin.Workplaces.PropertyPages.Sub;
using galriTra.Admin.Workplaces;
using System.Collections;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;
using lanvaria.HALService.Service;
using lanvaria.Data.Dialogs;

using lanvaria.Administrating;
using galriTra.Admin.Workplaces.PropertyPages;
using lanvaria.Localize;
namespace galriTra.Admin.Workplaces{
	public interface IWPPropertyCtrl{
		/// <summary>
		/// Has a setter, so callers can replace the whole list at once.
		/// </summary>
		ArrayList Objects{ get; set; }
		event ClosingHandler OnCloseClick;
		void SaveChanges();
	}	
}
