/*
 * A WinForms user control that sets which user task result statuses a call-center project uses
 * (common, project-specific, or both) and edits the project's own statuses in a grid. The Project
 * setter checks the radio for the project's mode and loads the project's result rows into the
 * grid. It builds the grid columns from the returned DataTable, using the caption, width,
 * visibility and editor tables filled in the constructor. Add and Delete change the bound
 * DataTable in memory. FillProjectBySelected writes the chosen mode back and passes the table to
 * the save call only when some row changed and the user holds the save right.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Calendar;
using galriTra.Controls.CTreeXmlView;
using galriTra.Controls.Objects2;
using galriTra.Controls.Objects2.ObjectDescription;
using System.Drawing.Drawing2D;

using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Projects.Controls
{
	public class CCProjectUResults : System.Windows.Forms.UserControl, IClientControl
	{
		#region  Designer variables

		private galriTra.Controls.lanvariaLabel lblHeader;
		private galriTra.Controls.lanvariaLabel lblListType;
		private galriTra.Controls.lanvariaRadioBox rUCommon;
		private galriTra.Controls.lanvariaRadioBox rUProject;
		private galriTra.Controls.lanvariaRadioBox rUAll;
		private galriTra.Controls.lanvariaButton btnAdd;
		private galriTra.Controls.lanvariaButton btnDelete;
		private galriTra.Controls.lanvariaLabel lblGrid;
		private galriTra.Controls.lanvariaGridUI gridTable;
		private ORepositoryItemTextBox txtEdit;
		private Container components = null;
		#endregion 

		#region Поля

		/// <summary>
		/// Colour group used for the buttons, radios, grid and text editor in the constructor, and
		/// for combo editors each time RefreshTable runs.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Vista;
		/// <summary>
		/// Prefix for every Lang.Get key of this control except the shared button captions.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.projects.userresults.";

		/// <summary>
		/// Set while rU_CheckedChanged checks and unchecks the radios itself, so the CheckedChanged
		/// events this raises return at once instead of recursing.
		/// </summary>
		bool m_rUSelfChanged = false;

		/// <summary>
		/// These column tables are keyed by lower-case column name, because RefreshTable lowercases
		/// each DataTable column name before looking it up.
		/// </summary>
		private Hashtable m_ColumnCaptions = new Hashtable();
		private Hashtable m_ColumnWidths = new Hashtable();
		private Hashtable m_ColumnVisible = new Hashtable();
		private Hashtable m_ColumnEditors = new Hashtable();

		#endregion Поля

		#region Конструктор

		public CCProjectUResults()
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			btnAdd.UseColorGroup = true;
			btnAdd.ColorGroup = m_ColorGroup;

			btnDelete.UseColorGroup = true;
			btnDelete.ColorGroup = m_ColorGroup;

			rUCommon.UseColorGroup = true;
			rUCommon.ColorGroup = m_ColorGroup;
			rUProject.UseColorGroup = true;
			rUProject.ColorGroup = m_ColorGroup;
			rUAll.UseColorGroup = true;
			rUAll.ColorGroup = m_ColorGroup;
			gridTable.ColorGroup = m_ColorGroup;
			txtEdit.ColorGroup = m_ColorGroup;

			// Raises rU_CheckedChanged, which hides the grid, its label and both buttons, since
			// common mode shows no individual statuses.
			rUCommon.Checked = true;

			m_ColumnCaptions["id"] = Lang.Get(m_LangPref + "colid", "Код");
			m_ColumnCaptions["name"] = Lang.Get(m_LangPref + "coltext", "Значение");
			m_ColumnCaptions["isoutput"] = Lang.Get(m_LangPref + "coltasktype", "Тип задачи");
			m_ColumnCaptions["success"] = Lang.Get(m_LangPref + "colresulttype", "Тип результата");

			m_ColumnWidths["id"] = (int)30;
			m_ColumnWidths["name"] = (int)200;
			m_ColumnWidths["isoutput"] = (int)70;
			m_ColumnWidths["success"] = (int)70;

			// RefreshTable skips columns marked false here entirely, so isdefault and projectid
			// never reach the grid.
			m_ColumnVisible["isdefault"] = false;
			m_ColumnVisible["projectid"] = false;
		
			string tin = Lang.Get(m_LangPref + "tin", "Входящая");
			string tout = Lang.Get(m_LangPref + "tout", "Исходящая");

			string tsuccess = Lang.Get(m_LangPref + "tsuccess", "Успех");
			string tnosuccess = Lang.Get(m_LangPref + "tnosuccess", "Неудача");
			
			ORepositoryItemComboBox checkSuccess = new ORepositoryItemComboBox();			
			m_ColumnEditors["success"] = checkSuccess;

			// Each item holds a boolean value and both captions; the unbound-column handler
			// renders cells through item 0's GetText. DropDownRows equals the item count (2), so
			// both show without scrolling.
			checkSuccess.Properties.Items.Add(new CComboTextBool(false, tsuccess, tnosuccess));
			checkSuccess.Properties.Items.Add(new CComboTextBool(true, tsuccess, tnosuccess));
			checkSuccess.Properties.DropDownRows = checkSuccess.Properties.Items.Count;

			ORepositoryItemComboBox checkSource = new ORepositoryItemComboBox();			
			m_ColumnEditors["isoutput"] = checkSource;

			checkSource.Properties.Items.Add(new CComboTextBool(false, tout, tin));
			checkSource.Properties.Items.Add(new CComboTextBool(true, tout, tin));
			checkSource.Properties.DropDownRows = checkSource.Properties.Items.Count;
		}

		/// <summary>
		/// Creates the text editor shared by every column that has no entry in m_ColumnEditors, and
		/// hooks the handler that converts combo column values.
		/// </summary>
		private void InitializeGridControl()
		{
			txtEdit = new ORepositoryItemTextBox();
			gridTable.CustomUnboundColumnData+=new OGrid2.CustomColumnDataEventHandler(gridTable_CustomUnboundColumnData);
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.lblGrid = new galriTra.Controls.lanvariaLabel();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.lblListType = new galriTra.Controls.lanvariaLabel();
			this.rUCommon = new galriTra.Controls.lanvariaRadioBox();
			this.rUProject = new galriTra.Controls.lanvariaRadioBox();
			this.rUAll = new galriTra.Controls.lanvariaRadioBox();
			this.btnAdd = new galriTra.Controls.lanvariaButton();
			this.btnDelete = new galriTra.Controls.lanvariaButton();
			this.gridTable = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblGrid
			// 
			this.lblGrid.AutoSize = true;
			this.lblGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblGrid.ForeColor = System.Drawing.Color.Black;
			this.lblGrid.Location = new System.Drawing.Point(16, 128);
			this.lblGrid.Name = "lblGrid";
			this.lblGrid.Size = new System.Drawing.Size(193, 16);
			this.lblGrid.TabIndex = 12;
			this.lblGrid.Text = "#Список индивидуальных статусов:";
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.ForeColor = System.Drawing.Color.Black;
			this.lblHeader.Location = new System.Drawing.Point(16, 16);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(281, 16);
			this.lblHeader.TabIndex = 12;
			this.lblHeader.Text = "#Альтернативные пользовательские статусы задач:";
			// 
			// lblListType
			// 
			this.lblListType.AutoSize = true;
			this.lblListType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblListType.ForeColor = System.Drawing.Color.Gray;
			this.lblListType.Location = new System.Drawing.Point(28, 43);
			this.lblListType.Name = "lblListType";
			this.lblListType.Size = new System.Drawing.Size(92, 16);
			this.lblListType.TabIndex = 12;
			this.lblListType.Text = "#Режим вывода:";
			// 
			// rUCommon
			// 
			this.rUCommon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rUCommon.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.rUCommon.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUCommon.Diameter = 14;
			this.rUCommon.DisabledColor = System.Drawing.Color.LightGray;
			this.rUCommon.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rUCommon.GrayText = "";
			this.rUCommon.Location = new System.Drawing.Point(189, 40);
			this.rUCommon.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUCommon.Name = "rUCommon";
			this.rUCommon.Size = new System.Drawing.Size(443, 24);
			this.rUCommon.TabIndex = 10;
			this.rUCommon.Text = "#Общие статусы call-центра";
			this.rUCommon.UseColorGroup = false;
			this.rUCommon.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
			// 
			// rUProject
			// 
			this.rUProject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rUProject.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.rUProject.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUProject.Diameter = 14;
			this.rUProject.DisabledColor = System.Drawing.Color.LightGray;
			this.rUProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rUProject.GrayText = "";
			this.rUProject.Location = new System.Drawing.Point(189, 64);
			this.rUProject.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUProject.Name = "rUProject";
			this.rUProject.Size = new System.Drawing.Size(443, 24);
			this.rUProject.TabIndex = 11;
			this.rUProject.Text = "#Индивидуальные статусы для проекта";
			this.rUProject.UseColorGroup = false;
			this.rUProject.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
			// 
			// rUAll
			// 
			this.rUAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.rUAll.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.rUAll.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUAll.Diameter = 14;
			this.rUAll.DisabledColor = System.Drawing.Color.LightGray;
			this.rUAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rUAll.GrayText = "";
			this.rUAll.Location = new System.Drawing.Point(189, 88);
			this.rUAll.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rUAll.Name = "rUAll";
			this.rUAll.Size = new System.Drawing.Size(443, 24);
			this.rUAll.TabIndex = 12;
			this.rUAll.Text = "#Индивидуальные и общие статусы";
			this.rUAll.UseColorGroup = false;
			this.rUAll.CheckedChanged += new System.EventHandler(this.rU_CheckedChanged);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAdd.Image = null;
			this.btnAdd.Location = new System.Drawing.Point(544, 144);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ShowFocusRect = true;
			this.btnAdd.Size = new System.Drawing.Size(88, 24);
			this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAdd.TabIndex = 21;
			this.btnAdd.Text = "#Добавить";
			this.btnAdd.UseColorGroup = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDelete.BackColor3 = System.Drawing.Color.White;
			this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDelete.Image = null;
			this.btnDelete.Location = new System.Drawing.Point(544, 176);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.ShowFocusRect = true;
			this.btnDelete.Size = new System.Drawing.Size(88, 24);
			this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDelete.TabIndex = 22;
			this.btnDelete.Text = "#Удалить";
			this.btnDelete.UseColorGroup = false;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// gridTable
			// 
			this.gridTable.AllowSort = true;
			this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(16, 144);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridTable.Size = new System.Drawing.Size(520, 160);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.TabIndex = 23;

			// 
			// CCProjectUResults
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridTable);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.rUCommon);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.lblListType);
			this.Controls.Add(this.rUProject);
			this.Controls.Add(this.rUAll);
			this.Controls.Add(this.lblGrid);
			this.Name = "CCProjectUResults";
			this.Size = new System.Drawing.Size(648, 320);
			this.SizeChanged += new System.EventHandler(this.CCProjectUResults_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
			lblGrid.Text = Lang.Get(m_LangPref + "statelist", "Список индивидуальных статусов:");
			lblHeader.Text = Lang.Get(m_LangPref + "header", "Альтернативные пользовательские статусы задач:");
			lblListType.Text = Lang.Get(m_LangPref + "listtype", "Режим вывода:");
			rUCommon.Text = Lang.Get(m_LangPref + "rcommon", "Общие статусы call-центра");
			rUProject.Text = Lang.Get(m_LangPref + "rproject", "Индивидуальные статусы для проекта");
			rUAll.Text = Lang.Get(m_LangPref + "rall", "Индивидуальные и общие статусы");
			btnAdd.Text = Lang.Get("cli.buttons.add", "Добавить");
			btnDelete.Text = Lang.Get("cli.buttons.delete", "Удалить");
		}


#endregion 

		#region Properties

		/// <summary>
		/// Write-only; null is ignored. Checking a radio raises rU_CheckedChanged, which sets grid
		/// visibility. A mode matching no case leaves the radios as they were, and the table still
		/// loads.
		/// </summary>
		public TaskProject Project
		{
			set
			{
				if (value == null)
				{
					return;
				}
				switch (value.UserResultMode)
				{
					case TaskProject.EUserResultMode.Common:
						rUCommon.Checked = true;
						break;
					case TaskProject.EUserResultMode.Project:
						rUProject.Checked = true;
						break;
					case TaskProject.EUserResultMode.All:
						rUAll.Checked = true;
						break;
				}

				RefreshTable(value.Id);
				rUCommon.Focus();
			}
		}

		/// <summary>
		/// Maps the checked radio to the mode; with none checked the mode is left unchanged. The
		/// grid's edits are then saved under tp.Id.
		/// </summary>
		public void FillProjectBySelected(ref TaskProject tp)
		{
			if (rUCommon.Checked)
				tp.UserResultMode = TaskProject.EUserResultMode.Common;
			else if (rUProject.Checked)
				tp.UserResultMode = TaskProject.EUserResultMode.Project;
			else if (rUAll.Checked)
				tp.UserResultMode = TaskProject.EUserResultMode.All;

			SaveDataFromTable(tp.Id);
		}


		#endregion Properties

		#region Events

		/// <summary>
		/// Example: a height of 400 gives a grid of 227; a height of 600 gives 427, capped to 320.
		/// </summary>
		private void CCProjectUResults_SizeChanged(object sender, System.EventArgs e)
		{
			int newh = Height - 173;
			gridTable.Height = Math.Min(newh, 320);
		}


		#endregion Events

		#region Логика

		/// <summary>
		/// Makes the three radios one exclusive group by clearing all of them and rechecking the
		/// sender. The grid, its label and the buttons are visible only in Project or All mode.
		/// </summary>
		private void rU_CheckedChanged(object sender, EventArgs e)
		{
			if (m_rUSelfChanged)
				return;

			// The sender is expected to be one of the three radios wired in InitializeComponent.
			lanvariaRadioBox rU = sender as lanvariaRadioBox;
			m_rUSelfChanged = true;
			rUCommon.Checked = false;
			rUProject.Checked = false;
			rUAll.Checked = false;
			rU.Checked = true;
			m_rUSelfChanged = false;

			bool custom = rU == rUProject || rU == rUAll;
			lblGrid.Visible = gridTable.Visible = btnAdd.Visible = btnDelete.Visible = custom;
		}

		/// <summary>
		/// The fetch sits outside the try, so its exceptions reach the caller; failures while
		/// building columns are only logged. Tag keeps the original column name for the
		/// unbound-column handler.
		/// </summary>
		private void RefreshTable(Guid idproject)
		{
			DataTable dt = ClientStatic.CP.CallCenter_Project_GetProjectUserResults(idproject);
			
			try
			{
				gridTable.DataSource = null;
				ArrayList al = new ArrayList();
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					DataColumn dc = dt.Columns[i];
					string col = dc.ColumnName;
					string colid = col.ToLower();

					OGrid2.CDataColumn oc = new OGrid2.CDataColumn();
					oc.Caption = col;
					oc.FieldName = col;
					oc.Width = 100;

					string d;
					d = m_ColumnCaptions[colid] as string;
					if(d != null)
						oc.Caption = d;
					oc.Tag = col;

					if (m_ColumnVisible.Contains(colid))
					{
						// A true flag lets the column continue through width and editor setup;
						// false drops it via continue.
						bool v = (bool)m_ColumnVisible[colid];
						oc.Visible = v;
						if (!v)
							continue;
					}
					if (m_ColumnWidths.Contains(colid))
					{
						int w = (int)m_ColumnWidths[colid];
						oc.Width = w;
					}
					if (m_ColumnEditors.Contains(colid))
					{
						IRepositoryItem r = (IRepositoryItem)m_ColumnEditors[colid];
						oc.ColumnEdit = r;
						if (r is ORepositoryItemComboBox)
						{
							ORepositoryItemComboBox ric = r as ORepositoryItemComboBox;
							// Combo editors are made non-typeable, so only listed items can be
							// picked, and are recoloured on every refresh.
							ric.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
							ric.UseColorGroup = true;
							ric.ColorGroup = m_ColorGroup;
						}
					}
					else
					{
						oc.ColumnEdit = txtEdit;
					}
					al.Add(oc);
				}
				// Copies the ArrayList into the typed array the Columns property takes.
				OGrid2.CDataColumn[] ocs = new OGrid2.CDataColumn[al.Count];
				for (int i = 0; i < al.Count; i++)
				{
					ocs[i] = al[i] as OGrid2.CDataColumn;
				}
				gridTable.Columns = ocs;
				gridTable.DataSource = dt;
				gridTable.SortColumn(0, true);
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Closes any open cell editor before row states are read.
		/// </summary>
		private void SaveDataFromTable(Guid idproject)
		{
			gridTable.CloseEditor();
			bool changed = false;

			DataTable dt = gridTable.DataSource as DataTable;

			if (dt != null)
			{
				// Any row still in the collection whose state is not Unchanged marks the table as
				// changed.
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					DataRow dr = dt.Rows[i];
					if (dr.RowState != DataRowState.Unchanged)
						changed = true;
				}

				// Without the CCProjects_Save right, edits are dropped without notice.
				if (changed && ClientStatic.User.RightIsSet("CCProjects_Save"))
				{
					ClientStatic.CP.CallCenter_Project_SaveProjectUserResults(idproject, dt);
				}
			}
		}

		#endregion Логика

		/// <summary>
		/// Expects the DataTable set by RefreshTable. Each column gets a typed default: "" for
		/// string, false for bool, 0 for int and decimal, Guid.Empty for Guid, and null for any
		/// other type.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			DataTable dt = gridTable.DataSource as DataTable;

			DataRow dr = dt.NewRow();

			for (int i = 0; i < dt.Columns.Count; i++)
			{
			  object value = null;
			  Type type = dt.Columns[i].DataType;

			  if(type == typeof(string)) value = "";
			  else if(type == typeof(bool)) value = false;
			  else if(type == typeof(int)) value = 0;
			  else if(type == typeof(decimal)) value = 0;
			  else if(type == typeof(Guid)) value = Guid.Empty;

			  dr[dt.Columns[i].ColumnName] = value;
			}

			dt.Rows.Add(dr);

			// The new row is last in the table; GetRowHandle maps that index to a grid handle so
			// focus moves to it.
			int rowhandle = dt.Rows.Count - 1;
			gridTable.DataSource = dt;
			gridTable.FocusedRowHandle = gridTable.GetRowHandle(rowhandle);
		}

		/// <summary>
		/// Does nothing unless a valid row is focused. Afterwards the same handle is refocused if
		/// still valid. Example: deleting handle 2 of 5 focuses handle 2, now the next row.
		/// </summary>
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			int rowHandle = gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(rowHandle))
				return;

			gridTable.DeleteRow(rowHandle);

			if (gridTable.RowCount > 0 && gridTable.IsValidRowHandle(rowHandle))
				gridTable.FocusedRowHandle = rowHandle;
		}

		/// <summary>
		/// Only columns with an entry in m_ColumnEditors are handled. On get, the raw row value is
		/// turned into display text by the first combo item. On set, a picked IComboTextField is
		/// unwrapped to its current value before the grid stores it. Errors are logged.
		/// </summary>
		private void gridTable_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e)
		{
			try
			{
			if(e.IsGetData)
			{
				// The original-case name indexes the DataRow; the lower-case form is used only for
				// the m_ColumnEditors lookups.
				string colid = e.Column.Tag as string;
				if (m_ColumnEditors.Contains(colid.ToLower()))
				{
					DataRowView drv = gridTable.GetRow(e.RowHandle) as DataRowView;
					if (drv == null)
						return;
					object d = drv.Row[colid];

					IRepositoryItem r = m_ColumnEditors[colid.ToLower()] as IRepositoryItem;
					if (r is ORepositoryItemComboBox)
					{
						ORepositoryItemComboBox ric = r as ORepositoryItemComboBox;
						if (ric.Properties.Items.Count > 0)
						{
							IComboTextField ict = ric.Properties.Items[0] as IComboTextField;
							e.Value = ict.GetText(d);
						}
					}
				}
			}
			else if(e.IsSetData)
			{
				string colname = e.Column.Tag as string;
				if (m_ColumnEditors.Contains(colname.ToLower()))
				{
					object value = e.Value;
					if (e.Value is IComboTextField)
						value = (e.Value as IComboTextField).GetCurrentValue();
					e.Value = value;
				}
			}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// IClientControl members; this control takes no action on show or hide.
		/// </summary>
		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}
	}
}
