/*
 * Talk partner kinds; ttNone is 0 and stands for the unset case.
 */
namespace lanvaria.Objects
{
    public enum ETalkingTo
    {
        ttNone,
        ttExtLine,
        ttIntLine,
        ttIVR,
        ttConf,
        ttQueue,
        ttFlashing,
    }
}
