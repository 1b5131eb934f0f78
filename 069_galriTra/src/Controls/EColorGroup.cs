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
        cgCommon,

        // Names the callers also use, each the group whose main colour it names or means.
        Green = cgOffice,
        Yellow = cgCallcenter,
        Red = cgManagement,
        Gray = cgAdmin,
        Grey = cgAdmin,
        Admin = cgAdmin,
        Administrator = cgAdmin,
        Blue = cgCommon,
        Default = cgCommon,
        Common = cgCommon,
        Standard = cgCommon,
        Standart = cgCommon,
        Main = cgCommon
    }


}
