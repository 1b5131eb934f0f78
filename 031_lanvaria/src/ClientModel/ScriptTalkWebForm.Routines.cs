namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// Where a web form comes from: a page file kept with the script (its local copy, sent to the
	/// operator as an MHT archive) or a link. The script editor's source dialog numbers them from 1;
	/// the web designer's files name them in their own ways, which are the same values.
	/// </summary>
	public enum EWebFormSrcType
	{
		Local = 1,
		Link = 2,
		File = Local,
		WEB_FORM_FILE = Local,
		wfsrcFile = Local,
		wfsTemp = Local,
		fsFileMHT = Local,
		wfstFile = Local,
		Iteraction = Link,
		WEB_FORM_NET = Link,
		wfsrcLink = Link,
		wfsHttp = Link,
		wfstURL = Link,
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines
{
	/// <summary>
	/// The kind of an element of a web form page, as the web designer tells it by its tag
	/// (wfo_*); the runner's names (WEB_*), the designer's (HTMLObj_*, None_ObjectType) and the
	/// selection's (TextBox, CheckBox…) are the same values. Null is no selection.
	/// </summary>
	public enum EWebFormObject
	{
		Null = 0,
		wfo_WebPage,
		wfo_Text,
		wfo_Link,
		wfo_InputText,
		wfo_CheckBox,
		wfo_RadioButton,
		wfo_Dropdown,
		wfo_Image,
		wfo_Table,
		wfo_TableElement,
		wfo_WebObject,
		Button,
		HTMLTable,
		HTMLTableBody,
		CheckBoxList,
		CheckBoxListItem,
		HTMLElement,
		HTMLObj_Body,
		Script,
		/// <summary>The IE designer's selection groups (030 CSelectionInfo) and the kinds it folds into them.</summary>
		InputOutput,
		Panel2,
		ListBox,
		MultiList,
		WordsControl,
		PatternsControl,

		WEB_WEB_FORM = wfo_WebPage,
		WEB_LABEL = wfo_Text,
		WEB_LINK = wfo_Link,
		WEB_TEXT_BOX = wfo_InputText,
		WEB_CHECK_BOX = wfo_CheckBox,
		WEB_RADIO_BTN = wfo_RadioButton,
		WEB_COMBO_BOX = wfo_Dropdown,
		WEB_IMAGE = wfo_Image,
		WEB_TABLE = wfo_Table,
		WEB_BUTTON = Button,
		/// <summary>The page itself: selecting it selects the form's data.</summary>
		HTMLObj_Other = wfo_WebPage,
		HTMLObj_Row = wfo_TableElement,
		/// <summary>An element the designer gives no data (a plain web object).</summary>
		None_ObjectType = wfo_WebObject,
		TextBox = wfo_InputText,
		CheckBox = wfo_CheckBox,
		RadioButton = wfo_RadioButton,
		ComboBox = wfo_Dropdown,
		Table = wfo_Table,
		HTMLTableRow = wfo_TableElement,
		Label = wfo_Text,
		/// <summary>No selection (030's name).</summary>
		Common = Null,
	}
}
