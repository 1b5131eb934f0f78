using System;
using System.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using EIdentificatorType = lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EIdentificatorType;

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

namespace lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines
{
	/// <summary>An option of a web form's drop-down list: its value (Id) and its text (Name).</summary>
	[Serializable]
	public class FormComboBoxItem
	{
		public CArgument Id { get; set; } = new CArgument(EArgumentType.Const);
		public CArgument Name { get; set; } = new CArgument(EArgumentType.Const);

		public override string ToString()
		{
			return Name == null ? "" : Name.ToString();
		}
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.WebForm
{
	/// <summary>The identifiers of an element of a web form: Name is the element's id in the page.</summary>
	[Serializable]
	public class CWebIdentificator : lanvaria.Service.ScriptLogicSpace.Talk.Common.IFormIdentificator
	{
		public Routines.EIdentificatorType Type { get; set; }
		public string Name { get; set; } = "";
		public string NameValue { get; set; } = "";
		public string NameCheck { get; set; } = "";
		public string NameHref { get; set; } = "";
		public string NameChecked { get; set; } = "";

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// What the web designer and the runner share with the web form they show (the designer, or
	/// the runner of the preview and of the operator's card).
	/// </summary>
	public interface IClientExecuter
	{
	}

	/// <summary>
	/// The data of an element of a web form (what the designers' object inspector edits): its kind,
	/// by the web designers' numbers, and its identity.
	/// </summary>
	[Serializable]
	public abstract class AbstractDataWebObject : lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject
	{
		public EWebFormObject m_Type;

		public Guid Id { get; set; } = Guid.NewGuid();
	}

	/// <summary>
	/// The data of an element of the page bound to the script: the element's identifier (its id in
	/// the page) and its value (a constant, or the script's variable, expression… shown in it).
	/// </summary>
	[Serializable]
	public abstract class AbstractDataWebObject_HtmlElement : AbstractDataWebObject
	{
		protected AbstractDataWebObject_HtmlElement(EWebFormObject type, EIdentificatorType idType)
		{
			m_Type = type;
			ElementId.Type = idType;
		}

		public CWebIdentificator ElementId { get; set; } = new CWebIdentificator();

		/// <summary>Dropped from its form (an element deleted from the page): it holds nothing to release.</summary>
		public virtual void Dispose()
		{
		}

		[PropertyParams("#Значение", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Value { get; set; } = Const("");

		/// <summary>The data the designer gives an element of the kind it told by its tag; null for one it binds nothing to.</summary>
		public static AbstractDataWebObject_HtmlElement DataFactory(EWebFormObject type)
		{
			switch (type)
			{
				case EWebFormObject.wfo_Text: return new DataHtmlLabel();
				case EWebFormObject.wfo_InputText: return new DataHtmlInput();
				case EWebFormObject.wfo_Link: return new DataHtmlHref();
				case EWebFormObject.wfo_CheckBox:
				case EWebFormObject.wfo_RadioButton: return new DataHtmlSelectBox(type);
				case EWebFormObject.wfo_Dropdown: return new DataHtmlComboBox();
				case EWebFormObject.wfo_Image: return new DataHtmlImage();
				default: return null;
			}
		}

		protected static CArgument Const(object value)
		{
			CArgument a = new CArgument(EArgumentType.Const);
			a.Value = value;
			return a;
		}
	}

	/// <summary>A text of the page (a heading, paragraph, span, label): Value is its text.</summary>
	[Serializable]
	public class DataHtmlLabel : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlLabel() : base(EWebFormObject.wfo_Text, EIdentificatorType.label) { }
	}

	/// <summary>A text field (input or textarea): its value and whether it is enabled (1) or not (0).</summary>
	[Serializable]
	public class DataHtmlInput : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlInput() : base(EWebFormObject.wfo_InputText, EIdentificatorType.textedit) { }

		[PropertyParams("#Доступно", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Enabled { get; set; } = Const(1);
	}

	/// <summary>A link: its text (Value), its title and its address.</summary>
	[Serializable]
	public class DataHtmlHref : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlHref() : base(EWebFormObject.wfo_Link, EIdentificatorType.selectableradio) { }

		[PropertyParams("#Подсказка", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument TitleText { get; set; } = Const("");

		[PropertyParams("#Адрес", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument HrefValue { get; set; } = Const("");
	}

	/// <summary>A check box or radio button: its value, whether it is checked and enabled.</summary>
	[Serializable]
	public class DataHtmlSelectBox : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlSelectBox() : this(EWebFormObject.wfo_CheckBox) { }
		public DataHtmlSelectBox(EWebFormObject type) : base(type, type == EWebFormObject.wfo_RadioButton ? EIdentificatorType.radio : EIdentificatorType.check) { }

		[PropertyParams("#Отмечен", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Checked { get; set; } = Const(0);

		[PropertyParams("#Доступно", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Enabled { get; set; } = Const(1);
	}

	/// <summary>A drop-down list: its options (FormComboBoxItem), the value chosen, whether it is enabled.</summary>
	[Serializable]
	public class DataHtmlComboBox : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlComboBox() : base(EWebFormObject.wfo_Dropdown, EIdentificatorType.select) { }

		[PropertyParams("#Элементы", EFieldType.ButtonEdit, EFieldFillType.FormElements, true, false)]
		public FormComboBoxColection Values { get; set; } = new FormComboBoxColection();

		[PropertyParams("#Доступно", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Enabled { get; set; } = Const(1);
	}

	/// <summary>A picture of a page kept with the script: where it comes from.</summary>
	[Serializable]
	public class DataHtmlImage : AbstractDataWebObject_HtmlElement
	{
		public DataHtmlImage() : base(EWebFormObject.wfo_Image, EIdentificatorType.label) { }

		[PropertyParams("#Источник", EFieldType.ButtonEdit, EFieldFillType.FormImageSource, true, false)]
		public DataImageSource ImageSource { get; set; } = new DataImageSource();
	}

	/// <summary>
	/// A web form: the data of its page's elements by their identifiers (ItemCollection; Elements
	/// is the same list as the script file keeps it), their identifiers, and how it saves them.
	/// </summary>
	[Serializable]
	public class DataWebForm : AbstractDataWebObject
	{
		private readonly Hashtable m_Items = new Hashtable();

		public DataWebForm()
		{
			m_Type = EWebFormObject.wfo_WebPage;
		}

		/// <summary>The designer or runner that shows the form now (not kept).</summary>
		[NonSerialized]
		public IClientExecuter ClientExecuter;

		public Hashtable ItemCollection { get { return m_Items; } }

		/// <summary>A copy of the form and of its elements (what a designer edits until it is saved).</summary>
		public object Clone()
		{
			return ScriptValueCopy.GetAnotherExample(this);
		}

		public ArrayList Elements
		{
			get { return new ArrayList(m_Items.Values); }
			set
			{
				m_Items.Clear();
				if (value == null) return;
				foreach (AbstractDataWebObject_HtmlElement e in value) m_Items[e.ElementId.ToString()] = e;
			}
		}

		public ArrayList Identificators
		{
			get
			{
				ArrayList ids = new ArrayList();
				foreach (object o in m_Items.Values)
					if (o is AbstractDataWebObject_HtmlElement) ids.Add(((AbstractDataWebObject_HtmlElement)o).ElementId);
				return ids;
			}
		}

		public DataSave GroupData { get; set; } = new DataSave();
	}
}
