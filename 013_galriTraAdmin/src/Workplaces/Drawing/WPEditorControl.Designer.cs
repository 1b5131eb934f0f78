using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using lanvaria;
using lanvaria.Objects;

using lanvaria.UI;


using galriTra.Controls;
using galriTra.Admin;



namespace galriTra.Admin.Workplaces.Drawing
    {
    public partial class WPEditorControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp
        {
        #region InitializeComponent
        private void InitializeComponent()
            {
            lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WPEditorControl));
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
            this.miAddSrv = new System.Windows.Forms.MenuItem();
            this.miAddGate = new System.Windows.Forms.MenuItem();
            this.miAddComp = new System.Windows.Forms.MenuItem();
            this.miAddSip = new System.Windows.Forms.MenuItem();
            this.miAddUsb = new System.Windows.Forms.MenuItem();
            this.miAddFxs = new System.Windows.Forms.MenuItem();
            this.miAddVirt = new System.Windows.Forms.MenuItem();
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
            this.miMoveToLevel = new System.Windows.Forms.MenuItem();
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
            this.miSaveImage = new System.Windows.Forms.MenuItem();
            this.miImportSettings = new System.Windows.Forms.MenuItem();
            this.miExportMapSettings = new System.Windows.Forms.MenuItem();
            this.miExportMapJSON = new System.Windows.Forms.MenuItem();
            this.miExportMapCSV = new System.Windows.Forms.MenuItem();
            this.miExportLevelSettings = new System.Windows.Forms.MenuItem();
            this.miExportLevelJSON = new System.Windows.Forms.MenuItem();
            this.miExportLevelCSV = new System.Windows.Forms.MenuItem();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SchemeBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBox)).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.Transparent;
            panel1.Controls.Add(this.ScrollH);
            panel1.Controls.Add(this.SchemeBox);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 417);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(690, 17);
            panel1.TabIndex = 13;
            // 
            // ScrollH
            // 
            ScrollH.ArrowColor = System.Drawing.Color.Empty;
            ScrollH.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            ScrollH.BarColor = System.Drawing.Color.Empty;
            ScrollH.ColorGroup = galriTra.Controls.EColorGroup.Default;
            ScrollH.Dock = System.Windows.Forms.DockStyle.Fill;
            ScrollH.EmptyColor = System.Drawing.Color.Empty;
            ScrollH.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
            ScrollH.FramesPerSecond = 15;
            ScrollH.Horizontal = true;
            ScrollH.LargeChange = 10;
            ScrollH.Location = new System.Drawing.Point(0, 0);
            ScrollH.Maximum = 100;
            ScrollH.Minimum = 0;
            ScrollH.Name = "ScrollH";
            ScrollH.PageHeight = 100;
            ScrollH.PageTop = 0;
            ScrollH.ScreenHeight = 10;
            ScrollH.ScrollBarAutoSize = true;
            ScrollH.Size = new System.Drawing.Size(673, 17);
            ScrollH.SmallChange = 1;
            ScrollH.TabIndex = 14;
            ScrollH.Value = 0;
            ScrollH.Scroll += new System.Windows.Forms.ScrollEventHandler(ScrollH_Scroll);
            // 
            // SchemeBox
            // 
            SchemeBox.BackColor = System.Drawing.Color.Transparent;
            SchemeBox.Dock = System.Windows.Forms.DockStyle.Right;
            SchemeBox.Location = new System.Drawing.Point(673, 0);
            SchemeBox.Name = "SchemeBox";
            SchemeBox.Size = new System.Drawing.Size(17, 17);
            SchemeBox.TabIndex = 13;
            SchemeBox.TabStop = false;
            SchemeBox.Paint += new System.Windows.Forms.PaintEventHandler(SchemeBox_Paint);
            SchemeBox.MouseDown += new System.Windows.Forms.MouseEventHandler(SchemeBox_MouseDown);
            SchemeBox.MouseUp += new System.Windows.Forms.MouseEventHandler(SchemeBox_MouseUp);
            // 
            // ScrollV
            // 
            ScrollV.ArrowColor = System.Drawing.Color.Empty;
            ScrollV.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            ScrollV.BarColor = System.Drawing.Color.Empty;
            ScrollV.ColorGroup = galriTra.Controls.EColorGroup.Default;
            ScrollV.Dock = System.Windows.Forms.DockStyle.Right;
            ScrollV.EmptyColor = System.Drawing.Color.Empty;
            ScrollV.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(151)))), ((int)(((byte)(158)))), ((int)(((byte)(166)))));
            ScrollV.FramesPerSecond = 15;
            ScrollV.Horizontal = false;
            ScrollV.LargeChange = 10;
            ScrollV.Location = new System.Drawing.Point(673, 0);
            ScrollV.Maximum = 100;
            ScrollV.Minimum = 0;
            ScrollV.Name = "ScrollV";
            ScrollV.PageHeight = 100;
            ScrollV.PageTop = 0;
            ScrollV.ScreenHeight = 10;
            ScrollV.ScrollBarAutoSize = true;
            ScrollV.Size = new System.Drawing.Size(17, 417);
            ScrollV.SmallChange = 1;
            ScrollV.TabIndex = 14;
            ScrollV.Value = 0;
            ScrollV.Scroll += new System.Windows.Forms.ScrollEventHandler(ScrollV_Scroll);
            // 
            // pBox
            // 
            pBox.BackColor = System.Drawing.Color.White;
            pBox.Dock = System.Windows.Forms.DockStyle.Fill;
            pBox.Location = new System.Drawing.Point(0, 0);
            pBox.Name = "pBox";
            pBox.Size = new System.Drawing.Size(673, 417);
            pBox.TabIndex = 15;
            pBox.TabStop = false;
            pBox.Paint += new System.Windows.Forms.PaintEventHandler(pBox_Paint);
            pBox.DoubleClick += new System.EventHandler(pBox_DoubleClick);
            pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(pBox_MouseDown);
            pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(pBox_MouseMove);
            pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(pBox_MouseUp);
            pBox.Resize += new System.EventHandler(pBox_Resize);
            // 
            // cbLevel
            // 
            cbLevel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
            controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
            controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
            controlButton3.Width = 16;
            cbLevel.ButtonRight = controlButton3;
            cbLevel.DisabledBackColor = System.Drawing.Color.Empty;
            cbLevel.DisabledBorderColor = System.Drawing.Color.Empty;
            cbLevel.DisabledForeColor = System.Drawing.Color.Empty;
            cbLevel.EditValue = null;
            cbLevel.ForeColor = System.Drawing.Color.Black;
            cbLevel.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            cbLevel.Location = new System.Drawing.Point(8, 9);
            cbLevel.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            cbLevel.Name = "cbLevel";
            cbLevel.ReadOnly = true;
            cbLevel.SelectedIndex = -1;
            cbLevel.SelectedItem = null;
            cbLevel.SelectedText = "";
            cbLevel.SelectionLength = 0;
            cbLevel.SelectionStart = 0;
            cbLevel.Size = new System.Drawing.Size(130, 19);
            cbLevel.TabIndex = 151;
            cbLevel.UseLeftDots = false;
            cbLevel.ViewOnly = true;
            cbLevel.QueryPopUp += new System.ComponentModel.CancelEventHandler(cbLevel_QueryPopUp);
            cbLevel.QueryCloseUp += new System.ComponentModel.CancelEventHandler(cbLevel_QueryCloseUp);
            cbLevel.SelectedIndexChanged += new System.EventHandler(cbLevel_SelectedIndexChanged);
            cbLevel.SelectedValueChanged += new System.EventHandler(cbLevel_SelectedValueChanged);
            cbLevel.MouseEnter += new System.EventHandler(cbLevel_MouseEnter);
            cbLevel.MouseLeave += new System.EventHandler(cbLevel_MouseLeave);
            cbLevel.MouseHover += new System.EventHandler(cbLevel_MouseHover);
            cbLevel.MouseMove += new System.Windows.Forms.MouseEventHandler(cbLevel_MouseMove);
            // 
            // context
            // 
            context.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
            this.miRebuild,
            this.miSaveImage,
            this.miImportSettings,
            this.miExportMapSettings,
            this.miExportLevelSettings});
            // 
            // miUndo
            // 
            miUndo.Index = 0;
            miUndo.Text = "#Отменить";
            miUndo.Click += new System.EventHandler(miUndo_Click);
            // 
            // miL1
            // 
            miL1.Index = 1;
            miL1.Text = "-";
            // 
            // miObjects
            // 
            miObjects.Index = 2;
            miObjects.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miObjectAdd,
            this.miObjectDelete,
            this.miObjectDeleteGroup});
            miObjects.Text = "#Объекты";
            // 
            // miObjectAdd
            // 
            miObjectAdd.Index = 0;
            miObjectAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAddSrv,
            this.miAddGate,
            this.miAddComp,
            this.miAddSip,
            this.miAddFxs});
            miObjectAdd.Text = "#Добавить";
            // 
            // miAddSrv
            // 
            miAddSrv.Index = 0;
            miAddSrv.Text = "#Сервер";
            miAddSrv.Click += new System.EventHandler(miAddSrv_Click);
            // 
            // miAddGate
            // 
            miAddGate.Index = 1;
            miAddGate.Text = "#IP шлюз";
            miAddGate.Click += new System.EventHandler(miAddGate_Click);
            // 
            // miAddComp
            // 
            miAddComp.Index = 2;
            miAddComp.Text = "#Компьютер";
            miAddComp.Click += new System.EventHandler(miAddComp_Click);
            // 
            // miAddSip
            // 
            miAddSip.Index = 3;
            miAddSip.Text = "#IP телефон";
            miAddSip.Click += new System.EventHandler(miAddSip_Click);
            // 
            // miAddFxs
            // 
            miAddFxs.Index = 4;
            miAddFxs.Text = "#FXS телефон";
            miAddFxs.Click += new System.EventHandler(miAddFxs_Click);
            // 
            // miObjectDelete
            // 
            miObjectDelete.Index = 1;
            miObjectDelete.Text = "#Удалить";
            miObjectDelete.Click += new System.EventHandler(miObjectDel_Click);
            // 
            // miObjectDeleteGroup
            // 
            miObjectDeleteGroup.Index = 2;
            miObjectDeleteGroup.Text = "#Удалить группу с объектами";
            miObjectDeleteGroup.Click += new System.EventHandler(miObjectDelGroup_Click);
            // 
            // miLines
            // 
            miLines.Index = 3;
            miLines.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miPointAdd,
            this.miPointDelete});
            miLines.Text = "#Связующие линии";
            // 
            // miPointAdd
            // 
            miPointAdd.Index = 0;
            miPointAdd.Text = "#Добавить узел";
            miPointAdd.Click += new System.EventHandler(miPointAdd_Click);
            // 
            // miPointDelete
            // 
            miPointDelete.Index = 1;
            miPointDelete.Text = "#Удалить узел";
            miPointDelete.Click += new System.EventHandler(miPointDelete_Click);
            // 
            // miLevels
            // 
            miLevels.Index = 4;
            miLevels.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLevelCreate,
            this.miLevelRename,
            this.miLevelDelete,
            this.miLevelDeleteSimple,
            this.miMoveToLevel});
            miLevels.Text = "#Слои";
            // 
            // miLevelCreate
            // 
            miLevelCreate.Index = 0;
            miLevelCreate.Text = "#Создать новый";
            miLevelCreate.Click += new System.EventHandler(miLevelCreate_Click);
            // 
            // miLevelRename
            // 
            miLevelRename.Index = 1;
            miLevelRename.Text = "#Изменить название текущего";
            miLevelRename.Click += new System.EventHandler(miLevelRename_Click);
            // 
            // miLevelDelete
            // 
            miLevelDelete.Index = 2;
            miLevelDelete.Text = "#Удалить текущий вместе с объектами";
            miLevelDelete.Click += new System.EventHandler(miLevelDelete_Click);
            // 
            // miLevelDeleteSimple
            // 
            miLevelDeleteSimple.Index = 3;
            miLevelDeleteSimple.Text = "#Удалить слой, сохранив объекты";
            miLevelDeleteSimple.Click += new System.EventHandler(miLevelDeleteSimple_Click);
            // 
            // miMoveToLevel
            // 
            miMoveToLevel.Index = 4;
            miMoveToLevel.Text = "#Переместить выделенные в другой слой";
            // 
            // miArrange
            // 
            miArrange.Index = 5;
            miArrange.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHoriz,
            this.miVert});
            miArrange.Text = "#Выровнять";
            // 
            // miHoriz
            // 
            miHoriz.Index = 0;
            miHoriz.Text = "#По горизонтали";
            miHoriz.Click += new System.EventHandler(miArrangeHor_Click);
            // 
            // miVert
            // 
            miVert.Index = 1;
            miVert.Text = "#По вертикали";
            miVert.Click += new System.EventHandler(miArrangeVer_Click);
            // 
            // miL2
            // 
            miL2.Index = 6;
            miL2.Text = "-";
            // 
            // miProperties
            // 
            miProperties.Index = 7;
            miProperties.Text = "#Свойства";
            miProperties.Click += new System.EventHandler(miProperties_Click);
            // 
            // miTest
            // 
            miTest.Index = 8;
            miTest.Text = "#Тестировать";
            miTest.Click += new System.EventHandler(miTestRing_Click);
            // 
            // miL3
            // 
            miL3.Index = 9;
            miL3.Text = "-";
            // 
            // miRebuild
            // 
            miRebuild.Index = 10;
            miRebuild.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miByDevice,
            this.miByPlace,
            this.miByRoom});
            miRebuild.Text = "#Перестроить карту";
            // 
            // miByDevice
            // 
            miByDevice.Index = 0;
            miByDevice.Text = "#По устройствам";
            miByDevice.Click += new System.EventHandler(miRebuildUnits_Click);
            // 
            // miByPlace
            // 
            miByPlace.Index = 1;
            miByPlace.Text = "#По рабочим местам";
            miByPlace.Click += new System.EventHandler(miRebuildPlaces_Click);
            // 
            // miByRoom
            // 
            miByRoom.Index = 2;
            miByRoom.Text = "#По комнатам";
            miByRoom.Click += new System.EventHandler(miRebuildRooms_Click);
            // 
            // miSaveImage
            // 
            miSaveImage.Index = 11;
            miSaveImage.Text = "#Сохранить изображение слоя";
            miSaveImage.Click += new System.EventHandler(miSaveImage_Click);
            // 
            // miImportSettings
            // 
            miImportSettings.Index = 12;
            miImportSettings.Text = "#Импортировать настройки";
            miImportSettings.Click += new System.EventHandler(miImportSettings_Click);
            // 
            // miExportMapSettings
            // 
            miExportMapSettings.Index = 13;
            miExportMapSettings.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miExportMapJSON,
            this.miExportMapCSV});
            miExportMapSettings.Text = "#Экспортировать настройки карты";
            // 
            // miExportMapJSON
            // 
            miExportMapJSON.Index = 0;
            miExportMapJSON.Text = "#JSON-документ";
            miExportMapJSON.Click += new System.EventHandler(miExportJSON_Click);
            // 
            // miExportMapCSV
            // 
            miExportMapCSV.Index = 1;
            miExportMapCSV.Text = "#Файл экспорта данных (*.csv)";
            miExportMapCSV.Click += new System.EventHandler(miExportCSV_Click);
            // 
            // miExportLevelSettings
            // 
            miExportLevelSettings.Index = 14;
            miExportLevelSettings.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miExportLevelJSON,
            this.miExportLevelCSV});
            miExportLevelSettings.Text = "#Экспортировать настройки слоя";
            // 
            // miExportLevelJSON
            // 
            miExportLevelJSON.Index = 0;
            miExportLevelJSON.Text = "#JSON-документ";
            miExportLevelJSON.Click += new System.EventHandler(miExportJSON_Click);
            // 
            // miExportLevelCSV
            // 
            miExportLevelCSV.Index = 1;
            miExportLevelCSV.Text = "#Файл экспорта данных (*.csv)";
            miExportLevelCSV.Click += new System.EventHandler(miExportCSV_Click);
            // 
            // WPEditorControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(cbLevel);
            this.Controls.Add(pBox);
            this.Controls.Add(ScrollV);
            this.Controls.Add(panel1);
            this.Name = "WPEditorControl";
            this.Size = new System.Drawing.Size(690, 434);
            this.Load += new System.EventHandler(this.WPEditorControl_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WPEditorControl_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.WPEditorControl_KeyUp);

            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SchemeBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBox)).EndInit();
            ResumeLayout(false);
            }
        #endregion

        private void SetLanguage()
            {
            this.m_ActiveUserName = lanvaria.Objects.Lang.Get(m_LangPref + "defaulteditor", "Администратор"); //активный пользователь, если не задано не ПУСТО

            this.miUndo.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.cancel", "Отменить");

            this.miObjects.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.objects", "Объекты");
            this.miObjectAdd.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.add", "Добавить");
            this.miObjectDelete.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.delete", "Удалить");
            this.miObjectDeleteGroup.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.deletewithobjects", "Удалить с объектами");

            this.miLines.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.lines", "Связующие линии");
            this.miPointAdd.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.addlinenode", "Добавить узел");
            this.miPointDelete.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.deletelinenode", "Удалить узел");

            this.miArrange.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.arrange", "Выровнять");
            this.miHoriz.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.horizontal", "По горизонтали");
            this.miVert.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.vertical", "По вертикали");

            this.miLevels.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.levels", "Слои");
            this.miLevelCreate.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.levelcreate", "Создать новый");
            this.miLevelRename.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.levelrename", "Переименовать текущий");
            this.miLevelDelete.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.leveldelete", "Удалить текущий вместе с объектами");
            this.miLevelDeleteSimple.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.leveldeletesimple", "Удалить текущий, сохранив объекты");
            this.miMoveToLevel.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.levelmoveobjects", "Переместить выделенные в другой слой");

            this.miTest.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.test", "Тестировать");
            this.miRebuild.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.rebuildmap", "Перестроить карту");
            this.miByDevice.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.byunits", "По устройствам");
            this.miByPlace.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.byworkplaces", "По рабочим местам");
            this.miByRoom.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.byrooms", "По комнатам");

            this.miSaveImage.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.saveimage", "Сохранить изображение слоя");

            this.miImportSettings.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.importsettings", "Импортировать настройки");

            this.miExportMapSettings.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportmapsettings", "Экспортировать настройки карты");
            this.miExportMapJSON.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportjson", "JSON-документ");
            this.miExportMapCSV.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportcsv", "Файл экспорта данных (*.csv)");

            this.miExportLevelSettings.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportlevelsettings", "Экспортировать настройки слоя");
            this.miExportLevelJSON.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportjson", "JSON-документ");
            this.miExportLevelCSV.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.exportcsv", "Файл экспорта данных (*.csv)");

            this.miProperties.Text = lanvaria.Objects.Lang.Get(m_LangPref + "commands.properties", "Свойства");

            this.miAddSrv.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.server", "Сервер");
            this.miAddGate.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.gate", "IP шлюз");
            this.miAddComp.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.computer", "Компьютер");
            this.miAddFxs.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.fxs", "FXS телефон");
            this.miAddUsb.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.usb", "USB телефон");
            this.miAddSip.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.ip", "IP телефон");
            this.miAddVirt.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.wpc.virtual", "Виртуальный телефон");
            }

        private System.Drawing.Drawing2D.LinearGradientBrush GetGradientBrush(EObjectWPType type)
            {
            switch (type)
                {
                case EObjectWPType.wptypeServer:
                    return BrushBackObjectServer;

                case EObjectWPType.wptypeComputer:
                    return BrushBackObjectComputer;

                case EObjectWPType.wptypeAnalogPhone:
                    return BrushBackObjectAnalogPhone;

                case EObjectWPType.wptypeUSBPhone:
                    return BrushBackObjectUSBPhone;

                case EObjectWPType.wptypeIpPhone:
                    return BrushBackObjectIPPhone;
                }

            return null;
            }

        private Bitmap GetIconByType(CObjectWP obj, EObjectWPType objType, bool selected)
        {
            string iconName = "null";
            switch (objType)
            {
                case EObjectWPType.wptypeServer:
                    iconName = "WP_serverlarge";
                    break;

                case EObjectWPType.wptypeComputer:
                    iconName = "WP_computer2";
                    break;

                case EObjectWPType.wptypeAnalogPhone:
                    iconName = "WP_analogphone";
                    break;

                case EObjectWPType.wptypeUSBPhone:
                    iconName = "WP_usbphone";
                    break;

                case EObjectWPType.wptypeIpPhone:
                    iconName = "WP_ipphone";
                    break;

                case EObjectWPType.wptypeVirtualPhone:
                    iconName = "WP_virtualphone";
                    break;

                case EObjectWPType.wptypeSipGate:

                    iconName = "WP_gatelarge";

                    int res = 0;
                    int good = 0;
                    CObjectWPSipGate gate = obj as CObjectWPSipGate;
                    if (gate.RegType == ESipGateRegType.Unreg)
                        iconName += "COM";
                    else
                    {
                        for (int index = 0; index < gate.SipStreams.Count; ++index)
                        {
                            if (gate.SipStreams[index].LineType == ESipStreamLineType.In)
                                res++;
                            else
                                good++;
                        }

                        if (res > 3) { res = 3; }
                        if (good > 3) { good = 3; }

                        iconName += res.ToString() + good.ToString();
                    }
                    break;
            }

            if (selected)
                iconName += "_sel";

            return XmlResource.GetImageByName(iconName);
        }

        /// <summary>Перерисовать содержимое
        /// </summary>
        public void UpdateGDI()
        {
            DisposeGDIObjects();    //удаляем за собой
            CreateGDIObjects();     //делаем ресурсы
        }

        }
    }
