/*
 * Comparison operators, ordered from ctLower = 0 through ctHigher = 4, then ctNotEqual = 5.
 */
namespace lanvaria.Objects
{
    public enum ECompareType
    {
        ctLower,
        ctLowerEqual,
        ctEqual,
        ctHigherEqual,
        ctHigher,
        ctNotEqual,
    }
}
