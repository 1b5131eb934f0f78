/*
 * Start and stop, then own and opposite variants of the info set and get requests, numbered 0 to
 * 7.
 */
namespace lanvaria.Objects
{
    public enum EContentEventType
    {
        cetStart,
        cetStop,
        cetCustomInfoOppositeSet,
        cetCustomInfoSet,
        cetCustomInfoOppositeGet,
        cetCustomInfoGet,
        cetFullInfoOppositeGet,
        cetFullInfoGet,
    }
}
