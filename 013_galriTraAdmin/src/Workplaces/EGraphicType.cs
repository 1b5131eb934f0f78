/*
 * Three graphic types numbered from 1, so gt3x is 2 and gtUserDefine is 3.
 */
namespace galriTra.Admin.Workplaces
{
    public enum EGraphicType
    {
        gtStraight = 1,
        gt3x,
        gtUserDefine
    }
}
