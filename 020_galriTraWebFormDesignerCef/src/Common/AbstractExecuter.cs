/*
 * Holds the designer's link to one web form control and turns the form's configured source into a
 * page in the embedded browser. Init must run first, because WebForm throws until a control is
 * stored, and Data, WebFormSource and BrowserControl all reach through it. PrepareBrowserBySource
 * chooses between a local file and a link. It unpacks MHT archives into a per-form temp folder
 * built by GetTempFileDir, and it falls back to a blank page on missing input or on any exception.
 * CheckHtmlElement climbs out of inline formatting tags and maps the element it lands on to a form
 * object kind, and CheckIdentificatorUnique checks an id against the live page.
 */
using System;
using System.IO;
using System.Collections.Generic;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.WebFormDesignerCef.Classes;
using galriTra.WebFormDesignerCef.Special;

namespace galriTra.WebFormDesignerCef.Common
{
	public class AbstractExecuter
	{
		protected Context m_Context;
		/// <summary>
		/// Set to WebFormDesigner by the constructor and changed only through ExecuterMode.
		/// </summary>
		private galriTra.Controls.FormObjectInspector.EExecuterMode m_eExecuterMode;
		protected WebFormCtrl m_Form;

		public AbstractExecuter()
		{
			m_eExecuterMode = Controls.FormObjectInspector.EExecuterMode.WebFormDesigner;
		}
		protected Context Context { get { return m_Context; } }
		public galriTra.Controls.FormObjectInspector.EExecuterMode ExecuterMode
		{
			get { return m_eExecuterMode; }
			set { m_eExecuterMode = value; }
		}

		/// <summary>
		/// Throws until Init has stored a control, so every member that reads the form, its data,
		/// its source or its browser fails the same way before Init.
		/// </summary>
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
		/// <summary>
		/// The as cast gives null when the form's data is not a DataWebForm, and GetTempFileDir
		/// then returns null too.
		/// </summary>
		public DataWebForm Data {
			get
			{
				return WebForm.Data as DataWebForm;
			}
			set
			{
				WebForm.Data = value;
			}
		}
		public CWebFormSource WebFormSource
		{
			get { return WebForm.WebFormSource; }
		}
		public IMyBrowser BrowserControl
		{
			get { return WebForm.cefBrowserControl; }
		}

		/// <summary>
		/// Stores the form control that every other member depends on, so call it before any of
		/// them.
		/// </summary>
		public void Init(WebFormCtrl WebForm)
		{
			m_Form = WebForm;
		}
		public static bool SaveWebPageToMHTFile(string url, string filePath)
		{
			return MTHML.SaveWebPageToMHTFile(url,filePath);
		}

