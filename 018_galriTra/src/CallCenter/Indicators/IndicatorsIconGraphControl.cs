/*
 * Shows each enabled graph of a VirtualGraphsCollectionItemInfo as a grid of box diagrams, each
 * holding that graph's latest bar value. It also offers an interval picker and, when there is more
 * than one graph, a check list that chooses which graphs get boxes. FillData takes the collection,
 * registers VGI_GraphValueChanged with it and builds the filter; ShowGraphs then sizes the box
 * pool, lays it out and binds the n-th enabled graph to the n-th box, either at once or on the
 * next VisibleChanged if the control is hidden. Clicking a box selects it, frames it and raises
 * IconGraphClick. Every instance sits in a static list from construction to Dispose so GetByVGI
 * can find the control showing a given collection.
 */
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.CProperties;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace galriTra.CallCenter.Indicators
{
    /// <summary>
    /// Summary description for IndicatorsIconGraphControl.
    /// </summary>
    public class IndicatorsIconGraphControl : UserControl, ISettingItem
    {
        public event MethodInvoker OnModified;

        private EColorGroup m_ColorGroup = EColorGroup.Gray;
        /// <summary>
        /// Prefix for every Lang key used here; each lookup also passes a default text that is used
        /// as the fallback.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.indicators.";

        private lanvariaComboBox2 listInterval;

        /// <summary>
        /// Pairs an interval in minutes (boxed int) with its display text; the interval code casts
        /// Value straight back to int. ToString returns the name, so the combo shows the text.
        /// </summary>
        private class ItemInfo
        {
            object m_Value;
            public object Value { get { return m_Value; } set { m_Value = value; } }
            string m_Name = "";
            public string Name { get { return m_Name; } set { m_Name = value; } }

            public override string ToString()
            {
                return m_Name;
            }

            public ItemInfo()
            {

            }

            public ItemInfo(object Value, string Name)
            {
                this.m_Value = Value;
                this.m_Name = Name;
            }
        }

        private lanvariaLabel label;
        private lanvariaLabel LabelType;
        private PictureBox picSel;

        private lanvariaComboCheckSet cbxFilter;

        private Container components = null;


        public IndicatorsIconGraphControl()
        {
            // InitializeComponent must run first, because SetLanguage and the item filling below
            // write to the controls it creates.
            InitializeComponent();
            SetLanguage();

            string strName = "";

            strName = Lang.Get(m_LangPref + "intervals.1min", "1 минута");
            // The picker offers 1, 5, 10, 20, 30 and 60 minutes, in that order.
            listInterval.Properties.Items.Add(new ItemInfo(1, strName));
            strName = Lang.Get(m_LangPref + "intervals.5min", "5 минут");
            listInterval.Properties.Items.Add(new ItemInfo(5, strName));
            strName = Lang.Get(m_LangPref + "intervals.10min", "10 минут");
            listInterval.Properties.Items.Add(new ItemInfo(10, strName));
            strName = Lang.Get(m_LangPref + "intervals.20min", "20 минут");
            listInterval.Properties.Items.Add(new ItemInfo(20, strName));
            strName = Lang.Get(m_LangPref + "intervals.30min", "30 минут");
            listInterval.Properties.Items.Add(new ItemInfo(30, strName));
            strName = Lang.Get(m_LangPref + "intervals.60min", "60 минут");
            listInterval.Properties.Items.Add(new ItemInfo(60, strName));

            // Registers this instance for GetByVGI; Dispose takes it out again.
            m_IconGraphControls.Add(this);

            // The same delegate instance is handed to the collection in each FillData call.
            ppp = VGI_GraphValueChanged;

            listInterval.UseColorGroup = true;
            listInterval.ColorGroup = m_ColorGroup;

            cbxFilter.ColorGroup = m_ColorGroup;
        }

        protected override void Dispose(bool disposing)
        {
            // Runs on every Dispose call, whatever the disposing flag, so a disposed control is
            // never returned by GetByVGI.
            m_IconGraphControls.Remove(this);
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.listInterval = new galriTra.Controls.lanvariaComboBox2();
            this.label = new galriTra.Controls.lanvariaLabel();
            this.LabelType = new galriTra.Controls.lanvariaLabel();
            this.picSel = new System.Windows.Forms.PictureBox();
            this.cbxFilter = new galriTra.Controls.lanvariaComboCheckSet();
            ((System.ComponentModel.ISupportInitialize)(this.listInterval.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFilter.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // listInterval
            // 
            this.listInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.listInterval.EditValue = "";
            this.listInterval.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.listInterval.Location = new System.Drawing.Point(528, 0);
            this.listInterval.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.listInterval.Name = "listInterval";
            this.listInterval.Properties.AllowFocused = false;
            this.listInterval.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.listInterval.Properties.Appearance.Options.UseBorderColor = true;
            this.listInterval.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
            this.listInterval.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.listInterval.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.listInterval.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.listInterval.Properties.AutoHeight = false;
            this.listInterval.Properties.DropDownRows = 20;
            this.listInterval.Properties.ShowPopupShadow = false;
            this.listInterval.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.listInterval.Size = new System.Drawing.Size(120, 19);
            this.listInterval.TabIndex = 12;
            this.listInterval.SelectedValueChanged += new System.EventHandler(this.listInterval_SelectedValueChanged);
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label.Location = new System.Drawing.Point(464, 4);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(72, 16);
            this.label.TabIndex = 11;
            this.label.Text = "#Интервал:";
            // 
            // LabelType
            // 
            this.LabelType.AutoSize = true;
            this.LabelType.BackColor = Color.Transparent;
            this.LabelType.Location = new System.Drawing.Point(8, 4);
            this.LabelType.Name = "LabelType";
            this.LabelType.Size = new System.Drawing.Size(137, 18);
            this.LabelType.TabIndex = 10;
            this.LabelType.Text = "#Статусы операторов:";
            // 
            // picSel
            // 
            this.picSel.BackColor = Color.FromArgb(241, 241, 230);
            this.picSel.Location = new System.Drawing.Point(352, 32);
            this.picSel.Name = "picSel";
            this.picSel.Size = new System.Drawing.Size(72, 64);
            this.picSel.TabIndex = 15;
            this.picSel.TabStop = false;
            this.picSel.Visible = false;
            // 
            // cbxFilter
            // 
            this.cbxFilter.AutoWidth = true;
            this.cbxFilter.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.cbxFilter.EditValue = "";
            this.cbxFilter.Location = new System.Drawing.Point(144, 0);
            this.cbxFilter.Name = "cbxFilter";
            this.cbxFilter.PopupWindowHeight = 150;
            this.cbxFilter.Properties.AllowFocused = false;
            this.cbxFilter.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxFilter.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxFilter.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.cbxFilter.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxFilter.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxFilter.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxFilter.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxFilter.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxFilter.Properties.AutoHeight = false;
            this.cbxFilter.Properties.PopupFormWidth = 200;
            this.cbxFilter.Properties.PopupSizeable = false;
            this.cbxFilter.Properties.ShowPopupCloseButton = false;
            this.cbxFilter.Properties.ShowPopupShadow = false;
            this.cbxFilter.ShouldUpdateText = true;
            this.cbxFilter.Size = new System.Drawing.Size(184, 19);
            this.cbxFilter.TabIndex = 16;
            this.cbxFilter.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxFilter_OnCloseUp);
            this.cbxFilter.OnNodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.cbxFilter_OnNodeChecked);
            // 
            // IndicatorsIconGraphControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbxFilter);
            this.Controls.Add(this.picSel);
            this.Controls.Add(this.listInterval);
            this.Controls.Add(this.label);
            this.Controls.Add(this.LabelType);
            this.Name = "IndicatorsIconGraphControl";
            this.Size = new System.Drawing.Size(648, 120);
            this.VisibleChanged += new System.EventHandler(this.IndicatorsIconGraphControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.listInterval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxFilter.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        private void SetLanguage()
        {
            label.Text = Lang.Get(m_LangPref + "label.interval", @"Интервал:");
            LabelType.Text = Lang.Get(m_LangPref + "label.operatorstates", @"Статусы операторов:");
        }  
        #endregion

        #region ISettingItem Members

        private bool i_Checked = false;

        public object Value
        {
            set
            {
            }
            get
            {
                return 0;
            }
        }

        public System.Windows.Forms.Control MainControl
        {
            get
            {
                return null;
            }
        }

        public Color ColorLabelText
        {
            set
            {
            }
        }

        public Color ColorElementDisabledBack
        {
            set
            {
            }
        }

        public Color ColorBack
        {
            set
            {
            }
        }

        public bool Checked
        {
            set
            {
                i_Checked = value;
            }
            get
            {
                return i_Checked;
            }
        }

        public Color ColorElementBorder
        {
            set
            {
            }
        }

        public Color ColorElementText
        {
            set
            {
            }
        }

        public Color ColorElementBack
        {
            set
            {
            }
        }

        SettingsFolder m_ParentFolder = null;
        /// <summary>
        /// SetGraphsPositions calls UpdateSize on this folder, so it has to be assigned before any
        /// graphs are shown.
        /// </summary>
        public SettingsFolder ParentFolder
        {
            set { m_ParentFolder = value; }
            get { return m_ParentFolder; }
        }

        SettingsList m_ParentList = null;
        public SettingsList ParentList
        {
            set { m_ParentList = value; }
            get { return m_ParentList; }
        }

        #endregion

        #region Params

        float _MaxValue = 100;
        public float MaxValue
        {
            set
            {
                // Each parameter setter stores the value and pushes it to the existing boxes
                // through RefreshItems; boxes created later get it in ShowGraphs through
                // RefreshItemParams.
                _MaxValue = value;
                RefreshItems();
            }
            get { return _MaxValue; }
        }

        float _MinValue = 0;
        public float MinValue
        {
            set
            {
                _MinValue = value;
                RefreshItems();
            }
            get { return _MinValue; }
        }

        float _HighAlarmValue = 80;
        public float HighAlarmValue
        {
            set
            {
                _HighAlarmValue = value;
                RefreshItems();
            }
            get { return _HighAlarmValue; }
        }

        float _LowAlarmValue = 20;
        public float LowAlarmValue
        {
            set
            {
                _LowAlarmValue = value;
                RefreshItems();
            }
            get { return _LowAlarmValue; }
        }

        public int Interval
        {
            set
            {
                // Selects the first item whose minutes match; if no item matches, the current
                // selection stays as it is.
                foreach (ItemInfo ii in listInterval.Properties.Items)
                {
                    if ((int)ii.Value == value)
                    {
                        listInterval.SelectedItem = ii;
                        break;
                    }
                }
                SetTimerInterval();
                RefreshItems();
            }
            get
            {
                // Unlike GetInterval, which falls back to 10, this reads 0 when nothing is
                // selected.
                if (listInterval.SelectedItem != null)
                    return (int)(listInterval.SelectedItem as ItemInfo).Value;
                else
                    return 0;
            }
        }

        string _BoxSubText = "";
        public string BoxSubText
        {
            set
            {
                _BoxSubText = value;
                RefreshItems();
            }
            get { return _BoxSubText; }
        }

        float _ItemWidth = 10;
        public float ItemWidth
        {
            set
            {
                _ItemWidth = value;
                RefreshItems();
            }
            get { return _ItemWidth; }
        }

        float _ItemMargin = 0;
        public float ItemMargin
        {
            set
            {
                _ItemMargin = value;
                RefreshItems();
            }
            get { return _ItemMargin; }
        }

        int _ReactionCount = 1;
        public int ReactionCount
        {
            set
            {
                _ReactionCount = value;
                RefreshItems();
            }
            get { return _ReactionCount; }
        }

        #endregion
        private IconGraphsCollection graphs = new IconGraphsCollection();
        /// <summary>
        /// The collection's GraphsItemInfo list; each item's Value flag says whether it gets a box.
        /// </summary>
        ArrayList virtgraphs = new ArrayList();
        VirtualGraphsCollectionItemInfo VGI = new VirtualGraphsCollectionItemInfo();
        /// <summary>
        /// NeedShowGraphsOnVisible defers ShowGraphs while hidden; NeedRebuild records that a
        /// filter check really changed something before the popup closes.
        /// </summary>
        bool NeedShowGraphsOnVisible = false; bool NeedRebuild = false;
        /// <summary>
        /// Remembers the shown or hidden flag per GraphsItemInfo so a choice survives later
        /// FillData calls with the same items.
        /// </summary>
        Hashtable VisibleItems = new Hashtable();

        public void FillData(VirtualGraphsCollectionItemInfo Value, string labelCaption)
        {
            VGI = Value;
            VGI.HandleEvent(ppp);

            virtgraphs = VGI.Graphs;

            // Restores remembered flags before the filter is built, so the check boxes start from
            // them.
            SetVisibleGraphs();

            // The filter and its caption appear only with two or more graphs; with zero or one
            // both are hidden.
            if (virtgraphs.Count > 1)
            {
                cbxFilter.Items.Clear();
                cbxFilter.Redraw();
                foreach (GraphsItemInfo gii in virtgraphs)
                {
                    TreeSimpleItemInfo tsi = new TreeSimpleItemInfo();
                    // The tag lets cbxFilter_OnNodeChecked write the check state back to its
                    // graph.
                    tsi.Tag = gii;
                    tsi.Text = gii.Text;
                    tsi.SubText = gii.SubText;
                    tsi.Checked = gii.Value;

                    cbxFilter.Items.Add(tsi);
                }
                cbxFilter.AutoWidth = true;
                cbxFilter.Redraw();
                cbxFilter.UpdateText();

                LabelType.Text = labelCaption;
                cbxFilter.Show();
                LabelType.Show();
            }
            else
            {
                cbxFilter.Hide();
                LabelType.Hide();
            }
            if (Visible)
                ShowGraphs();
            else
                NeedShowGraphsOnVisible = true;
        }

        /// <summary>
        /// Copies every current flag into VisibleItems, adding entries for graphs not seen before.
        /// </summary>
        public void GetVisibleGraphs()
        {
            foreach (GraphsItemInfo gii in virtgraphs)
            {
                VisibleItems[gii] = gii.Value;
            }
        }

        /// <summary>
        /// Hashtable returns null for an unknown key, so only graphs already in the table get their
        /// stored flag; the closing call then records all current flags.
        /// </summary>
        public void SetVisibleGraphs()
        {
            foreach (GraphsItemInfo gii in virtgraphs)
            {
                if (VisibleItems[gii] != null)
                    gii.Value = (bool)VisibleItems[gii];
            }
            GetVisibleGraphs();
        }

        private void cbxFilter_OnNodeChecked(TreeSimpleItemInfo item, bool Value)
        {
            // Flags a rebuild only on a real change, so closing the popup without changes leaves
            // the boxes alone.
            if ((item.Tag as GraphsItemInfo).Value != Value)
                NeedRebuild = true;

            (item.Tag as GraphsItemInfo).Value = Value;
        }

        private void cbxFilter_OnCloseUp(object sender, EventArgs e)
        {
            // After the popup closes, the new flags are saved, the boxes rebuilt and the graphs
            // refreshed. The selection frame is then redrawn, because the selected box may have
            // moved.
            if (NeedRebuild)
            {
                GetVisibleGraphs();
                ShowGraphs();
                IndicatorGraphs.RefreshGraphs();
                SelectedShow();
            }
            NeedRebuild = false;
        }

        private void ShowGraphs()
        {
            lanvariaBoxDiagramm newIconGraph = new lanvariaBoxDiagramm();
            int i = 0;
            // Counts the enabled graphs; that count is how many boxes are needed.
            foreach (GraphsItemInfo gii in virtgraphs)
            {
                if ((bool)gii)
                    i++;
            }
            if (i == 0)
            {
                graphs.Clear();
            }
            else
                if (graphs.Count < i)
            {
                // Grows the pool. New boxes get font size 11 and the shared click handler.
                for (int n = graphs.Count; n < i; n++)
                {
                    newIconGraph = new lanvariaBoxDiagramm();
                    newIconGraph.FontSize = 11;
                    newIconGraph.Click += new EventHandler(itgc_Click);
                    graphs.Add(newIconGraph);
                }
            }
            else if (graphs.Count > i)
            {
                // Shrinks the pool from its end, e.g. 4 boxes with 2 enabled graphs drop the last
                // 2.
                for (int n = graphs.Count; n > i; n--)
                {
                    graphs.Remove(graphs[graphs.Count - 1]);
                }
            }
            SetGraphsPositions();

            int j = 0;
            // Binds enabled graphs to boxes in list order, so the j-th enabled graph always lands
            // in the j-th box. Parent = this places the box on the control.
            foreach (GraphsItemInfo gii in virtgraphs)
            {
                if ((bool)gii)
                {
                    newIconGraph = graphs[j];
                    RefreshItemParams(newIconGraph);
                    RefreshItemValues(newIconGraph, gii);
                    newIconGraph.Reference = gii;
                    newIconGraph.Parent = this;
                    newIconGraph.Visible = true;
                    j++;
                }
            }
            NeedShowGraphsOnVisible = false;
        }

        private void SetGraphsPositions()
        {
            // WidthItem is the left offset of the first column; heightShift is the width taken off
            // before counting columns. Both are 26.
            int WidthItem = 26, heightShift = 26;
            // Columns per row. With the defaults (itemHeight 48, margin 8), each cell is 64 px
            // wide; the division is done in decimal on the width left after the 26 px left
            // offset, and at least one. A 648 px control gives floor((648 - 26)/64) = 9 columns.
            int n = Math.Max(1, (int)Math.Floor((decimal)(this.Width - heightShift) / (itemHeight + margin * 2)));
            // Row count is rounded up, so 10 boxes at 9 per row need 2 rows. With no boxes this
            // is 0 and the control's height becomes 36 - margin.
            int HeightRow = (int)Math.Ceiling((float)graphs.Count / n);
            int i = 0, j = 0;
            foreach (lanvariaBoxDiagramm iconGraph in graphs)
            {
                i++;
                if (i > n)
                {
                    i = 1; j++;
                }
                // Each cell is 64 px in both directions and the first row starts 36 px down. With
                // 9 columns the tenth box wraps to i = 1, j = 1, giving bounds (26, 100, 48, 48).
                iconGraph.Bounds = new Rectangle(WidthItem + (i - 1) * (itemHeight + margin * 2), 36 + j * (itemHeight + 2 * margin), itemHeight, itemHeight);
            }
            // Two rows give 2 * 64 + 36 - 8 = 156 px of height.
            Height = HeightRow * (itemHeight + margin * 2) + 36 - margin;

            m_ParentFolder.UpdateSize();
        }

        private void RefreshItems()
        {
            foreach (lanvariaBoxDiagramm iconGraph in graphs)
            {
                RefreshItemParams(iconGraph);
            }
        }

        /// <summary>
        /// Copies the shared limits, alarm levels and subtext onto one box; values are set
        /// separately.
        /// </summary>
        private void RefreshItemParams(lanvariaBoxDiagramm item)
        {
            item.MaxValue = _MaxValue;
            item.MinValue = _MinValue;
            item.HighAlarmValue = _HighAlarmValue;
            item.LowAlarmValue = _LowAlarmValue;
            item.SubText = _BoxSubText;
        }

        private void RefreshItemValues(lanvariaBoxDiagramm item, GraphsItemInfo graph)
        {
            // The box shows the Value of the graph's last BarItem, or 0 when the graph has no bars
            // yet.
            if (graph.Graph.Count != 0)
                item.Value = (graph.Graph[graph.Graph.Count - 1] as BarItem).Value;
            else
                item.Value = 0;
        }

        private void listInterval_SelectedValueChanged(object sender, System.EventArgs e)
        {
            SetTimerInterval();
            // A new interval is applied first, then the collection's graph is refreshed with it.
            IndicatorGraphs.RefreshGraph(VGI);
        }

        void SetTimerInterval()
        {
            // Falls back to 10 minutes when nothing is selected.
            VGI.Interval = GetInterval();
            lanvariaBoxDiagramm item = SelectedGraph;
            if (item != null && item.Reference is GraphsItemInfo)
            {

                (item.Reference as GraphsItemInfo).Interval = VGI.Interval;

                // Raised again so listeners showing the selected graph pick up its new interval.
                if (IconGraphClick != null)
                    IconGraphClick((item.Reference as GraphsItemInfo), this);

            }
        }

        int GetInterval()
        {
            if (listInterval.SelectedItem != null)
                return (int)(listInterval.SelectedItem as ItemInfo).Value;
            return 10;
        }

        private void IndicatorsIconGraphControl_VisibleChanged(object sender, System.EventArgs e)
        {
            // Keeps the collection's Visible flag in step with the control.
            VGI.Visible = Visible;

            if (this.Visible)
            {
                // Showing the control reapplies the remembered flags and runs any deferred
                // ShowGraphs. It also reapplies the interval and starts and refreshes the graphs.
                SetVisibleGraphs();
                if (NeedShowGraphsOnVisible)
                    ShowGraphs();
                SetTimerInterval();

                IndicatorGraphs.Start();
                IndicatorGraphs.RefreshGraphs();
            }
        }

        public event GraphValueChangedDelegate GraphValueChanged;

        GraphValueChangedDelegate ppp;

        private void VGI_GraphValueChanged()
        {
            // Refreshes every bound box from the last bar of its graph, as RefreshItemValues does.
            foreach (lanvariaBoxDiagramm iconGraph in graphs)
            {
                if (iconGraph.Reference != null)
                {
                    if ((iconGraph.Reference as GraphsItemInfo).Graph.Count != 0)
                        iconGraph.Value = ((iconGraph.Reference as GraphsItemInfo).Graph[(iconGraph.Reference as GraphsItemInfo).Graph.Count - 1] as BarItem).Value;
                    else
                        iconGraph.Value = 0;
                }
            }

            // Moves the picker to the collection's interval when the two differ; an interval
            // missing from the list leaves the selection unchanged.
            if (listInterval.SelectedItem != null)
                if ((int)(listInterval.SelectedItem as ItemInfo).Value != VGI.Interval)
                {
                    foreach (ItemInfo ii in listInterval.Properties.Items)
                    {
                        if ((int)ii.Value == VGI.Interval)
                        {
                            listInterval.SelectedItem = ii;
                        }
                    }
                }

            // Forwards the update to this control's own listeners after the boxes and picker are
            // current.
            if (GraphValueChanged != null)
                GraphValueChanged();
        }

        public static IndicatorsIconGraphControl GetByVGI(VirtualGraphsCollectionItemInfo VGI)
        {
            // Linear search using Equals; the first registered control that matches wins, and null
            // means none.
            foreach (IndicatorsIconGraphControl ct in m_IconGraphControls)
                if (ct.VGI.Equals(VGI))
                    return ct;
            return null;
        }

        public event IconGraphClickDelegate IconGraphClick;

        public event IconGraphDeselectDelegate IconGraphDeselect;

        void itgc_Click(object sender, EventArgs e)
        {
            lanvariaBoxDiagramm item = sender as lanvariaBoxDiagramm;

            // The clicked box becomes the selection, gets its frame, and its graph is passed to
            // IconGraphClick.
            SelectedGraph = item;
            SelectedShow();
            if (IconGraphClick != null)
                IconGraphClick(item.Reference as GraphsItemInfo, this);
        }

        lanvariaBoxDiagramm SelectedGraph = null;
        /// <summary>
        /// The cell pitch is itemHeight + 2 * margin = 64 px; margin is also the width of the
        /// selection frame around a box.
        /// </summary>
        int margin = 8;

        int itemHeight = 48;

        public void SelectedShow()
        {
            try
            {
                lanvariaBoxDiagramm item = SelectedGraph;

                if (item != null && item.Reference is GraphsItemInfo)
                {
                    // Sent to the back so the frame shows only as an 8 px border around the box,
                    // e.g. a 64 x 64 area behind a 48 x 48 box.
                    picSel.SendToBack();

                    picSel.Bounds = new Rectangle(item.Left - margin, item.Top - margin, item.Width + 2 * margin, item.Height + 2 * margin);
                    picSel.Visible = true;
                }
                else
                {
                    // With no box selected, or no graph behind it, the frame is hidden and
                    // IconGraphDeselect is raised.
                    SelectNone();
                }
            }
            catch (Exception ex)
            {
                // Errors while drawing the frame are logged and not rethrown.
                ClientStatic.Log(ex);
            }
        }

        public void SelectNone()
        {
            picSel.Visible = false;
            if (IconGraphDeselect != null)
                IconGraphDeselect();
        }

        /// <summary>
        /// Shared by all instances: filled by the constructor, emptied by Dispose, read by
        /// GetByVGI.
        /// </summary>
        private static ArrayList m_IconGraphControls = new ArrayList();
    }
}
