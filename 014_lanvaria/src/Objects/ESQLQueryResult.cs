/*
 * qrSuccess is 0 and comes first, followed by failure kinds 1 to 3.
 */
namespace lanvaria.Objects
{
    /// <summary>
    /// Результат SQL-запроса
    /// </summary>
    public enum ESQLQueryResult
    {
        qrSuccess,
        qrFailed,
        qrConnectionProblems,
        qrWrongParameters,
    }
}
