/*
 * Shows a dialog where the user picks an .xls workbook and a sheet, then reads that sheet into a
 * DataTable exposed by Table. Choosing a file through the edit's button sets the file name. The
 * change handler then calls GetTables to refill the sheet combo and select the first sheet.
 * btnOk_Click builds a Jet OLE DB connection whose HDR flag follows the header checkbox, and fills
 * m_Table from the chosen sheet. Each time the form becomes visible, the file name, checkbox and
 * table are reset, so one instance can be shown repeatedly.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Lists
{
	/// <summary>
	/// Форма импорта данных из файла Excel.
	/// </summary>
	public class ExcelImportForm : lanvariaForm
	{
		#region Variables
		private lanvariaBevel lanvariaBevel1;
		private lanvariaButton btnOk;
		private lanvariaButton btnCancel;
		private lanvariaButtonEdit2 bteFileName;
		private lanvariaLabel lblFile;
		private lanvariaComboBox2 cbxListsNames;
		private lanvariaLabel lblList;
		private lanvariaCheckBox chkHeader;
		private lanvariaSmallTabPanel HeaderTab;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Index into the ClientColors arrays; the constructor uses it to override the designer's
		/// fixed colours with entries from this group.
		/// </summary>
		EColorGroup m_ColorGroup = EColorGroup.Danger;
		/// <summary>
		/// Prefix for Lang keys; for example the suffix "header" becomes the key
		/// "cli.modules.cc.lists.excelform.header".
		/// </summary>
		string m_LangPref="cli.modules.cc.lists.excelform.";
		/// <summary>
		/// Written only by btnOk_Click and set back to null whenever the form is shown; read
		/// through Table.
		/// </summary>
		System.Data.DataTable m_Table = null;
		#endregion
		#region Constructor
		public ExcelImportForm()
		{
			InitializeComponent();
			// Must follow InitializeComponent because it writes to controls created there,
			// replacing the designer's "#"-prefixed texts.
			SetLanguage();

			// Цвета контролов
			this.HeaderTab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			btnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			btnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			btnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			btnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			btnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			btnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			btnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			btnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			bteFileName.UseColorGroup = true;
			bteFileName.ColorGroup = m_ColorGroup;
			cbxListsNames.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			cbxListsNames.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			cbxListsNames.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
			cbxListsNames.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chkHeader.ArrowsColor = System.Drawing.Color.FromArgb(120, 133, 144);
			chkHeader.DisabledColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
			chkHeader.GrayColor = ClientColors.c_Shadow[(int)m_ColorGroup];
			chkHeader.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chkHeader.NotCheckedColor = ClientColors.c_Shadow[(int)m_ColorGroup];
			chkHeader.RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chkHeader.SelColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
		}
		#endregion
		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.HeaderTab = new galriTra.Controls.lanvariaSmallTabPanel();
			this.btnOk = new galriTra.Controls.lanvariaButton();
			this.btnCancel = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.bteFileName = new galriTra.Controls.lanvariaButtonEdit2();
			this.lblFile = new galriTra.Controls.lanvariaLabel();
			this.cbxListsNames = new galriTra.Controls.lanvariaComboBox2();
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.chkHeader = new galriTra.Controls.lanvariaCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.bteFileName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxListsNames.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// HeaderTab
			// 
			this.HeaderTab.ActiveTabIndex = -1;
			this.HeaderTab.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.HeaderTab.Caption = "#Импорт из Excel";
			this.HeaderTab.CenterText = false;
			this.HeaderTab.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderTab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.HeaderTab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(204)));
			this.HeaderTab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(204)));
			this.HeaderTab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World, ((System.Byte)(204)));
			this.HeaderTab.Location = new System.Drawing.Point(0, 0);
			this.HeaderTab.MaxButton = false;
			this.HeaderTab.MinButton = false;
			this.HeaderTab.Name = "HeaderTab";
			this.HeaderTab.Size = new System.Drawing.Size(478, 50);
			this.HeaderTab.TabIndex = 0;
			this.HeaderTab.OnCrossClicked += new System.EventHandler(this.HeaderTab_OnCrossClicked);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
			this.btnOk.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
			this.btnOk.BackColor3 = System.Drawing.Color.White;
			this.btnOk.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnOk.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnOk.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnOk.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.btnOk.ColorGroup = galriTra.Controls.EColorGroup.Main;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.btnOk.Image = null;
			this.btnOk.Location = new System.Drawing.Point(256, 261);
			this.btnOk.Name = "btnOk";
			this.btnOk.ShowFocusRect = true;
			this.btnOk.Size = new System.Drawing.Size(96, 24);
			this.btnOk.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnOk.TabIndex = 100;
			this.btnOk.Text = "#ОК";
			this.btnOk.UseColorGroup = false;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
			this.btnCancel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
			this.btnCancel.BackColor3 = System.Drawing.Color.White;
			this.btnCancel.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.Main;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.btnCancel.Image = null;
			this.btnCancel.Location = new System.Drawing.Point(360, 261);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ShowFocusRect = true;
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnCancel.TabIndex = 101;
			this.btnCancel.Text = "#Отмена";
			this.btnCancel.UseColorGroup = false;
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.HLine;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.Gray;
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(0, 244);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(480, 1);
			this.lanvariaBevel1.TabIndex = 10;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// bteFileName
			// 
			this.bteFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bteFileName.EditValue = "";
			this.bteFileName.Location = new System.Drawing.Point(32, 88);
			this.bteFileName.Name = "bteFileName";
			this.bteFileName.Properties.AllowFocused = false;
			this.bteFileName.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.bteFileName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.bteFileName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.bteFileName.Properties.Appearance.Options.UseBackColor = true;
			this.bteFileName.Properties.Appearance.Options.UseBorderColor = true;
			this.bteFileName.Properties.Appearance.Options.UseFont = true;
			this.bteFileName.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
			this.bteFileName.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.bteFileName.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.bteFileName.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.bteFileName.Properties.AutoHeight = false;
			this.bteFileName.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.bteFileName.Properties.ButtonClick += new galriTra.Controls.ButtonPressedEventHandler(this.bteFileName_Properties_ButtonClick);
			this.bteFileName.Size = new System.Drawing.Size(416, 19);
			this.bteFileName.TabIndex = 11;
			this.bteFileName.EditValueChanged += new System.EventHandler(this.bteFileName_EditValueChanged);
			// 
			// lblFile
			// 
			this.lblFile.AutoSize = true;
			this.lblFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFile.Location = new System.Drawing.Point(32, 72);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(168, 16);
			this.lblFile.TabIndex = 12;
			this.lblFile.Text = "#Выберите файл для импорта:";
			// 
			// cbxListsNames
			// 
			this.cbxListsNames.EditValue = "";
			this.cbxListsNames.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
			this.cbxListsNames.Location = new System.Drawing.Point(32, 152);
			this.cbxListsNames.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxListsNames.Name = "cbxListsNames";
			this.cbxListsNames.Properties.AllowFocused = false;
			this.cbxListsNames.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxListsNames.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbxListsNames.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxListsNames.Properties.Appearance.Options.UseFont = true;
			this.cbxListsNames.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxListsNames.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxListsNames.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxListsNames.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxListsNames.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxListsNames.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxListsNames.Properties.AutoHeight = false;
			this.cbxListsNames.Properties.DropDownRows = 20;
			this.cbxListsNames.Properties.ShowPopupShadow = false;
			this.cbxListsNames.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxListsNames.Size = new System.Drawing.Size(416, 19);
			this.cbxListsNames.TabIndex = 13;
			this.cbxListsNames.UseLeftDots = false;
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblList.Location = new System.Drawing.Point(32, 136);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(213, 16);
			this.lblList.TabIndex = 14;
			this.lblList.Text = "#Лист, на котором содержатся данные:";
			// 
			// chkHeader
			// 
			this.chkHeader.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkHeader.BlockCheckBoxes = false;
			this.chkHeader.CheckByRow = true;
			this.chkHeader.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.chkHeader.Gray = false;
			this.chkHeader.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.chkHeader.GrayText = "";
			this.chkHeader.LeftMargin = 3;
			this.chkHeader.Location = new System.Drawing.Point(29, 197);
			this.chkHeader.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.chkHeader.Name = "chkHeader";
			this.chkHeader.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.chkHeader.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.chkHeader.RectSize = 15;
			this.chkHeader.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.chkHeader.Selected = false;
			this.chkHeader.ShowUpDown = false;
			this.chkHeader.Size = new System.Drawing.Size(347, 24);
			this.chkHeader.TabIndex = 15;
			this.chkHeader.Text = "#Первая строка содержит заголовки столбцов данных";
			this.chkHeader.TopMargin = 3;
			this.chkHeader.WordWrap = false;
			// 
			// ExcelImportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(478, 302);
			this.ControlBox = false;
			this.Controls.Add(this.chkHeader);
			this.Controls.Add(this.lblList);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.cbxListsNames);
			this.Controls.Add(this.bteFileName);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.HeaderTab);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExcelImportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.ExcelImportForm_Load);
			this.VisibleChanged += new System.EventHandler(this.ExcelImportForm_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.bteFileName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxListsNames.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#region Language
		void SetLanguage()
		{
			// Form texts use keys under m_LangPref, while the two buttons use the shared
			// cli.buttons keys.
			HeaderTab.Caption = Lang.Get(m_LangPref+"header","Импорт из Excel");
			lblFile.Text = Lang.Get(m_LangPref+"filelabel","Выберите файл для импорта:");
			lblList.Text = Lang.Get(m_LangPref+"listlabel","Лист, на котором содержатся данные:");
			chkHeader.Text = Lang.Get(m_LangPref+"firstrow","Первая строка содержит заголовки столбцов данных");
			btnOk.Text = Lang.Get("cli.buttons.ok","ОК");
			btnCancel.Text = Lang.Get("cli.buttons.cancel","Отмена");
		}
		#endregion
		#region bteFileName_Properties_ButtonClick
		private void bteFileName_Properties_ButtonClick(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			// Диалог открытия файла
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = lanvaria.Objects.Lang.Get(m_LangPref+"ofdheader","Открыть");
			ofd.ReadOnlyChecked = true;
			ofd.Multiselect = false;
			string excelFiles = lanvaria.Objects.Lang.Get("cli.inside.excelfiles","Файлы Microsoft Excel");
			// Only .xls files are offered, matching the "Excel 8.0" format that both connection
			// strings below declare.
			ofd.Filter = excelFiles + " (*.xls)|*.xls";
			
			if(ofd.ShowDialog(this) == DialogResult.OK)
			{
				// Changing the name is what refreshes the sheet list, through
				// bteFileName_EditValueChanged.
				bteFileName.Text = ofd.FileName;
			}
		}
		#endregion
		#region HeaderTab_OnCrossClicked
		private void HeaderTab_OnCrossClicked(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
		#region btnOk_Click
		private void btnOk_Click(object sender, System.EventArgs e)
		{			
			// Import runs only when both a file and a sheet are chosen; otherwise m_Table keeps
			// its value, which is null if no import has run since the form was shown.
			if( cbxListsNames.SelectedIndex >= 0 && !bteFileName.Text.Equals(string.Empty) )
			{
				OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
				builder.Provider = "Microsoft.Jet.OLEDB.4.0";
				builder.DataSource = bteFileName.Text;
				// With the checkbox set this yields "Excel 8.0; HDR=Yes; IMEX=1": HDR=Yes turns
				// the first row into column names, and IMEX=1 reads mixed-type columns as text.
				builder["Extended Properties"] = "Excel 8.0; HDR=" + (chkHeader.Checked ? "Yes" : "No") + "; IMEX=1";
				OleDbConnection connection = new OleDbConnection(builder.ConnectionString);
				OleDbCommand commandEx = new OleDbCommand();
				// Doubling "]" keeps the sheet name inside the bracketed identifier, so a sheet
				// "a]b" becomes "Select * from [a]]b]".
				commandEx.CommandText = "Select * from [" + cbxListsNames.Text.Replace("]", "]]") + "]";
				commandEx.CommandType = CommandType.Text;
				commandEx.Connection = connection;
				OleDbDataAdapter adapter = new OleDbDataAdapter(commandEx);
				// The new table is assigned before Open, so if Open throws, the exception leaves
				// this handler and m_Table holds an empty table instead of the previous result.
				m_Table = new System.Data.DataTable();
				connection.Open();
				try
				{
					adapter.Fill(m_Table);
				}
				finally
				{
					// Runs even when Fill throws, so the connection is never left open.
					connection.Close();
				}
			}
		}
		#endregion
		#region ExcelImportForm_VisibleChanged
		private void ExcelImportForm_VisibleChanged(object sender, System.EventArgs e)
		{
			if( this.Visible )
			{
				// Clearing the file name and table each time the form is shown resets it for reuse.
				// An empty name is ignored by the EditValueChanged handler, so the sheet list is
				// not cleared.
				this.bteFileName.Text = "";
				this.chkHeader.Checked = false;
				this.m_Table = null;
			}
		}
		#endregion
		#region GetTables
		/// <summary>
		/// Returns the sheet names of a workbook in schema order. If opening the file or reading
		/// the schema fails, the error is logged and an empty list is returned.
		/// </summary>
		public ArrayList GetTables(string fileName)
		{
			ArrayList arl = new ArrayList();
			// Таким образом подключаемся к Excel-файлу.
			OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
			builder.Provider = "Microsoft.Jet.OLEDB.4.0";
			builder.DataSource = fileName;
			// Only the schema is read here, so HDR and IMEX are not needed.
			builder["Extended Properties"] = "Excel 8.0;";
			OleDbConnection conn = new OleDbConnection(builder.ConnectionString);
			try
			{
				try
				{
					conn.Open();
					// Получаем массив таблиц. Каждая таблица - это имя листа.
					DataTable dtable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] {null,null,null,"TABLE"});
					
					foreach (DataRow dr in dtable.Rows)
					{
						arl.Add(dr[2]);
					}
				}
				catch(System.Exception er)
				{
					// Failures are logged rather than rethrown, so the caller gets the names
					// collected so far, which is none if Open failed.
					ClientStatic.Log(string.Format("File: '{0}' - {1}", fileName, er));
				}
			}
			finally
			{
				// Закрываем соединение.
				conn.Close();
			}
			return arl;
		}
		#endregion GetTables
		#region bteFileName_EditValueChanged
		private void bteFileName_EditValueChanged(object sender, System.EventArgs e)
		{
			// An empty name is skipped, which is why clearing the name on show leaves the previous
			// sheet list in place.
			if( !bteFileName.Text.Equals(string.Empty) )
			{
				// BeginUpdate and EndUpdate bracket the clear-and-refill so the list is rebuilt as
				// one update.
				cbxListsNames.Properties.Items.BeginUpdate();
				cbxListsNames.Properties.Items.Clear();
				cbxListsNames.Properties.Items.AddRange(GetTables(bteFileName.Text));
				// Only a non-empty list gets a selection. If GetTables returned nothing, no index
				// is set here, and btnOk_Click imports only when SelectedIndex is at least 0.
				if( cbxListsNames.Properties.Items.Count > 0 )
				{
					cbxListsNames.SelectedIndex = 0;
				}
				cbxListsNames.Properties.Items.EndUpdate();
			}
		}
		#endregion bteFileName_EditValueChanged
		#region ExcelImportForm_Load
		private void ExcelImportForm_Load(object sender, System.EventArgs e)
		{
			
		}
		#endregion
		#region Properties
		/// <summary>
		/// Holds the last imported sheet, or null if OK has not imported anything since the form
		/// was shown.
		/// </summary>
		public DataTable Table
		{
			get
			{
				return m_Table;
			}
		}
		#endregion
	}
}
