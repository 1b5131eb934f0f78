namespace galriTra.CallCenter.Tasks
{
    /// <summary>
    /// Оповещение о событиях в задачах
    /// </summary>
    /// <param name="taskInfo">Задача</param>
    public delegate void TaskEventHandler(lanvaria.Service.TaskManagerSpace.CommonTask taskInfo);
}
