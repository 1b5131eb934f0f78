/*
 * A user control that shows one time-graph panel per call-center indicator inside a SettingsList,
 * with each indicator in its own folder. RefreshSL compares the current Indicators list with
 * m_OldIndicators, the copy kept from the previous refresh. Indicators that match keep their
 * folder and graph. New ones get a folder, a virtual graph entry in IndicatorGraphs.VGC and a
 * graph control. Vanished ones lose both. ClientShow runs this comparison, makes visible again the
 * graphs that were visible before, and starts IndicatorGraphs; ClientHide records which graphs
 * were visible, hides them and stops IndicatorGraphs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Drawing;

using System.Windows.Forms;

using lanvaria.Common;
using lanvaria.Objects;
using lanvaria.Orm.Classes;

using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
	public class SIndicatorsTimeGraph : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{	
		private galriTra.Controls.SettingsList SL;

		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.Container components = null;


        /// <summary>
        /// Colour group the constructor passes to SL, which has UseColorGroup switched on.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Default2;
        /// <summary>
        /// Holds CCubeIndicator objects. While it is null, RefreshSL returns at once and SL stays
        /// as it was.
        /// </summary>
        private ArrayList m_Indicators = null;
		/// <summary>
		/// Prefix joined with a key suffix in the Lang.Get calls that build the filter label shown
		/// above each graph.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.indicators.";
        /// <summary>
        /// Indicators as of the last RefreshSL. During a refresh each matched entry is removed, so
        /// the entries left after the main loop are indicators that disappeared; their folders and
        /// graphs are then deleted.
        /// </summary>
        private ArrayList m_OldIndicators = new ArrayList();
        /// <summary>
        /// Makes IndicatorGraphs.RefreshGraphs(true) run once, at the end of the first RefreshSL.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// While true, indicators not seen before take their interval, opened state and selected
        /// objects from SIndicatorsControl.SelectedIndicatorSettings. It turns false after the
        /// first refresh that has at least one indicator.
        /// </summary>
        private bool loadSettings = true;

		public SIndicatorsTimeGraph()
		{						
			InitializeComponent();

            SetLanguage();

            // These settings run after InitializeComponent, so they replace the designer values;
            // for example, the start offsets change from 0 to 16.
            SL.UseColorGroup = true;
            SL.ColorGroup = m_ColorGroup;
            SL.StartOffsetX = 16;
            SL.StartOffsetY = 16;
            SL.AlwaysOpened = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            this.SL = new galriTra.Controls.SettingsList();
            this.SuspendLayout();
            // 
            // SL
            // 
            this.SL.AlwaysOpened = false;
            this.SL.AutoScroll = true;
            this.SL.BackColor = System.Drawing.Color.White;
            this.SL.ColorBack = System.Drawing.Color.Empty;
            this.SL.ColorElementBorder = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.SL.ColorElementDisabledBack = System.Drawing.Color.Gainsboro;
            this.SL.ColorElementText = System.Drawing.Color.Gray;
            this.SL.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.SL.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.SL.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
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
		#endregion

		private void SetLanguage()
		{
        }

        #region events related methods

        /// <summary>
        /// Setting this does not rebuild the view; the new list is applied by RefreshSL on the next
        /// ClientShow.
        /// </summary>
        public ArrayList Indicators { get { return m_Indicators; } set { m_Indicators = value; } }

        #region ClientShow()
        public void ClientShow()
        {
            RefreshSL();
            SL.UpdatePositions();

            // Only items whose Checked flag was set, by ClientHide or otherwise, are shown again;
            // the rest stay hidden.
            foreach (SettingsFolder folder in SL.Folders)
            {
                foreach (SettingsItem item in folder.Items)
                {
                    if (item.Ctrl.Checked)
                        ((Control)item.Ctrl).Visible = true;
                }
            }           

            IndicatorGraphs.Start();
        }
        #endregion

        #region ClientHide()
        public void ClientHide()
        {
            foreach (SettingsFolder folder in SL.Folders)
            {
                foreach (SettingsItem item in folder.Items)
                {
                    // Copies the visibility into Checked before hiding, so ClientShow can show the
                    // same set of graphs again.
                    item.Ctrl.Checked = ((Control)item.Ctrl).Visible;
                    ((Control)item.Ctrl).Visible = false;
                }
            }

            IndicatorGraphs.Stop();
        }
        #endregion

        #region KeyDownFromMainForm()
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }
        #endregion

        #region RefreshSL()

        /// <summary>
        /// Updates SL and IndicatorGraphs.VGC in place to match Indicators, keyed by indicator Id,
        /// so graphs of indicators that are kept hold their data.
        /// </summary>
        private void RefreshSL()
        {
            if (this.Indicators == null) return;

            SettingsItem item = null;
            SettingsFolder folder = null;
            IndicatorsTimeGraphControl iContr = null;

            for (int i = 0; i < this.Indicators.Count; i++)
            {
                CCubeIndicator indicator = this.Indicators[i] as CCubeIndicator;

                // приверяем, есть ли запись о таком индикаторе в старой коллекции
                int ind = -1;

                // Linear search by Id; the first match wins.
                for (int j = 0; j < m_OldIndicators.Count; j++)
                    if ((m_OldIndicators[j] as CCubeIndicator).Id == indicator.Id)
                    {
                        ind = j;
                        break;
                    }

                CCubeIndicator oldImd = null;
                // Defaults for an indicator that has no saved setting: interval 10, opened false,
                // and an empty object list, which means every value gets selected.
                int t = 10;
                bool opened = false;
                ArrayList objs = new ArrayList();

                bool add = true;

                // если есть запись - удаляем ее из старой коллекции
                if (ind >= 0)
                {
                    // The folder is found by the old name, so an indicator that was renamed still
                    // finds its folder. If no folder has that caption, add stays true and a new
                    // folder is inserted.
                    oldImd = m_OldIndicators[ind] as CCubeIndicator;
                    m_OldIndicators.RemoveAt(ind);

                    // поиск папки в настройках
                    foreach (SettingsFolder f in SL.Folders)
                        if (f.Caption == oldImd.Name)
                        {
                            folder = f;
                            add = false;
                            break;
                        }
                }
                // если запись отсутствует, берем сохраненные настройки индикатора
                else if (loadSettings)
                {
                    // Only the first setting with a matching Id is used. If its SelectedObjects is
                    // null, objs stays empty.
                    foreach (IndicatorSetting s in SIndicatorsControl.SelectedIndicatorSettings)
                        if (s.Id == indicator.Id)
                        {
                            t = s.Interval;
                            opened = s.Opened;

                            if (s.SelectedObjects == null)
                                break;

                            objs = s.SelectedObjects;
                            break;
                        }
                }

                if (add)
                {
                    // Inserted at index i so that folder order follows the Indicators order. The
                    // second argument is the negation of the saved Opened flag.
                    SL.Folders.Insert(i, new SettingsFolder(indicator.Name, !opened, 25));

                    folder = SL.Folders[i];
                    folder.ParentControl = SL;
                }

                // создание виртуального контрола-графика не принадлежащего списку настроек
                bool graphAdd = false;
                bool infAdd = false;

                // VGC is shared with IndicatorGraphs. An existing entry for this Id is reused, and
                // a new one is registered only after its graphs are built.
                VirtualGraphsCollectionItemInfo vgi = IndicatorGraphs.VGC.GetByRule(indicator.Id);

                if (vgi == null)
                {
                    vgi = new VirtualGraphsCollectionItemInfo(indicator.Id);
                    vgi.Interval = t;
                    graphAdd = true;
                }

                // A newly created control starts hidden, with a fixed 0–100 range and a "%"
                // suffix. Alarm thresholds are set from the indicator, both for new and for
                // existing controls.
                iContr = IndicatorsTimeGraphControl.GetByVGI(vgi);
                if (iContr == null)
                {
                    iContr = new IndicatorsTimeGraphControl();
                    iContr.Visible = false;
                    (iContr as IndicatorsTimeGraphControl).MaxValue = 100;
                    (iContr as IndicatorsTimeGraphControl).MinValue = 0;
                    (iContr as IndicatorsTimeGraphControl).HighAlarmValue = indicator.HighValue;
                    (iContr as IndicatorsTimeGraphControl).LowAlarmValue = indicator.LowValue;
                    (iContr as IndicatorsTimeGraphControl).Interval = t;
                    (iContr as IndicatorsTimeGraphControl).BoxSubText = "%";
                    (iContr as IndicatorsTimeGraphControl).ParentFolder = folder;

                    infAdd = true;
                }
                else
                {
                    (iContr as IndicatorsTimeGraphControl).HighAlarmValue = indicator.HighValue;
                    (iContr as IndicatorsTimeGraphControl).LowAlarmValue = indicator.LowValue;
                    // For an existing control, its own interval overrides t and is copied back
                    // into vgi.
                    vgi.Interval=(iContr as IndicatorsTimeGraphControl).Interval;
                }

                // загружаем значения категорий
                string filterType = "";
                // True only for an indicator seen before whose Filter has changed. A filter change
                // rebuilds the graph set below.
                bool typeHasBeenChanged = false;
                if (oldImd != null)
                    if (oldImd.Filter != indicator.Filter)
                        typeHasBeenChanged = true;

                ArrayList vals = new ArrayList();
                // Starts as a single empty entry. The Callc_center case keeps that one entry and
                // labels it. The other listed filters replace it with their category collection.
                vals.Add(new lanvaria.Objects.CDateTimeGuidStringIntFloat());

                // 0 leaves the saved object list unused, so every value is selected.
                int idType = 0; // ingнорим id объектов
                switch (indicator.Filter)
                {
                    case EIndicatorFilter.Tasks:
                        vals = ClientStatic.CP.CallCenter_Category_GetCollection(
                            ECallCenterCategory.Tasks);
                        filterType = Lang.Get(m_LangPref + "filtertypeslabel.tasks", "Задачи:");
                        idType = (int)EIdType.Guid;
                        break;
                    case EIndicatorFilter.Projects:
                        vals = ClientStatic.CP.CallCenter_Category_GetCollection(
                            ECallCenterCategory.Projects);
                        filterType = Lang.Get(m_LangPref + "filtertypeslabel.projects", "Проекты:");
                        idType = (int)EIdType.Guid;
                        break;
                    case EIndicatorFilter.Operators:
                        vals = ClientStatic.CP.CallCenter_Category_GetCollection(
                            ECallCenterCategory.Users);
                        filterType = Lang.Get(m_LangPref + "filtertypeslabel.operators", "Операторы:");
                        idType = (int)EIdType.Guid;
                        break;
                    case EIndicatorFilter.OperatorStatuses:
                        vals = ClientStatic.CP.CallCenter_Category_GetCollection(
                            ECallCenterCategory.OperatorStatuses);
                        filterType = Lang.Get(m_LangPref + "filtertypeslabel.operatorstates", "Статусы операторов:");
                        idType = (int)EIdType.Int;
                        break;
                    case EIndicatorFilter.TaskResults:
                        vals = ClientStatic.CP.CallCenter_Category_GetCollection(
                            ECallCenterCategory.TaskResults);
                        filterType = Lang.Get(m_LangPref + "filtertypeslabel.taskresults", "Результаты задач:");
                        idType = (int)EIdType.Int;
                        break;
                    case EIndicatorFilter.Callc_center:
                        (vals[0] as lanvaria.Objects.CDateTimeGuidStringIntFloat).StringParam = Lang.Get(m_LangPref + "filtertypeslabel.callcenter", "Call-центр");
                        break;
                }

                // если это новый группа или новый индикатор, то проверяем: 
                // есть ли значения в графиках.
                // делаем выборку объектов, к-рые не должны быть включены на отображение
                if (typeHasBeenChanged || oldImd == null)
                {
                    // Graphs are built for a new indicator when the set is still empty, and
                    // rebuilt after a filter change.
                    if (vgi.Graphs.Count == 0 || typeHasBeenChanged)
                    {
                        vgi.Graphs.Clear();

                        foreach (lanvaria.Objects.CDateTimeGuidStringIntFloat va in vals)
                        {
                            // Example: an Operators filter with saved objs {g1} selects only the
                            // user whose GuidParam is g1. With empty objs, or idType 0, every
                            // value is selected.
                            bool selected = true;

                            if (objs.Count > 0 && idType > 0)
                            {
                                if (idType == (int)EIdType.Guid)
                                    selected = objs.Contains(va.GuidParam);
                                else
                                    selected = objs.Contains(va.IntParam);
                            }

                            GraphsItemInfo sci = new GraphsItemInfo(va, selected, va.StringParam);
                            sci.Interval = t;
                            vgi.Graphs.Add(sci);
                        }
                    }
                }

                if (graphAdd)
                    IndicatorGraphs.VGC.Add(vgi);

                // filling indicator control with data
                (iContr as IndicatorsTimeGraphControl).FillData(vgi, filterType);

                // creating setting item object
                if (infAdd)
                {
                    // The new control is wrapped in a SettingsItem, and the folder is cleared
                    // first, so it ends up holding exactly this one item.
                    item = new SettingsItem();
                    item.InitArbitrary(SL, iContr);

                    folder.Items.Clear();
                    folder.Items.Add(item);
                }

                // если индикатор с тем же id, что и в старой коллекции, но сменил имя - обновляем заголовок папки
                else if (oldImd != null)
                    if (!oldImd.Name.Equals(indicator.Name))
                        foreach (SettingsFolder fold1 in SL.Folders)
                            if (fold1.Items.Count > 0)
                                if (fold1.Items[0].Ctrl == (IClientControl)iContr)
                                {
                                    // The renamed folder is found through its first item's
                                    // control, because its caption still holds the old name.
                                    fold1.Caption = indicator.Name;
                                }
            }

            // обновляем индикаторы не имеющиеся в новой коллекции -
            // удаляем их
            foreach (lanvaria.Objects.CCubeIndicator ki in m_OldIndicators)
            {
                // Removes the first folder whose caption equals the vanished indicator's name.
                for (int i = 0; i < SL.Folders.Count; i++)
                    if (SL.Folders[i].Caption == ki.Name)
                    {
                        SL.Folders.RemoveAt(i);
                        break;
                    }

                // Removes the first VGC entry whose Rule equals the vanished indicator's Id.
                for (int i = 0; i < IndicatorGraphs.VGC.Count; i++)
                    if (IndicatorGraphs.VGC[i].Rule.Equals(ki.Id))
                    {
                        IndicatorGraphs.VGC.RemoveAt(i);
                        break;
                    }
            }

            // Refills the existing snapshot list with the current indicators, so the next refresh
            // compares against this set.
            m_OldIndicators.Clear();
            for (int i = 0; i < Indicators.Count; i++)
                m_OldIndicators.Add(Indicators[i]);

            if (firstLoad)
            {
                IndicatorGraphs.RefreshGraphs(true);
                firstLoad = false;
            }

            // Once settings have been applied to a non-empty list, the shared saved settings are
            // cleared and are not read again.
            if (loadSettings && this.Indicators.Count > 0)
            {
                loadSettings = false;
                SIndicatorsControl.SelectedIndicatorSettings.Clear();
            }
        }
        #endregion

		#endregion
	}
	#region uses enums
	/// <summary>
	///  Тип данных id
	/// </summary>
	public enum EIdType
		{
		/// <summary>
		/// целочисленный тип
		///</summary>
		Int = 1,
		/// <summary>
		/// Гуид
		///</summary>
		Guid = 2
		}
	/// <summary>
	/// виды страниц контрола
	///</summary>
	public enum EIndicatorPage
	{
		/// <summary>
		/// текущая страница - список значений индикаторов
		///</summary>
		Values = 1,
		/// <summary>
		/// страница - графики изменений
		///</summary>
		Graphics = 2
	}
	#endregion
	#region uses delegates
	
	/// <summary>
	/// Делегат для события - "Сменилось значение на графике"
	///</summary>

	public delegate void GraphValueChangedDelegate();

    /// <summary>
    /// делегат для вызова события нажатия на иконку в контроле отображения значений индикаторов
    /// </summary>
    public delegate void IconGraphClickDelegate(GraphsItemInfo item, IndicatorsIconGraphControl parent);

    /// <summary>
    /// делегат для сброса процеса выбора графика для отображения на графике
    ///</summary>
    public delegate void IconGraphDeselectDelegate();

	#endregion
}
