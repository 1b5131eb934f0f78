/*
 * Callback signature that carries one Guid, named id, and returns no value.
 */
using System;

namespace galriTra.Admin.Plugins.SubControls
{
    public delegate void DeletePluginHandler(Guid id);
}
