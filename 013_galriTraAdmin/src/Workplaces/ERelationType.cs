/*
 * Relation types that count up from 5, so rtypeGeneral is 5 and rtypeLogic 10.
 */
namespace galriTra.Admin.Workplaces
{
    public enum ERelationType
    {
        rtypeGeneral = 5,
        rtypeVirtual,
        rtypeTCP,
        rtypeFXS,
        rtypeUSB,
        rtypeLogic
    }
}
