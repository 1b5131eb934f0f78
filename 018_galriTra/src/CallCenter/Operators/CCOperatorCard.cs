/*
 * Shows a call-center operator's name, PBX numbers, live state, work timetable and skill tags, and
 * lets the user edit the timetable and tags. The host sets Operator and then calls ClientShow,
 * which fills the controls through RefreshData and starts a two-second timer that re-polls only
 * the state label until ClientHide stops it. The Save and Cancel buttons only raise SaveClick or
 * CancelClick. ApplyChanges copies the timetable periods and normalized tags back into the same
 * operator object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra;
using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace;


namespace galriTra.CallCenter.Operators
{
	public class CCOperatorCard : UserControl, IClientControl, IClientKeyDown
	{
		private lanvariaButtonBar buttonBar;
		private Panel pnlTop;
		private lanvariaBevel bvl1;
		private Panel pnlMiddle;
		private lanvariaBevel bvl2;
		private Panel pnlBottom;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used both as an index into ClientColors.c_MainColor and, cast to EColorGroup, for the
		/// timetable and button bar, so one value keeps the bevels and controls in matching colors.
		/// </summary>
		private int m_ColorScheme = 1;
		private lanvariaLabel lanvariaLabel1;
		private lanvariaLabel lanvariaLabel2;
		private lanvariaLabel lanvariaLabel3;
		private lanvariaLabel lblState;
		private lanvariaLabel lblInner;
		private lanvariaLabel lblName;
		private lanvariaLabel lanvariaLabel4;
		private Timer m_StateRefreshTimer;
		private PreciseTimetableControl Timetable;
		private lanvariaLabel lblInfo;
		private lanvariaLabel lblSkillTagsH;
		private lanvariaLabel lblSettings;
		private lanvariaTextEdit2 txtSkillTags;
		private CCallCenterOperator m_Operator = null;
		[Browsable(false)]
		public CCallCenterOperator Operator
		{
			get { return m_Operator; }
			set { m_Operator = value; }
		}

		/// <summary>
		/// Prefix for the language keys read in SetLanguage, for example
		/// "cli.modules.cc.operators.label.state".
		/// </summary>
		private string m_LangPref = "cli.modules.cc.operators.";
		public event EventHandler CancelClick;
		public event EventHandler SaveClick;

		public CCOperatorCard()
		{
			InitializeComponent();
			
			// Runs after InitializeComponent because it overwrites the designer's "#"-prefixed
			// placeholder texts.
			SetLanguage();

			// Кнопки должны показываться в зависимости от прав
			string savebutton = "";
			// The Save button (tag 1, F2) exists only for users with this right, and Cancel (tag
			// 2, Esc) is always added; the tags are what buttonBar_OnButtonPressed switches on.
			if (ClientStatic.User.RightIsSet("CCOperators_EditTimetable"))
			{
				savebutton = Lang.Get("cli.buttons.save", "Сохранить");
				buttonBar.RightButtons.Add(new ButtonProperty(savebutton, "F2", Keys.F2, 1));
			}
			string cancelbutton = Lang.Get("cli.buttons.cancel", "Отмена");
			buttonBar.RightButtons.Add(new ButtonProperty(cancelbutton, "Esc", Keys.Escape, 2));

			// Created stopped; it ticks only between ClientShow and ClientHide.
			m_StateRefreshTimer = new Timer();
			m_StateRefreshTimer.Interval = 2000;
			m_StateRefreshTimer.Tick += new EventHandler(m_StateRefreshTimer_Tick);

			bvl1.LineColor = ClientColors.c_MainColor[ m_ColorScheme ];
			bvl2.LineColor = ClientColors.c_MainColor[ m_ColorScheme ];

			// Overrides the designer values, which turn fill 2 and the color group off.
			Timetable.UseFill2 = true;
			Timetable.UseColorGroup = true;
			Timetable.ColorGroup = (EColorGroup)m_ColorScheme;
			Timetable.ColorFill2 = Color.Yellow;

			buttonBar.ColorGroup = (EColorGroup)m_ColorScheme;

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
				{
					components.Dispose();
				}
			base.Dispose( disposing );
		}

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
			this.lblSettings = new galriTra.Controls.lanvariaLabel();
			this.lblSkillTagsH = new galriTra.Controls.lanvariaLabel();
			this.txtSkillTags = new galriTra.Controls.lanvariaTextEdit2();
			this.pnlTop.SuspendLayout();
			this.pnlMiddle.SuspendLayout();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Location = new System.Drawing.Point(0, 480);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(743, 59);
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
			this.pnlTop.Size = new System.Drawing.Size(743, 112);
			this.pnlTop.TabIndex = 1;
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.ForeColor = System.Drawing.Color.Black;
			this.lblName.Location = new System.Drawing.Point(156, 40);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(97, 13);
			this.lblName.TabIndex = 5;
			this.lblName.Text = "#ФИО оператора";
			// 
			// lblInner
			// 
			this.lblInner.AutoSize = true;
			this.lblInner.ForeColor = System.Drawing.Color.Black;
			this.lblInner.Location = new System.Drawing.Point(156, 64);
			this.lblInner.Name = "lblInner";
			this.lblInner.Size = new System.Drawing.Size(62, 13);
			this.lblInner.TabIndex = 4;
			this.lblInner.Text = "#Вн.номер";
			// 
			// lblState
			// 
			this.lblState.AutoSize = true;
			this.lblState.ForeColor = System.Drawing.Color.Black;
			this.lblState.Location = new System.Drawing.Point(156, 88);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(48, 13);
			this.lblState.TabIndex = 3;
			this.lblState.Text = "#Статус";
			// 
			// lanvariaLabel3
			// 
			this.lanvariaLabel3.AutoSize = true;
			this.lanvariaLabel3.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel3.Location = new System.Drawing.Point(28, 88);
			this.lanvariaLabel3.Name = "lanvariaLabel3";
			this.lanvariaLabel3.Size = new System.Drawing.Size(51, 13);
			this.lanvariaLabel3.TabIndex = 2;
			this.lanvariaLabel3.Text = "#Статус:";
			// 
			// lanvariaLabel2
			// 
			this.lanvariaLabel2.AutoSize = true;
			this.lanvariaLabel2.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel2.Location = new System.Drawing.Point(28, 64);
			this.lanvariaLabel2.Name = "lanvariaLabel2";
			this.lanvariaLabel2.Size = new System.Drawing.Size(111, 13);
			this.lanvariaLabel2.TabIndex = 1;
			this.lanvariaLabel2.Text = "#Внутренний номер:";
			// 
			// lanvariaLabel1
			// 
			this.lanvariaLabel1.AutoSize = true;
			this.lanvariaLabel1.ForeColor = System.Drawing.Color.Gray;
			this.lanvariaLabel1.Location = new System.Drawing.Point(28, 40);
			this.lanvariaLabel1.Name = "lanvariaLabel1";
			this.lanvariaLabel1.Size = new System.Drawing.Size(100, 13);
			this.lanvariaLabel1.TabIndex = 0;
			this.lanvariaLabel1.Text = "#ФИО оператора:";
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.ForeColor = System.Drawing.Color.Black;
			this.lblInfo.Location = new System.Drawing.Point(16, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(154, 13);
			this.lblInfo.TabIndex = 5;
			this.lblInfo.Text = "#Информация об операторе:";
			// 
			// bvl1
			// 
			this.bvl1.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.bvl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.bvl1.LineColor = System.Drawing.Color.Black;
			this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl1.LineMargin = 16;
			this.bvl1.Location = new System.Drawing.Point(0, 112);
			this.bvl1.Name = "bvl1";
			this.bvl1.Size = new System.Drawing.Size(743, 4);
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
			this.pnlMiddle.Size = new System.Drawing.Size(743, 204);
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
			this.Timetable.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.Timetable.ColorHeader = System.Drawing.Color.Azure;
			this.Timetable.ColorMain = System.Drawing.Color.SteelBlue;
			this.Timetable.ColorText = System.Drawing.Color.Gray;
			this.Timetable.Fill2In1 = true;
			this.Timetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Timetable.Location = new System.Drawing.Point(16, 24);
			this.Timetable.Name = "Timetable";
			this.Timetable.Size = new System.Drawing.Size(711, 172);
			this.Timetable.TabIndex = 6;
			this.Timetable.UseColorGroup = false;
			this.Timetable.UseFill2 = false;
			this.Timetable.WithMinutes = true;
			// 
			// lanvariaLabel4
			// 
			this.lanvariaLabel4.AutoSize = true;
			this.lanvariaLabel4.ForeColor = System.Drawing.Color.Black;
			this.lanvariaLabel4.Location = new System.Drawing.Point(16, 8);
			this.lanvariaLabel4.Name = "lanvariaLabel4";
			this.lanvariaLabel4.Size = new System.Drawing.Size(155, 13);
			this.lanvariaLabel4.TabIndex = 4;
			this.lanvariaLabel4.Text = "#Рабочий график оператора:";
			// 
			// bvl2
			// 
			this.bvl2.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.bvl2.Dock = System.Windows.Forms.DockStyle.Top;
			this.bvl2.LineColor = System.Drawing.Color.Black;
			this.bvl2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl2.LineMargin = 16;
			this.bvl2.Location = new System.Drawing.Point(0, 320);
			this.bvl2.Name = "bvl2";
			this.bvl2.Size = new System.Drawing.Size(743, 4);
			this.bvl2.TabIndex = 4;
			this.bvl2.Text = "lanvariaBevel2";
			// 
			// pnlBottom
			// 
			this.pnlBottom.Controls.Add(this.txtSkillTags);
			this.pnlBottom.Controls.Add(this.lblSkillTagsH);
			this.pnlBottom.Controls.Add(this.lblSettings);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottom.Location = new System.Drawing.Point(0, 324);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(743, 156);
			this.pnlBottom.TabIndex = 5;
			// 
			// lblSettings
			// 
			this.lblSettings.AutoSize = true;
			this.lblSettings.ForeColor = System.Drawing.Color.Black;
			this.lblSettings.Location = new System.Drawing.Point(16, 8);
			this.lblSettings.Name = "lblSettings";
			this.lblSettings.Size = new System.Drawing.Size(69, 13);
			this.lblSettings.TabIndex = 6;
			this.lblSettings.Text = "#Настройки";
			// 
			// lblSkillTagsH
			// 
			this.lblSkillTagsH.AutoSize = true;
			this.lblSkillTagsH.ForeColor = System.Drawing.Color.Gray;
			this.lblSkillTagsH.Location = new System.Drawing.Point(28, 32);
			this.lblSkillTagsH.Name = "lblSkillTagsH";
			this.lblSkillTagsH.Size = new System.Drawing.Size(61, 13);
			this.lblSkillTagsH.TabIndex = 7;
			this.lblSkillTagsH.Text = "#Skill-тэги:";
			// 
			// txtSkillTags
			// 
			this.txtSkillTags.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtSkillTags.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.txtSkillTags.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.txtSkillTags.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtSkillTags.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtSkillTags.DisabledForeColor = System.Drawing.Color.Empty;
			this.txtSkillTags.EditValue = "";
			this.txtSkillTags.Location = new System.Drawing.Point(159, 29);
			this.txtSkillTags.MainColor = System.Drawing.Color.Empty;
			this.txtSkillTags.Name = "txtSkillTags";
			this.txtSkillTags.SelectionLength = 0;
			this.txtSkillTags.SelectionStart = 0;
			this.txtSkillTags.Size = new System.Drawing.Size(568, 19);
			this.txtSkillTags.TabIndex = 8;
			this.txtSkillTags.UseColorGroup = false;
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
			this.Size = new System.Drawing.Size(743, 539);
			this.pnlTop.ResumeLayout(false);
			this.pnlTop.PerformLayout();
			this.pnlMiddle.ResumeLayout(false);
			this.pnlMiddle.PerformLayout();
			this.pnlBottom.ResumeLayout(false);
			this.pnlBottom.PerformLayout();
			this.ResumeLayout(false);

		}

		private void SetLanguage()
		{
			lblInfo.Text = Lang.Get(m_LangPref + "label.operatorinfo", "Информация об операторе:");
			lanvariaLabel3.Text = Lang.Get(m_LangPref + "label.state", "Статус:");
			lanvariaLabel2.Text = Lang.Get(m_LangPref + "label.innernumber", "Внутренний номер:");
			lanvariaLabel1.Text = Lang.Get(m_LangPref + "label.fullname", "ФИО оператора:");
			lanvariaLabel4.Text = Lang.Get(m_LangPref + "label.worksheet", "Рабочий график оператора:");

			lblSettings.Text = Lang.Get(m_LangPref + "label.settings", "Настройки");
			lblSkillTagsH.Text = Lang.Get(m_LangPref + "label.skilltags", "Skill-тэги:");


			// Value labels stay blank until RefreshData finds an operator.
			lblName.Text = "";
			lblInner.Text = "";
			lblState.Text = "";
		}

		private void RefreshData()
		{
			// With no operator set, the labels stay blank and the timetable keeps whatever it
			// held.
			if (m_Operator != null)
			{
				lblName.Text = m_Operator.Name;
				lblInner.Text = ClientStatic.CP.Info_GetUserPBXNumbersInString(m_Operator.Id);
				UpdateStateLabel();

				// The same right that adds the Save button decides whether the timetable can be
				// edited.
				Timetable.Enabled = ClientStatic.User.RightIsSet("CCOperators_EditTimetable");
				Timetable.SetPeriods1(m_Operator.TimeTablePeriods);
				Timetable.SetPeriods2(m_Operator.TimeTablePeriodsLunch);
				Timetable.Redraw();

				txtSkillTags.Text = SkillGroup.GetSkillTagCanonicalString(m_Operator.SkillTags);

			}
		}

		private string UserStateToString(EUserState us)
		{
			switch (us)
			{
				case EUserState.Disconnected: return Lang.Get("cli.enums.userstates.disconnected", "Не авторизован");
				case EUserState.Off: return Lang.Get("cli.enums.userstates.off2", "Ушел");
				case EUserState.Busy: return Lang.Get("cli.enums.userstates.busy", "Занят");
				case EUserState.Lunch: return Lang.Get("cli.enums.userstates.lunch", "Перерыв");
				case EUserState.Ready: return Lang.Get("cli.enums.userstates.ready2", "Свободен");
				case EUserState.Reserved: return Lang.Get("cli.enums.userstates.reserved", "В ожидании");
				case EUserState.WoPhone: return Lang.Get("cli.enums.userstates.wophone", "Без телефона");
			}
			// Any state not listed above shows as an empty label.
			return "";
		}

		/// <summary>
		/// Requires m_Operator to be set. The timer tick checks for null before calling this.
		/// </summary>
		private void UpdateStateLabel()
		{
			lblState.Text = UserStateToString(ClientStatic.CP.CallCenter_GetUserState(m_Operator.Id));
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			// Tag is the int given to ButtonProperty. Both events are raised with null sender and
			// arguments.
			switch ((int)Tag)
			{
				case 1:
					if (SaveClick != null)
					{
						SaveClick(null, null);
					}
					break;

				case 2:
					if (CancelClick != null)
					{
						CancelClick(null, null);
					}
					break;
			}
		}

		public void ClientShow()
		{
			RefreshData();
			m_StateRefreshTimer.Start();
		}

		public void ClientHide()
		{
			m_StateRefreshTimer.Stop();
		}

		public void KeyDownFromMainForm( KeyEventArgs e )
		{
			// Escape first shrinks an enlarged timetable and stops there, so it reaches Cancel
			// only on a second press.
			if (e.KeyData == Keys.Escape && Timetable.IsEnlarged)
			{
				Timetable.StopEnlarge();
				return;
			}

			buttonBar.KeyDownFromMainForm(e);
		}

		/// <summary>
		/// Needs Operator set, because m_Operator is used without a check. The tags are normalized
		/// and written back to the text box, so the user sees the same canonical string that is
		/// stored.
		/// </summary>
		public void ApplyChanges()
		{
			m_Operator.TimeTablePeriods = Timetable.GetPeriods1();
			m_Operator.TimeTablePeriodsLunch = Timetable.GetPeriods2();
			txtSkillTags.Text = SkillGroup.GetSkillTagCanonicalString(txtSkillTags.Text);
			m_Operator.SkillTags = txtSkillTags.Text;
		}

		private void m_StateRefreshTimer_Tick(object sender, EventArgs e)
		{
			// The timer can tick before an operator is assigned, and UpdateStateLabel needs one.
			if (m_Operator != null)
			{
				UpdateStateLabel();
			}
		}
	}
}
