namespace galriTra.Controls
{
    /// <summary>
    /// Values index the per-group color arrays in ClientColors, so order and count must match those
    /// arrays.
    /// </summary>
    public enum EColorGroup
    {
        cgOffice,
        cgCallcenter,
        cgManagement,
        cgAdmin,
        cgCommon
    }


}
