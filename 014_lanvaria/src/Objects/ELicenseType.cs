/*
 * License sources: None = 0, then HW, Free, File and ComVirtual.
 */
namespace lanvaria.Objects
{
    public enum ELicenseType
    {
        None,
        HW,
        Free,
        File,
        ComVirtual,
    }
}
