/*
 * qsNone is 0 and stands for no source; the sources follow from 1 to 9 in declared order.
 */
namespace lanvaria.Objects
{
    /// <summary>
    /// Источник регистрации в очереди
    /// </summary>
    public enum EQueueSource
    {
        qsNone,
        qsLineLogic,
        qsIVR,
        qsInnerTaskLogic,
        qsAutoCallManager,
        qsIncomingTask,
        qsConference,
        qsACMBack,
        qsIncomingTaskSpecial,
        qsConnector,
    }
}
