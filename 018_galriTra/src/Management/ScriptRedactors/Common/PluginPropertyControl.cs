/*
 * Shows and edits the input and output parameter values of one selected plugin module form in two
 * sortable grids inside a user control. RefreshTables reads the form's parameter definitions and
 * turns each into a GridFields row, filling in any value already stored in the selected
 * CPluginModuleParamData. Definitions come from the WebCRM form and method lists, or as XML from a
 * server call or a plugin loaded on this client. The caller sets ScriptH, SelectedForm and
 * SelectedObject before RefreshTables, because rows read the object's Input and Output lists.
 * Editing a value cell opens an argument, SQL or variable dialog, or a combo box of fixed choices.
 * Each accepted edit replaces the stored parameter under its key and may raise IsModified.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using lanvaria.Service.ScriptLogicSpace;
using System.Drawing.Drawing2D;
using lanvaria.Classes;
using lanvaria.Plugins;

namespace galriTra.Management.ScriptRedactors.Common
{
	/// <summary>
	/// User control with an input panel docked on top, a dotted splitter and an output panel
	/// filling the rest. It implements IClientControl so the host can call ClientShow, which resets
	/// the panel split.
	/// </summary>
	public class PluginPropertyControl : System.Windows.Forms.UserControl, IClientControl
	{
		private System.Windows.Forms.Panel PanelInput;
		private lanvariaLabel lblInputHeader;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel PanelOutput;
		private lanvariaLabel lblOutputHeader;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Color group given to the constructor. It replaces the Green set by the designer on both
		/// grids and all three editors, sets the splitter pen color and is passed to every dialog
		/// opened from here.
		/// </summary>
		private EColorGroup m_ColorGroup;

		/// <summary>
		/// Write-only script handle passed on to each ArgumentForm and DBForm this control opens,
		/// so it must be set before any edit starts.
		/// </summary>
		private CScriptHandle m_ScriptH;
		public CScriptHandle ScriptH { set { m_ScriptH = value; } }

		/// <summary>
		/// Form whose parameters are listed. RefreshTables reads its Module.Id and Form.Key, and
		/// shows a warning instead of loading when either is missing.
		/// </summary>
		private CPluginModuleForm m_SelectedForm = null;
		public CPluginModuleForm SelectedForm { set { m_SelectedForm = value; } }

		private CPluginModuleParamData m_SelectedObject = null;
		/// <summary>
		/// The setter keeps the object returned by value.GetAnotherExample(), cast to
		/// CPluginModuleParamData, not the argument itself. Callers must read edits back through
		/// this getter. A null value gives a new empty object, and either way IsModified is
		/// cleared.
		/// </summary>
		public CPluginModuleParamData SelectedObject { 
			get { return m_SelectedObject; }
			set {
				if (value != null)
					m_SelectedObject = value.GetAnotherExample() as CPluginModuleParamData;
				else
					m_SelectedObject = new CPluginModuleParamData();
				m_IsModified = false;
			}
		}

		/// <summary>
		/// Raised when an editor replaces a stored parameter or RefreshTables drops one the plugin
		/// no longer defines. Only the SelectedObject setter clears it.
		/// </summary>
		private bool m_IsModified = false;
		public bool IsModified { get { return m_IsModified; } }

		/// <summary>
		/// Key prefix for every Lang.Get lookup in the outer class. Each lookup also passes a
		/// Russian fallback text.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.plugins.";
		private lanvariaGridUI gridInput;
		private lanvariaGridUI gridOutput;
		private ORepositoryItemButtonEdit btnEditInput;
		private ORepositoryItemComboBox cbxEditInput;
		private OGrid2.CDataColumn colKeyInput;
		private OGrid2.CDataColumn colNameInput;
		private OGrid2.CDataColumn colTypeInput;
		private OGrid2.CDataColumn colDescriptionInput;
		private OGrid2.CDataColumn colValueInput;
		private ORepositoryItemButtonEdit btnEditOutput;
		private OGrid2.CDataColumn colKeyOutput;
		private OGrid2.CDataColumn colNameOutput;
		private OGrid2.CDataColumn colTypeOutput;
		private OGrid2.CDataColumn colDescriptionOutput;
		private OGrid2.CDataColumn colValueOutput;


		/// <summary>
		/// Order matters here. InitializeComponent creates the grids, InitializeGridControl then
		/// creates the columns and editors, and SetLanguage needs those columns before it can set
		/// their captions. The color group is applied last so that it overrides the designer's
		/// Green.
		/// </summary>
		public PluginPropertyControl(EColorGroup cg)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
			InitializeGridControl();

			SetLanguage();
			m_ColorGroup = cg;
			gridInput.ColorGroup = m_ColorGroup;
			gridOutput.ColorGroup = m_ColorGroup;

			btnEditInput.UseColorGroup = true;
			btnEditInput.ColorGroup = m_ColorGroup;

			cbxEditInput.UseColorGroup = true;
			cbxEditInput.ColorGroup = m_ColorGroup;

			btnEditOutput.UseColorGroup = true;
			btnEditOutput.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Builds five columns per grid in code: a hidden key column plus visible name, type,
		/// description and value columns, each bound by FieldName to a GridFields property. Only
		/// the input grid gets the combo editor and the focus and editor handlers, since fixed-list
		/// choices exist only for inputs.
		/// </summary>
		private void InitializeGridControl()
		{
			btnEditInput = new ORepositoryItemButtonEdit();
			// handle the button press event for RepositoryItemButtonEdit
			btnEditInput.ButtonPressed += new ButtonPressedEventHandler(btnEditInput_ButtonPressed);

			cbxEditInput  = new ORepositoryItemComboBox();
			// set the column with the repository edit
			colKeyInput = new OGrid2.CDataColumn();
			// SetLanguage replaces these captions right after construction.
			colKeyInput.Caption = "#Id";
			colKeyInput.FieldName = "paramKey";
			colKeyInput.Name = "paramKeyInput";
			colKeyInput.Visible = false;

			colNameInput = new OGrid2.CDataColumn();
			colNameInput.Caption = "#Название";
			colNameInput.FieldName = "paramName";
			colNameInput.Name = "paramNameInput";
			colNameInput.Width = 111;
			
			colTypeInput = new OGrid2.CDataColumn();
			colTypeInput.Caption = "#Тип";
			// Bound to paramTypeStr, the localized label computed from paramType, rather than to
			// the enum itself.
			colTypeInput.FieldName = "paramTypeStr";
			colTypeInput.Name = "paramTypeInput";
			colTypeInput.Width = 68;
			
			colDescriptionInput = new OGrid2.CDataColumn();
			colDescriptionInput.Caption = "#Описание";
			colDescriptionInput.FieldName = "paramDescription";
			colDescriptionInput.Name = "paramDescriptionInput";
			colDescriptionInput.Width = 163;
			
			colValueInput = new OGrid2.CDataColumn();
			colValueInput.Caption = "#Значение";
			// The button editor is the default value editor; gridInput_ShowingEditor swaps in the
			// combo box for fixed-list rows.
			colValueInput.ColumnEdit = btnEditInput;
			colValueInput.HideEditor = true;
			colValueInput.FieldName = "paramValue";
			colValueInput.Name = "paramValueInput";
			colValueInput.Width = 120;

			// Focus change and ShowingEditor both choose the value editor from the row's type, and
			// HiddenEditor restores the button editor, so the combo stays attached only while a
			// fixed-list row is being edited.
			gridInput.FocusedRowChanged  += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(this.gridInput_SelectedIndexChanged);
			gridInput.ShowingEditor += new System.ComponentModel.CancelEventHandler(gridInput_ShowingEditor);
			gridInput.HiddenEditor +=new EventHandler(gridInput_HiddenEditor);
			// Combo choices arrive as StrAndId objects through this event and are converted to a
			// stored argument plus display text.
			gridInput.CustomUnboundColumnData += new galriTra.Controls.OGrid2.CustomColumnDataEventHandler(gridInput_CustomUnboundColumnData);
			gridInput.Columns = new OGrid2.CDataColumn[] {
														 colKeyInput,
														 colNameInput,
														 colTypeInput,
														 colDescriptionInput,
														 colValueInput
													 };
			// Rows of the input grid are sorted on the parameter name column.
			gridInput.SortColumn(colNameInput, true);

			btnEditOutput = new ORepositoryItemButtonEdit();
			// handle the button press event for RepositoryItemButtonEdit
			btnEditOutput.ButtonPressed += new ButtonPressedEventHandler(btnEditOutput_ButtonPressed);

			// set the column with the repository edit
			colKeyOutput = new OGrid2.CDataColumn();
			colKeyOutput.Caption = "#Id";
			colKeyOutput.FieldName = "paramKey";
			colKeyOutput.Name = "paramKeyOutput";
			colKeyOutput.Visible = false;

			colNameOutput = new OGrid2.CDataColumn();
			colNameOutput.Caption = "#Название";
			colNameOutput.FieldName = "paramName";
			colNameOutput.Name = "paramNameOutput";
			colNameOutput.Width = 111;
			
			colTypeOutput = new OGrid2.CDataColumn();
			colTypeOutput.Caption = "#Тип";
			colTypeOutput.FieldName = "paramTypeStr";
			colTypeOutput.Name = "paramTypeOutput";
			colTypeOutput.Width = 68;
			
			colDescriptionOutput = new OGrid2.CDataColumn();
			colDescriptionOutput.Caption = "#Описание";
			colDescriptionOutput.FieldName = "paramDescription";
			colDescriptionOutput.Name = "paramDescriptionOutput";
			colDescriptionOutput.Width = 163;
			
			colValueOutput = new OGrid2.CDataColumn();
			colValueOutput.Caption = "#Значение";
			colValueOutput.FieldName = "paramValue";
			colValueOutput.Name = "paramValueOutput";
			// Output values are edited only through btnEditOutput, which allows variables only;
			// the output grid gets no combo or editor-swap handlers.
			colValueOutput.ColumnEdit = btnEditOutput;
			colValueOutput.HideEditor = true;
			colValueOutput.Width = 120;

			gridOutput.Columns = new OGrid2.CDataColumn[] {
															 colKeyOutput,
															 colNameOutput,
															 colTypeOutput,
															 colDescriptionOutput,
															 colValueOutput
														 };
			gridOutput.SortColumn(colNameOutput, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PanelInput = new System.Windows.Forms.Panel();
			this.gridInput = new galriTra.Controls.lanvariaGridUI();
			this.lblInputHeader = new galriTra.Controls.lanvariaLabel();
			this.splitter = new System.Windows.Forms.Splitter();
			this.PanelOutput = new System.Windows.Forms.Panel();
			this.gridOutput = new galriTra.Controls.lanvariaGridUI();
			this.lblOutputHeader = new galriTra.Controls.lanvariaLabel();
			this.PanelInput.SuspendLayout();
			this.PanelOutput.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelInput
			// 
			this.PanelInput.Controls.Add(this.gridInput);
			this.PanelInput.Controls.Add(this.lblInputHeader);
			this.PanelInput.Dock = System.Windows.Forms.DockStyle.Top;
			this.PanelInput.Location = new System.Drawing.Point(0, 0);
			this.PanelInput.Name = "PanelInput";
			this.PanelInput.Size = new System.Drawing.Size(784, 250);
			this.PanelInput.TabIndex = 1;
			// 
			// lblInputHeader
			// 
			this.lblInputHeader.AutoSize = true;
			this.lblInputHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInputHeader.Location = new System.Drawing.Point(16, 16);
			this.lblInputHeader.Name = "lblInputHeader";
			this.lblInputHeader.Size = new System.Drawing.Size(123, 16);
			this.lblInputHeader.TabIndex = 1;
			this.lblInputHeader.Text = "#Входные параметры:";
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter.Location = new System.Drawing.Point(0, 250);
			this.splitter.MinExtra = 100;
			this.splitter.MinSize = 100;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(784, 4);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			this.splitter.Paint +=new System.Windows.Forms.PaintEventHandler(this.splitter_Paint);
			// 
			// PanelOutput
			// 
			this.PanelOutput.Controls.Add(this.gridOutput);
			this.PanelOutput.Controls.Add(this.lblOutputHeader);
			this.PanelOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelOutput.Location = new System.Drawing.Point(0, 254);
			this.PanelOutput.Name = "PanelOutput";
			this.PanelOutput.Size = new System.Drawing.Size(784, 250);
			this.PanelOutput.TabIndex = 3;
			// 
			// lblOutputHeader
			// 
			this.lblOutputHeader.AutoSize = true;
			this.lblOutputHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblOutputHeader.Location = new System.Drawing.Point(16, 8);
			this.lblOutputHeader.Name = "lblOutputHeader";
			this.lblOutputHeader.Size = new System.Drawing.Size(131, 16);
			this.lblOutputHeader.TabIndex = 1;
			this.lblOutputHeader.Text = "#Выходные параметры:";
			// 
			// gridInput
			// 
			this.gridInput.AllowColumnResize = true;
			this.gridInput.AllowSort = true;
			this.gridInput.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.gridInput.BackColor = System.Drawing.Color.White;
			this.gridInput.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridInput.BorderWidth = 1;
			this.gridInput.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridInput.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridInput.DataSource = null;
			this.gridInput.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridInput.HeaderHeight = 22;
			this.gridInput.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridInput.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridInput.LoadColumnWidthFromRegistry = true;
			this.gridInput.Location = new System.Drawing.Point(16, 32);
			this.gridInput.MultiSelect = false;
			this.gridInput.Name = "gridInput";
			this.gridInput.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridInput.Size = new System.Drawing.Size(752, 208);
			this.gridInput.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridInput.TabIndex = 23;
			this.gridInput.TopPixel = 0;
			this.gridInput.TopRowIndex = 0;
			// 
			// gridOutput
			// 
			this.gridOutput.AllowColumnResize = true;
			this.gridOutput.AllowSort = true;
			this.gridOutput.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.gridOutput.BackColor = System.Drawing.Color.White;
			this.gridOutput.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridOutput.BorderWidth = 1;
			this.gridOutput.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridOutput.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridOutput.DataSource = null;
			this.gridOutput.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridOutput.HeaderHeight = 22;
			this.gridOutput.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridOutput.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridOutput.LoadColumnWidthFromRegistry = true;
			this.gridOutput.Location = new System.Drawing.Point(16, 24);
			this.gridOutput.MultiSelect = false;
			this.gridOutput.Name = "gridOutput";
			this.gridOutput.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridOutput.Size = new System.Drawing.Size(752, 208);
			this.gridOutput.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridOutput.TabIndex = 23;
			this.gridOutput.TopPixel = 0;
			this.gridOutput.TopRowIndex = 0;
			// 
			// PluginPropertyControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.PanelOutput);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.PanelInput);
			this.Name = "PluginPropertyControl";
			this.Size = new System.Drawing.Size(784, 504);
			this.PanelInput.ResumeLayout(false);
			this.PanelOutput.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Replaces designer texts with localized ones. Separate i- and o-prefixed keys let input
		/// and output captions be translated independently.
		/// </summary>
		private void SetLanguage()
		{
			lblInputHeader.Text = Lang.Get( m_LangPref + "inputparams", "Входные параметры:" );
			lblOutputHeader.Text = Lang.Get( m_LangPref + "outputparams", "Выходные параметры:" );

			colKeyInput.Caption = Lang.Get( m_LangPref + "iid", "Id" );
			colNameInput.Caption = Lang.Get( m_LangPref + "iname", "Название" );
			colTypeInput.Caption = Lang.Get( m_LangPref + "itype", "Тип" );
			colDescriptionInput.Caption = Lang.Get( m_LangPref + "idescription", "Описание" );
			colValueInput.Caption = Lang.Get( m_LangPref + "ivalue", "Значение" );

			colKeyOutput.Caption = Lang.Get( m_LangPref + "oid", "Id" );
			colNameOutput.Caption = Lang.Get( m_LangPref + "oname", "Название" );
			colTypeOutput.Caption = Lang.Get( m_LangPref + "otype", "Тип" );
			colDescriptionOutput.Caption = Lang.Get( m_LangPref + "odescription", "Описание" );
			colValueOutput.Caption = Lang.Get( m_LangPref + "ovalue", "Значение" );
		}


		/// <summary>
		/// Rebuilds both grids from scratch. It clears them, resolves the module id and form key,
		/// collects rows for inputs and outputs from one of two sources, then binds the new lists.
		/// An exception escaping any step is logged and shown as a generic warning; before the
		/// final bind this leaves both grids empty.
		/// </summary>
		public void RefreshTables()
		{
			try
			{
				// Each DataSource change is wrapped in a BeginDataUpdate/EndDataUpdate pair, and
				// the finally keeps the pair balanced even if clearing throws.
				gridInput.BeginDataUpdate();
				gridOutput.BeginDataUpdate();

				try
				{
					// The grids are emptied first, so an early return below, such as for an
					// unselected form, shows no rows left over from the previous form.
					gridInput.DataSource = null;
					gridOutput.DataSource = null;
				}
				catch(Exception e1)
				{
					ClientStatic.Log(e1);
				}
				finally
				{
					gridInput.EndDataUpdate();
					gridOutput.EndDataUpdate();
				}

				Guid idmodule = (m_SelectedForm != null) ? m_SelectedForm.Module.Id : Guid.Empty;
				// The key counts as missing when SelectedForm, its Form or its Key is null; an
				// empty key is rejected by the check below.
				string formkey = (m_SelectedForm != null && m_SelectedForm.Form != null && m_SelectedForm.Form.Key != null) ? m_SelectedForm.Form.Key.ToString() : null;

				if (idmodule == Guid.Empty || formkey == null || formkey == "")
				{
					string e = "Форма не выбрана";
					e = Lang.Get( m_LangPref + "notify.formnotselected", e );
					ClientStatic.Notify.ShowWarning( e );
					// Returning here leaves both grids empty and SelectedObject untouched.
					return;
				}

				// Rows are gathered in plain ArrayLists and bound only at the end, in one update
				// pair.
				ArrayList inputList  = new ArrayList();
				ArrayList outputList = new ArrayList();

				// WebCRM forms are described by typed info objects from the connection; every
				// other module describes its forms in XML.
				if (idmodule == CPluginModuleForm.WebCrmGuid)
				{
					// Both lists are fetched on every refresh, and a null from either one is
					// treated as a missing WebCRM connection.
					CWebCrmFormInfoCollection webFormsList = ClientStatic.CP.Admin_WebCrmForm_GetAll();
					CWebCrmMethodInfoCollection webMethodsList = ClientStatic.CP.Admin_WebCrmMethod_GetAll();
					if (webFormsList == null || webMethodsList == null)
					{
						string e2 = "Отсутствует подключение к WebCRM";
						e2 = Lang.Get( m_LangPref + "notify.webcrmnotconnected", e2 );
						ClientStatic.Notify.ShowWarning( e2 );
						return;
					}
					// The key is looked up among forms first and then among methods, so a form
					// wins when both share a key.
					IWebCrmItemInfo formWebInfo = webFormsList.GetByKey(formkey);
					if (formWebInfo == null)
					{
						formWebInfo = webMethodsList.GetByKey(formkey);
					}
					if (formWebInfo == null)
					{
						string e3 = "Форма не найдена";
						e3 = Lang.Get( m_LangPref + "notify.formnotfound", e3 );
						ClientStatic.Notify.ShowWarning( e3 );
						return;
					}

					// Records the keys already added. A repeated key is reported and skipped, so
					// the first row with a given key wins.
					Hashtable inputKeys = new Hashtable();
					if (formWebInfo.InputParams != null)
					{
						for(int i = 0; i < formWebInfo.InputParams.Count; i++)
						{
							CWebCrmParamInfo paramInfo = formWebInfo.InputParams[i];
							GridFields gridRow = new GridFields();
							gridRow.paramKey = paramInfo.Key;
							gridRow.paramName = paramInfo.Name;
							gridRow.paramDescription = paramInfo.Description;
							gridRow.paramExtraDefinition = "";
							// Maps the WebCRM type name to an editor type. All numeric names and
							// bool share Int and get the integer argument picker. Any unlisted
							// name, including a different letter case, falls to Argument.
							switch(paramInfo.Type)
							{
								case "string":
									gridRow.paramType = EPluginInputParamType.String;
									break;
								case "int":
								case "int64":
								case "double":
								case "float":
								case "decimal":
								case "bool":
									gridRow.paramType = EPluginInputParamType.Int;
									break;
								case "datetime":
									gridRow.paramType = EPluginInputParamType.DateTime;
									break;
								case "list":
									gridRow.paramType = EPluginInputParamType.FixedList;
									gridRow.FixedTypeId = new System.Collections.Specialized.StringCollection();
									gridRow.FixedTypeStr = new System.Collections.Specialized.StringCollection();
									// Each variant's Key becomes a choice id and its Value the
									// shown text, and the row shows the text whose id equals the
									// stored value. Example: stored 2 with variants {1:A, 2:B}
									// gives paramValue B.
									for(int j = 0; j < paramInfo.Variants.Length; j++)
									{
										gridRow.FixedTypeId.Add(paramInfo.Variants[j].Key.ToString());
										gridRow.FixedTypeStr.Add(paramInfo.Variants[j].Value.ToString());
										if (m_SelectedObject.Input.GetByKey(gridRow.paramKey) != null &&
											m_SelectedObject.Input.GetByKey(gridRow.paramKey).Value.ToString().Equals(gridRow.FixedTypeId[j])
											)
										{
											gridRow.paramValue = gridRow.FixedTypeStr[j];
										}
									}
									break;
								default:
									gridRow.paramType = EPluginInputParamType.Argument;
									break;
							}

							// Non-list rows show the stored value's ToString directly; list rows
							// already took their text in the loop above.
							if (gridRow.paramType != EPluginInputParamType.FixedList && (m_SelectedObject.Input.GetByKey(gridRow.paramKey) != null))
							{
								gridRow.paramValue = m_SelectedObject.Input.GetByKey(gridRow.paramKey).Value.ToString();
							}

							if(inputKeys.Contains(gridRow.paramKey) == false)
							{
								inputList.Add(gridRow);
								inputKeys[gridRow.paramKey] = true;
							}
							else
							{
								string msg = Lang.Get( m_LangPref + "notify.keydublicate", "Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"" );
								msg = string.Format(msg, gridRow.paramName, gridRow.paramKey);
								ClientStatic.Notify.ShowWarning(msg);
							}
						}
					}

					Hashtable outputKeys = new Hashtable();
					if (formWebInfo.OutputParams != null)
					{
						for(int i = 0; i < formWebInfo.OutputParams.Count; i++)
						{
							CWebCrmParamInfo paramInfo = formWebInfo.OutputParams[i];
							GridFields gridRow = new GridFields();
							gridRow.paramKey = paramInfo.Key;
							gridRow.paramName = paramInfo.Name;
							gridRow.paramDescription = paramInfo.Description;
							gridRow.paramExtraDefinition = "";
							// Same mapping as for inputs but without list, so a list output type
							// lands on Argument.
							switch(paramInfo.Type)
							{
								case "string":
									gridRow.paramType = EPluginInputParamType.String;
									break;
								case "int":
								case "int64":
								case "double":
								case "float":
								case "decimal":
								case "bool":
									gridRow.paramType = EPluginInputParamType.Int;
									break;
								case "datetime":
									gridRow.paramType = EPluginInputParamType.DateTime;
									break;
								default:
									gridRow.paramType = EPluginInputParamType.Argument;
									break;
							}
							// Output values are looked up in Output, so an input and an output may
							// share a key without clashing.
							if (m_SelectedObject.Output.GetByKey(gridRow.paramKey) != null)
							{
								gridRow.paramValue = m_SelectedObject.Output.GetByKey(gridRow.paramKey).Value.ToString();
							}

							if(outputKeys.Contains(gridRow.paramKey) == false)
							{
								outputList.Add(gridRow);
								outputKeys[gridRow.paramKey] = true;
							}
							else
							{
								string msg = Lang.Get( m_LangPref + "notify.keydublicate", "Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"" );
								msg = string.Format(msg, gridRow.paramName, gridRow.paramKey);
								ClientStatic.Notify.ShowWarning(msg);
							}
						}
					}
				}
				else
				{
					string inputParamsXML;
					string outputParamsXML;
					// When plugin_GetFormParameters fails it has already shown its own warning, so
					// the refresh just stops.
					if( plugin_GetFormParameters( idmodule, formkey, out inputParamsXML, out outputParamsXML ) != true)
					{
						return;
					}

					Hashtable inputKeys = new Hashtable();
					// If FromXml returns null, no input rows are built, but the pruning below
					// still runs against the empty key set and removes every stored input.
					CMapperXmlItemSetCollection inputParamsCollection = CMapperXmlItemSetCollection.FromXml(inputParamsXML);
					if(inputParamsCollection != null)
					{
						for (int ii = 0; ii < inputParamsCollection.Count; ii++)
						{
							CMapperXmlItemSet itemSet = inputParamsCollection[ii];
							GridFields gridRow = new GridFields();
							for (int i = 0; i < itemSet.Count; i++)
							{
								CMapperXmlItem item = itemSet[i];
								// Item keys are compared lower-cased and several spellings are
								// accepted for each field; unknown keys are ignored.
								switch (item.Key.ToLower())
								{
									case "key":
									case "paramkey":
										gridRow.paramKey = CMapperXmlItem.GetValueName(item);
										break;
									case "name":
									case "paramname":
										gridRow.paramName = CMapperXmlItem.GetValueName(item);
										break;
									case "descr":
									case "description":
									case "paramdescription":
										gridRow.paramDescription = CMapperXmlItem.GetValueName(item);
										break;
									case "type":
									case "paramtype":
										// The type arrives as the enum's integer value. A
										// non-numeric value makes Int32.Parse throw, which aborts
										// the whole refresh through the outer catch.
										gridRow.paramType = (EPluginInputParamType)Int32.Parse(CMapperXmlItem.GetValueName(item));
										break;
									case "extra":
									case "extradefinition":
										gridRow.paramExtraDefinition = CMapperXmlItem.GetValueName(item);
										break;
								}
							}
							// Fixed-list choices come from sub-sets, one per choice, each holding
							// an id item and a name item.
							if (gridRow.paramType == EPluginInputParamType.FixedList)
							{
								if(itemSet.SubSets.Count > 0)
								{
									for (int j = 0; j < itemSet.SubSets.Count; j++)
									{
										CMapperXmlItemSet subSet = itemSet.SubSets[j];
										for (int i = 0; i < subSet.Count; i++)
										{
											CMapperXmlItem item = subSet[i];
											switch (item.Key.ToLower())
											{
												case "id":
													gridRow.FixedTypeId.Add(CMapperXmlItem.GetValueName(item));
													break;
												case "name":
													gridRow.FixedTypeStr.Add(CMapperXmlItem.GetValueName(item));
													break;
											}
										}
										// Indexing by j relies on each sub-set adding exactly one
										// id and one name, which keeps FixedTypeId and
										// FixedTypeStr aligned with the sub-set index.
										if (m_SelectedObject.Input.GetByKey(gridRow.paramKey) != null &&
											m_SelectedObject.Input.GetByKey(gridRow.paramKey).Value.ToString().Equals(gridRow.FixedTypeId[j])
											)
										{
											gridRow.paramValue = gridRow.FixedTypeStr[j];
										}
									}
								}
							}
							else if (gridRow.paramType == EPluginInputParamType.TableQuery)
							{
								// Only the first sub-set is read, for the default connection type,
								// connection string and SQL text; ShowSQL uses these to seed an
								// empty query.
								if(itemSet.SubSets.Count > 0)
								{
									CMapperXmlItemSet subSet = itemSet.SubSets[0];
									for (int i = 0; i < subSet.Count; i++)
									{
										CMapperXmlItem item = subSet[i];
										switch (item.Key.ToLower())
										{
											case "connectiontype":
												gridRow.TQ_ConnectionType = CMapperXmlItem.GetValueName(item);
												break;
											case "connectionstring":
												gridRow.TQ_ConnectionString = CMapperXmlItem.GetValueName(item);
												break;
											case "sqltext":
												gridRow.TQ_SqlText = CMapperXmlItem.GetValueName(item);
												break;
										}
									}
								}
								if (m_SelectedObject.Input.GetByKey(gridRow.paramKey) != null)
								{
									gridRow.paramValue = m_SelectedObject.Input.GetByKey(gridRow.paramKey).Value.ToString();
								}
							}
							else
							{
								if (m_SelectedObject.Input.GetByKey(gridRow.paramKey) != null)
								{
									gridRow.paramValue = m_SelectedObject.Input.GetByKey(gridRow.paramKey).Value.ToString();
								}
							}

							if(inputKeys.Contains(gridRow.paramKey) == false)
							{
								inputList.Add(gridRow);
								inputKeys[gridRow.paramKey] = true;
							}
							else
							{
								string msg = Lang.Get( m_LangPref + "notify.keydublicate", "Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"" );
								msg = string.Format(msg, gridRow.paramName, gridRow.paramKey);
								ClientStatic.Notify.ShowWarning(msg);
							}
						}
					}

					Hashtable outputKeys = new Hashtable();
					CMapperXmlItemSetCollection outputParamsCollection = CMapperXmlItemSetCollection.FromXml(outputParamsXML);
					if(outputParamsCollection != null)
					{
						for (int i = 0; i < outputParamsCollection.Count; i++)
						{
							CMapperXmlItemSet itemSet = outputParamsCollection[i];
							GridFields gridRow = new GridFields();
							for (int j = 0; j < itemSet.Count; j++)
							{
								CMapperXmlItem item = itemSet[j];
								switch (item.Key.ToLower())
								{
									case "key":
									case "paramkey":
										gridRow.paramKey = CMapperXmlItem.GetValueName(item);
										break;
									case "name":
									case "paramname":
										gridRow.paramName = CMapperXmlItem.GetValueName(item);
										break;
									case "descr":
									case "description":
									case "paramdescription":
										gridRow.paramDescription = CMapperXmlItem.GetValueName(item);
										break;
									case "type":
									case "paramtype":
										gridRow.paramType = (EPluginInputParamType)Int32.Parse(CMapperXmlItem.GetValueName(item));
										break;
									case "extra":
									case "extradefinition":
										gridRow.paramExtraDefinition = CMapperXmlItem.GetValueName(item);
										break;
								}
							}
							if (m_SelectedObject.Output.GetByKey(gridRow.paramKey) != null)
							{
								gridRow.paramValue = m_SelectedObject.Output.GetByKey(gridRow.paramKey).Value.ToString();
							}

							if(outputKeys.Contains(gridRow.paramKey) == false)
							{
								outputList.Add(gridRow);
								outputKeys[gridRow.paramKey] = true;
							}
							else
							{
								string msg = Lang.Get( m_LangPref + "notify.keydublicate", "Элемент \"{0}\" не добавлен.\nПовторяется ключ \"{1}\"" );
								msg = string.Format(msg, gridRow.paramName, gridRow.paramKey);
								ClientStatic.Notify.ShowWarning(msg);
							}
						}
					}

					// Stored inputs whose key the plugin no longer defines are dropped, and each
					// removal marks the object modified. The loop walks backwards so RemoveAt does
					// not shift entries still to be visited. This pruning runs only for plugin
					// modules, not in the WebCRM branch.
					for (int i = m_SelectedObject.Input.Count-1; i >= 0; i--) 
					{
						CPluginModuleParam param = m_SelectedObject.Input[i];
						if (inputKeys.Contains(param.Key) == false)
						{
							m_SelectedObject.Input.RemoveAt(i);
							m_IsModified = true;
						}
					}
					for (int i = m_SelectedObject.Output.Count-1; i >= 0; i--) 
					{
						CPluginModuleParam param = m_SelectedObject.Output[i];
						if (outputKeys.Contains(param.Key) == false)
						{
							m_SelectedObject.Output.RemoveAt(i);
							m_IsModified = true;
						}
					}
				} 

				gridInput.BeginDataUpdate();
				gridOutput.BeginDataUpdate();
				try
				{
					gridInput.DataSource = inputList;
					gridOutput.DataSource = outputList;


				} 
				catch(Exception e1) 
				{ 
					// A bind error is only logged here; it does not reach the outer catch or its
					// warning.
					ClientStatic.Log(e1);
				} 
				finally 
				{
					gridInput.EndDataUpdate();
					gridOutput.EndDataUpdate();
				}

			}
			catch(Exception e) 
			{ 
				ClientStatic.Log(e);
				string msg = Lang.Get( m_LangPref + "notify.propviewerror", "Ошибка при отображении свойств" );
				ClientStatic.Notify.ShowWarning( msg );
			}

		}

		/// <summary>
		/// Gets the input and output parameter XML for a form. The server is tried first when the
		/// module is set to run there; the local loader is used when the module is client-side or
		/// the server call returns false. Returns false, after showing a warning, when no loader
		/// can be obtained.
		/// </summary>
		private bool plugin_GetFormParameters(Guid idmodule, string formkey, out string xmlinput, out string xmloutput)
		{
			xmlinput = "";
			xmloutput = "";

			bool isServer = ClientStatic.GetPluginDestinationIsServer(idmodule);
			if(isServer == true)
			{
				bool result = ClientStatic.CP.Plugin_GetFormParameters(idmodule, formkey, ref xmlinput, ref xmloutput);
				if(result == true) return true;
			}
				
			// An existing loader is reused; otherwise the plugin list is searched by id and the
			// plugin is loaded from BasePath combined with its Path.
			PluginLoader pl = PluginWrapper.GetPluginLoader(idmodule);	
			if (pl == null)
			{
				ArrayList plugins = ClientStatic.GetPluginInfos();
				for( int i=0; i < plugins.Count; i++ )
				{
					CPluginInfo plugin = plugins[i] as CPluginInfo;
					if( plugin.Id == idmodule )
					{
						int RegLoadType = PluginWrapper.DefaultRegLoadType;
						string pluginPath = System.IO.Path.Combine(PluginWrapper.BasePath, plugin.Path);
						pl = PluginWrapper.GetPluginLoader(pluginPath, RegLoadType, (int)plugin.LogMode);
						// The first plugin with a matching id decides: a successful load breaks
						// out, and a failed one warns and returns false without trying other
						// entries.
						if( pl != null )
							break;

						string e = "Модуль не удалось загрузить.\nПодробно в plugin-логе.";
						e = Lang.Get( m_LangPref + "notify.loaderror", e );
						ClientStatic.Notify.ShowWarning( e );
						return false;	
					}
				}
			}
			// Also reached when no plugin in the list has this id.
			if (pl == null)
			{
				string e = "Модуль не загружен";
				e = Lang.Get( m_LangPref + "notify.notloaded", e );
				ClientStatic.Notify.ShowWarning( e );
				return false;
			}
				
			// Each request is an XML collection with a single set carrying idplugin and idform.
			// The input set is named forminput under root inputparams; the output request below
			// mirrors it with formoutput and outputparams.
			CMapperXmlItemSetCollection requestInput  = new CMapperXmlItemSetCollection();
			CMapperXmlItemSet requestInputSet = new CMapperXmlItemSet();
			requestInput.Add(requestInputSet);
			requestInputSet.Name = "forminput";
			requestInputSet.Add(CMapperXmlItem.GetItem("idplugin", idmodule));
			requestInputSet.Add(CMapperXmlItem.GetItem("idform", formkey));
				
			string request = CMapperXmlItemSetCollection.ToXml("inputparams", requestInput);
			xmlinput = pl.GetInputParams(request);


			CMapperXmlItemSetCollection requestOutput  = new CMapperXmlItemSetCollection();
			CMapperXmlItemSet requestOutputSet = new CMapperXmlItemSet();
			requestOutput.Add(requestOutputSet);
			requestOutputSet.Name = "formoutput";
			requestOutputSet.Add(CMapperXmlItem.GetItem("idplugin", idmodule));
			requestOutputSet.Add(CMapperXmlItem.GetItem("idform", formkey));
				
			string outputRequest = CMapperXmlItemSetCollection.ToXml("outputparams", requestOutput);
			xmloutput = pl.GetOutputParams(outputRequest);

			return true;
		}


		/// <summary>
		/// Splits the control evenly: the input panel takes half the height, and the output panel
		/// fills what is left below the splitter.
		/// </summary>
		protected void UpdateHeight()
		{
			PanelInput.Height = this.Height / 2;
		}

		/// <summary>
		/// Draws a dotted line across the splitter at y 3, inset 16 pixels at each end to match the
		/// grids' 16-pixel margins.
		/// </summary>
		private void splitter_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			using (Pen dotPen = new Pen( ClientColors.c_MainColor[(int)m_ColorGroup], 1 ))
			{
				dotPen.DashStyle = DashStyle.Dot;
				
				e.Graphics.DrawLine( dotPen, 16, 3, splitter.Width - 16, 3 );
			}
		}


		#region IClientControl Members

		/// <summary>
		/// Resets the split each time the host shows the control, discarding any earlier splitter
		/// drag.
		/// </summary>
		public void ClientShow() 
		{
			UpdateHeight();
		}

		public void ClientHide() {}

		#endregion


		/// <summary>
		/// Opens the argument picker for the focused input row, limited to the given variable type
		/// and preselecting the stored CArgument if there is one. On confirm, the entry under the
		/// row's key is removed and replaced by a new direction 0 parameter built from the row and
		/// the chosen argument. The row then shows the argument's ToString.
		/// </summary>
		private void ShowArgument(EVarType vt)
		{
			int row = gridInput.FocusedRowHandle;

			if( !gridInput.IsValidRowHandle( row ) ) return;

			GridFields res = gridInput.GetRow( row ) as GridFields;

			ArgumentForm af = new ArgumentForm(m_ColorGroup);
			af.Caption = Lang.Get(m_LangPref + "argumentchoice", "Выбор аргумента");
			af.ScriptType = EScriptType.AutoAnswerControl;
			af.allowarg = EArgumentType.All;
			af.allowvar = vt;
			af.ScriptH = m_ScriptH;

			CPluginModuleParam pmp = m_SelectedObject.Input.GetByKey(res.paramKey);
			CArgument arg = null;
			if (pmp != null)
			{
				// A stored value that is not a CArgument, such as a CSQL, gives null, so the
				// dialog opens with nothing chosen.
				arg = pmp.Value as CArgument;
			} 
			else 
			{
				arg = null;
			}
			af.SelectedArgument = arg;
			af.PrepareShowing();
			af.ShowDialog(this);
			if (af.IsSelected)
			{
				try
				{
					CArgument newArg = af.SelectedArgument;
					res.paramValue = newArg.ToString();
					btnEditInput.Value =  newArg.ToString();

					// Removing before adding keeps at most one entry per key in Input.
					m_SelectedObject.Input.RemoveByKey(res.paramKey);
					pmp = new CPluginModuleParam();
					pmp.Key = res.paramKey;
					pmp.Type = (int)res.paramType;
					pmp.Direction = 0;
					pmp.ExtraDefinition = res.paramExtraDefinition;
					pmp.Value = newArg;
					m_SelectedObject.Input.Add(pmp);

					// Here the flag is raised only when the new argument differs from the old one.
					// The SQL and combo paths set it unconditionally.
					m_IsModified |= !newArg.Equals(arg);
				} 
				catch(Exception e) 
				{ 
					ClientStatic.Log(e);
				}
			}
		}

		/// <summary>
		/// Opens the SQL editor for Table and TableQuery rows, giving the DBForm its own
		/// ArgumentForm for arguments inside the query. Confirming stores the CSQL under the row's
		/// key with direction 0 and always marks the object modified.
		/// </summary>
		private void ShowSQL()
		{
			int row = gridInput.FocusedRowHandle;

			if( !gridInput.IsValidRowHandle( row ) ) return;

			GridFields res = gridInput.GetRow( row ) as GridFields;

			DBForm df = new DBForm(m_ColorGroup);
			ArgumentForm af = new ArgumentForm(m_ColorGroup);
			df.ScriptH = m_ScriptH;
			df.ArgForm = af;
			af.ScriptType = EScriptType.AutoAnswerControl;

			CPluginModuleParam pmp = m_SelectedObject.Input.GetByKey(res.paramKey);
			CSQL sql = null;
			if (pmp != null)
			{
				sql = pmp.Value as CSQL;
			} 
			else 
			{
				sql = new CSQL();
			}
			// A TableQuery whose stored query text is still empty is seeded with the defaults read
			// from the plugin XML before the dialog shows.
			if (res.paramType == EPluginInputParamType.TableQuery && sql.SQLText == "")
			{
				string sqltext = res.TQ_SqlText;
				string connstr = res.TQ_ConnectionString;
				string conntype = res.TQ_ConnectionType;
				// IsNullInt is given 1 as its fallback, the same value TQ_ConnectionType starts
				// with.
				sql.ConnectionType = (ESQLDirection)Utils.IsNullInt(conntype, 1);
				sql.ConnectionString = connstr;
				sql.SQLText = sqltext;
			}
			df.SelectedSql = sql;
			df.PrepareShow();
			df.ShowDialog(this);
			if (df.IsSelected)
			{
				try
				{
					CSQL newSql = df.SelectedSql;
					res.paramValue = newSql.ToString();
					btnEditInput.Value =  newSql.ToString();

					m_SelectedObject.Input.RemoveByKey(res.paramKey);
					pmp = new CPluginModuleParam();
					pmp.Key = res.paramKey;
					pmp.Type = (int)res.paramType;
					pmp.Direction = 0;
					pmp.ExtraDefinition = res.paramExtraDefinition;
					pmp.Value = newSql;
					m_SelectedObject.Input.Add(pmp);

					m_IsModified = true;
				} 
				catch(Exception e) 
				{ 
					ClientStatic.Log(e);
				}
			}
		}

		/// <summary>
		/// Before the editor opens, a fixed-list row gets the combo refilled with its own choices
		/// as StrAndId pairs, and the other listed types get the button editor. A type not listed
		/// keeps whatever editor is attached.
		/// </summary>
		private void gridInput_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			GridFields res = gridInput.GetRow( gridInput.FocusedRowHandle ) as GridFields;
			switch(res.paramType)
			{
				case EPluginInputParamType.String:
				case EPluginInputParamType.Int:
				case EPluginInputParamType.DateTime:
				case EPluginInputParamType.Argument:
				case EPluginInputParamType.Table:
				case EPluginInputParamType.TableQuery:
					colValueInput.ColumnEdit = btnEditInput;
					break;
				case EPluginInputParamType.FixedList:
					// Cleared first because one combo editor is shared by every list row.
					cbxEditInput.Properties.Items.Clear();
					for (int i = 0; i < res.FixedTypeStr.Count; i++)
					{
						StrAndId item = new StrAndId(res.FixedTypeStr[i], res.FixedTypeId[i]);
						cbxEditInput.Properties.Items.Add(item);
					}
					colValueInput.ColumnEdit = cbxEditInput;
					break;
			}
		}

		/// <summary>
		/// Restores the button editor after every edit, so the combo never stays attached once
		/// editing ends.
		/// </summary>
		private void gridInput_HiddenEditor(object sender, EventArgs e)
		{
			colValueInput.ColumnEdit = btnEditInput;
		}

		/// <summary>
		/// Makes the same editor choice on focus change but does not refill the combo; its items
		/// are filled only when editing starts.
		/// </summary>
		private void gridInput_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			GridFields res = gridInput.GetRow( gridInput.FocusedRowHandle ) as GridFields;
			switch(res.paramType)
			{
				case EPluginInputParamType.String:
				case EPluginInputParamType.Int:
				case EPluginInputParamType.DateTime:
				case EPluginInputParamType.Argument:
				case EPluginInputParamType.Table:
				case EPluginInputParamType.TableQuery:
					colValueInput.ColumnEdit = btnEditInput;
					break;
				case EPluginInputParamType.FixedList:
					colValueInput.ColumnEdit = cbxEditInput;
					break;
			}
		}

		/// <summary>
		/// When a combo choice is written to the value cell, its id is stored through
		/// UpdateComboValue and the cell gets the display text in place of the StrAndId object.
		/// Example: choosing (B, 2) stores 2 and shows B.
		/// </summary>
		private void gridInput_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e)
		{
			if (e.Column == colValueInput && e.IsSetData && e.Value is StrAndId)
			{
				StrAndId item = e.Value as StrAndId;
				UpdateComboValue(item);
				e.Value = item.Str;
			}
		}

		/// <summary>
		/// Routes a button press by row type. Table and TableQuery go to the SQL editor. Argument,
		/// DateTime, Int and String open the argument picker limited to the matching variable type,
		/// with Argument allowing all. FixedList has no case here.
		/// </summary>
		private void btnEditInput_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			GridFields res = gridInput.GetRow( gridInput.FocusedRowHandle ) as GridFields;
			EVarType vt;
			switch(res.paramType)
			{
				case EPluginInputParamType.Argument:
					vt = EVarType.All;
					ShowArgument(vt);
					break;
				case EPluginInputParamType.DateTime:
					vt = EVarType.DateTime;
					ShowArgument(vt);
					break;
				case EPluginInputParamType.Int:
					vt = EVarType.Int;
					ShowArgument(vt);
					break;
				case EPluginInputParamType.String:
					vt = EVarType.String;
					ShowArgument(vt);
					break;
				case EPluginInputParamType.Table:
					ShowSQL();
					break;
				case EPluginInputParamType.TableQuery:
					ShowSQL();
					break;
			}
		}

		/// <summary>
		/// Stores a combo choice under the focused row's key as a Constant string CArgument holding
		/// the choice id, replacing any earlier entry. It marks the object modified even when the
		/// same id is chosen again.
		/// </summary>
		private void UpdateComboValue(StrAndId obj)
		{
			if (obj == null) return;

			string id = obj.Id;
			GridFields res = gridInput.GetRow( gridInput.FocusedRowHandle ) as GridFields;

			CArgument arg = new CArgument();
			arg.ArgType = EArgumentType.Constant;
			arg.VarType = EVarType.String;
			arg.Value = id;

			CPluginModuleParam pmp = new CPluginModuleParam();
			pmp.Key = res.paramKey;
			pmp.Type = (int)res.paramType;
			pmp.Direction = 0;
			pmp.ExtraDefinition = res.paramExtraDefinition;
			pmp.Value = arg;

			m_SelectedObject.Input.RemoveByKey(pmp.Key);
			m_SelectedObject.Input.Add(pmp);
			m_IsModified = true;
		}

		/// <summary>
		/// Picks a variable for the focused output row, allowing only Variable arguments. The
		/// stored CVariable is wrapped in a Variable CArgument to preselect it. A confirmed choice
		/// stores the bare CVariable, not the argument, with direction 1, and raises the flag only
		/// when the chosen variable is a different object reference.
		/// </summary>
		private void btnEditOutput_ButtonPressed(object sender, ButtonPressedEventArgs e)
		{
			int row = gridOutput.FocusedRowHandle;

			if( !gridOutput.IsValidRowHandle( row ) ) return;

			GridFields res = gridOutput.GetRow( row ) as GridFields;

			ArgumentForm af = new ArgumentForm(m_ColorGroup);
			af.Caption = Lang.Get(m_LangPref + "variablechoice", "Выбор переменной");
			af.ScriptType = EScriptType.AutoAnswerControl;
			af.allowarg = EArgumentType.Variable;
			af.allowvar = EVarType.All;
			af.ScriptH = m_ScriptH;

			CPluginModuleParam pmp = m_SelectedObject.Output.GetByKey(res.paramKey);
			CVariable oldVar = null;
			if (pmp != null)
			{
				oldVar = pmp.Value as CVariable;
				CArgument arg = new CArgument();
				arg.ArgType = EArgumentType.Variable;
				arg.Variable = oldVar;
				af.SelectedArgument = arg;
			}
			else
			{
				af.SelectedArgument = null;
			}
			af.PrepareShowing();
			af.ShowDialog(this);
			if (af.IsSelected)
			{
				try
				{
					CArgument newArg = af.SelectedArgument;
					// Any choice other than a variable argument is ignored, leaving the stored
					// output unchanged.
					if (newArg.ArgType == EArgumentType.Variable)
					{
						// The row shows the variable's own text, or empty when the argument
						// carries none, while the button editor gets the whole argument's text.
						res.paramValue = (newArg.Variable != null) ? newArg.Variable.ToString() : "";
						btnEditOutput.Value = newArg.ToString();

						m_SelectedObject.Output.RemoveByKey(res.paramKey);
						pmp = new CPluginModuleParam();
						pmp.Key = res.paramKey;
						pmp.Type = (int)res.paramType;
						pmp.Direction = 1;
						pmp.ExtraDefinition = res.paramExtraDefinition;
						pmp.Value = newArg.Variable;
						m_SelectedObject.Output.Add(pmp);

						m_IsModified |= !object.ReferenceEquals(oldVar, newArg.Variable);
					}
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
				}
			}
		}

		/// <summary>
		/// Row object bound to both grids. Column FieldNames name these properties as strings, so
		/// renaming one breaks that column's binding.
		/// </summary>
		private class GridFields
		{
			private string m_paramKey;
			public string paramKey
			{
				get{ return m_paramKey; }
				set{ m_paramKey = value; }
			}
			private string m_paramName;
			public string paramName
			{
				get{ return m_paramName; }
				set{ m_paramName = value; }
			}
			private EPluginInputParamType m_paramType;
			public EPluginInputParamType paramType
			{
				get{ return m_paramType; }
				set{ m_paramType = value; }
			}
			/// <summary>
			/// СТРОКА - тип аргумента в интерфейсной части
			/// </summary>
			public string paramTypeStr
			{
				// TableQuery shares Table's fallback text, and any type outside the listed cases
				// yields an empty string.
				get
				{ 
					// Repeats the outer prefix because this nested class has no outer instance
					// from which to read m_LangPref.
					string _rootPref = "cli.modules.admin.scripts.forms.plugins.";
					string typeStr = "";
					switch(m_paramType)
					{
						case EPluginInputParamType.String:
							typeStr = Lang.Get(_rootPref + "paramtypes.string", "Строковый");
							break;
						case EPluginInputParamType.Int:
							typeStr = Lang.Get(_rootPref + "paramtypes.int", "Числовой");
							break;
						case EPluginInputParamType.DateTime:
							typeStr = Lang.Get(_rootPref + "paramtypes.datetime", "Дата/Время");
							break;
						case EPluginInputParamType.Table:
							typeStr = Lang.Get(_rootPref + "paramtypes.table", "Набор");
							break;
						case EPluginInputParamType.TableQuery:
							typeStr = Lang.Get(_rootPref + "paramtypes.tablequery", "Набор");
							break;
						case EPluginInputParamType.FixedList:
							typeStr = Lang.Get(_rootPref + "paramtypes.fixedlist", "Перечислимый");
							break;
						case EPluginInputParamType.Argument:
							typeStr = Lang.Get(_rootPref + "paramtypes.argument", "Аргумент");
							break;

					}
					return typeStr;
				}
			}
			private string m_paramDescription = "";
			public string paramDescription
			{
				get{ return m_paramDescription; }
				set{ m_paramDescription = value; }
			}
			private string m_paramValue;
			public string paramValue
			{
				get{ return m_paramValue; }
				set{ m_paramValue = value; }
			}
			private string m_paramExtraDefinition = "";
			public string paramExtraDefinition
			{
				get{ return m_paramExtraDefinition; }
				set{ m_paramExtraDefinition = value;}
			}

			/// <summary>
			/// Parallel lists: index i of FixedTypeStr is the display text for the id at index i of
			/// FixedTypeId, and ShowingEditor pairs them by index.
			/// </summary>
			public System.Collections.Specialized.StringCollection FixedTypeStr = new System.Collections.Specialized.StringCollection();
			public System.Collections.Specialized.StringCollection FixedTypeId = new System.Collections.Specialized.StringCollection();

			/// <summary>
			/// Defaults kept when a TableQuery definition has no sub-set; ShowSQL copies them into
			/// an empty query.
			/// </summary>
			public string TQ_ConnectionType = "1";
			public string TQ_ConnectionString = "";
			public string TQ_SqlText = "";

		}

		/// <summary>
		/// Combo item pairing a display text with a choice id. ToString and IConvertible.ToString
		/// both return the text, and every other conversion returns a zero, empty or null value.
		/// </summary>
		private class StrAndId : System.IConvertible
		{
			private string m_Str = "";
			public string Str
			{
				get{ return m_Str; }
				set{ m_Str = value; }
			}

			private string m_Id = "";
			public string Id
			{
				get{ return m_Id; }
				set{ m_Id = value; }
			}
		
			public StrAndId(string Str, string Id)
			{
				m_Str = Str;
				m_Id = Id;
			}

			public override string ToString()	{ return m_Str; }

			#region IConvertible Members

			public ulong ToUInt64(IFormatProvider provider)
			{
				return 0;
			}
			public sbyte ToSByte(IFormatProvider provider)
			{
				return 0;
			}
			public double ToDouble(IFormatProvider provider)
			{
				return 0;
			}
			public DateTime ToDateTime(IFormatProvider provider)
			{
				return new DateTime();
			}
			public float ToSingle(IFormatProvider provider)
			{
				return 0;
			}
			public bool ToBoolean(IFormatProvider provider)
			{
				return false;
			}
			public int ToInt32(IFormatProvider provider)
			{
				return 0;
			}
			public ushort ToUInt16(IFormatProvider provider)
			{
				return 0;
			}
			public short ToInt16(IFormatProvider provider)
			{
				return 0;
			}
			string IConvertible.ToString(IFormatProvider provider)
			{
				return m_Str;
			}
			public byte ToByte(IFormatProvider provider)
			{
				return 0;
			}
			public char ToChar(IFormatProvider provider)
			{
				return '\0';
			}
			public long ToInt64(IFormatProvider provider)
			{
				return 0;
			}
			public TypeCode GetTypeCode()
			{
				return TypeCode.Empty;
			}
			public decimal ToDecimal(IFormatProvider provider)
			{
				return new decimal(0);
			}
			public object ToType(Type conversionType, IFormatProvider provider)
			{
				return null;
			}
			public uint ToUInt32(IFormatProvider provider)
			{
				return 0;
			}
			#endregion
		}
	}
}
