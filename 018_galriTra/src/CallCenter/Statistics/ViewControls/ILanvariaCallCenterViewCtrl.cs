/*
 * Contract for a statistics view that holds a report and a data table, exposes its control,
 * refreshes itself and exports to a file.
 */
using System;
using lanvaria.Objects;
using System.Data;
using System.Windows.Forms;

namespace galriTra.CallCenter.Statistics.ViewControls
{
    public interface ILanvariaCallCenterViewCtrl
    {
        CCubeReport Report { set; get; }
        DataTable Table { set; get; }
        Control Ctrl { get; }
        void RefreshView();
        void Export(String fileName);
    }
}
