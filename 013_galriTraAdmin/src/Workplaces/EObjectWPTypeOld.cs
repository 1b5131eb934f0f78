/*
 * A second numbering of the object types: wptypeRegion to wptypeUSBPhone run 1 to 6, then
 * wptypeIpPhone is 11 and wptypeSipGate 12.
 */
namespace galriTra.Admin.Workplaces
{
    public enum EObjectWPTypeOld
    {
        wptypeRegion = 1,
        wptypeRoom,
        wptypeServer,
        wptypeComputer,
        wptypeAnalogPhone,
        wptypeUSBPhone,
        wptypeIpPhone = 11,
        wptypeSipGate
    }
}
