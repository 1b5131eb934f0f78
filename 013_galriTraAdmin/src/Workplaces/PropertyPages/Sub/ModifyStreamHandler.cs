/*
 * Callback signature that receives a CSipChannelStream and an isnew flag and returns no value.
 */
namespace galriTra.Admin.Workplaces.PropertyPages.Sub
{
    public delegate void ModifyStreamHandler(CSipChannelStream stream, bool isnew);
}
