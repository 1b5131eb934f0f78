using System;
using System.Collections;
using System.Reflection;

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines
{
	/// <summary>
	/// The kinds of the objects of a talk form: the numbers are the tags of the form designer's
	/// palette (026 Panel: 0 the pointer, 101-113 the elements, 201 the group). The names the call
	/// centre's talk statistics give the kinds it counts (pklf*) are the same values.
	/// </summary>
	public enum EFormObject
	{
		Select = 0,
		Label = 101,
		TextEdit = 102,
		CheckBox = 103,
		RadioGroup = 104,
		Combobox = 105,
		fSpin = 106,
		DateBox = 107,
		CheckGroup = 108,
		_Button = 109,
		FormImage = 110,
		Grid = 111,
		Browser = 112,
		Memo = 113,
		Group = 201,
		/// <summary>The layout parts no palette places: a line of a group, a cell of a line, the form.</summary>
		Line = 301,
		Cell = 302,
		Form = 303,

		pklfCheckBox = CheckBox,
		pklfRadioGroup = RadioGroup,
		pklfComboBox = Combobox,
		pklfSpinBox = fSpin,
		pklfDateBox = DateBox,
		pklfCheckGroup = CheckGroup,
	}

	/// <summary>The editor the object inspector gives a property of a form element.</summary>
	public enum EFieldType
	{
		TextEdit,
		ComboEdit,
		ButtonEdit,
	}

	/// <summary>What a property of a form element holds, which picks the dialog its button opens.</summary>
	public enum EFieldFillType
	{
		None,
		/// <summary>A read-only value shown as it is.</summary>
		Hour,
		/// <summary>An identifier (a name) of a form element / of a web form element.</summary>
		Naming,
		WebNaming,
		BoolCombo,
		Color,
		FormArgument,
		FormColumns,
		FormElements,
		FormImageSource,
		FormSourceBinded,
		FormSourceGroup,
		GroupQuery,
		GroupSave,
	}

	/// <summary>Where a form's image comes from.</summary>
	public enum EImageDataType
	{
		ImageFile,
		Variable,
		Expression,
		SqlQuery,
		FileName = ImageFile,
	}

	/// <summary>Which kind of form a DataSave belongs to.</summary>
	public enum EDataSaveMode
	{
		WindowsForm,
		Webform,
	}

	/// <summary>
	/// The parameters of a property of a form element: its caption, its editor and what it holds
	/// (the object inspector stamps ObjectType and ParentPropertyInfo when it reads them).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class BasePropertyParams : Attribute
	{
		public string m_sCaption;
		public EFieldType m_eFieldType;
		public EFieldFillType m_eFieldFillType;
		public bool m_bCanEdit;
		public bool m_bIsMutiple;
		public EArgumentType m_eArgType = EArgumentType.All;
		public EVarType m_eVarType = EVarType.All;
		/// <summary>The property's key in the conditions (Depend) of the other properties.</summary>
		public string m_sJsonKey = "";
		public int ObjectType;
		public PropertyInfo ParentPropertyInfo;

		public BasePropertyParams(string caption, EFieldType fieldtype, EFieldFillType filltype, bool canedit, bool ismultiple)
		{
			m_sCaption = caption;
			m_eFieldType = fieldtype;
			m_eFieldFillType = filltype;
			m_bCanEdit = canedit;
			m_bIsMutiple = ismultiple;
		}
	}

	/// <summary>A property of a form element the object inspector shows.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class PropertyParams : BasePropertyParams
	{
		public PropertyParams(string caption, EFieldType fieldtype, EFieldFillType filltype, bool canedit, bool ismultiple)
			: base(caption, fieldtype, filltype, canedit, ismultiple)
		{
		}
	}

	/// <summary>The choices of a property edited in a list: values and their captions, in pairs.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class Items : Attribute
	{
		/// <summary>The values (Keys) and their captions (Values), in order.</summary>
		public class CItemCollection
		{
			public ArrayList Keys = new ArrayList();
			public ArrayList Values = new ArrayList();
			public int Count { get { return Keys.Count; } }
		}

		public CItemCollection ItemCollection = new CItemCollection();
		public int ObjectType;
		public PropertyInfo ParentPropertyInfo;

		public Items(params object[] valuesandcaptions)
		{
			for (int i = 0; i + 1 < valuesandcaptions.Length; i += 2)
			{
				ItemCollection.Keys.Add(valuesandcaptions[i]);
				ItemCollection.Values.Add(valuesandcaptions[i + 1]);
			}
		}
	}

	/// <summary>A yes or no value of a form element (a grid column's visibility).</summary>
	[Serializable]
	public class CTrueFalse
	{
		public CTrueFalse()
		{
		}

		public CTrueFalse(bool value)
		{
			Value = value;
		}

		public bool Value { get; set; }

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	/// <summary>
	/// How a form's values are loaded and saved: for a form its group queries (LoadQuery,
	/// SaveQuery); for an element or a group (FormDataSave) whether its value goes to a variable,
	/// its check to another, and a query run with them.
	/// </summary>
	[Serializable]
	public class DataSave
	{
		public string LoadQuery { get; set; } = "";
		public string SaveQuery { get; set; } = "";

		public EDataSaveMode Mode { get; set; } = EDataSaveMode.WindowsForm;
		public bool IsCompositeControl { get; set; }
		public bool SaveToVar { get; set; }
		public bool SaveCheckToVar { get; set; }
		public bool IfChecked_Variables { get; set; }
		public CVariable VarValue { get; set; }
		public CVariable VarCheckValue { get; set; }
		public bool RunQuery { get; set; }
		public bool IfChecked_SQL { get; set; }
		public string SQL { get; set; } = "";

		/// <summary>The group / element (or web form / web element) the data belongs to, for the query page (a copy keeps them).</summary>
		private DataGroup m_DGroup;
		private AbstractDataObject m_DControl;
		private object m_DWebForm;
		private object m_DWebControl;
		public DataGroup DGroup { get { return m_DGroup; } }
		public AbstractDataObject DControl { get { return m_DControl; } }
		public object DWebForm { get { return m_DWebForm; } }
		public object DWebControl { get { return m_DWebControl; } }

		/// <summary>Binds the data to the group and the element it saves (composite: the element has a check box).</summary>
		public void SetOwner(DataGroup group, AbstractDataObject control, bool composite)
		{
			Mode = EDataSaveMode.WindowsForm;
			m_DGroup = group;
			m_DControl = control;
			IsCompositeControl = composite;
		}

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
			return LoadQuery.Contains(token) || SaveQuery.Contains(token) || (SQL ?? "").Contains(token);
		}
	}

	/// <summary>Where a form's image comes from: a file, or an argument (variable, expression, query).</summary>
	[Serializable]
	public class DataImageSource
	{
		public EImageDataType DataType { get; set; } = EImageDataType.ImageFile;
		public string FileName { get; set; } = "";
		public bool IsWebImage { get; set; }
		public CArgument Argument { get; set; } = new CArgument(EArgumentType.ImageFileName);

		public override string ToString()
		{
			return DataType == EImageDataType.ImageFile ? System.IO.Path.GetFileName(FileName ?? "") : Argument.ToString();
		}
	}

	/// <summary>A column of a form's grid: its caption, the field it shows, its width and visibility.</summary>
	[Serializable]
	public class GridColumnItem
	{
		public GridColumnItem()
		{
		}

		public GridColumnItem(CArgument name)
		{
			Name = name;
		}

		public CArgument Name { get; set; } = new CArgument();
		public string Field { get; set; } = "";
		public int Width { get; set; } = 50;
		public CTrueFalse Visible { get; set; } = new CTrueFalse(true);
	}

	/// <summary>A list a property of a form element holds, edited in its own dialog on a copy.</summary>
	[Serializable]
	public class ObjectInspectorCollection : ArrayList
	{
		/// <summary>A copy of the list and of its items.</summary>
		public object GetAnotherExample()
		{
			return ScriptValueCopy.GetAnotherExample(this);
		}

		public override string ToString()
		{
			return Count.ToString();
		}
	}

	/// <summary>The columns of a form's grid (GridColumnItem).</summary>
	[Serializable]
	public class GridColumnsColection : ObjectInspectorCollection
	{
	}

	/// <summary>The values a list element of a form offers (CArgument), in order.</summary>
	[Serializable]
	public class FormComboBoxColection : ObjectInspectorCollection
	{
	}
}
