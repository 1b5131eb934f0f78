/*
 * Reads the appSettings section of a given XML file into a hashtable once, at construction, and
 * answers lookups from it. Values can later be merged in from another hashtable. A debug mode,
 * switched on by SetDebug, replaces a few known keys with values built from the number passed
 * there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Configuration;

namespace ActivationLib.Classes
{
    internal class AppConfigurationXml : IAppSettingsConfiguration
    {
        private Hashtable appsettings;

        public AppConfigurationXml(string path)
        {
            appsettings = new Hashtable();
            LoadFrom(path);
        }

        private void LoadFrom(string path)
        {
            appsettings.Clear();
            // A missing file fails construction rather than giving an empty set of settings.
            if (!System.IO.File.Exists(path)) { throw new System.IO.FileNotFoundException("Configuration file absent", path); }
            XmlTextReader reader = new XmlTextReader(path);
            // With no resolver, external DTDs and entities are not fetched; skipping whitespace
            // lets the loops below see only meaningful nodes.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;
            
            while (!reader.EOF)
            {
                reader.Read();

                while (!reader.EOF && reader.NodeType != XmlNodeType.Element) { reader.Read(); }

                if (reader.Name == "appSettings")
                {
                    reader.Read();
                    while (!reader.EOF)
                    {
                        while (!reader.EOF && reader.NodeType != XmlNodeType.Element) { reader.Read(); }

                        // Inside the section, add keeps the first value for a key, remove drops a
                        // key, and clear empties everything read so far. For example, add A=1 then
                        // add A=2 gives A=1, while add A=1, remove A, add A=3 gives A=3. The first
                        // other element ends the section.
                        if (reader.Name == "add") { string key = reader.GetAttribute("key"); string value = reader.GetAttribute("value"); if (!appsettings.Contains(key)) { appsettings.Add(key, value); } }
                        else if (reader.Name == "remove") { string key = reader.GetAttribute("key"); if (appsettings.Contains(key)) { appsettings.Remove(key); } }
                        else if (reader.Name == "clear") { appsettings.Clear(); }
                        else { break; }

                        reader.Read();
                    }
                }
            }

            reader.Close();
        }

        internal void UpdateValues(Hashtable hash)
        {
            lock (hash.SyncRoot)
            {
                IDictionaryEnumerator enwr = hash.GetEnumerator();

                // Unlike add in the file, the indexer overwrites existing keys. Values are stored
                // as objects, so a non-string value later reads as null through Get.
                while (enwr.MoveNext()) { appsettings[enwr.Key] = enwr.Value; }
            }
        }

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
            return appsettings[key] as string;
        }

        public string Get(string key, string defaultvalue)
        {
            // A missing key or an add without a value attribute both read as null here, so either
            // yields the default.
            string r = Get(key); if (r == null) { r = defaultvalue; }
            return r;
        }

        #endregion

        private bool debug = false;
        private int xval = 0;

        public void SetDebug(bool val, int x) { debug = val; xval = x; }

        private string GetDebug(string key)
        {
            string value = appsettings[key] as string;
            if (value == null) { value = string.Empty; }
            switch (key)
            {
                // With x = 7 the results are Terminal0007, ManualHost0007, port 20007 and voice
                // port 30007. WORK_ROOTDIR receives x as a string, giving C:\TestClient\7. Any
                // other key falls through to the loaded value.
                case "TerminalAddress": return string.Format("Terminal{0:0000}", xval);
                case "ManualHostAddress": return string.Format("ManualHost{0:0000}", xval);
                case "NETCLIENT_LOCAL_PORT": return string.Format("{0}", 20000 + xval);
                case "NETCLIENT_VOICE_PORT": return string.Format("{0}", 30000 + xval);
                case "WORK_ROOTDIR": return string.Format(@"{0}\{1:00}", @"C:\TestClient", xval.ToString());
                case "WORK_ROOTDIR_TYPE": return "2";
                default: return appsettings[key] as string;
            }
        }
    }
}
