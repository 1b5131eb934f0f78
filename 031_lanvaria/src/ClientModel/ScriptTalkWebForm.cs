using System;
using System.Collections;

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

	/// <summary>
	/// The data of an element of a web form (what the designers' object inspector edits): its kind,
	/// by the web designers' numbers.
	/// </summary>
	[Serializable]
	public abstract class AbstractDataWebObject : lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject
	{
		public int m_Type;
	}

	/// <summary>A web form: its elements' identifiers and how it saves them.</summary>
	[Serializable]
	public class DataWebForm
	{
		public ArrayList Identificators { get; set; } = new ArrayList();
		public Talk.Form.Routines.DataSave GroupData { get; set; } = new Talk.Form.Routines.DataSave();
	}
}
