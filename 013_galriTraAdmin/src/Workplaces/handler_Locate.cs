/*
 * Callback signature that takes one CObjectWP and returns no value.
 */
namespace galriTra.Admin.Workplaces
{
    public delegate void handler_Locate(CObjectWP obj);
}
