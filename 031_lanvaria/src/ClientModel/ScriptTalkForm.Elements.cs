using System;
using System.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace lanvaria.Service.ScriptLogicSpace.Talk.Common
{
	/// <summary>The data of an object of a talk form or of a web form (what the designers' object inspector edits).</summary>
	public interface IDataObject
	{
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form
{
	using lanvaria.Service.ScriptLogicSpace.Talk.Common;

	/// <summary>
	/// The data of an object of a talk form: its kind and the objects it holds (a form its groups,
	/// a group its lines, a line its cells, a cell its elements). Its public read-write properties
	/// are what the script file keeps; those marked with PropertyParams the object inspector shows.
	/// </summary>
	[Serializable]
	public abstract class AbstractDataObject : IDataObject
	{
		public EFormObject m_Type;
		private ArrayList m_ItemCollection = new ArrayList();
		private Guid m_Id = Guid.NewGuid();

		protected AbstractDataObject(EFormObject type)
		{
			m_Type = type;
		}

		/// <summary>The element's identity (the talk statistics count the answers by it).</summary>
		public Guid Id { get { return m_Id; } set { m_Id = value; } }

		/// <summary>The objects this one holds.</summary>
		public ArrayList ItemCollection { get { return m_ItemCollection; } set { m_ItemCollection = value ?? new ArrayList(); } }

		/// <summary>A copy of the object and of all it holds, with identities of their own (a pasted or copied group).</summary>
		public virtual object GetAnotherExample()
		{
			AbstractDataObject copy = (AbstractDataObject)ScriptValueCopy.GetAnotherExample(this);
			copy.RenewIds();
			return copy;
		}

		private void RenewIds()
		{
			m_Id = Guid.NewGuid();
			foreach (object o in m_ItemCollection)
				if (o is AbstractDataObject) ((AbstractDataObject)o).RenewIds();
		}

		/// <summary>Every object held here and below, in order.</summary>
		public IEnumerable GetAllItems()
		{
			foreach (object o in m_ItemCollection)
			{
				yield return o;
				AbstractDataObject d = o as AbstractDataObject;
				if (d != null)
					foreach (object i in d.GetAllItems())
						yield return i;
			}
		}

		/// <summary>The caption a new object of a kind gets and the palette's hint for it ('#' marks a text to translate).</summary>
		public static string GetDefaultHint(EFormObject type)
		{
			switch (type)
			{
				case EFormObject.Select: return "#Указатель";
				case EFormObject.Label: return "#Надпись";
				case EFormObject.TextEdit: return "#Текстовое поле";
				case EFormObject.CheckBox: return "#Флажок";
				case EFormObject.RadioGroup: return "#Группа переключателей";
				case EFormObject.Combobox: return "#Список";
				case EFormObject.fSpin: return "#Поле ввода";
				case EFormObject.DateBox: return "#Дата";
				case EFormObject.CheckGroup: return "#Группа флажков";
				case EFormObject._Button: return "#Кнопка";
				case EFormObject.FormImage: return "#Картинка";
				case EFormObject.Grid: return "#Таблица";
				case EFormObject.Browser: return "#Браузер";
				case EFormObject.Memo: return "#Многострочный текст";
				case EFormObject.Group: return "#Группа";
				default: return "#" + type.ToString();
			}
		}

		/// <summary>An argument holding a constant text.</summary>
		protected static CArgument Const(string text)
		{
			CArgument a = new CArgument(EArgumentType.Const);
			a.Value = text ?? "";
			return a;
		}
	}

	/// <summary>
	/// An element of a talk form placed in a cell: its identifier (the name its values go by in
	/// queries and statistics), caption, subscription (the text under it), whether it starts
	/// checked (the check box beside it) and enabled, its offset from the element before it and
	/// its width.
	/// </summary>
	[Serializable]
	public abstract class AbstractDataObject_Control : AbstractDataObject
	{
		protected AbstractDataObject_Control(EFormObject type, string text) : base(type)
		{
			Caption = Const(text);
			ControlId = new CIdentificator();
			ControlId.Type = IdentificatorType;
		}

		/// <summary>The element's identifier: the name its values go by.</summary>
		[PropertyParams("#Идентификатор", EFieldType.TextEdit, EFieldFillType.Naming, true, false)]
		public CIdentificator ControlId { get; set; }

		[PropertyParams("#Заголовок", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Caption { get; set; }

		[PropertyParams("#Подпись", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument Subscription { get; set; } = Const("");

		[PropertyParams("#Доступен", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool Enabled { get; set; } = true;

		[PropertyParams("#Флажок", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool HasCheck { get; set; }

		[PropertyParams("#Отступ слева", EFieldType.TextEdit, EFieldFillType.None, true, true)]
		public int LeftInterval { get; set; } = 5;

		[PropertyParams("#Ширина", EFieldType.TextEdit, EFieldFillType.None, true, true)]
		public int Width { get; set; }

		[PropertyParams("#Сохранение", EFieldType.ButtonEdit, EFieldFillType.GroupSave, true, false)]
		public DataSave DataSave { get; set; } = new DataSave();

		/// <summary>The identifier of the element as the script's checks read it (none when it has no name).</summary>
		public virtual CIdentificator GetIdentificator()
		{
			if (ControlId == null || string.IsNullOrEmpty(ControlId.Name)) return null;
			// The names of the element's values are its name unless given their own.
			CIdentificator id = (CIdentificator)ScriptValueCopy.GetAnotherExample(ControlId);
			id.Type = IdentificatorType;
			foreach (System.Reflection.PropertyInfo pi in typeof(CIdentificator).GetProperties())
				if (pi.PropertyType == typeof(string) && pi.Name.StartsWith("Name") && string.IsNullOrEmpty((string)pi.GetValue(id, null)))
					pi.SetValue(id, id.Name, null);
			return id;
		}

		/// <summary>The element's name (empty when it has none).</summary>
		public string ControlName { get { return ControlId == null ? "" : ControlId.Name; } }

		protected virtual EIdentificatorType IdentificatorType { get { return EIdentificatorType.textfield; } }

		public override string ToString()
		{
			return Caption == null ? "" : Caption.ToString();
		}
	}

	/// <summary>A label: a text.</summary>
	[Serializable]
	public class DataLabel : AbstractDataObject_Control
	{
		public DataLabel() : this(null, GetDefaultHint(EFormObject.Label).TrimStart('#')) { }
		public DataLabel(IDataObject parent, string text) : base(EFormObject.Label, text) { }
		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.label; } }
	}

	/// <summary>A text field: a line of text (Text is its value).</summary>
	[Serializable]
	public class DataTextEdit : AbstractDataObject_Control
	{
		public DataTextEdit() : this(null, GetDefaultHint(EFormObject.TextEdit).TrimStart('#')) { }
		public DataTextEdit(IDataObject parent, string text) : base(EFormObject.TextEdit, text) { }

		[PropertyParams("#Значение", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Text { get; set; } = Const("");

		[PropertyParams("#Редактирование", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool CanEdit { get; set; } = true;
	}

	/// <summary>A check box: its text (Text) and whether it is checked.</summary>
	[Serializable]
	public class DataCheck : AbstractDataObject_Control
	{
		public DataCheck() : this(null, GetDefaultHint(EFormObject.CheckBox).TrimStart('#')) { }
		public DataCheck(IDataObject parent, string text) : base(EFormObject.CheckBox, text)
		{
			Text = Const(text);
		}

		[PropertyParams("#Текст", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Text { get; set; }

		[PropertyParams("#Отмечен", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool Checked { get; set; }

		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.check; } }
	}

	/// <summary>An element offering a list of values (SubItems, arguments): the statistics name the answers by their index.</summary>
	[Serializable]
	public abstract class AbstractDataListControl : AbstractDataObject_Control
	{
		protected AbstractDataListControl(EFormObject type, string text) : base(type, text) { }

		[PropertyParams("#Элементы", EFieldType.ButtonEdit, EFieldFillType.FormElements, true, false)]
		public FormComboBoxColection SubItems { get; set; } = new FormComboBoxColection();
	}

	/// <summary>A group of radio buttons: one of SubItems.</summary>
	[Serializable]
	public class DataRadioGroup : AbstractDataListControl
	{
		public DataRadioGroup() : this(null, GetDefaultHint(EFormObject.RadioGroup).TrimStart('#')) { }
		public DataRadioGroup(IDataObject parent, string text) : base(EFormObject.RadioGroup, text) { }
		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.radio; } }
	}

	/// <summary>A group of check boxes: any of SubItems.</summary>
	[Serializable]
	public class DataCheckGroup : AbstractDataListControl
	{
		public DataCheckGroup() : this(null, GetDefaultHint(EFormObject.CheckGroup).TrimStart('#')) { }
		public DataCheckGroup(IDataObject parent, string text) : base(EFormObject.CheckGroup, text) { }
		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.selectableradio; } }
	}

	/// <summary>A combo box: one of SubItems, or (CanEdit) a text typed in; Text its first value.</summary>
	[Serializable]
	public class DataComboBox : AbstractDataListControl
	{
		public DataComboBox() : this(null, GetDefaultHint(EFormObject.Combobox).TrimStart('#')) { }
		public DataComboBox(IDataObject parent, string text) : base(EFormObject.Combobox, text) { }

		[PropertyParams("#Значение", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Text { get; set; } = Const("");

		[PropertyParams("#Редактирование", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool CanEdit { get; set; }

		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.select; } }
	}

	/// <summary>A number field: its value (Text), bounds and step.</summary>
	[Serializable]
	public class DataSpin : AbstractDataObject_Control
	{
		public DataSpin() : this(null, GetDefaultHint(EFormObject.fSpin).TrimStart('#')) { }
		public DataSpin(IDataObject parent, string text) : base(EFormObject.fSpin, text) { }

		[PropertyParams("#Значение", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Text { get; set; } = Const("0");

		[PropertyParams("#Минимум", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument MinValue { get; set; } = Const("0");

		[PropertyParams("#Максимум", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, true)]
		public CArgument MaxValue { get; set; } = Const("100");

		[PropertyParams("#Шаг", EFieldType.TextEdit, EFieldFillType.None, true, true)]
		public int Increment { get; set; } = 1;

		[PropertyParams("#Редактирование", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool CanEdit { get; set; } = true;

		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.textedit; } }
	}

	/// <summary>A date field: its value.</summary>
	[Serializable]
	public class DataDateTimeBox : AbstractDataObject_Control
	{
		/// <summary>The value of a date field: an argument (a constant date, a variable…).</summary>
		[Serializable]
		public class CDataArgument
		{
			public CArgument Argument { get; set; } = new CArgument(EArgumentType.Const);

			public object GetAnotherExample()
			{
				return ScriptValueCopy.GetAnotherExample(this);
			}

			public override string ToString()
			{
				return Argument == null ? "" : Argument.ToString();
			}
		}

		public DataDateTimeBox() : this(null, GetDefaultHint(EFormObject.DateBox).TrimStart('#')) { }
		public DataDateTimeBox(IDataObject parent, string text) : base(EFormObject.DateBox, text) { }

		[PropertyParams("#Значение", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CDataArgument Value { get; set; } = new CDataArgument();

		protected override EIdentificatorType IdentificatorType { get { return EIdentificatorType.textedit; } }
	}

	/// <summary>A button calling a number (ButtonText its text).</summary>
	[Serializable]
	public class DataButton : AbstractDataObject_Control
	{
		public DataButton() : this(null, GetDefaultHint(EFormObject._Button).TrimStart('#')) { }
		public DataButton(IDataObject parent, string text) : base(EFormObject._Button, text)
		{
			ButtonText = Const(text);
		}

		[PropertyParams("#Текст кнопки", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument ButtonText { get; set; }

		[PropertyParams("#Номер", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Number { get; set; } = Const("");
	}

	/// <summary>An element with a size of its own (an image, a grid, a browser).</summary>
	[Serializable]
	public abstract class AbstractDataSizedControl : AbstractDataObject_Control
	{
		protected AbstractDataSizedControl(EFormObject type, string text, int width, int height) : base(type, text)
		{
			SizeWidth = width;
			SizeHeight = height;
		}

		[PropertyParams("#Ширина", EFieldType.TextEdit, EFieldFillType.None, true, true)]
		public int SizeWidth { get; set; }

		[PropertyParams("#Высота", EFieldType.TextEdit, EFieldFillType.None, true, true)]
		public int SizeHeight { get; set; }
	}

	/// <summary>An image: where it comes from.</summary>
	[Serializable]
	public class DataImage : AbstractDataSizedControl
	{
		public DataImage() : this(null, GetDefaultHint(EFormObject.FormImage).TrimStart('#')) { }
		public DataImage(IDataObject parent, string text) : base(EFormObject.FormImage, text, 100, 100) { }

		[PropertyParams("#Источник", EFieldType.ButtonEdit, EFieldFillType.FormImageSource, false, false)]
		public DataImageSource ImageSource { get; set; } = new DataImageSource();
	}

	/// <summary>A browser: the page it shows.</summary>
	[Serializable]
	public class DataBrowser : AbstractDataSizedControl
	{
		public DataBrowser() : this(null, GetDefaultHint(EFormObject.Browser).TrimStart('#')) { }
		public DataBrowser(IDataObject parent, string text) : base(EFormObject.Browser, text, 300, 150) { }

		[PropertyParams("#Адрес", EFieldType.ButtonEdit, EFieldFillType.FormSourceGroup, true, false)]
		public CArgument Url { get; set; } = Const("");
	}

	/// <summary>A grid: its columns (Values) and the query filling it (Source).</summary>
	[Serializable]
	public class DataGridControl : AbstractDataSizedControl
	{
		public DataGridControl() : this(null, GetDefaultHint(EFormObject.Grid).TrimStart('#')) { }
		public DataGridControl(IDataObject parent, string text) : base(EFormObject.Grid, text, 300, 150) { }

		[PropertyParams("#Колонки", EFieldType.ButtonEdit, EFieldFillType.FormColumns, false, false)]
		public GridColumnsColection Values { get; set; } = new GridColumnsColection();

		[PropertyParams("#Источник", EFieldType.ButtonEdit, EFieldFillType.FormSourceBinded, false, false)]
		public DataSave Source { get; set; } = new DataSave();
	}

	/// <summary>A cell of a line: the elements placed in it.</summary>
	[Serializable]
	public class DataCell : AbstractDataObject
	{
		public DataCell() : base(EFormObject.Cell) { }
		public DataCell(IDataObject parent) : this() { }
	}

	/// <summary>A line of a group: its cells.</summary>
	[Serializable]
	public class DataLine : AbstractDataObject
	{
		public DataLine() : base(EFormObject.Line) { }
		public DataLine(IDataObject parent) : this() { }
	}

	/// <summary>A group of a talk form (a folder that opens and closes): its lines of elements.</summary>
	[Serializable]
	public class DataGroup : AbstractDataObject
	{
		public DataGroup() : base(EFormObject.Group) { }

		public DataGroup(IDataObject parent, string caption) : this()
		{
			Caption = caption ?? "";
		}

		[PropertyParams("#Имя", EFieldType.TextEdit, EFieldFillType.Naming, true, false)]
		public string Name { get; set; } = "";

		[PropertyParams("#Заголовок", EFieldType.TextEdit, EFieldFillType.None, true, false)]
		public string Caption { get; set; } = "";

		[PropertyParams("#Цвет", EFieldType.ButtonEdit, EFieldFillType.Color, false, true)]
		public CColorInScript BackColor { get; set; }

		[PropertyParams("#Открыта", EFieldType.ComboEdit, EFieldFillType.BoolCombo, true, true)]
		[Items(true, "#Да", false, "#Нет")]
		public bool Opened { get; set; } = true;

		[PropertyParams("#Загрузка", EFieldType.ButtonEdit, EFieldFillType.GroupQuery, false, false)]
		public DataSave GroupSource { get; set; } = new DataSave();

		/// <summary>The identifiers of the group's named elements (CIdentificator).</summary>
		public ArrayList Identificators
		{
			get
			{
				ArrayList ids = new ArrayList();
				foreach (object o in GetAllItems())
				{
					AbstractDataObject_Control c = o as AbstractDataObject_Control;
					CIdentificator id = c == null ? null : c.GetIdentificator();
					if (id != null) ids.Add(id);
				}
				return ids;
			}
		}

		public override string ToString()
		{
			return Caption;
		}
	}

	/// <summary>A talk form: its groups (ItemCollection) and the queries loading and saving them (GroupData).</summary>
	[Serializable]
	public partial class DataForm : AbstractDataObject
	{
		public DataForm() : base(EFormObject.Form) { }

		public DataSave GroupData { get; set; } = new DataSave();

		/// <summary>The form's elements the talk statistics count (check boxes, lists, numbers and dates), in order.</summary>
		public ArrayList GetStatDataFormObjects()
		{
			ArrayList list = new ArrayList();
			foreach (object o in GetAllItems())
			{
				AbstractDataObject_Control c = o as AbstractDataObject_Control;
				if (c == null) continue;
				switch (c.m_Type)
				{
					case EFormObject.CheckBox:
					case EFormObject.CheckGroup:
					case EFormObject.RadioGroup:
					case EFormObject.Combobox:
					case EFormObject.fSpin:
					case EFormObject.DateBox:
						list.Add(c);
						break;
				}
			}
			return list;
		}

		/// <summary>The values an element offers (its arguments, by the index the statistics give); none for the others.</summary>
		public ArrayList GetStatObjectSubscription(AbstractDataObject_Control ctrl)
		{
			AbstractDataListControl l = ctrl as AbstractDataListControl;
			return l == null ? new ArrayList() : new ArrayList(l.SubItems);
		}
	}
}
