// Stand-in for the COM class registration of Word and Excel (HKCR\CLSID\{...}\ProgID on Windows):
// the classes in this assembly carry the CLSID as [Guid] and their [ProgId]. Not Office. The ole32
// stand-in (stubs/native/ole32.c) calls CreateInstance for CoCreateInstance.
using System;
using System.Runtime.InteropServices;

namespace Office
{
    public static class ClassRegistry
    {
        /// <summary>Creates the registered class for the CLSID; returns its IUnknown, or zero when no class is registered.</summary>
        public static IntPtr CreateInstance(string clsid)
        {
            Guid id = new Guid(clsid);
            foreach (Type type in typeof(ClassRegistry).Assembly.GetExportedTypes())
            {
                if (type.GUID == id && type.IsDefined(typeof(ProgIdAttribute), false))
                    return Marshal.GetIUnknownForObject(Activator.CreateInstance(type));
            }
            return IntPtr.Zero;
        }
    }
}
