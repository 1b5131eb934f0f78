/*
 * Shows a live summary for one call-center operator in an option list: today's indicators, the
 * call in progress, the queue and the operator's active tasks. The constructor builds the list's
 * rows once and keeps references to the labels. RefreshData later fills those labels from
 * ClientStatic.CP calls keyed by OperatorId. ClientShow does a full refresh and starts a
 * one-second timer. Each tick reloads the call and queue rows every fourth second, the indicators
 * every tenth and the task list every twenty-fifth, until ClientHide stops the timer or the
 * control is hidden. The task rows loaded by RefreshData are kept in m_Tasks and reused to name
 * the task of the current call.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Controls.OptionListSpace;

namespace galriTra.CallCenter.Operators.Controls
{
    public class InformationControl : System.Windows.Forms.UserControl, IClientControl
    {
        private System.ComponentModel.Container components = null;
        private System.Guid m_OperatorId = System.Guid.Empty;

        /// <summary>
        /// Prefix joined to every key this control passes to Lang.Get, so each key is this prefix
        /// plus a short suffix such as "todaysuccess".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.operators.summary.";
        private System.Windows.Forms.Timer m_RefreshTimer;
        private galriTra.Controls.OptionList oList;
        private galriTra.Controls.OptionListSpace.OptionItemLabel dbsuccess;
        private galriTra.Controls.OptionListSpace.OptionItemLabel dblunch;
        private galriTra.Controls.OptionListSpace.OptionItemLabel talkabonent;
        private galriTra.Controls.OptionListSpace.OptionItemLabel talknumber;
        private galriTra.Controls.OptionListSpace.OptionItemLabel talktask;
        private galriTra.Controls.OptionListSpace.OptionItemLabel talklength;
        private galriTra.Controls.OptionListSpace.OptionItemLabel calllength;
        private galriTra.Controls.OptionListSpace.OptionItemLabel queuedepth;
        private galriTra.Controls.OptionListSpace.OptionItemLabel queuelength;
        private galriTra.Controls.OptionListSpace.GroupItem tasks;
        private galriTra.Controls.OptionListSpace.GroupItem indexgr;
        private galriTra.Controls.EColorGroup m_ColorGroup;
        /// <summary>
        /// Tick count that decides which sections reload; it runs from 0 to 999 and then wraps.
        /// </summary>
        private int m_RefreshCounter = 0;
        /// <summary>
        /// Talk duration seen at the previous call-status refresh, starting at zero. A larger new
        /// reading while a subscriber is shown means the same call is still running.
        /// </summary>
        private System.TimeSpan m_LastTalkTime;
        /// <summary>
        /// Raw task rows from the last task load, each an object[] of two CGuidString values and an
        /// outgoing flag. It stays null until the first task load and is read again to name the
        /// task of the current call.
        /// </summary>
        ArrayList m_Tasks = null;
        /// <summary>
        /// Localized placeholder for a missing value, set by SetLanguage. RefreshData compares the
        /// subscriber row against it to tell whether a call's details are already shown.
        /// </summary>
        String nostr = "";
        private lanvaria.Objects.CCallCenterOperator m_Operator;
        /// <summary>
        /// Setting the operator also sets OperatorId, or Guid.Empty when the operator is null,
        /// because every server call in RefreshData uses the id.
        /// </summary>
        public lanvaria.Objects.CCallCenterOperator Operator { get { return m_Operator; } set { m_Operator = value; m_OperatorId = ((value == null) ? Guid.Empty : value.Id); } }
        /// <summary>
        /// Setting the id alone leaves Operator as it was; RefreshData reads only the id.
        /// </summary>
        public System.Guid OperatorId
        {
            get { return m_OperatorId; }
            set { m_OperatorId = value; }
        }
        /// <summary>
        /// Builds three numbered chapters: indicators, current talk plus queue, and active tasks.
        /// SetLanguage runs first so that nostr already holds the localized placeholder when rows
        /// are created with it. The timer is configured here but only started by ClientShow.
        /// </summary>
        public InformationControl(galriTra.Controls.EColorGroup cg)
        {
            InitializeComponent();
            SetLanguage();
            m_ColorGroup = cg;

            m_RefreshTimer = new System.Windows.Forms.Timer();
            m_RefreshTimer.Tick += new EventHandler(m_RefreshTimer_Tick);
            m_RefreshTimer.Interval = 1000;

            String str = "";

            ChapterItem ci1 = oList.Items.Add("1");
            str = Lang.Get(m_LangPref + "indicatorsheader", "Показатели:");
            GroupItem gi1 = ci1.Items.Add(str);
            str = Lang.Get(m_LangPref + "todaysuccess", "Успешных сегодня:");
            dbsuccess = (OptionItemLabel)gi1.Items.Add(str, "");
            str = Lang.Get(m_LangPref + "todaylunch", "В перерыве сегодня:");
            dblunch = (OptionItemLabel)gi1.Items.Add(str, "");
            // Kept so RefreshData can clear this group and rebuild it with the two fixed rows
            // followed by the custom indicators.
            indexgr = gi1;

            ChapterItem ci2 = oList.Items.Add("2");
            str = Lang.Get(m_LangPref + "currenttalkheader", "Текущий разговор:");
            GroupItem gi2 = ci2.Items.Add(str);

            str = Lang.Get(m_LangPref + "abonentname", "Абонент:");
            talkabonent = (OptionItemLabel)gi2.Items.Add(str, nostr);
            str = Lang.Get(m_LangPref + "abonentnumber", "Номер абонента:");
            talknumber = (OptionItemLabel)gi2.Items.Add(str, nostr);
            str = Lang.Get(m_LangPref + "task", "Задача:");
            talktask = (OptionItemLabel)gi2.Items.Add(str, nostr);
            str = Lang.Get(m_LangPref + "talktime", "В разговоре:");
            talklength = (OptionItemLabel)gi2.Items.Add(str, nostr);
            str = Lang.Get(m_LangPref + "talkhandletime", "Время обработки звонка:");
            calllength = (OptionItemLabel)gi2.Items.Add(str, nostr);

            str = Lang.Get(m_LangPref + "queueheader", "Очередь:");
            // gi2 is reused for a second group in the same chapter; the talk rows above stay in
            // the first group.
            gi2 = ci2.Items.Add(str);

            str = Lang.Get(m_LangPref + "queuesize", "Глубина очереди:");
            queuedepth = (OptionItemLabel)gi2.Items.Add(str, nostr);
            str = Lang.Get(m_LangPref + "queuetime", "Время ожидания:");
            queuelength = (OptionItemLabel)gi2.Items.Add(str, nostr);

            ChapterItem ci3 = oList.Items.Add("3");
            str = Lang.Get(m_LangPref + "activetasksheader", "Активные задачи:");
            GroupItem gi3 = ci3.Items.Add(str);

            // Three blank rows fill the group until the first task load clears it.
            gi3.Items.Add("");
            gi3.Items.Add("");
            gi3.Items.Add("");
            tasks = gi3;
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
		private void InitializeComponent()
		{
            this.oList = new galriTra.Controls.OptionList();
            this.SuspendLayout();
            // 
            // oList
            // 
            this.oList.BackColor = System.Drawing.Color.White;
            this.oList.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.oList.Dock = DockStyle.Fill;
            this.oList.Location = new System.Drawing.Point(0, 0);
            this.oList.Name = "oList";
            this.oList.Size = new System.Drawing.Size(640, 432);
            this.oList.TabIndex = 1;
            // 
            // InformationControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.oList);
            this.Name = "InformationControl";
            this.Size = new System.Drawing.Size(640, 432);
            this.ResumeLayout(false);

		}
        #endregion

        private void SetLanguage()
        {
            nostr = Lang.Get(m_LangPref + "NA", "<нет>");
        }

        /// <summary>
        /// Loads every section at once, then resets the counter so the staggered reloads count from
        /// this moment.
        /// </summary>
        public void ClientShow()
        {
            RefreshData(true, true, true, true, true);
            m_RefreshCounter = 0;
            m_RefreshTimer.Start();
        }
        public void ClientHide()
        {
            m_RefreshTimer.Stop();
        }
        private void m_RefreshTimer_Tick(object sender, EventArgs e)
        {
            m_RefreshCounter++;
            // 1000 divides by 4, 10 and 25, so wrapping to 0 keeps the cadence: the tick after 999
            // reloads everything, just as tick 1000 would.
            if (m_RefreshCounter >= 1000)
                m_RefreshCounter = 0;

            // The timer is off while the server calls run, so the next second is counted from the
            // end of the refresh. It is restarted only while the control is visible.
            m_RefreshTimer.Stop();

            // At tick 20, for example, 20 % 4 and 20 % 10 are 0 but 20 % 25 is not, so the call,
            // queue and indicator sections reload and the task list does not.
            RefreshData(true, m_RefreshCounter % 4 == 0, m_RefreshCounter % 4 == 0, m_RefreshCounter % 10 == 0, m_RefreshCounter % 25 == 0);

            if (this.Visible)
                m_RefreshTimer.Start();
        }

        /// <summary>
        /// Each flag selects one section to reload from the server. All sections share one try
        /// block, so an exception is logged and the remaining sections and the redraw are skipped
        /// for that call. The task section runs before the talk section, so on a full refresh
        /// m_Tasks is filled before the current task is looked up in it.
        /// </summary>
        private void RefreshData(bool loadtime, bool loadpbxss, bool loadqueue, bool loaddb, bool loadtasks)
        {
            try
            {
                if (loaddb)
                {
                    // The group is rebuilt rather than updated because the number of custom
                    // indicators returned can change between loads.
                    indexgr.Items.Clear();
                    indexgr.Items.Add(dbsuccess);
                    indexgr.Items.Add(dblunch);

                    ArrayList indexes = new ArrayList();
                    ClientStatic.CP.CallCenter_Operator_Info_GetIndexes(m_OperatorId, ref indexes);
                    // indexes must hold at least five entries; entry 0 is shown as the success
                    // count.
                    dbsuccess.Value = indexes[0].ToString();

                    int sint = (int)((double)indexes[1]);
                    int pint = (int)((double)indexes[2]);
                    int oint = (int)((double)indexes[3]);
                    double tsd = (double)indexes[4];
                    // Break time arrives as seconds in a double. The cast to long happens before
                    // the multiply, so fractions are dropped: 90.7 becomes 90 seconds, which is 1
                    // minute 30 seconds.
                    TimeSpan ts = new System.TimeSpan((long)tsd * System.TimeSpan.TicksPerSecond);
                    dblunch.Value = TextFunctions.GetTimeString_HMtext(ts, nostr);   //Текст1(H)+Текст2(M)

                    ArrayList indexescustom = new ArrayList();
                    ClientStatic.CP.CallCenter_Operator_Info_GetIndexesCustom(m_OperatorId, ref indexescustom);
                    for (int i = 0; i < indexescustom.Count; i++)
                    {
                        // Each custom entry is an object[] with a display name at 0 and a value at
                        // 1, added as one extra row after the fixed two.
                        object[] customarr = indexescustom[i] as object[];
                        string customname = customarr[0] as string;
                        object customvalue = customarr[1];
                        indexgr.Items.Add(customname, customvalue.ToString());
                    }
                }

                if (loadtasks)
                {
                    tasks.Items.Clear();
                    // The same list object is kept across loads and emptied before GetTasks
                    // refills it through ref.
                    if (m_Tasks == null)
                        m_Tasks = new ArrayList();
                    m_Tasks.Clear();

                    ClientStatic.CP.CallCenter_Operator_Info_GetTasks(m_OperatorId, ref m_Tasks);
                    ArrayList strs = new ArrayList();
                    for (int i = 0; i < m_Tasks.Count; i++)
                    {
                        object[] arr = m_Tasks[i] as object[];
                        CGuidString gs1 = arr[0] as CGuidString;
                        CGuidString gs2 = arr[1] as CGuidString;
                        bool isout = (bool)arr[2];
                        String nINstr = Lang.Get(m_LangPref + "IsIn", "вх.");
                        String nOUTstr = Lang.Get(m_LangPref + "IsOut", "исх.");
                        // Each row reads as the first name, a dash, the second name and an in or
                        // out mark taken from the flag.
                        strs.Add(gs1.Name + "  —  " + gs2.Name + " (" + (isout ? nOUTstr : nINstr) + ")");
                    }
                    // The built strings are sorted with the default comparer, so rows appear in
                    // text order starting from the first name.
                    strs.Sort();
                    for (int i = 0; i < strs.Count; i++)
                        tasks.Items.Add(strs[i] as string);
                }

                // ГРУППА, "В разговоре:"-ИНФОРМАЦИЯ о текущем сеансе разговора
                if (loadpbxss)
                {
                    bool isconn = ClientStatic.CP.CallCenter_Operator_CheckIsConnected(m_OperatorId);

                    // With no connection, every talk row returns to the placeholder and the
                    // call-handling row is hidden. That hidden state also stops the fast path
                    // below from updating it.
                    if (!isconn)
                    {
                        talkabonent.Value = nostr;
                        talknumber.Value = nostr;
                        talktask.Value = nostr;
                        talklength.Value = nostr;
                        calllength.Value = nostr;
                        calllength.Visible = false;
                    }
                    else
                    {
                        // talks holds the talk duration, the call-handling duration, a limit flag
                        // and the limit time, in that order.
                        object[] talks = ClientStatic.CP.CallCenter_Operator_GetConnectedParams(m_OperatorId);
                        if (talks != null)
                        {
                            TimeSpan ts_TalkLength = (TimeSpan)talks[0];
                            TimeSpan ts_CallLength = (TimeSpan)talks[1];
                            bool isCallLimit = (bool)talks[2];
                            TimeSpan tsLimit = (TimeSpan)talks[3];

                            // Fast path: if the talk time grew since the last refresh and a
                            // subscriber is already shown, the call is the same one, so only the
                            // call-handling time is redrawn. Otherwise the full talk details are
                            // fetched. That happens on the first refresh after connecting, or on a
                            // new call whose reading drops, for example from 00:00:40 to 00:00:03.
                            if (ts_TalkLength.CompareTo(m_LastTalkTime) > 0 && talkabonent.Value != nostr)
                            {
                                m_LastTalkTime = ts_TalkLength;
                                if (calllength.Visible)
                                {
                                    String str = TextFunctions.GetTimeString_hMS(ts_CallLength, nostr);
                                    if (isCallLimit)
                                    {
                                        String permittedstr = Lang.Get(m_LangPref + "timelimit", "допустимо");
                                        str = str + " (" + permittedstr + " " + TextFunctions.GetTimeString_hMS(tsLimit, nostr) + ")";
                                    }
                                    calllength.Value = str;
                                }
                            }
                            else
                            {
                                // talkinfos must have at least eight entries. Entries 0, 1, 3, 4,
                                // 6 and 7 are cast to name, number, two ids, limit count and limit
                                // time; a wrong type throws into the catch below.
                                object[] talkinfos = ClientStatic.CP.CallCenter_Operator_Info_GetTalk(m_OperatorId);

                                if (talkinfos != null && talkinfos.Length >= 8)
                                {
                                    string abonentname = talkinfos[0] as string;
                                    string abonentnumber = talkinfos[1] as string;
                                    Guid website = (Guid)talkinfos[3];
                                    Guid actionTaskGuid = (Guid)talkinfos[4];
                                    int talkLimit = (int)talkinfos[6];
                                    TimeSpan talkLimitTime = (TimeSpan)talkinfos[7];

                                    talkabonent.Value = abonentname;
                                    talknumber.Value = abonentnumber;

                                    // The task row is named by matching the call's task id against
                                    // the second id of each row from the last task load. If
                                    // nothing matches, talktask keeps its previous text.
                                    for (int i = 0; i < m_Tasks.Count; i++)
                                    {
                                        object[] arr = m_Tasks[i] as object[];
                                        CGuidString gs1 = arr[0] as CGuidString;
                                        CGuidString gs2 = arr[1] as CGuidString;
                                        bool isout = (bool)arr[2];
                                        if (actionTaskGuid == gs2.Id)
                                        {
                                            String nINstr = Lang.Get(m_LangPref + "IsIn", "вх.");
                                            String nOUTstr = Lang.Get(m_LangPref + "IsOut", "исх.");
                                            talktask.Value = gs1.Name + "  —  " + gs2.Name + " (" + (isout ? nOUTstr : nINstr) + ")";
                                            break;
                                        }
                                    }

                                    // The call-handling row is shown only when the call has a
                                    // task. Here the limit suffix depends on talkLimit from
                                    // talkinfos, while the limit time shown still comes from
                                    // talks.
                                    if (actionTaskGuid != Guid.Empty)
                                    {
                                        calllength.Visible = true;
                                        String str = TextFunctions.GetTimeString_hMS(ts_CallLength, nostr);
                                        if (talkLimit > 0)
                                        {
                                            String permittedstr = Lang.Get(m_LangPref + "timelimit", "допустимо");
                                            str = str + " (" + permittedstr + " " + TextFunctions.GetTimeString_hMS(tsLimit, nostr) + ")";
                                        }
                                        calllength.Value = str;
                                    }
                                }
                            }

                            // Both branches end by showing the talk time and remembering it for
                            // the next comparison.
                            talklength.Value = TextFunctions.GetTimeString_hMS(ts_TalkLength, nostr);
                            m_LastTalkTime = ts_TalkLength;
                        }
                    }
                }

                // ГРУППА, "Очередь:"-ИНФОРМАЦИЯ О ГЛУБИНЕ И ВРЕМЕНИ ОЖИДАНИЯ, ЕСЛИ ОПЕРАТОР РАБОТАЕТ С ОЧЕРЕДЬЮ
                if (loadqueue)
                {
                    object[] ds = ClientStatic.CP.CallCenter_Operator_Info_GetQueue(m_OperatorId);
                    // The queue rows update only when at least two values come back; otherwise the
                    // previous depth and wait time stay on screen.
                    if (ds.Length >= 2)
                    {
                        int depth = (int)ds[0];
                        String strdepth = "";
                        // A depth of zero or less shows the placeholder instead of a number.
                        if (depth > 0)
                            strdepth = depth.ToString();
                        else
                            strdepth = nostr;
                        queuedepth.Value = strdepth;
                        TimeSpan ts = (TimeSpan)ds[1];
                        queuelength.Value = TextFunctions.GetTimeString_hMS(ts, nostr);
                    }
                }

                // Redraws the whole list once, after all the selected sections have changed their
                // rows.
                this.oList.RedrawFullSelf();
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
            }
        }
    }
}
