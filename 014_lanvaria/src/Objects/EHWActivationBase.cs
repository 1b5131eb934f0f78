/*
 * Hardware sources numbered 1 to 6, with dongle set apart at 11.
 */
namespace lanvaria.Objects
{
    public enum EHWActivationBase
    {
        hdd = 1,
        proc = 2,
        mb = 3,
        bios = 4,
        mac = 5,
        os = 6,
        dongle = 11, // 0x0000000B
    }
}
