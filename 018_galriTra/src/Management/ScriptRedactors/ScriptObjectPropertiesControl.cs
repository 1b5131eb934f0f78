/*
 * Hosts one of three property editors for a selected script object and wraps it with Save, Cancel,
 * Check and mode buttons. UpdateInfo reads the object's Type2 and picks the editor: a form
 * designer for dialog forms, a web form designer for web forms, or a plugin property control for
 * plugin forms, plugins and visual forms. The chosen editor becomes m_CurrentCtrl, and most
 * members then act on it. The Script and SelectedObject setters push data into that editor. The
 * SelectedObject getter copies the editor's data back into the object, which is what Save relies
 * on. The web designer is built in the constructor, while the other two editors are created on
 * first use and reused.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Plugins;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using galriTra.Controls;
using galriTra.FormDesigner;
using galriTra.WebFormDesigner;
using galriTra.Management.ScriptRedactors.Common;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// Embedded, client-driven editor panel; the host calls UpdateInfo after setting Script and
	/// SelectedObject, then ClientShow/ClientHide, and listens to OnExit for both Save and Cancel.
	/// </summary>
	public class ScriptObjectPropertiesControl : UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		public event handler_Exit OnExit;

		/// <summary>
		/// Write-only; only a FormCtrl or IWebFormCtrl current editor receives the script here,
		/// while the plugin control gets it as ScriptH in the SelectedObject setter and UpdateInfo.
		/// </summary>
		public CScriptHandle Script
		{
			set
			{
				this.m_Script = value;
				if (this.m_CurrentCtrl is FormCtrl)
				{
					(this.m_CurrentCtrl as FormCtrl).Script = value;
					return;
				}
				if (this.m_CurrentCtrl is IWebFormCtrl)
				{
					(this.m_CurrentCtrl as IWebFormCtrl).Script = value;
				}
			}
		}

		/// <summary>
		/// The stored object must be a CObjectH, since Type2 is read from the cast result without a
		/// null check.
		/// </summary>
		public CObject SelectedObject
		{
			// Before returning the stored object, the getter writes the current editor's edited
			// data into its Properties. If the current control is not the matching editor type,
			// the local stays null and Properties is set to null.
			get
			{
				CObjectH cObjectH = this.m_SelectedObject as CObjectH;
				EObjectH eobjectH = (EObjectH)cObjectH.Type2;
				if (eobjectH == EObjectH.DlgForm)
				{
					DataForm dataForm = null;
					if (this.m_CurrentCtrl is FormCtrl)
					{
						dataForm = (this.m_CurrentCtrl as FormCtrl).SelectedObject;
					}
					CObjectHDlgForm cobjectHDlgForm = this.m_SelectedObject as CObjectHDlgForm;
					if (cobjectHDlgForm != null)
					{
						cobjectHDlgForm.Properties = dataForm;
					}
					return this.m_SelectedObject;
				}
				if (eobjectH != EObjectH.DlgWebForm)
				{
					if (eobjectH != EObjectH.DlgPluginForm)
					{
						if (eobjectH != EObjectH.Plugin)
						{
							if (eobjectH != EObjectH.VisualForm)
							{
								return this.m_SelectedObject;
							}
							// VisualForm and Plugin share the PluginPropertyControl editor and
							// only differ in the wrapper type that receives the data.
							CPluginModuleParamData pluginProperties = null;
							if (this.m_CurrentCtrl is PluginPropertyControl)
							{
								pluginProperties = (this.m_CurrentCtrl as PluginPropertyControl).SelectedObject;
							}
							CObjectHVisualForm cobjectHVisualForm = this.m_SelectedObject as CObjectHVisualForm;
							if (cobjectHVisualForm != null)
							{
								cobjectHVisualForm.Properties = pluginProperties;
							}
							return this.m_SelectedObject;
						}
						else
						{
							CPluginModuleParamData pluginProperties = null;
							if (this.m_CurrentCtrl is PluginPropertyControl)
							{
								pluginProperties = (this.m_CurrentCtrl as PluginPropertyControl).SelectedObject;
							}
							CObjectHPlugin cobjectHPlugin = this.m_SelectedObject as CObjectHPlugin;
							if (cobjectHPlugin != null)
							{
								cobjectHPlugin.Properties = pluginProperties;
							}
							return this.m_SelectedObject;
						}
					}
					else
					{
						CPluginModuleParamData pluginProperties = null;
						if (this.m_CurrentCtrl is PluginPropertyControl)
						{
							pluginProperties = (this.m_CurrentCtrl as PluginPropertyControl).SelectedObject;
						}
						CObjectHDlgPluginForm cobjectHDlgPluginForm = this.m_SelectedObject as CObjectHDlgPluginForm;
						if (cobjectHDlgPluginForm != null)
						{
							cobjectHDlgPluginForm.Properties = pluginProperties;
						}
						return this.m_SelectedObject;
					}
				}
				else
				{
					DataWebForm dataWebForm = null;
					if (this.m_CurrentCtrl is IWebFormCtrl)
					{
						dataWebForm = (this.m_CurrentCtrl as IWebFormCtrl).SelectedObject;
					}
					CObjectHDlgWebForm cobjectHDlgWebForm = this.m_SelectedObject as CObjectHDlgWebForm;
					if (cobjectHDlgWebForm != null)
					{
						cobjectHDlgWebForm.Properties = dataWebForm;
					}
					return this.m_SelectedObject;
				}
			}
			// Only loads data into m_CurrentCtrl when it already is the matching editor type;
			// switching editors is done by UpdateInfo, not here.
			set
			{
				this.m_SelectedObject = value;
				CObjectH cobjectH = this.m_SelectedObject as CObjectH;
				switch ((EObjectH)cobjectH.Type2)
				{
				case EObjectH.DlgForm:
				{
					CObjectHDlgForm cobjectHDlgForm = cobjectH as CObjectHDlgForm;
					if (cobjectHDlgForm != null && this.m_CurrentCtrl is FormCtrl)
					{
						(this.m_CurrentCtrl as FormCtrl).SelectedObject = cobjectHDlgForm.Properties;
						return;
					}
					return;
				}
				case EObjectH.DlgWebForm:
				{
					CObjectHDlgWebForm cobjectHDlgWebForm = cobjectH as CObjectHDlgWebForm;
					if (cobjectHDlgWebForm != null)
					{
						IWebFormCtrl webFormCtrl = this.m_CurrentCtrl as IWebFormCtrl;
						if (webFormCtrl != null)
						{
							webFormCtrl.SelectedObject = cobjectHDlgWebForm.Properties;
							webFormCtrl.WebFormSource = cobjectHDlgWebForm.Source;
							return;
						}
					}
					return;
				}
				case EObjectH.DlgPluginForm:
				{
					CObjectHDlgPluginForm cobjectHDlgPluginForm = cobjectH as CObjectHDlgPluginForm;
					// For all three plugin-backed types, ScriptH is set before SelectedForm and
					// SelectedObject, in the same order UpdateInfo uses.
					if (cobjectHDlgPluginForm != null && this.m_CurrentCtrl is PluginPropertyControl)
					{
						(this.m_CurrentCtrl as PluginPropertyControl).ScriptH = this.m_Script;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedForm = cobjectHDlgPluginForm.PluginModuleForm;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedObject = cobjectHDlgPluginForm.Properties;
						return;
					}
					return;
				}
				case EObjectH.Plugin:
				{
					CObjectHPlugin cobjectHPlugin = cobjectH as CObjectHPlugin;
					if (cobjectHPlugin != null && this.m_CurrentCtrl is PluginPropertyControl)
					{
						(this.m_CurrentCtrl as PluginPropertyControl).ScriptH = this.m_Script;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedForm = cobjectHPlugin.PluginModuleForm;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedObject = cobjectHPlugin.Properties;
						return;
					}
					return;
				}
				case EObjectH.VisualForm:
				{
					CObjectHVisualForm cobjectHVisualForm = cobjectH as CObjectHVisualForm;
					if (cobjectHVisualForm != null && this.m_CurrentCtrl is PluginPropertyControl)
					{
						(this.m_CurrentCtrl as PluginPropertyControl).ScriptH = this.m_Script;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedForm = cobjectHVisualForm.ModuleForm;
						(this.m_CurrentCtrl as PluginPropertyControl).SelectedObject = cobjectHVisualForm.Properties;
					}
					return;
				}
				}
			}
		}

		public bool IsPropertiesModified
		{
			get
			{
				// The flag of the editor that is the current control is returned; the plugin
				// editor's flag is used when neither designer is current.
				if (this.m_FormDesigner != null && this.m_CurrentCtrl == this.m_FormDesigner)
				{
					return this.m_FormDesigner.IsModified;
				}
				if (this.m_WebDesignerCtrl != null && this.m_CurrentCtrl == (this.m_WebDesignerCtrl as Control))
				{
					return this.m_WebDesignerCtrl.IsModified;
				}
				return this.m_PluginProperty != null && this.m_PluginProperty.IsModified;
			}
		}

		/// <summary>
		/// Button tags 0 to 3 given here are the values switched on in ButtonBar_OnButtonPressed
		/// and used by UpdateModeButtonText.
		/// </summary>
		public ScriptObjectPropertiesControl(EColorGroup cg)
		{
			this.InitializeComponent();
			// SetLanguage runs right after InitializeComponent because it writes to the Label that
			// method creates.
			this.SetLanguage();
			this.m_ColorGroup = cg;
			this.ButtonBar.ColorGroup = this.m_ColorGroup;
			// The web designer is created eagerly, so the CanPreview check below can call it
			// without a null test.
			this.InitWebDesigner();
			string text = Lang.Get("cli.buttons.save", "Сохранить");
			this.ButtonBar.RightButtons.Add(new ButtonProperty(text, "Enter", Keys.Return, 0));
			text = Lang.Get("cli.buttons.cancel", "Отмена");
			this.ButtonBar.RightButtons.Add(new ButtonProperty(text, "Esc", Keys.Escape, 1));
			text = Lang.Get("cli.buttons.check", "Проверить");
			// Check and mode buttons are kept as fields and shown or hidden later through
			// UpdateCheckButtonVisible and UpdateModeButtonVisible; the mode button starts hidden.
			this.BPCheck = new ButtonProperty(text, "", Keys.None, 2);
			text = Lang.Get("cli.buttons.consistence", "Содержимое");
			this.BPMode = new ButtonProperty(text, "", Keys.None, 3);
			if (this.m_WebDesignerCtrl.CanPreview())
			{
				this.ButtonBar.LeftButtons.Add(this.BPCheck);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ButtonBar = new lanvariaButtonBar();
			this.MainPanel = new Panel();
			this.Label = new lanvariaLabel();
			this.MainPanel.SuspendLayout();
			base.SuspendLayout();
			this.ButtonBar.BackColor = Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = EColorGroup.Brown;
			this.ButtonBar.Dock = DockStyle.Bottom;
			this.ButtonBar.Location = new Point(0, 245);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.Size = new Size(504, 59);
			this.ButtonBar.TabIndex = 1;
			this.ButtonBar.OnButtonPressed += this.ButtonBar_OnButtonPressed;
			this.MainPanel.Controls.Add(this.Label);
			this.MainPanel.Dock = DockStyle.Fill;
			this.MainPanel.Location = new Point(0, 0);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new Size(504, 245);
			this.MainPanel.TabIndex = 2;
			this.Label.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Top) | AnchorStyles.Left) | AnchorStyles.Right;
			this.Label.Location = new Point(56, 104);
			this.Label.Name = "Label";
			this.Label.Size = new Size(392, 24);
			this.Label.TabIndex = 1;
			this.Label.Text = "#Элемент не найден";
			this.Label.TextAlign = ContentAlignment.MiddleCenter;
			this.Label.TextRendering = CGraphic.TextRenderingHint;
			base.Controls.Add(this.MainPanel);
			base.Controls.Add(this.ButtonBar);
			base.Name = "ScriptObjectPropertiesControl";
			base.Size = new Size(504, 304);
			this.MainPanel.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// The key is the prefix plus a suffix, for example
		/// "cli.modules.admin.scripts.elementnotfound"; the second argument is the fallback text
		/// used by Lang.Get.
		/// </summary>
		private void SetLanguage()
		{
			this.Label.Text = Lang.Get(this.m_LangPref + "elementnotfound", "Элемент не найден");
		}

		/// <summary>
		/// The web editor fills MainPanel and is brought in front of the placeholder label, which
		/// stays underneath all editors.
		/// </summary>
		private void InitWebDesigner()
		{
			this.m_WebDesignerCtrl = ScriptObjectPropertiesControl.CreateWebCtrl();
			Control control = this.m_WebDesignerCtrl as Control;
			control.Dock = DockStyle.Fill;
			control.Parent = this.MainPanel;
			control.BringToFront();
			this.m_WebDesignerCtrl.ColorBack = Color.White;
		}

		/// <summary>
		/// Every editor is docked Fill in MainPanel, so the one brought to front is the one seen;
		/// earlier editors are not hidden here. Types other than the five handled leave
		/// m_CurrentCtrl unchanged.
		/// </summary>
		public void UpdateInfo()
		{
			EObjectH eobjectH = (EObjectH)this.m_SelectedObject.Type2;
			if (eobjectH == EObjectH.DlgForm)
			{
				// The form designer is built once, wired to its Designer, and styled with the
				// client colors; later calls only reload script and data.
				if (this.m_FormDesigner == null)
				{
					Designer designer = new Designer();
					this.m_FormDesigner = new FormCtrl(designer);
					designer.Init(this.m_FormDesigner);
					this.m_FormDesigner.Dock = DockStyle.Fill;
					this.m_FormDesigner.Parent = this.MainPanel;
					this.m_FormDesigner.BringToFront();
					this.m_FormDesigner.ColorBack = ClientColors.c_FormDesignerBack;
					this.m_FormDesigner.ColorGroupOpenBack = ClientColors.c_FormDesignerGroupOpenBack;
					this.m_FormDesigner.ColorGroupTriangle = ClientColors.c_FormDesignerGroupTriangle;
					this.m_FormDesigner.ColorCellSelectedBack = ClientColors.c_FormDesignerCellSelectedBack;
					this.m_FormDesigner.ColorCellAddBack = ClientColors.c_FormDesignerCellAddBack;
					this.m_FormDesigner.ColorCellAddSelectedBack = ClientColors.c_FormDesignerCellAddSelectedBack;
					this.m_FormDesigner.ColorElementDisabledBack = ClientColors.c_FormDesignerElementDisabledBack;
					this.m_FormDesigner.ColorCellBorder = ClientColors.c_FormDesignerCellBorder;
					this.m_FormDesigner.ColorCellSelectedBorder = ClientColors.c_FormDesignerSelectedBorder;
					this.m_FormDesigner.ColorElementBorder = ClientColors.c_FormDesignerElementBorder;
					this.m_FormDesigner.ColorText = ClientColors.c_FormDesignerText;
					this.m_FormDesigner.ColorGroupText = ClientColors.c_FormDesignerGroupText;
					this.m_FormDesigner.ColorElementText = ClientColors.c_FormDesignerElementText;
					this.m_FormDesigner.ColorElementDisabledText = ClientColors.c_FormDesignerElementDisabledText;
					this.m_FormDesigner.ColorElementSubscriptionText = ClientColors.c_FormDesignerElementSubscriptionText;
				}
				this.m_FormDesigner.Script = this.m_Script;
				// The cast result is used directly, so a DlgForm-typed object must be a
				// CObjectHDlgForm.
				this.m_FormDesigner.SelectedObject = (this.m_SelectedObject as CObjectHDlgForm).Properties;
				this.m_FormDesigner.ColorGroup = this.m_ColorGroup;
				this.m_CurrentCtrl = this.m_FormDesigner;
				this.m_CurrentCtrl.Show();
				this.m_CurrentCtrl.BringToFront();
				return;
			}
			if (eobjectH != EObjectH.DlgWebForm)
			{
				if (eobjectH != EObjectH.DlgPluginForm)
				{
					if (eobjectH != EObjectH.Plugin && eobjectH != EObjectH.VisualForm)
					{
						return;
					}
					// One PluginPropertyControl instance is shared by Plugin, VisualForm and
					// DlgPluginForm objects.
					if (this.m_PluginProperty == null)
					{
						this.m_PluginProperty = new PluginPropertyControl(this.m_ColorGroup);
						this.m_PluginProperty.Dock = DockStyle.Fill;
						this.m_PluginProperty.Parent = this.MainPanel;
						this.m_PluginProperty.BringToFront();
					}
					this.m_PluginProperty.ScriptH = this.m_Script;
					if (eobjectH == EObjectH.VisualForm)
					{
						this.m_PluginProperty.SelectedForm = (this.m_SelectedObject as CObjectHVisualForm).ModuleForm;
						this.m_PluginProperty.SelectedObject = (this.m_SelectedObject as CObjectHVisualForm).Properties;
					}
					else
					{
						this.m_PluginProperty.SelectedForm = (this.m_SelectedObject as CObjectHPlugin).PluginModuleForm;
						this.m_PluginProperty.SelectedObject = (this.m_SelectedObject as CObjectHPlugin).Properties;
					}
					// ParentForm is dereferenced, so this path needs the control to be hosted on a
					// form.
					this.ParentForm.BringToFront();
					this.m_PluginProperty.BringToFront();
					// RefreshTables runs after the script, form and data are assigned so the
					// tables reflect the new object.
					this.m_PluginProperty.RefreshTables();
					this.m_CurrentCtrl = this.m_PluginProperty;
					this.m_CurrentCtrl.Show();
					this.m_CurrentCtrl.BringToFront();
					return;
				}
				else
				{
					if (this.m_PluginProperty == null)
					{
						this.m_PluginProperty = new PluginPropertyControl(this.m_ColorGroup);
						this.m_PluginProperty.Dock = DockStyle.Fill;
						this.m_PluginProperty.Parent = this.MainPanel;
						this.m_PluginProperty.BringToFront();
					}
					this.m_PluginProperty.ScriptH = this.m_Script;
					this.m_PluginProperty.SelectedForm = (this.m_SelectedObject as CObjectHDlgPluginForm).PluginModuleForm;
					this.m_PluginProperty.SelectedObject = (this.m_SelectedObject as CObjectHDlgPluginForm).Properties;
					this.ParentForm.BringToFront();
					this.m_PluginProperty.BringToFront();
					this.m_PluginProperty.RefreshTables();
					this.m_CurrentCtrl = this.m_PluginProperty;
					this.m_CurrentCtrl.Show();
					this.m_CurrentCtrl.BringToFront();
				}
			}
			else
			{
				// The constructor already creates the web designer, so this branch only recreates
				// it if the field was cleared.
				if (this.m_WebDesignerCtrl == null)
				{
					this.InitWebDesigner();
				}
				this.m_WebDesignerCtrl.Script = this.m_Script;
				this.m_WebDesignerCtrl.SelectedObject = (this.m_SelectedObject as CObjectHDlgWebForm).Properties;
				this.m_WebDesignerCtrl.WebFormSource = (this.m_SelectedObject as CObjectHDlgWebForm).Source;
				this.m_WebDesignerCtrl.ColorGroup = this.m_ColorGroup;
				this.m_CurrentCtrl = (this.m_WebDesignerCtrl as Control);
				this.m_CurrentCtrl.Show();
				this.m_CurrentCtrl.BringToFront();
				return;
			}
		}

		/// <summary>
		/// For web forms the designer's DOM is saved to its temp store first; then the
		/// SelectedObject getter copies each editor's data into the object, and the self-assignment
		/// keeps the same reference.
		/// </summary>
		public void Save()
		{
			if ((EObjectH)this.m_SelectedObject.Type2 == EObjectH.DlgWebForm)
			{
				this.m_WebDesignerCtrl.SaveCurrentDomDocumentToTemp();
			}
			this.m_SelectedObject = this.SelectedObject;
		}

		/// <summary>
		/// Tag 0 saves then raises OnExit, tag 1 raises OnExit without saving, tag 2 previews or
		/// opens the design view, tag 3 switches the web designer's browser mode.
		/// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			int button = (int)Tag;
			switch (button)
			{
			case 0:
				this.Save();
				if (this.OnExit != null)
				{
					this.OnExit();
					return;
				}
				break;
			case 1:
				if (this.OnExit != null)
				{
					this.OnExit();
					return;
				}
				break;
			case 2:
				// Check does nothing until UpdateInfo has chosen an editor, and only when that
				// editor matches the object's type.
				if (this.m_CurrentCtrl != null)
				{
					EObjectH eobjectH = (EObjectH)this.m_SelectedObject.Type2;
					switch (eobjectH)
					{
					case EObjectH.DlgForm:
						if (this.m_CurrentCtrl == this.m_FormDesigner)
						{
							FormPreview formPreview = new FormPreview(this.m_FormDesigner.SelectedObject, this.m_Script);
							formPreview.SwitchEnabled = false;
							formPreview.ShowDialog();
							formPreview.Dispose();
						}
						break;
					case EObjectH.DlgWebForm:
						if (this.m_CurrentCtrl == this.m_WebDesignerCtrl && this.m_WebDesignerCtrl.CanPreview())
						{
							string text = null;
							// The live DOM is read from the designer into text and passed by
							// reference to the preview, so unsaved edits are previewed.
							this.m_WebDesignerCtrl.GetCurrentDom(ref text);
							IWebFormPreview webFormPreview = ScriptObjectPropertiesControl.CreateWebForm(this.m_WebDesignerCtrl.SelectedObject, this.m_WebDesignerCtrl.WebFormSource, this.m_WebDesignerCtrl.Script, ref text);
							Form form = webFormPreview as Form;
							webFormPreview.SwitchEnabled = false;
							// A failure inside ShowDialog is reported as a warning, with the
							// localized key falling back to the built-in text, and the preview
							// form is disposed in every case.
							try
							{
								form.ShowDialog();
							}
							catch
							{
								string message = "Слишком быстрое повторное нажатие кнопки «Просмотр»\nПовторите попытку";
								message = Lang.Get(this.m_LangPref + "notify.toofastpreview", message);
								ClientStatic.Notify.ShowWarning(message);
							}
							finally
							{
								form.Dispose();
							}
						}
						break;
					case EObjectH.DlgPluginForm:
					{
						CObjectH cobjectH = this.m_SelectedObject as CObjectH;
						CObjectHDlgPluginForm cobjectHDlgPluginForm = cobjectH as CObjectHDlgPluginForm;
						Guid id = cobjectHDlgPluginForm.PluginModuleForm.Module.Id;
						// A loader already registered for the module id is reused; otherwise the
						// plugin list is searched for the same id and loaded from BasePath
						// combined with its relative path.
						PluginLoader pluginLoader = PluginWrapper.GetPluginLoader(id);
						if (pluginLoader == null)
						{
							ArrayList pluginInfos = ClientStatic.GetPluginInfos();
							for (int i = 0; i < pluginInfos.Count; i++)
							{
								CPluginInfo cpluginInfo = pluginInfos[i] as CPluginInfo;
								if (cpluginInfo.Id == id)
								{
									int defaultRegLoadType = PluginWrapper.DefaultRegLoadType;
									string pluginPath = Path.Combine(PluginWrapper.BasePath, cpluginInfo.Path);
									pluginLoader = PluginWrapper.GetPluginLoader(pluginPath, defaultRegLoadType, (int)cpluginInfo.LogMode);
									// A successful load leaves the loop with a loader; a failed
									// load for the matching plugin warns and returns at once, so
									// the later not-registered warning is only for ids missing
									// from the list.
									if (pluginLoader != null)
									{
										break;
									}
									string message = "Модуль не удалось загрузить.\nПодробно в plugin-логе.";
									message = Lang.Get(this.m_LangPref + "notify.loaderror", message);
									ClientStatic.Notify.ShowWarning(message);
									return;
								}
							}
						}
						if (pluginLoader == null)
						{
							string message = "Модуль не зарегистрирован";
							message = Lang.Get(this.m_LangPref + "notify.notregistered", message);
							ClientStatic.Notify.ShowWarning(message);
							return;
						}
						// Builds the design request XML, inserting the module id and the form key
						// as attribute values, and hands it to the plugin loader's ShowDesign.
						string xml = string.Concat(new object[]
						{
							"<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<oktellxmlmapper version=\"80710\">\r\n\t<data name=\"design\" count=\"1\">\r\n\t <property_set name=\"showformdesign\">\r\n\t   <property_simple key=\"idplugin\" value=\"",
							id,
							"\" />\r\n\t   <property_simple key=\"idform\" value=\"",
							cobjectHDlgPluginForm.PluginModuleForm.Form.Key,
							"\" />\r\n\t  </property_set>\r\n\t</data>\r\n</oktellxmlmapper>"
						});
						pluginLoader.ShowDesign(xml);
						break;
					}
					}
				}
				break;
			case 3:
				// Acts only while the web designer is the current editor for a web form object.
				if (this.m_CurrentCtrl != null && (EObjectH)this.m_SelectedObject.Type2 == EObjectH.DlgWebForm && this.m_CurrentCtrl == this.m_WebDesignerCtrl)
				{
					string contentsCaption = Lang.Get("cli.buttons.consistence", "Содержимое");
					// The caption is compared with the localized contents text; only on a match is
					// the designer switched to source mode, and any other caption leaves it
					// unchanged.
					if (this.BPMode.Name == contentsCaption)
					{
						this.m_WebDesignerCtrl.BrowserMode = EBrowserModes.Sources;
					}
				}
				break;
			}
		}

		/// <summary>
		/// The Contains checks make repeated calls harmless: no duplicate button is added and
		/// removing an absent one is skipped. The bar is refreshed and resized either way.
		/// </summary>
		public void UpdateModeButtonVisible(bool ShowMode)
		{
			if (ShowMode)
			{
				if (!this.ButtonBar.LeftButtons.Contains(this.BPMode))
				{
					this.ButtonBar.LeftButtons.Add(this.BPMode);
				}
			}
			else if (this.ButtonBar.LeftButtons.Contains(this.BPMode))
			{
				this.ButtonBar.LeftButtons.Remove(this.BPMode);
			}
			this.ButtonBar.RefreshButtonsLeft();
			this.ButtonBar.ResizeButtons();
		}

		public void UpdateCheckButtonVisible(bool show)
		{
			if (show)
			{
				if (!this.ButtonBar.LeftButtons.Contains(this.BPCheck))
				{
					this.ButtonBar.LeftButtons.Add(this.BPCheck);
				}
			}
			else if (this.ButtonBar.LeftButtons.Contains(this.BPCheck))
			{
				this.ButtonBar.LeftButtons.Remove(this.BPCheck);
			}
			this.ButtonBar.RefreshButtonsLeft();
			this.ButtonBar.ResizeButtons();
		}

		/// <summary>
		/// 3 is the tag given to BPMode in the constructor.
		/// </summary>
		public void UpdateModeButtonText(string text)
		{
			this.ButtonBar.ChangeButtonName(3, text);
		}

		/// <summary>
		/// Needs the editor for the object's type to exist already: for DlgForm and DlgPluginForm
		/// the field is only set by UpdateInfo. Plugin and VisualForm objects leave the buttons as
		/// they are.
		/// </summary>
		public void ClientShow()
		{
			EObjectH eobjectH = (EObjectH)this.m_SelectedObject.Type2;
			if (eobjectH != EObjectH.DlgForm)
			{
				if (eobjectH != EObjectH.DlgWebForm)
				{
					if (eobjectH == EObjectH.DlgPluginForm)
					{
						this.m_PluginProperty.Show();
						this.UpdateModeButtonVisible(false);
						this.UpdateCheckButtonVisible(true);
					}
				}
				else
				{
					(this.m_WebDesignerCtrl as Control).Show();
					// For web forms the mode and check buttons follow the designer's own
					// abilities; the other dialog types hide mode and show check.
					this.UpdateModeButtonVisible(this.m_WebDesignerCtrl.CanShowSource());
					this.UpdateCheckButtonVisible(this.m_WebDesignerCtrl.CanPreview());
				}
			}
			else
			{
				this.m_FormDesigner.Show();
				this.UpdateModeButtonVisible(false);
				this.UpdateCheckButtonVisible(true);
			}
			// After the visible state is set, the current editor gets its own ClientShow notice.
			if (this.m_CurrentCtrl is IClientControl)
			{
				(this.m_CurrentCtrl as IClientControl).ClientShow();
			}
		}

		/// <summary>
		/// Runs in the reverse order of ClientShow: the current editor is notified first, then the
		/// type-specific editor is hidden.
		/// </summary>
		public void ClientHide()
		{
			if (this.m_CurrentCtrl is IClientControl)
			{
				(this.m_CurrentCtrl as IClientControl).ClientHide();
			}
			EObjectH eobjectH = (EObjectH)this.m_SelectedObject.Type2;
			if (eobjectH != EObjectH.DlgForm)
			{
				if (eobjectH != EObjectH.DlgWebForm)
				{
					if (eobjectH != EObjectH.DlgPluginForm)
					{
						return;
					}
					this.m_PluginProperty.Hide();
				}
				else
				{
					(this.m_WebDesignerCtrl as Control).Hide();
				}
				return;
			}
			this.m_FormDesigner.Hide();
		}

		/// <summary>
		/// Keyboard and mouse wheel events from the main form are passed on only when the current
		/// editor implements the matching interface; otherwise they are dropped.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (this.m_CurrentCtrl is IClientKeyDown)
			{
				(this.m_CurrentCtrl as IClientKeyDown).KeyDownFromMainForm(e);
			}
		}

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			if (this.m_CurrentCtrl is IoktellMouseWheel)
			{
				(this.m_CurrentCtrl as IoktellMouseWheel).MouseWheelFromMainForm(e);
			}
		}

		/// <summary>
		/// Browser type 1 or 2 selects the WebFormDesigner classes and any other value the
		/// WebFormDesignerCef classes; each designer is initialized with its control before use.
		/// </summary>
		private static IWebFormCtrl CreateWebCtrl()
		{
			int browserType = ClientStatic.GetBrowserType();
			int num = browserType;
			if (num == 1 || num == 2)
			{
				galriTra.WebFormDesigner.WebDesigner webDesigner = new galriTra.WebFormDesigner.WebDesigner();
				galriTra.WebFormDesigner.WebFormCtrl webFormCtrl = new galriTra.WebFormDesigner.WebFormCtrl(webDesigner);
				webDesigner.Init(webFormCtrl);
				return webFormCtrl;
			}
			galriTra.WebFormDesignerCef.WebDesigner webDesigner2 = new galriTra.WebFormDesignerCef.WebDesigner();
			galriTra.WebFormDesignerCef.WebFormCtrl webFormCtrl2 = new galriTra.WebFormDesignerCef.WebFormCtrl(webDesigner2);
			webDesigner2.Init(webFormCtrl2);
			return webFormCtrl2;
		}

		/// <summary>
		/// Uses the same browser-type mapping as CreateWebCtrl, so the preview is built by the same
		/// family as the designer whose DOM it receives.
		/// </summary>
		private static IWebFormPreview CreateWebForm(DataWebForm Data, CWebFormSource WebFormSource, CScriptHandle Script, ref string sDom)
		{
			int browserType = ClientStatic.GetBrowserType();
			int num = browserType;
			if (num != 1 && num != 2)
			{
				return new galriTra.WebFormDesignerCef.WebFormPreview(Data, WebFormSource, Script, ref sDom);
			}
			return new galriTra.WebFormDesigner.WebFormPreview(Data, WebFormSource, Script, ref sDom);
		}

		/// <summary>
		/// Prefix for the localization keys of this control's label and warnings.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.";

		/// <summary>
		/// Editor last chosen by UpdateInfo; null until then, and the target of the getter,
		/// setters, Check and event forwarding.
		/// </summary>
		private Control m_CurrentCtrl;

		private FormCtrl m_FormDesigner;

		private IWebFormCtrl m_WebDesignerCtrl;

		private PluginPropertyControl m_PluginProperty;

		private Panel MainPanel;

		private lanvariaLabel Label;

		private lanvariaButtonBar ButtonBar;

		private CScriptHandle m_Script;

		/// <summary>
		/// Held as CObject but read as CObjectH, whose Type2 drives every type switch in this
		/// class.
		/// </summary>
		private CObject m_SelectedObject;

		private Container components;

		/// <summary>
		/// Passed to the button bar and to each editor when it is created or updated.
		/// </summary>
		protected EColorGroup m_ColorGroup;

		private ButtonProperty BPCheck;

		private ButtonProperty BPMode;
	}
}
