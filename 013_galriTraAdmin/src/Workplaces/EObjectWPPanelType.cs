/*
 * Panel types with explicit values: ptRegion to ptVirtualPhone equal the like-named EObjectWPType
 * values, and ptGeneralLine to ptLogicLine equal ERelationType's 5 to 10.
 */
namespace galriTra.Admin.Workplaces
{
    public enum EObjectWPPanelType
    {
        pt_Select = 1,
        ptGeneralLine = 5,
        ptVirtualLine = 6,
        ptTCPLine = 7,
        ptFXSLine = 8,
        ptUSBLine = 9,
        ptLogicLine = 10,
        ptRegion = 50,
        ptRoom = 60,
        ptServer = 100,
        ptSipGate = 200,
        ptComputer = 300,
        ptAnalogPhone = 400,
        ptUSBPhone = 500,
        ptIpPhone = 600,
        ptVirtualPhone = 700
    }
}
