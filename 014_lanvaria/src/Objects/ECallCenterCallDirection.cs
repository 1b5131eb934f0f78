/*
 * cdAll is -1, which sits below the three concrete directions 0 to 2.
 */
namespace lanvaria.Objects
{
    public enum ECallCenterCallDirection
    {
        cdAll = -1, // 0xFFFFFFFF
        cdOutput = 0,
        cdInput = 1,
        cdTask = 2,
    }
}
