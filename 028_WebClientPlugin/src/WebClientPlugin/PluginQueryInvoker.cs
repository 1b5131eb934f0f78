/*
 * Callback that takes an XML string and returns a string result.
 */
namespace WebClientPlugin
{
    public delegate string PluginQueryInvoker(string xml);
}
