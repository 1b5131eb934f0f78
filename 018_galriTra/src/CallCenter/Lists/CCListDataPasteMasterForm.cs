/*
 * Runs a modal, step-by-step dialog that maps each column of a pasted two-dimensional array onto a
 * column of a DataTable, then appends the pasted rows to that table. ShowWizard fills the column
 * picker from the table, stores the array and its sizes, and opens the dialog at column 0. Each
 * Back or Next press saves the picker's current choice into m_ColumnsMapping before SetColumnData
 * redraws the step for the new column. On the last column, Next finishes by calling
 * OkButton_Click. Cancel, the title-bar cross and the Escape key close the dialog without adding
 * rows.
 */
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.CProperties;
using static galriTra.Controls.OGrid2;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.CallCenter.Lists
{
	public class CCListDataPasteMasterForm : lanvariaForm
	{
		private Panel panel3;

		private lanvariaBevel lanvariaBevel1;

		private Panel panel4;

		private lanvariaLabel lblColData;

		private lanvariaLabel lblColToPaste;

		private lanvariaLabel ColLabel;

		private ArrayList m_SelectedCols = new ArrayList();

		/// <summary>
		/// Maps a zero-based pasted column index, stored as a boxed int, to the name of the table
		/// column it fills. A column is absent when it is left unassigned.
		/// </summary>
		private Hashtable m_ColumnsMapping = new Hashtable();

		private lanvariaSmallTabPanel Tab;

		private lanvariaBevel BVL1;

		private lanvariaBevel BVL2;

		private lanvariaButton btnCancel;

		private EColorGroup m_ColorGroup = EColorGroup.Blue;

		private lanvariaButton btnBack;

		private lanvariaButton btnNext;

		private lanvariaButton btnOK;

		private lanvariaLabel lblRowsColumnsCount;

		private lanvariaComboBox2 cbxColumns;

		private Container components;

		/// <summary>
		/// Holds the pasted cells indexed as [row, column]. Dimension 0 gives m_RowsCount and
		/// dimension 1 gives m_ColumnsCount.
		/// </summary>
		private object[,] m_ImportArray;

		private int m_ColumnsCount;

		private int m_RowsCount;

		/// <summary>
		/// Zero-based index of the pasted column shown in the current step. Only ShowWizard, Back
		/// and Next change it.
		/// </summary>
		private int m_ColumnNumber;

		private DataTable m_Table;

		private CTaskListInfo m_ListInfo;

		private string m_LangPref = "cli.modules.cc.lists.pasteform.";

		private lanvariaGridUI gridTable;

		private CDataColumn colMain;

		/// <summary>
		/// Holds the localized placeholder for an unassigned column, which SetLanguage sets. It is
		/// both the first picker item and the text that Back and Next compare against to decide
		/// whether to drop a mapping.
		/// </summary>
		private string EmptyColumnName = "";

		public CCListDataPasteMasterForm()
		{
			// The grid column must exist before the colour group is applied to the grid at the end
			// of the constructor. SetLanguage must run before any ShowWizard call, because it
			// fills EmptyColumnName.
			this.InitializeComponent();
			this.InitializeGridControl();
			this.SetLanguage();
			// Replaces the designer's hard-coded colours with those of m_ColorGroup, taken from
			// ClientColors arrays indexed by the enum value.
			this.Tab.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.btnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
			this.btnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
			this.btnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];
			this.btnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
			this.btnBack.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
			this.btnBack.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
			this.btnBack.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];
			this.btnBack.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
			this.btnNext.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
			this.btnNext.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
			this.btnNext.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];
			this.btnNext.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
			this.btnOK.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
			this.btnOK.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
			this.btnOK.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];
			this.btnOK.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
			this.BVL1.LineColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.cbxColumns.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.cbxColumns.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.cbxColumns.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)this.m_ColorGroup];
			this.cbxColumns.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.BVL2.LineColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
			this.gridTable.ColorGroup = this.m_ColorGroup;
		}

		/// <summary>
		/// Gives the grid a single column bound to the field named Caption of each data-source
		/// item. A header height of 0 hides the column header.
		/// </summary>
		private void InitializeGridControl()
		{
			this.colMain = new CDataColumn();
			this.colMain.Caption = "";
			this.colMain.FieldName = "Caption";
			this.gridTable.AllowSort = false;
			CDataColumn[] columns = new CDataColumn[]
			{
				this.colMain
			};
			this.gridTable.Columns = columns;
			this.gridTable.HeaderHeight = 0;
			this.gridTable.TabIndex = 10;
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
			this.Tab = new lanvariaSmallTabPanel();
			this.panel3 = new Panel();
			this.lanvariaBevel1 = new lanvariaBevel();
			this.btnCancel = new lanvariaButton();
			this.btnBack = new lanvariaButton();
			this.btnNext = new lanvariaButton();
			this.btnOK = new lanvariaButton();
			this.panel4 = new Panel();
			this.BVL1 = new lanvariaBevel();
			this.lblRowsColumnsCount = new lanvariaLabel();
			this.ColLabel = new lanvariaLabel();
			this.cbxColumns = new lanvariaComboBox2();
			this.BVL2 = new lanvariaBevel();
			this.lblColData = new lanvariaLabel();
			this.lblColToPaste = new lanvariaLabel();
			this.gridTable = new lanvariaGridUI();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			base.SuspendLayout();
			this.Tab.ActiveTabIndex = -1;
			this.Tab.AutoMakeTopDock = true;
			this.Tab.BackColor = Color.FromArgb(186, 74, 67);
			this.Tab.Caption = "#Мастер вставки";
			this.Tab.CenterText = false;
			this.Tab.Dock = DockStyle.Top;
			this.Tab.DrawLogo = false;
			this.Tab.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.Tab.FontCaption = new Font("Microsoft Sans Serif", 15f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.Tab.FontTabActive = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.Tab.FontTabInactive = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.Tab.Location = new Point(0, 0);
			this.Tab.MaxButton = false;
			this.Tab.MinButton = false;
			this.Tab.Name = "Tab";
			this.Tab.Size = new Size(477, 50);
			this.Tab.TabIndex = 31;
			this.Tab.OnCrossClicked += new EventHandler(this.CancelButton_Click);
			this.panel3.Controls.Add(this.lanvariaBevel1);
			this.panel3.Controls.Add(this.btnCancel);
			this.panel3.Controls.Add(this.btnBack);
			this.panel3.Controls.Add(this.btnNext);
			this.panel3.Controls.Add(this.btnOK);
			this.panel3.Dock = DockStyle.Bottom;
			this.panel3.Location = new Point(0, 385);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(477, 62);
			this.panel3.TabIndex = 32;
			this.lanvariaBevel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lanvariaBevel1.BevelType = EBevelType.LineBottom;
			this.lanvariaBevel1.LineColor = Color.Gray;
			this.lanvariaBevel1.LineDashStyle = DashStyle.Solid;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new Point(0, 2);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new Size(480, 1);
			this.lanvariaBevel1.TabIndex = 9;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			this.btnCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnCancel.BackColor = Color.FromArgb(236, 223, 224);
			this.btnCancel.BackColor2 = Color.FromArgb(247, 241, 241);
			this.btnCancel.BackColor3 = Color.White;
			this.btnCancel.BackColorPressedBorder = Color.Empty;
			this.btnCancel.BackColorPressedBottom = Color.Empty;
			this.btnCancel.BackColorPressedTop = Color.Empty;
			this.btnCancel.BorderColor = Color.FromArgb(186, 74, 67);
			this.btnCancel.ColorGroup = EColorGroup.Green;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnCancel.Image = null;
			this.btnCancel.Location = new Point(24, 19);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ShowFocusRect = true;
			this.btnCancel.Size = new Size(96, 24);
			this.btnCancel.SmoothingMode = SmoothingMode.HighQuality;
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "#Отмена";
			this.btnCancel.UseColorGroup = false;
			this.btnCancel.Click += new EventHandler(this.CancelButton_Click);
			this.btnBack.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnBack.BackColor = Color.FromArgb(236, 223, 224);
			this.btnBack.BackColor2 = Color.FromArgb(247, 241, 241);
			this.btnBack.BackColor3 = Color.White;
			this.btnBack.BackColorPressedBorder = Color.Empty;
			this.btnBack.BackColorPressedBottom = Color.Empty;
			this.btnBack.BackColorPressedTop = Color.Empty;
			this.btnBack.BorderColor = Color.FromArgb(186, 74, 67);
			this.btnBack.ColorGroup = EColorGroup.Green;
			this.btnBack.DialogResult = DialogResult.None;
			this.btnBack.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnBack.Image = null;
			this.btnBack.Location = new Point(255, 19);
			this.btnBack.Name = "btnBack";
			this.btnBack.ShowFocusRect = true;
			this.btnBack.Size = new Size(96, 24);
			this.btnBack.SmoothingMode = SmoothingMode.HighQuality;
			this.btnBack.TabIndex = 7;
			this.btnBack.Text = "#Назад";
			this.btnBack.UseColorGroup = false;
			this.btnBack.Click += new EventHandler(this.BackButton_Click);
			this.btnNext.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnNext.BackColor = Color.FromArgb(236, 223, 224);
			this.btnNext.BackColor2 = Color.FromArgb(247, 241, 241);
			this.btnNext.BackColor3 = Color.White;
			this.btnNext.BackColorPressedBorder = Color.Empty;
			this.btnNext.BackColorPressedBottom = Color.Empty;
			this.btnNext.BackColorPressedTop = Color.Empty;
			this.btnNext.BorderColor = Color.FromArgb(186, 74, 67);
			this.btnNext.ColorGroup = EColorGroup.Green;
			this.btnNext.DialogResult = DialogResult.None;
			this.btnNext.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnNext.Image = null;
			this.btnNext.Location = new Point(359, 19);
			this.btnNext.Name = "btnNext";
			this.btnNext.ShowFocusRect = true;
			this.btnNext.Size = new Size(96, 24);
			this.btnNext.SmoothingMode = SmoothingMode.HighQuality;
			this.btnNext.TabIndex = 6;
			this.btnNext.Text = "#Далее";
			this.btnNext.UseColorGroup = false;
			this.btnNext.Click += new EventHandler(this.ForwardButton_Click);
			this.btnOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnOK.BackColor = Color.FromArgb(236, 223, 224);
			this.btnOK.BackColor2 = Color.FromArgb(247, 241, 241);
			this.btnOK.BackColor3 = Color.White;
			this.btnOK.BackColorPressedBorder = Color.Empty;
			this.btnOK.BackColorPressedBottom = Color.Empty;
			this.btnOK.BackColorPressedTop = Color.Empty;
			this.btnOK.BorderColor = Color.FromArgb(186, 74, 67);
			this.btnOK.ColorGroup = EColorGroup.Green;
			this.btnOK.DialogResult = DialogResult.None;
			this.btnOK.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnOK.Image = null;
			this.btnOK.Location = new Point(128, 19);
			this.btnOK.Name = "btnOK";
			this.btnOK.ShowFocusRect = true;
			this.btnOK.Size = new Size(96, 24);
			this.btnOK.SmoothingMode = SmoothingMode.HighQuality;
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "#Готово";
			this.btnOK.UseColorGroup = false;
			this.btnOK.Visible = false;
			this.btnOK.Click += new EventHandler(this.OkButton_Click);
			this.panel4.Controls.Add(this.gridTable);
			this.panel4.Controls.Add(this.BVL1);
			this.panel4.Controls.Add(this.lblRowsColumnsCount);
			this.panel4.Controls.Add(this.ColLabel);
			this.panel4.Controls.Add(this.cbxColumns);
			this.panel4.Controls.Add(this.BVL2);
			this.panel4.Controls.Add(this.lblColData);
			this.panel4.Controls.Add(this.lblColToPaste);
			this.panel4.Dock = DockStyle.Fill;
			this.panel4.Location = new Point(0, 50);
			this.panel4.Name = "panel4";
			this.panel4.Size = new Size(477, 335);
			this.panel4.TabIndex = 33;
			this.BVL1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.BVL1.BevelType = EBevelType.LineBottom;
			this.BVL1.LineColor = Color.FromArgb(186, 74, 67);
			this.BVL1.LineDashStyle = DashStyle.Dot;
			this.BVL1.LineMargin = 0;
			this.BVL1.Location = new Point(16, 40);
			this.BVL1.Name = "BVL1";
			this.BVL1.Size = new Size(445, 8);
			this.BVL1.TabIndex = 37;
			this.BVL1.Text = "lanvariaBevel3";
			this.lblRowsColumnsCount.AutoSize = true;
			this.lblRowsColumnsCount.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblRowsColumnsCount.Location = new Point(32, 16);
			this.lblRowsColumnsCount.Name = "lblRowsColumnsCount";
			this.lblRowsColumnsCount.Size = new Size(241, 16);
			this.lblRowsColumnsCount.TabIndex = 36;
			this.lblRowsColumnsCount.Text = "#Всего 8 строк и 8 столбцов для добавления";
			this.ColLabel.AutoSize = true;
			this.ColLabel.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.ColLabel.Location = new Point(32, 56);
			this.ColLabel.Name = "ColLabel";
			this.ColLabel.Size = new Size(230, 16);
			this.ColLabel.TabIndex = 34;
			this.ColLabel.Text = "#Данные из буфера обмена (Столбец №1)";
			this.cbxColumns.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.cbxColumns.AutoSize = false;
			this.cbxColumns.BorderColor = Color.FromArgb(186, 74, 67);
			this.cbxColumns.DisabledBackColor = Color.Empty;
			this.cbxColumns.DisabledBorderColor = Color.Empty;
			this.cbxColumns.DisabledForeColor = Color.Empty;
			this.cbxColumns.EditValue = null;
			this.cbxColumns.ForeColor = Color.Black;
			this.cbxColumns.HighLightColor = Color.FromArgb(221, 165, 162);
			this.cbxColumns.Location = new Point(32, 297);
			this.cbxColumns.MainColor = Color.FromArgb(186, 74, 67);
			this.cbxColumns.Name = "cbxColumns";
			this.cbxColumns.ReadOnly = true;
			this.cbxColumns.SelectedIndex = -1;
			this.cbxColumns.SelectedItem = null;
			this.cbxColumns.SelectedText = "";
			this.cbxColumns.SelectionLength = 0;
			this.cbxColumns.SelectionStart = 0;
			this.cbxColumns.Size = new Size(415, 19);
			this.cbxColumns.TabIndex = 28;
			this.cbxColumns.UseLeftDots = false;
			this.cbxColumns.ViewOnly = true;
			this.cbxColumns.SelectedIndexChanged += new EventHandler(this.cbxColumns_SelectedIndexChanged);
			this.BVL2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.BVL2.BevelType = EBevelType.LineBottom;
			this.BVL2.LineColor = Color.FromArgb(186, 74, 67);
			this.BVL2.LineDashStyle = DashStyle.Dot;
			this.BVL2.LineMargin = 0;
			this.BVL2.Location = new Point(16, 267);
			this.BVL2.Name = "BVL2";
			this.BVL2.Size = new Size(445, 8);
			this.BVL2.TabIndex = 16;
			this.BVL2.Text = "lanvariaBevel2";
			this.lblColData.AutoSize = true;
			this.lblColData.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblColData.Location = new Point(32, 80);
			this.lblColData.Name = "lblColData";
			this.lblColData.Size = new Size(259, 16);
			this.lblColData.TabIndex = 14;
			this.lblColData.Text = "#В этом столбце находятся следующих данные:";
			this.lblColToPaste.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.lblColToPaste.AutoSize = true;
			this.lblColToPaste.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblColToPaste.Location = new Point(32, 283);
			this.lblColToPaste.Name = "lblColToPaste";
			this.lblColToPaste.Size = new Size(378, 16);
			this.lblColToPaste.TabIndex = 17;
			this.lblColToPaste.Text = "#Столбец таблицы  для подставновки данных из выбранного столбца:";
			this.gridTable.AllowColumnResize = true;
			this.gridTable.AllowSort = true;
			this.gridTable.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.gridTable.BackColor = Color.White;
			this.gridTable.BorderColor = Color.FromArgb(152, 192, 109);
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = EColorGroup.Green;
			this.gridTable.Columns = new CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.DrawLines = false;
			this.gridTable.FocusedColumn = null;
			this.gridTable.HeaderColor = Color.FromArgb(15, 152, 192, 109);
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = Color.FromArgb(248, 251, 245);
			this.gridTable.HoverColor = Color.FromArgb(40, 152, 192, 109);
			this.gridTable.LineColor = Color.FromArgb(235, 240, 220);
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new Point(32, 96);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = Color.FromArgb(229, 239, 218);
			this.gridTable.Size = new Size(416, 161);
			this.gridTable.SplitterColor = Color.FromArgb(0, 0, 0, 0);
			this.gridTable.SplitterDownColor = Color.FromArgb(51, 0, 0, 0);
			this.gridTable.TabIndex = 38;
			this.gridTable.TopPixel = 0;
			this.gridTable.TopRowIndex = 0;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.BackColor = Color.White;
			base.CancelButton = this.btnCancel;
			base.ClientSize = new Size(477, 447);
			base.ControlBox = false;
			base.Controls.Add(this.panel4);
			base.Controls.Add(this.panel3);
			base.Controls.Add(this.Tab);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.MinimizeBox = false;
			base.Name = "CCListDataPasteMasterForm";
			base.ShowInTaskbar = false;
			this.Paint += new PaintEventHandler(this.ManagingListPasteMasterForm_Paint);
			this.panel3.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		private void SetLanguage()
		{
			this.Tab.Caption = Lang.Get(this.m_LangPref + "header", "Мастер вставки");
			this.btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
			this.btnBack.Text = Lang.Get("cli.buttons.back", "Назад");
			this.btnNext.Text = Lang.Get("cli.buttons.next", "Далее");
			this.btnOK.Text = Lang.Get("cli.buttons.ready", "Готово");
			this.lblRowsColumnsCount.Text = Lang.Get(this.m_LangPref + "totalcountrowscols", "Всего 8 строк и 8 столбцов для добавления");
			// The format has a {0} slot for the one-based column number. Step 1 is filled in here,
			// and SetColumnData refreshes it on every step.
			string format = Lang.Get(this.m_LangPref + "bufferdata", "Данные из буфера обмена ( Столбец №{0} )");
			this.ColLabel.Text = string.Format(format, 1);
			this.lblColToPaste.Text = Lang.Get(this.m_LangPref + "coltopaste", "Столбец таблицы  для подстановки данных из выбранного столбца:");
			this.lblColData.Text = Lang.Get(this.m_LangPref + "columndata", "В этом столбце находятся следующих данные:");
			this.EmptyColumnName = Lang.Get(this.m_LangPref + "notset", "<не назначен>");
		}

		private void ManagingListPasteMasterForm_Paint(object sender, PaintEventArgs e)
		{
		}

		/// <summary>
		/// Redraws one wizard step: the button states, the caption, the picker text (taken from any
		/// saved mapping, otherwise the placeholder) and the grid of that column's values. Any
		/// exception is logged and swallowed, so the step can be left partly updated.
		/// </summary>
		private void SetColumnData(int columnNumber)
		{
			try
			{
				this.btnBack.Enabled = (columnNumber > 0);
				this.btnNext.Enabled = true;
				// For example, with 3 pasted columns, steps 0 and 1 show Next and step 2 shows the
				// ready caption. On that last step Next stays disabled while no column at all has
				// been mapped yet.
				if (columnNumber < this.m_ColumnsCount - 1)
				{
					this.btnNext.Text = Lang.Get("cli.buttons.next", "Далее");
				}
				else
				{
					this.btnNext.Text = Lang.Get("cli.buttons.ready", "Готово");
					if (this.m_ColumnsMapping.Count == 0)
					{
						this.btnNext.Enabled = false;
					}
				}
				string format = Lang.Get(this.m_LangPref + "bufferdata", "Данные из буфера обмена ( Столбец №{0} )");
				format = string.Format(format, columnNumber + 1);
				this.ColLabel.Text = format;
				if (this.m_ColumnsMapping.ContainsKey(columnNumber))
				{
					this.cbxColumns.Text = (this.m_ColumnsMapping[columnNumber] as string);
				}
				else
				{
					this.cbxColumns.Text = this.EmptyColumnName;
				}
				this.gridTable.BeginUpdate();
				try
				{
					ArrayList arrayList = new ArrayList();
					for (int i = 0; i < this.m_RowsCount; i++)
					{
						// Null cells are skipped, so the grid can show fewer rows than m_RowsCount
						// and does not keep row positions.
						if (this.m_ImportArray[i, columnNumber] != null)
						{
							object obj = this.m_ImportArray[i, columnNumber];
							CObjectString cObjectString = new CObjectString(obj, obj.ToString());
							arrayList.Add(cObjectString);
						}
					}
					this.gridTable.DataSource = arrayList;
				}
				finally
				{
					this.gridTable.EndUpdate();
				}
			}
			catch (Exception exception)
			{
				ClientStatic.Log(exception);
			}
		}

		/// <summary>
		/// Resets the mapping, lists the table's columns except one named exactly "Id" after the
		/// placeholder, and shows the row and column counts. It then blocks in ShowDialog until the
		/// form closes, with any rows already appended to the table passed in. Exceptions are
		/// logged, not rethrown.
		/// </summary>
		public void ShowWizard(object[,] ImportedArray, DataTable table, CTaskListInfo list)
		{
			try
			{
				this.m_ColumnsMapping.Clear();
				this.m_ListInfo = list;
				this.m_Table = table;
				this.cbxColumns.Properties.Items.BeginUpdate();
				try
				{
					this.cbxColumns.Properties.Items.Clear();
					// The placeholder sits at index 0, which is why
					// cbxColumns_SelectedIndexChanged treats SelectedIndex > 0 as a real table
					// column.
					this.cbxColumns.Properties.Items.Add(this.EmptyColumnName);
					foreach (DataColumn dataColumn in table.Columns)
					{
						if (!dataColumn.ColumnName.Equals("Id"))
						{
							this.cbxColumns.Properties.Items.Add(dataColumn.ColumnName);
						}
					}
				}
				finally
				{
					this.cbxColumns.Properties.Items.EndUpdate();
				}
				this.m_ImportArray = ImportedArray;
				this.m_ColumnsCount = this.m_ImportArray.GetLength(1);
				this.m_RowsCount = this.m_ImportArray.GetLength(0);
				string format = "В буфере обмена содержится таблица, в которой {0} и {1}";
				format = Lang.Get(this.m_LangPref + "tableinbuffer", format);
				// Stroka and Stolbec turn each count into text through TextRuler.GetLangNumber,
				// which fills slots {0} and {1}.
				format = string.Format(format, this.Stroka(this.m_RowsCount), this.Stolbec(this.m_ColumnsCount));
				this.lblRowsColumnsCount.Text = format;
				this.m_ColumnNumber = 0;
				this.SetColumnData(this.m_ColumnNumber);
				base.ShowDialog();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Returns the column count as text from TextRuler.GetLangNumber with ENumberText.Columns.
		/// Stroka does the same with ENumberText.Rows.
		/// </summary>
		private string Stolbec(int count)
		{
			string result = "";
			result = TextRuler.GetLangNumber(count, true, ENumberText.Columns);
			return result;
		}

		private string Stroka(int count)
		{
			string result = "";
			result = TextRuler.GetLangNumber(count, true, ENumberText.Rows);
			return result;
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void ForwardButton_Click(object sender, EventArgs e)
		{
			// The picker's choice counts only when Next is pressed. Choosing the placeholder
			// removes any earlier mapping for this column, so the choice is not left stale.
			if (!this.cbxColumns.Text.Equals(this.EmptyColumnName))
			{
				this.m_ColumnsMapping[this.m_ColumnNumber] = this.cbxColumns.Text;
			}
			else
			{
				this.m_ColumnsMapping.Remove(this.m_ColumnNumber);
			}
			if (this.m_ColumnNumber < this.m_ColumnsCount - 1)
			{
				this.SetColumnData(++this.m_ColumnNumber);
			}
			else
			{
				// On the last column, Next commits the rows directly instead of advancing past the
				// end.
				this.OkButton_Click(sender, e);
			}
		}

		private void BackButton_Click(object sender, EventArgs e)
		{
			if (!this.cbxColumns.Text.Equals(this.EmptyColumnName))
			{
				this.m_ColumnsMapping[this.m_ColumnNumber] = this.cbxColumns.Text;
			}
			else
			{
				this.m_ColumnsMapping.Remove(this.m_ColumnNumber);
			}
			// The decrement cannot go below 0 because SetColumnData disables Back on step 0.
			this.SetColumnData(--this.m_ColumnNumber);
		}

		/// <summary>
		/// Appends one new row to m_Table per pasted row, filling only the mapped columns. A null
		/// cell becomes an empty string, and unmapped columns keep the table's defaults. On an
		/// exception the error is logged and shown, rows already added are removed from the table
		/// again, and the dialog stays open.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{
			ArrayList addedRows = new ArrayList();
			try
			{
				for (int i = 0; i < this.m_RowsCount; i++)
				{
					DataRow dataRow = this.m_Table.NewRow();
					foreach (DictionaryEntry dictionaryEntry in this.m_ColumnsMapping)
					{
						int column = (int)dictionaryEntry.Key;
						string text = (this.m_ImportArray[i, column] == null) ? "" : this.m_ImportArray[i, column].ToString();
						dataRow[dictionaryEntry.Value as string] = text;
					}
					this.m_Table.Rows.Add(dataRow);
					addedRows.Add(dataRow);
				}
			}
			catch (Exception exception)
			{
				// Takes back only the rows this call appended, so rows that were in the table
				// beforehand are untouched.
				foreach (DataRow addedRow in addedRows)
				{
					this.m_Table.Rows.Remove(addedRow);
				}
				ClientStatic.Log(exception);
				lanvariaMB.ShowError(exception.Message);
				return;
			}
			base.Close();
		}

		private void cbxColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Acts only on the last step when Next was disabled, which SetColumnData does when
			// nothing is mapped. Picking a real table column then lets the user finish, and once
			// Next is enabled this handler leaves it as it is.
			if (this.m_ColumnNumber == this.m_ColumnsCount - 1 && !this.btnNext.Enabled)
			{
				this.btnNext.Enabled = (this.cbxColumns.SelectedIndex > 0);
			}
		}
	}
}
