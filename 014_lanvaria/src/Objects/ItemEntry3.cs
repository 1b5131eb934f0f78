/*
 * Holds an id, a key and a value, and writes them as a JSON object keyed "i", "k" and "v" by
 * handing a Hashtable to ParserJSON.GetString.
 */
using System;
using System.Collections;

namespace lanvaria.Objects
{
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
			Hashtable hash = new Hashtable();
			hash["i"] = Id;
			hash["k"] = Key;
			hash["v"] = Val;
			return ParserJSON.GetString(hash, level, useindents, useuhex);
		}

		#endregion

	}
}
