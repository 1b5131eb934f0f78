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
		public void Designer_PageOfALink_InputBoundToAVariable_KeptInTheScript()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			CWebFormSource source = new CWebFormSource { SourceType = EWebFormSrcType.Link };
			source.Link.Value = WebRoot + "anketa.htm";
			CObjectHDlgWebForm obj;
			WebFormCtrl designer = ShowWebForm(screen, source, out obj);
			ChromiumWebBrowser engine = Engine(designer);
			Assert.True(Loaded(engine, WebRoot + "anketa.htm"));
			Assert.True(Pump(() => designer.IsDocumentReady, 5000));

			// The input picked in the page gets its data, under its id; bound to a script variable,
			// the designer shows the variable's name in it.
			ClickInPage(engine, "client");
			Assert.True(Pump(() => designer.SelectedObject.ItemCollection.Contains("client"), 5000));
			DataHtmlInput input = (DataHtmlInput)designer.SelectedObject.ItemCollection["client"];
			CVariable client = new CVariable("client", EVarType.String);
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;
			redactor.ScriptH.Variables.Add(client);
			input.Value = new CArgument(EArgumentType.Variable) { Variable = client };
			designer.WebDesigner.DataSync();
			Assert.Equal("[client]", Js(engine, "document.getElementById('client').value"));

			// Saved: the form's data is the object's, in the script file.
			Invoke(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "ButtonBar_OnButtonPressed", 0);
			string local = (string)Invoke(screen, "c_Params_OnSaveLocal");
			lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript again = new lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript();
			again.ParseJson(ParserJSON.Parse(File.ReadAllText(local)));
			DataWebForm read = again.ObjectList.OfType<CObjectHDlgWebForm>().Single().Properties;
			Assert.Equal("client", ((DataHtmlInput)read.ItemCollection["client"]).Value.Variable.Name);
		}
	}
}
