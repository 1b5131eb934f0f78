/*
 * A WinForms page that shows an operator's timetable, with work and lunch periods, on a
 * PreciseTimetableControl, and below it an option list of countdowns and today's totals. The
 * constructor builds the list items once and keeps a reference to each label. ClientShow and
 * ClientHide start and stop a one-second timer, and each tick calls RefreshData. RefreshData
 * rebuilds every label from the Operator's periods, the current time, the current user state and
 * indexes fetched through ClientStatic.CP. If Operator is null, RefreshData throws, the exception
 * is logged, and nothing on the page updates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;
using System.Collections;
using OptionListSpace = galriTra.Controls.OptionListSpace;


namespace galriTra.CallCenter.Workplace.Controls
{
    public class TimetablePage : UserControl, IClientControl, IClientKeyDown, ICCWorkplaceControl
    {
        private System.Windows.Forms.Timer m_RefreshTimer;
        private System.ComponentModel.Container components;
        private Panel pnlTimetable;
        private PreciseTimetableControl Timetable;
        private lanvariaLabel lblTimetable;
        private OptionList oList;
        private EColorGroup m_ColorGroup = EColorGroup.Yellow;
        private string m_LangPref = "cli.modules.cc.workplace.timetable.";
        private OptionListSpace.OptionItemLabel o_ToStartDay;
        private OptionListSpace.OptionItemLabel o_ToEndDay;
        private OptionListSpace.OptionItemLabel o_ToStartLunch;
        private OptionListSpace.OptionItemLabel o_ToEndLunch;
        private OptionListSpace.OptionItemLabel o_TotalCC;
        private OptionListSpace.OptionItemLabel o_TotalCCOnline;
        private OptionListSpace.OptionItemLabel o_TotalCCLunched;
        private OptionListSpace.OptionItemLabel o_Upworked;
        private OptionListSpace.OptionItemLabel o_Uplunched;

        /// <summary>
        /// Counts ticks since the last ClientShow. It chooses the refresh depth: every 60th tick
        /// passes full=true, which reloads the periods into the timetable drawing.
        /// </summary>
        private int m_RefreshCounter = 0;
        /// <summary>
        /// ClientShow and ClientHide set this flag under m_RefreshLockObj. The tick handler
        /// restarts the timer only while the flag is true, so after ClientHide the timer stays
        /// stopped.
        /// </summary>
        private volatile bool m_IsRefreshActive = false;
        private object m_RefreshLockObj = new object();
        private CCallCenterOperator m_Operator;

        public TimetablePage(EColorGroup cg)
        {
            InitializeComponent();

            SetLanguage();

            m_RefreshTimer = new System.Windows.Forms.Timer();
            m_RefreshTimer.Interval = 1000;
            m_RefreshTimer.Tick += new System.EventHandler(m_RefreshTimer_Tick);

            // These settings override the designer values. The lunch periods are drawn as the
            // second fill, and the colour group becomes Yellow instead of the designer's Green.
            // The control is disabled, so it takes no user input.
            this.Timetable.Fill2In1 = true;
            this.Timetable.UseFill2 = true;
            this.Timetable.Enabled = false;
            this.Timetable.UseColorGroup = true;
            this.Timetable.ColorGroup = m_ColorGroup;
            this.Timetable.ColorFill2 = Color.Yellow;

            this.oList.ColorGroup = m_ColorGroup;

            string str;

            // Every label goes into a single chapter and group. Each returned item is cast to
            // OptionItemLabel and kept in a field, so RefreshData can set its Value, Visible and
            // Caption directly.
            str = Lang.Get(m_LangPref + "currentdayheader", "Текущий день:");
            OptionListSpace.ChapterItem ci = oList.Items.Add("1");

            OptionListSpace.GroupItem gi1 = ci.Items.Add(str);

            str = Lang.Get(m_LangPref + "TillWorkStart", "До начала рабочего дня:");
            o_ToStartDay = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "TillWorkFinish", "До конца рабочего дня:");
            o_ToEndDay = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "TillLunchStart", "До перерыва:");
            o_ToStartLunch = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "TillLunchFinish", "До конца перерыва:");
            o_ToEndLunch = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");


            str = Lang.Get(m_LangPref + "TotalInCC", "Сегодня в call-центре:");
            o_TotalCC = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "TotalInWork", "Cегодня в работе:");
            o_TotalCCOnline = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "TotalInLunch", "Сегодня в перерыве:");
            o_TotalCCLunched = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "OverWork", "Переработано:");
            o_Upworked = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");

            str = Lang.Get(m_LangPref + "OverLunch", "Превышение перерыва:");
            o_Uplunched = (OptionListSpace.OptionItemLabel)gi1.Items.Add(str, "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTimetable = new System.Windows.Forms.Panel();
            this.Timetable = new galriTra.Controls.PreciseTimetableControl();
            this.lblTimetable = new galriTra.Controls.lanvariaLabel();
            this.oList = new galriTra.Controls.OptionList();
            this.pnlTimetable.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTimetable
            // 
            this.pnlTimetable.Controls.Add(this.Timetable);
            this.pnlTimetable.Controls.Add(this.lblTimetable);
            this.pnlTimetable.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTimetable.Location = new System.Drawing.Point(0, 0);
            this.pnlTimetable.Name = "pnlTimetable";
            this.pnlTimetable.Size = new System.Drawing.Size(672, 204);
            this.pnlTimetable.TabIndex = 4;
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
            this.Timetable.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.Timetable.ColorHeader = System.Drawing.Color.Azure;
            this.Timetable.ColorMain = System.Drawing.Color.SteelBlue;
            this.Timetable.ColorText = System.Drawing.Color.Gray;
            this.Timetable.Fill2In1 = true;
            this.Timetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Timetable.Location = new System.Drawing.Point(16, 32);
            this.Timetable.Name = "Timetable";
            this.Timetable.Size = new System.Drawing.Size(640, 164);
            this.Timetable.TabIndex = 6;
            this.Timetable.UseColorGroup = false;
            this.Timetable.UseFill2 = false;
            this.Timetable.WithMinutes = true;
            // 
            // lblTimetable
            // 
            this.lblTimetable.AutoSize = true;
            this.lblTimetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTimetable.ForeColor = System.Drawing.Color.Black;
            this.lblTimetable.Location = new System.Drawing.Point(16, 16);
            this.lblTimetable.Name = "lblTimetable";
            this.lblTimetable.Size = new System.Drawing.Size(155, 13);
            this.lblTimetable.TabIndex = 4;
            this.lblTimetable.Text = "#Рабочий график оператора:";
            // 
            // oList
            // 
            this.oList.BackColor = System.Drawing.Color.White;
            this.oList.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.oList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.oList.Location = new System.Drawing.Point(0, 204);
            this.oList.Name = "oList";
            this.oList.Size = new System.Drawing.Size(672, 212);
            this.oList.TabIndex = 5;

            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.oList);
            this.Controls.Add(this.pnlTimetable);
            this.Name = "TimetablePage";
            this.Size = new System.Drawing.Size(672, 416);
            this.pnlTimetable.ResumeLayout(false);
            this.pnlTimetable.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void SetLanguage()
        {
            // nostr must be set before the first RefreshData, because RefreshData uses it both as
            // the placeholder text and as the marker for rows to hide.
            nostr = Lang.Get(m_LangPref + "na", "<нет>");

            lblTimetable.Text = Lang.Get(m_LangPref + "timetabletitle", "Рабочий график оператора:");
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        public void ClientShow()
        {
            lock (m_RefreshLockObj)
            {
                m_IsRefreshActive = true;
            }
            // Refreshes everything at once so the page is filled before the first tick. The
            // counter is reset, so the first tick counts as 1.
            RefreshData(true, true, true);
            m_RefreshCounter = 0;
            m_RefreshTimer.Start();
        }

        public void ClientHide()
        {
            lock (m_RefreshLockObj)
            {
                m_IsRefreshActive = false;
            }
            m_RefreshTimer.Stop();
        }

        /// <summary>
        /// Setting the operator does not redraw anything. The countdowns read it on the next tick,
        /// but the timetable drawing picks up new periods only at the next full refresh (ClientShow
        /// or every 60th tick).
        /// </summary>
        public CCallCenterOperator Operator
        {
            get { return m_Operator; }
            set
            {
                m_Operator = value;
            }
        }

        private void m_RefreshTimer_Tick(object sender, System.EventArgs e)
        {
            // The timer stays stopped while the refresh runs, so the next second is counted from
            // the end of this refresh rather than from the last tick.
            m_RefreshTimer.Stop();
            m_RefreshCounter++;

            // Example: tick 10 passes db=true and full=false, and tick 60 passes both as true, so
            // the timetable drawing is reloaded about once a minute while the page is shown.
            RefreshData(true,
                m_RefreshCounter % 10 == 0,
                m_RefreshCounter % 60 == 0);

            lock (m_RefreshLockObj)
            {
                if (m_IsRefreshActive)
                {
                    m_RefreshTimer.Start();
                }
            }
        }

        /// <summary>
        /// The placeholder for "no value". A label whose computed string still equals it is hidden.
        /// </summary>
        private string nostr = "";

        private void RefreshData(bool time, bool db, bool full)
        {
            try
            {
                if (full)
                {
                    // Runs only on full refreshes. It loads work periods as the first fill and
                    // lunch periods as the second, then redraws.
                    Timetable.SetPeriods1(m_Operator.TimeTablePeriods);
                    Timetable.SetPeriods2(m_Operator.TimeTablePeriodsLunch);
                    Timetable.Redraw();
                }

                DateTime now = DateTime.Now;
                DayOfWeek dow = now.DayOfWeek;

                lanvaria.Objects.CTimePeriods tt = m_Operator.TimeTablePeriods;
                lanvaria.Objects.CTimePeriods tl = m_Operator.TimeTablePeriodsLunch;
                ArrayList tta = m_Operator.TimeTablePeriods.GetDayOfWeek(dow);
                ArrayList ttl = m_Operator.TimeTablePeriodsLunch.GetDayOfWeek(dow);

                tt.CheckDateTimeCovered(now);
                tl.CheckDateTimeCovered(now);


                // Both intervals are in milliseconds, which is why they are multiplied by 10000
                // ticks below. A value is shown only if it is shorter than the time left until
                // midnight. Example: at 22:00, till_the_end is 7,200,000 ms, so a start ten hours
                // away leaves nostr and the row is hidden.
                double till_the_start = tt.GetIntervalToNearestActivation(DateTime.Now);
                double till_lunch = tl.GetIntervalToNearestActivation(DateTime.Now);
                TimeSpan end_of_day = now.AddDays(1).Date - now;
                double till_the_end = end_of_day.TotalMilliseconds;
                lanvaria.Objects.EUserState us = ClientStatic.CurrentUserState;

                string sTillStart = nostr;
                if (till_the_start < till_the_end)
                {
                    // The cast applies before the multiplication, so any fractional milliseconds
                    // are dropped before converting to ticks.
                    sTillStart = TextFunctions.GetTimeString_HMtext(new TimeSpan((long)till_the_start * 10000L), nostr);
                }
                string sTillLunch = nostr;
                if (till_lunch < till_the_end)
                {
                    sTillLunch = TextFunctions.GetTimeString_HMtext(new TimeSpan((long)till_lunch * 10000L), nostr);
                }
                string endlunch = nostr;
                string overlunch = nostr;


                // If now lies strictly inside a lunch period, endlunch gets the time left in it
                // and the loop stops. If the user is InLunch after a period has finished,
                // overlunch gets the time since that finish; later finished periods overwrite it.
                // Example: lunch from 13:00 to 14:00, now 14:20 with state InLunch, gives
                // overlunch of 20 minutes.
                for (int i = 0; i < ttl.Count; ++i)
                {
                    TimePeriod tp = ttl[i] as TimePeriod;
                    if (tp.StartTime.TimeOfDay < now.TimeOfDay && tp.FinishTime.TimeOfDay > now.TimeOfDay)
                    {
                        TimeSpan first_part = tp.FinishTime.TimeOfDay - now.TimeOfDay;
                        endlunch = TextFunctions.GetTimeString_HMtext(first_part, "");
                        overlunch = nostr;
                        break;
                    }
                    else if (tp.FinishTime.TimeOfDay < now.TimeOfDay && us == lanvaria.Objects.EUserState.InLunch)
                    {
                        TimeSpan second_part = now.TimeOfDay - tp.FinishTime.TimeOfDay;
                        overlunch = TextFunctions.GetTimeString_HMtext(second_part, "");
                    }
                }

                string tillend = nostr;
                string worksuffix = nostr;
                bool in_the_day = false;

                // If now is inside a work period, tillend is the time to its finish. If a period
                // starts later, tillend is the time until that start and the loop stops. Each
                // period that has already finished sets the end-of-day text and its overtime into
                // worksuffix. Example: a shift from 09:00 to 18:00 at 18:30 gives the end-of-day
                // text and 30 minutes overworked.
                for (int i = 0; i < tta.Count; ++i)
                {
                    TimePeriod tp = tta[i] as TimePeriod;
                    if (tp.StartTime.TimeOfDay < now.TimeOfDay && tp.FinishTime.TimeOfDay > now.TimeOfDay)
                    {
                        TimeSpan first_part = tp.FinishTime.TimeOfDay - now.TimeOfDay;
                        tillend = TextFunctions.GetTimeString_HMtext(first_part, "");
                        worksuffix = nostr;
                        break;
                    }
                    else if (tp.StartTime.TimeOfDay > now.TimeOfDay)
                    {
                        TimeSpan second_part = tp.StartTime.TimeOfDay - now.TimeOfDay;
                        tillend = TextFunctions.GetTimeString_HMtext(second_part, "");
                        in_the_day = true;
                        break;
                    }
                    else if (tp.FinishTime.TimeOfDay < now.TimeOfDay && !in_the_day)
                    {
                        tillend = Lang.Get(m_LangPref + "endofday", "Конец дня");
                        TimeSpan third_part = now.TimeOfDay - tp.FinishTime.TimeOfDay;
                        worksuffix = TextFunctions.GetTimeString_HMtext(third_part, "");
                    }
                }

                string todcc = nostr, todw = nostr, todl = nostr;
                ArrayList at = new ArrayList();
                // A non-empty result must hold at least five elements. Elements 2 to 4 are
                // converted as seconds (10,000,000 ticks each) into today's time in the call
                // centre, at work and at lunch. An empty list leaves all three as nostr.
                ClientStatic.CP.CallCenter_Workplace_Info_GetIndexes(ref at);
                if (at != null && at.Count > 0)
                {
                    double d0 = (double)at[1];
                    double d1 = (double)at[2];
                    double d2 = (double)at[3];
                    double d3 = (double)at[4];

                    todcc = TextFunctions.GetTimeString_HMtext(new TimeSpan((long)d1 * 10000000L), nostr);
                    todw = TextFunctions.GetTimeString_HMtext(new TimeSpan((long)d2 * 10000000L), nostr);
                    todl = TextFunctions.GetTimeString_HMtext(new TimeSpan((long)d3 * 10000000L), nostr);
                }



                o_ToStartDay.Value = sTillStart;
                o_ToEndDay.Value = tillend;
                o_ToStartLunch.Value = sTillLunch;
                o_ToEndLunch.Value = endlunch;

                o_TotalCC.Value = todcc;
                o_TotalCCOnline.Value = todw;
                o_TotalCCLunched.Value = todl;

                o_Upworked.Value = worksuffix;
                o_Uplunched.Value = overlunch;

                // Rows are hidden by comparing each string with nostr. The day-end row and the
                // three totals stay visible even when they show nostr.
                o_Upworked.Visible = worksuffix != nostr;
                o_Uplunched.Visible = overlunch != nostr;

                o_ToStartDay.Visible = sTillStart != nostr;
                o_ToStartLunch.Visible = sTillLunch != nostr;
                o_ToEndLunch.Visible = endlunch != nostr;
                
                // While a lunch is in progress (end-of-lunch row visible), the start-of-lunch row
                // is relabelled to refer to the next lunch.
                string caption_before = Lang.Get(m_LangPref + "TillNextLunchStart", "До следующего перерыва:");
                string caption_after = Lang.Get(m_LangPref + "TillLunchStart", "До перерыва:");
                o_ToStartLunch.Caption = o_ToEndLunch.Visible ?
                    caption_before : caption_after;
                
                // Repaints the list once, after every label value and visibility has been set.
                oList.RedrawFullSelf();

            }
            catch ( Exception ex )
            {
                // Any failure is logged and swallowed. The tick handler still restarts the timer,
                // so a failing refresh is retried every second.
                ClientStatic.Log( ex );
            }
        }

    }//TimetablePage


}//ns
