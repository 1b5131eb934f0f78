/*
 * Values 0 to 6 follow the order of System.IO.DriveType, so int casts between the two line up.
 */
namespace lanvaria.Objects
{
    public enum EDriveType
    {
        Unknown,
        NoRootDir,
        Removable,
        Fixed,
        Remote,
        CDROM,
        RAMDisk,
    }
}
