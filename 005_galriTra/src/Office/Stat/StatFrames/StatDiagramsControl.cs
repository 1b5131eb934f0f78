/*
 * Shows call statistics as a histogram or a circle diagram, built from rows that
 * ClientStatic.CP.OfficeStat_GetData returns for a stored StatFilter and for the mode and value
 * chosen in two combo boxes. ApplyFilter normally fetches on a background thread. That thread is
 * guarded by lock, thread, owner and notification state kept in ClientStatic and shared with other
 * statistics controls. When asynchronous mode is off, it fetches through RefreshData on the
 * calling thread instead. The worker passes its rows back with BeginInvoke, and RefreshData turns
 * each row into a labelled chart item. Double-clicking an item raises DiagramDblClick with a
 * narrowed copy of the filter, and the context menu saves the visible chart as JPEG.
 */
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Controls;
using static galriTra.Controls.CProperties;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace galriTra.Office.Stat.StatFrames
{
    ///<summary>Представляет элемент управления Диаграммы статистики.</summary>
    public class StatDiagramsControl : UserControl, IStatControl
    {
        /// <summary>Событие, возникающее при необходимости показа деталей статистики (IStatControl).<para>Требует отображения диалога "Детали статистики" с последующим вызовом FilterDetailControl.ApplyFilter.</para></summary>
        public event FilterDetailEventHandler DiagramDblClick;


        /// <summary>
        /// Требуется дизайнеру для поддержки переменной среды состояния.
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Верхняя панель контролов.
        /// </summary>
        private Panel pnlTop;

        /// <summary>
        /// Клиентская область.
        /// </summary>
        private Panel pnlClient;

        /// <summary>
        /// Гистограмма.
        /// </summary>
        private lanvariaHistogramm ahgInfo;

        /// <summary>
        /// Левая панелька.
        /// </summary>
        private Panel pnlLeft;

        /// <summary>
        /// Правая панелька.
        /// </summary>
        private Panel pnlRight;

        /// <summary>
        /// Круговая диаграмма.
        /// </summary>
        private lanvariaCircleDiagramm acdInfo;

        /// <summary>
        /// Комбобокс "Вид: ...".
        /// </summary>
        private lanvariaComboBox2 cbxView;

        /// <summary>
        /// Кнопка "Показать".
        /// </summary>
        private lanvariaButton btnShow;

        /// <summary>
        /// Комбобокс "Показатель: ...".
        /// </summary>
        private lanvariaComboBox2 cbxShowing;

        /// <summary>
        /// Контекстное меню.
        /// </summary>
        private ContextMenu contextMenu1;

        /// <summary>
        /// Отметка меню "Экспортировать".
        /// </summary>
        private MenuItem mniExport;

        /// <summary>
        /// "Лейбл фильтра 2"
        /// </summary>
        private lanvariaLabel lblFilter2;

        /// <summary>
        /// "Лейбл фильтра
        /// 1".
        /// </summary>
        private lanvariaLabel lblFilter1;

        /// <summary>
        /// Наращиваемый фильтр статистики.
        /// </summary>
        private StatFilter m_Filter;

        /// <summary>
        /// Правая панель вертикального разделителя полей.
        /// </summary>
        private Panel pnlVert2;

        /// <summary>
        /// Левая панель вертикального разделителя полей.
        /// </summary>
        private Panel pnlVert1;

        /// <summary>
        /// Цветовая гамма контрола.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Standard;

        /// <summary>
        /// Были ли когда-нибудь выведены данные.
        /// </summary>
        private bool m_ShownData = false;

        /// <summary>
        /// Использовать асинхронный режим работы с сервером (устанавливает значение внутренней переменной).<para>Если используется асинхронное соединение с СР, то результаты извлекаются в отдельном потоке выполнения.</para><para>Если используется синхронное соединение, то результаты извлекаются главным потоком приложения.</para></summary>
        private bool m_ApplyAsync = true;

        /// <summary>
        /// Владелец внутреннего запроса.
        /// </summary>
        private Guid m_QueryOwnerId = new Guid("765DFBEC-DC45-4C32-A1D2-C724F338DF90");


        /// <summary>Создает новый элемент <see cref="StatDiagramsControl"/>.</summary>
        public StatDiagramsControl()
        {
            // InitializeComponent must run first, because SetLanguage and the colour assignments
            // below touch the controls it creates. SetLanguage then replaces the "#"-prefixed
            // placeholder texts set by the designer.
            InitializeComponent();
            SetLanguage();

            // m_ColorGroup is cast to int and used as an index into the ClientColors arrays,
            // overriding the colours the designer assigned to the top panel and both separator
            // strips.
            pnlTop.BackColor = ClientColors.c_FilterPanelLevel2[(int)m_ColorGroup];
            pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            //objects
            btnShow.UseColorGroup = true;
            // The designer left UseColorGroup off for the button. Here it is switched on and given
            // the same group as the panels, as are both combo boxes below.
            btnShow.ColorGroup = m_ColorGroup;
            lblFilter1.ForeColor = lblFilter2.ForeColor = Color.Gray;
            cbxShowing.UseColorGroup = true;
            cbxShowing.ColorGroup = m_ColorGroup;
            cbxView.UseColorGroup = true;
            cbxView.ColorGroup = m_ColorGroup;
        }

        /// <summary>
        /// Очищает все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child controls are released
            // through base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlVert2 = new System.Windows.Forms.Panel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.cbxView = new galriTra.Controls.lanvariaComboBox2();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxShowing = new galriTra.Controls.lanvariaComboBox2();
            this.pnlVert1 = new System.Windows.Forms.Panel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mniExport = new System.Windows.Forms.MenuItem();
            this.acdInfo = new galriTra.Controls.lanvariaCircleDiagramm();
            this.ahgInfo = new galriTra.Controls.lanvariaHistogramm();
            this.pnlTop.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).BeginInit();
            this.pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxShowing.Properties)).BeginInit();
            this.pnlClient.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            this.pnlTop.Controls.Add(this.pnlRight);
            this.pnlTop.Controls.Add(this.pnlLeft);
            this.pnlTop.Controls.Add(this.btnShow);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(640, 36);
            this.pnlTop.TabIndex = 0;
            this.pnlTop.Resize += new System.EventHandler(this.pnlTop_Resize);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.cbxView);
            this.pnlRight.Controls.Add(this.lblFilter2);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 36);
            this.pnlRight.TabIndex = 1;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 24);
            this.pnlVert2.TabIndex = 4;
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter2.Location = new System.Drawing.Point(8, 11);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(34, 16);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Вид:";
            // 
            // cbxView
            // 
            this.cbxView.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.cbxView.EditValue = "";
            this.cbxView.HighLightColor = Color.Empty;
            this.cbxView.Location = new System.Drawing.Point(124, 8);
            this.cbxView.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxView.Name = "cbxView";
            this.cbxView.Properties.AllowFocused = false;
            this.cbxView.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxView.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxView.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxView.Properties.Appearance.Options.UseFont = true;
            this.cbxView.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxView.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxView.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxView.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxView.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxView.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxView.Properties.AutoHeight = false;
            this.cbxView.Properties.DropDownRows = 20;
            this.cbxView.Properties.Items.AddRange(new object[] {
            "#По дням",
            "#По часам",
            "#По номерам",
            "#По сотрудникам"});
            this.cbxView.Properties.ShowPopupShadow = false;
            this.cbxView.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxView.Size = new System.Drawing.Size(108, 19);
            this.cbxView.TabIndex = 4;
            this.cbxView.UseLeftDots = false;
            this.cbxView.SelectedIndexChanged += new System.EventHandler(this.cbxView_SelectedIndexChanged);
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.cbxShowing);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 36);
            this.pnlLeft.TabIndex = 0;
            // 
            // cbxShowing
            // 
            this.cbxShowing.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.cbxShowing.EditValue = "#Общее число звонков";
            this.cbxShowing.HighLightColor = Color.Empty;
            this.cbxShowing.Location = new System.Drawing.Point(124, 8);
            this.cbxShowing.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxShowing.Name = "cbxShowing";
            this.cbxShowing.Properties.AllowFocused = false;
            this.cbxShowing.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxShowing.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxShowing.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxShowing.Properties.Appearance.Options.UseFont = true;
            this.cbxShowing.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxShowing.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxShowing.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxShowing.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxShowing.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxShowing.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxShowing.Properties.AutoHeight = false;
            this.cbxShowing.Properties.DropDownRows = 10;
            this.cbxShowing.Properties.Items.AddRange(new object[] {
            "#Общее число звонков",
            "#Число обслуженных вызовов",
            "#Число пропущенных вызовов",
            "#Число переведенных вызовов",
            "#Запрос помощи супервизора",
            "#Время на перерывы",
            "#Время поствызывной обработки",
            "#Общая продолжительность",
            "#Средняя продолжительность",
            "#Степень загрузки"});
            this.cbxShowing.Properties.ShowPopupShadow = false;
            this.cbxShowing.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxShowing.Size = new System.Drawing.Size(108, 19);
            this.cbxShowing.TabIndex = 5;
            this.cbxShowing.UseLeftDots = false;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 24);
            this.pnlVert1.TabIndex = 3;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(76, 16);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Показатель:";
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(244)))), ((int)(((byte)(233)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.btnShow.BackColorPressedBorder = Color.Empty;
            this.btnShow.BackColorPressedBottom = Color.Empty;
            this.btnShow.BackColorPressedTop = Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Standard;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(512, 6);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 0;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlClient
            // 
            this.pnlClient.BackColor = System.Drawing.Color.White;
            this.pnlClient.ContextMenu = this.contextMenu1;
            this.pnlClient.Controls.Add(this.acdInfo);
            this.pnlClient.Controls.Add(this.ahgInfo);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 36);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(640, 364);
            this.pnlClient.TabIndex = 1;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniExport});
            // 
            // mniExport
            // 
            this.mniExport.Index = 0;
            this.mniExport.Text = "#Экспортировать";
            this.mniExport.Click += new System.EventHandler(this.mniExport_Click);
            // 
            // acdInfo
            // 
            this.acdInfo.BackColor = Color.White;
            this.acdInfo.CaptionText = "";
            this.acdInfo.ColorBorder = Color.White;
            this.acdInfo.ColorBoxBorder = Color.DimGray;
            this.acdInfo.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.acdInfo.ColorText = Color.Gray;
            this.acdInfo.DiscWidthCoef = 0.06F;
            this.acdInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.FontText = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.Location = new System.Drawing.Point(376, 56);
            this.acdInfo.Name = "acdInfo";
            this.acdInfo.RadiusCoef = 0.7F;
            this.acdInfo.ShowCaption = true;
            this.acdInfo.ShowLegend = true;
            this.acdInfo.ShowSignatures = true;
            this.acdInfo.Size = new System.Drawing.Size(200, 176);
            this.acdInfo.StartAngle = 20F;
            this.acdInfo.TabIndex = 1;
            this.acdInfo.Visible = false;
            this.acdInfo.Z_Angle = 65F;
            this.acdInfo.OnItemDblClicked += new galriTra.Controls.ItemSelected_handler(this.acdInfo_OnItemDblClicked);
            // 
            // ahgInfo
            // 
            this.ahgInfo.BackColor = Color.White;
            this.ahgInfo.BottomOffset = 30F;
            this.ahgInfo.CaptionText = "";
            this.ahgInfo.ColorBorder = Color.White;
            this.ahgInfo.ColorBoxBorder = Color.DimGray;
            this.ahgInfo.ColorCoordinatesLine = Color.Green;
            this.ahgInfo.ColorGrid = Color.LightGray;
            this.ahgInfo.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.ahgInfo.ColorMain2 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.ahgInfo.ColorMain3 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.ahgInfo.ColorMain4 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.ahgInfo.ColorMain5 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.ahgInfo.ColorText = Color.Gray;
            this.ahgInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontCoord = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontText = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.JoinedScale = true;
            this.ahgInfo.LeftRightFieldCoef = 2F;
            this.ahgInfo.LighterPercent = 20;
            this.ahgInfo.Location = new System.Drawing.Point(40, 56);
            this.ahgInfo.Name = "ahgInfo";
            this.ahgInfo.ShowCaption = true;
            this.ahgInfo.Size = new System.Drawing.Size(224, 176);
            this.ahgInfo.TabIndex = 0;
            this.ahgInfo.Type = galriTra.Controls.EHistogrammType.Vertical;
            this.ahgInfo.Visible = false;
            this.ahgInfo.WidthEmptyToBoxCoef = 1.3F;
            this.ahgInfo.OnItemDblClicked += new galriTra.Controls.ItemSelectedHistogramm_handler(this.ahgInfo_OnItemDblClicked);
            // 
            // StatDiagramsControl
            // 
            this.Controls.Add(this.pnlClient);
            this.Controls.Add(this.pnlTop);
            this.Name = "StatDiagramsControl";
            this.Size = new System.Drawing.Size(640, 400);
            this.VisibleChanged += new System.EventHandler(this.StatDiagramsControl_VisibleChanged);
            this.Load += new System.EventHandler(this.StatDiagramsControl_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).EndInit();
            this.pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxShowing.Properties)).EndInit();
            this.pnlClient.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion


        ///<summary>Устанавливает язык элемента управления согласно текущим установкам языка.<para>Вызывается автоматически при конструировании элемента и изменении текущего языка.</para></summary>
        private void SetLanguage()
        {
            // Each Lang.Get call pairs a language key with the Russian text passed as its second
            // argument.
            lblFilter2.Text = Lang.Get("cli.filter.view", "Вид:");
            lblFilter1.Text = Lang.Get("cli.filter.indicator", "Показатель:");
            btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
            mniExport.Text = Lang.Get("cli.modules.office.stat.commands.export", "Экспортировать");
            //ComboBox
            cbxView.Properties.Items.Clear();
            // These items are plain strings. The Load handler later clears them and adds
            // StatViewMode objects, and the casts in RefreshData, RefreshThreadFunc and the
            // double-click handlers rely on those objects.
            cbxView.Properties.Items.AddRange(new object[] { 
                        Lang.Get("cli.modules.office.stat.sets.dmode.bydays", "По дням"),
                        Lang.Get("cli.modules.office.stat.sets.dmode.byhours", "По часам"),
                        Lang.Get("cli.modules.office.stat.sets.dmode.bynumbers", "По номерам"),
                        Lang.Get("cli.modules.office.stat.sets.dmode.byusers", "По сотрудникам") });

            // The editor text is set to the first indicator before the list is rebuilt. The Load
            // handler later replaces this ten-item list with four StatViewValue items and selects
            // index 0.
            cbxShowing.EditValue = Lang.Get("cli.modules.office.stat.sets.dvalue.totalcallcount", "Общее число звонков");
            cbxShowing.Properties.Items.Clear();
            cbxShowing.Properties.Items.AddRange(new object[] { 
                        Lang.Get("cli.modules.office.stat.sets.dvalue.totalcallcount", "Общее число звонков"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.handledcallcount", "Число обслуженных вызовов"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.missedcallcount", "Число пропущенных вызовов"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.flashedcallcount", "Число переведенных вызовов"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.spvhelpcount", "Запрос помощи супервизора"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.lunchtime", "Время на перерывы"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.posttime", "Время поствызывной обработки"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.commonlength", "Общая продолжительность"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.averagelength", "Средняя продолжительность"),
                        Lang.Get("cli.modules.office.stat.sets.dvalue.loadlevel", "Степень загрузки") });

        }

        #region Методы IStatControl
        ///<summary>Если данные ранее не извлекались, то инициирует извлечение данных с заданными параметрами (IStatControl).<para>Используйте <see cref="ApplyFilter"/> для принудительного извлечения.</para></summary>
        public void ApplyFilterIfEmpty(StatFilter filter)
        {
            // m_ShownData becomes true on the first RefreshData call, even when that fetch failed
            // and left the chart empty. After any display, this method does nothing.
            if (m_ShownData) return;
            ApplyFilter(filter);
        }

        ///<summary>Извлекает данные с заданными параметрами (IStatControl).<para>Принудительно инициирует извлечение данных с заданными параметрами.</para></summary>
        public void ApplyFilter(StatFilter filter)
        {
            if (m_ApplyAsync)
            {
                // lWasLocked records whether Monitor.Enter actually took the lock, so the finally
                // block releases it only in that case.
                bool lWasLocked = false;
                try
                {
                    // The lock object lives in ClientStatic, so every control using it serializes
                    // the check and start of the single shared background query.
                    Monitor.Enter(ClientStatic.StatDbAsync_LockObject, ref lWasLocked);
                    // A non-null thread means a query is running. RefreshThreadFunc sets the
                    // reference back to null in its finally block once it ends.
                    if (ClientStatic.StatDbAsync_Thread != null)
                    {
                        #region Тема уже запущена (от этой формы или от любой другой)
                        string lMsg = null;
                        string lCaption = "";
                        // m_QueryOwnerId is a literal GUID, so this match holds for any
                        // StatDiagramsControl instance, not only the one that started the query.
                        if (ClientStatic.StatDbAsync_QueryOwner == this.m_QueryOwnerId)
                        {//Тема уже запущена от этой формы
                            lMsg = "Расчет уже запущен. Дождитесь завершения или остановите операцию.";
                            lCaption = Lang.Get("cli.modules.office.stat.notify.queryalreadyrunning", lMsg);
                            // Notifications replace each other: the stored id is hidden first, and
                            // the id of the new notification is stored. This pattern recurs
                            // wherever a notification is shown.
                            ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                            ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(lCaption);
                            return;   //Выходим
                        }
                        else
                        {//Тема уже запущена от другого запроса (может быть и другого объекта)
                            lMsg = "Расчет уже запущен в фоновом режиме. Прервать?";
                            lMsg = Lang.Get("cli.modules.office.stat.notify.queryabortrequest", lMsg);
                            // Only an explicit Yes goes on to abort the running query. Any other
                            // answer returns without touching m_Filter or starting a new thread.
                            if (lanvariaMB.ShowQuestion(lMsg) != DialogResult.Yes)
                            {
                                ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                                ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(lCaption);
                                return;   //Выходим
                            }
                            ClientStatic.StatDbAsync_AbortThread();
                        }
                        #endregion
                    }
                    // The filter is stored before the thread starts, because RefreshThreadFunc
                    // reads m_Filter instead of receiving it as an argument.
                    m_Filter = filter;  //store

                    #region Делаем неактивными некоторые контролы
                    this.MakeDisableControl();
                    #endregion

                    #region Запускаем тему
                    // The event is reset before Start so that a waiter cannot see a signal left
                    // from an earlier run. The worker sets it again as its first step.
                    ClientStatic.StatDbAsync_ThreadStartEvent.Reset();

                    ClientStatic.StatDbAsync_Thread = new Thread(RefreshThreadFunc);
                    // Marked as a background thread so that a pending query does not keep the
                    // process alive when the application exits.
                    ClientStatic.StatDbAsync_Thread.IsBackground = true;
                    ClientStatic.StatDbAsync_Thread.Start();

                    // The owner is recorded while the lock is still held. Any other ApplyFilter
                    // call that sees the new thread therefore also sees this owner id.
                    ClientStatic.StatDbAsync_QueryOwner = m_QueryOwnerId;

                    string informMsg = "Производится выборка данных";
                    informMsg = Lang.Get("cli.modules.office.stat.notify.querystarted", informMsg);
                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(informMsg);
                    #endregion
                }
                finally
                {
                    // The lock is released even if starting the thread or showing a notification
                    // throws.
                    if (lWasLocked) Monitor.Exit(ClientStatic.StatDbAsync_LockObject);
                }
            }
            else //used in Sync mode only (may caused UI hang)
            {
                // Synchronous path: the caller blocks until OfficeStat_GetData returns and the
                // charts are redrawn.
                m_Filter = filter;
                RefreshData(null);
            }
        }

        ///<summary>Если процесс извлечения данных запущен, производит его отмену (IStatControl).<para>Используется для отмены извлечения данных в фоновом режиме.</para></summary>
        public bool CancelRefresh()
        {
            // In synchronous mode no abort is attempted and false is returned. In asynchronous
            // mode the result follows whatever StatDbAsync_AbortThread reports.
            if (m_ApplyAsync && ClientStatic.StatDbAsync_AbortThread())
            {
                // Posted with BeginInvoke rather than called directly, the same way the worker
                // thread restores the controls when it ends.
                this.BeginInvoke(new MethodInvoker(UndoDisableControl));
                string informMsg = @"Выборка данных прервана";
                informMsg = Lang.Get("cli.modules.office.stat.notify.queryaborted", informMsg);
                ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(informMsg);
                return true;
            }
            return false;
        }
        #endregion Методы IStatControl


        #region Асинхронная выборка данных

        ///<summary>Функция работы асинхронного потока выборки данных по статистике.</summary>
        public void RefreshThreadFunc()
        {
            try
            {
                try
                {
                    // Signals the event that ApplyFilter reset just before Start, marking that the
                    // worker is running.
                    ClientStatic.StatDbAsync_ThreadStartEvent.Set();

                    // The worker reads the combo selections itself. The casts require the
                    // StatViewMode and StatViewValue items added in the Load handler.
                    ArrayList lData = ClientStatic.CP.OfficeStat_GetData(
                        m_Filter, ((StatViewMode)cbxView.SelectedItem).ViewMode, ((StatViewValue)cbxShowing.SelectedItem).ViewValue);

                    // The rows are queued to the control's thread and RefreshData runs there
                    // later. The "finished" notification below can therefore appear before the
                    // charts are redrawn.
                    this.BeginInvoke(new RefreshDataInvokerAL(RefreshData), lData);

                    string informMsg = "Выборка данных завершена";
                    informMsg = Lang.Get("cli.modules.office.stat.notify.queryfinished", informMsg);
                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(informMsg);
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    // Any failure other than an abort is logged. No rows are posted, so the charts
                    // keep their previous contents.
                    ClientStatic.Log(ex);
                }
                finally
                {
                    // Clearing the shared reference lets the next ApplyFilter start without a
                    // prompt. It runs after success, failure or abort alike.
                    ClientStatic.StatDbAsync_Thread = null; //reset handled at the end!
                    this.BeginInvoke(new MethodInvoker(UndoDisableControl));
                }
            }
            catch (Exception ex)
            {
                // Catches whatever the finally block throws, such as BeginInvoke on a control
                // whose window handle no longer exists, so no exception leaves the thread.
                ClientStatic.Log(ex); //на всякий пожарный
            }
        }

        #endregion Асинхронная выборка данных


        #region Управление видимостью контролов (скрытие/активация)

        ///<summary>Отключает контролы.</summary>
        private void MakeDisableControl()
        {
        }

        ///<summary>Включает контролы.</summary>
        private void UndoDisableControl()
        {
        }

        #endregion Управление видимостью контролов (скрытие/активация)


        #region Отображение результатов (диаграм)

        ///<summary>Перерисовывает диаграммы.</summary>
        /// <remarks>Перерисовка происходит в зависимости от <see cref="cbxView"/>.SelectedIndex.</remarks>
        /// <param name="newdata">Новые данные.</param>
        private void RefreshData(ArrayList newdata)
        {
            #region Показать/скрыть нужные контролы

            // Indexes follow the order used in the Load handler. Indexes 0 to 2 (ByDates, ByHours,
            // ByWeeks) use the histogram, and 3 to 5 (ByInnerNumbers, ByUsers, ByNumbers) use the
            // circle diagram, which fills the client panel in place of the other.
            if (cbxView.SelectedIndex < 3)
            {
                ahgInfo.Dock = DockStyle.Fill;
                ahgInfo.Show();
                acdInfo.Hide();
            }
            else
            {
                acdInfo.Dock = DockStyle.Fill;
                acdInfo.Show();
                ahgInfo.Hide();
            }

            #endregion

            // Set before the fetch, so even a failed fetch counts as shown for ApplyFilterIfEmpty.
            m_ShownData = true;
            ArrayList
                res = null;
            #region Заполняем "res" по "newdata"
            try
            {
                // A null argument means the synchronous path, so the data is fetched here on the
                // current thread. If the fetch throws, the error is logged and res stays null,
                // which leaves an empty chart that has only its caption.
                if (newdata == null)//Получить новые данные
                {
                    res = ClientStatic.CP.OfficeStat_GetData(m_Filter, ((StatViewMode)cbxView.SelectedItem).ViewMode, ((StatViewValue)cbxShowing.SelectedItem).ViewValue);
                }
                else //Или получить переданные данные
                {
                    res = newdata;
                }
            }
            catch (Exception ex) { ClientStatic.Log(ex); }
            #endregion Заполняем "res" по "newdata"

            string sc = "";
            float f = 0;
            string cap = "";

            #region Собираем caption
            // The caption joins the indicator text, the lower-cased view text and the period. The
            // single-date form is used when start and stop fall on the same calendar day, whatever
            // their times.
            if (m_Filter.StartDate.Date.Equals(m_Filter.StopDate.Date))
            {
                string str = Lang.Get("cli.modules.office.stat.ondate", "за {0}");
                cap = cbxShowing.Text + " " + cbxView.Text.ToLower() + " " +
                    string.Format(str, m_Filter.StartDate.ToShortDateString());
            }
            else
            {
                string str = Lang.Get("cli.modules.office.stat.onperiod", "с {0} по {1}");
                cap = cbxShowing.Text + " " + cbxView.Text.ToLower() + " " + 
                    string.Format(str, m_Filter.StartDate.ToShortDateString(), m_Filter.StopDate.ToShortDateString());
            }
            #endregion


            // Same split as above: the histogram for the first three view modes, the circle
            // diagram for the rest.
            if (cbxView.SelectedIndex < 3)
            {
                this.ahgInfo.Items.Clear();
                if (res != null)
                {
                    for (int i = 0; i < res.Count; i++)
                    {
                        CDateTimeGuidStringIntFloat tmpCDTGSIF = (CDateTimeGuidStringIntFloat)res[i];

                        #region Method: ByWeeks
                        // Index 2 is ByWeeks. Its rows are keyed by IntParam 0 to 6, and missing
                        // weekdays are filled with zero-valued rows while the loop runs.
                        if (cbxView.SelectedIndex == 2)
                        {
                            // Trace with IntParams [0, 2]. At i=1, row 2 is found, so a zero row
                            // with IntParam 1 is inserted and labelled. At i=2, the last row
                            // triggers appending IntParam 3, then 4 up to 6, which ends with seven
                            // rows.
                            if (tmpCDTGSIF.IntParam > i)
                            {
                                tmpCDTGSIF = new CDateTimeGuidStringIntFloat(DateTime.MinValue, Guid.Empty, "", i, 0);
                                res.Insert(i, tmpCDTGSIF);
                            }
                            else if (i < 6)
                            {
                                if (i == res.Count - 1)
                                {
                                    res.Add(new CDateTimeGuidStringIntFloat(DateTime.MinValue, Guid.Empty, "", i + 1, 0));
                                }
                            }
                            // IntParam 0 is Monday through 6 Sunday. Any other value leaves sc
                            // with the label from the previous row.
                            switch (tmpCDTGSIF.IntParam)
                            {
                                case 0: sc = Lang.Get("cli.enums.dayofweekh.mon", "Понедельник"); break;
                                case 1: sc = Lang.Get("cli.enums.dayofweekh.tue", "Вторник"); break;
                                case 2: sc = Lang.Get("cli.enums.dayofweekh.wed", "Среда"); break;
                                case 3: sc = Lang.Get("cli.enums.dayofweekh.thu", "Четверг"); break;
                                case 4: sc = Lang.Get("cli.enums.dayofweekh.fri", "Пятница"); break;
                                case 5: sc = Lang.Get("cli.enums.dayofweekh.sat", "Суббота"); break;
                                case 6: sc = Lang.Get("cli.enums.dayofweekh.sun", "Воскресенье"); break;
                            }
                        }
                        #endregion
                        else if (((StatViewMode)cbxView.SelectedItem).ViewMode == EStatisticsViewMode.ByDates)
                        {
                            // Dates are labelled as "dd.MM.yy". ahgInfo_OnItemDblClicked parses
                            // the label back with the same format.
                            sc = tmpCDTGSIF.DateTimeParam.ToString("dd.MM.yy");
                        }
                        else
                        {
                            // The remaining histogram mode, ByHours, uses StringParam as the
                            // label. The double-click handler parses it as "HH:mm".
                            sc = tmpCDTGSIF.StringParam;
                        }
                        f = tmpCDTGSIF.FloatParam;
                        // When the row's Object is set, its text becomes the value label;
                        // otherwise a label is made from the value below.
                        string strGrdLblval = (tmpCDTGSIF.Object == null) ? "" : tmpCDTGSIF.Object.ToString();

                        #region Convert value (do not +convert empty labelvalue)
                        // For both length indicators the plotted value is divided by 60, so 150
                        // becomes 2.5. A label supplied through Object is left as it is.
                        if (((StatViewValue)cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.AverageLength
                            || ((StatViewValue)cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.CommonLength)
                        {
                            f = (f / 60);
                        }
                        #endregion

                        //first run (add the LabelValue):
                        if (strGrdLblval == "" || strGrdLblval == null)
                        {
                            // Rounds the value to two decimals using Math.Round's default
                            // midpoint-to-even rule: 1.23456 gives 1.23, and 0.125 gives 12.5,
                            // rounded to 12, so 0.12. ToString uses the current culture's decimal
                            // separator.
                            double mathRoundedTg = Math.Round((double)(f * 100)) / 100;
                            strGrdLblval = mathRoundedTg.ToString();
                        }

                        this.ahgInfo.Items.Add(new lanvariaHistogrammItem(sc, f, strGrdLblval));
                    }
                }
                // The caption is set after the items and RefreshControl is called last, so the
                // redraw uses the complete item list.
                this.ahgInfo.CaptionText = cap;
                this.ahgInfo.Show();
                this.ahgInfo.RefreshControl();
            }
            else
            {
                // Each circle item keeps GuidParam and StringParam together as its caption.
                // acdInfo_OnItemDblClicked uses them to narrow the filter.
                this.acdInfo.Items.Clear();
                if (res != null)
                {
                    for (int i = 0; i < res.Count; i++)
                    {
                        CDateTimeGuidStringIntFloat tmp1 = (CDateTimeGuidStringIntFloat)res[i];
                        f = tmp1.FloatParam;
                        string tmpChrt = (tmp1.Object == null) ? "" : tmp1.Object.ToString();
                        if (((StatViewValue)cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.AverageLength
                            || ((StatViewValue)cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.CommonLength)
                        {
                            // Same division by 60 and two-decimal label rule as the histogram
                            // branch.
                            f = f / 60;
                        }

                        if (tmpChrt == "" || tmpChrt == null)
                        {
                            double mathRoundedTg = Math.Round((double)(f * 100)) / 100;
                            tmpChrt = mathRoundedTg.ToString();
                        }
                        this.acdInfo.Items.Add(new lanvariaCircleDiagrammItem(
                            new CGuidString(tmp1.GuidParam, tmp1.StringParam), f,
                            tmpChrt));
                    }
                }
                this.acdInfo.CaptionText = cap;
                this.acdInfo.Show();
                this.acdInfo.RefreshControl();
            }
        }

        #endregion Отображение результатов (диаграм)


        #region Кнопка показа диаграмы
        /// <summary>
        /// Событие, возникающее при нажатии на кнопку "Показать".
        /// </summary>
        public event EventHandler ShowDiagram = null;

        /// <summary>
        /// Вызывается при нажатии на кнопку "Показать"
        /// На Click подвязывается событие ShowDiagram
        /// </summary>
        private void btnShow_Click(object sender, System.EventArgs e)
        { // --> возбуждается по нажатию кнопки "Показать"
            // The button fetches nothing itself; it only raises ShowDiagram to subscribers.
            if (this.ShowDiagram != null)
                this.ShowDiagram(sender, e); //событие
        }
        #endregion


        #region Изменение размера верхней панели
        /// <summary>
        /// Подгонка панели с контролами под ее изменяющийся размер.
        /// </summary>
        private void pnlTop_Resize(object sender, System.EventArgs e)
        {
            this.pnlTop.SuspendLayout();
            // Ot is the margin to the right of the button and between the halves. With width 640,
            // the button's Left is 640-96-10=534, and each half is (640-96-20+2)/2=263, so the
            // docked halves end at 526.
            int Ot = 10;
            //btnShow
            btnShow.Width = 96;
            btnShow.Left = pnlTop.Width - btnShow.Width - Ot;
            //lblFilter + cbxView
            int NewCbxsWidth = (pnlTop.Size.Width - btnShow.Width - Ot * 2 + 2) / 2;
            try
            {
                pnlLeft.Width = NewCbxsWidth;
                pnlRight.Width = NewCbxsWidth;
            }
            finally
            {
                // Resuming in finally keeps the panel's layout from staying suspended if setting a
                // width throws.
                this.pnlTop.ResumeLayout();
            }
        }
        #endregion


        #region Изменение вида диаграммы
        /// <summary>
        /// Событие, возникающее при изменении вида диаграммы.
        /// </summary>
        public event EventHandler ChangeViewMode = null;

        /// <summary>
        /// Changing the view fetches no data; it only raises ChangeViewMode with the combo box as
        /// sender.
        /// </summary>
        private void cbxView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.ChangeViewMode != null)
                this.ChangeViewMode(this.cbxView, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Replaces the localized string items from SetLanguage with typed StatViewMode and
        /// StatViewValue items. Indexes elsewhere depend on the order added here.
        /// </summary>
        private void StatDiagramsControl_Load(object sender, System.EventArgs e)
        {
            //Fill cbxView
            cbxView.Properties.Items.BeginUpdate();
            cbxView.Properties.Items.Clear();
            try
            {
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByDates));
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByHours));
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByWeeks));
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByInnerNumbers));
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByUsers));
                cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.ByNumbers));
            }
            finally
            {
                // EndUpdate runs in finally so the list is not left in update mode if an Add
                // throws.
                cbxView.Properties.Items.EndUpdate();
            }

            //Fill cbxShowing
            cbxShowing.Properties.Items.BeginUpdate();
            try
            {
                cbxShowing.Properties.Items.Clear();
                cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.TotalCallCount));
                cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.CommonLength));
                cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.AverageLength));
                cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.LinesUsingStatistics));
            }
            finally
            {
                cbxShowing.Properties.Items.EndUpdate();
                // Selection happens after both lists are filled. Setting cbxView's index can raise
                // SelectedIndexChanged and, through it, ChangeViewMode.
                cbxShowing.SelectedIndex = 0;
                cbxView.SelectedIndex = 0;
            }
        }


        #region Заполнение диаграмм и таблицы

        private void StatDiagramsControl_VisibleChanged(object sender, System.EventArgs e)
        {
            // Each time the control becomes visible, ChangeViewMode is raised with the combo box
            // as sender, as a user change would do.
            if (Visible)
            {
                ChangeViewMode?.Invoke(cbxView, EventArgs.Empty);
            }
        }
        
        ///<summary>Обработка двойного нажатия на элементе круговой диаграммы.</summary>
        /// <remarks>Вызывает диалог со статистикой с тем же фильтром, уточненным самим элементом диаграммы.</remarks>
        private void acdInfo_OnItemDblClicked(lanvariaCircleDiagrammItem ACDI, int index)
        {
            // Items with value 0, including padded weekday rows, never raise the event.
            if (ACDI.Value == 0) return;
            // The copy keeps m_Filter unchanged. ShowConference is forced to 0 in the narrowed
            // filter.
            StatFilter pNewFilter = this.m_Filter.Copy();
            pNewFilter.ShowConference = 0;
            bool needShow = false;
            // ByInnerNumbers narrows Inner to the caption's Name, and ByUsers sets Operator to the
            // whole caption. Other modes set needShow to nothing, so no event is raised.
            switch ((this.cbxView.SelectedItem as StatViewMode).ViewMode)
            {
                case EStatisticsViewMode.ByInnerNumbers:
                    pNewFilter.Inner = ACDI.Caption.Name;
                    needShow = true;
                    break;
                case EStatisticsViewMode.ByUsers:
                    pNewFilter.Operator = ACDI.Caption;
                    needShow = true;
                    break;
            }
            if (needShow)
                if (this.DiagramDblClick != null) this.DiagramDblClick(pNewFilter); //событие
        }

        ///<summary>Обработка двойного нажатия на элементе гистограммы.</summary>
        /// <remarks>Вызывает диалог со статистикой с тем же фильтром, уточненным самим элементом диаграммы.</remarks>
        private void ahgInfo_OnItemDblClicked(lanvariaHistogrammItem hi, int index)
        {
            // Zero-valued bars are ignored, so the weekday padding rows cannot be drilled into.
            if (hi.Value == 0) return;
            StatFilter pNewFilter = m_Filter.Copy();
            pNewFilter.ShowConference = 0;
            bool needShow = false;
            switch ((cbxView.SelectedItem as StatViewMode).ViewMode)
            {
                case EStatisticsViewMode.ByDates:
                    // The label produced as "dd.MM.yy" in RefreshData is parsed back with the
                    // current culture.
                    pNewFilter.StartDate = DateTime.ParseExact(hi.Caption.Name, "dd.MM.yy", null);
                    // 0.00001 h is 36 ms, so StopDate falls 36 ms before the next midnight and the
                    // narrowed filter covers the whole clicked day.
                    pNewFilter.StopDate = pNewFilter.StartDate.AddHours(23.99999);
                    needShow = true;
                    break;
                case EStatisticsViewMode.ByHours:
                    pNewFilter.StartTime = DateTime.ParseExact(hi.Caption.Name, "HH:mm", null);
                    // 59.99833 minutes is 59 min 59.9 s, so a "14:00" label yields a StopTime of
                    // 14:59:59.9 and the filter covers that hour.
                    pNewFilter.StopTime = pNewFilter.StartTime.AddMinutes(59.998333333333335);
                    needShow = true;
                    break;
            }
            // Only ByDates and ByHours bars raise DiagramDblClick; ByWeeks bars do not.
            if (needShow) if (DiagramDblClick != null) DiagramDblClick(pNewFilter);
        }

        #endregion Заполнение диаграмм и таблицы

        #region Экспорт диаграммы
        private void mniExport_Click(object sender, System.EventArgs e)
        {
            const string EXPORTPICTUREEXT = ".jpg";
            Image img;
            // If the histogram is hidden, the circle diagram is taken as the visible chart. An
            // empty chart returns before any dialog opens.
            if (this.ahgInfo.Visible)
            {
                if (this.ahgInfo.Items.Count == 0) return;
                img = this.ahgInfo.Image;
            }
            else
            {
                if (this.acdInfo.Items.Count == 0) return;
                img = this.acdInfo.Image;
            }

            SaveFileDialog sfDlg = new SaveFileDialog();
            sfDlg.Title = Lang.Get("cli.buttons.saveas", "Сохранить как");
            // The filter reads "JPEG (*.jpg)|*.jpg", and DefaultExt takes the three characters
            // after the dot, "jpg".
            sfDlg.Filter = "JPEG" + " (*" + EXPORTPICTUREEXT + ")|*" + EXPORTPICTUREEXT;
            sfDlg.FilterIndex = 1;
            sfDlg.RestoreDirectory = false;
            sfDlg.CheckFileExists = false;
            sfDlg.CheckPathExists = true;
            sfDlg.DefaultExt = EXPORTPICTUREEXT.Substring(1, 3);	//без точки
            if (sfDlg.ShowDialog() == DialogResult.OK)
            {
                // The image is written only when the user confirms the dialog.
                img.Save(sfDlg.FileName, ImageFormat.Jpeg);
            }
            try
            {
                // Builds a multi-line dump of the filter fields for the CP log entry, which also
                // records the user's name, login and id.
                string Filter = string.Format(
                    "\r\n\tStartDate: {0}\r\n\tStopDate: {1}\r\n\tStartTime: {2}\r\n\tStopTime: {3}",
                    m_Filter.StartDate.ToString("dd.MM.yyyy"), m_Filter.StopDate.ToString("dd.MM.yyyy"),
                    m_Filter.StartTime.ToString("HH:mm"), m_Filter.StopTime.ToString("HH:mm"));
                string Filter2 = string.Format(
                    "\r\n\tLength: {0}\r\n\tInner: {1}\r\n\tOuter: {2}\r\n\tFromCC: {3}\r\n\tConnType: {4}\r\n\tShowConf: {5}\r\n\tShowFailed: {6}",
                    m_Filter.Length.TotalSeconds, m_Filter.Inner, m_Filter.Outer, m_Filter.FromCC,
                    m_Filter.ConnType, m_Filter.ShowConference, m_Filter.ShowFailed);
                string Filter3 = string.Format(
                    "\r\n\tOperator: {0}\r\n\tTask: {1}\r\n\tComment: {2}",
                    m_Filter.Operator, m_Filter.Task, m_Filter.Comment);
                string FilterStr = Filter + Filter2 + Filter3;
                ClientStatic.CP.Log_Write("common",
                    string.Format("Stat exported in OfficeStat:diagram:jpg by user: \"{0}\" (login={1}, id={2}), filter: {3}",
                        ClientStatic.User.Name, ClientStatic.User.Login, ClientStatic.User.ID, FilterStr));
            }
            #region DNP или ошибка лога
            catch ( Exception x )
            {
                // Failures while writing the log are only logged locally and do not affect the
                // saved image.
                ClientStatic.Log( x );
            }
            #endregion DNP или ошибка лога
            // The dialog is disposed here rather than in a using block; the logging step before it
            // cannot throw past its own catch.
            sfDlg.Dispose();
            sfDlg = null;
        }
        #endregion Экспорт диаграммы

    }
}
