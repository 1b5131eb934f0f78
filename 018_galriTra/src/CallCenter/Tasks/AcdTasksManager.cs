/*
 * Declares the callback signature for events that carry a CommonTask.
 */
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Tasks
{
    public delegate void TaskEventHandler(CommonTask taskInfo);
}
