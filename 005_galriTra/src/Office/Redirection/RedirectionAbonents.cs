/*
 * Edits the Sources list of a CRedirectRule, meaning the employees, employee groups, clients,
 * client groups and extra phone numbers the rule applies to. Assigning RedirectRule calls
 * RefreshData. RefreshData loads clients and users through ClientStatic.CP, builds two checkbox
 * trees and the extra-number grid, and checks the items whose Id appears in Sources. ApplyChanges
 * works the other way: it empties Sources and rebuilds it from the checked tree items and the grid
 * list. An empty Sources list stands for "all calls" in both directions. The Save and Cancel
 * buttons only raise SaveRedirectRule and CancelClick; ApplyChanges is a separate public call.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;

namespace galriTra.Office.Redirection
{
	/// <summary>
	/// IClientKeyDown lets the main form hand key presses to this control through
	/// KeyDownFromMainForm, so the F2 and Escape shortcuts reach the button bar.
	/// </summary>
	public class RedirectionAbonents : System.Windows.Forms.UserControl, IClientKeyDown
	{
		// Класс для хранения информации о доп. номерах
		private class CExtraNumber
		{
			// Внутрение переменных - свойств класса
			private string m_Description;
			private string m_Number;

			
			// Конструктора 
			public CExtraNumber(string number, string description)
			{
				m_Description = description;
				m_Number = number;
			}

			/// <summary>
			/// The parameterless constructor gives empty strings, not nulls, for both fields.
			/// </summary>
			public CExtraNumber() : this("", "")
			{
			}

			// Свойства класса
			// 
			// Номер
			public string Number
			{
				// The property names Number and Description are the field names passed to the grid
				// columns in InitializeGridControl.
				get { return m_Number; }
				set { m_Number = value; }
			}

			// Наименование
			public string Description
			{
				get { return m_Description; }
				set { m_Description = value; }
			}
		}


		#region - Переменные -

		lanvariaButtonBar buttonBar;

		// Переменные для хранения информации о доп. номерах
		private ArrayList m_ExtraNumbers = new ArrayList();

		/// <summary>
		/// Nothing here assigns components, so Dispose only disposes it when it is non-null.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private lanvariaCheckBox chkAllCalls;
		private lanvariaBevel bvl1;
		private lanvariaTreeSimple treePersonel;
		private lanvariaTreeSimple treeClients;
		private lanvariaBevel bvl2;
		private lanvariaButton btnAdd;
		private lanvariaButton btnEdit;
		private lanvariaButton btnDelete;
		private lanvariaLabel lblClients;
		private lanvariaLabel lblUsers;
		private lanvariaLabel lblExtraNums;
		/// <summary>
		/// The rule being edited. RefreshData, ApplyChanges and the Save button all read it.
		/// ApplyChanges dereferences it with no null check.
		/// </summary>
		private lanvaria.Objects.CRedirectRule m_RedirectRule;
		/// <summary>
		/// Displays m_ExtraNumbers, which is bound as its DataSource.
		/// </summary>
		private lanvariaGridUI grdExtraNumbers;

		// Временные коллекции
		private ClientCollection clients = new ClientCollection();
		/// <summary>
		/// These three collections are reused across refreshes. RefreshData clears them before the
		/// ref call fills them again.
		/// </summary>
		private ClientGroupCollection groups = new ClientGroupCollection();
		private ClientContactTypeCollection ctypes = new ClientContactTypeCollection();

		// Событие, вызываемое при нажатии кнопки Отмена
		public event EventHandler CancelClick;

		// Событие, вызываемое при нажатии кнопки Сохранить
		public event EventHandler SaveRedirectRule;


		#endregion

		#region - Свойства -

		// Свойство - правило переадресации
		public lanvaria.Objects.CRedirectRule RedirectRule
		{
			// Every assignment rebuilds the whole view. Assigning null clears the trees and the
			// grid and unchecks All calls.
			set { m_RedirectRule = value; RefreshData(); }
			get { return m_RedirectRule; }
		}

		// Колонка таблицы - Наименование
		private CDataColumn gridColumnName;

		// Колонка таблицы - Номер
		private CDataColumn gridColumnNumber;

		// Цветовая группа
		private EColorGroup m_ColorGroup;

		#endregion

		#region - Конструктор -

		public RedirectionAbonents()
		{
			// The order matters: InitializeComponent creates the controls, and
			// InitializeGridControl creates the column objects that SetLanguage then gives
			// captions to.
			InitializeComponent();

			InitializeGridControl();

			// Установка текста
			SetLanguage();

			// Кнопки
			string SaveBtn = "";
			SaveBtn = Lang.Get("cli.buttons.save", "Сохранить");
			// The numbers 1 and 2 passed here are the Tags that buttonBar_OnButtonPressed switches
			// on: 1 means save, 2 means cancel.
			buttonBar.RightButtons.Add(new ButtonProperty(SaveBtn, "F2", System.Windows.Forms.Keys.F2, 1));

			string CancelBtn = "";
			CancelBtn = Lang.Get("cli.buttons.cancel", "Отменить");
			buttonBar.RightButtons.Add(new ButtonProperty(CancelBtn, "Ecs", System.Windows.Forms.Keys.Escape, 2));

			// Цветовая группа
			chkAllCalls.ColorGroup = m_ColorGroup;
			treeClients.ColorGroup = m_ColorGroup;
			treePersonel.ColorGroup = m_ColorGroup;
			grdExtraNumbers.ColorGroup = m_ColorGroup;
			// Bevel lines take their colour from ClientColors.c_MainColor, indexed by the integer
			// value of the colour group.
			bvl1.LineColor = ClientColors.c_MainColor[(int) m_ColorGroup];
			bvl2.LineColor = ClientColors.c_MainColor[(int) m_ColorGroup];

			btnAdd.UseColorGroup = true;
			btnAdd.ColorGroup = m_ColorGroup;

			btnDelete.UseColorGroup = true;
			btnDelete.ColorGroup = m_ColorGroup;

			btnEdit.UseColorGroup = true;
			btnEdit.ColorGroup = m_ColorGroup;

			// Высота грида с доп. номерами определена только тут
			this.grdExtraNumbers.Height = this.Height - grdExtraNumbers.Top - buttonBar.Height - 8;
		}

		// Инициализация грида с доп. номерами
		private void InitializeGridControl()
		{
			// Колонка - Наименование
			gridColumnName = new CDataColumn("", "Description");
			// Each column binds to a CExtraNumber property by name. The captions stay empty until
			// SetLanguage fills them.
			gridColumnName.Width = 100;

			// Колонка - Номер
			gridColumnNumber = new CDataColumn("", "Number");
			gridColumnNumber.Width = 100;

			// Колонки грида
			grdExtraNumbers.Columns = new CDataColumn[] { gridColumnName, gridColumnNumber };

			// Сортировка грида
			grdExtraNumbers.SortColumn(gridColumnName, true);
		}

		#endregion

		#region - Деструктор -

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base Dispose runs whether disposing is true or false.
			base.Dispose( disposing );
		}
		#endregion

		#region - Вспомогательный код, созданный конструктором -

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			galriTra.Controls.TreeSimpleItemInfo treeSimpleItemInfo1 = new galriTra.Controls.TreeSimpleItemInfo();
			galriTra.Controls.TreeSimpleItemInfo treeSimpleItemInfo2 = new galriTra.Controls.TreeSimpleItemInfo();
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.chkAllCalls = new galriTra.Controls.lanvariaCheckBox();
			this.bvl1 = new galriTra.Controls.lanvariaBevel();
			this.lblUsers = new galriTra.Controls.lanvariaLabel();
			this.lblClients = new galriTra.Controls.lanvariaLabel();
			this.treePersonel = new galriTra.Controls.lanvariaTreeSimple();
			this.treeClients = new galriTra.Controls.lanvariaTreeSimple();
			this.bvl2 = new galriTra.Controls.lanvariaBevel();
			this.btnAdd = new galriTra.Controls.lanvariaButton();
			this.btnEdit = new galriTra.Controls.lanvariaButton();
			this.btnDelete = new galriTra.Controls.lanvariaButton();
			this.lblExtraNums = new galriTra.Controls.lanvariaLabel();
			this.grdExtraNumbers = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 0;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// chkAllCalls
			// 
			this.chkAllCalls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkAllCalls.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
			this.chkAllCalls.BlockCheckBoxes = false;
			this.chkAllCalls.CheckByRow = true;
			this.chkAllCalls.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.chkAllCalls.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkAllCalls.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkAllCalls.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.chkAllCalls.Gray = false;
			this.chkAllCalls.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.chkAllCalls.GrayText = "";
			this.chkAllCalls.LeftMargin = 3;
			this.chkAllCalls.Location = new System.Drawing.Point(16, 16);
			this.chkAllCalls.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.chkAllCalls.Name = "chkAllCalls";
			this.chkAllCalls.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.chkAllCalls.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.chkAllCalls.RectSize = 13;
			this.chkAllCalls.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.chkAllCalls.Selected = false;
			this.chkAllCalls.ShowUpDown = false;
			this.chkAllCalls.Size = new System.Drawing.Size(608, 24);
			this.chkAllCalls.TabIndex = 1;
			this.chkAllCalls.Text = "#Все вызовы";
			this.chkAllCalls.TopMargin = 3;
			this.chkAllCalls.WordWrap = false;
			this.chkAllCalls.CheckedChanged += new System.EventHandler(this.chkAllCalls_CheckedChanged);
			// 
			// bvl1
			// 
			this.bvl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bvl1.BevelType = galriTra.Controls.EBevelType.LineTop;
			this.bvl1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl1.LineMargin = 0;
			this.bvl1.Location = new System.Drawing.Point(16, 40);
			this.bvl1.Name = "bvl1";
			this.bvl1.Size = new System.Drawing.Size(608, 8);
			this.bvl1.TabIndex = 2;
			this.bvl1.Text = "bvl1";
			// 
			// lblUsers
			// 
			this.lblUsers.AutoSize = true;
			this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblUsers.Location = new System.Drawing.Point(16, 56);
			this.lblUsers.Name = "lblUsers";
			this.lblUsers.Size = new System.Drawing.Size(76, 13);
			this.lblUsers.TabIndex = 3;
			this.lblUsers.Text = "#Сотрудники:";
			// 
			// lblClients
			// 
			this.lblClients.AutoSize = true;
			this.lblClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblClients.Location = new System.Drawing.Point(328, 56);
			this.lblClients.Name = "lblClients";
			this.lblClients.Size = new System.Drawing.Size(114, 13);
			this.lblClients.TabIndex = 4;
			this.lblClients.Text = "#Клиенты компании:";
			// 
			// treePersonel
			// 
			this.treePersonel.AllowRangeSelection = true;
			this.treePersonel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.treePersonel.AutoCheckParent = false;
			this.treePersonel.AutoCheckSelection = true;
			this.treePersonel.BackColor = System.Drawing.Color.White;
			this.treePersonel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.treePersonel.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.treePersonel.DrawCheckBoxes = true;
			this.treePersonel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.treePersonel.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.treePersonel.ItemHeight = 20;
			this.treePersonel.Location = new System.Drawing.Point(16, 72);
			this.treePersonel.MainColor = System.Drawing.Color.Empty;
			this.treePersonel.MultiSelect = false;
			this.treePersonel.Name = "treePersonel";
			this.treePersonel.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.treePersonel.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
			this.treePersonel.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
			treeSimpleItemInfo1.Gray = false;
			this.treePersonel.SelectedItem = treeSimpleItemInfo1;
			this.treePersonel.Size = new System.Drawing.Size(296, 184);
			this.treePersonel.TabIndex = 5;
			this.treePersonel.UniqueStepSize = 24;
			this.treePersonel.UseUniqueStepSize = false;
			this.treePersonel.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treePersonel_NodeChecked);
			// 
			// treeClients
			// 
			this.treeClients.AllowRangeSelection = true;
			this.treeClients.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.treeClients.AutoCheckParent = false;
			this.treeClients.AutoCheckSelection = true;
			this.treeClients.BackColor = System.Drawing.Color.White;
			this.treeClients.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.treeClients.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.treeClients.DrawCheckBoxes = true;
			this.treeClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.treeClients.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.treeClients.ItemHeight = 20;
			this.treeClients.Location = new System.Drawing.Point(328, 72);
			this.treeClients.MainColor = System.Drawing.Color.Empty;
			this.treeClients.MultiSelect = false;
			this.treeClients.Name = "treeClients";
			this.treeClients.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.treeClients.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
			this.treeClients.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
			treeSimpleItemInfo2.Gray = false;
			this.treeClients.SelectedItem = treeSimpleItemInfo2;
			this.treeClients.Size = new System.Drawing.Size(296, 184);
			this.treeClients.TabIndex = 6;
			this.treeClients.UniqueStepSize = 24;
			this.treeClients.UseUniqueStepSize = false;
			this.treeClients.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treeClients_NodeChecked);
			// 
			// bvl2
			// 
			this.bvl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bvl2.BevelType = galriTra.Controls.EBevelType.LineTop;
			this.bvl2.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.bvl2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl2.LineMargin = 0;
			this.bvl2.Location = new System.Drawing.Point(16, 264);
			this.bvl2.Name = "bvl2";
			this.bvl2.Size = new System.Drawing.Size(608, 8);
			this.bvl2.TabIndex = 7;
			this.bvl2.Text = "bvl2";
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAdd.Image = null;
			this.btnAdd.Location = new System.Drawing.Point(514, 296);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ShowFocusRect = true;
			this.btnAdd.Size = new System.Drawing.Size(110, 24);
			this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAdd.TabIndex = 9;
			this.btnAdd.Text = "#Добавить";
			this.btnAdd.UseColorGroup = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnEdit.BackColor3 = System.Drawing.Color.White;
			this.btnEdit.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnEdit.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnEdit.Image = null;
			this.btnEdit.Location = new System.Drawing.Point(514, 328);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.ShowFocusRect = true;
			this.btnEdit.Size = new System.Drawing.Size(110, 24);
			this.btnEdit.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnEdit.TabIndex = 10;
			this.btnEdit.Text = "#Изменить";
			this.btnEdit.UseColorGroup = false;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnDelete.BackColor3 = System.Drawing.Color.White;
			this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDelete.Image = null;
			this.btnDelete.Location = new System.Drawing.Point(514, 360);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.ShowFocusRect = true;
			this.btnDelete.Size = new System.Drawing.Size(110, 24);
			this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDelete.TabIndex = 11;
			this.btnDelete.Text = "#Удалить";
			this.btnDelete.UseColorGroup = false;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// lblExtraNums
			// 
			this.lblExtraNums.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblExtraNums.AutoSize = true;
			this.lblExtraNums.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblExtraNums.Location = new System.Drawing.Point(16, 280);
			this.lblExtraNums.Name = "lblExtraNums";
			this.lblExtraNums.Size = new System.Drawing.Size(146, 13);
			this.lblExtraNums.TabIndex = 12;
			this.lblExtraNums.Text = "#Дополнительные номера:";
			// 
			// grdExtraNumbers
			// 
			this.grdExtraNumbers.AllowColumnResize = true;
			this.grdExtraNumbers.AllowSort = true;
			this.grdExtraNumbers.AllowToolTip = false;
			this.grdExtraNumbers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdExtraNumbers.BackColor = System.Drawing.Color.White;
			this.grdExtraNumbers.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdExtraNumbers.BorderWidth = 1;
			this.grdExtraNumbers.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.grdExtraNumbers.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdExtraNumbers.DataSource = null;
			this.grdExtraNumbers.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdExtraNumbers.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdExtraNumbers.DrawLines = false;
			this.grdExtraNumbers.FocusedColumn = null;
			this.grdExtraNumbers.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdExtraNumbers.HeaderHeight = 22;
			this.grdExtraNumbers.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.grdExtraNumbers.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdExtraNumbers.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdExtraNumbers.LoadColumnWidthFromRegistry = true;
			this.grdExtraNumbers.Location = new System.Drawing.Point(16, 296);
			this.grdExtraNumbers.MultiSelect = false;
			this.grdExtraNumbers.Name = "grdExtraNumbers";
			this.grdExtraNumbers.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.grdExtraNumbers.Size = new System.Drawing.Size(480, 117);
			this.grdExtraNumbers.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdExtraNumbers.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdExtraNumbers.TabIndex = 13;
			this.grdExtraNumbers.Text = "oGrid1";
			this.grdExtraNumbers.TopPixel = 0;
			this.grdExtraNumbers.TopRowIndex = 0;
			// 
			// RedirectionAbonents
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.bvl2);
			this.Controls.Add(this.treeClients);
			this.Controls.Add(this.treePersonel);
			this.Controls.Add(this.bvl1);
			this.Controls.Add(this.chkAllCalls);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.grdExtraNumbers);
			this.Controls.Add(this.lblExtraNums);
			this.Controls.Add(this.lblUsers);
			this.Controls.Add(this.lblClients);
			this.Name = "RedirectionAbonents";
			this.Size = new System.Drawing.Size(640, 480);
			this.Resize += new System.EventHandler(this.RedirectionAbonents_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region - Методы -

		// Установка текста
		private void SetLanguage()
		{
			// Lang.Get returns a localized string for the key, with the second argument as
			// fallback. This replaces the placeholder texts that start with "#" set in
			// InitializeComponent.
			this.chkAllCalls.Text = Lang.Get("cli.modules.office.redirect.allcalls", "Все вызовы");
			this.lblUsers.Text = Lang.Get("cli.modules.office.redirect.labels.users", "Сотрудники:");
			this.lblClients.Text = Lang.Get("cli.modules.office.redirect.labels.clients", "Клиенты компании:");
			
			// Колонки грида
			gridColumnName.Caption = Lang.Get("cli.modules.office.redirect.table.name", "Наименование");
			// The column objects already exist at this point because InitializeGridControl ran
			// first.
			gridColumnNumber.Caption = Lang.Get("cli.modules.office.redirect.table.phone", "Телефон");
	
			this.btnAdd.Text = Lang.Get("cli.modules.office.redirect.buttons.add", "Добавить");
			this.btnEdit.Text = Lang.Get("cli.modules.office.redirect.buttons.edit", "Изменить");
			this.btnDelete.Text = Lang.Get("cli.modules.office.redirect.buttons.delete", "Удалить");
			this.lblExtraNums.Text = Lang.Get("cli.modules.office.redirect.labels.extranums", "Дополнительные номера:");
		}


		// Обработка нажатий на ButtonBar
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwards the key so the button bar can match F2 and Escape to its buttons.
			this.buttonBar.KeyDownFromMainForm(e);
		}

		// Обновить данные
		private void RefreshData()
		{
			// A null rule gives an empty editor. Otherwise an empty Sources list checks All calls,
			// and the change fires chkAllCalls_CheckedChanged, which disables the trees and grid.
			if (m_RedirectRule == null)
			{
				chkAllCalls.Checked = false;

				m_ExtraNumbers.Clear();	// Очистка всех введенных номеров
				grdExtraNumbers.DataSource = null;

				// Очистка дерева клиентов
				treeClients.Items.Clear();
				treeClients.Redraw();

				// Очистка дерева сотрудников
				treePersonel.Items.Clear();
				treePersonel.Redraw();
				
				return;
			}
			else
			{
				// Устанавливаем признак того, будет ли галочка Все вызовы
				this.chkAllCalls.Checked = (m_RedirectRule.Sources.Count == 0);
			}

			// Данные для дерева "Сотрудники"
			clients.Clear();
			groups.Clear();
			ctypes.Clear();

			// Очистка всех введенных номеров
			m_ExtraNumbers.Clear();
			grdExtraNumbers.DataSource = null;

			// Очистка дерева клиентов
			treeClients.Items.Clear();
			treeClients.Redraw();

			// Очистка дерева сотрудников
			treePersonel.Items.Clear();
			treePersonel.Redraw();

			// Maps a Guid Id to its tree node across both trees. When the same Id is stored again,
			// the later node replaces the earlier one, so the Sources loop checks only the last
			// node stored for that Id. For example, a client in two groups is placed under both,
			// but only the second node can be checked.
			Hashtable checkedItems = new Hashtable();

			// Получить все клиентские группы
			ClientStatic.CP.OfficeClients_Clients_GetAllForUser(ref clients, ref groups, ref ctypes);

			groups.Sort();
			clients.Sort();

			//
			// Клиентские группы
			//

			TreeSimpleItemInfo LastName = new TreeSimpleItemInfo();
			LastName.Text = Lang.Get("cli.modules.office.redirect.allclients", "Все клиенты");
			LastName.Parent = null;
			LastName.ParentTree = treeClients;
			LastName.Visible = true;
			LastName.Opened = true;
			LastName.Selected = false;
			LastName.ForeColor = Color.Black;
			// The Tag layout is {level, Id}: 0 is the root, 1 a group, 2 a leaf. ApplyChanges maps
			// 1 and 2 to abonent types and skips 0, so the root itself is never saved.
			LastName.Tag = new object[] {0, Guid.Empty};	// Все клиенты

			treeClients.Items.Add(LastName);

			foreach( CClientGroupInfo Group in groups)
			{
				TreeSimpleItemInfo Item = new TreeSimpleItemInfo();
				Item.Text = Group.Name;
				Item.Parent = LastName;
				Item.ParentTree = treeClients;
				Item.Visible = true;
				Item.Opened = true;
				Item.Selected = false;
				Item.ForeColor = Color.Black;
				Item.Tag = new object[] {1, Group.Id};

				// A group with an empty OwnerUserId is drawn in blue, and so are its member
				// clients below.
				if (Group.OwnerUserId.Equals( Guid.Empty ) == true)
					Item.ForeColor = Color.FromArgb(66,101,135);

				LastName.Children.Add(Item);
				checkedItems [Group.Id] = Item;

				// Clients are nested under every group they belong to, so one client can appear
				// several times in the tree.
				foreach(CClientInfo Client in Group.Clients)
				{
					TreeSimpleItemInfo Item2 = new TreeSimpleItemInfo();
					Item2.Text = Client.Name;
					Item2.Parent = Item;
					Item2.ParentTree = treeClients;
					Item2.Visible = true;
					Item2.Opened = true;
					Item2.Selected = false;
					Item2.ForeColor = Color.Black;
					Item2.Tag = new object[] {2, Client.Id};

					if (Group.OwnerUserId.Equals( Guid.Empty ) == true)
						Item2.ForeColor = Color.FromArgb(66,101,135);

					Item.Children.Add(Item2);
					checkedItems [Client.Id] = Item2;
				}
			}

			foreach(CClientInfo Client in clients)
			{
				// Clients with no group hang directly under the "All clients" root.
				if (Client.Groups.Count == 0)
				{
					TreeSimpleItemInfo Item2 = new TreeSimpleItemInfo();
					Item2.Text = Client.Name;
					Item2.Parent = LastName;
					Item2.ParentTree = treeClients;
					Item2.Visible = true;
					Item2.Opened = true;
					Item2.Selected = false;
					Item2.ForeColor = Color.Black;
					Item2.Tag = new object[] {2, Client.Id};

					if (Client.OwnerUserId.Equals( Guid.Empty ) == true)
						Item2.ForeColor = Color.FromArgb(66,101,135);

					LastName.Children.Add(Item2);
					checkedItems [Client.Id] = Item2;
				}
			}


			//
			// Пользователи
			//

			ArrayList Users			= null;
			ArrayList Groupss	= null;

			// Users and Groupss are filled through ref. If either is still null, the personnel
			// tree contains only its root.
			ClientStatic.CP.Info_GetAllUsersAndGroupsSimple(ref Users, ref Groupss);

			{
				TreeSimpleItemInfo LastName2 = new TreeSimpleItemInfo();
				LastName2.Text = Lang.Get("cli.modules.office.redirect.allusers", "Все сотрудники");
				LastName2.Parent = null;
				LastName2.ParentTree = treePersonel;
				LastName2.Visible = true;
				LastName2.Opened = true;
				LastName2.Selected = false;
				LastName2.ForeColor = Color.Black;
				LastName2.Tag = new object[] {0, Guid.Empty};	// Все пользователи

				treePersonel.Items.Add(LastName2);

				if ( (Users != null) &&
					(Groupss != null) )
				{
					Groupss.Sort();
					Users.Sort();
					
					for (int i = 0; i < Groupss.Count; i++)
					{
						// The as-cast gives null for an element that is not a CGroupSimple, and
						// the next line would then throw.
						CGroupSimple Group = Groupss[i] as CGroupSimple;

						TreeSimpleItemInfo Item = new TreeSimpleItemInfo();
						Item.Text = Group.Name;
						Item.Parent = LastName2;
						Item.ParentTree = treePersonel;
						Item.Visible = true;
						Item.Opened = true;
						Item.Selected = false;
						Item.ForeColor = Color.Black;
						Item.Tag = new object[] {1, Group.Id};

						LastName2.Children.Add(Item);
						checkedItems [Group.Id] = Item;

						if (Group.Users != null)
						{
							Group.Users.Sort();

							for (int j = 0; j < Group.Users.Count; j++)
							{
								CUserSimple User = Group.Users[j] as CUserSimple;

								TreeSimpleItemInfo Item2 = new TreeSimpleItemInfo();
								Item2.Text = User.Name;
								Item2.Parent = Item;
								Item2.ParentTree = treePersonel;
								Item2.Visible = true;
								Item2.Opened = true;
								Item2.Selected = false;
								Item2.ForeColor = Color.Black;
								Item2.Tag = new object[] {2, User.Id};

								Item.Children.Add(Item2);
								checkedItems [User.Id] = Item2;
							}
						}
					}

					for (int i = 0; i < Users.Count; i++)
					{
						CUserSimple User = Users[i] as CUserSimple;

						// A user is placed under the root only if it has no group and is not
						// already in checkedItems.
						if ( (User.HasGroup == false) &&
							(checkedItems.Contains(User.Id) == false) )
						{
							TreeSimpleItemInfo Item2 = new TreeSimpleItemInfo();
							Item2.Text = User.Name;
							Item2.Parent = LastName2;
							Item2.ParentTree = treePersonel;
							Item2.Visible = true;
							Item2.Opened = true;
							Item2.Selected = false;
							Item2.ForeColor = Color.Black;
							Item2.Tag = new object[] {2, User.Id};

							LastName2.Children.Add(Item2);
							checkedItems [User.Id] = Item2;
						}
					}
				}

				// Выбираем все установленные в прав. переадрес. таргеты
				foreach(CRedirectAbonent Abonent in m_RedirectRule.Sources)
				{
					// Extra numbers go into the grid list. Other abonent types are looked up by
					// Id, and an Id with no node in either tree is skipped.
					switch(Abonent.Type)
					{
						case ERedirectAbonentType.ExtNumber:
							m_ExtraNumbers.Add ( new CExtraNumber(Abonent.Number, Abonent.Description) );
							break;

						case ERedirectAbonentType.User:
						case ERedirectAbonentType.UserDepartment:
						case ERedirectAbonentType.Client:
						case ERedirectAbonentType.ClientGroup:
							

							TreeSimpleItemInfo Item = checkedItems [Abonent.Id] as TreeSimpleItemInfo;

							if (Item != null)
								Item.Checked = true;

							break;	
					}
				}

				// The grid is bound only after the Sources loop has filled the list.
				grdExtraNumbers.DataSource = m_ExtraNumbers;
				

				treeClients.Redraw();
				treePersonel.Redraw();
			}

		}
		#endregion

		#region - События -

		// Обработка нажатия кнопки на панели кнопок
		private void buttonBar_OnButtonPressed(object Tag)
		{
			// Save is raised only when a rule is loaded and a handler is subscribed. Both events
			// are raised with null sender and args.
			switch((int) Tag)
			{
				case 1:
					if( (m_RedirectRule != null) &&
						(SaveRedirectRule != null) )
							SaveRedirectRule(null, null);
					break;
				
				case 2:
					if(CancelClick != null)
						CancelClick(null, null);
					break;

				default:
					break;
			}
		}

		// Добавление нового доп. номера
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			ExtraNumberForm ExtraNumForm = new ExtraNumberForm();
			
			// Установка текста Label'а
			string EnterExtraNumberInfoLabelCaption = "Введите информацию о дополнительном номере";
			EnterExtraNumberInfoLabelCaption = Lang.Get("cli.modules.office.redirect.labels.enterextranuminfo", EnterExtraNumberInfoLabelCaption);
			ExtraNumForm.ExtraNumberLabelCaption = EnterExtraNumberInfoLabelCaption;

			// A number is added only when the dialog returns OK with a non-empty number. The name
			// may be empty.
			if(ExtraNumForm.ShowDialog() == DialogResult.OK)
			{
				if(ExtraNumForm.ExtraNumberNumber != "")
				{
					// Добавление новой записи
					m_ExtraNumbers.Add(new CExtraNumber(ExtraNumForm.ExtraNumberNumber, ExtraNumForm.ExtraNumberName));
					grdExtraNumbers.DataSource = m_ExtraNumbers;
					// Focuses the new item, which sits at the last list index. GetRowHandle
					// translates that index into the grid's sorted row handle.
					grdExtraNumbers.FocusedRowHandle = grdExtraNumbers.GetRowHandle(m_ExtraNumbers.Count - 1);
				}
			}
			
			ExtraNumForm = null;
		}
      
		// Редактирование доп. номера
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			// Проверка на содержимое грида
			if(grdExtraNumbers.FocusedRowHandle < 0)
				return;

			ExtraNumberForm ExtraNumForm = new ExtraNumberForm();

			// Установка текста Label'а
			string ExtraNumberInfoLabelCaption = "Информация о дополнительном номере";
			ExtraNumberInfoLabelCaption = Lang.Get("cli.modules.office.redirect.labels.extranuminfo", ExtraNumberInfoLabelCaption);
			ExtraNumForm.ExtraNumberLabelCaption = ExtraNumberInfoLabelCaption;

			// Fills the dialog with the focused row's current values, read through the grid
			// columns.
			ExtraNumForm.ExtraNumberNumber = (string) grdExtraNumbers.GetRowCellValue(grdExtraNumbers.FocusedRowHandle, gridColumnNumber);
			ExtraNumForm.ExtraNumberName = (string) grdExtraNumbers.GetRowCellValue(grdExtraNumbers.FocusedRowHandle, gridColumnName);

			if(ExtraNumForm.ShowDialog() == DialogResult.OK)
			{
				// The grid is sorted by name, so the focused row handle is converted to a list
				// index with GetDataSourceRowIndex before m_ExtraNumbers is indexed. An empty
				// number on OK leaves the entry unchanged.
				if(ExtraNumForm.ExtraNumberNumber != "")
				{
					// Изменение записи
					CExtraNumber ExtraNum = m_ExtraNumbers[grdExtraNumbers.GetDataSourceRowIndex(grdExtraNumbers.FocusedRowHandle)] as CExtraNumber;
					ExtraNum.Description = ExtraNumForm.ExtraNumberName;
					ExtraNum.Number = ExtraNumForm.ExtraNumberNumber;

					// The object is edited in place, so redrawing that row is enough.
					grdExtraNumbers.RefreshRow(grdExtraNumbers.FocusedRowHandle);
				}
			}
			
			ExtraNumForm = null;
		}

		// Удаление доп. номера
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			// Проверка на содержимое грида
			if(grdExtraNumbers.FocusedRowHandle < 0)
				return;

			// The same handle-to-index translation as in Edit is used to remove the focused entry
			// from the list.
			m_ExtraNumbers.RemoveAt(grdExtraNumbers.GetDataSourceRowIndex(grdExtraNumbers.FocusedRowHandle));

			// Keeps the focus on the same row position, clamped to the new last row. For example,
			// with 3 items and row 2 deleted, 2 items remain and the focus moves to 1. Deleting
			// the only item gives -1.
			int currentRowIndex = grdExtraNumbers.FocusedRowHandle;
			if (currentRowIndex > m_ExtraNumbers.Count -1)
			{
				currentRowIndex = m_ExtraNumbers.Count -1;
			}

			// The grid is rebound so it picks up the shorter list.
			grdExtraNumbers.DataSource = m_ExtraNumbers;
			grdExtraNumbers.FocusedRowHandle = currentRowIndex;
		}

		// Обработка клика по флагу Все вызовы
		private void chkAllCalls_CheckedChanged(object sender, System.EventArgs e)
		{
			// When All calls is checked, every specific-source control is disabled.
			SetEnabled(!chkAllCalls.Checked);
		}
		#endregion

		#region - Функции -

		// Установка параметров
		private void SetEnabled(bool enabled)
		{
			treeClients.Enabled = enabled;
			treePersonel.Enabled = enabled;
			grdExtraNumbers.Enabled = enabled;
			btnAdd.Enabled = enabled;
			btnEdit.Enabled = enabled;
			btnDelete.Enabled = enabled;
			grdExtraNumbers.Enabled = enabled;

			// The colour group is reapplied only when enabling, which restores the grid's colours
			// after it was disabled.
			if(enabled == true)
			{
				grdExtraNumbers.ColorGroup = m_ColorGroup;
			}
		}

		// Изменение размера формы
		private void RedirectionAbonents_Resize(object sender, System.EventArgs e)
		{
			this.SuspendLayout();

			try
			{
				// The width is split between the two trees after leaving 48 pixels: a 16 left
				// margin, a 16 gap and a 16 right margin. At 640 wide each tree gets (640 - 48) /
				// 2 = 296, the designer width.
				int Width = (this.Width - 48) / 2;

				this.treePersonel.Width = Width;

				// The clients tree follows the personnel tree 16 pixels to its right, and its
				// label is aligned with it.
				this.treeClients.SetBounds( treePersonel.Right + 16, treeClients.Top, Width, treeClients.Height );

				this.lblClients.Left = treeClients.Left;
			}
			finally
			{
				this.ResumeLayout();
			}
		}


		public void ApplyChanges()
		{
			// Requires RedirectRule to be set. Sources is cleared first, so if All calls stays
			// checked, Sources remains empty, which RefreshData reads back as all calls.
			m_RedirectRule.Sources.Clear();

			if (this.chkAllCalls.Checked == false)
			{
				// Extra numbers are written first as ExtNumber abonents carrying their number and
				// description, with no Id.
				if (m_ExtraNumbers.Count > 0)	// Добавляем доп. телефоны
				{
					foreach(CExtraNumber ExtraNum in m_ExtraNumbers)
					{
						CRedirectAbonent Info = new CRedirectAbonent();
						Info.Description	= ExtraNum.Description;
						Info.Number		= ExtraNum.Number;
						Info.Type			= ERedirectAbonentType.ExtNumber;

						m_RedirectRule.Sources.Add( Info );
					}
				}

				foreach(TreeSimpleItemInfo Item in treeClients.Items)
				{
					if (Item.Checked == true)
					{
						object [] TagInfo = Item.Tag as object [];

						if (TagInfo != null)
						{
							// The Tag level decides the type: 1 becomes ClientGroup and 2 becomes
							// Client. Items without an object[] Tag are skipped.
							int	 Type = (int) TagInfo[0];
				
							CRedirectAbonent Abonent = new CRedirectAbonent();
							Abonent.Id = (Guid) TagInfo[1];

							switch (Type)
							{
								case 1:
									Abonent.Type = ERedirectAbonentType.ClientGroup;
									break;

								case 2:
									Abonent.Type = ERedirectAbonentType.Client;
									break;

								default:
									// Inside the switch, continue moves on to the next tree item,
									// so a checked root (level 0) adds nothing.
									continue;
							}

							m_RedirectRule.Sources.Add( Abonent );
						}
					}
				}

				foreach(TreeSimpleItemInfo Item in treePersonel.Items)
				{
					if (Item.Checked == true)
					{
						object [] TagInfo = Item.Tag as object [];

						if (TagInfo != null)
						{
							// Same Tag decoding as for the clients tree, except that 1 becomes
							// UserDepartment and 2 becomes User.
							int	 Type = (int) TagInfo[0];
				
							CRedirectAbonent Abonent = new CRedirectAbonent();
							Abonent.Id = (Guid) TagInfo[1];

							switch (Type)
							{
								case 1:
									Abonent.Type = ERedirectAbonentType.UserDepartment;
									break;

								case 2:
									Abonent.Type = ERedirectAbonentType.User;
									break;

								default:
									continue;
							}

							m_RedirectRule.Sources.Add( Abonent );
						}
					}
				}
			}
		}


		//
		// Дерево со всеми доступными объектами
		//

		// Клик на чекбоксе
		private void SetItemChecked(TreeSimpleItemInfo item, bool Value)
		{
			// Sets the value on the item and, through recursion, on every descendant, so checking
			// a group checks all its members.
			item.Checked = Value;

			foreach(TreeSimpleItemInfo _item in item.Children)
			{
				SetItemChecked(_item, Value);
			}
		}
		
		// Выделение/снятие выделения элементов в пользовательском дереве
		private void treePersonel_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			// Cascades the check to the children, then redraws so the nested checkboxes show the
			// new state.
			SetItemChecked(item, Value);

			treePersonel.Redraw();
		}

		
		// Выделение/снятие выделения элементов в дереве клиентов
		private void treeClients_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			// Same cascade as the personnel tree, applied to the clients tree.
			SetItemChecked(item, Value);

			treeClients.Redraw();
		}

		#endregion	

	}
}
