using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using galriTra;
using galriTra.Controls;
using galriTra.Management.ScriptRedactors;
using galriTra.WebFormDesignerCef;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The web form designer (020, CEF) in the properties tab of a talk script's web form object
	/// (scripts screen, right 408): the page comes from a web server the test starts, or from a file
	/// kept with the script; the engine's stand-in answers the designer's scripts from the page.
	/// </summary>
	public class WebFormTests : BrowserSession
	{
		protected override string Page(string path, System.Collections.Specialized.NameValueCollection query)
		{
			return Anketa;
		}

		private const string Anketa = "<html><head><title>Анкета</title></head><body><p id=\"caption\">Анкета клиента</p>"
			+ "<input id=\"client\" type=\"text\" value=\"\"><select id=\"answer\"><option value=\"1\">да</option><option value=\"0\">нет</option></select></body></html>";

		/// <summary>A talk script with a web form object of this source, its properties tab shown.</summary>
		private WebFormCtrl ShowWebForm(BaseControl screen, CWebFormSource source, out CObjectHDlgWebForm obj)
		{
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "Web" + Guid.NewGuid().ToString("N").Substring(0, 6));
			return ShowWebFormOfScript(screen, source, out obj);
		}

		private WebFormCtrl ShowWebFormOfScript(BaseControl screen, CWebFormSource source, out CObjectHDlgWebForm obj)
		{
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;
			obj = (CObjectHDlgWebForm)Invoke(redactor, "CreateNewObject", (int)EObjectH.DlgWebForm, 200, 150);
			obj.Source = source;
			redactor.Locate(obj);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();
			return (WebFormCtrl)Field<IWebFormCtrl>(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "m_WebDesignerCtrl");
		}

		private static ChromiumWebBrowser Engine(WebFormCtrl ctrl)
		{
			return Field<ChromiumWebBrowser>(ctrl, "cefBrowser");
		}

		/// <summary>A click on an element of the page, as the designer's click listener in the page reports it (on the engine's thread).</summary>
		private static void ClickInPage(ChromiumWebBrowser engine, string id)
		{
			ClickerListenerBound listener = (ClickerListenerBound)Field<Dictionary<string, object>>(engine, "m_Bound")[ClickerListenerBound.boundClass];
			System.Threading.Tasks.Task.Run(() => listener.clickListener(id)).Wait();
		}

		private static string Js(ChromiumWebBrowser engine, string script)
		{
			return Convert.ToString(engine.EvaluateScriptAsync(script).Result.Result);
		}

		[Fact]
		public void SourceDialog_OkOnALocalFile_KeepsTheLinksVariable()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "Web" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			CObjectHDlgWebForm obj = (CObjectHDlgWebForm)Invoke(editor.Redactor, "CreateNewObject", (int)EObjectH.DlgWebForm, 200, 150);
			CVariable page = new CVariable("page", EVarType.String);
			editor.Redactor.ScriptH.Variables.Add(page);
			CArgument link = new CArgument(EArgumentType.Variable);
			link.Variable = page;
			obj.Source = new CWebFormSource { SourceType = EWebFormSrcType.Local, FileName = "anketa.htm", Link = link };
			editor.Redactor.Locate(obj);
			System.Windows.Forms.Timer t = NewTimer();
			t.Tick += delegate
			{
				galriTra.Management.ScriptRedactors.Common.WebFormSrcForm f = Application.OpenForms.OfType<galriTra.Management.ScriptRedactors.Common.WebFormSrcForm>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			};
			t.Start();
			try { editor.Inspector.EditProperty("Source"); }
			finally { t.Dispose(); }
			Assert.Equal(EArgumentType.Variable, obj.Source.Link.ArgType);
			Assert.Equal("page", obj.Source.Link.Variable.Name);
		}

		[Fact]
		public void Designer_PageOfALink_InputBoundToAVariable_KeptInTheScript()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "Web" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			CObjectHDlgWebForm obj = (CObjectHDlgWebForm)Invoke(editor.Redactor, "CreateNewObject", (int)EObjectH.DlgWebForm, 200, 150);
			editor.Redactor.Locate(obj);
			// Its source in the inspector's dialog: a link.
			System.Windows.Forms.Timer t = NewTimer();
			t.Tick += delegate
			{
				galriTra.Management.ScriptRedactors.Common.WebFormSrcForm f = Application.OpenForms.OfType<galriTra.Management.ScriptRedactors.Common.WebFormSrcForm>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				Field<lanvariaComboBox2>(f, "cbSourceType").SelectedIndex = 1;
				Field<lanvariaButtonEdit2>(f, "btLink").Text = WebRoot + "anketa.htm";
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			};
			t.Start();
			try { editor.Inspector.EditProperty("Source"); }
			finally { t.Dispose(); }
			Assert.Equal(EWebFormSrcType.Link, obj.Source.SourceType);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();
			WebFormCtrl designer = (WebFormCtrl)Field<IWebFormCtrl>(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "m_WebDesignerCtrl");
			ChromiumWebBrowser engine = Engine(designer);
			Assert.True(Loaded(engine, WebRoot + "anketa.htm"));
			Assert.True(Pump(() => designer.IsDocumentReady, 5000));

			// The input picked in the page gets its data, under its id; bound to a script variable,
			// the designer shows the variable's name in it.
			ClickInPage(engine, "client");
			Assert.True(Pump(() => designer.SelectedObject.ItemCollection.Contains("client"), 5000));
			Assert.IsType<DataHtmlInput>(designer.SelectedObject.ItemCollection["client"]);
			CVariable client = new CVariable("client", EVarType.String);
			editor.Redactor.ScriptH.Variables.Add(client);
			// Its value row in the inspector; its argument dialog gives the script's variable.
			TalkFormsTests.BindInInspector(designer.WebDesigner.Inspector, "Value", client);
			Assert.Equal("[client]", Js(engine, "document.getElementById('client').value"));

			// Saved: the form's data is the object's, in the script file.
			Invoke(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "ButtonBar_OnButtonPressed", 0);
			string local = (string)Invoke(screen, "c_Params_OnSaveLocal");
			lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript again = new lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript();
			again.ParseJson(ParserJSON.Parse(File.ReadAllText(local)));
			DataWebForm read = again.ObjectList.OfType<CObjectHDlgWebForm>().Single().Properties;
			Assert.Equal("client", ((DataHtmlInput)read.ItemCollection["client"]).Value.Variable.Name);
		}

		[Fact]
		public void PageFileOfTheScript_ArchivedOnSavingToTheServer_TheArchiveOpensInTheDesigner()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			// The page and its picture, as the source dialog copies them beside the script.
			string name = "Web" + Guid.NewGuid().ToString("N").Substring(0, 6);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, name);
			string web = Path.Combine(Field<ScriptEditorHolderControl>(screen, "c_Editor").ScriptH.LocalDirectory, "_StaticWeb");
			Directory.CreateDirectory(Path.Combine(web, "anketa.files"));
			File.WriteAllText(Path.Combine(web, "anketa.htm"), Anketa.Replace("</body>", "<img id=\"logo\" src=\"anketa.files/logo.png\"></body>"));
			File.WriteAllBytes(Path.Combine(web, "anketa.files", "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
			CObjectHDlgWebForm obj;
			WebFormCtrl designer = ShowWebFormOfScript(screen, new CWebFormSource { SourceType = EWebFormSrcType.Local, FileName = "anketa.htm" }, out obj);
			Assert.True(Loaded(Engine(designer), new Uri(Path.Combine(web, "anketa.htm")).AbsoluteUri));
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;

			// "На сервер": the page is archived (MHT) beside itself, with its picture.
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 3;
			Application.DoEvents();
			ScriptParamsControl check = Field<ScriptParamsControl>(screen, "c_Params");
			Field<Control>(check, "NameEdit").Text = name;
			// The script's folder is there (the page is in it): the code asks to overwrite it; yes.
			System.Windows.Forms.Timer yes = NewTimer();
			yes.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.DialogResult = DialogResult.Yes; };
			yes.Start();
			try { Invoke(check, "ButtonBar_OnButtonPressed", 3); }
			finally { yes.Dispose(); }
			string mht = File.ReadAllText(Path.Combine(web, "anketa.mht"));
			Assert.Contains("anketa.files/logo.png", mht);
			Assert.Contains(Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), mht);

			// A web form of that archive: the designer unpacks it and shows its page.
			obj.Source = new CWebFormSource { SourceType = EWebFormSrcType.Local, FileName = "anketa.mht" };
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 1;
			Application.DoEvents();
			redactor.Locate(obj);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();
			ChromiumWebBrowser engine = Engine(designer);
			Assert.True(Pump(() => engine.Address.EndsWith("/anketa.htm") && !engine.Address.StartsWith(new Uri(web).AbsoluteUri) && !engine.IsLoading, 10000));
			Assert.Equal("INPUT", Js(engine, "document.getElementById('client').tagName"));
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(new Uri(engine.Address).LocalPath), "anketa.files", "logo.png")));
		}

		[Fact]
		public void Designer_ElementClickedAgain_StaysSelected()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			CObjectHDlgWebForm obj;
			WebFormCtrl designer = ShowWebForm(screen, new CWebFormSource { SourceType = EWebFormSrcType.Link, Link = new CArgument(EArgumentType.Const) { Value = WebRoot + "anketa.htm" } }, out obj);
			ChromiumWebBrowser engine = Engine(designer);
			Assert.True(Loaded(engine, WebRoot + "anketa.htm"));
			Assert.True(Pump(() => designer.IsDocumentReady, 5000));
			galriTra.WebFormDesignerCef.Classes.Context context = Field<galriTra.WebFormDesignerCef.Classes.Context>(designer.WebDesigner, "m_Context");
			ClickInPage(engine, "client");
			Assert.True(Pump(() => context.SelectedHTMLElementCollection.Count == 1, 5000));
			// The same input clicked again: the click clears the selection and picks it anew.
			ClickInPage(engine, "client");
			Pump(() => false, 1000);
			Assert.Equal("client", Assert.Single(context.SelectedHTMLElementCollection).Id);
		}

		[Fact]
		public void Designer_LoadHTML_ShowsTheMarkup_GetHTMLGivesItBack()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			CObjectHDlgWebForm obj;
			WebFormCtrl designer = ShowWebForm(screen, new CWebFormSource { SourceType = EWebFormSrcType.Link, Link = new CArgument(EArgumentType.Const) { Value = WebRoot + "anketa.htm" } }, out obj);
			ChromiumWebBrowser engine = Engine(designer);
			Assert.True(Loaded(engine, WebRoot + "anketa.htm"));
			string html = "<html><body><p>Опрос</p><input id=\"phone\" type=\"text\"></body></html>";
			designer.LoadHTML(html);
			Assert.True(Pump(() => engine.Address != WebRoot + "anketa.htm" && !engine.IsLoading, 10000));
			Assert.Equal("INPUT", Js(engine, "document.getElementById('phone').tagName"));
			Assert.Equal(html, designer.GetHTML());
		}

		[Fact]
		public void PageWithoutAnAddress_TheDesignerSaysItCannotShowIt()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			CObjectHDlgWebForm obj;
			WebFormCtrl designer = ShowWebForm(screen, new CWebFormSource { SourceType = EWebFormSrcType.Link }, out obj);
			Assert.True(Pump(() => ClientStatic.Notify.Records.Any(r => r.TextInfo.StartsWith("Страница не может быть отражена")), 5000));
			Assert.Equal("about:blank", Engine(designer).Address);
		}
	}
}

