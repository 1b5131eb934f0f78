/*
 * Builds an operator information page that shows today's indicators, the current call, the queue
 * and the operator's tasks in an OptionList, with an F12 button for calling a supervisor. Data
 * arrives by two paths. A load started through ResourceCounter.StartThread fills three cached
 * ArrayLists from ClientStatic.CP, and RefreshData copies those caches, plus live call and queue
 * data, into the list labels. ClientShow starts the cycle with one load and a full refresh; a
 * one-second timer then repeats the refresh and reloads the caches every tenth tick. Clicking a
 * task row asks CP to attach the current call to that task.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra;
using lanvaria;
using lanvaria.Service;

using System.Threading;

namespace galriTra.CallCenter.Workplace.Controls
{
    /// <summary>
    /// Страница с информацией: показатели, очереди, задачи
    /// </summary>
    public class InformationPage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, ICCWorkplaceControl
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Prefix for this page's localization keys; the supervisor button and the run-task hover
        /// text use keys built without it.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.workplace.summary.";
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Timer m_RefreshTimer;
        private galriTra.Controls.OptionList oList;

        // ------------------------------
        // Элементы списка
        // ------------------------------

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
        /// Counts timer ticks from 0 to 999 and then wraps; the cache reload runs when it is a
        /// multiple of 10, so about every ten seconds.
        /// </summary>
        private int m_RefreshCounter = 0;

        // ------------------------------
        // Асинхронная загрузка данных с БД
        // ------------------------------

        private volatile bool m_IsAsyncDbRunning = false;
        /// <summary>
        /// Set by RefreshDbDataSync after all three caches are replaced; nothing in this class
        /// resets it, so once the first load has finished, every later wait on it returns at once.
        /// </summary>
        private ManualResetEvent m_DbLoadEvent = new ManualResetEvent(false);
        /// <summary>
        /// Caches filled by RefreshDbDataSync and read by RefreshData. Indexes hold at least five
        /// values read by position, custom indexes hold object[] {name, value} pairs, and tasks
        /// hold object[] {project, task, isOutgoing} with CGuidString entries.
        /// </summary>
        private ArrayList m_CurrentIndexes;
        private ArrayList m_CurrentIndexesCustom;
        private ArrayList m_CurrentTasks;
        /// <summary>
        /// The connected caller's talkstarttick seen on the last refresh; a different value marks a
        /// new call and makes RefreshData query the call details again.
        /// </summary>
        private uint m_TalkStartTick;

        /// <summary>
        /// конс
        /// </summary>
        public InformationPage(galriTra.Controls.EColorGroup cg)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Must run before the lists are filled: nostr starts empty and is used below as the
            // initial value of the call and queue labels.
            this.SetLanguage();

            m_ColorGroup = cg;
            ButtonBar.ColorGroup = cg;

            // ------------------------------
            // Кнопки
            // ------------------------------

            string sbtn = "";
            // Overrides the 110 set in InitializeComponent.
            ButtonBar.MaxWidth = 130;            
            sbtn = Lang.Get("cli.modules.cc.workplace.commands.callsupervisor", "Позвать супервизора");
            // The last argument, 1, is the tag that ButtonBar_OnButtonPressed switches on.
            ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(sbtn, "F12", Keys.F12, 1));
            
            // ------------------------------
            // Таймер обновления
            // ------------------------------            
            m_RefreshTimer = new System.Windows.Forms.Timer();
            m_RefreshTimer.Tick += new EventHandler(this.m_RefreshTimer_Tick);
            // The timer is only created here; ClientShow starts it.
            m_RefreshTimer.Interval = 1 * 1000; //1 секунда

            // ------------------------------
            // Заполнение основного списка
            // ------------------------------

            // ChapterItem
            galriTra.Controls.OptionListSpace.ChapterItem root;
            // Three chapters, "1", "2" and "3", hold the indicator group, the call and queue
            // groups, and the task group in that order.
            root = oList.Items.Add("1");

            // GroupItem ================
            sbtn = Lang.Get(m_LangPref + "indicatorsheader", "Показатели:");
            galriTra.Controls.OptionListSpace.GroupItem group2;
            group2 = root.Items.Add(sbtn);

            sbtn = Lang.Get(m_LangPref + "todaysuccess", "Успешных сегодня:");
            dbsuccess = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, "");
            sbtn = Lang.Get(m_LangPref + "todaylunch", "В перерыве сегодня:");
            dblunch = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, "");
            // Kept so RefreshData can clear this group and rebuild it with the two fixed labels
            // followed by the custom indexes.
            this.indexgr = group2;

            // GroupItem ================
            root = oList.Items.Add("2");
            sbtn = Lang.Get(m_LangPref + "currenttalkheader", "Текущий разговор:");
            group2 = root.Items.Add(sbtn);

            sbtn = Lang.Get(m_LangPref + "abonentname", "Абонент:");
            // Call and queue labels start with the placeholder, while the two indicator labels
            // above start empty until the first cache pass.
            talkabonent = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);
            sbtn = Lang.Get(m_LangPref + "abonentnumber", "Номер абонента:");
            talknumber = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);
            sbtn = Lang.Get(m_LangPref + "task", "Задача:");
            talktask = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);            
            sbtn = Lang.Get(m_LangPref + "talktime", "В разговоре:");
            talklength = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);
            sbtn = Lang.Get(m_LangPref + "talkhandletime", "Время обработки звонка:");
            calllength = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);

            sbtn = Lang.Get(m_LangPref + "queueheader", "Очередь:");
            group2 = root.Items.Add(sbtn);
            sbtn = Lang.Get(m_LangPref + "queuesize", "Глубина очереди:");
            queuedepth = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);
            sbtn = Lang.Get(m_LangPref + "queuetime", "Время ожидания:");
            queuelength = (galriTra.Controls.OptionListSpace.OptionItemLabel)group2.Items.Add(sbtn, nostr);

            // GroupItem ================
            root = oList.Items.Add("3");
            sbtn = Lang.Get(m_LangPref + "activetasksheader", "Мои задачи:");
            group2 = root.Items.Add(sbtn);
            // Placeholder rows; the first RefreshData with loaddb clears them and adds one row per
            // cached task.
            group2.Items.Add("");
            group2.Items.Add("");
            group2.Items.Add("");
            this.tasks = group2;
            // Hover links are turned on here, but RefreshData later sets DoHover from whether a
            // connected or flashed caller is on an external line.
            tasks.DoHover = true;
            tasks.HoverMode = galriTra.Controls.OptionListSpace.GroupItem.EHoverMode.Link;            
            tasks.HoverTextExtra = Lang.Get("cli.buttons.exec", "Запустить");
            // Clicks on task rows go to tasks_Clicked, which reads the task Guid stored in the
            // row's Tag.
            tasks.Clicked += new galriTra.Controls.OptionListSpace.GroupItem.OptionItemClicked(this.tasks_Clicked);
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
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.oList = new galriTra.Controls.OptionList();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 373);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // oList
            // 
            this.oList.BackColor = System.Drawing.Color.White;
            this.oList.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.oList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.oList.Location = new System.Drawing.Point(0, 0);
            this.oList.Name = "oList";
            this.oList.Size = new System.Drawing.Size(640, 373);
            this.oList.TabIndex = 1;
            // 
            // InformationPage
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.oList);
            this.Controls.Add(this.ButtonBar);
            this.Name = "InformationPage";
            this.Size = new System.Drawing.Size(640, 432);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Text shown for empty values; SetLanguage sets it from localization.
        /// </summary>
        private string nostr = "";

        private void SetLanguage()
        {
            nostr = lanvaria.Objects.Lang.Get(m_LangPref + "na", "<нет>");
        }


        /// <summary>
        /// Показать клиента
        /// </summary>
        public void ClientShow()
        {
            // Первый запрос к БД
            this.RefreshDbDataAsync();            
            // Waits up to two seconds for the first cache load so the first refresh can show
            // database values. On timeout the refresh runs with whatever caches exist; null caches
            // are skipped by RefreshData.
            m_DbLoadEvent.WaitOne(2000, false);
            this.RefreshData(true, true, true);
            
            // Остальное на таймер
            this.m_RefreshCounter = 0;            
            // The counter is reset so the next cache reload comes ten ticks, about ten seconds,
            // after this first one.
            m_RefreshTimer.Start();
        }

        /// <summary>
        /// Скрыть клиента
        /// </summary>
        public void ClientHide()
        {            
            // Only the timer stops; a load already handed to ResourceCounter.StartThread still
            // finishes and fills the caches.
            m_RefreshTimer.Stop();
        }

        /// <summary>
        /// Перенаправление нажатия клавиш с верхней формы
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Нажата кнопка
        /// </summary>
        /// <param name="Tag"></param>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Tag is the int given to ButtonProperty in the constructor; only 1 is handled, and
            // other values do nothing.
            int iId = (int)Tag;
            switch (iId)
            {
                case 1: //позвать супервизора
                    ClientStatic.CP.CallCenter_CallSupervisor();
                    break;
            }
        }

        /// <summary>
        /// Таймер обновления
        /// </summary>
        private void m_RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Wrapping at 1000 keeps the ten-tick cadence because 1000 is a multiple of 10: after
            // 990 comes 1000, which is reset to 0, and 0 % 10 triggers the next reload.
            m_RefreshCounter++;
            if (m_RefreshCounter >= 1000)
                m_RefreshCounter = 0;           

            // Stopped while this tick works, because the wait below can block for up to two
            // seconds; this keeps ticks from piling up meanwhile.
            m_RefreshTimer.Stop();

            if (0 == (m_RefreshCounter % 10))
            {
                this.RefreshDbDataAsync();
            }

            // Once the event is set this does not block, so a tick that starts a reload can
            // refresh from the previous caches and show the new ones on a later tick.
            m_DbLoadEvent.WaitOne(2000, false);
            this.RefreshData(true, true, true);

            // A hidden page leaves the timer stopped until ClientShow starts it again.
            if (this.Visible)
                m_RefreshTimer.Start();
        }

        /// <summary>
        /// Загружает индексы, задачи
        /// </summary>
        private void RefreshDbDataAsync()
        {
            // Skips starting a second load while one is running; RefreshDbDataSync checks the same
            // flag again.
            if (m_IsAsyncDbRunning)
                return;

            // RefreshDbDataSync is handed to ResourceCounter.StartThread with a null argument.
            ResourceCounter.StartThread(new MethodInvoker(RefreshDbDataSync), null);
        }

        /// <summary>
        /// Загружает индексы, задачи
        /// </summary>
        private void RefreshDbDataSync()
        {

            if (m_IsAsyncDbRunning)
                return;

            m_IsAsyncDbRunning = true;
            // If any of the three CP calls throws, finally clears the flag, this pass does not set
            // the event, and the exception leaves this method.
            try
            {
                // задачи
                ArrayList artasks = new ArrayList();
                ClientStatic.CP.CallCenter_Workplace_Info_GetTasks(ref artasks);
                // Each list is fetched into a new ArrayList and the field is then pointed at it,
                // so RefreshData sees either the old or the new list, never a partly filled one.
                if (m_CurrentTasks != null) lock (m_CurrentTasks.SyncRoot) m_CurrentTasks = artasks;
                else m_CurrentTasks = artasks;

                // индексы
                ArrayList arindex = new ArrayList();
                ClientStatic.CP.CallCenter_Workplace_Info_GetIndexes(ref arindex);
                if (m_CurrentIndexes != null) lock (m_CurrentIndexes.SyncRoot) m_CurrentIndexes = arindex;
                else m_CurrentIndexes = arindex;

                // доп. индексы
                ArrayList arindexcustom = new ArrayList();
                ClientStatic.CP.CallCenter_Workplace_Info_GetIndexesCustom(ref arindexcustom);
                if (m_CurrentIndexesCustom != null) lock (m_CurrentIndexesCustom.SyncRoot) m_CurrentIndexesCustom = arindexcustom;
                else m_CurrentIndexesCustom = arindexcustom;
                
                // готово          
                m_DbLoadEvent.Set();
            }
            finally
            {
                m_IsAsyncDbRunning = false;
            }
        }

        /// <summary>
        /// Обновляет информацию
        /// </summary>
        private void RefreshData(bool loadtime, bool loadpbxss, bool loaddb)
        {
            // Any exception in the refresh is logged and ends this pass, so the redraw at the end
            // is skipped for it.
            try
            {
                if (loaddb)
                {
                    // ------------------------------
                    // Загрузка из кеша
                    // ------------------------------
                    indexgr.Items.Clear();
                    // The two fixed labels are re-added first so they stay above the custom
                    // indexes.
                    indexgr.Items.Add(dbsuccess);
                    indexgr.Items.Add(dblunch);

                    ArrayList arindexes = this.m_CurrentIndexes;
                    // Needs at least five values; a shorter list leaves both labels with their
                    // previous text.
                    if ((arindexes != null) && (arindexes.Count > 4))
                    {
                        lock (arindexes.SyncRoot)
                        {
                            dbsuccess.Value = arindexes[0].ToString();
                            double d5 = (double)arindexes[1];
                            double d6 = (double)arindexes[2];
                            double incomingtalks = (double)arindexes[3];
                            double lunchseconds = (double)arindexes[4];
                            // Seconds become TimeSpan ticks of 100 ns each. The long cast drops
                            // the fraction first, so 90.7 gives 90 × 10,000,000 = 900,000,000
                            // ticks, which is 1 min 30 s.
                            TimeSpan lunch = new TimeSpan((long)lunchseconds * 10000000);
                            dblunch.Value = TextFunctions.GetTimeString_HMtext(lunch, nostr);
                        }
                    }


                    ArrayList arindex = this.m_CurrentIndexesCustom;
                    if (arindex != null)
                    {
                        lock (arindex.SyncRoot)
                        {
                            // проходим по всем
                            for (int ii = 0; ii < arindex.Count; ii++)
                            {
                                // Each entry is object[] {name, value}; the value is shown through
                                // ToString, one row per entry after the two fixed labels.
                                object[] values = arindex[ii] as object[];
                                string sname = values[0] as string;
                                object oval = values[1];
                                indexgr.Items.Add(sname, oval.ToString());
                            }
                        }
                    }

                    // задачи
                    tasks.Items.Clear();
                    // Re-enabled on every cache pass; when loadpbxss is also set, the PBX block
                    // below replaces this value.
                    tasks.DoHover = true;

                    ArrayList artasks = new ArrayList();
                    if (m_CurrentTasks != null)
                    {
                        lock (m_CurrentTasks.SyncRoot)
                        {
                            // проходим по всем
                            for (int ii = 0; ii < m_CurrentTasks.Count; ii++)
                            {
                                object[] values = m_CurrentTasks[ii] as object[];
                                CGuidString prj = values[0] as CGuidString;
                                CGuidString task = values[1] as CGuidString;
                                bool isout = (bool)values[2];
                                //prefix
                                string sin = Lang.Get(this.m_LangPref + "IsIn", "вх.");
                                string sout = Lang.Get(this.m_LangPref + "IsOut", "исх.");
                                //list
                                artasks.Add(new CGuidString(task.Id, string.Format("{0}  —  {1} ({2})", prj.Name, task.Name, isout ? sout : sin)));
                            }
                        }
                    }
                    // Sorted with ArrayList.Sort, which relies on CGuidString's own comparison.
                    artasks.Sort();
                    for (int ii = 0; ii < artasks.Count; ii++)
                    {
                        CGuidString cg = artasks[ii] as CGuidString;
                        galriTra.Controls.OptionListSpace.IOptionItem row = tasks.Items.Add(cg.Name);
                        // The Id stored here must be a Guid, because tasks_Clicked unboxes the Tag
                        // as Guid.
                        row.Tag = cg.Id;
                    }
                }

                if (loadpbxss)
                {
                    // ------------------------------
                    // Загрузка с АТС
                    // ------------------------------

                    CAbonentInfo abonentconnected = galriTra.Controls.PhoneActionBase.CallerConnected;
                    CAbonentInfo abonentflashed = galriTra.Controls.PhoneActionBase.CallerFlashed;

                    // Task rows act as links only while the connected or the flashed caller is on
                    // an external line.
                    tasks.DoHover = (abonentconnected != null && abonentconnected.isextline) || (abonentflashed != null && abonentflashed.isextline);

                    // With no connected caller, every call label shows the placeholder and the
                    // handle-time row is hidden.
                    if (abonentconnected == null)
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
                        // Unsigned subtraction keeps the elapsed time right across the TickCount
                        // wrap: with a start of 4294967000 and a current value of 296, the result
                        // is 296 + 296 = 592 ms.
                        uint totalactivelength = unchecked((uint)(System.Environment.TickCount)) - abonentconnected.activestarttick;
                        // Same call as the last refresh and labels already filled: only the
                        // handle-time text is updated, without asking CP for call details. If an
                        // earlier query returned no data, the abonent label still shows the
                        // placeholder, so the query runs again.
                        if (abonentconnected.talkstarttick == m_TalkStartTick && talkabonent.Value != nostr)
                        {
                            if (calllength.Visible)
                            {
                                uint activestarttickdiff = (uint)System.Environment.TickCount - abonentconnected.activestarttick;

                                string extra = TextFunctions.GetTimeString_hMS((int)activestarttickdiff, nostr);
                                // A positive tasktalklimitsec appends the allowed time, converted
                                // to milliseconds for GetTimeString_hMS.
                                if (abonentconnected.tasktalklimitsec > 0)
                                {
                                    string sallowed = Lang.Get(this.m_LangPref + "timelimit", "допустимо");
                                    extra += " (" + sallowed + " " + TextFunctions.GetTimeString_hMS(abonentconnected.tasktalklimitsec * 1000, nostr) + ")";
                                }
                                calllength.Value = extra;
                            }
                        }
                        else
                        {
                            // New call or labels not yet filled, so call details are fetched. At
                            // least eight entries are needed: 0 is the name, 1 the number, 4 the
                            // task Guid, 6 the limit in seconds and 7 a TimeSpan.
                            object[] oaudata = ClientStatic.CP.CallCenter_Workplace_Info_GetTalk();
                            if ((oaudata != null) && (oaudata.Length >= 8))
                            {
                                string abonentname = oaudata[0] as string;
                                string abonentnumber = oaudata[1] as string;
                                Guid channel = (Guid)oaudata[3];
                                Guid task = (Guid)oaudata[4];
                                int tasklimit = (int)oaudata[6];
                                TimeSpan duration = (TimeSpan)oaudata[7];

                                talkabonent.Value = abonentname;
                                talknumber.Value = abonentnumber;
                                // The task label is set only when the call's task is found in the
                                // cached task list; otherwise it keeps its previous text.
                                if (m_CurrentTasks != null)
                                {
                                    lock (m_CurrentTasks.SyncRoot)
                                    {
                                        for (int ii = 0; ii < m_CurrentTasks.Count; ii++)
                                        {
                                            object[] values = m_CurrentTasks[ii] as object[];
                                            lanvaria.Objects.CGuidString prj = values[0] as lanvaria.Objects.CGuidString;
                                            lanvaria.Objects.CGuidString tsk = values[1] as lanvaria.Objects.CGuidString;
                                            bool isout = (bool)values[2];

                                            if (task == tsk.Id)
                                            {
                                                //prefix
                                                string sin = Lang.Get(this.m_LangPref + "IsIn", "вх.");
                                                string sout = Lang.Get(this.m_LangPref + "IsOut", "исх.");
                                                //set text
                                                talktask.Value = prj.Name + "  —  " + tsk.Name + " (" + (isout ? sout : sin) + ")";

                                                break;
                                            }
                                        }
                                    }
                                }



                                // A call bound to a task shows the handle-time row; with
                                // Guid.Empty the row keeps its current visibility.
                                if (task != Guid.Empty)
                                {
                                    calllength.Visible = true;
                                    uint activestarttickdiff = unchecked((uint)System.Environment.TickCount) - abonentconnected.activestarttick;
                                    string extra = TextFunctions.GetTimeString_hMS((int)activestarttickdiff, nostr);
                                    if (tasklimit > 0)
                                    {
                                        string sallowed = Lang.Get(this.m_LangPref + "timelimit", "допустимо");
                                        extra += " (" + sallowed + " " + TextFunctions.GetTimeString_hMS(tasklimit * 1000, nostr) + ")";
                                    }
                                    calllength.Value = extra;
                                }
                            }
                        }
                        // Total time since activestarttick is shown on every refresh, on both
                        // paths above.
                        talklength.Value = TextFunctions.GetTimeString_hMS((int)totalactivelength, nostr);
                        // Remembered so the next refresh can tell the same call from a new one.
                        m_TalkStartTick = abonentconnected.talkstarttick;
                    }

                    // Queue data: index 0 is the number of waiting calls and index 1 is a TimeSpan
                    // of waiting time.
                    object[] oaldata = ClientStatic.CP.CallCenter_Workplace_Info_GetQueue();
                    if (oaldata.Length >= 2)
                    {
                        int onum = (int)oaldata[0];
                        string sonum = "";
                        // A depth of zero or less shows the placeholder instead of a number.
                        if (onum > 0)
                        {
                            sonum = onum.ToString();
                        }
                        else
                        {
                            sonum = nostr;
                        }
                        queuedepth.Value = sonum;
                        TimeSpan toval = (TimeSpan)oaldata[1];
                        queuelength.Value = TextFunctions.GetTimeString_hMS(toval, nostr);
                    }

                }

                // перерисовка
                oList.RedrawFullSelf();
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        /// <summary>
        /// Захват задачи
        /// </summary>
        private void tasks_Clicked(galriTra.Controls.OptionListSpace.IOptionItem item)
        {
            // Tag holds the task Guid set in RefreshData.
            Guid guid = (Guid)item.Tag;

            // запуск
            int nStart = -1;
            string sDeb = "";
            // On failure, sDeb carries the text placed into {0} of the localized warning.
            if (!ClientStatic.CP.CallCenter_AttachCurrentCallToTask(guid, ref nStart, ref sDeb))
            {
                string sData = "Не удалось запустить задачу с привязкой к текущему звонку\r\n({0})";
                sData = Lang.Get(this.m_LangPref + "notify.errorattach2", sData);
                sData = string.Format(sData, sDeb);
                ClientStatic.Notify.ShowWarning(sData);
            }
        }

        /// <summary>
        /// Переключение оператора
        /// </summary>
        public CCallCenterOperator Operator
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
        private CCallCenterOperator m_Operator;

        public void ManageCCManualMode(bool enter, string supvname)
        {

        }
    }
}
