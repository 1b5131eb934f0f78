/*
 * A modal dialog that imports tabular data from a chosen file into a DataTable. Picking a file
 * fills bteFileName, and its EditValueChanged handler refills cbxListsNames by extension: .xls
 * gets the sheet names read through OLE DB, and .csv gets four delimiter choices. On OK,
 * btnOk_Click reads the selected sheet with an OleDbDataAdapter, or parses the CSV with the
 * selected delimiter, and stores the result in m_Table for the caller to read through Table. Each
 * time the form is shown, VisibleChanged clears the file name, header flag and table.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;

using lanvaria.Objects;
using lanvaria.Classes;
using galriTra.Controls;
using System.ComponentModel;
using System.Drawing;
using lanvaria.UI;
using System.Drawing.Drawing2D;

namespace galriTra.CallCenter.Lists
{
    public class ExcelImportForm : galriTra.Controls.lanvariaForm
    {
        private lanvariaBevel lanvariaBevel1;
        private lanvariaButton btnOk;
        private lanvariaButton btnCancel;
        private lanvariaButtonEdit2 bteFileName;
        private lanvariaLabel lblFile;
        private lanvariaComboBox2 cbxListsNames;
        private lanvariaLabel lblList;
        private lanvariaCheckBox chkHeader;
        private Container components = null;

        private lanvariaSmallTabPanel HeaderTab;
        /// <summary>
        /// Index into each ClientColors array; the constructor uses it to replace the designer's
        /// hard-coded colours with the group's palette.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
        /// <summary>
        /// Written only by btnOk_Click, set to null each time the form becomes visible, and read by
        /// callers through Table.
        /// </summary>
        private DataTable m_Table;
        /// <summary>
        /// Prefix joined with a key suffix for Lang.Get; the second Lang.Get argument is the
        /// Russian text shown for that key.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.lists.excelform.";

        public ExcelImportForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes into controls created there
            // and replaces their "#"-marked designer captions.
            SetLanguage();

            //=== Установка цветов контролов по ColorGroup =============

            HeaderTab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            // These lines run after InitializeComponent, so they override the fixed designer
            // colours for both buttons with the palette entries for m_ColorGroup.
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
            // This disabled background is a fixed colour, not a palette entry, so it stays the
            // same whatever m_ColorGroup is.
            cbxListsNames.Properties.AppearanceDisabled.BackColor = Color.FromArgb(235, 240, 220);
            cbxListsNames.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            chkHeader.ArrowsColor = Color.FromArgb(120, 133, 144);
            chkHeader.DisabledColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
            chkHeader.GrayColor = ClientColors.c_Shadow[(int)m_ColorGroup];
            chkHeader.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            chkHeader.NotCheckedColor = ClientColors.c_Shadow[(int)m_ColorGroup];
            chkHeader.RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            chkHeader.SelColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
        }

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

        /// <summary>
        /// Builds and places the controls and wires the handlers: cross click, OK click, file-name
        /// change, file-button press, Load and VisibleChanged. btnOk carries DialogResult.OK, and
        /// btnCancel is both DialogResult.Cancel and the form's CancelButton, so Esc cancels.
        /// </summary>
        private void InitializeComponent()
        {
            ControlButton controlButton1 = new ControlButton();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExcelImportForm));
            ControlButton controlButton2 = new ControlButton();
            HeaderTab = new lanvariaSmallTabPanel();
            btnOk = new lanvariaButton();
            btnCancel = new lanvariaButton();
            lanvariaBevel1 = new lanvariaBevel();
            bteFileName = new lanvariaButtonEdit2();
            lblFile = new lanvariaLabel();
            cbxListsNames = new lanvariaComboBox2();
            lblList = new lanvariaLabel();
            chkHeader = new lanvariaCheckBox();
            this.SuspendLayout();
            HeaderTab.ActiveTabIndex = -1;
            HeaderTab.AutoMakeTopDock = true;
            HeaderTab.BackColor = Color.FromArgb(186, 74, 67);
            HeaderTab.Caption = "#Импорт из файла";
            HeaderTab.CenterText = false;
            HeaderTab.Dock = DockStyle.Top;
            HeaderTab.DrawLogo = false;
            HeaderTab.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            HeaderTab.FontCaption = new Font("Microsoft Sans Serif", 15F, FontStyle.Regular, GraphicsUnit.Point, 204);
            HeaderTab.FontTabActive = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            HeaderTab.FontTabInactive = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            HeaderTab.Location = new Point(0, 0);
            HeaderTab.MaxButton = false;
            HeaderTab.MinButton = false;
            HeaderTab.Name = "HeaderTab";
            HeaderTab.Size = new Size(478, 50);
            HeaderTab.TabIndex = 0;
            HeaderTab.OnCrossClicked += new EventHandler(HeaderTab_OnCrossClicked);
            btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnOk.BackColor = Color.FromArgb(236, 223, 224);
            btnOk.BackColor2 = Color.FromArgb(247, 241, 241);
            btnOk.BackColor3 = Color.White;
            btnOk.BackColorPressedBorder = Color.Empty;
            btnOk.BackColorPressedBottom = Color.Empty;
            btnOk.BackColorPressedTop = Color.Empty;
            btnOk.BorderColor = Color.FromArgb(186, 74, 67);
            btnOk.ColorGroup = EColorGroup.Default;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            btnOk.Image = null;
            btnOk.Location = new Point(256, 261);
            btnOk.Name = "btnOk";
            btnOk.ShowFocusRect = true;
            btnOk.Size = new Size(96, 24);
            btnOk.SmoothingMode = SmoothingMode.HighQuality;
            btnOk.TabIndex = 100;
            btnOk.Text = "#ОК";
            btnOk.UseColorGroup = false;
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnCancel.BackColor = Color.FromArgb(236, 223, 224);
            btnCancel.BackColor2 = Color.FromArgb(247, 241, 241);
            btnCancel.BackColor3 = Color.White;
            btnCancel.BackColorPressedBorder = Color.Empty;
            btnCancel.BackColorPressedBottom = Color.Empty;
            btnCancel.BackColorPressedTop = Color.Empty;
            btnCancel.BorderColor = Color.FromArgb(186, 74, 67);
            btnCancel.ColorGroup = EColorGroup.Default;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            btnCancel.Image = null;
            btnCancel.Location = new Point(360, 261);
            btnCancel.Name = "btnCancel";
            btnCancel.ShowFocusRect = true;
            btnCancel.Size = new Size(96, 24);
            btnCancel.SmoothingMode = SmoothingMode.HighQuality;
            btnCancel.TabIndex = 101;
            btnCancel.Text = "#Отмена";
            btnCancel.UseColorGroup = false;
            lanvariaBevel1.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
            lanvariaBevel1.BevelType = EBevelType.LineBottom;
            lanvariaBevel1.LineColor = Color.Gray;
            lanvariaBevel1.LineDashStyle = DashStyle.Solid;
            lanvariaBevel1.LineMargin = 0;
            lanvariaBevel1.Location = new Point(0, 244);
            lanvariaBevel1.Name = "lanvariaBevel1";
            lanvariaBevel1.Size = new Size(480, 1);
            lanvariaBevel1.TabIndex = 10;
            lanvariaBevel1.Text = "lanvariaBevel1";
            bteFileName.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right)));
            bteFileName.BorderColor = Color.FromArgb(186, 74, 67);
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 18;
            bteFileName.ButtonRight = controlButton1;
            bteFileName.DisabledBackColor = Color.Empty;
            bteFileName.DisabledBorderColor = Color.Empty;
            bteFileName.DisabledForeColor = Color.Empty;
            bteFileName.EditValue = "";
            bteFileName.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            bteFileName.ForeColor = Color.Black;
            bteFileName.Location = new Point(32, 88);
            bteFileName.MainColor = Color.Black;
            bteFileName.Name = "bteFileName";
            bteFileName.ReadOnly = true;
            bteFileName.SelectionLength = 0;
            bteFileName.SelectionStart = 0;
            bteFileName.Size = new Size(416, 19);
            bteFileName.TabIndex = 11;
            bteFileName.ViewOnly = true;
            bteFileName.EditValueChanged += new EventHandler(bteFileName_EditValueChanged);
            bteFileName.ButtonPressed += new ButtonPressedEventHandler(bteFileName_ButtonPressed);
            lblFile.AutoSize = true;
            lblFile.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            lblFile.Location = new Point(32, 72);
            lblFile.Name = "lblFile";
            lblFile.Size = new Size(163, 13);
            lblFile.TabIndex = 12;
            lblFile.Text = "#Выберите файл для импорта:";
            cbxListsNames.BorderColor = Color.FromArgb(186, 74, 67);
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            cbxListsNames.ButtonRight = controlButton2;
            cbxListsNames.DisabledBackColor = Color.Empty;
            cbxListsNames.DisabledBorderColor = Color.Empty;
            cbxListsNames.DisabledForeColor = Color.Empty;
            cbxListsNames.EditValue = "";
            cbxListsNames.ForeColor = Color.Black;
            cbxListsNames.HighLightColor = Color.FromArgb(221, 165, 162);
            cbxListsNames.Location = new Point(32, 152);
            cbxListsNames.MainColor = Color.FromArgb(186, 74, 67);
            cbxListsNames.Name = "cbxListsNames";
            cbxListsNames.ReadOnly = true;
            cbxListsNames.SelectedIndex = -1;
            cbxListsNames.SelectedItem = null;
            cbxListsNames.SelectedText = "";
            cbxListsNames.SelectionLength = 0;
            cbxListsNames.SelectionStart = 0;
            cbxListsNames.Size = new Size(416, 19);
            cbxListsNames.TabIndex = 13;
            cbxListsNames.UseLeftDots = false;
            cbxListsNames.ViewOnly = true;
            lblList.AutoSize = true;
            lblList.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            lblList.Location = new Point(32, 136);
            lblList.Name = "lblList";
            lblList.Size = new Size(211, 13);
            lblList.TabIndex = 14;
            lblList.Text = "#Лист, на котором содержатся данные:";
            chkHeader.ArrowsColor = Color.FromArgb(120, 133, 144);
            chkHeader.BlockCheckBoxes = false;
            chkHeader.CheckByRow = true;
            chkHeader.ColorGroup = EColorGroup.cgCommon;
            chkHeader.DisabledBackColor = Color.FromArgb(248, 249, 250);
            chkHeader.DisabledColor = Color.FromArgb(248, 249, 250);
            chkHeader.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            chkHeader.Gray = false;
            chkHeader.GrayColor = Color.FromArgb(234, 238, 242);
            chkHeader.GrayText = "";
            chkHeader.LeftMargin = 3;
            chkHeader.Location = new Point(29, 197);
            chkHeader.MarkColor = Color.FromArgb(186, 74, 67);
            chkHeader.Name = "chkHeader";
            chkHeader.NotCheckedColor = Color.FromArgb(200, 200, 200);
            chkHeader.RectColor = Color.FromArgb(186, 74, 67);
            chkHeader.RectSize = 15;
            chkHeader.SelColor = Color.FromArgb(186, 74, 67);
            chkHeader.Selected = false;
            chkHeader.ShowUpDown = false;
            chkHeader.Size = new Size(347, 24);
            chkHeader.TabIndex = 15;
            chkHeader.Text = "#Первая строка содержит заголовки столбцов данных";
            chkHeader.TopMargin = 3;
            chkHeader.WordWrap = false;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.White;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(478, 302);
            this.ControlBox = false;
            this.Controls.Add(chkHeader);
            this.Controls.Add(cbxListsNames);
            this.Controls.Add(bteFileName);
            this.Controls.Add(lanvariaBevel1);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
            this.Controls.Add(HeaderTab);
            this.Controls.Add(lblFile);
            this.Controls.Add(lblList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExcelImportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.ExcelImportForm_Load);
            this.VisibleChanged += new System.EventHandler(ExcelImportForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Replaces every visible caption with its localized text; it is called once, from the
        /// constructor.
        /// </summary>
        private void SetLanguage()
        {
            HeaderTab.Caption = Lang.Get(m_LangPref + "header", "Импорт из файла");
            lblFile.Text = Lang.Get(m_LangPref + "filelabel", "Выберите файл для импорта:");
            lblList.Text = Lang.Get(m_LangPref + "listlabel", "Лист, на котором содержатся данные:");
            chkHeader.Text = Lang.Get(m_LangPref + "firstrow", "Первая строка содержит заголовки столбцов данных");
            btnOk.Text = Lang.Get("cli.buttons.ok", "ОК");
            btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
        }

        /// <summary>
        /// Opens a single-file picker from the file button. Only a confirmed choice writes the path
        /// into bteFileName; cancelling leaves the earlier path and list untouched.
        /// </summary>
        private void bteFileName_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = Lang.Get(m_LangPref + "ofdheader", "Открыть");
            ofd.ReadOnlyChecked = true;
            ofd.Multiselect = false;
            string excel = Lang.Get("cli.inside.excelfiles", "Файлы Microsoft Excel");
            string export = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
            string textdriver = Lang.Get("cli.inside.textdriver", "Microsoft Text Driver");
            // Two filter entries: .xls files, and .asv/.csv/.tab/.txt text files. Only the xls and
            // csv extensions get a list and an import path later.
            ofd.Filter = excel + " (*.xls)|*.xls|" + textdriver + " (*.asv, *.csv, *.tab, *.txt)|*.asv;*.csv;*.tab;*.txt";
            if (ofd.ShowDialog(this) == DialogResult.OK)
                bteFileName.Text = ofd.FileName;
        }

        private void HeaderTab_OnCrossClicked(object sender, EventArgs e)
        {
            // Close on a form shown with ShowDialog gives DialogResult.Cancel, the same as the
            // Cancel button.
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // btnOk has DialogResult.OK, so the dialog closes even when this returns early. In
            // that case m_Table keeps its value, null if nothing was loaded since the form was
            // shown, so the caller must check Table.
            if (cbxListsNames.SelectedIndex < 0 || string.IsNullOrEmpty(bteFileName.Text))
                return;
            string fileName = bteFileName.Text;
            // Normalizes the extension for the switch, e.g. "C:\data\Book.XLS" -> ".XLS" -> "XLS"
            // -> "xls".
            string fileType = Path.GetExtension(fileName).Trim('.',' ').ToLower();
            switch(fileType)
            {
                case "xls":
                    // The connection string is a template with {FILENAME} and {HDR} placeholders,
                    // which are filled on the next line.
                    string s = Utils.IsNullString(
                        AppConfiguration.AppSettings["ExcelConnectionString"],
                        "Provider=Microsoft.Jet.OLEDB.4.0; Data Source={FILENAME}; Extended Properties=\"Excel 8.0; HDR={HDR}; IMEX=1\"");
                    // With HDR=Yes the Jet provider takes the first sheet row as column names.
                    // IMEX=1 makes it read mixed-type columns as text.
                    s = s.Replace("{FILENAME}", fileName).Replace("{HDR}", chkHeader.Checked ? "Yes" : "No");
                    OleDbConnection connection = new OleDbConnection(s);
                    OleDbDataAdapter adapter = new OleDbDataAdapter(
                        new OleDbCommand {
                            CommandText = "Select * from [" + cbxListsNames.Text.Replace("]", "]]") + "]",
                            CommandType = CommandType.Text,
                            Connection = connection
                        });
                    // m_Table is replaced before the connection opens, so if Open or Fill throws,
                    // Table returns an empty or partly filled table, not the previous result.
                    m_Table = new DataTable();
                    connection.Open();
                    try
                    {
                        adapter.Fill(m_Table);
                    }
                    finally
                    {
                        connection.Close();
                    }
                    break;
                case "csv":
                    // The combo index follows the order built by GetCsvDelimiters: 0 tab, 1 comma,
                    // 2 semicolon, 3 space. Any other index keeps the comma default.
                    int i = cbxListsNames.SelectedIndex;
                    char delimiter = ',';
                    switch (i)
                    {
                        case 0:
                            delimiter = '\t';
                            break;
                        case 1:
                            delimiter = ',';
                            break;
                        case 2:
                            delimiter = ';';
                            break;
                        case 3:
                            delimiter = ' ';
                            break;
                    }
                    // chkHeader decides whether the first CSV line supplies column names, matching
                    // HDR in the xls path.
                    m_Table = ParserCSV.ParseLumen(fileName, chkHeader.Checked, delimiter);
					// ParseLumen returns null only when the file is gone (deleted since it was picked).
					// That is thrown like any other failure to open it, for the client to log and show.
					if (m_Table == null)
						throw new FileNotFoundException("Could not find file \"" + fileName + "\"", fileName);
					break;
            }
        }

        private void ExcelImportForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // The file name, header flag and table are reset each time the form is shown, so a
                // reused instance starts empty.
                bteFileName.Text = "";
                chkHeader.Checked = false;
                m_Table = null;
            }
        }

        /// <summary>
        /// Lists the sheets of an .xls file from the provider's schema, filtered to TABLE entries.
        /// Any failure is logged and the list gathered so far, possibly empty, is returned. The
        /// dialog then shows no sheet, and OK returns early.
        /// </summary>
        public ArrayList GetXlsDatasheets(string fileName)
        {
            ArrayList res = new ArrayList();
            string s = Utils.IsNullString(
                AppConfiguration.AppSettings["ExcelConnectionString"],
                "Provider=Microsoft.Jet.OLEDB.4.0; Data Source={FILENAME}; Extended Properties=\"Excel 8.0;\"");
            // The built-in template has no {HDR}, so that Replace only matters for a configured
            // string that contains it; listing sheets does not depend on the header flag.
            s = s.Replace("{FILENAME}", fileName).Replace("{HDR}", chkHeader.Checked ? "Yes" : "No");
            OleDbConnection connection = new OleDbConnection(s);
            try
            {
                connection.Open();
                DataTable dTable = connection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables,
                    new object[] { null, null, null, "TABLE" });
                foreach (DataRow dr in dTable.Rows)
                {
                    // Column 2 of the OLE DB Tables schema is TABLE_NAME, such as "Sheet1$". The
                    // name is kept as returned, because btnOk_Click puts it into the SELECT.
                    res.Add(dr[2]);
                }
            }
            catch (Exception e)
            {
                ClientStatic.Log(String.Format("File: '{0}' - {1}", fileName, e));
            }
            finally
            {
                connection.Close();
            }
            return res;
        }

        /// <summary>
        /// The order and the numbers here must match the delimiter switch in btnOk_Click, which
        /// maps by SelectedIndex.
        /// </summary>
        public ArrayList GetCsvDelimiters(string fileName)
        {
            return new ArrayList{
                new CIntString(0, Lang.Get("cli.inside.delimiter.tab", "Знак табуляции")),
                new CIntString(1, Lang.Get("cli.inside.delimiter.comma", "Запятая")),
                new CIntString(2, Lang.Get("cli.inside.delimiter.semicolon", "Точка с запятой")),
                new CIntString(3, Lang.Get("cli.inside.delimiter.space", "Пробел"))
            };
        }

        /// <summary>
        /// Rebuilds the label and the combo whenever the path changes, so the combo always matches
        /// the current file type.
        /// </summary>
        private void bteFileName_EditValueChanged(object sender, EventArgs e)
        {
            if (!bteFileName.Text.Equals(String.Empty))
            {
                string fileName = bteFileName.Text;
                string fileType = Path.GetExtension(fileName).Trim('.', ' ').ToLower();
                switch(fileType)
                {
                    case "xls": // Если MS Excel - возвращаем список имен листов
                        lblList.Text = Lang.Get(m_LangPref + "listlabel", "Лист, на котором содержатся данные:");
                        ArrayList listXls = GetXlsDatasheets(fileName);
                        // BeginUpdate and EndUpdate group the clear and refill into one change of
                        // the item list.
                        cbxListsNames.Properties.Items.BeginUpdate();
                        cbxListsNames.Properties.Items.Clear();
                        cbxListsNames.Properties.Items.AddRange(listXls);
                        if (cbxListsNames.Properties.Items.Count > 0)
                        {
                            // Selecting the first entry lets OK pass its SelectedIndex check
                            // without the user touching the combo.
                            cbxListsNames.SelectedIndex = 0;
                        }
                        cbxListsNames.Properties.Items.EndUpdate();
                        break;
                    case "csv": // Если Lumen - возвращаем список вариантов списков разделителей
                        lblList.Text = Lang.Get(m_LangPref + "listlabeldelimiter", "Символ-разделитель столбцов:");
                        ArrayList listCsv = GetCsvDelimiters(fileName);
                        cbxListsNames.Properties.Items.BeginUpdate();
                        cbxListsNames.Properties.Items.Clear();
                        cbxListsNames.Properties.Items.AddRange(listCsv);
                        if (cbxListsNames.Properties.Items.Count > 0)
                        {
                            cbxListsNames.SelectedIndex = 0;
                        }
                        cbxListsNames.Properties.Items.EndUpdate();
                        cbxListsNames.SelectedIndex = 0;
                        break;
                    // Other extensions, including .tab, .txt and .asv from the file filter, leave
                    // the combo empty, so OK returns without importing.
                    default:
                        lblList.Text = Lang.Get(m_LangPref + "listlabel", "Лист, на котором содержатся данные:");
                        cbxListsNames.Properties.Items.BeginUpdate();
                        cbxListsNames.Properties.Items.Clear();
                        cbxListsNames.Properties.Items.EndUpdate();
                        break;
                }
            }
            else
            {
                // An empty path, as set on each show, resets the label and empties the combo.
                lblList.Text = Lang.Get(m_LangPref + "listlabel", "Лист, на котором содержатся данные:");
                cbxListsNames.Properties.Items.BeginUpdate();
                cbxListsNames.Properties.Items.Clear();
                cbxListsNames.Properties.Items.EndUpdate();
            }
        }

        /// <summary>
        /// This is the result of the last successful OK. It is null until an import runs after the
        /// form is shown.
        /// </summary>
        public DataTable Table
        {
            get { return m_Table; }
        }

        private void ExcelImportForm_Load(object sender, EventArgs e)
        {

        }
    }
}