		/// <summary>
		/// PrepareBrowserBySource resets this to false for each non-null source, and callers set it
		/// to true through IsSourceLoaded.
		/// </summary>
		protected bool bIsSourceLoaded = false;
		public bool IsSourceLoaded
		{
			get { return bIsSourceLoaded; }
			set { bIsSourceLoaded = value; }
		}
		/// <summary>
		/// Reads the archive as ANSI text, unpacks it into this form's temp folder and returns the
		/// path of the extracted index file, which the browser then opens.
		/// </summary>
		public string ExtractFilesFromMHT(string filepath)
		{
			string mhtContents = FileOperator.ReadTextFileANSI( filepath);
			string savedir = GetTempFileDir();
			string indexfile = Utils.ExtractFilesFromMHT(mhtContents, savedir);
			string filename = Path.GetFileName(indexfile);
			return indexfile;
		}
		/// <summary>
		/// Deletes this form's whole temp folder, including any files unpacked by
		/// ExtractFilesFromMHT.
		/// </summary>
		public void RemoveTemp()
		{
			string SavedDir = GetTempFileDir();
			FileOperator.DirectoryDelete(SavedDir);
		}
		/// <summary>
		/// Source types other than file and link leave the browser as it is.
		/// </summary>
		public void PrepareBrowserBySource()
		{
			try
			{
				if (WebFormSource != null)
				{
					bIsSourceLoaded = false;
					switch (WebFormSource.SourceType)//in Cef
					{
						case EWebFormSrcType.wfsrcFile:
							{
								// File sources are shown offline and silently, while links are
								// shown online after the proxy settings are applied.
								ClearBrowserProxySettings();
								BrowserControl.IsOffline = true;
								BrowserControl.IsSilent = true;

								string filename;
								if (WebFormSource.FileName != string.Empty)
								{
									string folder = GetScriptHtmlDir();
									if (folder != null)
									{
										// A copy in the form's temp folder wins over the script's
										// static folder. GetTempFileName returns null when Data is
										// null, so File.Exists is false and the static file is
										// used instead.
										filename = GetTempFileName();
										if (!File.Exists(filename))
										{
											filename = GetFileName();
										}
                                        // MHT archives are unpacked first so that the browser
                                        // opens the extracted index page rather than the archive
                                        // itself.
                                        switch (Path.GetExtension(filename).ToLower())
                                        {
                                            case ".mht":
                                            case ".mhtml":
                                                {
                                                    filename = ExtractFilesFromMHT(filename);
                                                    break;
                                                }
                                        }
                                        BrowserControl.Navigate(new Uri(filename).AbsoluteUri);
									}
									else
									{
										BrowserControl.NavigateBlank();
									}
								}
								else
								{
									BrowserControl.NavigateBlank();
								}
							}
							break;
						case EWebFormSrcType.wfsrcLink:
							{
								SetBrowserProxySettings();
								BrowserControl.IsOffline = false;
								BrowserControl.IsSilent = false;
								// Only a plain string argument can be shown at design time. Any
								// other argument type, or an empty string, gives a blank page and
								// a warning that the link is computed when the scenario runs.
								if (WebFormSource.Link.ArgType == EArgumentType.atString &&
								        WebFormSource.Link.Value.ToString() != string.Empty)
								{
									BrowserControl.Navigate(WebFormSource.Link.Value.ToString());
								}
								else
								{
									BrowserControl.NavigateBlank();
									string warn = "Страница не может быть отражена.\r\nСсылка задана аргументом, требующим расчета в режиме исполнения сценария.";
									// Passes both the key and the built-in Russian text to
									// Lang.Get before the warning is shown.
									warn = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.linkargruntime", warn);
									ClientStatic.Notify.ShowWarning(warn);
								}
							}
							break;
					}
				}
				else
				{
					BrowserControl.NavigateBlank();
				}
			}
			catch
			{
				// Any exception while the page is being prepared ends on a blank page and is not
				// logged.
				BrowserControl.NavigateBlank();
			}
		}
		public void PrepareBrowserToHide()
		{
			this.BrowserControl.StopNavigate();
		}
		/// <summary>
		/// Loads the given markup straight into the browser. An empty string leaves the current
		/// page in place, and sDom is only read, never changed.
		/// </summary>
		public void PrepareBrowserByDom(ref string sDom)
		{
			if (sDom != string.Empty)
			{
				this.BrowserControl.LoadHTML(sDom);
			}
		}
		/// <summary>
		/// Returns true when no element in the page has the id, or when the element found is
		/// MyElement itself, compared by UniqueId. Returns false for a null or empty id, for an id
		/// held by another element, and after any exception, which is logged. For example, checking
		/// the id an element already holds returns true.
		/// </summary>
		protected bool CheckIdentificatorUnique(string sId, IMyHtmlElement MyElement)
		{
			bool Result = false;
			try
			{
				if (sId != null && sId != string.Empty)
				{
					var e = BrowserControl.GetElementById(sId);
					if (e == null)
					{
						return true;
					}
					else if (e.UniqueId == MyElement.UniqueId)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				galriTra.ClientStatic.Log("_WebDesigner, CheckIdentificatorUnique", ex);
			}
			return Result;
		}
		protected bool CheckNameToIdentificatorUnique(string oName, IMyHtmlElement Element)
		{
			bool Result = false;

			return Result;
		}

		/// <summary>
		/// Inline formatting tags, filled once on first use; CheckHtmlElement climbs out of any
		/// element whose tag is in this set.
		/// </summary>
		protected Dictionary<string, bool> m_Tags;
		protected void CheckHtmlElement(ref IMyHtmlElement Element, ref EWebFormObject eType)
		{
			try
			{
				string sTag = Element.TagName.ToLower();
				if (m_Tags == null)
				{
					m_Tags = new Dictionary<string, bool>();
					m_Tags.Add("b", true);//<b> </b> - это полужирное начертание, тэг поддерживается всеми браузерами.
					m_Tags.Add("u", true);//<u> </u> - подчеркнутый текст. Не советуют использовать, дабы случайно не спутать с ссылкой
					m_Tags.Add("i", true);//<i> </i> - курсивное начертание текста, поддерживается всеми браузерами
					m_Tags.Add("em", true);//<em> </em> - выделение текста. Текст отображается как курсивный, но это альтернативный вариант тегу <i>.
					m_Tags.Add("code", true);
					m_Tags.Add("kbd", true); //                    <kbd>     --  Указывает, что текст является либо клавиатурным вводом, либо является пользовательским вводом из клавиатуры, или является примером пользовательского ввода с клавиатуры
					m_Tags.Add("var", true);
					m_Tags.Add("samp", true);
					m_Tags.Add("dfn", true);
					m_Tags.Add("cite", true);  //                    <cite>    --  Логическое выделение ссылки на книгу, фильм, статью или указание на более раннее издание
					m_Tags.Add("strong", true); //                   <strong>  --  Указывает на текст, который представляют собой особый акцент
					m_Tags.Add("strike", true);
					m_Tags.Add("tt", true);  //                      <tt>      --  Моноширинный Текстовый тег отображает текст моноширинный шрифт
					m_Tags.Add("sup", true);
					m_Tags.Add("sub", true);
					m_Tags.Add("big", true);
					m_Tags.Add("small", true);
					m_Tags.Add("blink", true);
					m_Tags.Add("font", true);
					m_Tags.Add("basefont", true); //                 <basefont>--  Устанавливает базовый шрифт для документа
					m_Tags.Add("abbr", true);

					m_Tags.Add("acronym", true);
					m_Tags.Add("ins", true);
					m_Tags.Add("del", true);
					m_Tags.Add("q", true);//                      <q>       --  Короткая цитата, отдельный текст.
				}
				// Element is passed by ref, so the caller gets back the ancestor that was
				// classified. For example, a <b> inside an <a> moves up to the <a> and yields
				// wfo_Link. Climbing stops below body or when no parent is returned, so a <b>
				// sitting directly under body stays <b> and falls to wfo_WebObject.
				while (m_Tags.ContainsKey(sTag))
				{
					IMyHtmlElement parent = Element.GetParentElement();
					if (parent != null && parent.TagName != "body")
					{
						Element = parent;
						sTag = Element.TagName.ToLower();
					}
					else
					{
						break;
					}
				}
                switch (sTag)
				{
					case "html":
					case "body":
						eType = EWebFormObject.wfo_WebPage;
						break;
					case "h1":
					case "h2":
					case "h3":
					case "h4":
					case "h5":
					case "h6":
					case "p":
					case "span":
					case "label":
						eType = EWebFormObject.wfo_Text;
						break;
					case "a":
						eType = EWebFormObject.wfo_Link;
						break;
					case "input":
                        // Checkbox and radio get their own kinds; every other input type,
                        // including unknown ones, is treated as text input.
                        switch (Element.Type.ToLower())
						{
							case "checkbox":
								{
									eType = EWebFormObject.wfo_CheckBox;
									break;
								}
							case "radio":
								{
									eType = EWebFormObject.wfo_RadioButton;
									break;
								}
							case "text":
							case "password":
							case "button":
							case "url":
							default:
								{
									eType = EWebFormObject.wfo_InputText;
									break;
								}
						}
						break;
					case "textarea":
						eType = EWebFormObject.wfo_InputText;
						break;
					case "select":
						eType = EWebFormObject.wfo_Dropdown;
						break;
					case "img":
						// Images count as image objects only for file sources; for links they are
						// generic web objects.
						switch (WebForm.WebFormSource.SourceType)//in Cef
						{
							case EWebFormSrcType.wfsrcFile:
								eType = EWebFormObject.wfo_Image;
								break;
							case EWebFormSrcType.wfsrcLink:
							default:
								eType = EWebFormObject.wfo_WebObject;
								break;
						}
						break;
					case "table":
						eType = EWebFormObject.wfo_Table;
						break;
					case "th":
					case "td":
					case "tr":
						eType = EWebFormObject.wfo_TableElement;
						break;
					default:
						eType = EWebFormObject.wfo_WebObject;
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception during the browser queries classifies the element as a generic web
				// object, and the exception is logged.
				eType = EWebFormObject.wfo_WebObject;
				galriTra.ClientStatic.Log("_WebDesigner, CheckHtmlElement", ex);
			}
		}

		protected bool CreateHTMLSelectOption()
		{
			bool Result = false;
			return Result;
		}

		protected void ClearBrowserProxySettings()
		{
		}
		protected void SetBrowserProxySettings()
		{
		}
		public string GetScriptHtmlDir()
		{
			// The cast requires the form's script to be a CScript; the folder checked is
			// _StaticWeb inside the script's local directory.
			string path = Path.Combine(((CScript)WebForm.Script).LocalDirectory, "_StaticWeb");
			if (Directory.Exists(path) )
			{
				// Ends in the path separator so callers can append a file name directly; null means the
				// folder does not exist.
				return path + Path.DirectorySeparatorChar;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Builds TempDirectory\WebFormSources\&lt;Data.Id&gt; with a trailing separator so that a
		/// file name can be appended directly. Returns null when Data is null.
		/// </summary>
		protected string GetTempFileDir()
		{
			if (Data != null)
			{
				string path = Path.Combine(LanvariaApp.TempDirectory, "WebFormSources");
				path = Path.Combine(path, Data.Id.ToString());
				if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					path = path = path + Path.DirectorySeparatorChar;
				}
				return path;
			}
			return null;
		}
		/// <summary>
		/// The plain concatenation relies on GetScriptHtmlDir ending in a separator. If that folder
		/// were null, only the bare file name would remain, so PrepareBrowserBySource calls this
		/// only after checking the folder.
		/// </summary>
		protected string GetFileName()
		{
			string fullfilename = GetScriptHtmlDir() + WebFormSource.FileName;
			return fullfilename;
		}
		/// <summary>
		/// The same file name as in GetFileName, but inside this form's temp folder, or null when
		/// the form has no data.
		/// </summary>
		protected string GetTempFileName()
		{
			string tempdir = GetTempFileDir();
			if (tempdir != null)
			{
				return tempdir + WebFormSource.FileName;
			}
			else
			{
				return null;
			}
		}
	}
}
