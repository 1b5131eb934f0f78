/*
 * Settings read by string key, optionally with a fallback default, plus a debug setter.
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
