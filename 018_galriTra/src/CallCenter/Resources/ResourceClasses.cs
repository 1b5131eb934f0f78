/*
 * Declares the contract a resource module page implements to take refreshed operator, line and
 * task lists and to refresh rights, plus drag and click callback signatures keyed by Guid ids.
 */
using System;
using lanvaria.Objects;

namespace galriTra.CallCenter.Resources
{
    public interface IResourceModulePage
    {
        int SelectedInterval
        {
            get;
            set;
        }
        
        void RefreshData(System.Collections.ArrayList opers, System.Collections.ArrayList lines, System.Collections.ArrayList tasks);
        void RefreshRights();
    }

    public delegate void handler_DragStart(Guid itemid);
    public delegate void handler_ClickedResourceItem(Guid taskid, Guid itemid);
    /// <summary>
    /// When several handlers subscribe, invoking a bool-returning delegate gives only the last
    /// handler's result.
    /// </summary>
    public delegate bool handler_DragOutFromTask(Guid taskid, Guid itemid);
    public delegate bool handler_DragOutFromTaskExt(Guid taskid, Guid itemid, int itemtype);
    public delegate bool handler_DragOutFromTaskVirtual(Guid taskid,int newcount);
}
