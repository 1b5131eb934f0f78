/*
 * Callback signature that receives an untyped object array, named pingInfo, and returns no value.
 */
namespace galriTra.Admin.Workplaces.Sub
{
    public delegate void PingResultHandler(object[] pingInfo);
}
