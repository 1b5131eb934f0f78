/*
 * Serves settings straight from the application's configuration file through
 * ConfigurationManager.AppSettings. A debug switch routes lookups through GetDebug, which here
 * reads the same source.
 */
namespace ActivationLib.Classes 
{
    internal class AppConfigurationFile : IAppSettingsConfiguration
    {
        #region IAppSettingsConfiguration Members

        public string this[string key]
        {
            get 
            { 
                return this.Get(key); 
            }
        }

        public string Get(string key)
        {
            if (debug) { return GetDebug(key); }
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        public string Get(string key, string defaultvalue)
        {
            // The default replaces only a null, meaning a missing key; an empty stored value is
            // returned as is.
            string r = Get(key); if (r == null) { r = defaultvalue; }
            return r;
        }

        #endregion

        private bool debug = false;
        private int xval = 0;

        public void SetDebug(bool val, int x) { debug = val; xval = x; }

        private string GetDebug(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }
    }
}
