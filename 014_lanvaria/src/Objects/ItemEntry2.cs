/*
 * Holds one key/value pair and writes it as a JSON object, keyed "k" and "v", by handing a
 * Hashtable to ParserJSON.GetString.
 */
using System;
using System.Collections;

namespace lanvaria.Objects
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
			Hashtable hash = new Hashtable();
			hash["k"] = Key;
			hash["v"] = Val;
			// The nesting level and both format flags pass straight through to ParserJSON.
			return ParserJSON.GetString(hash, level, useindents, useuhex);
		}

		#endregion

	}
}
