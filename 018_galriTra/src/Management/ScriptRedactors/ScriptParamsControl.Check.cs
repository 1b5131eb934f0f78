using System.Collections;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;

namespace galriTra.Management.ScriptRedactors
{
	public partial class ScriptParamsControl
	{
		/// <summary>
		/// Checks the values of an object a transfer leads to: the identifiers of a form's elements
		/// are unique and the form's group queries name only its identifiers or the script's
		/// variables (the same for a web form).
		/// </summary>
		private void CheckValues(CObjectH obj)
		{
			CObjectHDlgForm form = obj as CObjectHDlgForm;
			if (form != null && form.Properties != null)
			{
				Hashtable ids = new Hashtable();
				foreach (DataGroup g in form.Properties.ItemCollection)
					foreach (CIdentificator id in g.Identificators)
						ids[id] = g;
				CheckIdentificatorsUnique(obj, ids);
				if (form.Properties.GroupData != null)
				{
					CheckGroupQuery(obj, ids, form.Properties.GroupData.LoadQuery, EGroupQueryMode.qmOpen);
					CheckGroupQuery(obj, ids, form.Properties.GroupData.SaveQuery, EGroupQueryMode.qmSave);
				}
			}
			CObjectHDlgWebForm web = obj as CObjectHDlgWebForm;
			if (web != null && web.Properties != null)
			{
				Hashtable ids = new Hashtable();
				foreach (CWebIdentificator id in web.Properties.Identificators)
					ids[id] = null;
				CheckWebIdentificatorsUnique(obj, ids);
				if (web.Properties.GroupData != null)
				{
					CheckWebFormQuery(obj, ids, web.Properties.GroupData.LoadQuery, EGroupQueryMode.qmOpen);
					CheckWebFormQuery(obj, ids, web.Properties.GroupData.SaveQuery, EGroupQueryMode.qmSave);
				}
			}
		}
	}
}
