using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>A parameter of a WebCRM form or method: its key, name, description, type ("string", "int", "list"…) and, for a list, its variants.</summary>
	[Serializable]
	public class CWebCrmParamInfo
	{
		public string Key { get; set; } = "";
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public string Type { get; set; } = "string";
		public KeyValuePair<object, object>[] Variants { get; set; } = new KeyValuePair<object, object>[0];
	}

	/// <summary>A form or a method of the WebCRM the server is joined to, with the parameters it takes and gives.</summary>
	public interface IWebCrmItemInfo
	{
		string Key { get; }
		string Name { get; }
		string Description { get; }
		List<CWebCrmParamInfo> InputParams { get; }
		List<CWebCrmParamInfo> OutputParams { get; }
	}

	[Serializable]
	public class CWebCrmItemInfo : IWebCrmItemInfo
	{
		public string Key { get; set; } = "";
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public List<CWebCrmParamInfo> InputParams { get; set; } = new List<CWebCrmParamInfo>();
		public List<CWebCrmParamInfo> OutputParams { get; set; } = new List<CWebCrmParamInfo>();
	}

	/// <summary>WebCRM items by their keys.</summary>
	[Serializable]
	public class CWebCrmItemInfoCollection : List<CWebCrmItemInfo>
	{
		public IWebCrmItemInfo GetByKey(string key)
		{
			foreach (CWebCrmItemInfo i in this)
				if (i.Key == key) return i;
			return null;
		}
	}

	/// <summary>The forms of the WebCRM.</summary>
	[Serializable]
	public class CWebCrmFormInfoCollection : CWebCrmItemInfoCollection
	{
	}

	/// <summary>The methods of the WebCRM.</summary>
	[Serializable]
	public class CWebCrmMethodInfoCollection : CWebCrmItemInfoCollection
	{
	}
}
