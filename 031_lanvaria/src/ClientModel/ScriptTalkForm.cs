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
		public Talk.Form.Routines.DataSave GroupData { get; set; } = new Talk.Form.Routines.DataSave();
	}
}
