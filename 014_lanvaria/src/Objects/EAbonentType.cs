/*
 * Classifies a party as inner (0) or outer (1).
 */
namespace lanvaria.Objects
{
    public enum EAbonentType
    {
        atInner,
        atOuter,
    }
}
