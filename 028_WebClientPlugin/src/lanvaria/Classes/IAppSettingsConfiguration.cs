/*
 * Read access to string settings by key, with an optional default, plus a debug setter.
 */
namespace lanvaria.Classes
{
    public interface IAppSettingsConfiguration
    {
        string this[string key] { get; }
        string Get(string key);
        string Get(string key, string defaultvalue);

        void SetDebug(bool val, int x);
    }
}
