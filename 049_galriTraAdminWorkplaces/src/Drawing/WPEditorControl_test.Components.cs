/*
 * Builds the workplace map editor's child controls and context menu, and wires their events to the
 * class's handlers. SetLanguage then overwrites the "#"-prefixed placeholder menu texts with
 * localized strings. The GDI helpers turn an object's type, and for gateways their line counts,
 * into an icon resource name or a background brush. UpdateGDI rebuilds the drawing objects by
 * disposing the old ones before creating new ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using lanvaria.Objects;
using lanvaria.Interfaces;
using lanvaria.Communication;

using lanvaria.Data;

using galriTra;
using galriTra.Controls;
using galriTra.Editors;
using lanvaria.UI;
using lanvaria.Objects.HAL;
using System.ComponentModel;

namespace galriTra.Admin.Workplaces.Drawing
{
	/// <summary>
	/// Тестовый класс редактора WPEditorControl_test
	/// </summary>
	public partial class WPEditorControl_test : UserControl , IClientControl, IClientKeyDown , IgalriTraKeyUp
	{
		#region InitializeComponent
		/// <summary>
		/// Layout stays suspended while the controls are configured, and cbLevel.Properties is
		/// wrapped in BeginInit/EndInit. Docking is applied in reverse order of Controls.Add. So
		/// panel1 takes the bottom strip, ScrollV takes the right edge, and pBox fills what
		/// remains. cbLevel is added first, so it sits in front of pBox at its top-left corner.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.ScrollH = new galriTra.Controls.lanvariaScrollH_up();
			this.SchemeBox = new System.Windows.Forms.PictureBox();
			this.ScrollV = new galriTra.Controls.lanvariaScrollV_up();
			this.pBox = new System.Windows.Forms.PictureBox();
			this.cbLevel = new galriTra.Controls.lanvariaComboBox2();
			this.context = new System.Windows.Forms.ContextMenu();
			this.miUndo = new System.Windows.Forms.MenuItem();
			this.miL1 = new System.Windows.Forms.MenuItem();
			this.miObjects = new System.Windows.Forms.MenuItem();
			this.miObjectAdd = new System.Windows.Forms.MenuItem();
			this.miObjectDelete = new System.Windows.Forms.MenuItem();
			this.miObjectDeleteGroup = new System.Windows.Forms.MenuItem();
			this.miLines = new System.Windows.Forms.MenuItem();
			this.miPointAdd = new System.Windows.Forms.MenuItem();
			this.miPointDelete = new System.Windows.Forms.MenuItem();
			this.miLevels = new System.Windows.Forms.MenuItem();
			this.miLevelCreate = new System.Windows.Forms.MenuItem();
			this.miLevelRename = new System.Windows.Forms.MenuItem();
			this.miLevelDelete = new System.Windows.Forms.MenuItem();
			this.miLevelDeleteSimple = new System.Windows.Forms.MenuItem();
			this.miArrange = new System.Windows.Forms.MenuItem();
			this.miHoriz = new System.Windows.Forms.MenuItem();
			this.miVert = new System.Windows.Forms.MenuItem();
			this.miL2 = new System.Windows.Forms.MenuItem();
			this.miProperties = new System.Windows.Forms.MenuItem();
			this.miTest = new System.Windows.Forms.MenuItem();
			this.miL3 = new System.Windows.Forms.MenuItem();
			this.miRebuild = new System.Windows.Forms.MenuItem();
			this.miByDevice = new System.Windows.Forms.MenuItem();
			this.miByPlace = new System.Windows.Forms.MenuItem();
			this.miByRoom = new System.Windows.Forms.MenuItem();
			this.miAddSrv = new System.Windows.Forms.MenuItem();
			this.miAddGate = new System.Windows.Forms.MenuItem();
			this.miAddComp = new System.Windows.Forms.MenuItem();
			this.miAddFxs = new System.Windows.Forms.MenuItem();
			this.miAddSip = new System.Windows.Forms.MenuItem();
			this.miAddUsb = new System.Windows.Forms.MenuItem();
			this.miAddVirt = new System.Windows.Forms.MenuItem();
			this.miMoveToLevel = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbLevel.Properties)).BeginInit();
			this.SuspendLayout();
			//
			// panel1
			//
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.ScrollH);
			this.panel1.Controls.Add(this.SchemeBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 417);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(690, 17);
			this.panel1.TabIndex = 13;
			//
			// ScrollH
			//
			this.ScrollH.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollH.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.ScrollH.BarColor = System.Drawing.Color.Empty;
			this.ScrollH.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.ScrollH.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ScrollH.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollH.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
			this.ScrollH.FramesPerSecond = 15;
			this.ScrollH.Horizontal = true;
			this.ScrollH.LargeChange = 10;
			this.ScrollH.Location = new System.Drawing.Point(0, 0);
			this.ScrollH.Maximum = 100;
			this.ScrollH.Minimum = 0;
			this.ScrollH.Name = "ScrollH";
			this.ScrollH.PageHeight = 100;
			this.ScrollH.PageTop = 0;
			this.ScrollH.ScreenHeight = 10;
			this.ScrollH.ScrollBarAutoSize = true;
			this.ScrollH.Size = new System.Drawing.Size(673, 17);
			this.ScrollH.SmallChange = 1;
			this.ScrollH.TabIndex = 14;
			this.ScrollH.Value = 0;
			this.ScrollH.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollH_Scroll);
			//
			// SchemeBox
			//
			this.SchemeBox.BackColor = System.Drawing.Color.Transparent;
			this.SchemeBox.Dock = System.Windows.Forms.DockStyle.Right;
			this.SchemeBox.Location = new System.Drawing.Point(673, 0);
			this.SchemeBox.Name = "SchemeBox";
			this.SchemeBox.Size = new System.Drawing.Size(17, 17);
			this.SchemeBox.TabIndex = 13;
			this.SchemeBox.TabStop = false;
			this.SchemeBox.Paint += new System.Windows.Forms.PaintEventHandler(this.SchemeBox_Paint);
			this.SchemeBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseUp);
			this.SchemeBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SchemeBox_MouseDown);
			//
			// ScrollV
			//
			this.ScrollV.ArrowColor = System.Drawing.Color.Empty;
			this.ScrollV.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.ScrollV.BarColor = System.Drawing.Color.Empty;
			this.ScrollV.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.ScrollV.Dock = System.Windows.Forms.DockStyle.Right;
			this.ScrollV.EmptyColor = System.Drawing.Color.Empty;
			this.ScrollV.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
			this.ScrollV.FramesPerSecond = 15;
			this.ScrollV.Horizontal = false;
			this.ScrollV.LargeChange = 10;
			this.ScrollV.Location = new System.Drawing.Point(673, 0);
			this.ScrollV.Maximum = 100;
			this.ScrollV.Minimum = 0;
			this.ScrollV.Name = "ScrollV";
			this.ScrollV.PageHeight = 100;
			this.ScrollV.PageTop = 0;
			this.ScrollV.ScreenHeight = 10;
			this.ScrollV.ScrollBarAutoSize = true;
			this.ScrollV.Size = new System.Drawing.Size(17, 417);
			this.ScrollV.SmallChange = 1;
			this.ScrollV.TabIndex = 14;
			this.ScrollV.Value = 0;
			this.ScrollV.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollV_Scroll);
			//
			// pBox
			//
			this.pBox.BackColor = System.Drawing.Color.Transparent;
			this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBox.Location = new System.Drawing.Point(0, 0);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(673, 417);
			this.pBox.TabIndex = 15;
			this.pBox.TabStop = false;
			this.pBox.Resize += new System.EventHandler(this.pBox_Resize);
			this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
			this.pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseUp);
			this.pBox.DoubleClick += new System.EventHandler(this.pBox_DoubleClick);
			this.pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseMove);
			this.pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseDown);
			//
			// cbLevel
			//
			this.cbLevel.EditValue = "";
			this.cbLevel.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
			this.cbLevel.Location = new System.Drawing.Point(8, 9);
			this.cbLevel.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbLevel.Name = "cbLevel";
			this.cbLevel.Properties.AllowFocused = false;
			this.cbLevel.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbLevel.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
			this.cbLevel.Properties.Appearance.Options.UseBorderColor = true;
			this.cbLevel.Properties.Appearance.Options.UseFont = true;
			this.cbLevel.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbLevel.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbLevel.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbLevel.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbLevel.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbLevel.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbLevel.Properties.AutoHeight = false;
			this.cbLevel.Properties.DropDownRows = 20;
			this.cbLevel.Properties.ShowPopupShadow = false;
			this.cbLevel.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbLevel.Size = new System.Drawing.Size(130, 19);
			this.cbLevel.TabIndex = 151;
			this.cbLevel.UseLeftDots = false;
			this.cbLevel.SelectedIndexChanged += new System.EventHandler(this.cbLevel_SelectedIndexChanged);
			this.cbLevel.SelectedValueChanged += new System.EventHandler(this.cbLevel_SelectedValueChanged);
			this.cbLevel.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbLevel_QueryPopUp);
			this.cbLevel.QueryCloseUp += new System.ComponentModel.CancelEventHandler(this.cbLevel_QueryCloseUp);
			this.cbLevel.MouseEnter += new System.EventHandler(this.cbLevel_MouseEnter);
			this.cbLevel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.cbLevel_MouseMove);
			this.cbLevel.MouseHover += new System.EventHandler(this.cbLevel_MouseHover);
			this.cbLevel.MouseLeave += new System.EventHandler(this.cbLevel_MouseLeave);
			//
			// context
			//
			this.context.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miUndo,
            this.miL1,
            this.miObjects,
            this.miLines,
            this.miLevels,
            this.miArrange,
            this.miL2,
            this.miProperties,
            this.miTest,
            this.miL3,
            this.miRebuild});
			//
			// miUndo
			//
			this.miUndo.Index = 0;
			this.miUndo.Text = "#Отменить";
			this.miUndo.Click += new System.EventHandler(this.miUndo_Click);
			//
			// miL1
			//
			this.miL1.Index = 1;
			this.miL1.Text = "-";
			//
			// miObjects
			//
			this.miObjects.Index = 2;
			this.miObjects.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miObjectAdd,
            this.miObjectDelete,
            this.miObjectDeleteGroup});
			this.miObjects.Text = "#Объекты";
			//
			// miObjectAdd
			//
			this.miObjectAdd.Index = 0;
			this.miObjectAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAddSrv,
            this.miAddGate,
            this.miAddComp,
            this.miAddSip,
            this.miAddUsb,
            this.miAddFxs,
            this.miAddVirt});
			this.miObjectAdd.Text = "#Добавить";
			//
			// miObjectDelete
			//
			this.miObjectDelete.Index = 1;
			this.miObjectDelete.Text = "#Удалить";
			this.miObjectDelete.Click += new System.EventHandler(this.miObjectDel_Click);
			//
			// miObjectDeleteGroup
			//
			this.miObjectDeleteGroup.Index = 2;
			this.miObjectDeleteGroup.Text = "#Удалить группу с объектами";
			this.miObjectDeleteGroup.Click += new System.EventHandler(this.miObjectDelGroup_Click);
			//
			// miLines
			//
			this.miLines.Index = 3;
			this.miLines.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miPointAdd,
            this.miPointDelete});
			this.miLines.Text = "#Связующие линии";
			//
			// miPointAdd
			//
			this.miPointAdd.Index = 0;
			this.miPointAdd.Text = "#Добавить узел";
			this.miPointAdd.Click += new System.EventHandler(this.miPointAdd_Click);
			//
			// miPointDelete
			//
			this.miPointDelete.Index = 1;
			this.miPointDelete.Text = "#Удалить узел";
			this.miPointDelete.Click += new System.EventHandler(this.miPointDelete_Click);
			//
			// miLevels
			//
			this.miLevels.Index = 4;
			this.miLevels.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLevelCreate,
            this.miLevelRename,
            this.miLevelDelete,
            this.miLevelDeleteSimple,
            this.miMoveToLevel});
			this.miLevels.Text = "#Слои";
			//
			// miLevelCreate
			//
			this.miLevelCreate.Index = 0;
			this.miLevelCreate.Text = "#Создать новый";
			this.miLevelCreate.Click += new System.EventHandler(this.miLevelCreate_Click);
			//
			// miLevelRename
			//
			this.miLevelRename.Index = 1;
			this.miLevelRename.Text = "#Изменить название текущего";
			this.miLevelRename.Click += new System.EventHandler(this.miLevelRename_Click);
			//
			// miLevelDelete
			//
			this.miLevelDelete.Index = 2;
			this.miLevelDelete.Text = "#Удалить текущий вместе с объектами";
			this.miLevelDelete.Click += new System.EventHandler(this.miLevelDelete_Click);
			//
			// miLevelDeleteSimple
			//
			this.miLevelDeleteSimple.Index = 3;
			this.miLevelDeleteSimple.Text = "#Удалить слой, сохранив объекты";
			this.miLevelDeleteSimple.Click += new System.EventHandler(this.miLevelDeleteSimple_Click);
			//
			// miArrange
			//
			this.miArrange.Index = 5;
			this.miArrange.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHoriz,
            this.miVert});
			this.miArrange.Text = "#Выровнять";
			//
			// miHoriz
			//
			this.miHoriz.Index = 0;
			this.miHoriz.Text = "#По горизонтали";
			this.miHoriz.Click += new System.EventHandler(this.miArrangeHor_Click);
			//
			// miVert
			//
			this.miVert.Index = 1;
			this.miVert.Text = "#По вертикали";
			this.miVert.Click += new System.EventHandler(this.miArrangeVer_Click);
			//
			// miL2
			//
			this.miL2.Index = 6;
			this.miL2.Text = "-";
			//
			// miProperties
			//
			this.miProperties.Index = 7;
			this.miProperties.Text = "#Свойства";
			this.miProperties.Click += new System.EventHandler(this.miProperties_Click);
			//
			// miTest
			//
			this.miTest.Index = 8;
			this.miTest.Text = "#Тестировать";
			this.miTest.Click += new System.EventHandler(this.miTestRing_Click);
			//
			// miL3
			//
			this.miL3.Index = 9;
			this.miL3.Text = "-";
			//
			// miRebuild
			//
			this.miRebuild.Index = 10;
			this.miRebuild.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miByDevice,
			this.miByPlace,
			this.miByRoom});
			this.miRebuild.Text = "#Перестроить карту";
			//
			// miByDevice
			//
			this.miByDevice.Index = 0;
			this.miByDevice.Text = "#По устройствам";
			this.miByDevice.Click += new System.EventHandler(this.miRebuildUnits_Click);
			//
			// miByPlace
			//
			this.miByPlace.Index = 1;
			this.miByPlace.Text = "#По рабочим местам";
			this.miByPlace.Click += new System.EventHandler(this.miRebuildPlaces_Click);
			//
			// miByRoom
			//
			this.miByRoom.Index = 2;
			this.miByRoom.Text = "#По комнатам";
			this.miByRoom.Click += new System.EventHandler(this.miRebuildRooms_Click);
			//
			// miAddSrv
			//
			this.miAddSrv.Index = 0;
			this.miAddSrv.Text = "#Сервер";
			this.miAddSrv.Click += new EventHandler(miAddSrv_Click);
			//
			// miAddGate
			//
			this.miAddGate.Index = 1;
			this.miAddGate.Text = "#IP шлюз";
			this.miAddGate.Click += new EventHandler(miAddGate_Click);
			// 
			// miAddComp
			// 
			this.miAddComp.Index = 2;
			this.miAddComp.Text = "#Компьютер";
			this.miAddComp.Click += new EventHandler(miAddComp_Click);
			// 
			// miAddFxs
			// 
			this.miAddFxs.Index = 5;
			this.miAddFxs.Text = "#FXS телефон";
			this.miAddFxs.Click += new EventHandler(miAddFxs_Click);
			// 
			// miAddSip
			// 
			this.miAddSip.Index = 3;
			this.miAddSip.Text = "#IP телефон";
			this.miAddSip.Click += new EventHandler(miAddSip_Click);
			// 
			// miAddUsb
			// 
			this.miAddUsb.Index = 4;
			this.miAddUsb.Text = "#USB телефон";
			this.miAddUsb.Click += new EventHandler(miAddUsb_Click);
			// 
			// miAddVirt
			// 
			this.miAddVirt.Index = 6;
			this.miAddVirt.Text = "#Виртуальный телефон";
			this.miAddVirt.Click += new EventHandler(miAddVirt_Click);
			//
			// miMoveToLevel
			//
			this.miMoveToLevel.Index = 4;
			this.miMoveToLevel.Text = "#Переместить выделенные в другой слой";
			//
			// WPEditorControl
			//
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbLevel);
			this.Controls.Add(this.pBox);
			this.Controls.Add(this.ScrollV);
			this.Controls.Add(this.panel1);
			this.Name = "WPEditorControl";
			this.Size = new System.Drawing.Size(690, 434);
			this.Load += new EventHandler(WPEditorControl_Load);
			this.KeyUp += new KeyEventHandler(WPEditorControl_KeyUp);
			this.KeyDown += new KeyEventHandler(WPEditorControl_KeyDown);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbLevel.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Установка текстов
		/// </summary>
		private void SetLanguage()
		{
			// The editor's display name is localized along with the menu texts.
			this.m_ActiveUserName = Lang.Get(m_LangPref + "defaulteditor", "Администратор");

			// Each key is m_LangPref plus a fixed suffix, and the second argument is the Russian
			// default text. The "-" separator items keep their text, because WinForms draws that
			// text as a separator line.
			this.miUndo.Text = Lang.Get(m_LangPref + "commands.cancel", "Отменить");

			this.miObjects.Text = Lang.Get(m_LangPref + "commands.objects", "Объекты");
			this.miObjectAdd.Text = Lang.Get(m_LangPref + "commands.add", "Добавить");
			this.miObjectDelete.Text = Lang.Get(m_LangPref + "commands.delete", "Удалить");
			this.miObjectDeleteGroup.Text = Lang.Get(m_LangPref + "commands.deletewithobjects", "Удалить с объектами");

			this.miLines.Text = Lang.Get(m_LangPref + "commands.lines", "Связующие линии");
			this.miPointAdd.Text = Lang.Get(m_LangPref + "commands.addlinenode", "Добавить узел");
			this.miPointDelete.Text = Lang.Get(m_LangPref + "commands.deletelinenode", "Удалить узел");

			this.miArrange.Text = Lang.Get(m_LangPref + "commands.arrange", "Выровнять");
			this.miHoriz.Text = Lang.Get(m_LangPref + "commands.horizontal", "По горизонтали");
			this.miVert.Text = Lang.Get(m_LangPref + "commands.vertical", "По вертикали");

			this.miLevels.Text = Lang.Get(m_LangPref + "commands.levels", "Слои");
			this.miLevelCreate.Text = Lang.Get(m_LangPref + "commands.levelcreate", "Создать новый");
			this.miLevelRename.Text = Lang.Get(m_LangPref + "commands.levelrename", "Переименовать текущий");
			this.miLevelDelete.Text = Lang.Get(m_LangPref + "commands.leveldelete", "Удалить текущий вместе с объектами");
			this.miLevelDeleteSimple.Text = Lang.Get(m_LangPref + "commands.leveldeletesimple", "Удалить текущий, сохранив объекты");
			this.miMoveToLevel.Text = Lang.Get(m_LangPref + "commands.levelmoveobjects", "Переместить выделенные в другой слой");


			this.miTest.Text = Lang.Get(m_LangPref + "commands.test", "Тестировать");
			this.miRebuild.Text = Lang.Get(m_LangPref + "commands.rebuildmap", "Перестроить карту");
			this.miByDevice.Text = Lang.Get(m_LangPref + "commands.byunits", "По устройствам");
			this.miByPlace.Text = Lang.Get(m_LangPref + "commands.byworkplaces", "По рабочим местам");
			this.miByRoom.Text = Lang.Get(m_LangPref + "commands.byrooms", "По комнатам");

			this.miProperties.Text = Lang.Get(m_LangPref + "commands.properties", "Свойства");

			// The "Add" submenu items use the "sets.wpc." key group rather than "commands.".
			this.miAddSrv.Text = Lang.Get(m_LangPref + "sets.wpc.server", "Сервер");
			this.miAddGate.Text = Lang.Get(m_LangPref + "sets.wpc.gate", "IP шлюз");
			this.miAddComp.Text = Lang.Get(m_LangPref + "sets.wpc.computer", "Компьютер");
			this.miAddFxs.Text = Lang.Get(m_LangPref + "sets.wpc.fxs", "FXS телефон");
			this.miAddUsb.Text = Lang.Get(m_LangPref + "sets.wpc.usb", "USB телефон");
			this.miAddSip.Text = Lang.Get(m_LangPref + "sets.wpc.ip", "IP телефон");
			this.miAddVirt.Text = Lang.Get(m_LangPref + "sets.wpc.virtual", "Виртуальный телефон");
		}


		#region -- -- -- -- GDI -- -- -- -- 
		/// <summary>
		/// Получить иконку объекта по его типу для рисования на карте
		/// </summary>		
		private Bitmap GetIconByType(CObjectWP obj , EObjectWPType objType, bool selected)
		{
			// Types without a case keep the name "null", so an unselected one resolves "null" and
			// a selected one resolves "null_sel".
			string resource = "null";
			switch (objType)
			{
				case EObjectWPType.wptypeServer:
					resource = "WP_serverlarge";
					break;
				case EObjectWPType.wptypeComputer:
					resource = "WP_computer";
					break;
				case EObjectWPType.wptypeAnalogPhone:
					resource = "WP_analogphone";
					break;
				case EObjectWPType.wptypeUSBPhone:
					resource = "WP_usbphone";
					break;
				case EObjectWPType.wptypeIpPhone:
					resource = "WP_ipphone";
					break;
				case EObjectWPType.wptypeVirtualPhone:
					resource = "WP_virtualphone";
					break;
				case EObjectWPType.wptypeSipGate:
					resource = "WP_gatelarge";
					// подбираем иконку о количестве линий
					int iLocalCount = 0;
					int iIntetCount = 0;
					CObjectWPSipGate gw_obj = obj as CObjectWPSipGate;
					// The COM registration type uses a single fixed icon, "WP_gatelargeCOM", and
					// skips the stream count.
					if (gw_obj.RegType == ESipGateRegType.SipGateRegCOM)//sipgatecom
					{
						resource += "COM";
					}
				else//sipgate
                {
					// Streams of the local line type are counted as local, and every other line
					// type is counted in the second counter.
					for (int k = 0; k < gw_obj.SipStreams.Count; k++)
					{
						if (gw_obj.SipStreams[k].LineType == lanvaria.Objects.ESipStreamLineType.sipstreamlinetypeLocal)
							iLocalCount++;
						else
							iIntetCount++;
					}
					// Both counts are capped at 3, which limits the suffix to the range "00"
					// through "33". For example, 5 local streams and 1 other gives
					// "WP_gatelarge31", and "WP_gatelarge31_sel" when selected.
					if(iLocalCount > 3)
                    {
						iLocalCount = 3;
					}
					if(iIntetCount > 3)
                    {
						iIntetCount = 3;
					}
					resource += iLocalCount.ToString() + iIntetCount.ToString();				
				}
				break;
			}
			// The selected variant is the same resource name with "_sel" appended.
			if (selected) resource += "_sel";

			return XmlResource.GetImageByName(resource);
		}

		/// <summary>
		/// Sip gateways, virtual phones and any other unlisted type get no gradient brush and
		/// return null.
		/// </summary>
		private System.Drawing.Drawing2D.LinearGradientBrush GetGradientBrush(EObjectWPType type)
		{
			switch (type)
			{
				case EObjectWPType.wptypeServer:
					return this.BrushBackObjectServer;
				case EObjectWPType.wptypeComputer:
					return this.BrushBackObjectComputer;
				case EObjectWPType.wptypeAnalogPhone:
					return this.BrushBackObjectAnalogPhone;
				case EObjectWPType.wptypeUSBPhone:
					return this.BrushBackObjectUSBPhone;
				case EObjectWPType.wptypeIpPhone:
					return this.BrushBackObjectIPPhone;
			}
			return null;
		}

		/// <summary>
		/// The existing GDI objects are disposed before the new ones are created.
		/// </summary>
		public void UpdateGDI()
		{
			this.DisposeGDIObjects();
			this.CreateGDIObjects();
		}
		#endregion -- GDI --
	}
}
