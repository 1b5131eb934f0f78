/*
 * Displays one call-center operator's name, internal number and live state, and lets the user edit
 * the operator's work and lunch timetables. The host assigns Operator and then calls ClientShow,
 * which fills the labels and the timetable and starts a two-second timer that polls only the state
 * label. ClientHide stops the polling. Save and Cancel presses are raised as SaveClick and
 * CancelClick, and the host calls ApplyChanges to copy the edited periods back onto Operator.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.CallCenter.Operators
{
	public class CCOperatorCard : UserControl, IClientControl, IClientKeyDown
	{
		private galriTra.Controls.lanvariaButtonBar buttonBar;
		private System.Windows.Forms.Panel pnlTop;
		private galriTra.Controls.lanvariaBevel bvl1;
		private System.Windows.Forms.Panel pnlMiddle;
		private galriTra.Controls.lanvariaBevel bvl2;
		private System.Windows.Forms.Panel pnlBottom;
		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private galriTra.Controls.lanvariaLabel lanvariaLabel2;
		private galriTra.Controls.lanvariaLabel lanvariaLabel3;
		private galriTra.Controls.lanvariaLabel lblState;
		private galriTra.Controls.lanvariaLabel lblInner;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lanvariaLabel4;
		private galriTra.Controls.PreciseTimetableControl Timetable;
		private galriTra.Controls.lanvariaLabel lblInfo;
		private System.ComponentModel.Container components = null;

		#region Properties, fields, constructor and dispose

		/// <summary>
		/// Polls the operator's state every 2000 ms, but only between ClientShow and ClientHide.
		/// </summary>
		System.Windows.Forms.Timer m_StateRefreshTimer = null;

		/// <summary>
		/// Used both as an index into ClientColors.c_MainColor and as an EColorGroup value, so the
		/// bevels, timetable and button bar share one scheme.
		/// </summary>
		int  m_ColorScheme = 1;
		
		/// <summary>
		/// Prefix for every label key in SetLanguage, such as
		/// "cli.modules.cc.operators.label.state".
		/// </summary>
		string m_LangPref = "cli.modules.cc.operators.";

		lanvaria.Objects.CCallCenterOperator m_Operator = null;
		[System.ComponentModel.Browsable(false)]
		public lanvaria.Objects.CCallCenterOperator Operator
		{
			get { return m_Operator; }
			set { m_Operator = value; } 
		}

		/// <summary>
		/// Both events are raised with null sender and null arguments, so handlers must not rely on
		/// either.
		/// </summary>
		public event EventHandler CancelClick;
		public event EventHandler SaveClick;

		public CCOperatorCard()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetLanguage();
			
			string s = "";

			// The Save button (tag 1, F2) exists only with this right, the same right RefreshData
			// checks to enable the timetable. Without it, the card is read-only and only Cancel
			// (tag 2, Esc) is offered.
			if (ClientStatic.User.RightIsSet("CCOperators_EditTimetable"))
			{
				s = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить"); 
				buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "F2", Keys.F2, 1));
			}

			s = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена"); 
			buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "Esc", Keys.Escape, 2));


			m_StateRefreshTimer = new Timer();
			m_StateRefreshTimer.Interval = 2000;
			m_StateRefreshTimer.Tick += new EventHandler(m_StateRefreshTimer_Tick);

			//Цвета
			bvl1.LineColor = ClientColors.c_MainColor[ m_ColorScheme ];
			bvl2.LineColor = ClientColors.c_MainColor[ m_ColorScheme ];

			// These values override the designer's UseFill2 = false, UseColorGroup = false and
			// ColorGroup = Red, so the lunch periods are drawn in yellow within the chosen scheme.
			Timetable.UseFill2 = true;
			Timetable.UseColorGroup = true;
			Timetable.ColorGroup = (galriTra.Controls.EColorGroup)m_ColorScheme;
			Timetable.ColorFill2 = Color.Yellow;


			buttonBar.ColorGroup = (galriTra.Controls.EColorGroup)m_ColorScheme;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion Properties, fields, constructor and dispose

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lblInner = new galriTra.Controls.lanvariaLabel();
			this.lblState = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
			this.lblInfo = new galriTra.Controls.lanvariaLabel();
			this.bvl1 = new galriTra.Controls.lanvariaBevel();
			this.pnlMiddle = new System.Windows.Forms.Panel();
			this.Timetable = new galriTra.Controls.PreciseTimetableControl();
			this.lanvariaLabel4 = new galriTra.Controls.lanvariaLabel();
			this.bvl2 = new galriTra.Controls.lanvariaBevel();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.pnlTop.SuspendLayout();
			this.pnlMiddle.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Gray;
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
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.lblName);
			this.pnlTop.Controls.Add(this.lblInner);
			this.pnlTop.Controls.Add(this.lblState);
			this.pnlTop.Controls.Add(this.lanvariaLabel3);
			this.pnlTop.Controls.Add(this.lanvariaLabel2);
			this.pnlTop.Controls.Add(this.lanvariaLabel1);
			this.pnlTop.Controls.Add(this.lblInfo);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(640, 112);
			this.pnlTop.TabIndex = 1;
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.ForeColor = System.Drawing.Color.Black;
			this.lblName.Location = new System.Drawing.Point(156, 40);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(96, 16);
			this.lblName.TabIndex = 5;
			this.lblName.Text = "#ФИО оператора";
			// 
			// lblInner
			// 
			this.lblInner.AutoSize = true;
			this.lblInner.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInner.ForeColor = System.Drawing.Color.Black;
			this.lblInner.Location = new System.Drawing.Point(156, 64);
			this.lblInner.Name = "lblInner";
			this.lblInner.Size = new System.Drawing.Size(61, 16);
			this.lblInner.TabIndex = 4;
			this.lblInner.Text = "#Вн.номер";
			// 
			// lblState
			// 
			this.lblState.AutoSize = true;
			this.lblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblState.ForeColor = System.Drawing.Color.Black;
			this.lblState.Location = new System.Drawing.Point(156, 88);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(47, 16);
			this.lblState.TabIndex = 3;
			this.lblState.Text = "#Статус";
			// 
			// lanvariaLabel3
			// 
			this.lanvariaLabel3.AutoSize = true;
			this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel3.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel3.Location = new System.Drawing.Point(28, 88);
			this.lanvariaLabel3.Name = "lanvariaLabel3";
			this.lanvariaLabel3.Size = new System.Drawing.Size(50, 16);
			this.lanvariaLabel3.TabIndex = 2;
			this.lanvariaLabel3.Text = "#Статус:";
			// 
			// lanvariaLabel2
			// 
			this.lanvariaLabel2.AutoSize = true;
			this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel2.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel2.Location = new System.Drawing.Point(28, 64);
			this.lanvariaLabel2.Name = "lanvariaLabel2";
			this.lanvariaLabel2.Size = new System.Drawing.Size(112, 16);
			this.lanvariaLabel2.TabIndex = 1;
			this.lanvariaLabel2.Text = "#Внутренний номер:";
			// 
			// lanvariaLabel1
			// 
			this.lanvariaLabel1.AutoSize = true;
			this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel1.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel1.Location = new System.Drawing.Point(28, 40);
			this.lanvariaLabel1.Name = "lanvariaLabel1";
			this.lanvariaLabel1.Size = new System.Drawing.Size(99, 16);
			this.lanvariaLabel1.TabIndex = 0;
			this.lanvariaLabel1.Text = "#ФИО оператора:";
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.ForeColor = System.Drawing.Color.Black;
			this.lblInfo.Location = new System.Drawing.Point(16, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(158, 16);
			this.lblInfo.TabIndex = 5;
			this.lblInfo.Text = "#Информация об операторе:";
			// 
			// bvl1
			// 
			this.bvl1.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.bvl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.bvl1.LineColor = System.Drawing.Color.Black;
			this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl1.LineMargin = 16;
			this.bvl1.Location = new System.Drawing.Point(0, 112);
			this.bvl1.Name = "bvl1";
			this.bvl1.Size = new System.Drawing.Size(640, 4);
			this.bvl1.TabIndex = 2;
			this.bvl1.Text = "lanvariaBevel1";
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Controls.Add(this.Timetable);
			this.pnlMiddle.Controls.Add(this.lanvariaLabel4);
			this.pnlMiddle.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlMiddle.Location = new System.Drawing.Point(0, 116);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Size = new System.Drawing.Size(640, 204);
			this.pnlMiddle.TabIndex = 3;
			// 
			// Timetable
			// 
			this.Timetable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Timetable.ColorBack = System.Drawing.Color.White;
			this.Timetable.ColorDisabledBack = System.Drawing.Color.White;
			this.Timetable.ColorFill1 = System.Drawing.Color.Teal;
			this.Timetable.ColorFill2 = System.Drawing.Color.Yellow;
			this.Timetable.ColorGrid = System.Drawing.Color.LightSteelBlue;
			this.Timetable.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.Timetable.ColorHeader = System.Drawing.Color.Azure;
			this.Timetable.ColorMain = System.Drawing.Color.SteelBlue;
			this.Timetable.ColorText = System.Drawing.Color.Gray;
			this.Timetable.Fill2In1 = true;
			this.Timetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Timetable.Location = new System.Drawing.Point(16, 24);
			this.Timetable.Name = "Timetable";
			this.Timetable.Size = new System.Drawing.Size(608, 172);
			this.Timetable.TabIndex = 6;
			this.Timetable.UseColorGroup = false;
			this.Timetable.UseFill2 = false;
			this.Timetable.WithMinutes = true;
			// 
			// lanvariaLabel4
			// 
			this.lanvariaLabel4.AutoSize = true;
			this.lanvariaLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel4.ForeColor = System.Drawing.Color.Black;
			this.lanvariaLabel4.Location = new System.Drawing.Point(16, 8);
			this.lanvariaLabel4.Name = "lanvariaLabel4";
			this.lanvariaLabel4.Size = new System.Drawing.Size(159, 16);
			this.lanvariaLabel4.TabIndex = 4;
			this.lanvariaLabel4.Text = "#Рабочий график оператора:";
			// 
			// bvl2
			// 
			this.bvl2.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.bvl2.Dock = System.Windows.Forms.DockStyle.Top;
			this.bvl2.LineColor = System.Drawing.Color.Black;
			this.bvl2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl2.LineMargin = 16;
			this.bvl2.Location = new System.Drawing.Point(0, 320);
			this.bvl2.Name = "bvl2";
			this.bvl2.Size = new System.Drawing.Size(640, 4);
			this.bvl2.TabIndex = 4;
			this.bvl2.Text = "lanvariaBevel2";
			// 
			// pnlBottom
			// 
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottom.Location = new System.Drawing.Point(0, 324);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(640, 97);
			this.pnlBottom.TabIndex = 5;
			// 
			// CCOperatorCard
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.bvl2);
			this.Controls.Add(this.pnlMiddle);
			this.Controls.Add(this.bvl1);
			this.Controls.Add(this.pnlTop);
			this.Controls.Add(this.buttonBar);
			this.Name = "CCOperatorCard";
			this.Size = new System.Drawing.Size(640, 480);
			this.pnlTop.ResumeLayout(false);
			this.pnlMiddle.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		void SetLanguage()
		{
			lblInfo.Text       = lanvaria.Objects.Lang.Get(m_LangPref + "label.operatorinfo",	"Информация об операторе:"); 
			lanvariaLabel3.Text  = lanvaria.Objects.Lang.Get(m_LangPref + "label.state",			"Статус:"); 
			lanvariaLabel2.Text  = lanvaria.Objects.Lang.Get(m_LangPref + "label.innernumber",		"Внутренний номер:"); 
			lanvariaLabel1.Text  = lanvaria.Objects.Lang.Get(m_LangPref + "label.fullname",			"ФИО оператора:"); 
			lanvariaLabel4.Text  = lanvaria.Objects.Lang.Get(m_LangPref + "label.worksheet",		"Рабочий график оператора:"); 

			// The value labels stay empty until RefreshData runs with a non-null Operator,
			// replacing the designer's placeholder text.
			lblName.Text  = "";
			lblInner.Text = "";
			lblState.Text = "";
		}

		void RefreshData()
		{
			// With no Operator assigned, nothing is loaded and the labels and timetable keep their
			// previous contents.
			if (m_Operator != null)
			{
				lblName.Text	= m_Operator.Name;
				lblInner.Text	= ClientStatic.CP.Info_GetUserPBXNumbersInString(m_Operator.Id);
				UpdateStateLabel();

				Timetable.Enabled = ClientStatic.User.RightIsSet("CCOperators_EditTimetable");

				// Periods1 holds working time and Periods2 holds lunch; ApplyChanges reads them
				// back in the same pairing.
				Timetable.SetPeriods1(m_Operator.TimeTablePeriods);
				Timetable.SetPeriods2(m_Operator.TimeTablePeriodsLunch);
				Timetable.Redraw();
			}
		}

		string UserStateToString(lanvaria.Objects.EUserState us)
		{
			switch (us)
			{
				case lanvaria.Objects.EUserState.Disabled:			return lanvaria.Objects.Lang.Get("cli.enums.userstates.disconnected",	"Не авторизован");
				case lanvaria.Objects.EUserState.Away:				return lanvaria.Objects.Lang.Get("cli.enums.userstates.off2",			"Ушел");
				case lanvaria.Objects.EUserState.Busy:				return lanvaria.Objects.Lang.Get("cli.enums.userstates.busy",			"Занят");
				case lanvaria.Objects.EUserState.Lunch:				return lanvaria.Objects.Lang.Get("cli.enums.userstates.lunch",		"Перерыв");
				case lanvaria.Objects.EUserState.Ready:				return lanvaria.Objects.Lang.Get("cli.enums.userstates.ready2",		"Свободен");
				case lanvaria.Objects.EUserState.Reserved:			return lanvaria.Objects.Lang.Get("cli.enums.userstates.reserved",		"В ожидании");
				case lanvaria.Objects.EUserState.NoPhone:				return lanvaria.Objects.Lang.Get("cli.enums.userstates.wophone",		"Без телефона");
			}

			// Any state not listed above shows as an empty label.
			return "";
		}

		void UpdateStateLabel()
		{
			// Requires Operator to be non-null; the timer tick checks for null before calling this.
			lblState.Text = UserStateToString(ClientStatic.CP.CallCenter_GetUserState(m_Operator.Id));
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			// Tags come from the ButtonProperty values added in the constructor: 1 is Save, 2 is
			// Cancel.
			switch ((int)Tag)
			{
				// Сохранить
				case 1: 
					if (SaveClick != null) SaveClick(null, null);
				break;

				// Отмена
				case 2: 
					if (CancelClick != null) CancelClick(null, null);
				break;
			}
		}

		#region IClientControl Members
		public void ClientShow()
		{
			RefreshData();
			m_StateRefreshTimer.Start();
		}

		public void ClientHide()
		{
			m_StateRefreshTimer.Stop();
		}
		#endregion IClientControl Members

		#region IClientKeyDown Members
		/// <summary>
		/// Escape first collapses an enlarged timetable and stops there. Only a second Escape
		/// reaches the button bar and cancels.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// ESC сворачивает таймтейбл
			if (e.KeyData == Keys.Escape)
			{
				if (Timetable.IsEnlarged)
				{
					Timetable.StopEnlarge();
					return;
				}
			}

			buttonBar.KeyDownFromMainForm(e);
		}
		#endregion IClientKeyDown Members

		#region Menthods
		/// <summary>
		/// Requires a non-null Operator. The edited periods are written to the operator object
		/// only; persisting them is left to the SaveClick handler.
		/// </summary>
		public void ApplyChanges()
		{
			m_Operator.TimeTablePeriods		= Timetable.GetPeriods1();
			m_Operator.TimeTablePeriodsLunch= Timetable.GetPeriods2();
		}

		#endregion Menthods

		#region Events handlers
		/// <summary>
		/// The null check lets the timer keep running safely even if Operator is cleared while the
		/// card is shown.
		/// </summary>
		private void m_StateRefreshTimer_Tick(object sender, System.EventArgs e)
		{
			if (m_Operator != null)
				UpdateStateLabel();
		}
		#endregion Events handlers
	}
}
