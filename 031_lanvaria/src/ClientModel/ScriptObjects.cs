using System;
using System.Collections;
using System.Drawing;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// The kinds of script objects, by the numbers the editors' palettes carry in their buttons'
	/// tags: 1xx the objects of every script, 2xx of IVR scripts, 3xx of talk dialogues, 4xx
	/// plugins, 5xx call-end actions; 10 the comment frame (region).
	/// </summary>
	public enum EObjectH
	{
		None = 0,
		Comment = 10,
		Region = Comment,

		Start = 101,
		Stop = 102,
		Condition = 103,
		Assign = 104,
		Pause = 105,
		ValueGrouping = 106,
		RunScript = 107,
		SendEmail = 108,
		ReceiveEmail = 109,
		SendSms = 110,
		DBQuery = 111,
		XMLQuery = 112,
		ICQMessage = 113,
		JabberMessage = 114,
		Counter = 115,
		WriteLog = 116,
		MultipleAssign = 117,
		Timetable = 118,
		Random = 119,
		Routes = 120,
		SaveFile = 121,
		DeleteFile = 122,
		CopyFile = 123,
		Menu = 124,
		Calculate = 125,
		Notify = 126,
		Lock = 127,
		ExecuteProcess = 128,
		Function = 129,
		Comparison = 130,
		WebRequest = 131,
		Queue = 132,
		Cycle = 133,
		Return = 134,

		HangUp = 201,
		HangOn = 202,
		Switch = 203,
		IVRMenu = 204,
		PlayFile = 205,
		PlayInput = 206,
		Record = 207,
		Line = 208,
		PhoneLine = 209,
		SwitchQueue = 210,
		Init = 211,
		DnSet = 212,

		DlgText = 301,
		DlgRadio = 302,
		DlgCheck = 303,
		DlgSimple = 304,
		DlgForm = 305,
		DlgWebForm = 306,
		DlgPluginForm = 307,
		VisualForm = 308,
		DlgMenu = 309,

		Plugin = 401,
		PluginEvent = 402,
		MSPlugin = 403,
		PluginQuery = 404,
		PluginCommand = 405,

		AfterCallScript = 501,
		AfterCallResult = 502,

		OH_DlgText = DlgText,
		OH_DlgRadio = DlgRadio,
		OH_DlgCheck = DlgCheck,
	}

	/// <summary>How a property of a script object is edited in the inspector.</summary>
	public enum EFillEditType
	{
		None,
		InspectorTextBox,
		InspectorCheckBox,
		InspectorSpin,
		InspectorComboBox,
		/// <summary>The property holds the object the script goes on to (a transfer line is drawn to it).</summary>
		InspectorComboBoxTransfer,
		/// <summary>A value: a constant, a variable or an expression (the argument dialog).</summary>
		InspectorArgument,
		InspectorVariable,
		InspectorColor,
		/// <summary>A value edited in its own dialog.</summary>
		InspectorPropertyPage,
	}

	/// <summary>
	/// Marks a property of a script object that the inspector shows and the script file keeps:
	/// how it is edited and its key in the file.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class InspectorParams : Attribute
	{
		private EFillEditType m_FillEditType;
		private string m_JsonKey;
		private string m_Caption;

		public InspectorParams(EFillEditType filledittype, string jsonkey, string caption)
		{
			m_FillEditType = filledittype;
			m_JsonKey = jsonkey;
			m_Caption = caption;
		}

		public EFillEditType FillEditType { get { return m_FillEditType; } }
		public string JsonKey { get { return m_JsonKey; } }
		public string Caption { get { return m_Caption; } }
	}

	/// <summary>A property shown only while a condition over the object's other properties (by their JsonKey) holds.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class Depend : Attribute
	{
		private string m_DependCondition;
		private bool m_DefaultVisible;

		public Depend(string dependcondition, bool defaultvisible)
		{
			m_DependCondition = dependcondition;
			m_DefaultVisible = defaultvisible;
		}

		public string DependCondition { get { return m_DependCondition; } }
		public bool DefaultVisible { get { return m_DefaultVisible; } }
	}

	/// <summary>The values a Depend condition reads: the object's properties by their JsonKey.</summary>
	public class FieldContext : ExpressionContext
	{
		public Hashtable hash = new Hashtable();

		public override object Get(string key)
		{
			return hash[key];
		}
	}

	/// <summary>The colour of an object kind's block on the scheme (0xRRGGBB).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ScriptObjectTypes : Attribute
	{
		private int m_ColorCode;

		public ScriptObjectTypes(int colorcode)
		{
			m_ColorCode = colorcode;
		}

		public int ColorCode { get { return m_ColorCode; } }
	}

	/// <summary>A colour kept in a script (a comment's background and text).</summary>
	[Serializable]
	public class CColorInScript
	{
		private int m_Argb;

		public CColorInScript()
		{
		}

		public CColorInScript(Color c)
		{
			m_Argb = c.ToArgb();
		}

		public Color Colour { get { return Color.FromArgb(m_Argb); } set { m_Argb = value.ToArgb(); } }
		public int Argb { get { return m_Argb; } set { m_Argb = value; } }

		public override string ToString()
		{
			Color c = Colour;
			return c.R + ", " + c.G + ", " + c.B;
		}
	}

	/// <summary>
	/// An object of a script (a block of its scheme). What the object does is in the public
	/// properties its kind adds and marks with InspectorParams; those marked as transfers hold the
	/// objects the script goes on to.
	/// </summary>
	[Serializable]
	public class CObjectH : CObject
	{
		private Guid m_TableId;

		public EObjectH TypeH { get { return (EObjectH)Type2; } set { Type2 = (int)value; } }
		/// <summary>The id of the object's row in the server's tables, its card in the talk results (empty for a new object).</summary>
		public Guid TableId { get { return m_TableId; } set { m_TableId = value; } }

		private static readonly Hashtable s_Names = new Hashtable();

		static CObjectH()
		{
			string[] names = new string[]
			{
				"10", "Комментарий", "101", "Старт", "102", "Стоп", "103", "Условие", "104", "Присвоение",
				"105", "Пауза", "106", "Группировка значений", "107", "Запустить сценарий", "108", "Отправить e-mail",
				"109", "Получить e-mail", "110", "Отправить SMS", "111", "Запрос к БД", "112", "HTTP/XML-запрос",
				"113", "Сообщение ICQ", "114", "Сообщение Jabber", "115", "Счётчик", "116", "Запись в журнал",
				"117", "Множественное присвоение", "118", "Расписание", "119", "Случайный выбор", "120", "Маршруты",
				"121", "Сохранить файл", "122", "Удалить файл", "123", "Копировать файл", "124", "Меню",
				"125", "Вычисление", "126", "Оповещение", "127", "Блокировка", "128", "Запустить процесс",
				"129", "Функция", "130", "Сравнение", "131", "Веб-запрос", "132", "Очередь", "133", "Цикл", "134", "Возврат",
				"201", "Положить трубку", "202", "Поднять трубку", "203", "Переключение", "204", "Меню IVR",
				"205", "Проиграть файл", "206", "Проиграть и ввести", "207", "Запись", "208", "Линия",
				"209", "Телефонная линия", "210", "Переключение в очередь", "211", "Инициализация", "212", "Установить номер",
				"301", "Текст", "302", "Выбор одного", "303", "Выбор нескольких", "304", "Сообщение",
				"305", "Форма", "306", "Веб-форма", "307", "Форма плагина", "308", "Визуальная форма", "309", "Меню диалога",
				"401", "Плагин", "402", "Событие плагина", "403", "Модуль плагина", "404", "Запрос плагина", "405", "Команда плагина",
				"501", "Сценарий после звонка", "502", "Результат звонка",
			};
			for (int i = 0; i < names.Length; i += 2)
				s_Names[int.Parse(names[i])] = names[i + 1];
		}

		/// <summary>The default name of an object of a kind ("#"-prefixed: the editors look up their language key first).</summary>
		public static string GetDefaultName(int type2)
		{
			string s = s_Names[type2] as string;
			return "#" + (s ?? "Объект") + " ";
		}

		public static string GetDefaultName(EObjectH type)
		{
			return GetDefaultName((int)type);
		}

		/// <summary>The default hint of an object kind (its palette button and its description).</summary>
		public static string GetDefaultHint(int type2)
		{
			string s = s_Names[type2] as string;
			return "#" + (s ?? "Объект");
		}

		public static string GetDefaultHint(EObjectH type)
		{
			return GetDefaultHint((int)type);
		}
	}

	/// <summary>An object that goes on to one next object.</summary>
	[Serializable]
	public class CObjectHTransfer : CObjectH
	{
		private CObjectH m_Transfer;

		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transfer", "Переход")]
		public CObjectH Transfer { get { return m_Transfer; } set { m_Transfer = value; } }
	}

	/// <summary>The start of a script.</summary>
	[Serializable, ScriptObjectTypes(0xD4E2AF)]
	public class CObjectHStart : CObjectHTransfer
	{
	}

	/// <summary>The end of a script.</summary>
	[Serializable, ScriptObjectTypes(0xF1C0B0)]
	public class CObjectHStop : CObjectH
	{
	}

	/// <summary>Picks up the line (answers the call).</summary>
	[Serializable]
	public class CObjectHHangOn : CObjectHTransfer
	{
	}

	/// <summary>Hangs up the line.</summary>
	[Serializable, ScriptObjectTypes(0xF1C0B0)]
	public class CObjectHHangUp : CObjectH
	{
	}

	/// <summary>Goes on by a condition (an expression).</summary>
	[Serializable]
	public class CObjectHCondition : CObjectH
	{
		private CArgument m_Condition = new CArgument();
		private CObjectH m_TransferTrue;
		private CObjectH m_TransferFalse;

		[InspectorParams(EFillEditType.InspectorArgument, "condition", "Условие")]
		public CArgument Condition { get { return m_Condition; } set { m_Condition = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transfertrue", "Переход, если да")]
		public CObjectH TransferTrue { get { return m_TransferTrue; } set { m_TransferTrue = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transferfalse", "Переход, если нет")]
		public CObjectH TransferFalse { get { return m_TransferFalse; } set { m_TransferFalse = value; } }
	}

	/// <summary>Sets a variable to a value.</summary>
	[Serializable]
	public class CObjectHAssign : CObjectHTransfer
	{
		private CArgument m_Variable = new CArgument(EArgumentType.Variable);
		private CArgument m_Value = new CArgument();

		[InspectorParams(EFillEditType.InspectorVariable, "variable", "Переменная")]
		public CArgument Variable { get { return m_Variable; } set { m_Variable = value; } }
		[InspectorParams(EFillEditType.InspectorArgument, "value", "Значение")]
		public CArgument Value { get { return m_Value; } set { m_Value = value; } }
	}

	/// <summary>A menu: goes on by the value of its argument to the object of the pair it matches.</summary>
	[Serializable]
	public class CObjectHMenu : CObjectHTransfer
	{
		private CArgument m_Argument = new CArgument();
		private CMenuPairArray m_Pairs = new CMenuPairArray();

		[InspectorParams(EFillEditType.InspectorArgument, "argument", "Значение")]
		public CArgument Argument { get { return m_Argument; } set { m_Argument = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "pairs", "Пункты меню")]
		public CMenuPairArray Pairs { get { return m_Pairs; } set { m_Pairs = value; } }
	}

	/// <summary>Plays a sound file to the line.</summary>
	[Serializable]
	public class CObjectHPlayFile : CObjectHTransfer
	{
		private CAttachedFile m_PlayedFile = new CAttachedFile();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "playedfile", "Файл")]
		public CAttachedFile PlayedFile { get { return m_PlayedFile; } set { m_PlayedFile = value; } }
	}

	/// <summary>Plays a sound file and reads what the caller dials into a variable.</summary>
	[Serializable]
	public class CObjectHPlayInput : CObjectHPlayFile
	{
		private CArgument m_Variable = new CArgument(EArgumentType.Variable);
		private CObjectH m_TransferTimeout;

		[InspectorParams(EFillEditType.InspectorVariable, "variable", "Переменная")]
		public CArgument Variable { get { return m_Variable; } set { m_Variable = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transfertimeout", "Переход по тайм-ауту")]
		public CObjectH TransferTimeout { get { return m_TransferTimeout; } set { m_TransferTimeout = value; } }
	}

	/// <summary>Connects the call to a number.</summary>
	[Serializable]
	public class CObjectHSwitch : CObjectHTransfer
	{
		private CArgument m_Number = new CArgument();
		private CObjectH m_TransferBusy;
		private CObjectH m_TransferNotRespond;

		[InspectorParams(EFillEditType.InspectorArgument, "number", "Номер")]
		public CArgument Number { get { return m_Number; } set { m_Number = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transferbusy", "Переход, если занято")]
		public CObjectH TransferBusy { get { return m_TransferBusy; } set { m_TransferBusy = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transfernotrespond", "Переход, если не отвечает")]
		public CObjectH TransferNotRespond { get { return m_TransferNotRespond; } set { m_TransferNotRespond = value; } }
	}

	/// <summary>Sends an e-mail through an SMTP server.</summary>
	[Serializable]
	public class CObjectHSendEmail : CObjectHTransfer
	{
		private CEMailSMTPSettings m_Settings = new CEMailSMTPSettings();
		private CArgument m_Address = new CArgument();
		private CArgument m_Subject = new CArgument();
		private CArgument m_Body = new CArgument();
		private CObjectH m_TransferError;

		[InspectorParams(EFillEditType.InspectorPropertyPage, "smtp", "Настройки SMTP")]
		public CEMailSMTPSettings Settings { get { return m_Settings; } set { m_Settings = value; } }
		[InspectorParams(EFillEditType.InspectorArgument, "address", "Адрес")]
		public CArgument Address { get { return m_Address; } set { m_Address = value; } }
		[InspectorParams(EFillEditType.InspectorArgument, "subject", "Тема")]
		public CArgument Subject { get { return m_Subject; } set { m_Subject = value; } }
		[InspectorParams(EFillEditType.InspectorArgument, "body", "Текст")]
		public CArgument Body { get { return m_Body; } set { m_Body = value; } }
		[InspectorParams(EFillEditType.InspectorComboBoxTransfer, "transfererror", "Переход при ошибке")]
		public CObjectH TransferError { get { return m_TransferError; } set { m_TransferError = value; } }
	}

	/// <summary>Starts another script.</summary>
	[Serializable]
	public class CObjectHRunScript : CObjectHTransfer
	{
		private CArgument m_ScriptName = new CArgument();

		[InspectorParams(EFillEditType.InspectorArgument, "scriptname", "Сценарий")]
		public CArgument ScriptName { get { return m_ScriptName; } set { m_ScriptName = value; } }
	}

	/// <summary>Groups a value: the code of the group its phrase falls into.</summary>
	[Serializable]
	public class CObjectHValueGrouping : CObjectHTransfer
	{
		private CArgument m_Argument = new CArgument();
		private CValueGroupCollProp m_Groups = new CValueGroupCollProp();

		[InspectorParams(EFillEditType.InspectorArgument, "argument", "Значение")]
		public CArgument Argument { get { return m_Argument; } set { m_Argument = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "groups", "Группы значений")]
		public CValueGroupCollProp Groups { get { return m_Groups; } set { m_Groups = value; } }
	}

	/// <summary>Sets several variables, each to its value.</summary>
	[Serializable]
	public class CObjectHMultipleAssign : CObjectHTransfer
	{
		private CApproprColl m_Operations = new CApproprColl();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "operations", "Присвоения")]
		public CApproprColl Operations { get { return m_Operations; } set { m_Operations = value; } }
	}

	/// <summary>Calls out through the routes and external lines chosen.</summary>
	[Serializable]
	public class CObjectHRoutes : CObjectHTransfer
	{
		private CRoutesColl m_Routes = new CRoutesColl();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "routes", "Направления и линии")]
		public CRoutesColl Routes { get { return m_Routes; } set { m_Routes = value; } }
	}

	/// <summary>Sends an HTTP/XML query to a server.</summary>
	[Serializable]
	public class CObjectHXMLQuery : CObjectHTransfer
	{
		private CXMLConnection m_Connection = new CXMLConnection();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "connection", "Подключение")]
		public CXMLConnection Connection { get { return m_Connection; } set { m_Connection = value; } }
	}

	/// <summary>Saves a file (the one the script made) into a folder.</summary>
	[Serializable]
	public class CObjectHSaveFile : CObjectHTransfer
	{
		private CRecordedFile m_File = new CRecordedFile();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "file", "Файл")]
		public CRecordedFile File { get { return m_File; } set { m_File = value; } }
	}

	/// <summary>Records what the caller says into a file, a message for its addressees.</summary>
	[Serializable]
	public class CObjectHRecord : CObjectHTransfer
	{
		private CRecordedFile m_RecordedFile = new CRecordedFile();
		private CMailBox m_MailBox = new CMailBox();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "recordedfile", "Файл записи")]
		public CRecordedFile RecordedFile { get { return m_RecordedFile; } set { m_RecordedFile = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "mailbox", "Адресаты")]
		public CMailBox MailBox { get { return m_MailBox; } set { m_MailBox = value; } }
	}

	/// <summary>Runs a dynamic method of a module (of the WebCRM) with the values it is handed.</summary>
	[Serializable]
	public class CObjectHPluginQuery : CObjectHTransfer
	{
		private CPluginModuleForm m_Module = new CPluginModuleForm();
		private CDynamicProperties m_Properties = new CDynamicProperties();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "module", "Модуль")]
		public CPluginModuleForm Module { get { return m_Module; } set { m_Module = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "dynamicproperties", "Параметры")]
		public CDynamicProperties Properties { get { return m_Properties; } set { m_Properties = value; } }
	}

	/// <summary>Any other kind: goes on to one next object.</summary>
	[Serializable]
	public class CObjectHSimple : CObjectHTransfer
	{
	}

	/// <summary>A comment: a frame with text over the scheme (a region).</summary>
	[Serializable]
	public class CObjectH_Comment : CObjectH
	{
		private string m_Text = "";
		private CColorInScript m_BackColor = new CColorInScript(Color.FromArgb(255, 255, 225));
		private CColorInScript m_ForeColor = new CColorInScript(Color.Black);

		[InspectorParams(EFillEditType.InspectorTextBox, "text", "Текст")]
		public string Text { get { return m_Text; } set { m_Text = value ?? ""; } }
		[InspectorParams(EFillEditType.InspectorColor, "backcolor", "Цвет фона")]
		public CColorInScript BackColor { get { return m_BackColor; } set { m_BackColor = value; } }
		[InspectorParams(EFillEditType.InspectorColor, "forecolor", "Цвет текста")]
		public CColorInScript ForeColor { get { return m_ForeColor; } set { m_ForeColor = value; } }
	}

	/// <summary>A message of a talk dialogue: a text the operator reads, with no answer.</summary>
	[Serializable]
	public class CObjectHDlgSimple : CObjectHTransfer
	{
		private string m_StaticMessage = "";

		[InspectorParams(EFillEditType.InspectorTextBox, "message", "Текст")]
		public string StaticMessage { get { return m_StaticMessage; } set { m_StaticMessage = value ?? ""; } }
	}

	/// <summary>A question with a text answer kept in a variable.</summary>
	[Serializable]
	public class CObjectHDlgText : CObjectHTransfer
	{
		private CArgument m_Variable = new CArgument(EArgumentType.Variable);
		private string m_StaticMessage = "";

		[InspectorParams(EFillEditType.InspectorVariable, "variable", "Переменная")]
		public CArgument Variable { get { return m_Variable; } set { m_Variable = value; } }
		[InspectorParams(EFillEditType.InspectorTextBox, "message", "Текст")]
		public string StaticMessage { get { return m_StaticMessage; } set { m_StaticMessage = value ?? ""; } }
	}

	/// <summary>A question with one answer of several, each going on to its object.</summary>
	[Serializable]
	public class CObjectHDlgRadio : CObjectHTransfer
	{
		private Talk.CRadioPairArray m_RadioPairs = new Talk.CRadioPairArray();
		private string m_StaticMessage = "";

		[InspectorParams(EFillEditType.InspectorPropertyPage, "radiopairs", "Варианты")]
		public Talk.CRadioPairArray RadioPairs { get { return m_RadioPairs; } set { m_RadioPairs = value; } }
		[InspectorParams(EFillEditType.InspectorTextBox, "message", "Текст")]
		public string StaticMessage { get { return m_StaticMessage; } set { m_StaticMessage = value ?? ""; } }
	}

	/// <summary>A question with several answers of several.</summary>
	[Serializable]
	public class CObjectHDlgCheck : CObjectHTransfer
	{
		private Talk.CCheckArray m_CheckVariants = new Talk.CCheckArray();
		private string m_StaticMessage = "";

		[InspectorParams(EFillEditType.InspectorPropertyPage, "checkvariants", "Варианты")]
		public Talk.CCheckArray CheckVariants { get { return m_CheckVariants; } set { m_CheckVariants = value; } }
		[InspectorParams(EFillEditType.InspectorTextBox, "message", "Текст")]
		public string StaticMessage { get { return m_StaticMessage; } set { m_StaticMessage = value ?? ""; } }
	}

	/// <summary>A form the operator fills in.</summary>
	[Serializable]
	public class CObjectHDlgForm : CObjectHTransfer
	{
		private Talk.Form.DataForm m_Properties = new Talk.Form.DataForm();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "form", "Форма")]
		public Talk.Form.DataForm Properties { get { return m_Properties; } set { m_Properties = value; } }
	}

	/// <summary>A web form the operator fills in.</summary>
	[Serializable]
	public class CObjectHDlgWebForm : CObjectHTransfer
	{
		private CWebFormSource m_Source = new CWebFormSource();
		private Talk.WebForm.DataWebForm m_Properties = new Talk.WebForm.DataWebForm();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "source", "Источник")]
		public CWebFormSource Source { get { return m_Source; } set { m_Source = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "form", "Форма")]
		public Talk.WebForm.DataWebForm Properties { get { return m_Properties; } set { m_Properties = value; } }
	}

	/// <summary>A visual form (a window a plugin module designs), with its parameters.</summary>
	[Serializable]
	public class CObjectHVisualForm : CObjectHTransfer
	{
		private CPluginModuleForm m_ModuleForm = new CPluginModuleForm();
		private CPluginModuleParamData m_Properties = new CPluginModuleParamData();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "module", "Модуль")]
		public CPluginModuleForm ModuleForm { get { return m_ModuleForm; } set { m_ModuleForm = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "properties", "Параметры")]
		public CPluginModuleParamData Properties { get { return m_Properties; } set { m_Properties = value; } }
	}

	/// <summary>A module of a plugin, with its parameters.</summary>
	[Serializable]
	public class CObjectHPlugin : CObjectHTransfer
	{
		private CPluginModuleForm m_PluginModuleForm = new CPluginModuleForm();
		private CPluginModuleParamData m_Properties = new CPluginModuleParamData();

		[InspectorParams(EFillEditType.InspectorPropertyPage, "plugin", "Модуль")]
		public CPluginModuleForm PluginModuleForm { get { return m_PluginModuleForm; } set { m_PluginModuleForm = value; } }
		[InspectorParams(EFillEditType.InspectorPropertyPage, "properties", "Параметры")]
		public CPluginModuleParamData Properties { get { return m_Properties; } set { m_Properties = value; } }
	}

	/// <summary>A form of a plugin shown to the operator.</summary>
	[Serializable]
	public class CObjectHDlgPluginForm : CObjectHPlugin
	{
	}
}
