/*
 * Edits the general properties of a CCubeReport on a wizard-style page: name, description, group
 * folders, diagram type, data source type, joined-scale flag and auto-refresh interval. Assigning
 * CubeReport copies the report's values into the controls through RefreshData. ApplyChanges writes
 * the controls back into the same object, so the host sets Folders, then CubeReport, and calls
 * ApplyChanges before reading the report. The chosen groups live as semicolon-separated text in
 * cbxFolders: cbxFolders_QueryPopUp turns that text into check marks before the list opens, and
 * cbxFolders_OnCloseUp turns the check marks back into text. The Next and Cancel buttons, also
 * reachable by F2 and Esc, raise NextClick and CancelClick for the host.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace galriTra.CallCenter.Statistics
{
    public class CCStatisticsDiagramProperties : UserControl, IClientKeyDown, IClientControl
    {
        private galriTra.Controls.lanvariaTextEditDefaultValue2 txeName;
        private galriTra.Controls.lanvariaComboBox2 cbxDiagramType;
        private galriTra.Controls.lanvariaComboBox2 cbxFormingType;
        private galriTra.Controls.lanvariaButtonBar buttonBar;
        private System.ComponentModel.Container components = null;
        private PictureBox pbxImage;
        private lanvaria.UI.OMultilineEditor txeDescription;
        private galriTra.Controls.lanvariaCheckBox chkJoinedScale;
        private galriTra.Controls.lanvariaComboBox2 cbxAutoRefresh;
        private galriTra.Controls.lanvariaLabel lblGroup;
        private galriTra.Controls.lanvariaLabel lblName;
        private galriTra.Controls.lanvariaLabel lblDescr;
        private galriTra.Controls.lanvariaLabel lblType;
        private galriTra.Controls.lanvariaLabel lblFormType;
        private galriTra.Controls.lanvariaLabel lblAutoUpdate;
        private galriTra.Controls.lanvariaLabel lblFolder;
        private galriTra.Controls.lanvariaComboCheckSet cbxFolders;

        /// <summary>
        /// Report being edited; null until the host assigns CubeReport, and ApplyChanges writes
        /// into this same instance.
        /// </summary>
        private lanvaria.Objects.CCubeReport _CubeReport = null;

        // Свойство
        public lanvaria.Objects.CCubeReport CubeReport
        {
            get { return _CubeReport; }
            set
            {
                // Every assignment reloads all controls from the report; a null value is stored
                // but leaves the controls untouched, because RefreshData returns early.
                _CubeReport = value;
                this.RefreshData();
            }
        }

        /// <summary>
        /// Write-only: it rebuilds the folder checklist from scratch, with all items unchecked, so
        /// it must be set before CubeReport or the report's groups lose their check marks.
        /// </summary>
        public ArrayList Folders
        {
            set
            {
                // A null value leaves the list empty.
                this.cbxFolders.Items.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        object folder = value[i];
                        // Entries whose text is empty get no item, so {"Sales", "", "Support"}
                        // yields two items.
                        if (folder.ToString() != String.Empty)
                        {
                            galriTra.Controls.TreeSimpleItemInfo newitem = new galriTra.Controls.TreeSimpleItemInfo();
                            newitem.Checked = false;
                            newitem.Enabled = true;
                            newitem.Opened = true;
                            newitem.Parent = null;
                            newitem.Selected = false;
                            newitem.Text = folder.ToString();
                            newitem.Visible = true;

                            this.cbxFolders.Items.Add(newitem);
                        }
                    }
                }
            }
        }

        // Отменить.
        public event EventHandler CancelClick;

        // Вперед.
        public event EventHandler NextClick;


        //------------------------------------------------------------------------
        // Секция методов
        //------------------------------------------------------------------------

        // Префикс
        private string m_LangPref = "cli.modules.cc.stat.";

        // Конструктор
        public CCStatisticsDiagramProperties()
        {
            // Требуется для поддержки конструктора формы Windows Forms
            this.InitializeComponent();

            // Установка надписей
            this.SetLanguage();

            // Автообновление
            string s = "";
            // Each item pairs a value in seconds with its localized text. RefreshData matches the
            // report's TimerSec against these values, and ApplyChanges reads the seconds back from
            // Value; 0 stands for "off".
            this.cbxAutoRefresh.Properties.Items.Clear();
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.off", "Выключено");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(0, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.5sec", "5 секунд");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(5, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.10sec", "10 секунд");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(10, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.20sec", "20 секунд");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(20, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.30sec", "30 секунд");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(30, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.1min", "1 минута");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(60, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.3min", "3 минуты");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(180, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.5min", "5 минут");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(300, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.10min", "10 минут");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(600, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.30min", "30 минут");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(1800, s));
            s = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.1h", "1 час");
            this.cbxAutoRefresh.Properties.Items.Add(new galriTra.Controls.ComboItemInfo(3600, s));
            // Starts on "off" until RefreshData selects the report's interval.
            this.cbxAutoRefresh.SelectedIndex = 0;

            // Тема
            galriTra.Controls.EColorGroup colorG = galriTra.Controls.EColorGroup.Green;
            // All editors take the green colour group so the page matches its button bar.
            this.txeDescription.BorderColor = ClientColors.c_MainColor[(int)colorG];
            this.txeDescription.Font = this.Font;

            this.txeName.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)colorG];

            this.cbxDiagramType.UseColorGroup = true;
            this.cbxDiagramType.ColorGroup = colorG;
            this.cbxFormingType.UseColorGroup = true;
            this.cbxFormingType.ColorGroup = colorG;
            this.cbxAutoRefresh.UseColorGroup = true;
            this.cbxAutoRefresh.ColorGroup = colorG;
            this.cbxFolders.ColorGroup = colorG;
            this.chkJoinedScale.ColorGroup = colorG;

            // Значения по умолчанию в полях
            this.txeName.DefaultValue = lanvaria.Objects.Lang.Get(m_LangPref + "defaultreportname", "<Новая диаграмма>");
            this.txeName.DefaultValueForeColor = Color.Gray;

            // Overrides the designer value of true; the folder text is written explicitly by
            // RefreshData and cbxFolders_OnCloseUp.
            this.cbxFolders.ShouldUpdateText = false;

            // Добавление кнопок
            s = lanvaria.Objects.Lang.Get("cli.buttons.next", "Далее");
            // The final argument is the tag that buttonBar_OnButtonPressed receives: 1 means Next
            // and 2 means Cancel.
            this.buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "F2", Keys.F2, 1));
            s = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            this.buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "Esc", Keys.Escape, 2));
        }

        // Перегрузка метода Dispose для очистки списка компонентов.
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed when called from Dispose(), not from a
            // finalizer.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Texts and combo items prefixed with "#" are placeholders that
        /// SetLanguage replaces during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblGroup = new galriTra.Controls.lanvariaLabel();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.lblDescr = new galriTra.Controls.lanvariaLabel();
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.txeName = new galriTra.Controls.lanvariaTextEditDefaultValue2();
            this.cbxDiagramType = new galriTra.Controls.lanvariaComboBox2();
            this.cbxFormingType = new galriTra.Controls.lanvariaComboBox2();
            this.lblFormType = new galriTra.Controls.lanvariaLabel();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pbxImage = new System.Windows.Forms.PictureBox();
            this.txeDescription = new lanvaria.UI.OMultilineEditor();
            this.chkJoinedScale = new galriTra.Controls.lanvariaCheckBox();
            this.lblAutoUpdate = new galriTra.Controls.lanvariaLabel();
            this.cbxAutoRefresh = new galriTra.Controls.lanvariaComboBox2();
            this.lblFolder = new galriTra.Controls.lanvariaLabel();
            this.cbxFolders = new galriTra.Controls.lanvariaComboCheckSet();
            ((System.ComponentModel.ISupportInitialize)(this.txeName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxDiagramType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFormingType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxAutoRefresh.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFolders.Properties)).BeginInit();
            this.SuspendLayout();
            //
            // lblGroup
            //
            this.lblGroup.AutoSize = true;
            this.lblGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblGroup.Location = new System.Drawing.Point(16, 16);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new System.Drawing.Size(168, 16);
            this.lblGroup.TabIndex = 0;
            this.lblGroup.Text = "#Характеристики датаграммы:";
            //
            // lblName
            //
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.ForeColor = System.Drawing.Color.DimGray;
            this.lblName.Location = new System.Drawing.Point(28, 43);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(65, 16);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "#Название:";
            //
            // lblDescr
            //
            this.lblDescr.AutoSize = true;
            this.lblDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescr.ForeColor = System.Drawing.Color.DimGray;
            this.lblDescr.Location = new System.Drawing.Point(28, 99);
            this.lblDescr.Name = "lblDescr";
            this.lblDescr.Size = new System.Drawing.Size(66, 16);
            this.lblDescr.TabIndex = 2;
            this.lblDescr.Text = "#Описание:";
            //
            // lblType
            //
            this.lblType.AutoSize = true;
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.ForeColor = System.Drawing.Color.DimGray;
            this.lblType.Location = new System.Drawing.Point(28, 233);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(97, 16);
            this.lblType.TabIndex = 3;
            this.lblType.Text = "#Тип диаграммы:";
            //
            // txeName
            //
            this.txeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.txeName.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.txeName.DefaultValue = "";
            this.txeName.DefaultValueForeColor = System.Drawing.Color.LightGray;
            this.txeName.EditValue = "";
            this.txeName.EmptyValue = "";
            this.txeName.Location = new System.Drawing.Point(160, 40);
            this.txeName.MainColor = System.Drawing.Color.Empty;
            this.txeName.Name = "txeName";
            this.txeName.NormalForeColor = System.Drawing.Color.Black;
            this.txeName.Properties.AllowFocused = false;
            this.txeName.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txeName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.txeName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txeName.Properties.Appearance.ForeColor = System.Drawing.Color.LightGray;
            this.txeName.Properties.Appearance.Options.UseBackColor = true;
            this.txeName.Properties.Appearance.Options.UseBorderColor = true;
            this.txeName.Properties.Appearance.Options.UseFont = true;
            this.txeName.Properties.Appearance.Options.UseForeColor = true;
            this.txeName.Properties.AutoHeight = false;
            this.txeName.ReturnEmptyIfDefault = false;
            this.txeName.Size = new System.Drawing.Size(440, 19);
            this.txeName.TabIndex = 4;
            this.txeName.UseColorGroup = false;
            //
            // cbxDiagramType
            //
            this.cbxDiagramType.EditValue = "#График";
            this.cbxDiagramType.HighLightColor = System.Drawing.Color.FromArgb(223, 220, 183);
            this.cbxDiagramType.Location = new System.Drawing.Point(160, 230);
            this.cbxDiagramType.MainColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxDiagramType.Name = "cbxDiagramType";
            this.cbxDiagramType.Properties.AllowFocused = false;
            this.cbxDiagramType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxDiagramType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxDiagramType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxDiagramType.Properties.Appearance.Options.UseFont = true;
            this.cbxDiagramType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxDiagramType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxDiagramType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxDiagramType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxDiagramType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxDiagramType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxDiagramType.Properties.AutoHeight = false;
            this.cbxDiagramType.Properties.DropDownRows = 20;
            this.cbxDiagramType.Properties.Items.AddRange(new object[] {
                "#График",
                "#Точки",
                "#Шкала",
                "#Вертикальная шкала",
                "#Диаграмма",
                "#Плоскость",
                "#Соотношение",
                "#Таблица",
                "#Динамическая таблица"});
            this.cbxDiagramType.Properties.ShowPopupShadow = false;
            this.cbxDiagramType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxDiagramType.Size = new System.Drawing.Size(160, 19);
            this.cbxDiagramType.TabIndex = 6;
            this.cbxDiagramType.UseLeftDots = false;
            this.cbxDiagramType.SelectedIndexChanged += new System.EventHandler(this.cbxDiagramType_SelectedIndexChanged);
            //
            // cbxFormingType
            //
            this.cbxFormingType.EditValue = "#SQL-запрос";
            this.cbxFormingType.HighLightColor = System.Drawing.Color.FromArgb(223, 220, 183);
            this.cbxFormingType.Location = new System.Drawing.Point(160, 358);
            this.cbxFormingType.MainColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxFormingType.Name = "cbxFormingType";
            this.cbxFormingType.Properties.AllowFocused = false;
            this.cbxFormingType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxFormingType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxFormingType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxFormingType.Properties.Appearance.Options.UseFont = true;
            this.cbxFormingType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxFormingType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxFormingType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxFormingType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxFormingType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxFormingType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxFormingType.Properties.AutoHeight = false;
            this.cbxFormingType.Properties.DropDownRows = 20;
            this.cbxFormingType.Properties.Items.AddRange(new object[] {
                "#SQL-запрос",
                "#Хранимая процедура",
                "#Пользовательский"});
            this.cbxFormingType.Properties.ShowPopupShadow = false;
            this.cbxFormingType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxFormingType.Size = new System.Drawing.Size(160, 19);
            this.cbxFormingType.TabIndex = 7;
            this.cbxFormingType.UseLeftDots = false;
            //
            // lblFormType
            //
            this.lblFormType.AutoSize = true;
            this.lblFormType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFormType.ForeColor = System.Drawing.Color.DimGray;
            this.lblFormType.Location = new System.Drawing.Point(28, 361);
            this.lblFormType.Name = "lblFormType";
            this.lblFormType.Size = new System.Drawing.Size(116, 16);
            this.lblFormType.TabIndex = 8;
            this.lblFormType.Text = "#Тип формирования:";
            //
            // buttonBar
            //
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 9;
            this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
            //
            // pbxImage
            //
            this.pbxImage.BackColor = System.Drawing.Color.FromArgb(250, 251, 245);
            this.pbxImage.Location = new System.Drawing.Point(160, 254);
            this.pbxImage.Name = "pbxImage";
            this.pbxImage.Size = new System.Drawing.Size(158, 96);
            this.pbxImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbxImage.TabIndex = 10;
            this.pbxImage.TabStop = false;
            //
            // txeDescription
            //
            this.txeDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.txeDescription.MultilineText = "";
            this.txeDescription.Location = new System.Drawing.Point(160, 96);
            this.txeDescription.Name = "txeDescription";
            this.txeDescription.AcceptTab = true;
            this.txeDescription.BorderColor = System.Drawing.Color.FromArgb(192, 192, 0);
            this.txeDescription.Size = new System.Drawing.Size(440, 124);
            this.txeDescription.TabIndex = 11;
            //
            // chkJoinedScale
            //
            this.chkJoinedScale.ArrowsColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.chkJoinedScale.BlockCheckBoxes = false;
            this.chkJoinedScale.CheckByRow = true;
            this.chkJoinedScale.DisabledBackColor = System.Drawing.Color.FromArgb(248, 249, 250);
            this.chkJoinedScale.DisabledColor = System.Drawing.Color.FromArgb(248, 249, 250);
            this.chkJoinedScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chkJoinedScale.Gray = false;
            this.chkJoinedScale.GrayColor = System.Drawing.Color.FromArgb(234, 238, 242);
            this.chkJoinedScale.GrayText = "";
            this.chkJoinedScale.LeftMargin = 3;
            this.chkJoinedScale.Location = new System.Drawing.Point(336, 230);
            this.chkJoinedScale.MarkColor = System.Drawing.Color.FromArgb(192, 192, 0);
            this.chkJoinedScale.Name = "chkJoinedScale";
            this.chkJoinedScale.NotCheckedColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.chkJoinedScale.RectColor = System.Drawing.Color.FromArgb(192, 192, 0);
            this.chkJoinedScale.RectSize = 13;
            this.chkJoinedScale.SelColor = System.Drawing.Color.FromArgb(185, 197, 207);
            this.chkJoinedScale.Selected = false;
            this.chkJoinedScale.ShowUpDown = false;
            this.chkJoinedScale.Size = new System.Drawing.Size(240, 24);
            this.chkJoinedScale.TabIndex = 12;
            this.chkJoinedScale.Text = "#Единый масштаб значений";
            this.chkJoinedScale.TopMargin = 3;
            this.chkJoinedScale.WordWrap = false;
            //
            // lblAutoUpdate
            //
            this.lblAutoUpdate.AutoSize = true;
            this.lblAutoUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAutoUpdate.ForeColor = System.Drawing.Color.DimGray;
            this.lblAutoUpdate.Location = new System.Drawing.Point(28, 389);
            this.lblAutoUpdate.Name = "lblAutoUpdate";
            this.lblAutoUpdate.Size = new System.Drawing.Size(102, 16);
            this.lblAutoUpdate.TabIndex = 8;
            this.lblAutoUpdate.Text = "#Автообновление:";
            //
            // cbxAutoRefresh
            //
            this.cbxAutoRefresh.EditValue = "#Выключено";
            this.cbxAutoRefresh.HighLightColor = System.Drawing.Color.FromArgb(223, 220, 183);
            this.cbxAutoRefresh.Location = new System.Drawing.Point(160, 386);
            this.cbxAutoRefresh.MainColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxAutoRefresh.Name = "cbxAutoRefresh";
            this.cbxAutoRefresh.Properties.AllowFocused = false;
            this.cbxAutoRefresh.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxAutoRefresh.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxAutoRefresh.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxAutoRefresh.Properties.Appearance.Options.UseFont = true;
            this.cbxAutoRefresh.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxAutoRefresh.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxAutoRefresh.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxAutoRefresh.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxAutoRefresh.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
            this.cbxAutoRefresh.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxAutoRefresh.Properties.AutoHeight = false;
            this.cbxAutoRefresh.Properties.DropDownRows = 20;
            this.cbxAutoRefresh.Properties.ShowPopupShadow = false;
            this.cbxAutoRefresh.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxAutoRefresh.Size = new System.Drawing.Size(160, 19);
            this.cbxAutoRefresh.TabIndex = 7;
            this.cbxAutoRefresh.UseLeftDots = false;
            //
            // lblFolder
            //
            this.lblFolder.AutoSize = true;
            this.lblFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFolder.ForeColor = System.Drawing.Color.DimGray;
            this.lblFolder.Location = new System.Drawing.Point(28, 71);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(51, 16);
            this.lblFolder.TabIndex = 1;
            this.lblFolder.Text = "#Группа:";
            //
            // cbxFolders
            //
            this.cbxFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxFolders.AutoHeight = true;
            this.cbxFolders.AutoHeightMinS2 = false;
            this.cbxFolders.AutoWidth = true;
            this.cbxFolders.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.cbxFolders.EditValue = "";
            this.cbxFolders.Location = new System.Drawing.Point(160, 68);
            this.cbxFolders.Name = "cbxFolders";
            this.cbxFolders.PopupWindowHeight = 200;
            this.cbxFolders.Properties.AllowFocused = false;
            this.cbxFolders.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxFolders.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxFolders.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxFolders.Properties.Appearance.Options.UseFont = true;
            this.cbxFolders.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxFolders.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxFolders.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxFolders.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxFolders.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxFolders.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxFolders.Properties.AutoHeight = false;
            this.cbxFolders.Properties.PopupFormWidth = 200;
            this.cbxFolders.Properties.PopupSizeable = false;
            this.cbxFolders.Properties.ShowPopupCloseButton = false;
            this.cbxFolders.Properties.ShowPopupShadow = false;
            this.cbxFolders.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
            this.cbxFolders.ShouldUpdateText = true;
            this.cbxFolders.Size = new System.Drawing.Size(440, 19);
            this.cbxFolders.TabIndex = 13;
            this.cbxFolders.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
            this.cbxFolders.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxFolders_QueryPopUp);
            this.cbxFolders.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxFolders_OnCloseUp);
            //
            // CCStatisticsDiagramProperties
            //
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbxFolders);
            this.Controls.Add(this.chkJoinedScale);
            this.Controls.Add(this.txeDescription);
            this.Controls.Add(this.pbxImage);
            this.Controls.Add(this.buttonBar);
            this.Controls.Add(this.lblFormType);
            this.Controls.Add(this.cbxFormingType);
            this.Controls.Add(this.cbxDiagramType);
            this.Controls.Add(this.txeName);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblDescr);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.lblAutoUpdate);
            this.Controls.Add(this.cbxAutoRefresh);
            this.Controls.Add(this.lblFolder);
            this.Name = "CCStatisticsDiagramProperties";
            this.Size = new System.Drawing.Size(640, 480);
            ((System.ComponentModel.ISupportInitialize)(this.txeName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxDiagramType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFormingType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxAutoRefresh.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFolders.Properties)).EndInit();
            this.ResumeLayout(false);
        }


        /// <summary>
        /// Passes key presses from the main form to the button bar, so F2 and Esc work while focus
        /// is elsewhere.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.buttonBar.KeyDownFromMainForm(e);
        }


        //------------------------------------------------------------------------
        // Установка надписей
        //------------------------------------------------------------------------
        private void SetLanguage()
        {
            // Характеристики датаграммы:
            this.lblGroup.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.reportinfo", "Характеристики датаграммы:");
            // Название:
            this.lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.name", "Название:");
            // Описание:
            this.lblDescr.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.description", "Описание:");
            // Тип диаграммы:
            this.lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.type", "Тип диаграммы:");
            // <Выбор типа датаграммы>
            this.cbxDiagramType.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.linegraphic", "График");
            // Drops the designer's nine placeholder items. The eight entries added next define the
            // index contract shared with RefreshData, ApplyChanges and RefreshAfterTypeSelected: 0
            // line graph, 1 dots, 2 vertical histogram, 3 pie, 4 plane, 5 indicators, 6 table, 7
            // dynamic table.
            this.cbxDiagramType.Properties.Items.Clear();
            this.cbxDiagramType.Properties.Items.AddRange(new object[] { lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.linegraphic", "График"), lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.dots", "Точки"),
                                                                         lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.hystovert", "Вертикальная гистограмма"), lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.circlediagram", "Диаграмма"), lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.scale", "Плоскость"),
                                                                         lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.indicators", "Соотношение"), lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.table", "Таблица"), lanvaria.Objects.Lang.Get(m_LangPref + "diagramtypes.dynamictable", "Динамическая таблица") });
            // <Выбор типа формирования>
            this.cbxFormingType.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "formtypes.sql", "SQL-запрос");
            // Replaces the placeholders so that the positions match the ECubeReportType mapping in
            // RefreshData and ApplyChanges.
            this.cbxFormingType.Properties.Items.Clear();
            // The same rule applies to the source type list. Index 0 is SQL, 1 is stored
            // procedure and 2 the server's statistics.
            this.cbxFormingType.Properties.Items.AddRange(new object[] { lanvaria.Objects.Lang.Get(m_LangPref + "formtypes.sql", "SQL-запрос"), lanvaria.Objects.Lang.Get(m_LangPref + "formtypes.storedprocedure", "Хранимая процедура"), lanvaria.Objects.Lang.Get(m_LangPref + "formtypes.custom", "Пользовательский") });
            // Тип формирования:
            this.lblFormType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.formtype", "Тип формирования:");
            // Единый масштаб значений
            this.chkJoinedScale.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.singlescale", "Единый масштаб значений");
            // Автообновление:
            this.lblAutoUpdate.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.autorefresh", "Автообновление:");
            // Shows the "off" text before the constructor fills the interval list and selects
            // index 0.
            this.cbxAutoRefresh.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "refreshintervals.off", "Выключено");
            // Группа:
            this.lblFolder.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.groupfolder", "Группа:");
        }


        //------------------------------------------------------------------------
        // Обработчик события, возникающего, когда пользователь нажимает на кнопку в ButtonBar-е.
        //------------------------------------------------------------------------
        private void buttonBar_OnButtonPressed(object Tag)
        {
            // Выбор кнопки
            switch ((int)Tag)
            {
                // Далее
                case 1:
                    // Both events are raised with a null sender and null arguments, so handlers
                    // cannot rely on either.
                    if (NextClick != null)
                        NextClick.Invoke(null, null);
                    break;

                // Отмена
                case 2:
                    if (CancelClick != null)
                        CancelClick.Invoke(null, null);
                    break;

                // Any other tag is ignored.
                default:
                    return;
            }
        }


        //------------------------------------------------------------------------
        // Обновление свойств отчета.
        //------------------------------------------------------------------------
        private void RefreshData()
        {
            // Without a report there is nothing to show, and the controls keep their current
            // values.
            if (_CubeReport == null) return;

            // Имя
            this.txeName.Text = _CubeReport.Name;
            // Описание
            this.txeDescription.MultilineText = _CubeReport.Description;

            // Тип формирования
            if (_CubeReport.Type == lanvaria.Objects.ECubeReportType.SQL)
                this.cbxFormingType.SelectedIndex = 0;
            else if (_CubeReport.Type == lanvaria.Objects.ECubeReportType.StoredProcedure)
                this.cbxFormingType.SelectedIndex = 1;
            else
                this.cbxFormingType.SelectedIndex = 2;

            // Составляем список выбранных групп
            string[] folders = _CubeReport.Groups;
            // The Hashtable is used as a set of the report's non-empty group names; duplicate
            // names collapse into one key.
            Hashtable groups = new Hashtable();
            for (int i = 0; i < folders.Length; i++)
            {
                if (folders[i] != String.Empty)
                    groups[folders[i]] = true;
            }

            // Обновляем состояние чекбоксов
            for (int i = 0; i < this.cbxFolders.Items.Count; i++)
            {
                // Only names that already exist in the list are checked here. Names missing from
                // the list appear only in the text built below; cbxFolders_QueryPopUp adds them as
                // items when the list is opened.
                galriTra.Controls.TreeSimpleItemInfo item = this.cbxFolders.Items[i];
                if (groups.Contains(item.Text))
                    item.Checked = true;
            }

            // Обновление текста
            this.cbxFolders.RedrawFull();

            // Составляем текст
            string folderText = "";
            // Joins the report's groups into the text shown in the box: {"A", "B"} first gives ";
            // A; B", which TrimStart turns into "A; B".
            for (int i = 0; i < folders.Length; i++)
                folderText = folderText + "; " + folders[i];
            this.cbxFolders.Text = folderText.TrimStart(';', ' ');

            // Тип датаграммы
            int viewTypeItem = -1;
            // GrapfRoof and X2DGraphic both map to index 0, and ApplyChanges saves index 0 as
            // X2DGraphic. Any view type not listed leaves viewTypeItem at -1, and the combo keeps
            // its current selection.
            switch (_CubeReport.ViewType)
            {
                case lanvaria.Objects.EReportViewType.GrapfRoof:
                case lanvaria.Objects.EReportViewType.X2DGraphic:
                    viewTypeItem = 0;
                    break;
                case lanvaria.Objects.EReportViewType.XYScatterDiagram:
                    viewTypeItem = 1;
                    break;
                case lanvaria.Objects.EReportViewType.VerticalHistogram:
                    viewTypeItem = 2;
                    break;
                case lanvaria.Objects.EReportViewType.PieDiagram:
                    viewTypeItem = 3;
                    break;
                case lanvaria.Objects.EReportViewType.ScaleDiagram:
                    viewTypeItem = 4;
                    break;
                case lanvaria.Objects.EReportViewType.IndicatorDiagram:
                    viewTypeItem = 5;
                    break;
                case lanvaria.Objects.EReportViewType.Table:
                    viewTypeItem = 6;
                    break;
                case lanvaria.Objects.EReportViewType.DynamicTable:
                    viewTypeItem = 7;
                    break;
            }

            if (viewTypeItem >= 0)
                this.cbxDiagramType.SelectedIndex = viewTypeItem;

            // Autoupdate
            this.cbxAutoRefresh.SelectedItem = null;
            // Selects a freshly built item carrying the report's seconds. A non-negative
            // SelectedIndex afterwards is treated as "this interval is one of the presets".
            this.cbxAutoRefresh.SelectedItem = new galriTra.Controls.ComboItemInfo(_CubeReport.TimerSec, _CubeReport.TimerSec.ToString());
            if (this.cbxAutoRefresh.SelectedIndex >= 0) // Элемент есть в списке
            {
                // On a match, the list's own instance is selected again, so the preset's localized
                // text is shown instead of the bare number of seconds.
                galriTra.Controls.ComboItemInfo itemInfo = this.cbxAutoRefresh.Properties.Items[this.cbxAutoRefresh.SelectedIndex] as galriTra.Controls.ComboItemInfo;
                this.cbxAutoRefresh.SelectedItem = null;
                this.cbxAutoRefresh.SelectedItem = itemInfo;
            }
            else // Элемента нету
            {
                // Если таймер не используется.
                if (_CubeReport.TimerSec <= 0)
                {
                    // Zero or a negative value is shown as "off", index 0.
                    this.cbxAutoRefresh.SelectedIndex = 0;
                }
                // Если таймер используется
                else
                {
                    string txt = "";
                    // Builds the text for an interval that is not a preset. 45 gives "45 sec.". 90
                    // gives "1 min." because 90 / 60 is integer division. 5400 gives 5400 / 3600.0
                    // = 1.5, formatted as "1.5 h." with the current culture's decimal separator.
                    if (_CubeReport.TimerSec < 60)
                    {
                        string sec = lanvaria.Objects.Lang.Get(m_LangPref + "sec", "сек.");
                        txt = _CubeReport.TimerSec.ToString() + " " + sec;
                    }
                    else if (_CubeReport.TimerSec < 3600)
                    {
                        string min = lanvaria.Objects.Lang.Get(m_LangPref + "min", "мин.");
                        txt = (_CubeReport.TimerSec / 60).ToString() + " " + min;
                    }
                    else
                    {
                        string h = lanvaria.Objects.Lang.Get(m_LangPref + "hour", "ч.");
                        txt = (_CubeReport.TimerSec / 3600.0).ToString("#.##") + " " + h;
                    }
                    // The custom interval goes into EditValue only; it is not added to the item
                    // list.
                    this.cbxAutoRefresh.EditValue = new galriTra.Controls.ComboItemInfo(_CubeReport.TimerSec, txt);
                }
            }

            // Единый масштаб для X2DGraphic, да и  только для lineGraphic и dotsGraphic можно будет настраивать
            this.chkJoinedScale.Checked = _CubeReport.ViewTag > 0;

            // Brings the preview image and the joined-scale check box in line with the diagram
            // type chosen above.
            this.RefreshAfterTypeSelected();
        }


        //------------------------------------------------------------------------
        // Реализация интерфейса IClientControl
        //------------------------------------------------------------------------

        // Возникает при открытии вкладки
        public void ClientShow()
        {
        }

        // Возникает при закрытии вкладки
        public void ClientHide()
        {
        }


        //------------------------------------------------------------------------
        // Применить изменения
        //------------------------------------------------------------------------
        public void ApplyChanges()
        {
            // Имя
            _CubeReport.Name = this.txeName.Text;
            // Описание
            _CubeReport.Description = this.txeDescription.MultilineText;
            // Тип формирования
            switch (this.cbxFormingType.SelectedIndex)
            {
                // A SelectedIndex of -1 leaves the report's Type unchanged.
                case 0: _CubeReport.Type = lanvaria.Objects.ECubeReportType.SQL; break;
                case 1: _CubeReport.Type = lanvaria.Objects.ECubeReportType.StoredProcedure; break;
                case 2: _CubeReport.Type = lanvaria.Objects.ECubeReportType.Statistic; break;
            }

            // Составление списка групп
            Regex regEx = new Regex(@"\s*;\s*");
            // Parses the text the user may have typed. "B ; A;;" is trimmed to "B ; A" and split
            // by the regex into "B" and "A"; after sorting and joining this becomes "A; B".
            string[] folders = regEx.Split(this.cbxFolders.Text.Trim(';', ' '));
            ArrayList angs = new ArrayList();
            for (int i = 0; i < folders.Length; i++)
            {
                if (folders[i] != String.Empty)
                    angs.Add(folders[i]);
            }
            // ArrayList.Sort compares the strings with the default, culture-sensitive comparer, so
            // the saved group order does not depend on the order of entry.
            angs.Sort();

            string folderText = "";
            for (int i = 0; i < angs.Count; i++)
            {
                string folder = (string)angs[i];
                folderText = folderText + "; " + folder;
            }
            // Stored as a single "; "-separated string, with the leading separator removed.
            _CubeReport.GroupName = folderText.TrimStart(';', ' ');

            // Тип датаграммы
            lanvaria.Objects.EReportViewType viewType = lanvaria.Objects.EReportViewType.VBDiagram;
            // With no selection (-1), the VBDiagram default set above is what gets saved.
            switch (this.cbxDiagramType.SelectedIndex)
            {
                case 0: viewType = lanvaria.Objects.EReportViewType.X2DGraphic; break;
                case 1: viewType = lanvaria.Objects.EReportViewType.XYScatterDiagram; break;
                case 2: viewType = lanvaria.Objects.EReportViewType.VerticalHistogram; break;
                case 3: viewType = lanvaria.Objects.EReportViewType.PieDiagram; break;
                case 4: viewType = lanvaria.Objects.EReportViewType.ScaleDiagram; break;
                case 5: viewType = lanvaria.Objects.EReportViewType.IndicatorDiagram; break;
                case 6: viewType = lanvaria.Objects.EReportViewType.Table; break;
                case 7: viewType = lanvaria.Objects.EReportViewType.DynamicTable; break;
            }
            // GrapfRoof read by RefreshData is saved back as X2DGraphic, since both share index 0.
            _CubeReport.ViewType = viewType;

            // Единый масштаб для X2DGraphic, да и для всего только для lineGraphic и dotsGraphic можно будет настраивать
            _CubeReport.ViewTag = this.chkJoinedScale.Checked ? 1 : 0;

            // Autoupdate
            _CubeReport.TimerSec = (int)(this.cbxAutoRefresh.SelectedItem as galriTra.Controls.ComboItemInfo).Value;
        }

        //------------------------------------------------------------------------
        // Выбран другой тип диаграммы
        //------------------------------------------------------------------------
        private void cbxDiagramType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the preview and the check box in sync while the user changes the type.
            this.RefreshAfterTypeSelected();
        }


        private void RefreshAfterTypeSelected()
        {
            string xmlResSmall = "";
            // Uses the same index order as SetLanguage's diagram type list.
            switch (this.cbxDiagramType.SelectedIndex)
            {
                case 0: xmlResSmall = "STAT_small_fool"; break;
                case 1: xmlResSmall = "STAT_small_roof"; break;
                case 2: xmlResSmall = "STAT_small_verthysto"; break;
                case 3: xmlResSmall = "STAT_small_diagram"; break;
                case 4: xmlResSmall = "STAT_small_plane"; break;
                case 5: xmlResSmall = "STAT_small_indicator"; break;
                case 6: xmlResSmall = "STAT_small_table"; break;
                // Table and dynamic table share one preview image.
                case 7: xmlResSmall = "STAT_small_table"; break;
                default: xmlResSmall = ""; break;
            }

            // With no selection (-1) the preview is cleared instead of loading a resource.
            if (xmlResSmall != "")
                this.pbxImage.Image = lanvaria.Objects.XmlResource.GetImageByName(xmlResSmall);
            else
                this.pbxImage.Image = null;

            int sel = this.cbxDiagramType.SelectedIndex;
            // The joined-scale option is shown only for the line graph and dots types.
            // ApplyChanges still saves its checked state while it is hidden.
            this.chkJoinedScale.Visible = sel == 0 || sel == 1;
        }


        //------------------------------------------------------------------------
        // Перед открытием списка групп
        //------------------------------------------------------------------------
        private void cbxFolders_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Составляем список выбранных групп
            Regex regEx = new Regex(@"\s*;\s*");
            // Reads the current text so that names typed by hand become check marks before the
            // list opens.
            string[] oldFolders = regEx.Split(this.cbxFolders.Text.Trim(';', ' '));
            Hashtable folders = new Hashtable();
            for (int i = 0; i < oldFolders.Length; i++)
            {
                if (oldFolders[i] != String.Empty)
                    folders[oldFolders[i]] = true;
            }

            // Проверяем оставшиеся группы. Удаляем отсутствующие.
            Hashtable groups = new Hashtable();
            // Walks backwards so that RemoveAt does not shift items that have not been visited
            // yet.
            for (int i = this.cbxFolders.Items.Count - 1; i >= 0; i--)
            {
                galriTra.Controls.TreeSimpleItemInfo group = this.cbxFolders.Items[i];
                group.Checked = folders.Contains(group.Text);

                // Items carrying a SubText, such as those added below for new names, are removed
                // once their name is no longer in the text. All other items stay, checked or not.
                if (group.SubText != String.Empty && !group.Checked)
                    this.cbxFolders.Items.RemoveAt(i);
                else
                    groups[group.Text] = group;
            }

            // Выбранные, но отсутствующие группы
            for (int i = 0; i < oldFolders.Length; i++)
            {
                // A name that is in the text but not in the list is added as a checked grey item
                // marked as new, so it can be unchecked in the popup like any other group.
                if (oldFolders[i] != String.Empty && !groups.Contains(oldFolders[i]))
                {
                    galriTra.Controls.TreeSimpleItemInfo group = new galriTra.Controls.TreeSimpleItemInfo();
                    group.Checked = true;
                    group.Text = oldFolders[i];
                    group.SubText = lanvaria.Objects.Lang.Get(m_LangPref + "newgroupsub", "* новая");
                    group.Parent = null;
                    group.Selected = false;
                    group.Visible = true;
                    group.Color = Color.Gray;
                    group.ForeColor = Color.Gray;

                    this.cbxFolders.Items.Add(group);
                }
            }

            // Обновление текста
            this.cbxFolders.RedrawFull();
        }

        // Закрыли список групп
        private void cbxFolders_OnCloseUp(object sender, EventArgs e)
        {
            // Rebuilds the text from the checked items in list order: items A (checked), B, C
            // (checked) give "A; C". This is the text that ApplyChanges parses later.
            string folderText = "";
            for (int i = 0; i < this.cbxFolders.Items.Count; i++)
            {
                galriTra.Controls.TreeSimpleItemInfo item = this.cbxFolders.Items[i];
                if (item.Checked)
                    folderText = folderText + "; " + item.Text;
            }
            this.cbxFolders.Text = folderText.TrimStart(';', ' ');
        }
    }
}
