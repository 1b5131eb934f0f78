/*
 * Shows one time graph per call-center indicator, each in its own folder of the SL settings list,
 * and keeps those folders in step with the Indicators list the host assigns. Each ClientShow runs
 * RefreshSL, which matches the current indicators by Id against the snapshot kept from the
 * previous refresh. Matched indicators reuse their folder, graph control and shared
 * IndicatorGraphs.VGC entry, new ones get them created, and ones no longer present have their
 * folder and VGC entry removed. Saved per-indicator settings from ParentCallcenterIndicators apply
 * only until the first refresh that has indicators. ClientShow and ClientHide also start and stop
 * IndicatorGraphs and save and restore which graph controls were visible.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
    public class SIndicatorsTimeGraph : UserControl, IClientControl, IClientKeyDown
    {
        /// <summary>
        /// Holds one folder per indicator; each folder holds a single item wrapping that
        /// indicator's IndicatorsTimeGraphControl.
        /// </summary>
        private SettingsList SL;

        private Container components = null;
        /// <summary>
        /// Backing field of Indicators; while it is null, RefreshSL returns without changing
        /// anything.
        /// </summary>
        private ArrayList m_Indicators;

        private EColorGroup m_ColorGroup = EColorGroup.Gray;
        /// <summary>
        /// Prefix joined with a key suffix in RefreshSL to look up filter labels through Lang.Get,
        /// which is also given a default text.
        /// </summary>
        private String m_LangPref = "cli.modules.cc.indicators.";

        /// <summary>
        /// Indicators as they stood at the end of the last RefreshSL; matched entries are taken out
        /// during a refresh, so whatever remains afterwards are the indicators that were dropped.
        /// </summary>
        private ArrayList m_OldIndicators = new ArrayList();

        /// <summary>
        /// True until the first RefreshSL that gets past the null check, which then asks
        /// IndicatorGraphs to refresh all graphs once.
        /// </summary>
        bool firstLoad = true;
        /// <summary>
        /// While true, new indicators take interval, opened state and selected objects from the
        /// saved settings; it turns false, and those settings are cleared, after the first refresh
        /// with at least one indicator.
        /// </summary>
        bool loadSettings = true;

        public SIndicatorsTimeGraph()
        {
            // SL only exists after InitializeComponent, so the settings below must follow it; they
            // replace the zero start offsets set there with 16 and switch on the gray color group.
            InitializeComponent();

            this.SetLanguage();

            this.SL.UseColorGroup = true;
            this.SL.ColorGroup = m_ColorGroup;
            this.SL.StartOffsetX = 16;
            this.SL.StartOffsetY = 16;
            this.SL.AlwaysOpened = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SL = new galriTra.Controls.SettingsList();
            this.SuspendLayout();
            // 
            // SL
            // 
            this.SL.AlwaysOpened = false;
            this.SL.AutoScroll = true;
            this.SL.BackColor = System.Drawing.Color.White;
            this.SL.ColorBack = System.Drawing.Color.Empty;
            this.SL.ColorElementBorder = System.Drawing.Color.FromArgb(((byte)(120)), ((byte)(133)), ((byte)(144)));
            this.SL.ColorElementDisabledBack = System.Drawing.Color.Gainsboro;
            this.SL.ColorElementText = System.Drawing.Color.Gray;
            this.SL.ColorScrollArrow = System.Drawing.Color.FromArgb(((byte)(220)), ((byte)(235)), ((byte)(240)));
            this.SL.ColorScrollBar = System.Drawing.Color.FromArgb(((byte)(195)), ((byte)(202)), ((byte)(208)));
            this.SL.ColorScrollEmpty = System.Drawing.Color.FromArgb(((byte)(220)), ((byte)(235)), ((byte)(240)));
            this.SL.ColorTextFolder = System.Drawing.Color.Empty;
            this.SL.ColorTextItem = System.Drawing.Color.Empty;
            this.SL.ColorTriangle = System.Drawing.Color.Empty;
            this.SL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SL.Location = new System.Drawing.Point(0, 0);
            this.SL.Name = "SL";
            this.SL.Size = new System.Drawing.Size(640, 480);
            this.SL.StartOffsetX = 0;
            this.SL.StartOffsetY = 0;
            this.SL.TabIndex = 3;
            // 
            // SIndicatorsTimeGraph
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.SL);
            this.Name = "SIndicatorsTimeGraph";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }

        private void SetLanguage()
        {
        }

        /// <summary>
        /// Assigning a list does not refresh the display; the change is picked up by RefreshSL on
        /// the next ClientShow.
        /// </summary>
        public ArrayList Indicators
        {
            get
            {
                return m_Indicators;
            }
            set
            {
                m_Indicators = value;
            }
        }

        #region IClientControl Members

        /// <summary>
        /// Syncs the folders with Indicators and recomputes positions. It then makes visible again
        /// the graph controls whose Checked flag is true, and starts the graph updates.
        /// </summary>
        public void ClientShow()
        {
            RefreshSL();

            SL.UpdatePositions();

            foreach (SettingsFolder folder in SL.Folders)
            {
                foreach (SettingsItem item in folder.Items)
                {
                    // New controls start hidden, so only items marked checked are shown here;
                    // unchecked ones keep their current visibility.
                    if (item.Ctrl.Checked == true)
                    {
                        (item.Ctrl as Control).Visible = true;
                    }
                }
            }

            IndicatorGraphs.Start();
        }

        /// <summary>
        /// Saves each graph control's visibility into its Checked flag before hiding it, so the
        /// next ClientShow restores exactly the controls that were showing; then graph updates
        /// stop.
        /// </summary>
        public void ClientHide()
        {
            foreach (SettingsFolder folder in SL.Folders)
            {
                foreach (SettingsItem item in folder.Items)
                {
                    item.Ctrl.Checked = (item.Ctrl as Control).Visible;
                    (item.Ctrl as Control).Visible = false;
                }
            }

            IndicatorGraphs.Stop();
        }

        #endregion

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Walks Indicators in order and finds or makes each one's folder, shared graph entry and
        /// control. After the loop it removes what belongs to indicators that disappeared and
        /// stores the new snapshot. Example: snapshot [A, B] and Indicators [B]: B is matched and
        /// taken out of the snapshot, leaving [A], so A's folder and VGC entry are removed and the
        /// snapshot becomes [B].
        /// </summary>
        private void RefreshSL()
        {
            if (this.Indicators == null)
            {
                return;
            }

            SettingsItem settingsItem = null;
            SettingsFolder settingsFolder = null;
            IndicatorsTimeGraphControl indicatorsTimeGraphControl = null;

            for (int i = 0; i < this.Indicators.Count; i++)
            {
                CCubeIndicator indicator = this.Indicators[i] as CCubeIndicator;

                // Linear search by Id in the previous snapshot; -1 means the indicator is new to
                // this control.
                int index = -1;
                for (int j = 0; j < m_OldIndicators.Count; j++)
                {
                    if ((m_OldIndicators[j] as CCubeIndicator).Id == indicator.Id)
                    {
                        index = j;
                        break;
                    }
                }

                CCubeIndicator oldIndicator = null;

                // Defaults for an indicator with no saved setting: interval 10, not opened, and an
                // empty selection, which later leaves every graph item checked.
                int localInterval = 10;
                bool localIsOpen = false;
                ArrayList localSelectedObjects = new ArrayList();

                bool addFolder = true;

                // Removing the match keeps it from being treated as dropped after the loop. The
                // folder is looked up by the old name because a rename reaches the caption only
                // further down.
                if (index >= 0)
                {
                    oldIndicator = m_OldIndicators[index] as CCubeIndicator;
                    m_OldIndicators.RemoveAt(index);

                    foreach (SettingsFolder folder in SL.Folders)
                    {
                        if (folder.Caption == oldIndicator.Name)
                        {
                            settingsFolder = folder;
                            addFolder = false;
                            break;
                        }
                    }
                }
                else if (this.loadSettings == true)
                {
                    // Saved settings are read only for indicators missing from the snapshot, and
                    // only before loadSettings is cleared; a matching Id supplies interval, opened
                    // state and, when present, the selected object list.
                    foreach (IndicatorSetting localSetting in ParentCallcenterIndicators.SelectedIndicatorSettings)
                    {
                        if (localSetting.Id == indicator.Id)
                        {
                            localInterval = localSetting.Interval;
                            localIsOpen = localSetting.Opened;

                            if (localSetting.SelectedObjects != null)
                            {
                                localSelectedObjects = localSetting.SelectedObjects;
                            }
                            break;
                        }
                    }
                }

                // Reached for new indicators and also for known ones whose old-named folder was
                // not found. The folder is inserted at the indicator's own position i, and the
                // saved opened flag is passed negated.
                if (addFolder == true)
                {
                    SL.Folders.Insert(i, new SettingsFolder(indicator.Name, localIsOpen == false, 25));
                    settingsFolder = SL.Folders[i];
                    settingsFolder.ParentControl = SL;
                }

                bool createdVgi = false;
                bool addControl = false;

                // Graph entries live in the shared IndicatorGraphs.VGC keyed by indicator Id, so
                // one may already exist for an indicator this control has not seen; a newly made
                // entry joins the collection only after its graphs are filled below.
                VirtualGraphsCollectionItemInfo vgi = IndicatorGraphs.VGC.GetByRule(indicator.Id);

                if(vgi == null)
                {
                    vgi = new VirtualGraphsCollectionItemInfo(indicator.Id);
                    vgi.Interval = localInterval;
                    createdVgi = true;
                }

                indicatorsTimeGraphControl = IndicatorsTimeGraphControl.GetByVGI(vgi);

                // A new control starts hidden on a fixed 0 to 100 scale with a percent label and
                // the indicator's alarm limits. For an existing control only the alarm limits are
                // refreshed, and its own interval is copied into the entry, taking precedence over
                // localInterval.
                if (indicatorsTimeGraphControl == null)
                {
                    indicatorsTimeGraphControl = new IndicatorsTimeGraphControl();

                    indicatorsTimeGraphControl.Visible = false;
                    indicatorsTimeGraphControl.MaxValue = 100;
                    indicatorsTimeGraphControl.MinValue = 0;
                    indicatorsTimeGraphControl.HighAlarmValue = (float)indicator.HighValue;
                    indicatorsTimeGraphControl.LowAlarmValue = (float)indicator.LowValue;
                    indicatorsTimeGraphControl.Interval = localInterval;
                    indicatorsTimeGraphControl.BoxSubText = "%";
                    indicatorsTimeGraphControl.ParentFolder = settingsFolder;

                    addControl = true;
                }
                else
                {
                    indicatorsTimeGraphControl.HighAlarmValue = (float)indicator.HighValue;
                    indicatorsTimeGraphControl.LowAlarmValue = (float)indicator.LowValue;
                    vgi.Interval = indicatorsTimeGraphControl.Interval;
                }

                string filterName = "";
                bool filterChanged = false;

                // A filter change can only be detected for indicators found in the snapshot; it
                // forces the graph list to be rebuilt below.
                if (oldIndicator != null && oldIndicator.Filter != indicator.Filter)
                {
                    filterChanged = true;
                }

                // Starts as one placeholder item so a filter outside the category cases still
                // yields a single graph. The CallCenter case only labels that item, while each
                // category filter replaces the list with the collection from ClientStatic.CP.
                ArrayList coll = new ArrayList();
                coll.Add(new CDateTimeGuidStringIntFloat());
                int parameterType = 0; // 0 - all items, 1 - guid, 2 - int

                switch (indicator.Filter)
                {
                    case EIndicatorFilter.Tasks:
                        coll = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Tasks);
                        filterName = Lang.Get(this.m_LangPref + "filtertypeslabel.tasks", "Задачи:");
                        parameterType = 1;
                        break;
                    case EIndicatorFilter.Projects:
                        coll = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Projects);
                        filterName = Lang.Get(this.m_LangPref + "filtertypeslabel.projects", "Проекты:");
                        parameterType = 1;
                        break;
                    case EIndicatorFilter.Operators:
                        coll = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operators);
                        filterName = Lang.Get(this.m_LangPref + "filtertypeslabel.operators", "Операторы:");
                        parameterType = 1;
                        break;
                    case EIndicatorFilter.OperatorStates:
                        coll = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.OperatorStates);
                        filterName = Lang.Get(this.m_LangPref + "filtertypeslabel.operatorstates", "Статусы операторов:");
                        parameterType = 2;
                        break;
                    case EIndicatorFilter.TaskResults:
                        coll = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.TaskResults);
                        filterName = Lang.Get(this.m_LangPref + "filtertypeslabel.taskresults", "Результаты задач:");
                        parameterType = 2;
                        break;
                    case EIndicatorFilter.CallCenter:
                        (coll[0] as CDateTimeGuidStringIntFloat).StringParam = Lang.Get(this.m_LangPref + "filtertypeslabel.callcenter", "Call-центр");
                        break;
                }

                // Graphs are built for a new indicator when the shared entry has no graphs yet,
                // and rebuilt after a filter change.
                if (filterChanged == true || oldIndicator == null)
                {
                    // An existing entry that already has graphs keeps them unless the filter
                    // changed. After a filter change localSelectedObjects is empty, because saved
                    // settings are read only for unmatched indicators, so every rebuilt item
                    // starts checked.
                    if(vgi.Graphs.Count == 0 || filterChanged == true)
                    {
                        vgi.Graphs.Clear();

                        foreach (CDateTimeGuidStringIntFloat item in coll)
                        {
                            bool itemChecked = true;

                            // With a saved selection, an item is checked only if its Guid (type 1)
                            // or int (type 2) parameter is in the list. For example, a saved list
                            // [g1] over items g1 and g2 checks g1 and unchecks g2. Type 0 ignores
                            // the selection.
                            if (localSelectedObjects.Count > 0 && parameterType > 0)
                            {
                                if (parameterType == 1)
                                {
                                    itemChecked = localSelectedObjects.Contains(item.GuidParam);
                                }
                                else
                                {
                                    itemChecked = localSelectedObjects.Contains(item.IntParam);
                                }
                            }

                            GraphsItemInfo gii = new GraphsItemInfo(item, itemChecked, item.StringParam);
                            gii.Interval = localInterval;
                            vgi.Graphs.Add(gii);
                        }
                    }                    
                }

                // Added only now, after its graphs are in place.
                if (createdVgi == true)
                {
                    IndicatorGraphs.VGC.Add(vgi);
                }

                // Runs for both new and reused controls, passing the entry and the filter label.
                indicatorsTimeGraphControl.FillData(vgi, filterName);

                // A new control replaces whatever items the folder held with a single item, the
                // layout that ClientShow, ClientHide and the rename search rely on.
                if (addControl == true)
                {
                    settingsItem = new SettingsItem();
                    settingsItem.InitArbitrary(SL, indicatorsTimeGraphControl);

                    settingsFolder.Items.Clear();
                    settingsFolder.Items.Add(settingsItem);
                }
                else
                {
                    // For a reused control, a rename is applied by finding the folder whose first
                    // item is this control, since its caption still holds the old name.
                    if (oldIndicator != null && oldIndicator.Name.Equals(indicator.Name) == false)
                    {
                        foreach (SettingsFolder folder in SL.Folders)
                        {
                            if (folder.Items.Count > 0
                                && folder.Items[0].Ctrl == indicatorsTimeGraphControl)
                            {
                                folder.Caption = indicator.Name;
                            }
                        }
                    }
                }
            }

            // Indicators still in the snapshot were not matched by Id, so their folder (found by
            // caption) and VGC entry (found by Rule) are removed; only the first match of each
            // goes.
            foreach (CCubeIndicator item in m_OldIndicators)
            {
                for (int i = 0; i < SL.Folders.Count; i++)
                {
                    if (SL.Folders[i].Caption == item.Name)
                    {
                        SL.Folders.RemoveAt(i);
                        break;
                    }
                }

                for (int i = 0; i < IndicatorGraphs.VGC.Count; i++)
                {
                    if (IndicatorGraphs.VGC[i].Rule.Equals(item.Id))
                    {
                        IndicatorGraphs.VGC.RemoveAt(i);
                        break;
                    }
                }
            }
            // The snapshot gets its own list, so adding or removing entries in Indicators
            // afterwards does not change it.
            m_OldIndicators.Clear();
            for (int i = 0; i < this.Indicators.Count; i++)
            {
                m_OldIndicators.Add(this.Indicators[i]);
            }

            if (firstLoad == true)
            {
                IndicatorGraphs.RefreshGraphs(true);
                firstLoad = false;
            }
            // Settings are consumed only once indicators exist, so an empty first refresh leaves
            // them for a later one.
            if (loadSettings == true && this.Indicators.Count > 0)
            {
                loadSettings = false;
                ParentCallcenterIndicators.SelectedIndicatorSettings.Clear();
            }
        }
    }
}
