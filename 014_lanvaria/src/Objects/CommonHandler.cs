/*
 * Delegate that passes an untyped object array; its callers decide what the array holds.
 */
namespace lanvaria.Objects
{
    public delegate void CommonHandler(object[] param);
}
