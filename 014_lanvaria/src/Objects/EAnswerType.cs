/*
 * Answer outcomes, with implicit values 0 through 5 in declared order.
 */
namespace lanvaria.Objects
{
    public enum EAnswerType
    {
        aswWaitOuterConnect,
        aswBusy,
        aswEmpty,
        aswConnect,
        aswNoResponse,
        aswLine,
    }
}
