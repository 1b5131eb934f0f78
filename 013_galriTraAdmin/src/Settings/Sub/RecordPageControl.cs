/*
 * Provides an admin settings page for editing an ordered list of call-recording rules in a grid.
 * ClientShow builds an abonent tree (users by group, users outside groups, internal and external
 * lines) and loads the rules from the server into m_RuleCollection, which the grid is bound to.
 * The add, delete, up and down buttons edit that list and renumber the rules' Number fields, while
 * the two abonent columns open the tree as a popup whose checked nodes are copied back into the
 * rule's Abonent1 or Abonent2 list. Edits set Changed; Save sends the sorted list to the server,
 * Cancel reloads both tree and rules, and hiding the page with unsaved changes asks whether to
 * save.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.SrvLib;

using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Admin.Settings.Sub
{
	/// <summary>
	/// Настройки правил записи.
	/// </summary>
	public class RecordPageControl : UserControl, IClientControl, IClientKeyDown
	{
		#region private

		/// <summary>
		/// Prefix prepended to every localization key on this page, so a key such as "buttons.add"
		/// is looked up as the full recording-settings path.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.settings.recording.";

		// Элементы управления
		private lanvariaButtonBar buttonBar;

		/// <summary>
		/// In-cell editors: cbxRule and cbxDirection are fixed drop-down lists, and cbxAbonent is a
		/// container editor that shows Tree as its popup and is shared by both abonent columns.
		/// </summary>
		private ORepositoryItemComboBox cbxRule;
		private ORepositoryItemContainerEdit cbxAbonent;
		private ORepositoryItemComboBox cbxDirection;
		/// <summary>
		/// Grid columns; the rule and direction columns are filled through
		/// gridTable_CustomUnboundColumnData rather than bound directly, and all of them are drawn
		/// by gridTable_CustomDrawCell.
		/// </summary>
		private CDataColumn colNumber;
		private CDataColumn colRule;
		private CDataColumn colAbonent1;
		private CDataColumn colDirection;
		private CDataColumn colAbonent2;

		private Container components = null;

		private lanvariaButton bAdd;
		private lanvariaButton bUp;
		private lanvariaButton bDown;
		private lanvariaButton bDelete;
		/// <summary>
		/// Tree is created in InitializeComponent but never added to Controls; it is visible only
		/// inside the cbxAbonent popup.
		/// </summary>
		private lanvariaTreeSimple Tree;
		private lanvariaLabel lblList;
		private lanvariaGridUI gridTable;

		// Перья
		private Pen m_Pen;

		private Color m_Color;

		// Другие переменные
		private bool Changed;

		/// <summary>
		/// Localized rule texts; they are the combo items, the drawn cell text and the value
		/// compared against when a rule cell is set, so all of these must use the same two strings.
		/// </summary>
		private string sRecordEnabled;

		private string sRecordDisabled;

		// Цветовая группа контрола
		private EColorGroup m_ColorGroup = EColorGroup.cg3;

		// Редактируемое правило
		private RecordRuleInfo m_EditedRecord;

		#endregion

		/// <summary>
		/// Конструктор
		/// </summary>
		public RecordPageControl()
		{
			// Стандартная функция инициализации компонента
			this.InitializeComponent();

			// Инициализация таблицы
			InitializeGridControl();

			// Установка локализации
			this.SetLanguage();

			// Инициализация кнопок
			string s = "";
			// The ButtonProperty tags 0 and 1 are the values switched on in
			// buttonBar_OnButtonPressed: 0 saves, 1 cancels.
			s = Lang.Get("cli.buttons.save", "Сохранить");
			buttonBar.RightButtons.Add(new ButtonProperty(s, "F2", Keys.F2, 0));
			s = Lang.Get("cli.buttons.cancel", "Отмена");
			buttonBar.RightButtons.Add(new ButtonProperty(s, "Esc", Keys.Escape, 1));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(this.buttonBar_OnButtonPressed);

			// Инициализация перьев и цветов контролов
			m_Color = ClientColors.c_MainColor[(int)m_ColorGroup];
			// The pen is released in Dispose.
			m_Pen = new Pen(m_Color);

			SetButtonColor(bAdd);
			SetButtonColor(bDelete);
			SetButtonColor(bUp);
			SetButtonColor(bDown);

			Tree.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Tree.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Tree.ScrollColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
			Tree.ScrollArrowsColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Tree.SelColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];

			// Цвет компонентов
			buttonBar.ColorGroup = m_ColorGroup;
			gridTable.ColorGroup = m_ColorGroup;

			cbxAbonent.ColorGroup = m_ColorGroup;
			cbxDirection.ColorGroup = m_ColorGroup;
			cbxRule.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Инициализация гридконтрола
		/// </summary>
		private void InitializeGridControl()
		{
			// Компоненты для ячеек таблицы
			// ComboBox с правилом записи -- комбобокс
			this.cbxRule = new ORepositoryItemComboBox();
			this.cbxRule.Name = "cbxRule";
			// DisableTextEditor limits the cell to choosing one of the listed items, so the
			// set-data handler only sees one of the two rule strings.
			this.cbxRule.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

			// ContainerEdit с списком абонентов --Container
			this.cbxAbonent = new ORepositoryItemContainerEdit();
			this.cbxAbonent.Name = "cbxAbonent";
			// QueryPopUp loads the focused rule's abonents into the tree before it opens; Closed
			// reads the tree back into that rule when it closes.
			this.cbxAbonent.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxAbonent_QueryPopUp);
			this.cbxAbonent.Properties.Closed += new ClosedEventHandler(this.cbxAbonent_PopupClosed);
			this.cbxAbonent.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxAbonent.PopupControl = Tree;
			this.cbxAbonent.PopupSize = new Size(300, 400);

			// ComboBox со списком направлений --комбобокс
			this.cbxDirection = new ORepositoryItemComboBox();
			this.cbxDirection.Name = "cbxDirection";
			this.cbxDirection.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

			// Колонки
			this.colNumber = new CDataColumn();

			this.colNumber.Caption = "#Порядок";
			this.colNumber.FieldName = "Number";
			this.colNumber.Name = "colNumber";
			this.colNumber.HideEditor = true;
			this.colNumber.AllowSort = false;
			this.colNumber.Visible = true;
			this.colNumber.Width = 60;

			this.colRule = new CDataColumn();

			this.colRule.Caption = "#Правило";
			// This field name does not match a RecordRuleInfo property used elsewhere here; the
			// cell value is produced and stored by gridTable_CustomUnboundColumnData.
			this.colRule.FieldName = "gridColumnRule";
			this.colRule.Name = "colRule";
			this.colRule.ColumnEdit = cbxRule;
			this.colRule.HideEditor = true;
			this.colRule.AllowSort = false;
			this.colRule.Visible = true;
			this.colRule.Width = 96;

			this.colAbonent1 = new CDataColumn();

			this.colAbonent1.Caption = "#Абонент 1";
			this.colAbonent1.ColumnEdit = this.cbxAbonent;
			this.colAbonent1.FieldName = "Abonent1";
			this.colAbonent1.Name = "colAbonent1";
			this.colAbonent1.HideEditor = true;
			this.colAbonent1.AllowSort = false;
			this.colAbonent1.Visible = true;
			this.colAbonent1.Width = 87;

			this.colDirection = new CDataColumn();

			this.colDirection.Caption = "#Направление";
			this.colDirection.FieldName = "Direction";
			this.colDirection.Name = "gridColumnDirection";
			this.colDirection.ColumnEdit = this.cbxDirection;
			this.colDirection.HideEditor = true;
			this.colDirection.AllowSort = false;
			this.colDirection.Visible = true;
			this.colDirection.Width = 96;

			this.colAbonent2 = new CDataColumn();

			this.colAbonent2.Caption = "#Абонент 2";
			this.colAbonent2.FieldName = "Abonent2";
			this.colAbonent2.Name = "colAbonent2";
			this.colAbonent2.ColumnEdit = this.cbxAbonent;
			this.colAbonent2.HideEditor = true;
			this.colAbonent2.AllowSort = false;
			this.colAbonent2.Visible = true;
			this.colAbonent2.Width = 87;

			// ComboBox с правилом записи -- заполнение комбобокса
			sRecordEnabled = Lang.Get(m_LangPref + "writemode.enabled", "Писать");
			sRecordDisabled = Lang.Get(m_LangPref + "writemode.disabled", "Не писать");

			cbxRule.Properties.Items.Add(sRecordEnabled);
			cbxRule.Properties.Items.Add(sRecordDisabled);

			// ComboBox со списком направлений -- заполнение комбобокса
			string sDir_0 = Lang.Get(m_LangPref + "dir.all", "Все");
			string sDir_1 = Lang.Get(m_LangPref + "dir.incoming", "Входящие");
			string sDir_2 = Lang.Get(m_LangPref + "dir.outcoming", "Исходящие");

			// The ids 0, 1 and 2 are cast straight to RecordRuleInfo.DirectionType when a
			// direction is chosen, so their order must match that enum.
			this.cbxDirection.Properties.Items.Add(new CIntString(0, sDir_0));
			this.cbxDirection.Properties.Items.Add(new CIntString(1, sDir_1));
			this.cbxDirection.Properties.Items.Add(new CIntString(2, sDir_2));

			// Колонки грида
			gridTable.Columns = new CDataColumn[]
				{
					this.colNumber, this.colRule, this.colAbonent1, this.colDirection, this.colAbonent2
				};

			gridTable.TabIndex = 6;
			gridTable.AllowSort = true;

			// Rows are shown in Number order; bUp_Click and bDown_Click move the focus to row - 1
			// or row + 1 on the assumption that row position follows Number.
			gridTable.SortColumn(colNumber, true);
			gridTable.CustomUnboundColumnData += new CustomColumnDataEventHandler(gridTable_CustomUnboundColumnData);
			gridTable.CustomDrawCell += new CustomDrawHandler(gridTable_CustomDrawCell);
			gridTable.CellValueChanged += new CellValueChangedEventHandler(this.gridTable_CellValueChanged);
		}

		/// <summary>
		/// Освобождает любые используемые ресурсы.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			// The pen is disposed whether or not disposing is true, after the container's
			// components.
			if (m_Pen != null)
				m_Pen.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout: creates the child controls, places the buttons to the right of
		/// the grid and the button bar at the bottom, and sets "#"-marked placeholder captions that
		/// SetLanguage replaces.
		/// </summary>
		private void InitializeComponent()
		{
			TreeSimpleItemInfo tsii1 = new TreeSimpleItemInfo();
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.bAdd = new galriTra.Controls.lanvariaButton();
			this.bDelete = new galriTra.Controls.lanvariaButton();
			this.bUp = new galriTra.Controls.lanvariaButton();
			this.bDown = new galriTra.Controls.lanvariaButton();
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.Tree = new galriTra.Controls.lanvariaTreeSimple();
			this.gridTable = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();

			//
			// buttonBar
			//
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(584, 59);
			this.buttonBar.TabIndex = 0;

			//
			// bAdd
			//
			this.bAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bAdd.BackColor = System.Drawing.Color.DarkGray;
			this.bAdd.BackColor2 = System.Drawing.Color.White;
			this.bAdd.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.bAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.bAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.bAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bAdd.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.bAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.bAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.bAdd.Image = null;
			this.bAdd.Location = new System.Drawing.Point(472, 32);
			this.bAdd.Name = "bAdd";
			this.bAdd.ShowFocusRect = true;
			this.bAdd.Size = new System.Drawing.Size(96, 24);
			this.bAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.bAdd.TabIndex = 1;
			this.bAdd.Text = "#Добавить";
			this.bAdd.UseColorGroup = false;
			this.bAdd.Click += new System.EventHandler(this.bAdd_Click);

			//
			// bDelete
			//
			this.bDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bDelete.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.bDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.bDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.bDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bDelete.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.bDelete.DialogResult = System.Windows.Forms.DialogResult.None;
			this.bDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.bDelete.Image = null;
			this.bDelete.Location = new System.Drawing.Point(472, 64);
			this.bDelete.Name = "bDelete";
			this.bDelete.ShowFocusRect = true;
			this.bDelete.Size = new System.Drawing.Size(96, 24);
			this.bDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.bDelete.TabIndex = 2;
			this.bDelete.Text = "#Удалить";
			this.bDelete.UseColorGroup = false;
			this.bDelete.Click += new System.EventHandler(this.bDelete_Click);

			//
			// bUp
			//
			this.bUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bUp.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bUp.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bUp.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.bUp.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.bUp.BackColorPressedTop = System.Drawing.Color.Empty;
			this.bUp.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bUp.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.bUp.DialogResult = System.Windows.Forms.DialogResult.None;
			this.bUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.bUp.Image = null;
			this.bUp.Location = new System.Drawing.Point(472, 128);
			this.bUp.Name = "bUp";
			this.bUp.ShowFocusRect = true;
			this.bUp.Size = new System.Drawing.Size(96, 24);
			this.bUp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.bUp.TabIndex = 3;
			this.bUp.Text = "#Вверх";
			this.bUp.UseColorGroup = false;
			this.bUp.Click += new System.EventHandler(this.bUp_Click);

			//
			// bDown
			//
			this.bDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bDown.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bDown.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.bDown.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.bDown.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.bDown.BackColorPressedTop = System.Drawing.Color.Empty;
			this.bDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bDown.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.bDown.DialogResult = System.Windows.Forms.DialogResult.None;
			this.bDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.bDown.Image = null;
			this.bDown.Location = new System.Drawing.Point(472, 160);
			this.bDown.Name = "bDown";
			this.bDown.ShowFocusRect = true;
			this.bDown.Size = new System.Drawing.Size(96, 24);
			this.bDown.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.bDown.TabIndex = 4;
			this.bDown.Text = "#Вниз";
			this.bDown.UseColorGroup = false;
			this.bDown.Click += new System.EventHandler(this.bDown_Click);

			//
			// lblList
			//
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(132, 13);
			this.lblList.TabIndex = 5;
			this.lblList.Text = "#Список правил записи:";

			//
			// Tree
			//
			this.Tree.AllowRangeSelection = true;
			this.Tree.AutoCheckParent = false;
			this.Tree.AutoCheckSelection = true;
			this.Tree.BackColor = System.Drawing.Color.White;
			this.Tree.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.Tree.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Tree.DrawCheckBoxes = true;
			this.Tree.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Tree.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
			this.Tree.ItemHeight = 20;
			this.Tree.Location = new System.Drawing.Point(0, 0);
			this.Tree.MainColor = System.Drawing.Color.Empty;
			this.Tree.MultiSelect = false;
			this.Tree.Name = "Tree";
			this.Tree.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.Tree.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
			this.Tree.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
			tsii1.Gray = false;
			this.Tree.SelectedItem = tsii1;
			this.Tree.Size = new System.Drawing.Size(264, 328);
			this.Tree.TabIndex = 0;
			this.Tree.UniqueStepSize = 24;
			this.Tree.UseUniqueStepSize = false;
			this.Tree.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.Tree_NodeChecked);

			//
			// gridTable
			//
			this.gridTable.AllowColumnResize = true;
			this.gridTable.AllowSort = true;
			this.gridTable.AllowToolTip = false;
			this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.cg0;
			this.gridTable.Columns = new CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.gridTable.DisabledForeColor = System.Drawing.Color.Gray;
			this.gridTable.DrawLines = false;
			this.gridTable.FocusedColumn = null;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.gridTable.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(16, 32);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.gridTable.Size = new System.Drawing.Size(448, 381);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.gridTable.TabIndex = 23;
			this.gridTable.TopPixel = 0;
			this.gridTable.TopRowIndex = 0;
			//
			// RecordPageControl
			//
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridTable);
			this.Controls.Add(this.bUp);
			this.Controls.Add(this.bDown);
			this.Controls.Add(this.bDelete);
			this.Controls.Add(this.bAdd);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.lblList);
			this.Name = "RecordPageControl";
			this.Size = new System.Drawing.Size(584, 480);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Replaces the placeholder captions with localized text; it must run after
		/// InitializeGridControl, because it writes into the column objects created there.
		/// </summary>
		private void SetLanguage()
		{
			bAdd.Text = Lang.Get(m_LangPref + "buttons.add", "Добавить");
			bDelete.Text = Lang.Get(m_LangPref + "buttons.delete", "Удалить");
			bUp.Text = Lang.Get(m_LangPref + "buttons.up", "Вверх");
			bDown.Text = Lang.Get(m_LangPref + "buttons.down", "Вниз");
			lblList.Text = Lang.Get(m_LangPref + "list", "Список правил записи:");

			// Таблица
			colNumber.Caption = Lang.Get(m_LangPref + "table.order", "Порядок");
			colRule.Caption = Lang.Get(m_LangPref + "table.rule", "Правило");
			colAbonent1.Caption = Lang.Get(m_LangPref + "table.abonent1", "Абонент 1");
			colDirection.Caption = Lang.Get(m_LangPref + "table.direction", "Направление");
			colAbonent2.Caption = Lang.Get(m_LangPref + "table.abonent2", "Абонент 2");

			// Comboboxы
			sRecordEnabled = Lang.Get(m_LangPref + "writemode.enabled", "Писать");
			sRecordDisabled = Lang.Get(m_LangPref + "writemode.disabled", "Не писать");

			string sDir_0 = Lang.Get(m_LangPref + "dir.all", "Все");
			string sDir_1 = Lang.Get(m_LangPref + "dir.incoming", "Входящие");
			string sDir_2 = Lang.Get(m_LangPref + "dir.outcoming", "Исходящие");
		}

		#region IClientControl Members

		/// <summary>
		/// Forwards keys from the main form so F2 and Esc trigger the button bar's Save and Cancel
		/// buttons.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}

		// Показать/отобразить страницу
		public void ClientShow()
		{
			// При показе всегда сбрасываем состояние изменения данных
			Changed = false;

			// CursorSet returns a token that CursorClear needs; the finally block restores the
			// cursor even if loading throws.
			Guid loading = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				// Отображение списка
				FillTree();

				// Отображение необходимой информации
				FillData();
			}
			finally
			{
				ClientStatic.CursorClear(loading);
			}
		}

		/// <summary>Скрывает текущую страницу</summary>
		public void ClientHide()
		{
			// Страницу скрывают -- нужно проверять на необходимость сохранения
			if (Changed)
			{
				string s = "Настройки правил записи были изменены. Хотите сохранить изменения?";
				// The Russian text is only the fallback when the localization key is missing.
				s = Lang.Get(m_LangPref + "savechangesquery", s);
				// Answering No leaves Changed as it was, and the next ClientShow resets it, which
				// discards the edits.
				if (lanvariaMB.ShowQuestion(s, StyleType.YesNo) == DialogResult.Yes)
					SaveData();
			}
		}

		#endregion

		/// <summary>Отображение необходимой информации</summary>
		private void FillData()
		{
			// Правила записи
			m_RuleCollection = ClientStatic.CP.Admin_RecordRules_Get();
			// Adds a default rule if the server returned none, so the grid never starts empty.
			CheckRules();

			gridTable.DataSource = m_RuleCollection;
		}

		/// <summary>Отображение списка</summary>
		private void FillTree()
		{
			// Builds All > (All users > groups > users, Users outside departments > users), All
			// internal lines > lines, All external lines > lines; the node Tags are
			// RecordRuleTreeInfo values whose IDs are what rules store in their abonent lists.
			Tree.Items.Clear();

			TreeSimpleItemInfo item;
			TreeSimpleItemInfo itemGr = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemUs = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemAll = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemRoot = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemIntLines = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemExtLines = new TreeSimpleItemInfo();
			TreeSimpleItemInfo itemUsrsNoDep = new TreeSimpleItemInfo();

			// Все
			item = new TreeSimpleItemInfo();
			item.Text = Lang.Get(m_LangPref + "abonentscat.all", "Все");
			// The root node is the only one tagged with Guid.Empty, which SetChekedByArray uses to
			// keep it expanded.
			item.Tag = new RecordRuleTreeInfo(Guid.Empty, RecordRuleTreeInfo.IDGroupType.AllAbonents);
			item.ParentTree = Tree;
			item.Opened = true;
			Tree.Items.Add(item);
			itemAll = item;

			// all users
			item = new TreeSimpleItemInfo();

			item.Text = Lang.Get(m_LangPref + "abonentscat.allusers", "Все пользователи");
			// A fixed Guid gives this category node an ID that can be stored in a rule's abonent
			// list like any user or line ID.
			item.Tag = new RecordRuleTreeInfo(new Guid("11111111-1111-1111-1111-111111111111"), RecordRuleTreeInfo.IDGroupType.AllUsers);
			item.Parent = itemAll;
			item.ParentTree = Tree;
			item.Opened = false;
			itemAll.Children.Add(item);
			itemRoot = item;

			// Пользователи и группы
			CUserDBSearchParam SearchParam = new CUserDBSearchParam();
			SearchParam.bLoadDeleted = false;
			SearchParam.bLoadGroups = true;
			SearchParam.bLoadRoles = false;
			SearchParam.bLoadControlledUsers = false;
			SearchParam.bLoadControlledLines = false;

			// The call fills SearchParam.Groups and SearchParam.Users through the ref parameter.
			ClientStatic.CP.Admin_UserGroup_GetAllFromDB(ref SearchParam);

			foreach (CGroup g in SearchParam.Groups)
			{
				item = new TreeSimpleItemInfo();
				item.Text = g.Name;
				item.Tag = new RecordRuleTreeInfo(g.ID, RecordRuleTreeInfo.IDGroupType.Group);
				item.Parent = itemRoot;
				item.ParentTree = Tree;
				item.Opened = false;
				itemGr = item;
				itemRoot.Children.Add(item);

				// Users are scanned once per group, so a user appears under the group whose ID
				// equals its ParentGroupID.
				foreach (CUser u in SearchParam.Users)
				{
					if (u.ParentGroupID == g.ID)
					{
						item = new TreeSimpleItemInfo();
						item.Text = u.Name;
						item.Tag = new RecordRuleTreeInfo(u.ID, RecordRuleTreeInfo.IDGroupType.User);
						item.Parent = itemGr;
						item.ParentTree = Tree;
						item.Opened = false;
						itemGr.Children.Add(item);
					}
				}
			}

			// Пользователи вне групп
			item = new TreeSimpleItemInfo();
			item.Text = Lang.Get(m_LangPref + "abonentscat.usersnodep", "Пользователи вне отделов");
			item.Tag = new RecordRuleTreeInfo(new Guid("99999999-9999-9999-9999-999999999999"), RecordRuleTreeInfo.IDGroupType.UsersOutDep);
			item.Parent = itemRoot;
			item.ParentTree = Tree;
			item.Opened = false;
			itemUsrsNoDep = item;
			itemRoot.Children.Add(item);

			foreach (CUser u in SearchParam.Users)
			{
				// Users with an empty parent group ID are placed under the outside-departments
				// node instead of under a group.
				if (u.ParentGroupID == Guid.Empty)
				{
					item = new TreeSimpleItemInfo();
					item.Text = u.Name;
					item.Tag = new RecordRuleTreeInfo(u.ID, RecordRuleTreeInfo.IDGroupType.User);
					item.Parent = itemUsrsNoDep;
					item.ParentTree = Tree;
					item.Opened = false;
					itemUsrsNoDep.Children.Add(item);
				}
			}

			// Все внутренние
			item = new TreeSimpleItemInfo();
			item.Text = Lang.Get(m_LangPref + "abonentscat.allintlines", "Все внутренние линии");
			item.Tag = new RecordRuleTreeInfo(new Guid("22222222-2222-2222-2222-222222222222"), RecordRuleTreeInfo.IDGroupType.AllIntLines);
			item.Parent = itemAll;
			item.ParentTree = Tree;
			item.Opened = false;
			itemIntLines = item;
			itemAll.Children.Add(item);

			// внутренние линии
			var lIntLines = ClientStatic.CP.Admin_LinesInt_GetAll();

			foreach (CIntLine l in lIntLines)
			{
				item = new TreeSimpleItemInfo();
				item.Text = l.SystemNumStr;

				// The line caption is shown as a secondary text only when it is not empty.
				if (l.Caption != "")
					item.SubText = l.Caption;

				item.Tag = new RecordRuleTreeInfo(l.ID, RecordRuleTreeInfo.IDGroupType.IntLine);
				item.Parent = itemIntLines;
				item.ParentTree = Tree;
				item.Opened = false;
				itemIntLines.Children.Add(item);
			}

			// Все внешние
			item = new TreeSimpleItemInfo();
			item.Text = Lang.Get(m_LangPref + "abonentscat.allextlines", "Все внешние линии");
			item.Tag = new RecordRuleTreeInfo(new Guid("33333333-3333-3333-3333-333333333333"), RecordRuleTreeInfo.IDGroupType.AllExtLines);
			item.Parent = itemAll;
			item.ParentTree = Tree;
			item.Opened = false;
			itemExtLines = item;
			itemAll.Children.Add(item);

			// внешние линии
			var lExtLines = ClientStatic.CP.Admin_LinesExt_GetAll();

			foreach (CExtLine l in lExtLines)
			{
				item = new TreeSimpleItemInfo();
				item.Text = l.SystemNumStr;

				if (l.Caption != "")
					item.SubText = l.Caption;

				item.Tag = new RecordRuleTreeInfo(l.ID, RecordRuleTreeInfo.IDGroupType.ExtLine);
				item.Parent = itemExtLines;
				item.ParentTree = Tree;
				item.Opened = false;
				itemExtLines.Children.Add(item);
			}
		}

		/// <summary>Устанавливает правило записи по умолчанию</summary>
		private void CheckRules()
		{
			// если еще нет правил, то создается правило записи по умолчанию
			if (m_RuleCollection.Count == 0)
			{
				// Default rule: Number 1 and recording enabled, with every other field at its
				// constructor default.
				RecordRuleInfo rule = new RecordRuleInfo();
				rule = new RecordRuleInfo();
				rule.Number = 1;
				rule.Record = true;
				m_RuleCollection.Add(rule);
			}
		}

		/// <summary>
		/// Handles the bottom bar; Tag is the ButtonProperty index set in the constructor.
		/// </summary>
		private void buttonBar_OnButtonPressed(object Tag)
		{
			Guid loading = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				// Вне зависимости от кнопки блокируем её, чтобы предотвратить дабл-клики
				buttonBar.ChangeButtonEnable((int)Tag, false);

				// The pressed button is disabled while its action runs and re-enabled in finally,
				// so an exception still leaves it usable.
				switch ((int)Tag)
				{
					// Применить настройки записи
					case 0:
						SaveData();
						break;

					// Отменить
					case 1:
						{
							// При отмене данные перезагружаются
							FillTree();
							// Cancel discards edits by reloading the tree and the rules from the
							// server.
							FillData();

							Changed = false;

							break;
						}
				}
			}
			finally
			{
				ClientStatic.CursorClear(loading);
				buttonBar.ChangeButtonEnable((int)Tag, true);
			}
		}

		/// <summary>Сохранение произвденной настройки</summary>
		private void SaveData()
		{
			// If the admin block check fails, nothing is saved and Changed is left set.
			if (!ClientStatic.BlockAdmin_Check())
				return;
			Guid loading = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				try
				{
					// ArrayList.Sort orders the elements through their IComparable implementation;
					// an exception there or in the server call is caught below.
					m_RuleCollection.Sort();
					ClientStatic.CP.Admin_RecordRules_Set(m_RuleCollection);

					string ok = "Настройки записи сохранены";

					ok = Lang.Get(m_LangPref + "savesuccess", ok);

					ClientStatic.Notify.ShowInfo(ok);

					Changed = false;
				}
				catch
				{
					string error = "Ошибка сохранения настроек, данные не сохранены.";
					error = Lang.Get(m_LangPref + "errorsave", error);
					ClientStatic.Notify.ShowError(error);
				}
			}
			finally
			{
				ClientStatic.CursorClear(loading);
			}
		}

		// Добавить
		private void bAdd_Click(object sender, EventArgs e)
		{
			// Добавляем элемент в коллекцию
			RecordRuleInfo info = new RecordRuleInfo();
			// Numbers run 1..Count, so the new rule goes last; with 3 rules it gets Number 4.
			info.Number = m_RuleCollection.Count + 1;
			m_RuleCollection.Add(info);

			Changed = true;

			// обновляем таблицу
			gridTable.RefreshDataSource();
		}

		// Удалить
		private void bDelete_Click(object sender, EventArgs e)
		{
			// Deletes the focused rule and closes the gap in numbering.
			int row = gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(row))
				return;

			RecordRuleInfo info = gridTable.GetRow(row) as RecordRuleInfo;
			if (info != null)
			{
				// Удаляем из грида
				gridTable.DeleteRow(row);

				// Удаляем из списка
				m_RuleCollection.Remove(info);

				// устанавливаем правило записи по умолчанию
				CheckRules();

				// Rules after the deleted one move up by one: deleting Number 2 of 4 turns 3 and 4
				// into 2 and 3.
				foreach (RecordRuleInfo rule in m_RuleCollection)
				{
					if (rule.Number > info.Number)
						rule.Number -= 1;
				}

				Changed = true;
			}
		}

		// Вверх
		private void bUp_Click(object sender, EventArgs e)
		{
			// Определяем текущую строку
			int row = gridTable.FocusedRowHandle;
			// Moves the focused rule one place earlier by swapping Number with its predecessor.
			if (!gridTable.IsValidRowHandle(row))
				return;

			// Если строка приаттачена к 0 строке, то выходим
			if (row == 0)
				return;

			// Получаем запись
			RecordRuleInfo curInfo = gridTable.GetRow(row) as RecordRuleInfo;

			RecordRuleInfo info = null;

			// Находим запись, с которой будем меняться местами
			if ((curInfo == null || (curInfo != null && curInfo.Number == 1)))
				return;

			// Finds the rule numbered one less; for a rule with Number 3 that is Number 2, and
			// after the swap they hold 3 and 2.
			foreach (RecordRuleInfo rule in m_RuleCollection)
			{
				if (rule.Number == (curInfo.Number - 1))
				{
					info = rule;
					break;
				}
			}

			// Изменяем номер
			curInfo.Number -= 1;

			if (info != null)
				info.Number += 1;

			Changed = true;

			// обновляем таблицу
			gridTable.RefreshDataSource();
			// Relies on the grid re-sorting by Number, so the moved rule now sits one row higher.
			gridTable.FocusedRowHandle = row - 1;
		}

		// Вниз
		private void bDown_Click(object sender, EventArgs e)
		{
			// Определяем текущую строку
			int row = gridTable.FocusedRowHandle;
			// Mirror of bUp_Click: swaps Number with the rule numbered one more and moves the
			// focus down one row.
			if (!gridTable.IsValidRowHandle(row))
				return;

			// Если строка приаттачена к последней строке, то выходим
			if (row == m_RuleCollection.Count - 1)
				return;

			// Получаем запись
			RecordRuleInfo curInfo = gridTable.GetRow(row) as RecordRuleInfo;

			// Находим запись, с которой будем меняться местами
			RecordRuleInfo info = null;

			// A rule whose Number equals Count is already last and cannot move down.
			if ((curInfo == null || (curInfo != null && curInfo.Number == m_RuleCollection.Count)))
				return;

			foreach (RecordRuleInfo rule in m_RuleCollection)
			{
				if (rule.Number == (curInfo.Number + 1))
				{
					info = rule;
					break;
				}
			}

			// Изменяем номер
			curInfo.Number += 1;

			if (info != null)
				info.Number -= 1;

			Changed = true;

			// обновляем таблицу
			gridTable.RefreshDataSource();
			gridTable.FocusedRowHandle = row + 1;
		}

		/// <summary>
		/// При установке checkbox в treesimple
		/// </summary>
		private void Tree_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			// Checking or unchecking a node applies the same state to its whole subtree and then
			// repaints the tree.
			if (item.Tag == null)
				return;

			SetCheckedByParent(item, Value);
			Tree.Redraw();
		}

		/// <summary>
		/// Sets every descendant to Value and disables them while checked, so only the topmost
		/// checked node of a branch stays enabled; GetChekedToArray relies on this to store just
		/// that node.
		/// </summary>
		private void SetCheckedByParent(TreeSimpleItemInfo item, bool Value)
		{
			// пробегаем внутрь рекурсивно
			foreach (TreeSimpleItemInfo i in item.Children)
			{
				i.Checked = Value;
				i.Enabled = !Value;
				SetCheckedByParent(i, Value);
			}
		}

		/// <summary>
		/// Builds the cell text by matching each stored ID against the Tree.Items nodes and joining
		/// their texts; IDs with no match are skipped.
		/// </summary>
		private string ArrayToString(ArrayList list)
		{
			string s = "";

			foreach (RecordRuleTreeInfo rri in list)
			{
				foreach (TreeSimpleItemInfo item in Tree.Items)
				{
					if ((item.Tag as RecordRuleTreeInfo).ID == rri.ID)
					{
						s = s + item.Text + ", ";
						break;
					}
				}
			}

			if (s != "")
				s = s.Substring(0, s.Length - 2);
			else
				s = Lang.Get(m_LangPref + "abonentscat.all", "Все");

			return s;
		}

		/// <summary>
		/// Loads a rule's abonent list into the tree: clears all checks, collapses every node
		/// except the root, then checks and expands each matched node.
		/// </summary>
		private void SetChekedByArray(ArrayList list)
		{
			Tree.EmptyAll();

			foreach (TreeSimpleItemInfo item in Tree.Items)
			{
				if (!(item.Tag as RecordRuleTreeInfo).ID.Equals(Guid.Empty))
					item.Opened = false;
			}

			foreach (RecordRuleTreeInfo rri in list)
			{
				foreach (TreeSimpleItemInfo item in Tree.Items)
				{
					if ((item.Tag as RecordRuleTreeInfo).ID == rri.ID)
					{
						item.Checked = true;
						item.Opened = true;
						if (item.Parent != null)
						{
							// Opens up to three ancestor levels, enough for a user node under
							// group > All users > All.
							item.Parent.Opened = true;

							if (item.Parent.Parent != null)
							{
								item.Parent.Parent.Opened = true;

								if (item.Parent.Parent.Parent != null)
									item.Parent.Parent.Parent.Opened = true;
							}
						}
						// Checked nodes disable their descendants, the same state Tree_NodeChecked
						// produces.
						SetCheckedByParent(item, true);
						break;
					}
				}
			}
			Tree.Redraw(true);
		}

		/// <summary>
		/// Clears and refills the rule's own list in place, so the RecordRuleInfo sees the change
		/// without being reassigned.
		/// </summary>
		private void GetChekedToArray(ArrayList list)
		{
			list.Clear();
			foreach (TreeSimpleItemInfo item in Tree.Items)
			{
				// Only checked nodes that are still enabled are taken, meaning the highest checked
				// node of each branch; its Tag is the RecordRuleTreeInfo saved in the rule.
				if (item.Checked && item.Enabled)
					list.Add(item.Tag);
			}
		}

		/// <summary>
		/// Supplies and stores the values of the rule and direction columns, converting between
		/// RecordRuleInfo fields and the combo items.
		/// </summary>
		private void gridTable_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
		{
			if (e.Column == colRule)
			{
				RecordRuleInfo info = gridTable.GetRow(e.RowHandle) as RecordRuleInfo;
				if (e.IsGetData)
				{
					e.Value = (info.Record ? sRecordEnabled : sRecordDisabled);
				}
				else if (e.IsSetData)
				{
					// A chosen text equal to sRecordEnabled means recording on and any other text
					// means off; e.Value is then replaced by the resulting bool.
					info.Record = e.Value.Equals(sRecordEnabled);
					e.Value = info.Record;
					Changed = true;
				}
			}
			else if (e.Column == colDirection)
			{
				RecordRuleInfo info = gridTable.GetRow(e.RowHandle) as RecordRuleInfo;
				if (e.IsGetData)
				{
					// Looks up the combo item for the stored direction through IndexOf on a
					// CIntString built with an empty text; if that finds nothing, the first item,
					// "All", is shown.
					CIntString cis = new CIntString((int)info.Direction, "");

					int i = cbxDirection.Properties.Items.IndexOf(cis);
					if (i >= 0)
						e.Value = cbxDirection.Properties.Items[i];
					else
						e.Value = cbxDirection.Properties.Items[0];
				}
				else if (e.IsSetData)
				{
					// Anything other than a CIntString sets the direction to 0, the same id as the
					// "All" item.
					if (e.Value is CIntString)
						info.Direction = (RecordRuleInfo.DirectionType)((CIntString)e.Value).Id;
					else
						info.Direction = 0;
					e.Value = info.Direction;
					Changed = true;
				}
			}
		}

		/// <summary>
		/// Draws the rule, direction and abonent cells itself, using one text color for rules that
		/// record and another for rules that do not; the order column only gets that color and
		/// keeps the grid's default drawing.
		/// </summary>
		private void gridTable_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			try
			{
				RecordRuleInfo info = gridTable.GetRow(e.RowHandle) as RecordRuleInfo;

				Rectangle r = new Rectangle();
				string s = "";
				bool b = false;

				if (info != null)
				{
					// Цвет шрифта
					Color c;

					if (info.Record)
						c = Color.FromArgb(230, 54, 23);
					else
						c = Color.FromArgb(123, 168, 75);

					if (e.Column == colDirection)
					{
						b = true;
						// Text starts 20 pixels in, leaving room for the status icon drawn at X +
						// 6 or X + 7.
						r = new Rectangle(e.Bounds.X + 20, e.Bounds.Y + 3, e.Bounds.Width - 30, e.Bounds.Height - 1);

						switch (info.Direction)
						{
							case RecordRuleInfo.DirectionType.AllCalls:
								// The icon is vertically centered: with a 20-pixel cell an 8-pixel
								// icon starts at Y + 2 + 10 - 6 = Y + 6 and ends at Y + 14.
								CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_gray"), new Rectangle(e.Bounds.X + 7, e.Bounds.Y + 2 + (e.Bounds.Height / 2) - 6, 8, 8));
								s = Lang.Get(m_LangPref + "dir.all", "Все");
								break;

							case RecordRuleInfo.DirectionType.Incoming:
								CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_call_in"), new Rectangle(e.Bounds.X + 6, e.Bounds.Y + 2 + (e.Bounds.Height / 2) - 8, 12, 12));
								s = Lang.Get(m_LangPref + "dir.incoming", "Входящие");
								break;

							case RecordRuleInfo.DirectionType.Outcoming:
								CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_call_out"), new Rectangle(e.Bounds.X + 6, e.Bounds.Y + 2 + (e.Bounds.Height / 2) - 8, 12, 12));
								s = Lang.Get(m_LangPref + "dir.outcoming", "Исходящие");
								break;
						}

						SolidBrush b_tmp = new SolidBrush(c);
						e.Graphics.DrawString(s, gridTable.Font, b_tmp, r, ClientStatic.SF_NearNear_dots);
						b_tmp.Dispose();
						// Handled stops the grid from drawing its own text over this cell.
						e.Handled = true;
					}
					else if (e.Column == colRule)
					{
						b = true;
						r = new Rectangle(e.Bounds.X + 20, e.Bounds.Y + 3, e.Bounds.Width - 20, e.Bounds.Height - 1);

						if (info.Record)
							CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_red"), new Rectangle(e.Bounds.X + 7, e.Bounds.Y + 2 + (e.Bounds.Height / 2) - 6, 8, 8));
						else
							CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_gray"), new Rectangle(e.Bounds.X + 7, e.Bounds.Y + 2 + (e.Bounds.Height / 2) - 6, 8, 8));

						SolidBrush b_tmp = new SolidBrush(c);
						e.Graphics.DrawString(info.Record ? sRecordEnabled : sRecordDisabled, gridTable.Font, b_tmp, r, ClientStatic.SF_NearNear_dots);
						b_tmp.Dispose();
						e.Handled = true;
					}
					else if (e.Column == colAbonent1 || e.Column == colAbonent2)
					{
						r = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 3, e.Bounds.Width - 15, e.Bounds.Height - 1);
						b = true;

						if (e.Column == colAbonent1)
							s = ArrayToString(info.Abonent1);
						if (e.Column == colAbonent2)
							s = ArrayToString(info.Abonent2);

						SolidBrush b_tmp = new SolidBrush(c);
						e.Graphics.DrawString(s, gridTable.Font, b_tmp, r, ClientStatic.SF_NearNear_dots);
						b_tmp.Dispose();
						e.Handled = true;
					}
					else
					{
						e.Appearance.ForeColor = c;
					}

					// Cells drawn here also get a small drop-down arrow in their rightmost 20
					// pixels, drawn from the four points in m_Points.
					if (b)
					{
						Rectangle r2 = e.Bounds;
						r2.X = r2.Right - 20;
						r2.Width = 16;

						m_Points[0] = new Point(r2.X + 4, r2.Y + 7);
						m_Points[1] = new Point(r2.X + 11, r2.Y + 7);
						m_Points[2] = new Point(r2.X + 8, r2.Y + 11);
						m_Points[3] = new Point(r2.X + 7, r2.Y + 11);

						e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						e.Graphics.FillPolygon(e.Cache.GetSolidBrush(ClientColors.c_MainColor[(int)m_ColorGroup]), m_Points);
						e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
					}
				}
			}
			catch (Exception x)
			{
				// Painting errors are logged and not rethrown, so one bad row does not stop the
				// grid from drawing.
				ClientStatic.Log(x);
			}
		}

		/// <summary>
		/// Reused by every drop-down arrow drawing instead of allocating a new array per cell.
		/// </summary>
		private Point[] m_Points = new Point[4];

		private void gridTable_CellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			Changed = true;
		}

		#region новый формат списков абонентов

		/// <summary>
		/// The rule list bound to the grid; FillData replaces it with the server's list, and the
		/// button handlers keep the rules' Number values at 1..Count.
		/// </summary>
		ArrayList m_RuleCollection = new ArrayList();

		/// <summary>
		/// При открытии контейнера устанавливаем в дереве выбранное
		/// </summary>
		private void cbxAbonent_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int row = gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(row))
				return;

			// Remembers which rule the popup edits, because PopupClosed needs it after the tree is
			// closed.
			m_EditedRecord = gridTable.GetRow(row) as RecordRuleInfo;

			if (gridTable.FocusedColumn == colAbonent1)
				SetChekedByArray(m_EditedRecord.Abonent1);
			else if (gridTable.FocusedColumn == colAbonent2)
				SetChekedByArray(m_EditedRecord.Abonent2);
		}

		/// <summary>
		/// После закрытия меняем значение записи в соответствии с измененным выбором
		/// </summary>
		private void cbxAbonent_PopupClosed(object sender, EventArgs e)
		{
			// если поле приняло фокус не в результате работы пользователя, не предпринимаем никаких действий
			if (m_EditedRecord == null)
				return;

			if (gridTable.FocusedColumn == colAbonent1)
				GetChekedToArray(m_EditedRecord.Abonent1);
			if (gridTable.FocusedColumn == colAbonent2)
				GetChekedToArray(m_EditedRecord.Abonent2);

			// Closing the popup counts as an edit even if no check changed.
			Changed = true;

			// Cleared so a later close without a matching QueryPopUp does not write into this rule
			// again.
			m_EditedRecord = null;

			gridTable.CloseEditor();
		}

		#endregion новый формат списков абонентов

		/// <summary>
		/// Switches a button from its designer colors to the page's color group.
		/// </summary>
		private void SetButtonColor(lanvariaButton btn)
		{
			btn.UseColorGroup = true;
			btn.ColorGroup = m_ColorGroup;
		}
	}
}
