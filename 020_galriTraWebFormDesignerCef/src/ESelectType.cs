/*
 * Selection kinds: single, multiple, or the Null value.
 */
namespace galriTra.WebFormDesignerCef
{
    public enum ESelectType
    {
        Null,
        Single,
        Multiple
    }
}
