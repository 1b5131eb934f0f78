using System;
using System.IO;
using AxSHDocVw;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.WebFormDesigner.Classes;

namespace galriTra.WebFormDesigner.Common
{
	/// <summary>
	/// What the designer and the runner share: the web form control they work in (Init must come
	/// first), its IE browser, and loading the form's page into it by its source.
	/// </summary>
	public class AbstractExecuter
	{
		protected Context m_Context;
		private galriTra.Controls.FormObjectInspector.EExecuterMode m_eExecuterMode = galriTra.Controls.FormObjectInspector.EExecuterMode.WebFormDesigner;
		protected WebFormCtrl m_Form;
		protected bool bIsSourceLoaded = false;

		protected Context Context { get { return m_Context; } }

		public galriTra.Controls.FormObjectInspector.EExecuterMode ExecuterMode
		{
			get { return m_eExecuterMode; }
			set { m_eExecuterMode = value; }
		}

		public WebFormCtrl WebForm
		{
			get
			{
				if (m_Form == null)
				{
					throw new NullReferenceException("Invalid WebFormCtrl Reference in WebDesigner");
				}
				return m_Form;
			}
		}

		public CWebFormSource WebFormSource
		{
			get { return WebForm.WebFormSource; }
		}

		public AxWebBrowser BrowserControl
		{
			get { return WebForm.BrowserControl; }
		}

		public bool IsSourceLoaded
		{
			get { return bIsSourceLoaded; }
			set { bIsSourceLoaded = value; }
		}

		public void Init(WebFormCtrl WebForm)
		{
			m_Form = WebForm;
		}

		/// <summary>
		/// Opens the form's page: a page file of the script's _StaticWeb folder offline (IE opens an
		/// MHT archive itself), or a literal link online; anything else shows a blank page, a link
		/// computed at run time with the designer's warning.
		/// </summary>
		public void PrepareBrowserBySource()
		{
			bIsSourceLoaded = false;
			string url = "about:blank";
			if (WebFormSource != null && WebFormSource.SourceType == EWebFormSrcType.Local)
			{
				ClearBrowserProxySettings();
				BrowserControl.Offline = true;
				BrowserControl.Silent = true;
				string sFile = Path.Combine(Path.Combine(((CScript)WebForm.Script).LocalDirectory, "_StaticWeb"), WebFormSource.FileName ?? "");
				if (WebFormSource.FileName != string.Empty && File.Exists(sFile))
				{
					url = new Uri(sFile).AbsoluteUri;
				}
			}
			else if (WebFormSource != null && WebFormSource.SourceType == EWebFormSrcType.Link)
			{
				SetBrowserProxySettings();
				BrowserControl.Offline = false;
				BrowserControl.Silent = false;
				if (WebFormSource.Link.ArgType == EArgumentType.atString && WebFormSource.Link.Value.ToString() != string.Empty)
				{
					url = WebFormSource.Link.Value.ToString();
				}
				else
				{
					string warn = "Страница не может быть отражена.\r\nСсылка задана аргументом, требующим расчета в режиме исполнения сценария.";
					ClientStatic.Notify.ShowWarning(Lang.Get("cli.modules.admin.scripts.formdesigner.notify.linkargruntime", warn));
				}
			}
			Special.BrowserNavigation.Navigate(BrowserControl, url);
		}

		/// <summary>The proxy of the IE engine is the system's: nothing to set or clear here.</summary>
		protected void ClearBrowserProxySettings()
		{
		}

		protected void SetBrowserProxySettings()
		{
		}

		/// <summary>The web forms' temporary folder, ending with the path separator.</summary>
		protected string GetTempDir()
		{
			return Path.Combine(LanvariaApp.TempDirectory, "WebFormSources") + Path.DirectorySeparatorChar;
		}
	}
}
