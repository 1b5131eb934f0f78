using System;

namespace lanvaria.Objects
{
	/// <summary>A key with its shown value (a form of a plugin module: its key and name).</summary>
	[Serializable]
	public class CTypeKeyValue
	{
		/// <summary>What a key is (a plugin's form is keyed by its Guid).</summary>
		public enum ETypeCode
		{
			String,
			Guid,
		}

		public CTypeKeyValue()
		{
		}

		public CTypeKeyValue(ETypeCode type, object key, string value) : this(Convert.ToString(key), value)
		{
			Type = type;
		}

		public CTypeKeyValue(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; set; } = "";
		public string Value { get; set; } = "";
		public ETypeCode Type { get; set; }

		public override string ToString()
		{
			return Value;
		}
	}
}
