/*
 * Redirect status: Disabled 0, Enabled 1, Active 2.
 */
namespace lanvaria.Objects
{
    public enum ERedirectState
    {
        Disabled,
        Enabled,
        Active,
    }
}
