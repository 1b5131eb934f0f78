/*
 * Declares a view contract that holds a CCubeReport and a DataTable, exposes a read-only Windows
 * Forms control, and can refresh or export itself to a file.
 */
using System.Data;
using System.Drawing.Design;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;


namespace galriTra.CallCenter.Statistics.ViewControls {
	public interface ILanvariaCallCenterViewCtrl {
		lanvaria.Objects.CCubeReport Report {get;set;}
		System.Data.DataTable Table {get;set;}
		System.Windows.Forms.Control Ctrl {get;}
		void RefreshView();
		void Export(string fileName);
	}
}
