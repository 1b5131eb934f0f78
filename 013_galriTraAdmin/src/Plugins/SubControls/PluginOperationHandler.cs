/*
 * Callback signature that takes one CPluginInfo, named pi, and returns no value.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Plugins.SubControls
{
    public delegate void PluginOperationHandler(CPluginInfo pi);
}
