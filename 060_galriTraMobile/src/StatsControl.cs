/*
 * A statistics panel that pairs a filter strip (indicator combo box, view combo box, Show button)
 * with a circle diagram and an hour histogram stacked in the same area. The constructor builds the
 * controls, localizes their text through SetLanguage and then recolors them from the ClientColors
 * tables for the blue color group. Clicking Show passes the stored period, time window, user and
 * subscriber fields to ShowDiagramm. Resizing the filter strip splits its width between the two
 * filter panels and keeps the button pinned to the right edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;


using lanvaria;
using lanvaria.Objects;

using galriTra.Controls;

namespace galriTra.Mobile
{
	public partial class StatsControl : UserControl
	{
		private galriTra.Controls.lanvariaComboBox2 cbxParameter;
		private galriTra.Controls.lanvariaComboBox2 cbxView;
		private galriTra.Controls.lanvariaLabel lanvariaLabel3;
		private galriTra.Controls.lanvariaLabel lanvariaLabel4;
		private galriTra.Controls.lanvariaCircleDiagramm StuffCircleDiagramm;
		private galriTra.Controls.lanvariaHistogramm HourHistogramm;
		/// <summary>
		/// Query bounds kept as fields so a Show click can reuse them unchanged; they travel to
		/// ShowDiagramm together with m_UserId and m_Abonent.
		/// </summary>
		private DateTime m_startDate;
		private DateTime m_finishDate;
		private DateTime m_startTime;
		private DateTime m_finishTime;
		private string m_Abonent;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlLeft;
		private lanvariaLabel lblFilter1;
		private Panel pnlVert1;
		private Panel pnlRight;
		private Panel pnlVert2;
		private lanvariaLabel lblFilter2;
		private lanvariaButton btnShow;
		private lanvariaLabel lblFilter;
		private System.Guid m_UserId = System.Guid.Empty;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Both this index and m_ColorGroup start at Blue, so the histogram colors and the panel
		/// colors come from the same entry of each ClientColors array.
		/// </summary>
		private int ColorScheme = (int)EColorGroup.Blue;
		private EColorGroup m_ColorGroup = EColorGroup.Blue;

		/// <summary>
		/// Prefix for every localization key below except the shared Show button key.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.mobile.";

		public StatsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must run after InitializeComponent, because it overwrites the text and item lists of
			// controls created there.
			SetLanguage();

			// The chart captions stay empty and hidden, because lanvariaLabel3 and lanvariaLabel4
			// show the diagram title above the charts.
			HourHistogramm.ShowCaption = false;
			HourHistogramm.CaptionText = "";

			this.StuffCircleDiagramm.ShowCaption = false;
			this.StuffCircleDiagramm.CaptionText = "";

			// Each ClientColors table is an array indexed by the color group value, replacing the
			// fixed designer colors.
			pnlFilter.BackColor = ClientColors.c_FilterPanelLevel2[(int)m_ColorGroup];
			pnlLeft.BackColor = ClientColors.c_FilterPanelLevel2[(int)m_ColorGroup];
			pnlRight.BackColor = ClientColors.c_FilterPanelLevel2[(int)m_ColorGroup];

			btnShow.UseColorGroup = false;
			btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
			btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

			pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			lblFilter1.ForeColor = lblFilter2.ForeColor = Color.Gray;

			cbxView.UseColorGroup = true;
			cbxView.ColorGroup = m_ColorGroup;
			cbxParameter.UseColorGroup = true;
			cbxParameter.ColorGroup = m_ColorGroup;

			HourHistogramm.ColorCoordinatesLine = ClientColors.c_MainColor[this.ColorScheme];
			HourHistogramm.ColorMain = ClientColors.c_HistogramFillColor[this.ColorScheme];
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if(components != null)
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
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.cbxParameter = new galriTra.Controls.lanvariaComboBox2();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.pnlVert1 = new System.Windows.Forms.Panel();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.cbxView = new galriTra.Controls.lanvariaComboBox2();
			this.pnlVert2 = new System.Windows.Forms.Panel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.btnShow = new galriTra.Controls.lanvariaButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.StuffCircleDiagramm = new galriTra.Controls.lanvariaCircleDiagramm();
			this.HourHistogramm = new galriTra.Controls.lanvariaHistogramm();
			this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel4 = new galriTra.Controls.lanvariaLabel();
			this.pnlFilter.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxParameter.Properties)).BeginInit();
			this.pnlRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlFilter
			// 
			this.pnlFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlFilter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(250)), ((System.Byte)(250)));
			this.pnlFilter.Controls.Add(this.pnlLeft);
			this.pnlFilter.Controls.Add(this.pnlRight);
			this.pnlFilter.Controls.Add(this.btnShow);
			this.pnlFilter.Controls.Add(this.lblFilter);
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(752, 58);
			this.pnlFilter.TabIndex = 0;
			this.pnlFilter.Resize += new System.EventHandler(this.pnlFilter_Resize);
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.cbxParameter);
			this.pnlLeft.Controls.Add(this.pnlVert1);
			this.pnlLeft.Controls.Add(this.lblFilter1);
			this.pnlLeft.Location = new System.Drawing.Point(0, 24);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(288, 34);
			this.pnlLeft.TabIndex = 62;
			// 
			// cbxParameter
			// 
			this.cbxParameter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxParameter.EditValue = "#Общее количество звонков";
			this.cbxParameter.HighLightColor = System.Drawing.Color.Empty;
			this.cbxParameter.Location = new System.Drawing.Point(96, 7);
			this.cbxParameter.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxParameter.Name = "cbxParameter";
			// 
			// cbxParameter.Properties
			// 
			this.cbxParameter.Properties.AllowFocused = false;
			this.cbxParameter.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxParameter.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxParameter.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxParameter.Properties.Appearance.Options.UseFont = true;
			this.cbxParameter.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxParameter.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxParameter.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxParameter.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxParameter.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxParameter.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxParameter.Properties.AutoHeight = false;
			this.cbxParameter.Properties.DropDownRows = 20;
			this.cbxParameter.Properties.Items.AddRange(new object[] {
																																 "#Общее количество звонков",
																																 "#Среднее время",
																																 "#Общая продолжительность"});
			this.cbxParameter.Properties.ShowPopupShadow = false;
			this.cbxParameter.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxParameter.Size = new System.Drawing.Size(184, 19);
			this.cbxParameter.TabIndex = 58;
			this.cbxParameter.UseLeftDots = false;
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.Location = new System.Drawing.Point(8, 10);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(76, 16);
			this.lblFilter1.TabIndex = 51;
			this.lblFilter1.Text = "#Показатель:";
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert1.Location = new System.Drawing.Point(286, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(2, 20);
			this.pnlVert1.TabIndex = 59;
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.cbxView);
			this.pnlRight.Controls.Add(this.pnlVert2);
			this.pnlRight.Controls.Add(this.lblFilter2);
			this.pnlRight.Location = new System.Drawing.Point(288, 24);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(288, 34);
			this.pnlRight.TabIndex = 61;
			// 
			// cbxView
			// 
			this.cbxView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxView.EditValue = "#По часам";
			this.cbxView.HighLightColor = System.Drawing.Color.Empty;
			this.cbxView.Location = new System.Drawing.Point(96, 7);
			this.cbxView.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxView.Name = "cbxView";
			// 
			// cbxView.Properties
			// 
			this.cbxView.Properties.AllowFocused = false;
			this.cbxView.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxView.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxView.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxView.Properties.Appearance.Options.UseFont = true;
			this.cbxView.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxView.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxView.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxView.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxView.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxView.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxView.Properties.AutoHeight = false;
			this.cbxView.Properties.DropDownRows = 20;
			this.cbxView.Properties.Items.AddRange(new object[] {
																														"#По дням",
																														"#По часам",
																														"#По сотрудникам"});
			this.cbxView.Properties.ShowPopupShadow = false;
			this.cbxView.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxView.Size = new System.Drawing.Size(184, 19);
			this.cbxView.TabIndex = 55;
			this.cbxView.UseLeftDots = false;
			this.cbxView.SelectedIndexChanged += new System.EventHandler(this.cbxView_SelectedIndexChanged);
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert2.Location = new System.Drawing.Point(286, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 20);
			this.pnlVert2.TabIndex = 60;
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter2.Location = new System.Drawing.Point(8, 10);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(34, 16);
			this.lblFilter2.TabIndex = 52;
			this.lblFilter2.Text = "#Вид:";
			// 
			// btnShow
			// 
			this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
			this.btnShow.BackColor2 = System.Drawing.Color.White;
			this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShow.ColorGroup = default(galriTra.Controls.EColorGroup);
			this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShow.Image = null;
			this.btnShow.Location = new System.Drawing.Point(632, 26);
			this.btnShow.Name = "btnShow";
			this.btnShow.ShowFocusRect = true;
			this.btnShow.Size = new System.Drawing.Size(110, 24);
			this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnShow.TabIndex = 50;
			this.btnShow.Text = "#Показать";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new System.EventHandler(this.ShowButton_Click);
			// 
			// lblFilter
			// 
			this.lblFilter.AutoSize = true;
			this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter.Location = new System.Drawing.Point(8, 4);
			this.lblFilter.Name = "lblFilter";
			this.lblFilter.Size = new System.Drawing.Size(143, 16);
			this.lblFilter.TabIndex = 48;
			this.lblFilter.Text = "#Настройки отображения:";
			// 
			// StuffCircleDiagramm
			// 
			this.StuffCircleDiagramm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.StuffCircleDiagramm.BackColor = System.Drawing.Color.White;
			this.StuffCircleDiagramm.CaptionText = "";
			this.StuffCircleDiagramm.ColorBorder = System.Drawing.Color.Empty;
			this.StuffCircleDiagramm.ColorBoxBorder = System.Drawing.Color.White;
			this.StuffCircleDiagramm.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.StuffCircleDiagramm.ColorText = System.Drawing.Color.Gray;
			this.StuffCircleDiagramm.DiscWidthCoef = 0.06F;
			this.StuffCircleDiagramm.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.StuffCircleDiagramm.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.StuffCircleDiagramm.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.StuffCircleDiagramm.Location = new System.Drawing.Point(16, 112);
			this.StuffCircleDiagramm.Name = "StuffCircleDiagramm";
			this.StuffCircleDiagramm.RadiusCoef = 0.6F;
			this.StuffCircleDiagramm.ShowCaption = true;
			this.StuffCircleDiagramm.ShowLegend = true;
			this.StuffCircleDiagramm.ShowSignatures = true;
			this.StuffCircleDiagramm.Size = new System.Drawing.Size(720, 480);
			this.StuffCircleDiagramm.StartAngle = 20F;
			this.StuffCircleDiagramm.TabIndex = 1;
			this.StuffCircleDiagramm.Z_Angle = 55F;
			// 
			// HourHistogramm
			// 
			this.HourHistogramm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.HourHistogramm.BackColor = System.Drawing.Color.White;
			this.HourHistogramm.BottomOffset = 60F;
			this.HourHistogramm.CaptionText = "";
			this.HourHistogramm.ColorBorder = System.Drawing.Color.Empty;
			this.HourHistogramm.ColorBoxBorder = System.Drawing.Color.DarkGray;
			this.HourHistogramm.ColorCoordinatesLine = System.Drawing.Color.Green;
			this.HourHistogramm.ColorGrid = System.Drawing.Color.LightGray;
			this.HourHistogramm.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.HourHistogramm.ColorMain2 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.HourHistogramm.ColorMain3 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.HourHistogramm.ColorMain4 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.HourHistogramm.ColorMain5 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
			this.HourHistogramm.ColorText = System.Drawing.Color.Gray;
			this.HourHistogramm.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.HourHistogramm.FontCoord = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.HourHistogramm.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.HourHistogramm.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.HourHistogramm.JoinedScale = true;
			this.HourHistogramm.LeftRightFieldCoef = 2F;
			this.HourHistogramm.LighterPercent = 20;
			this.HourHistogramm.Location = new System.Drawing.Point(16, 92);
			this.HourHistogramm.Name = "HourHistogramm";
			this.HourHistogramm.ShowCaption = true;
			this.HourHistogramm.Size = new System.Drawing.Size(728, 508);
			this.HourHistogramm.TabIndex = 2;
			this.HourHistogramm.Type = galriTra.Controls.EHistogrammType.Lines;
			this.HourHistogramm.WidthEmptyToBoxCoef = 1.3F;
			// 
			// lanvariaLabel3
			// 
			this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel3.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel3.Location = new System.Drawing.Point(8, 69);
			this.lanvariaLabel3.Name = "lanvariaLabel3";
			this.lanvariaLabel3.Size = new System.Drawing.Size(80, 16);
			this.lanvariaLabel3.TabIndex = 3;
			this.lanvariaLabel3.Text = "#Диаграмма";
			// 
			// lanvariaLabel4
			// 
			this.lanvariaLabel4.AutoSize = true;
			this.lanvariaLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel4.ForeColor = System.Drawing.Color.Black;
			this.lanvariaLabel4.Location = new System.Drawing.Point(88, 69);
			this.lanvariaLabel4.Name = "lanvariaLabel4";
			this.lanvariaLabel4.Size = new System.Drawing.Size(182, 16);
			this.lanvariaLabel4.TabIndex = 4;
			this.lanvariaLabel4.Text = "#«Количество звонков по часам»";
			// 
			// StatsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lanvariaLabel4);
			this.Controls.Add(this.lanvariaLabel3);
			this.Controls.Add(this.pnlFilter);
			this.Controls.Add(this.HourHistogramm);
			this.Controls.Add(this.StuffCircleDiagramm);
			this.Name = "StatsControl";
			this.Size = new System.Drawing.Size(752, 608);
			this.pnlFilter.ResumeLayout(false);
			this.pnlLeft.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxParameter.Properties)).EndInit();
			this.pnlRight.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each caption and combo item is looked up by key through Lang.Get, with the Russian text
		/// passed as the second argument.
		/// </summary>
		private void SetLanguage() 
		{
			lblFilter.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.viewsettings", "Настройки отображения:");
			lblFilter1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.indicator", "Показатель:");
			lblFilter2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.view", "Вид:");
			btnShow.Text = lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");
			
			// The designer items are cleared and rebuilt in the same order, so indexes stay 0
			// total count, 1 average time, 2 total duration.
			cbxParameter.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorvalue.totalcount", "Общее количество звонков");
			cbxParameter.Properties.Items.Clear();
			cbxParameter.Properties.Items.AddRange(new object[] {
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorvalue.totalcount", "Общее количество звонков"),
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorvalue.averageduration", "Среднее время"),
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorvalue.totalduration", "Общая продолжительность")});
			
			// The defaults are total count and by hours, the combination named by the diagram
			// title set at the end.
			cbxView.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorbase.byhours", "По часам");
			cbxView.Properties.Items.Clear();
			cbxView.Properties.Items.AddRange(new object[] {
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorbase.bydays", "По дням"),
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorbase.byhours", "По часам"),
				lanvaria.Objects.Lang.Get(m_LangPref + "sets.indicatorbase.byusers", "По сотрудникам")});

			lanvariaLabel3.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.diagram", "Диаграмма");
			// This title is set only here, so picking another view or indicator leaves it
			// unchanged.
			lanvariaLabel4.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.diagramtype.quantitybyhours", "\"Количество звонков по часам\"");
		}

		private void cbxView_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void ShowButton_Click(object sender, EventArgs e)
		{
			ShowDiagramm(m_UserId, m_startDate, m_finishDate, m_startTime, m_finishTime, m_Abonent);
		}


		/// <summary>
		/// Layout is suspended so the three width changes are applied as one pass instead of
		/// relaying out after each.
		/// </summary>
		private void pnlFilter_Resize(object sender, System.EventArgs e)
		{
			pnlFilter.SuspendLayout();
			this.SuspendLayout();

			int margin = 10;

			btnShow.Width = 96;
			btnShow.Left = pnlFilter.Width - btnShow.Width - margin;
			// With the designer width of 752: button Left = 752 - 96 - 10 = 646, panelWidth = (752
			// - 96 - 20 + 2) / 2 = 319, so the right panel spans 319 to 638, leaving 8 pixels
			// before the button.
			int panelWidth = (pnlFilter.Size.Width - btnShow.Width - margin * 2 + 2) / 2;

			try {
				pnlLeft.Width = panelWidth;
				// The right panel starts where the left one ends, so the two panels always abut.
				pnlRight.Left = pnlLeft.Right;
				pnlRight.Width = panelWidth;
			} finally {
				pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}
	}
}
