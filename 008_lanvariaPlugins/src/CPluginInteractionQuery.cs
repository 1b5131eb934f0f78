using System;
using System.Windows.Forms;

namespace lanvaria.Plugins
{
    /// <summary>
    /// Serializable so instances can be copied across process or domain boundaries; every field
    /// must stay serializable.
    /// </summary>
    [Serializable()]
    public class CPluginInteractionQuery
    {
        public Guid IdWP = Guid.Empty;
        /// <summary>
        /// Owner of plugin
        /// </summary>
        public Guid IdUser = Guid.Empty;
        public Guid IdPlugin = Guid.Empty;
        /// <summary>
        /// Your own IdPlugin
        /// </summary>
        public Guid SelfPlugin = Guid.Empty;
        /// <summary>
        /// Guid for both recieved and sended queries
        /// </summary>
        public Guid SenderUser = Guid.Empty;
        public string Host = "";
        public string Data = "";

        /// <summary>
        /// Timeout and WaitObjectHandle only matter when this is true; zero is the default.
        /// </summary>
        public bool WaitForReceiveReport = false;
        public int Timeout = 0;
        public int WaitObjectHandle = 0;
    }
}
