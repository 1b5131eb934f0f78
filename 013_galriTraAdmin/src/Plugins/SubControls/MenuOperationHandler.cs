/*
 * Callback signature that takes one CPluginMenuModuleInfo and returns no value.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Plugins.SubControls
{
    public delegate void MenuOperationHandler(CPluginMenuModuleInfo info);
}
