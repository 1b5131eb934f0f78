// Stands in for 030's web designer controls (the IE designer, a fragment without its WebDesigner,
// WebFormCtrl and WebFormPreview; see README), which the script editor's properties tab creates for
// browser types 1 and 2. They hold what they are given and show nothing: with those types a web
// form object's properties page is empty (020's CEF designer serves every other type).
// Remove this file when 030 joins lanvaria.Client.
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>The web form designer control of 030's placeholders.</summary>
	public class PendingWebFormCtrl : UserControl, IWebFormCtrl
	{
		public CScriptHandle Script { get; set; }
		public DataWebForm SelectedObject { get; set; }
		public CWebFormSource WebFormSource { get; set; }
		public bool IsModified { get { return false; } }
		public EColorGroup ColorGroup { get; set; }
		public Color ColorBack { get { return BackColor; } set { BackColor = value; } }
		public galriTra.WebFormDesigner.EBrowserModes BrowserMode { get; set; }
		public bool CanShowSource() { return false; }
		public bool CanPreview() { return false; }
		public void SaveCurrentDomDocumentToTemp() { }
		public void GetCurrentDom(ref string sDOM) { }
	}

	/// <summary>The web form preview of 030's placeholders: a card that answers nothing.</summary>
	public class PendingWebFormPreview : Form, IWebFormPreview
	{
		public new bool Disposing { get; set; }
		public bool HideInsteadClose { get; set; }
		public bool SaveBounds { get; set; }
		public bool ShowSwitch { get; set; }
		public Guid TaskId { get; set; }
		public bool SendAnswerToServerSelf { get; set; }
		public void SetPhoneControl(Control phoneControl) { }
		public int InfoWidth { set { } }
		public bool SwitchEnabled { set { } }
		public void PrepareShow(CShowCardCommandParams param) { }
		public DialogResult RetDialogResult { get { return DialogResult.Cancel; } }
		public CShowCardAnswerParams Answer { get { return new CShowCardAnswerParams(); } }
		public void SetCloseNoNext() { }
		public string Comment { get { return ""; } }
		public object GetUserValues() { return null; }
		public bool PublicNext() { return false; }
		public bool PublicStop() { return false; }
		public bool PublicPrev() { return false; }
		public void ActivateCloseBtn(bool active) { }
	}
}

namespace galriTra.WebFormDesigner
{
	public class WebDesigner
	{
		public void Init(WebFormCtrl ctrl) { }
		/// <summary>Makes a web archive of a form: nothing without the designer.</summary>
		public static void GenerateArchive(string htmlname, string scriptpath) { }
	}

	public class WebFormCtrl : galriTra.Management.ScriptRedactors.PendingWebFormCtrl
	{
		public WebFormCtrl(WebDesigner designer) { }
	}

	public class WebFormPreview : galriTra.Management.ScriptRedactors.PendingWebFormPreview
	{
		public WebFormPreview(DataWebForm data, CWebFormSource source, CScriptHandle script, ref string sDom) { }
	}
}
