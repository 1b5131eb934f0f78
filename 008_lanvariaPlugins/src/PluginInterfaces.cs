/*
 * Declares the two contracts of the plugin system. IPlugin_081022 is what a plugin type exposes;
 * most of its members take and return XML text, and its suffix matches
 * PluginWrapper.CurrentVersion (81022). IRemotePluginLoader is the set of operations a host runs
 * on a loader on the far side of a domain or process boundary; TcpPluginLoader implements it over
 * TCP.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using lanvaria.Classes;

namespace lanvaria.Plugins
{
    public interface IPlugin_081022
    {
        /// <summary>
        /// Lets the plugin send XML to the host and get a string answer back.
        /// </summary>
        event PluginQueryInvoker OnQuery;

        string DoQuery(string xml);

        Guid GetId();
        int GetInterfaceVersion(int lastknownversion);
        string GetModuleVersion();
        string GetModuleName();

        string GetDBUpdate();

        string GetForms();
        string GetInputParams(string xml);
        string GetOutputParams(string xml);
        string ShowDesign(string xml);
        string PrepareShow(string xml);
        string GetCurrentFillInfo(string xml);
        string StopShow(string xml);
        string GetControlResult(string xml);
        Control CreateControl(string xml);
    }

    public interface IRemotePluginLoader
    {
        event PluginQueryInvoker OnQuery;

        void SetAssemblyPath(string asmpath);
        void SetDomainFlag();

        void HandleExceptions(bool onlyresolve);
        void Unhandle();

        string GetDescription();
        bool LoadAssembly(string assemblyname);
        object InvokeMethod(string methodname, object[] parameters);
        void Ping();
        bool CheckAssembly();
        /// <summary>
        /// map is both sent and returned, carrying check details back to the caller.
        /// </summary>
        int CheckAssemblyState(ref string map);

        /// <summary>
        /// The returned handle is the key that CloseFormWithControl, SetInnerFormBounds and
        /// CheckWindowHandleRegistered take.
        /// </summary>
        IntPtr ShowFormWithControl(string xmlparam);
        void CloseFormWithControl(IntPtr handle);
        void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h);
        bool CheckWindowHandleRegistered(IntPtr handle);
        void CloseAllForms();
        Control CreateControl(string xmlparam);
    }
}
