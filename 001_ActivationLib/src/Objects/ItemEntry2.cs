/*
 * Pairs and triples of arbitrary objects that serialize to JSON under the short member names "k",
 * "v" and "i". They do this by loading a Hashtable and handing it to ParserJSON.GetString with the
 * caller's level and formatting flags.
 */
using System;
using System.Collections;

namespace ActivationLib.Objects {
    [Serializable]
    class ItemEntry2 : IJSON {
        public object Key;
        public object Val;

        public ItemEntry2(object key, object val) {
            Key = key;
            Val = val;
        }

        public String ToJSON(bool useindents, bool useuhex, char identchar, int level) {
            Hashtable data = new Hashtable();
            data["k"] = Key;
            data["v"] = Val;
            return ParserJSON.GetString(data, level, useindents, useuhex);
        }
    }

    [Serializable]
    class ItemEntry3 : IJSON {
        public object Id;
        public object Key;
        public object Val;

        public ItemEntry3(object id, object key, object val) {
            Id = id;
            Key = key;
            Val = val;
        }

        public String ToJSON(bool useindents, bool useuhex, char identchar, int level) {
            Hashtable data = new Hashtable();
            // Same shape as ItemEntry2, with an extra "i" entry holding the id.
            data["i"] = Id;
            data["k"] = Key;
            data["v"] = Val;
            return ParserJSON.GetString(data, level, useindents, useuhex);
        }
    }
}
