/*
 * Shows a grid of one call-center operator's state changes over a chosen date range, optionally
 * narrowed to a single state. The caller sets Operator, and optionally ShowTitleName or
 * DefaultTitleText, then calls ClientShow. That call writes the title and loads the grid through
 * FillGrid, and the Show button reloads it with the current filter values. Grid callbacks turn
 * state values into localized text and small status icons, and grey the comment of rows whose self
 * flag is false. Save and Cancel on the button bar only raise SaveClick and CancelClick, and
 * main-form keys reach the bar unless it is hidden.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;

namespace galriTra.CallCenter.Operators
{
	public class CCOperatorStatus : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		/// <summary>
		/// Single colour group used by the constructor to theme the grid, button bar, filter
		/// panels, buttons and combo boxes.
		/// </summary>
		private const galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.cgCallcenter;
		private System.Windows.Forms.Panel pnlClient;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaComboBox2 cbxStatus;
		private galriTra.Controls.lanvariaButton btnShow;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaCalendarComboBox cbxDate;
		private galriTra.Controls.lanvariaTimeComboBox cbxTime;
		private galriTra.Controls.lanvariaLabel lblOpStatus;

		private lanvaria.Objects.CCallCenterOperator m_Operator = null;
		/// <summary>
		/// List returned by the server query and bound as the grid's DataSource; each FillGrid
		/// clears it and replaces it with a new one.
		/// </summary>
		private System.Collections.ArrayList alUserStatuses = null;

		private bool m_HideButtonBar = false;
		private bool m_ShowTitleName = true;

		private string m_DefaultTitleText = "";



		/// <summary>
		/// Prefix joined to this screen's own localization keys, for example
		/// "cli.modules.cc.operators.notselected".
		/// </summary>
		private string m_LangPref = "cli.modules.cc.operators.";
        private Panel pnlFilter;
        private Panel pnlShowHide;
        private Panel pnlRight;
        private galriTra.Controls.lanvariaLabel pnlVert2;
        private Panel pnlLeft;
        private galriTra.Controls.lanvariaLabel pnlVert1;
        private Panel pnlTopFilter;
        private galriTra.Controls.lanvariaUpDownButton btnShowHide;
        private galriTra.Controls.lanvariaLabel lblFilter3;
        private galriTra.Controls.lanvariaLabel lblFilter2;
        private galriTra.Controls.lanvariaLabel lblFilter1;
        private galriTra.Controls.lanvariaLabel lblFilter;
        private galriTra.Controls.lanvariaGridUI grdStatuses;
        private galriTra.Controls.OGrid2.CDataColumn colPicState;
        private galriTra.Controls.OGrid2.CDataColumn colState;
        private galriTra.Controls.OGrid2.CDataColumn colDateTime;
        private galriTra.Controls.OGrid2.CDataColumn colComment;

		[System.ComponentModel.Browsable( false )]
		public lanvaria.Objects.CCallCenterOperator Operator
		{
			get
			{
				return m_Operator;
			}

			set
			{
				m_Operator = value;
			}
		}



		public bool HideButtonBar
		{
			get
			{
				return m_HideButtonBar;
			}

			set
			{
				m_HideButtonBar = value;
				// Besides hiding the bar, this flag stops KeyDownFromMainForm from passing keys
				// on, so the F2 and Esc shortcuts no longer fire.
				ButtonBar.Visible = !m_HideButtonBar;
			}
		}



		public bool ShowTitleName
		{
			get
			{
				return m_ShowTitleName;
			}

			set
			{
				// Read only inside RefreshData, so a change takes effect on the next ClientShow.
				m_ShowTitleName = value;
			}
		}



		public string DefaultTitleText
		{
			get
			{
				return m_DefaultTitleText;
			}

			set
			{
				m_DefaultTitleText = value;
				// The label shows this text right away, but RefreshData later replaces it, using
				// this value as a format string with the operator name as its {0} argument. A text
				// without {0} is shown unchanged.
				this.lblOpStatus.Text = m_DefaultTitleText;
			}
		}


		/// <summary>
		/// Both events are raised with a null sender and null arguments.
		/// </summary>
		public event EventHandler CancelClick;
		public event EventHandler SaveClick;

		/// <summary>
		/// Wraps a state so the status combo box lists localized text through ToString, while
		/// FillGrid reads the state back from Status.
		/// </summary>
		private class CUserStatus
		{
			private lanvaria.Objects.EUserState m_UserState;

			public override string ToString()
			{
				return ToString( m_UserState );
			}

			public static string ToString( lanvaria.Objects.EUserState status )
			{
				switch( status )
				{
					case lanvaria.Objects.EUserState.Disconnected:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.disconnected", "Не авторизован");

					case lanvaria.Objects.EUserState.Off2:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.off2", "Ушел");

					case lanvaria.Objects.EUserState.Busy:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.busy", "Занят");

					case lanvaria.Objects.EUserState.Lunch:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.lunch", "Перерыв");

					case lanvaria.Objects.EUserState.Ready2:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.ready2", "Свободен");

					case lanvaria.Objects.EUserState.Reserved:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.reserved", "В ожидании");

					case lanvaria.Objects.EUserState.WoPhone:
						return lanvaria.Objects.Lang.Get("cli.enums.userstates.wophone", "Без телефона");

					// States without a case, including any not named above, display as an empty
					// string. Reserved has text here but is never offered in the filter list.
					default:
						return "";
				}
			}

			public lanvaria.Objects.EUserState Status
			{
				get
				{
					return m_UserState;
				}
			}

			public CUserStatus( lanvaria.Objects.EUserState status )
			{
				m_UserState = status;
			}

		}


		public CCOperatorStatus()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run before SetLanguage, which sets captions on the columns created here.
			InitializeGridControl();


			SetLanguage();

			string str = "";

			str = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add( new galriTra.Controls.ButtonProperty( str, "F2", Keys.F2, CallButtons.Save ) );

			str = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(str, "Esc", Keys.Escape, CallButtons.Cancel));

			// The filter starts at today's date only. SetText refreshes the box's displayed text
			// from the new start and stop values.
			cbxDate.DateStart = DateTime.Today;
			cbxDate.DateStop = DateTime.Today;

			cbxDate.SetText();

			cbxStatus.Properties.Items.BeginUpdate();

			try
			{
				cbxStatus.Properties.Items.Clear();

				// Item 0 is a plain string. FillGrid treats index 0 as "no state filter" and casts
				// every other item to CUserStatus, so this order must be kept.
				str = lanvaria.Objects.Lang.Get( m_LangPref + "notselected", "<не выбран>" );
				cbxStatus.Properties.Items.Add( str );

				cbxStatus.Properties.Items.Add( new CUserStatus( lanvaria.Objects.EUserState.Ready2 ) );
				cbxStatus.Properties.Items.Add( new CUserStatus( lanvaria.Objects.EUserState.Off2 ) );
				cbxStatus.Properties.Items.Add( new CUserStatus( lanvaria.Objects.EUserState.Busy ) );
				cbxStatus.Properties.Items.Add( new CUserStatus( lanvaria.Objects.EUserState.Lunch ) );
				cbxStatus.Properties.Items.Add( new CUserStatus( lanvaria.Objects.EUserState.Disconnected ) );
			}
			finally
			{
				// In the finally block so the "not selected" item is chosen and EndUpdate runs
				// even if an Add throws.
				cbxStatus.SelectedIndex = 0;
				cbxStatus.Properties.Items.EndUpdate();
			}


			galriTra.Controls.EColorGroup cg = m_ColorGroup;

			this.grdStatuses.ColorGroup = m_ColorGroup;
			colState.HighLighted = true;

			this.ButtonBar.ColorGroup = cg;

			// The ClientColors tables are indexed by the numeric value of the colour group.
			this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[ (int)cg ];
			this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[ (int)cg ];

			this.btnShowHide.ButtonColor = ClientColors.c_MainColor[ (int)cg ];

			btnShow.UseColorGroup = false;
			btnShow.BorderColor = ClientColors.c_ButtonBorderColor[ (int)cg ];
			btnShow.BackColor = ClientColors.c_ButtonBackColor[ (int)cg ];
			btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[ (int)cg ];
			btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[ (int)cg ];

			this.pnlVert1.BackColor = ClientColors.c_MainColor[ (int)cg ];
			this.pnlVert2.BackColor = ClientColors.c_MainColor[ (int)cg ];

			this.lblFilter1.ForeColor =
				this.lblFilter2.ForeColor =
				this.lblFilter3.ForeColor = System.Drawing.Color.Gray;

			cbxTime.UseColorGroup = true;
			cbxTime.ColorGroup = cg;

			cbxDate.UseColorGroup = true;
			cbxDate.ColorGroup = cg;

			this.cbxStatus.UseColorGroup = true;
			this.cbxStatus.ColorGroup = cg;
		}



		private void InitializeGridControl()
		{
			// colPicState and colState both bind the "state" field: the first is drawn as an icon
			// in CustomDrawCell, the second is shown as text through CustomColumnDisplayText.
			colPicState = new galriTra.Controls.OGrid2.CDataColumn("", "state");
			colPicState.Width = 10;

			colState = new galriTra.Controls.OGrid2.CDataColumn("", "state");
			colState.Width = 60;

			colDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "date");
			colDateTime.Width = 60;

			colComment = new galriTra.Controls.OGrid2.CDataColumn("", "info");
			colComment.Width = 250;

			this.grdStatuses.Columns = new galriTra.Controls.OGrid2.CDataColumn[] 
			{
                this.colPicState,
				this.colState,
				this.colDateTime,
				this.colComment
			};
			
			grdStatuses.SortColumn( colDateTime, false );

			grdStatuses.CustomColumnDisplayText += grdStatuses_CustomColumnDisplayText;
			grdStatuses.CustomDrawCell += grdStatuses_CustomDrawCell;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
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
            lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager Langs = new System.ComponentModel.ComponentResourceManager(typeof(CCOperatorStatus));
            lanvaria.UI.ControlButton controlButton5 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton6 = new lanvaria.UI.ControlButton();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
            this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
            this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
            this.cbxStatus = new galriTra.Controls.lanvariaComboBox2();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.grdStatuses = new galriTra.Controls.lanvariaGridUI();
            this.lblOpStatus = new galriTra.Controls.lanvariaLabel();
            this.pnlFilter.SuspendLayout();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.pnlTopFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
            this.pnlClient.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(640, 79);
            this.pnlFilter.TabIndex = 0;
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlShowHide.BackColor = System.Drawing.SystemColors.Control;
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(608, 37);
            this.pnlShowHide.TabIndex = 1;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(223)))), ((int)(((byte)(224)))));
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(488, 5);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.cbxTime);
            this.pnlRight.Controls.Add(this.cbxDate);
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.lblFilter2);
            this.pnlRight.Controls.Add(this.lblFilter3);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(232, 37);
            this.pnlRight.TabIndex = 1;
            // 
            // cbxTime
            // 
            this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTime.AutoUpdateEditValue = false;
            this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            controlButton4.ButtonDown = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton4.ButtonDown")));
            controlButton4.ButtonHover = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton4.ButtonHover")));
            controlButton4.ButtonUp = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton4.ButtonUp")));
            controlButton4.Width = 16;
            this.cbxTime.ButtonRight = controlButton4;
            this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxTime.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxTime.EditValue = "8:00 - 20:00";
            this.cbxTime.ForeColor = System.Drawing.Color.Black;
            this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(173)))), ((int)(((byte)(173)))));
            this.cbxTime.Location = new System.Drawing.Point(64, 32);
            this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.SelectedIndex = -1;
            this.cbxTime.SelectedItem = "8:00 - 20:00";
            this.cbxTime.SelectedText = "";
            this.cbxTime.SelectionLength = 0;
            this.cbxTime.SelectionStart = 0;
            this.cbxTime.Size = new System.Drawing.Size(160, 19);
            this.cbxTime.TabIndex = 7;
            this.cbxTime.Text = "8:00 - 20:00";
            this.cbxTime.TimeStart = new System.DateTime(2007, 5, 5, 8, 0, 0, 0);
            this.cbxTime.TimeStop = new System.DateTime(2007, 5, 5, 20, 0, 0, 0);
            this.cbxTime.UseLeftDots = false;
            this.cbxTime.Visible = false;
            // 
            // cbxDate
            // 
            this.cbxDate.AllowEdit = true;
            this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            controlButton5.ButtonDown = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton5.ButtonDown")));
            controlButton5.ButtonHover = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton5.ButtonHover")));
            controlButton5.ButtonUp = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton5.ButtonUp")));
            controlButton5.Width = 16;
            this.cbxDate.ButtonRight = controlButton5;
            this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxDate.DateStart = new System.DateTime(2007, 5, 5, 0, 0, 0, 0);
            this.cbxDate.DateStop = new System.DateTime(2007, 5, 5, 23, 59, 59, 964);
            this.cbxDate.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxDate.EditValue = "05.05.2007 - 05.05.2007";
            this.cbxDate.ForeColor = System.Drawing.Color.Black;
            this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(173)))), ((int)(((byte)(173)))));
            this.cbxDate.Location = new System.Drawing.Point(64, 8);
            this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.cbxDate.Mask = "00.00.0000 - 00.00.0000";
            this.cbxDate.Name = "cbxDate";
            this.cbxDate.SelectedIndex = -1;
            this.cbxDate.SelectedItem = "05.05.2007 - 05.05.2007";
            this.cbxDate.SelectedText = "";
            this.cbxDate.SelectionLength = 0;
            this.cbxDate.SelectionStart = 0;
            this.cbxDate.Size = new System.Drawing.Size(160, 19);
            this.cbxDate.TabIndex = 6;
            this.cbxDate.Text = "05.05.2007 - 05.05.2007";
            this.cbxDate.UseLeftDots = false;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.pnlVert2.Location = new System.Drawing.Point(230, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 26);
            this.pnlVert2.TabIndex = 4;
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter2.Location = new System.Drawing.Point(8, 11);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(43, 13);
            this.lblFilter2.TabIndex = 0;
            this.lblFilter2.Text = "#Дата:";
            // 
            // lblFilter3
            // 
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter3.Location = new System.Drawing.Point(8, 35);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(50, 13);
            this.lblFilter3.TabIndex = 5;
            this.lblFilter3.Text = "#Время:";
            this.lblFilter3.Visible = false;
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.cbxStatus);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 37);
            this.pnlLeft.TabIndex = 0;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 26);
            this.pnlVert1.TabIndex = 3;
            // 
            // cbxStatus
            // 
            this.cbxStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxStatus.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            controlButton6.ButtonDown = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton6.ButtonDown")));
            controlButton6.ButtonHover = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton6.ButtonHover")));
            controlButton6.ButtonUp = ((System.Drawing.Bitmap)(Langs.GetObject("controlButton6.ButtonUp")));
            controlButton6.Width = 16;
            this.cbxStatus.ButtonRight = controlButton6;
            this.cbxStatus.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxStatus.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxStatus.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxStatus.EditValue = null;
            this.cbxStatus.ForeColor = System.Drawing.Color.Black;
            this.cbxStatus.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(173)))), ((int)(((byte)(173)))));
            this.cbxStatus.Location = new System.Drawing.Point(88, 8);
            this.cbxStatus.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.cbxStatus.Name = "cbxStatus";
            this.cbxStatus.ReadOnly = true;
            this.cbxStatus.SelectedIndex = -1;
            this.cbxStatus.SelectedItem = null;
            this.cbxStatus.SelectedText = "";
            this.cbxStatus.SelectionLength = 0;
            this.cbxStatus.SelectionStart = 0;
            this.cbxStatus.Size = new System.Drawing.Size(144, 19);
            this.cbxStatus.TabIndex = 1;
            this.cbxStatus.UseLeftDots = false;
            this.cbxStatus.ViewOnly = true;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(51, 13);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Статус:";
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 0;
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowHide.Location = new System.Drawing.Point(588, 6);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(12, 12);
            this.btnShowHide.TabIndex = 1;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(63, 15);
            this.lblFilter.TabIndex = 0;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 9;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // pnlClient
            // 
            this.pnlClient.Controls.Add(this.grdStatuses);
            this.pnlClient.Controls.Add(this.lblOpStatus);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 79);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(640, 342);
            this.pnlClient.TabIndex = 10;
            // 
            // grdStatuses
            // 
            this.grdStatuses.AllowColumnResize = true;
            this.grdStatuses.AllowSort = true;
            this.grdStatuses.AllowToolTip = false;
            this.grdStatuses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdStatuses.BackColor = System.Drawing.Color.White;
            this.grdStatuses.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStatuses.BorderWidth = 1;
            this.grdStatuses.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.grdStatuses.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdStatuses.DataSource = null;
            this.grdStatuses.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdStatuses.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdStatuses.DrawLines = false;
            this.grdStatuses.FocusedColumn = null;
            this.grdStatuses.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.grdStatuses.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStatuses.HeaderHeight = 22;
            this.grdStatuses.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdStatuses.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStatuses.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdStatuses.LoadColumnWidthFromRegistry = true;
            this.grdStatuses.Location = new System.Drawing.Point(16, 24);
            this.grdStatuses.MultiSelect = false;
            this.grdStatuses.Name = "grdStatuses";
            this.grdStatuses.RowHeight = 20;
            this.grdStatuses.ScrollToFocusedRowAfterSort = true;
            this.grdStatuses.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdStatuses.Size = new System.Drawing.Size(608, 310);
            this.grdStatuses.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdStatuses.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdStatuses.SplitterWidth = 2;
            this.grdStatuses.TabIndex = 15;
            this.grdStatuses.Text = "oGrid1";
            this.grdStatuses.TopPixel = 0;
            this.grdStatuses.TopRowIndex = 0;
            // 
            // lblOpStatus
            // 
            this.lblOpStatus.AutoSize = true;
            this.lblOpStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblOpStatus.Location = new System.Drawing.Point(16, 8);
            this.lblOpStatus.Name = "lblOpStatus";
            this.lblOpStatus.Size = new System.Drawing.Size(222, 13);
            this.lblOpStatus.TabIndex = 0;
            this.lblOpStatus.Text = "#Таблица смены статусов оператором \"\":";
            // 
            // CCOperatorStatus
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlClient);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.pnlFilter);
            this.Name = "CCOperatorStatus";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlFilter.ResumeLayout(false);
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlRight.PerformLayout();
            this.pnlLeft.ResumeLayout(false);
            this.pnlLeft.PerformLayout();
            this.pnlTopFilter.ResumeLayout(false);
            this.pnlTopFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).EndInit();
            this.pnlClient.ResumeLayout(false);
            this.pnlClient.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

		private void SetLanguage()
		{
			// The title keeps a {0} placeholder for the operator name. Until RefreshData fills it
			// in, the label shows it formatted with an empty name.
			m_DefaultTitleText = lanvaria.Objects.Lang.Get(m_LangPref + "label.statesofoperator", "Таблица смены статусов оператором «{0}»:");

			this.lblFilter.Text = lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр:");
			this.lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.state", "Состояние:");
			this.lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.date", "Дата:");
			this.lblFilter3.Text = lanvaria.Objects.Lang.Get("cli.filter.time", "Время:");
			this.btnShow.Text = lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");

			this.colState.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.state", "Состояние" );
			this.colDateTime.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.datetime", "Дата\\Время" );
			this.colComment.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.comments", "Пометки" );
			
			this.lblOpStatus.Text = String.Format( m_DefaultTitleText, "");
		}

		/// <summary>
		/// Keeps the Show button and the collapse button 10 pixels from the right edge and splits
		/// the rest between the two filter halves. Example: with a width of 608, btnShow.Left is
		/// 608-96-10 = 502, and w is (608-96-20+2)/2 = 247, so each half panel is 247 wide.
		/// </summary>
		private void pnlFilter_Resize( object sender, System.EventArgs e )
		{
			pnlFilter.SuspendLayout();
			this.SuspendLayout();

			int em = 10;

			this.btnShow.Width = 96;

			this.btnShow.Left = this.pnlShowHide.Width - this.btnShow.Width - em;
			this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - em;

			int w = (pnlShowHide.Size.Width - this.btnShow.Width - em * 2 + 2) / 2;

			try
			{
				pnlLeft.Width = w;
				pnlRight.Width = w;
			}
			finally
			{
				pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// A Down button type collapses the filter to its 40-pixel title strip. Any other type
		/// expands it to 99 pixels and shows the filter controls again. Layout is suspended so the
		/// height change and the visibility change apply together.
		/// </summary>
		private void btnShowHide_Click( object sender, System.EventArgs e )
		{
			if ( this.btnShowHide.ButtonType == galriTra.Controls.EUpDownButtonType.Down )
			{
				pnlFilter.SuspendLayout();
				try
				{
					pnlShowHide.Hide();
					this.pnlFilter.Height = 40;
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
			else
			{
				pnlFilter.SuspendLayout();
				try
				{
					this.pnlFilter.Height = 99;
					pnlShowHide.Show();
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
		}

		private void RefreshData()
		{
			// Cleared first so the title is blank when there is no operator or the control is in
			// the designer.
			this.lblOpStatus.Text = "";

			if ( m_Operator == null || this.DesignMode )
				return;

			try
			{
				this.lblOpStatus.Text = m_ShowTitleName ?
					String.Format( m_DefaultTitleText, m_Operator.Name ) :
					m_DefaultTitleText;

				FillGrid();
			}
			catch( Exception ex )
			{
				ClientStatic.Log( "CCOperatorStatus", ex );
			}
		}

		private void FillGrid()
		{
			// EndDataUpdate sits in the finally block, so the grid always leaves update mode, even
			// after a failed query.
			grdStatuses.BeginDataUpdate();
			try
			{
				if ( alUserStatuses != null )
					alUserStatuses.Clear();

				// The old list is cleared and detached before the query. If the query throws,
				// including through a null Operator when reached from the Show button, the error
				// is logged and the grid stays empty.
				grdStatuses.DataSource = null;

				// Passes the date range from cbxDate and a null state when index 0 is selected;
				// otherwise it passes the wrapped state of the selected CUserStatus.
				alUserStatuses = ClientStatic.CP.CallCenter_GetUserStatesInInterval( m_Operator.Id, 
					cbxDate.DateStart, cbxDate.DateStop, 
					cbxStatus.SelectedIndex == 0 ? null : ((CUserStatus)cbxStatus.SelectedItem).Status );

				grdStatuses.DataSource = alUserStatuses;
			}
			catch( Exception ex )
			{
				ClientStatic.Log( "CCOperatorStatus", ex );
			}
			finally
			{
				grdStatuses.EndDataUpdate();
			}
		}

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			// Forwards keys only while the button bar is shown, so its shortcuts are active only
			// when the bar is visible.
			if ( !m_HideButtonBar )
				ButtonBar.KeyDownFromMainForm( e );
		}

		private void btnShow_Click( object sender, System.EventArgs e )
		{
			FillGrid();
			
		}

		private void ButtonBar_OnButtonPressed( object Tag )
		{
			// Tag holds the CallButtons value given to each ButtonProperty in the constructor.
			// Other values fall through with no action.
			switch ( (CallButtons) Tag )
			{
				case CallButtons.Cancel:
					if ( CancelClick != null )
						CancelClick( null, null );
					break;

				case CallButtons.Save:
					if ( SaveClick != null )
						SaveClick( null, null );
					break;
			}
		}

		public void ClientShow()
		{
			// Reloads on every show, so the title and grid reflect the current Operator and filter
			// values.
			RefreshData();
		}

		public void ClientHide()
		{
		}

		private void grdStatuses_CustomColumnDisplayText( object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e )
		{
			try
			{
				// Null values keep the grid's default text, and other values are treated as
				// EUserState for the localized name.
				if ( e.Column == colState && e.Value != null )
					e.DisplayText = CUserStatus.ToString( (lanvaria.Objects.EUserState)e.Value );
			}
			catch( Exception ex )
			{
				ClientStatic.Log( "lanvariaCallCenter", ex );
			}
		}

		private void grdStatuses_CustomDrawCell( object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e )
		{
			try
			{
				if ( e.Column == colComment )
				{
					// Comment text defaults to ControlText and turns DimGray only for
					// CUserStateInfo rows whose self flag is false. Rows of any other type keep
					// the default colour.
					e.Appearance.ForeColor = Color.FromKnownColor( KnownColor.ControlText );
					CUserStateInfo info = grdStatuses.GetRow( e.RowHandle ) as CUserStateInfo;
					if ( info != null )
					{
						bool self = info.self;
						if ( !self )
							e.Appearance.ForeColor = Color.FromKnownColor( KnownColor.DimGray );
					}
				}
				else if ( e.Column == colPicState )
				{
					string str = "";

					// Maps each state to a named icon resource. Reserved and unlisted states hit
					// the default case and keep the initial value of str.
					switch ( (lanvaria.Objects.EUserState) e.CellValue )
					{
						case lanvaria.Objects.EUserState.Disconnected: str = "ICON_statuspanel_off"; break;
						case lanvaria.Objects.EUserState.Busy: str = "ICON_statuspanel_red"; break;
						case lanvaria.Objects.EUserState.Off2: str = "ICON_statuspanel_gray"; break;
						case lanvaria.Objects.EUserState.Ready2: str = "ICON_statuspanel_green"; break;
						case lanvaria.Objects.EUserState.WoPhone: str = "ICON_statuspanel_greencross"; break;
						case lanvaria.Objects.EUserState.Lunch: str = "ICON_statuspanel_yellow"; break;
						default:
							break;
					}

					Graphics g = e.Graphics;
					Bitmap bmp = lanvaria.Objects.XmlResource.GetImageByName( str );
					Rectangle rc = e.Bounds;

					// Draws a 10x10 icon centred in the cell. Example: a cell at X 0, Y 0, 10 wide
					// and 20 high gives a rectangle at (0+5-5, 0+10-5) = (0, 5).
					galriTra.Controls.CGraphic.DrawResourceImage( g, bmp,
						new Rectangle( rc.X + rc.Width / 2 - 5, rc.Y + rc.Height / 2 - 5, 10, 10 ) );

					// Marks the icon cell as drawn by this handler. Any other column than the icon
					// column leaves Handled untouched.
					e.Handled = true;
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

	}
}
