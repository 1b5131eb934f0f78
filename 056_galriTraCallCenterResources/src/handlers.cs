/*
 * Delegate signatures for dragging items out of a task, clicking a resource item and starting a
 * drag, all keyed by Guid.
 */
namespace galriTra.CallCenter.Resources
{
    /// <summary>
    /// Получение drag'n'drop
    /// </summary>
    public delegate bool handler_DragOutFromTask(System.Guid taskid, System.Guid itemid);

    /// <summary>
    /// Carries a count rather than an item id.
    /// </summary>
    public delegate bool handler_DragOutFromTaskVirtual(System.Guid taskid, int newcount);

    /// <summary>
    /// Получение drag'n'drop
    /// </summary>
    public delegate bool handler_DragOutFromTaskExt(System.Guid taskid, System.Guid itemid, int itemtype);

    public delegate void handler_ClickedResourceItem(System.Guid taskid, System.Guid itemid);
    
    public delegate void handler_DragStart(System.Guid itemid);
}
