/*
 * Redirect targets: external number, user, department, client and client group.
 */
namespace lanvaria.Objects
{
    public enum ERedirectAbonentType
    {
        ExtNumber,
        User,
        UserDepartment,
        Client,
        ClientGroup,
    }
}
