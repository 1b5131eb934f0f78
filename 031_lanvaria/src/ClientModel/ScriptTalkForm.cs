using System;
using System.Collections;

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines
{
	/// <summary>The kind of an element of a talk form, by which its identifiers are named.</summary>
	public enum EIdentificatorType
	{
		label,
		check,
		radio,
		select,
		selectableradio,
		textedit,
		textfield,
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form
{
	using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

	/// <summary>The identifiers (names) of an element of a talk form, by which queries and variables name its values.</summary>
	[Serializable]
	public class CIdentificator : lanvaria.Service.ScriptLogicSpace.Talk.Common.IFormIdentificator
	{
		public EIdentificatorType Type { get; set; }
		public string Name { get; set; } = "";
		public string NameValue { get; set; } = "";
		public string NameCheck { get; set; } = "";
		public string NameIndex { get; set; } = "";
		public string NameValue1 { get; set; } = "";
		public string NameValue2 { get; set; } = "";
		public string NameValueMin { get; set; } = "";
		public string NameValueMax { get; set; } = "";
	}

	/// <summary>A group of elements of a talk form.</summary>
	[Serializable]
	public class DataGroup
	{
		public string Name { get; set; } = "";
		public string Caption { get; set; } = "";
		/// <summary>The group's elements' identifiers (CIdentificator).</summary>
		public ArrayList Identificators { get; set; } = new ArrayList();
	}

	/// <summary>How a talk form's group loads and saves its values (its queries).</summary>
	[Serializable]
	public class DataSave
	{
		public string LoadQuery { get; set; } = "";
		public string SaveQuery { get; set; } = "";

		/// <summary>Whether a name is used by the queries.</summary>
		public bool CheckIndicator(string name)
		{
			return CheckIndicator(null, null, name);
		}

		/// <summary>Whether a name is used by the queries of group dg (the group being current).</summary>
		public bool CheckIndicator(DataGroup current, DataGroup dg, string name)
		{
			if (string.IsNullOrEmpty(name)) return false;
			string token = "[" + name + "]";
			return LoadQuery.Contains(token) || SaveQuery.Contains(token);
		}
	}

	/// <summary>A talk form: its groups of elements and how it saves them.</summary>
	[Serializable]
	public class DataForm
	{
		public ArrayList ItemCollection { get; set; } = new ArrayList();
		public DataSave GroupData { get; set; } = new DataSave();
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines
{
	/// <summary>The kind of an element of a web form, by which its identifiers are named.</summary>
	public enum EIdentificatorType
	{
		label,
		check,
		radio,
		select,
		selectableradio,
		textedit,
		textfield,
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.WebForm
{
	/// <summary>The identifiers of an element of a web form.</summary>
	[Serializable]
	public class CWebIdentificator
	{
		public Routines.EIdentificatorType Type { get; set; }
		public string Name { get; set; } = "";
		public string NameValue { get; set; } = "";
		public string NameCheck { get; set; } = "";
		public string NameHref { get; set; } = "";
		public string NameChecked { get; set; } = "";
	}

	/// <summary>A web form: its elements' identifiers and how it saves them.</summary>
	[Serializable]
	public class DataWebForm
	{
		public ArrayList Identificators { get; set; } = new ArrayList();
		public Talk.Form.DataSave GroupData { get; set; } = new Talk.Form.DataSave();
	}
}
