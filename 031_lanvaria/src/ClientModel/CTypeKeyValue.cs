using System;

namespace lanvaria.Objects
{
	/// <summary>A key with its shown value (a form of a plugin module: its key and name).</summary>
	[Serializable]
	public class CTypeKeyValue
	{
		public CTypeKeyValue()
		{
		}

		public CTypeKeyValue(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; set; } = "";
		public string Value { get; set; } = "";

		public override string ToString()
		{
			return Value;
		}
	}
}
