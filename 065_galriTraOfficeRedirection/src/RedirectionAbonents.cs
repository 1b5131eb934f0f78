/*
 * Edits the set of call sources a CRedirectRule applies to: employees and employee groups, company
 * clients and client groups, and free-form extra phone numbers. Assigning RedirectRule calls
 * RefreshData. RefreshData reloads clients and users from ClientStatic.CP into two check-box
 * trees, checks the nodes whose ids appear in the rule's Sources, and copies number entries into
 * m_ExtraNumbers for the grid. The user edits checks and numbers locally, and nothing reaches the
 * rule until ApplyChanges rebuilds Sources from the trees and the list. The F2 and Escape buttons
 * only raise SaveRedirectRule and CancelClick for the host form to handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.BaseLib;

namespace galriTra.Office.Redirection
{
	/// <summary>
	/// Implements IClientKeyDown so a host form can pass its key presses on through
	/// KeyDownFromMainForm.
	/// </summary>
	public class RedirectionAbonents : System.Windows.Forms.UserControl, IClientKeyDown
	{
		private galriTra.Controls.lanvariaButtonBar buttonBar;
		private galriTra.Controls.lanvariaCheckBox chkAllCalls;
		private galriTra.Controls.lanvariaBevel bvl1;
		private galriTra.Controls.lanvariaTreeSimple treePersonel;
		private galriTra.Controls.lanvariaTreeSimple treeClients;
		private galriTra.Controls.lanvariaBevel bvl2;
		private galriTra.Controls.lanvariaButton btnAdd;
		private galriTra.Controls.lanvariaButton btnEdit;
		private galriTra.Controls.lanvariaButton btnDelete;
		private galriTra.Controls.lanvariaLabel lblClients;
		private galriTra.Controls.lanvariaLabel lblUsers;
		private galriTra.Controls.lanvariaLabel lblExtraNums;
		private galriTra.Controls.lanvariaGridUI grdExtraNumbers;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnName;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnNumber;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RedirectionAbonents()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run before SetLanguage, which sets captions on gridColumnName and
			// gridColumnNumber; those fields stay null until InitializeGridControl creates them.
			InitializeGridControl();

			SetLanguage();
			string caption = "";
			caption = Lang.Get("cli.buttons.save", "Сохранить");
			// The last argument is the tag passed back to buttonBar_OnButtonPressed: 1 for save, 2
			// for cancel. Changing a tag here requires changing the switch there.
			buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "F2", System.Windows.Forms.Keys.F2, 1));
			caption = Lang.Get("cli.buttons.cancel", "Отменить");
			buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "Ecs", System.Windows.Forms.Keys.Escape, 2));

			// m_ColorGroup already holds its value here because field initializers run before the
			// constructor body.
			chkAllCalls.ColorGroup = m_ColorGroup;
			treeClients.ColorGroup = m_ColorGroup;
			treePersonel.ColorGroup = m_ColorGroup;
			grdExtraNumbers.ColorGroup = m_ColorGroup;
			bvl1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			bvl2.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			btnAdd.UseColorGroup = true; btnAdd.ColorGroup = m_ColorGroup;
			btnDelete.UseColorGroup = true; btnDelete.ColorGroup = m_ColorGroup;
			btnEdit.UseColorGroup = true; btnEdit.ColorGroup = m_ColorGroup;

			// Fits the grid between its own top and the button bar with a 13 pixel gap; at the
			// designer size 480 - 296 - 59 - 10 - 3 gives 112, the designer height of the grid.
			grdExtraNumbers.Height = this.Height - grdExtraNumbers.Top - this.buttonBar.Height - 10 - 3;
		}

		/// <summary>
		/// инициализируем колонки таблицы, в которой отображаем список доп. номеров
		/// </summary>
		private void InitializeGridControl()
		{
			// The second argument names the bound field; "Description" and "Number" match the
			// properties of CExtraNumber, the row type held in m_ExtraNumbers.
			gridColumnName = new galriTra.Controls.OGrid2.CDataColumn("", "Description");
			gridColumnName.Width = 100;
			gridColumnNumber = new galriTra.Controls.OGrid2.CDataColumn("", "Number");
			gridColumnNumber.Width = 100;

			grdExtraNumbers.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {this.gridColumnName, this.gridColumnNumber};
			// Because the grid is sorted by name, row handles need not equal list positions, which
			// is why the edit and delete handlers go through GetDataSourceRowIndex and the add
			// handler through GetRowHandle.
			grdExtraNumbers.SortColumn(gridColumnName, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 0;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// chkAllCalls
			// 
			this.chkAllCalls.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.chkAllCalls.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkAllCalls.BlockCheckBoxes = false;
			this.chkAllCalls.CheckByRow = true;
			this.chkAllCalls.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkAllCalls.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkAllCalls.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.chkAllCalls.Gray = false;
			this.chkAllCalls.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.chkAllCalls.GrayText = "";
			this.chkAllCalls.LeftMargin = 3;
			this.chkAllCalls.Location = new System.Drawing.Point(16, 16);
			this.chkAllCalls.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.chkAllCalls.Name = "chkAllCalls";
			this.chkAllCalls.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.chkAllCalls.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.chkAllCalls.RectSize = 13;
			this.chkAllCalls.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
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
			this.bvl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.bvl1.BevelType = galriTra.Controls.EBevelType.Vertical;
			this.bvl1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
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
			this.lblUsers.Size = new System.Drawing.Size(76, 16);
			this.lblUsers.TabIndex = 3;
			this.lblUsers.Text = "#Сотрудники:";
			// 
			// lblClients
			// 
			this.lblClients.AutoSize = true;
			this.lblClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblClients.Location = new System.Drawing.Point(328, 56);
			this.lblClients.Name = "lblClients";
			this.lblClients.Size = new System.Drawing.Size(115, 16);
			this.lblClients.TabIndex = 4;
			this.lblClients.Text = "#Клиенты компании:";
			// 
			// treePersonel
			// 
			this.treePersonel.AllowRangeSelection = true;
			this.treePersonel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.treePersonel.AutoCheckParent = false;
			this.treePersonel.AutoCheckSelection = true;
			this.treePersonel.BackColor = System.Drawing.Color.White;
			this.treePersonel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treePersonel.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.treePersonel.DrawCheckBoxes = true;
			this.treePersonel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.treePersonel.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.treePersonel.ItemHeight = 20;
			this.treePersonel.Location = new System.Drawing.Point(16, 72);
			this.treePersonel.MainColor = System.Drawing.Color.Empty;
			this.treePersonel.MultiSelect = false;
			this.treePersonel.Name = "treePersonel";
			this.treePersonel.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treePersonel.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.treePersonel.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
			this.treePersonel.Size = new System.Drawing.Size(296, 184);
			this.treePersonel.TabIndex = 5;
			this.treePersonel.UniqueStepSize = 24;
			this.treePersonel.UseUniqueStepSize = false;
			this.treePersonel.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treePersonel_NodeChecked);
			// 
			// treeClients
			// 
			this.treeClients.AllowRangeSelection = true;
			this.treeClients.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.treeClients.AutoCheckParent = false;
			this.treeClients.AutoCheckSelection = true;
			this.treeClients.BackColor = System.Drawing.Color.White;
			this.treeClients.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treeClients.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.treeClients.DrawCheckBoxes = true;
			this.treeClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.treeClients.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.treeClients.ItemHeight = 20;
			this.treeClients.Location = new System.Drawing.Point(328, 72);
			this.treeClients.MainColor = System.Drawing.Color.Empty;
			this.treeClients.MultiSelect = false;
			this.treeClients.Name = "treeClients";
			this.treeClients.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treeClients.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.treeClients.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
			this.treeClients.Size = new System.Drawing.Size(296, 184);
			this.treeClients.TabIndex = 6;
			this.treeClients.UniqueStepSize = 24;
			this.treeClients.UseUniqueStepSize = false;
			this.treeClients.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treeClients_NodeChecked);
			// 
			// bvl2
			// 
			this.bvl2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.bvl2.BevelType = galriTra.Controls.EBevelType.Vertical;
			this.bvl2.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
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
			this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.btnEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnEdit.BackColor3 = System.Drawing.Color.White;
			this.btnEdit.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.btnDelete.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDelete.BackColor3 = System.Drawing.Color.White;
			this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.lblExtraNums.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.lblExtraNums.AutoSize = true;
			this.lblExtraNums.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblExtraNums.Location = new System.Drawing.Point(16, 280);
			this.lblExtraNums.Name = "lblExtraNums";
			this.lblExtraNums.Size = new System.Drawing.Size(148, 16);
			this.lblExtraNums.TabIndex = 12;
			this.lblExtraNums.Text = "#Дополнительные номера:";
			// 
			// grdExtraNumbers
			// 
			this.grdExtraNumbers.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.grdExtraNumbers.BackColor = System.Drawing.Color.White;
			this.grdExtraNumbers.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdExtraNumbers.BorderWidth = 1;
			this.grdExtraNumbers.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.grdExtraNumbers.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdExtraNumbers.DataSource = null;
			this.grdExtraNumbers.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdExtraNumbers.HeaderHeight = 22;
			this.grdExtraNumbers.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdExtraNumbers.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdExtraNumbers.LoadColumnWidthFromRegistry = true;
			this.grdExtraNumbers.Location = new System.Drawing.Point(16, 296);
			this.grdExtraNumbers.MultiSelect = false;
			this.grdExtraNumbers.Name = "grdExtraNumbers";
			this.grdExtraNumbers.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdExtraNumbers.Size = new System.Drawing.Size(480, 112);
			this.grdExtraNumbers.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdExtraNumbers.TabIndex = 13;
			this.grdExtraNumbers.Text = "oGrid1";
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
			this.Controls.Add(this.lblUsers);
			this.Controls.Add(this.lblClients);
			this.Controls.Add(this.lblExtraNums);
			this.Controls.Add(this.grdExtraNumbers);
			this.Name = "RedirectionAbonents";
			this.Size = new System.Drawing.Size(640, 480);
			this.Resize += new System.EventHandler(this.RedirectionAbonents_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;

		/// <summary>
		/// Replaces the '#'-prefixed texts set by the designer with strings looked up through
		/// Lang.Get; it is called once, from the constructor.
		/// </summary>
		private void SetLanguage()
		{
			chkAllCalls.Text = Lang.Get("cli.modules.office.redirect.allcalls", "Все вызовы");
			lblUsers.Text = Lang.Get("cli.modules.office.redirect.labels.users", "Сотрудники:");
			lblClients.Text = Lang.Get("cli.modules.office.redirect.labels.clients", "Клиенты компании:");
			gridColumnName.Caption = Lang.Get("cli.modules.office.redirect.table.name", "Наименование");
			gridColumnNumber.Caption = Lang.Get("cli.modules.office.redirect.table.phone", "Телефон");
			btnAdd.Text = Lang.Get("cli.modules.office.redirect.buttons.add", "Добавить");
			btnEdit.Text = Lang.Get("cli.modules.office.redirect.buttons.edit", "Изменить");
			btnDelete.Text = Lang.Get("cli.modules.office.redirect.buttons.delete", "Удалить");
			lblExtraNums.Text = Lang.Get("cli.modules.office.redirect.labels.extranums", "Дополнительные номера:");
		}


		#region IClientKeyDown Members

		/// <summary>
		/// Обработка нажатия клавиш сохранения и отмены
		/// </summary>
		/// <param name="e"></param>
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			// Delegates to the button bar, which holds the F2 and Escape buttons registered in the
			// constructor; their presses arrive in buttonBar_OnButtonPressed.
			this.buttonBar.KeyDownFromMainForm(e);
		}

		#endregion

		#region правило перенаправления

		/// <summary>
		/// The rule being edited; the control keeps the caller's instance, and ApplyChanges
		/// rewrites its Sources in place.
		/// </summary>
		private CRedirectRule m_RedirectRule = null;
		/// <summary>
		/// работаем с правилом перенаправления
		/// </summary>
		public CRedirectRule RedirectRule
		{
			get
			{
				return m_RedirectRule;
			}
			set
			{
				// Setting the rule, including setting it to null, rebuilds both trees and the
				// number grid at once.
				m_RedirectRule = value;
				RefreshData();
			}
		}

		/// <summary>
		/// дополнительный номер
		/// </summary>
		private class CExtraNumber
		{
			private string m_Description;
			private string m_Number;

			/// <summary>
			/// создаем дополнительный номер
			/// </summary>
			/// <param name="number">номер телефона</param>
			/// <param name="description">описание</param>
			public CExtraNumber(string number, string description)
			{
				m_Description = description;
				m_Number = number;
			}

			/// <summary>
			/// порожденный конструктор
			/// </summary>
			public CExtraNumber() : this("", "")
			{
			}

			/// <summary>
			/// номер телефона
			/// </summary>
			public string Number
			{
				get { return m_Number; }
				set { m_Number = value; }
			}

			/// <summary>
			/// описание
			/// </summary>
			public string Description
			{
				get { return m_Description; }
				set { m_Description = value; }
			}
		}

		/// <summary>
		/// список дополнительных номеров
		/// </summary>
		private System.Collections.ArrayList m_ExtraNumbers = new System.Collections.ArrayList();

		/// <summary>
		/// Buffers filled by reference in RefreshData; they are cleared before each reload so
		/// entries from a previous rule do not carry over.
		/// </summary>
		private ClientCollection clients = new ClientCollection();
		private ClientGroupCollection groups = new ClientGroupCollection();
		private ClientContactTypeCollection ctypes = new ClientContactTypeCollection();

		/// <summary>
		/// необходимо обновить данные: выбранные клиенты, компании и доп. номера
		/// </summary>
		private void RefreshData()
		{
			// With no rule, the all-calls box is unchecked and the number list, grid and both
			// trees are emptied, leaving the control blank.
			if ( m_RedirectRule == null)
			{
				chkAllCalls.Checked = false;
				m_ExtraNumbers.Clear();
				grdExtraNumbers.DataSource = null;
				treeClients.Items.Clear();
				treeClients.Redraw();
				treePersonel.Items.Clear();
				treePersonel.Redraw();
				return;
			}

			// An empty Sources list means the rule applies to all calls; ApplyChanges writes that
			// same empty list back when the box is checked, so the state survives a save and
			// reload.
			chkAllCalls.Checked = m_RedirectRule.Sources.Count == 0;
			clients.Clear();
			groups.Clear();
			ctypes.Clear();
			m_ExtraNumbers.Clear();
			
			grdExtraNumbers.DataSource = null;
			treeClients.Items.Clear();
			treeClients.Redraw();
			treePersonel.Items.Clear();
			treePersonel.Redraw();

			// Maps an id to its tree node for both trees, so the Sources loop below can check
			// nodes by id; a later assignment to the same id replaces the earlier node.
			System.Collections.Hashtable hashClients = new System.Collections.Hashtable();

			ClientStatic.CP.OfficeClients_Clients_GetAllForUser(ref clients, ref groups, ref ctypes);

			galriTra.Controls.TreeSimpleItemInfo AllClientsNode = new galriTra.Controls.TreeSimpleItemInfo();
			AllClientsNode.Text = Lang.Get("cli.modules.office.redirect.allclients", "Все клиенты");
			AllClientsNode.Parent = null;
			AllClientsNode.ParentTree = treeClients;
			AllClientsNode.Visible = true;
			AllClientsNode.Opened = true;
			AllClientsNode.Selected = false;
			AllClientsNode.ForeColor = System.Drawing.Color.Black;
			// Each Tag is {level, id}: 0 for the root, 1 for a group, 2 for a single client or
			// user. ApplyChanges reads the level to choose the abonent type and skips level 0.
			AllClientsNode.Tag = new object[] {0, Guid.Empty};

			treeClients.Items.Add(AllClientsNode);
			foreach (CClientGroupInfo grp in groups)
			{
				galriTra.Controls.TreeSimpleItemInfo groupNode = new galriTra.Controls.TreeSimpleItemInfo();
				groupNode.Text = grp.Name;
				groupNode.Parent = AllClientsNode;
				groupNode.ParentTree = treeClients;
				groupNode.Visible = true;
				groupNode.Opened = true;
				groupNode.Selected = false;
				groupNode.ForeColor = System.Drawing.Color.Black;
				groupNode.Tag = new object[] {1, grp.Id};
				if (grp.OwnerUserId.Equals(Guid.Empty)) groupNode.ForeColor = Color.FromArgb(66, 101, 135);
				AllClientsNode.Children.Add(groupNode);
				hashClients[grp.Id] = groupNode;

				// A client in several groups gets one node under each group; hashClients keeps
				// only the last of them, so only that node gets checked when Sources are loaded.
				foreach (CClientInfo cl in grp.Clients)
				{
					galriTra.Controls.TreeSimpleItemInfo clientNode = new galriTra.Controls.TreeSimpleItemInfo();
					clientNode.Text = cl.Name;
					clientNode.Parent = groupNode;
					clientNode.ParentTree = treeClients;
					clientNode.Visible = true;
					clientNode.Opened = true;
					clientNode.Selected = false;
					clientNode.ForeColor = System.Drawing.Color.Black;
					clientNode.Tag = new object[] {2, cl.Id};
					if (grp.OwnerUserId.Equals(Guid.Empty)) clientNode.ForeColor = Color.FromArgb(66, 101, 135);
					groupNode.Children.Add(clientNode);
					hashClients[cl.Id] = clientNode;
				}
			}
			foreach (CClientInfo cl in clients)
			{
				// Clients that belong to a group were already added under it above; only those
				// with no groups are placed directly under the root.
				if (cl.Groups.Count == 0)
				{
					galriTra.Controls.TreeSimpleItemInfo clientNode = new galriTra.Controls.TreeSimpleItemInfo();
					clientNode.Text = cl.Name;
					clientNode.Parent = AllClientsNode;
					clientNode.ParentTree = treeClients;
					clientNode.Visible = true;
					clientNode.Opened = true;
					clientNode.Selected = false;
					clientNode.ForeColor = System.Drawing.Color.Black;
					clientNode.Tag = new object[] {2, cl.Id};
					if (cl.OwnerUserId.Equals(Guid.Empty))
						clientNode.ForeColor = Color.FromArgb(66, 101, 135);
					AllClientsNode.Children.Add(clientNode);
					hashClients[cl.Id] = clientNode;
				}
			}


			System.Collections.ArrayList users = null;
			System.Collections.ArrayList groupsUsers = null;
			ClientStatic.CP.Info_GetAllUsersAndGroupsSimple(ref users, ref groupsUsers);

			galriTra.Controls.TreeSimpleItemInfo allUsersNode = new galriTra.Controls.TreeSimpleItemInfo();
			allUsersNode.Text = Lang.Get("cli.modules.office.redirect.allusers", "Все сотрудники");
			allUsersNode.Parent = null;
			allUsersNode.ParentTree = treePersonel;
			allUsersNode.Visible = true;
			allUsersNode.Opened = true;
			allUsersNode.Selected = false;
			allUsersNode.ForeColor = System.Drawing.Color.Black;
			allUsersNode.Tag = new object[] {0, Guid.Empty};
			treePersonel.Items.Add(allUsersNode);
			// If the service returns either list as null, the personnel tree keeps only its root
			// node.
			if (users != null && groupsUsers != null)
			{
				// ArrayList.Sort with the default comparer needs the elements to implement
				// IComparable and throws otherwise.
				groupsUsers.Sort();
				users.Sort();

				foreach (CGroupSimple gr in groupsUsers)
				{
					galriTra.Controls.TreeSimpleItemInfo groupNode = new galriTra.Controls.TreeSimpleItemInfo();
					groupNode.Text = gr.Name;
					groupNode.Parent = allUsersNode;
					groupNode.ParentTree = treePersonel;
					groupNode.Visible = true;
					groupNode.Opened = true;
					groupNode.Selected = false;
					groupNode.ForeColor = System.Drawing.Color.Black;
					groupNode.Tag = new object[] {1, gr.Id};
					allUsersNode.Children.Add(groupNode);
					hashClients[gr.Id] = groupNode;
					if (gr.Users != null)
					{
						foreach (CUserSimple us in gr.Users)
						{
							galriTra.Controls.TreeSimpleItemInfo treeItem = new galriTra.Controls.TreeSimpleItemInfo();
							treeItem.Text = us.Name;
							treeItem.Parent = groupNode;
							treeItem.ParentTree = treePersonel;
							treeItem.Visible = true;
							treeItem.Opened = true;
							treeItem.Selected = false;
							treeItem.ForeColor = System.Drawing.Color.Black;
							treeItem.Tag = new object[] {2, us.Id};
							groupNode.Children.Add(treeItem);
							hashClients[us.Id] = treeItem;
						}
					}
				}
				foreach (CUserSimple user in users)
				{
					// Users with a group were already placed under their groups; the HasGroup test
					// keeps them from also appearing under the root.
					if (!user.HasGroup)
					{
						galriTra.Controls.TreeSimpleItemInfo userNode = new galriTra.Controls.TreeSimpleItemInfo();
						userNode.Text = user.Name;
						userNode.Parent = allUsersNode;
						userNode.ParentTree = treePersonel;
						userNode.Visible = true;
						userNode.Opened = true;
						userNode.Selected = false;
						userNode.ForeColor = System.Drawing.Color.Black;
						userNode.Tag = new object[] {2, user.Id};
						allUsersNode.Children.Add(userNode);
						hashClients[user.Id] = userNode;
					}
				}
			}


			// Number entries go to the grid list. Every other type is looked up by Id in
			// hashClients, and an id with no node in either tree is skipped.
			foreach (CRedirectAbonent abonent in m_RedirectRule.Sources)
			{
				if (abonent.Type == ERedirectAbonentType.DopNumber)
					m_ExtraNumbers.Add(new CExtraNumber(abonent.Number, abonent.Description));
				else if (abonent.Type == ERedirectAbonentType.WholeClient ||
						 abonent.Type == ERedirectAbonentType.Client)
				{
					galriTra.Controls.TreeSimpleItemInfo node = hashClients[abonent.Id] as galriTra.Controls.TreeSimpleItemInfo;
					if (node != null) node.Checked = true;
				}
				else
				{
					galriTra.Controls.TreeSimpleItemInfo node = hashClients[abonent.Id] as galriTra.Controls.TreeSimpleItemInfo;
					if (node != null) node.Checked = true;
				}
			}

			// The grid is bound only after the list is complete, and both trees are redrawn to
			// show the checks set above.
			grdExtraNumbers.DataSource = m_ExtraNumbers;
			treeClients.Redraw();
			treePersonel.Redraw();
		}
		#endregion

		#region обрабатываем нажатия на кнопки F2 и Esc и перенаправляем их в форму
		/// <summary>
		/// Tag is the boxed int given to ButtonProperty in the constructor; any value other than 1
		/// or 2 does nothing.
		/// </summary>
		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					// Save only raises the event, with null sender and args; this control changes
					// Sources only when ApplyChanges is called.
					if (m_RedirectRule != null && SaveRedirectRule != null)
						this.SaveRedirectRule(null, null);
					break;
				case 2:
					if (CancelClick != null)
						CancelClick(null, null);
					break;
			}
		}

		/// <summary>
		/// либо на Ecs, либо на кнопку отменить, поэтому просто заменяем непосредственно в других формах
		/// </summary>
		public event System.EventHandler CancelClick;
		/// <summary>
		/// либо на F2, либо на кнопку сохранить, поэтому просто заменяем непосредственно в других формах
		/// </summary>
		public event System.EventHandler SaveRedirectRule;
		#endregion

		#region обрабатываем работу с доп. номерами
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			ExtraNumberForm f = new ExtraNumberForm();
			string caption = "Введите информацию о дополнительном номере";
			caption = Lang.Get("cli.modules.office.redirect.labels.enterextranuminfo", caption);
			f.ExtraNumberLabelCaption = caption;
			// A dialog confirmed with an empty number is treated like a cancel; the description
			// may be empty.
			if (f.ShowDialog() == DialogResult.OK && f.ExtraNumberNumber != String.Empty)
			{
				m_ExtraNumbers.Add(new CExtraNumber(f.ExtraNumberNumber, f.ExtraNumberName));
				// Reassigning DataSource makes the grid show the appended row. Focus then moves to
				// that row by converting its list index to a row handle.
				grdExtraNumbers.DataSource = m_ExtraNumbers;
				grdExtraNumbers.FocusedRowHandle = grdExtraNumbers.GetRowHandle(m_ExtraNumbers.Count - 1);
			}
			f = null;
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			int nRow = grdExtraNumbers.FocusedRowHandle;
			// A negative handle means no row is focused, so there is nothing to edit.
			if (nRow >= 0)
			{
				ExtraNumberForm f = new ExtraNumberForm();
				string caption = "Информация о дополнительном номере";
				caption = Lang.Get("cli.modules.office.redirect.labels.extranuminfo", caption);
				f.ExtraNumberLabelCaption = caption;
				f.ExtraNumberNumber = (string)grdExtraNumbers.GetRowCellValue(nRow, gridColumnNumber);
				f.ExtraNumberName = (string)grdExtraNumbers.GetRowCellValue(nRow, gridColumnName);
				if (f.ShowDialog() == DialogResult.OK && f.ExtraNumberNumber != String.Empty)
				{
					// The handle is converted to a list index because sorting can reorder rows;
					// the existing CExtraNumber is changed in place and only its row is refreshed.
					CExtraNumber number = m_ExtraNumbers[grdExtraNumbers.GetDataSourceRowIndex(nRow)] as CExtraNumber;
					number.Description = f.ExtraNumberName;
					number.Number = f.ExtraNumberNumber;
					grdExtraNumbers.RefreshRow(nRow);
				}
				f = null;
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			int nRow = grdExtraNumbers.FocusedRowHandle;
			if (nRow >= 0)
			{
				// Deletes without confirmation, then clamps the focus to the last remaining
				// position. With three rows and handle 2 removed, Count is 2 and nRow becomes 1;
				// removing the only row gives -1.
				m_ExtraNumbers.RemoveAt(grdExtraNumbers.GetDataSourceRowIndex(nRow));
				if (nRow > m_ExtraNumbers.Count - 1)
					nRow = m_ExtraNumbers.Count - 1;
				grdExtraNumbers.DataSource = m_ExtraNumbers;
				grdExtraNumbers.FocusedRowHandle = nRow;
			}
		}
		#endregion

		/// <summary>
		/// пользователь может поставить и снять галочку у "всех вызовов". если галочка стоит,
		/// то анализировать вкладку не имеет смысла
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkAllCalls_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checking the box disables every source editor, since an empty Sources list already
			// covers all calls.
			SetEnabled(!chkAllCalls.Checked);
		}

		/// <summary>
		/// если не выбрана галочка "все вызовы", то можно редактировать данные на другой вкладке
		/// </summary>
		/// <param name="enabled"></param>
		private void SetEnabled(bool enabled)
		{
			treeClients.Enabled = enabled;
			treePersonel.Enabled = enabled;
			grdExtraNumbers.Enabled = enabled;
			btnAdd.Enabled = enabled;
			btnEdit.Enabled = enabled;
			btnDelete.Enabled = enabled;
			grdExtraNumbers.Enabled = enabled;
			if (enabled == true)
			{
				grdExtraNumbers.ColorGroup = m_ColorGroup;
			}
		}


		/// <summary>
		/// при изменении размера подгоняем центр формы
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RedirectionAbonents_Resize(object sender, System.EventArgs e)
		{
			this.SuspendLayout();
			try
			{
				// Two equal columns with 16 pixel outer margins and a 16 pixel gap: at width 640
				// this gives (640 - 48) / 2 = 296, and treeClients starts at 16 + 296 + 16 = 328,
				// the designer values.
				int nColumnWidth = (this.Width - 32 - 16) / 2;

				treePersonel.Width = nColumnWidth;
				treeClients.SetBounds(treePersonel.Right + 16, treeClients.Top, 
					nColumnWidth, treeClients.Height);

				// The clients label follows the tree's new left edge so that it stays above the
				// tree.
				lblClients.Left = treeClients.Left;
			}
			finally
			{
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// применяем все изменения в данной форме
		/// </summary>
		public void ApplyChanges()
		{
			// Precondition: RedirectRule must be set, since Sources is used without a null check.
			// Clearing first makes the result reflect only the current state of the control, and
			// returning right after leaves Sources empty for the all-calls case.
			m_RedirectRule.Sources.Clear();
			if (chkAllCalls.Checked == true)
				return;
			//рассматриваем дополнительные телефоны
			if (m_ExtraNumbers.Count > 0)
			{
				// Sources are rebuilt in a fixed order: extra numbers first, then client-tree
				// items, then personnel-tree items.
				foreach (CExtraNumber extra in m_ExtraNumbers)
				{
					CRedirectAbonent redirectAbonent = new CRedirectAbonent();
					redirectAbonent.Description = extra.Description;
					redirectAbonent.Number = extra.Number;
					redirectAbonent.Type = ERedirectAbonentType.DopNumber;
					m_RedirectRule.Sources.Add(redirectAbonent);
				}
			}
			//анализируем клиентов
			foreach (galriTra.Controls.TreeSimpleItemInfo item in treeClients.Items)
			{
                if (item.Checked)
                {
                    object[] TagObj = item.Tag as object[];
                    if (TagObj != null)
                    {
                        int nLevel = (int)TagObj[0];
                        CRedirectAbonent redirectAbonent = new CRedirectAbonent();
                        redirectAbonent.Id = (Guid)TagObj[1];
                        // Group nodes (level 1) become Client and single client nodes (level 2)
                        // become WholeClient. The continue in default applies to the foreach, so
                        // the root (level 0) is skipped without being added.
                        switch (nLevel)
                        {
                            case 1:
                                redirectAbonent.Type = ERedirectAbonentType.Client;
                                break;
                            case 2:
                                redirectAbonent.Type = ERedirectAbonentType.WholeClient;
                                break;
                            default:
                                continue;
                        }
                        m_RedirectRule.Sources.Add(redirectAbonent);
                    }
                }
			}
			//рассматриваем пользователей
			foreach (galriTra.Controls.TreeSimpleItemInfo item in treePersonel.Items)
			{
                if (item.Checked)
                {
                    object[] TagObj = item.Tag as object[];
                    if (TagObj != null)
                    {
                        int nLevel = (int)TagObj[0];
                        CRedirectAbonent redirectAbonent = new CRedirectAbonent();
                        redirectAbonent.Id = (Guid)TagObj[1];
                        // In the personnel tree, level 1 maps to Group and level 2 to Personal;
                        // the root is skipped the same way as in the client tree.
                        switch (nLevel)
                        {
                            case 1:
                                redirectAbonent.Type = ERedirectAbonentType.Group;
                                break;
                            case 2:
                                redirectAbonent.Type = ERedirectAbonentType.Personal;
                                break;
                            default:
                                continue;
                        }
                        m_RedirectRule.Sources.Add(redirectAbonent);
                    }
                }
			}
		}


		/// <summary>
		/// выбираем или отменяем выбор
		/// </summary>
		/// <param name="item"></param>
		/// <param name="Value"></param>
		private void SetItemChecked(galriTra.Controls.TreeSimpleItemInfo item, bool Value)
		{
			// Applies the value to the node and, recursively, to all its descendants, so checking
			// a root checks every group and member below it. Parents are not touched here.
			item.Checked = Value;
			foreach (galriTra.Controls.TreeSimpleItemInfo child in item.Children)
			{
				SetItemChecked(child, Value);
			}
		}

		/// <summary>
		/// синхронизируем с деревом, обрабатываем выбор нод
		/// </summary>
		/// <param name="item"></param>
		/// <param name="Value"></param>
		private void treePersonel_NodeChecked(galriTra.Controls.TreeSimpleItemInfo item, bool Value)
		{
			// Propagates the check change to the whole subtree, then redraws, since SetItemChecked
			// only sets node state.
			SetItemChecked(item, Value);
			treePersonel.Redraw();
		}

		/// <summary>
		/// синхронизируем с деревом, обрабатываем выбор нод
		/// </summary>
		/// <param name="item"></param>
		/// <param name="Value"></param>
		private void treeClients_NodeChecked(galriTra.Controls.TreeSimpleItemInfo item, bool Value)
		{
			// Same subtree propagation and redraw as for the personnel tree.
			SetItemChecked(item, Value);
			treeClients.Redraw();
		}
	}
}
