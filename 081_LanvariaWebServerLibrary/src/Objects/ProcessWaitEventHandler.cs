/*
 * Delegate type for handlers that take one CProcessWaitInfo and return nothing.
 */
using Lanvaria.WebServerLibrary.Tcp;

namespace Lanvaria.WebServerLibrary.Objects
{
    public delegate void ProcessWaitEventHandler(CProcessWaitInfo info);
}
