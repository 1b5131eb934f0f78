/*
 * Two small serializable holders pair a key with a value, the second also with an id. Each renders
 * itself as JSON by copying its fields into a Hashtable under the short keys "k", "v" and "i". It
 * then passes that table to ParserJSON.GetString along with the caller's nesting level and
 * formatting flags.
 */
#region usings

using System;
using System.Collections;
using System.Text;

#endregion

namespace Lanvaria.WebServerLibrary.Objects
{
    [Serializable]
    public class ItemEntry2 : IJSON
    {
        public object Key;
        public object Val;
        public ItemEntry2(object key, object val)
        {
            Key = key;
            Val = val;
        }

        #region IJSON Members

        public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
        {
            // The identchar argument is not passed to ParserJSON.GetString; only level, useindents
            // and useuhex reach it, in that order.
            Hashtable ht = new Hashtable();
            ht["k"] = Key;
            ht["v"] = Val;

            return ParserJSON.GetString(ht, level, useindents, useuhex);
        }

        #endregion

    }

    [Serializable]
    public class ItemEntry3 : IJSON
    {
        public object Id;
        public object Key;
        public object Val;
        public ItemEntry3(object id, object key, object val)
        {
            Id = id;
            Key = key;
            Val = val;
        }

        #region IJSON Members
        public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
        {
            // Same scheme as ItemEntry2 plus an "i" entry for Id; a null field still gets its key
            // in the table.
            Hashtable ht = new Hashtable();
            ht["i"] = Id;
            ht["k"] = Key;
            ht["v"] = Val;

            return ParserJSON.GetString(ht, level, useindents, useuhex);
        }

        #endregion
    }
}