namespace Screens.Tests
{
	/// <summary>
	/// The IE web form designer (030), which the properties tab of a talk script's web form object
	/// takes for browser type 1; the IE engine's stand-in fetches the page file and gives its elements.
	/// </summary>
	public class IEWebFormTests : ScreenSession
	{
		public IEWebFormTests()
		{
			string config = Field<string>(this, "m_Config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("</appSettings>", "<add key=\"BrowserType\" value=\"1\" /></appSettings>"));
			lanvaria.Classes.AppConfiguration.Init(config);
		}

		[Fact]
		public void Designer_PageFile_InputBoundToAVariable_KeptInTheScript()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "IE" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			string web = Path.Combine(editor.ScriptH.LocalDirectory, "_StaticWeb");
			Directory.CreateDirectory(web);
			File.WriteAllText(Path.Combine(web, "anketa.htm"), "<html><body><p>Анкета</p><input id=\"client\" type=\"text\"></body></html>");
			CObjectHDlgWebForm obj = (CObjectHDlgWebForm)Invoke(editor.Redactor, "CreateNewObject", (int)EObjectH.DlgWebForm, 200, 150);
			obj.Source = new CWebFormSource { SourceType = EWebFormSrcType.Local, FileName = "anketa.htm" };
			editor.Redactor.Locate(obj);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();
			galriTra.WebFormDesigner.WebFormCtrl designer = (galriTra.WebFormDesigner.WebFormCtrl)Field<IWebFormCtrl>(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "m_WebDesignerCtrl");
			Assert.True(Pump(() => designer.WebDesigner.IsSourceLoaded, 5000));
			mshtml.IHTMLDocument3 page = (mshtml.IHTMLDocument3)designer.BrowserControl.Document;

			// The input clicked in the page gets its data, under its id, shown in the inspector; bound to a
			// script variable, the designer shows the variable's name in it.
			page.getElementById("client").click();
			Assert.IsType<DataHtmlInput>(designer.SelectedObject.ItemCollection["client"]);
			CVariable client = new CVariable("client", EVarType.String);
			editor.Redactor.ScriptH.Variables.Add(client);
			TalkFormsTests.BindInInspector(designer.WebDesigner.Inspector, "Value", client);
			Assert.Equal("[client]", ((mshtml.IHTMLInputElement)page.getElementById("client")).value);

			// Saved: the form's data is the object's, in the script file.
			Invoke(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "ButtonBar_OnButtonPressed", 0);
			string local = (string)Invoke(screen, "c_Params_OnSaveLocal");
			lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript again = new lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript();
			again.ParseJson(ParserJSON.Parse(File.ReadAllText(local)));
			Assert.Equal("client", ((DataHtmlInput)again.ObjectList.OfType<CObjectHDlgWebForm>().Single().Properties.ItemCollection["client"]).Value.Variable.Name);
		}
	}
}
