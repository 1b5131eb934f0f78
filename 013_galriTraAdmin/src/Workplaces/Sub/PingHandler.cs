/*
 * Callback signature given one address string that returns a bool to its caller.
 */
namespace galriTra.Admin.Workplaces.Sub
{
    public delegate bool PingHandler(string address);
}
