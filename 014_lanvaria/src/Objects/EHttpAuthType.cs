/*
 * None = 0 means unset, which is different from NoAuth = 1.
 */
namespace lanvaria.Objects
{
    public enum EHttpAuthType
    {
        None,
        NoAuth,
        ParamPass,
        Basic,
        Digest,
    }
}
