/*
 * Object types with explicit values and wptypeNone as 0; each nonzero value equals the like-named
 * EObjectWPPanelType member, for example 300 for computers.
 */
namespace galriTra.Admin.Workplaces
{
    public enum EObjectWPType
    {
        wptypeNone = 0,
        wptypeRegion = 50,
        wptypeRoom = 60,
        wptypeServer = 100,
        wptypeSipGate = 200,
        wptypeComputer = 300,
        wptypeAnalogPhone = 400,
        wptypeUSBPhone = 500,
        wptypeIpPhone = 600,
        wptypeVirtualPhone = 700
    }
}
