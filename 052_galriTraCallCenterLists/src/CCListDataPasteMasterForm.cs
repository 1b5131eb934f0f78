/*
 * Runs a modal, step-by-step wizard that maps each column of an imported two-dimensional array
 * onto a column of a DataTable, then appends every array row to that table. ShowWizard fills the
 * target-column combo box, stores the array and opens the dialog. SetColumnData then shows one
 * source column at a time, previewing its non-null cells in the grid along with any mapping
 * already chosen for it. The Next and Back handlers save the combo box choice into
 * m_ColumnsMapping before moving, and Next on the last column hands over to OkButton_Click, which
 * builds the rows from the mapping. SetLanguage must run before ShowWizard, because the
 * placeholder text it loads is both combo item 0 and the marker for an unmapped column.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;

using galriTra.Controls;

namespace galriTra.CallCenter.Lists
{
  /// <summary>
  /// Summary description for CCListDataPasteMasterForm.
  /// </summary>
  public class CCListDataPasteMasterForm : lanvariaForm
  {
    private ArrayList m_SelectedCols = new ArrayList();
    private System.Windows.Forms.Panel panel3;
    private lanvariaBevel lanvariaBevel1;
    private System.Windows.Forms.Panel panel4;
    private lanvariaLabel lblColData;
    private lanvariaLabel lblColToPaste;
    private lanvariaLabel ColLabel;
    private lanvaria.Objects.CTaskListInfo m_ListInfo = null;

    /// <summary>
    /// Maps a source column index of m_ImportArray (a boxed int) to a target DataTable column name.
    /// A column left at the placeholder has no entry, so Count is the number of mapped columns.
    /// </summary>
    private Hashtable m_ColumnsMapping = new Hashtable();
    private EColorGroup m_ColorGroup = EColorGroup.Master;

    private lanvariaSmallTabPanel Tab;
    private lanvariaButton btnCancel;
    private lanvariaButton btnBack;
    private lanvariaButton btnNext;
    private lanvariaButton btnOK;
    private lanvariaLabel lblRowsColumnsCount;
    private lanvariaBevel BVL1;
    private lanvariaBevel BVL2;
    private lanvariaComboBox2 cbxColumns;
    /// <summary>
    /// Indexed [row, column]. Cells may be null; the preview skips them and the fill writes them as
    /// empty strings.
    /// </summary>
    private object[,] m_ImportArray;
    private int m_ColumnsCount;
    private int m_RowsCount;
    /// <summary>
    /// Index of the source column the wizard is showing, from 0 to m_ColumnsCount - 1. Back is
    /// disabled at 0, so this never goes below zero.
    /// </summary>
    private int m_ColumnNumber;

    private string m_LangPref = "cli.modules.cc.lists.pasteform.";
    private System.Data.DataTable m_Table;
    /// <summary>
    /// Placeholder meaning "no target column", loaded by SetLanguage. Combo text equal to it means
    /// the current column is unmapped.
    /// </summary>
    private string EmptyColumnName = "";
    private lanvariaGridUI gridTable;
    private galriTra.Controls.OGrid2.CDataColumn colMain;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public CCListDataPasteMasterForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      InitializeGridControl();

      SetLanguage();

      #region Установка цветов

      // Recolors the tab, buttons, bevels, combo box and grid from the ClientColors tables for
      // m_ColorGroup, replacing the colors set in InitializeComponent.
      Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

      btnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      btnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      btnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
      btnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];

      btnBack.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      btnBack.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      btnBack.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
      btnBack.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];

      btnNext.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      btnNext.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      btnNext.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
      btnNext.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];

      btnOK.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      btnOK.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      btnOK.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
      btnOK.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];

      BVL1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];

      cbxColumns.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
      cbxColumns.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
      cbxColumns.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
      cbxColumns.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
      
      BVL2.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
      gridTable.ColorGroup = m_ColorGroup;
      #endregion
    }

    /// <summary>
    /// Gives the preview grid one headerless, unsortable column bound to a field named Caption, so
    /// cells stay in array row order. It needs gridTable, which InitializeComponent creates first.
    /// </summary>
    private void InitializeGridControl()
    {
      colMain = new galriTra.Controls.OGrid2.CDataColumn();
      colMain.Caption = "";
      colMain.FieldName = "Caption";
      gridTable.AllowSort = false;

      gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { colMain };
      gridTable.HeaderHeight = 0;
      gridTable.TabIndex = 10;
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// btnOK starts hidden, so finishing goes through btnNext. btnCancel is the form's
    /// CancelButton, so Escape closes the form just as the tab's cross does.
    /// </summary>
    private void InitializeComponent()
    {
      this.Tab = new galriTra.Controls.lanvariaSmallTabPanel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
      this.panel4 = new System.Windows.Forms.Panel();
      this.BVL1 = new galriTra.Controls.lanvariaBevel();
      this.lblRowsColumnsCount = new galriTra.Controls.lanvariaLabel();
      this.ColLabel = new galriTra.Controls.lanvariaLabel();
      this.cbxColumns = new galriTra.Controls.lanvariaComboBox2();
      this.BVL2 = new galriTra.Controls.lanvariaBevel();
      this.lblColData = new galriTra.Controls.lanvariaLabel();
      this.lblColToPaste = new galriTra.Controls.lanvariaLabel();
      this.gridTable = new galriTra.Controls.lanvariaGridUI();
      this.btnCancel = new galriTra.Controls.lanvariaButton();
      this.btnBack = new galriTra.Controls.lanvariaButton();
      this.btnNext = new galriTra.Controls.lanvariaButton();
      this.btnOK = new galriTra.Controls.lanvariaButton();
      this.panel3.SuspendLayout();
      this.panel4.SuspendLayout();
      this.SuspendLayout();
      // 
      // Tab
      // 
      this.Tab.ActiveTabIndex = -1;
      this.Tab.AutoMakeTopDock = true;
      this.Tab.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.Tab.Caption = "#Мастер вставки";
      this.Tab.CenterText = false;
      this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
      this.Tab.DrawLogo = false;
      this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.Location = new System.Drawing.Point(0, 0);
      this.Tab.MaxButton = false;
      this.Tab.MinButton = false;
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(477, 50);
      this.Tab.TabIndex = 31;
      this.Tab.OnCrossClicked += new System.EventHandler(this.CancelButton_Click);
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.lanvariaBevel1);
      this.panel3.Controls.Add(this.btnCancel);
      this.panel3.Controls.Add(this.btnBack);
      this.panel3.Controls.Add(this.btnNext);
      this.panel3.Controls.Add(this.btnOK);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel3.Location = new System.Drawing.Point(0, 385);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(477, 62);
      this.panel3.TabIndex = 32;
      // 
      // lanvariaBevel1
      // 
      this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
      this.lanvariaBevel1.LineColor = System.Drawing.Color.Gray;
      this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
      this.lanvariaBevel1.LineMargin = 0;
      this.lanvariaBevel1.Location = new System.Drawing.Point(0, 2);
      this.lanvariaBevel1.Name = "lanvariaBevel1";
      this.lanvariaBevel1.Size = new System.Drawing.Size(480, 1);
      this.lanvariaBevel1.TabIndex = 9;
      this.lanvariaBevel1.Text = "lanvariaBevel1";
      // 
      // panel4
      // 
      this.panel4.Controls.Add(this.gridTable);
      this.panel4.Controls.Add(this.BVL1);
      this.panel4.Controls.Add(this.lblRowsColumnsCount);
      this.panel4.Controls.Add(this.ColLabel);
      this.panel4.Controls.Add(this.cbxColumns);
      this.panel4.Controls.Add(this.BVL2);
      this.panel4.Controls.Add(this.lblColData);
      this.panel4.Controls.Add(this.lblColToPaste);
      this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel4.Location = new System.Drawing.Point(0, 50);
      this.panel4.Name = "panel4";
      this.panel4.Size = new System.Drawing.Size(477, 335);
      this.panel4.TabIndex = 33;
      // 
      // BVL1
      // 
      this.BVL1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.BVL1.BevelType = galriTra.Controls.EBevelType.Horizontal;
      this.BVL1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.BVL1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
      this.BVL1.LineMargin = 0;
      this.BVL1.Location = new System.Drawing.Point(16, 40);
      this.BVL1.Name = "BVL1";
      this.BVL1.Size = new System.Drawing.Size(445, 8);
      this.BVL1.TabIndex = 37;
      this.BVL1.Text = "lanvariaBevel3";
      // 
      // lblRowsColumnsCount
      // 
      this.lblRowsColumnsCount.AutoSize = true;
      this.lblRowsColumnsCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblRowsColumnsCount.Location = new System.Drawing.Point(32, 16);
      this.lblRowsColumnsCount.Name = "lblRowsColumnsCount";
      this.lblRowsColumnsCount.Size = new System.Drawing.Size(241, 16);
      this.lblRowsColumnsCount.TabIndex = 36;
      this.lblRowsColumnsCount.Text = "#Всего 8 строк и 8 столбцов для добавления";
      // 
      // ColLabel
      // 
      this.ColLabel.AutoSize = true;
      this.ColLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.ColLabel.Location = new System.Drawing.Point(32, 56);
      this.ColLabel.Name = "ColLabel";
      this.ColLabel.Size = new System.Drawing.Size(230, 16);
      this.ColLabel.TabIndex = 34;
      this.ColLabel.Text = "#Данные из буфера обмена (Столбец №1)";
      // 
      // cbxColumns
      // 
      this.cbxColumns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.cbxColumns.AutoSize = false;
      this.cbxColumns.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.cbxColumns.DisabledBackColor = System.Drawing.Color.Empty;
      this.cbxColumns.DisabledBorderColor = System.Drawing.Color.Empty;
      this.cbxColumns.DisabledForeColor = System.Drawing.Color.Empty;
      this.cbxColumns.EditValue = null;
      this.cbxColumns.ForeColor = System.Drawing.Color.Black;
      this.cbxColumns.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
      this.cbxColumns.Location = new System.Drawing.Point(32, 297);
      this.cbxColumns.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.cbxColumns.Name = "cbxColumns";
      this.cbxColumns.ReadOnly = true;
      this.cbxColumns.SelectedIndex = -1;
      this.cbxColumns.SelectedItem = null;
      this.cbxColumns.SelectedText = "";
      this.cbxColumns.SelectionLength = 0;
      this.cbxColumns.SelectionStart = 0;
      this.cbxColumns.Size = new System.Drawing.Size(415, 19);
      this.cbxColumns.TabIndex = 28;
      this.cbxColumns.UseLeftDots = false;
      this.cbxColumns.ViewOnly = true;
      this.cbxColumns.SelectedIndexChanged += new System.EventHandler(this.cbxColumns_SelectedIndexChanged);
      // 
      // BVL2
      // 
      this.BVL2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.BVL2.BevelType = galriTra.Controls.EBevelType.Horizontal;
      this.BVL2.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.BVL2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
      this.BVL2.LineMargin = 0;
      this.BVL2.Location = new System.Drawing.Point(16, 267);
      this.BVL2.Name = "BVL2";
      this.BVL2.Size = new System.Drawing.Size(445, 8);
      this.BVL2.TabIndex = 16;
      this.BVL2.Text = "lanvariaBevel2";
      // 
      // lblColData
      // 
      this.lblColData.AutoSize = true;
      this.lblColData.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblColData.Location = new System.Drawing.Point(32, 80);
      this.lblColData.Name = "lblColData";
      this.lblColData.Size = new System.Drawing.Size(259, 16);
      this.lblColData.TabIndex = 14;
      this.lblColData.Text = "#В этом столбце находятся следующих данные:";
      // 
      // lblColToPaste
      // 
      this.lblColToPaste.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblColToPaste.AutoSize = true;
      this.lblColToPaste.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblColToPaste.Location = new System.Drawing.Point(32, 283);
      this.lblColToPaste.Name = "lblColToPaste";
      this.lblColToPaste.Size = new System.Drawing.Size(378, 16);
      this.lblColToPaste.TabIndex = 17;
      this.lblColToPaste.Text = "#Столбец таблицы  для подставновки данных из выбранного столбца:";
      // 
      // gridTable
      // 
      this.gridTable.AllowColumnResize = true;
      this.gridTable.AllowSort = true;
      this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.gridTable.BackColor = System.Drawing.Color.White;
      this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.gridTable.BorderWidth = 1;
      this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Common;
      this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
      this.gridTable.DataSource = null;
      this.gridTable.DrawLines = false;
      this.gridTable.FocusedColumn = null;
      this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.gridTable.HeaderHeight = 22;
      this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
      this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.gridTable.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
      this.gridTable.LoadColumnWidthFromRegistry = true;
      this.gridTable.Location = new System.Drawing.Point(32, 96);
      this.gridTable.MultiSelect = false;
      this.gridTable.Name = "gridTable";
      this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
      this.gridTable.Size = new System.Drawing.Size(416, 161);
      this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
      this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
      this.gridTable.TabIndex = 38;
      this.gridTable.TopPixel = 0;
      this.gridTable.TopRowIndex = 0;
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
      this.btnCancel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
      this.btnCancel.BackColor3 = System.Drawing.Color.White;
      this.btnCancel.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.btnCancel.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.btnCancel.BackColorPressedTop = System.Drawing.Color.Empty;
      this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.Common;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btnCancel.Image = null;
      this.btnCancel.Location = new System.Drawing.Point(24, 19);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.ShowFocusRect = true;
      this.btnCancel.Size = new System.Drawing.Size(96, 24);
      this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.btnCancel.TabIndex = 8;
      this.btnCancel.Text = "#Отмена";
      this.btnCancel.UseColorGroup = false;
      this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
      // 
      // btnBack
      // 
      this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnBack.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
      this.btnBack.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
      this.btnBack.BackColor3 = System.Drawing.Color.White;
      this.btnBack.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.btnBack.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.btnBack.BackColorPressedTop = System.Drawing.Color.Empty;
      this.btnBack.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.btnBack.ColorGroup = galriTra.Controls.EColorGroup.Common;
      this.btnBack.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btnBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btnBack.Image = null;
      this.btnBack.Location = new System.Drawing.Point(255, 19);
      this.btnBack.Name = "btnBack";
      this.btnBack.ShowFocusRect = true;
      this.btnBack.Size = new System.Drawing.Size(96, 24);
      this.btnBack.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.btnBack.TabIndex = 7;
      this.btnBack.Text = "#Назад";
      this.btnBack.UseColorGroup = false;
      this.btnBack.Click += new System.EventHandler(this.BackButton_Click);
      // 
      // btnNext
      // 
      this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnNext.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
      this.btnNext.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
      this.btnNext.BackColor3 = System.Drawing.Color.White;
      this.btnNext.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.btnNext.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.btnNext.BackColorPressedTop = System.Drawing.Color.Empty;
      this.btnNext.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.btnNext.ColorGroup = galriTra.Controls.EColorGroup.Common;
      this.btnNext.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btnNext.Image = null;
      this.btnNext.Location = new System.Drawing.Point(359, 19);
      this.btnNext.Name = "btnNext";
      this.btnNext.ShowFocusRect = true;
      this.btnNext.Size = new System.Drawing.Size(96, 24);
      this.btnNext.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.btnNext.TabIndex = 6;
      this.btnNext.Text = "#Далее";
      this.btnNext.UseColorGroup = false;
      this.btnNext.Click += new System.EventHandler(this.ForwardButton_Click);
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOK.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
      this.btnOK.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
      this.btnOK.BackColor3 = System.Drawing.Color.White;
      this.btnOK.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.btnOK.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.btnOK.BackColorPressedTop = System.Drawing.Color.Empty;
      this.btnOK.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
      this.btnOK.ColorGroup = galriTra.Controls.EColorGroup.Common;
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btnOK.Image = null;
      this.btnOK.Location = new System.Drawing.Point(128, 19);
      this.btnOK.Name = "btnOK";
      this.btnOK.ShowFocusRect = true;
      this.btnOK.Size = new System.Drawing.Size(96, 24);
      this.btnOK.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.btnOK.TabIndex = 5;
      this.btnOK.Text = "#Готово";
      this.btnOK.UseColorGroup = false;
      this.btnOK.Visible = false;
      this.btnOK.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // CCListDataPasteMasterForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.White;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(477, 447);
      this.ControlBox = false;
      this.Controls.Add(this.panel4);
      this.Controls.Add(this.panel3);
      this.Controls.Add(this.Tab);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MinimizeBox = false;
      this.Name = "CCListDataPasteMasterForm";
      this.ShowInTaskbar = false;
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.ManagingListPasteMasterForm_Paint);
      this.panel3.ResumeLayout(false);
      this.panel4.ResumeLayout(false);
      this.ResumeLayout(false);

    }


    #region Установка языка
    private void SetLanguage()
    {
      Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Мастер вставки");

      btnCancel.Text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
      btnBack.Text = lanvaria.Objects.Lang.Get("cli.buttons.back", "Назад");
      btnNext.Text = lanvaria.Objects.Lang.Get("cli.buttons.next", "Далее");
      btnOK.Text = lanvaria.Objects.Lang.Get("cli.buttons.ready", "Готово");

      lblRowsColumnsCount.Text = lanvaria.Objects.Lang.Get(m_LangPref + "totalcountrowscols", "Всего 8 строк и 8 столбцов для добавления");
      
      string s = lanvaria.Objects.Lang.Get(m_LangPref + "bufferdata", "Данные из буфера обмена ( Столбец №{0} )");
      ColLabel.Text = string.Format(s, 1);
      
      lblColToPaste.Text = lanvaria.Objects.Lang.Get(m_LangPref + "coltopaste", "Столбец таблицы  для подстановки данных из выбранного столбца:");
      lblColData.Text = lanvaria.Objects.Lang.Get(m_LangPref + "columndata", "В этом столбце находятся следующих данные:");

      // Must be loaded before ShowWizard, which adds it as combo item 0 and compares the combo
      // text against it.
      EmptyColumnName = lanvaria.Objects.Lang.Get(m_LangPref + "notset", "<не назначен>");
    }
    #endregion

    private void ManagingListPasteMasterForm_Paint(object sender, PaintEventArgs e)
    {
    }

    private void SetColumnData(int columnNumber)
    {
      try
      {
        // Back is enabled only from the second column on. Next is re-enabled here and disabled
        // below only on the last column when nothing is mapped yet. Example: with 3 columns,
        // columnNumber 2 is the last, so Next shows the finish label and stays disabled until a
        // mapping exists or cbxColumns_SelectedIndexChanged enables it.
        btnBack.Enabled = columnNumber > 0;
        btnNext.Enabled = true;
        if (columnNumber < m_ColumnsCount - 1)
        {
          btnNext.Text = lanvaria.Objects.Lang.Get("cli.buttons.next", "Далее");
        }
        else
        {
          btnNext.Text = lanvaria.Objects.Lang.Get("cli.buttons.ready", "Готово");
          if (m_ColumnsMapping.Count == 0)
          {
            btnNext.Enabled = false;
          }
        }

        {
          string sLabelCaption = "Данные из буфера обмена ( Столбец №{0} )";
          sLabelCaption = lanvaria.Objects.Lang.Get(m_LangPref + "bufferdata", sLabelCaption);
          sLabelCaption = string.Format(sLabelCaption, columnNumber + 1);
          ColLabel.Text = sLabelCaption;
        }

        // Restores the earlier choice when the user returns to a column; otherwise the placeholder
        // shows.
        if (m_ColumnsMapping.ContainsKey(columnNumber))
        {
          cbxColumns.Text = m_ColumnsMapping[columnNumber] as string;
        }
        else
        {
          cbxColumns.Text = EmptyColumnName;
        }

        gridTable.BeginUpdate();
        try
        {
          System.Collections.ArrayList al = new System.Collections.ArrayList();
          // Collects the column's non-null cells, each wrapped with its ToString text for display.
          // Because null cells are dropped, the preview can show fewer lines than m_RowsCount.
          for (int iRow = 0; iRow < m_RowsCount; iRow++)
          {
            if (m_ImportArray[iRow, columnNumber] != null)
            {
              object value = m_ImportArray[iRow, columnNumber];
              lanvaria.Objects.CObjectString o = new lanvaria.Objects.CObjectString(value, value.ToString());
              al.Add(o);
            }
          }

          gridTable.DataSource = al;
        }
        finally
        {
          gridTable.EndUpdate();
        }
      }
      catch (System.Exception ex)
      {
        // Errors here are logged and not rethrown, leaving the form in whatever state was set
        // before the failure.
        ClientStatic.Log(ex);
      }
    }

    public void ShowWizard(object[,] ImportedArray, System.Data.DataTable table, lanvaria.Objects.CTaskListInfo list)
    {
      try
      {
        // Clearing the mapping keeps choices from an earlier run of this form from carrying over.
        m_ColumnsMapping.Clear();
        m_ListInfo = list;
        m_Table = table;

        cbxColumns.Properties.Items.BeginUpdate();
        try
        {
          cbxColumns.Properties.Items.Clear();
          cbxColumns.Properties.Items.Add(EmptyColumnName);
          System.Data.DataColumnCollection DTColums = table.Columns;
          foreach (System.Data.DataColumn Column in DTColums)
          {
            // The Id column is not offered as a target.
            if (!Column.ColumnName.Equals("Id"))
              cbxColumns.Properties.Items.Add(Column.ColumnName);
          }
        }
        finally
        {
          cbxColumns.Properties.Items.EndUpdate();
        }

        m_ImportArray = ImportedArray;
        // Dimension 1 is columns and dimension 0 is rows. An array of 5 rows by 3 columns gives
        // m_ColumnsCount 3 and m_RowsCount 5, so the wizard has three steps.
        m_ColumnsCount = m_ImportArray.GetLength(1);
        m_RowsCount = m_ImportArray.GetLength(0);

        {
          string sLabelCaption = "В буфере обмена содержится таблица, в которой {0} и {1}";
          sLabelCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tableinbuffer", sLabelCaption);
          // Stroka and Stolbec turn the counts into the row and column phrases that fill the {0}
          // and {1} placeholders.
          sLabelCaption = string.Format(sLabelCaption, Stroka(m_RowsCount), Stolbec(m_ColumnsCount));
          lblRowsColumnsCount.Text = sLabelCaption;
        }
        // The wizard starts at the first column. ShowDialog blocks until a handler closes the
        // form, so any rows have been added to the table by the time ShowWizard returns.
        m_ColumnNumber = 0;
        // Загружаем данные производим привязку столбцов
        SetColumnData(m_ColumnNumber);
        // Показываем окно
        this.ShowDialog();
      }
      catch (System.Exception ex)
      {
        ClientStatic.Log(ex);
      }
    }

    /// <summary>
    /// Passes the count with ENumberText.Stolbec to TextRuler.GetLangNumber and returns its text
    /// for the column part of the summary label.
    /// </summary>
    private string Stolbec(int count)
    {
      string StringResult = "";
      
      StringResult = lanvaria.Objects.TextRuler.GetLangNumber(count,
        true,
        lanvaria.Objects.ENumberText.Stolbec);
      return StringResult;
    }

    /// <summary>
    /// Same as Stolbec, but with ENumberText.Stroka for the row part.
    /// </summary>
    private string Stroka(int count)
    {
      string StringResult = "";
      StringResult = lanvaria.Objects.TextRuler.GetLangNumber(count,
        true,
        lanvaria.Objects.ENumberText.Stroka);
      return StringResult;
    }

    /// <summary>
    /// Closes without adding rows to m_Table. Also wired to the tab's cross.
    /// </summary>
    private void CancelButton_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void ForwardButton_Click(object sender, System.EventArgs e)
    {
      //Сохраняем сопоставления
      if (!cbxColumns.Text.Equals(EmptyColumnName))
      {
        // Choosing the placeholder removes any earlier mapping for this column, so clearing a
        // choice and moving on really unmaps it.
        m_ColumnsMapping[m_ColumnNumber] = cbxColumns.Text;
      }
      else
      {
        m_ColumnsMapping.Remove(m_ColumnNumber);
      }
      //Увеличиваем счетчик
      if (m_ColumnNumber < m_ColumnsCount - 1)
      {
        SetColumnData(++m_ColumnNumber);
      }
      else
      {
        // On the last column Next acts as finish, so the mapping saved just above is included in
        // the fill.
        OkButton_Click(sender, e);
      }
    }

    private void BackButton_Click(object sender, System.EventArgs e)
    {
      //Сохраняем сопоставления
      if (!cbxColumns.Text.Equals(EmptyColumnName))
      {
        m_ColumnsMapping[m_ColumnNumber] = cbxColumns.Text;
      }
      else
      {
        m_ColumnsMapping.Remove(m_ColumnNumber);
      }
      // Saves the choice the same way Next does, so it is kept when stepping back.
      SetColumnData(--m_ColumnNumber);
    }

    private void OkButton_Click(object sender, System.EventArgs e)
    {
      //Проходимся по таблице и заполняем записи
      ArrayList addedRows = new ArrayList();
      try
      {
        for (int iRow = 0; iRow < m_RowsCount; iRow++)
        {
          // Each DataRow gets values only for the mapped columns. Example: mapping {0: Name, 2:
          // Phone} on row 4 sets Name from cell [4,0] and Phone from [4,2], and source column 1 is
          // ignored.
          System.Data.DataRow tr = m_Table.NewRow();
          foreach (DictionaryEntry De in m_ColumnsMapping)
          {
            int columnKey = (int)De.Key;
            string value = m_ImportArray[iRow, columnKey] == null ?
              "" : m_ImportArray[iRow, columnKey].ToString();
            // Values are written as strings, with null cells as empty strings. The DataRow
            // indexer's conversion and the table's constraints decide whether the write succeeds,
            // and any failure lands in the catch below.
            tr[De.Value as string] = value;
          }
          // Rows are added one at a time. If an exception occurs partway, the rows already added
          // are removed from m_Table again, and the form stays open.
          m_Table.Rows.Add(tr);
          addedRows.Add(tr);
        }
      }
      catch (System.Exception ex)
      {
        foreach (System.Data.DataRow addedRow in addedRows)
        {
          m_Table.Rows.Remove(addedRow);
        }
        ClientStatic.Log(ex);
        // Shows the error text with the wizard caption as its title.
        MessageBox.Show(this, ex.Message, Tab.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The form closes only when the fill succeeded.
      this.Close();
    }

    private void cbxColumns_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Acts only on the last column while Next is disabled for lack of mappings. Choosing any
      // real target (index above 0, the placeholder) enables finishing, because that choice is
      // saved when Next is clicked.
      if (m_ColumnNumber == m_ColumnsCount - 1)
      {
        if (!btnNext.Enabled)
        {
          btnNext.Enabled = cbxColumns.SelectedIndex > 0;
        }
      }
    }
  }
}
