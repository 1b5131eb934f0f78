/*
 * Keeps the indicator graphs of every VirtualGraphsCollectionItemInfo in the static VGC collection
 * up to date on a timer. A 12-second WinForms timer drives RefreshGraphs, which counts ticks per
 * item and, when an item's interval is due and it is visible, calls RefreshGraph. RefreshGraph
 * finds the item's indicator in the list reloaded from the server, runs its SQL with the checked
 * objects as filter, turns the returned rows into per-group tables keyed by interval, and refills
 * each checked graph's bars before raising the item's change event. Start and Stop only switch the
 * timer.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
    public class IndicatorGraphs
    {
        public static VirtualGraphsCollection VGC = new VirtualGraphsCollection();
        public static ArrayList oldIndicators = new ArrayList();

        /// <summary>
        /// Runs on first use of the class, after the static field initialisers, so timer already
        /// exists here; it also loads the indicator list from ClientStatic.CP at that moment. The
        /// interval works out to 60000 / 5 = 12000 ms, five ticks per minute.
        /// </summary>
        static IndicatorGraphs()
        {
            indicators = ClientStatic.CP.CallCenter_Indicator_GetAll();
            r = new Random();
            timer.Interval = 60 * 1000;
            timer.Interval = timer.Interval / 5;
            timer.Tick += new EventHandler(timer_Tick);
        }
        public static void Start()
        {
            timer.Start();
        }
        public static void Stop()
        {
            timer.Stop();
        }
        static Timer timer = new Timer();
        /// <summary>
        /// Number of bars each graph holds and of intervals requested from the server.
        /// </summary>
        static int ItemsCount = 200;
        static ArrayList indicators;
        static Random r;

        static void timer_Tick(object sender, EventArgs e)
        {
            IndicatorGraphs.RefreshGraphs();
        }
        public static void RefreshGraphs()
        {
            RefreshGraphs(false);
        }
        public static void RefreshGraphs(bool forceRefresh)
        {
            // An empty collection skips even the server reload of indicators.
            if (VGC.Count == 0) return;

            indicators = ClientStatic.CP.CallCenter_Indicator_GetAll();
            foreach (VirtualGraphsCollectionItemInfo VGI in VGC)
            {
                // A forced refresh neither advances nor resets tick counters, so it does not shift
                // the regular schedule.
                if (!forceRefresh)
                    VGI.Ticks++;
                int interval = VGI.Interval;
                int ticks = VGI.Ticks;
                bool mustbe_refreshed = false;
                // Interval 1 is refreshed on every tick; others after five ticks (one minute)
                // per minute of interval, so interval 10 is refreshed every 10 minutes.
                if (interval == 1) mustbe_refreshed = true;
                else if (ticks >= interval * 5)
                    mustbe_refreshed = true;

                // && binds tighter than ||, so a forced refresh updates every item regardless of
                // visibility, while a scheduled one needs a due interval and Visible through the
                // implicit bool conversion; interval 10 means 50 ticks of 12 seconds.
                if (mustbe_refreshed && (bool)VGI || forceRefresh)
                {
                    if (!forceRefresh)
                        VGI.Ticks = 0;
                    IndicatorGraphs.RefreshGraph(VGI);
                }
            }
        }
        /// <summary>
        /// Returns without change when the item or its Rule is null or no indicator Id equals the
        /// Rule; any exception is logged and the change event is then not raised.
        /// </summary>
        public static void RefreshGraph(VirtualGraphsCollectionItemInfo VGI)
        {
            try
            {
                if (VGI == null) return;
                if (VGI.Rule == null) return;
                CCubeIndicator _Indicator = null;
                foreach (CCubeIndicator _CubeIndicator in indicators)
                {
                    if (VGI.Rule.Equals(_CubeIndicator.Id))
                    {
                        _Indicator = _CubeIndicator;
                        break;
                    }
                }

                if (_Indicator == null) return;
                ArrayList GraphsList = VGI.Graphs;

                Exception ex = null;
                ArrayList answer = new ArrayList();

                IndicatorExecParams _IndicatorExecParams = new IndicatorExecParams();
                _IndicatorExecParams.IntervalCount = ItemsCount;
                _IndicatorExecParams.IntervalMinutes = VGI.Interval;
                // Object filters are sent only when the item holds more than one graph; each
                // checked graph adds its IntParam for user and user-group indicators and its
                // GuidParam otherwise.
                if (GraphsList.Count > 1)
                    foreach (GraphsItemInfo gii in GraphsList)
                        if (gii.Value)
                        {
                            if ((_Indicator.Filter == EIndicatorFilter.UserGroup) || (_Indicator.Filter == EIndicatorFilter.User))
                                _IndicatorExecParams.ObjectIds.Add((gii.Item as CDateTimeGuidStringIntFloat).IntParam);
                            else
                                _IndicatorExecParams.ObjectIds.Add((gii.Item as CDateTimeGuidStringIntFloat).GuidParam);
                        }

                ClientStatic.CP.CallCenter_IndicatorSQL_Exec(_Indicator, _IndicatorExecParams, ref answer, ref ex);

                if (ex == null)
                {
                    /* Ведущие колонки */
                    CCubeIndicatorSQL parameters = _Indicator.Parameters as CCubeIndicatorSQL;
                    // Row 0 of the answer holds column names; each configured field is matched
                    // case-insensitively, a later matching column wins over an earlier one, and an
                    // unmatched field keeps index -1.
                    object[] datafields = answer[0] as object[];

                    string graphintervaldb = "";
                    string graphgroupdb = "";
                    string graphvaluedb = "";
                    string graphtimedb = "";

                    int indexgraphintervaldb = -1, indexgraphgroupdb = -1;
                    int indexgraphvaluedb = -1, indexgraphtimedb = -1;
                    for (int i = 0; i < datafields.Length; i++)
                    {
                        graphintervaldb = ((string)datafields[i]).ToLower();
                        if (graphintervaldb == parameters.IntervalField.ToLower())
                            indexgraphintervaldb = i;

                        graphgroupdb = ((string)datafields[i]).ToLower();
                        if (graphgroupdb == parameters.GroupField.ToLower())
                            indexgraphgroupdb = i;

                        graphvaluedb = ((string)datafields[i]).ToLower();
                        if (graphvaluedb == parameters.ValueField.ToLower())
                            indexgraphvaluedb = i;

                        graphtimedb = ((string)datafields[i]).ToLower();
                        if (graphtimedb == parameters.TimeField.ToLower())
                            indexgraphtimedb = i;
                    }

                    object currentgroup;
                    DateTime maxdatetime;

                    Hashtable groupshashtable = new Hashtable();
                    for (int i = 1; i < answer.Count; i++)
                    {
                        object[] fields = answer[i] as object[];
                        // Without a group column every row falls into the single group keyed 1,
                        // the same key used below for filters other than UserGroup, User, Group
                        // and All.
                        currentgroup = ((indexgraphgroupdb == -1) ? 1 : fields[indexgraphgroupdb]);

                        Hashtable intervalshashtable = groupshashtable[currentgroup] as Hashtable;
                        if (intervalshashtable == null)
                        {
                            intervalshashtable = new Hashtable(ItemsCount);
                            groupshashtable[currentgroup] = intervalshashtable;
                        }

                        maxdatetime = DateTime.MinValue;
                        if ((indexgraphtimedb > -1) && (fields[indexgraphtimedb] is DateTime))
                            maxdatetime = (DateTime)fields[indexgraphtimedb];

                        // Rows are stored per group under their interval value as {value, time}; a
                        // repeated interval overwrites the earlier row, and no row is stored when
                        // there is no interval column.
                        if (indexgraphintervaldb > -1)
                            intervalshashtable[fields[indexgraphintervaldb]] = new object[] { fields[indexgraphvaluedb], maxdatetime };
                    }

                    foreach (GraphsItemInfo gii in GraphsList)
                        if ((bool)gii)
                        {
                            gii.Graph.Clear();
                            object grouptype = null;
                            if (_Indicator.Filter == EIndicatorFilter.UserGroup || _Indicator.Filter == EIndicatorFilter.User)
                                grouptype = (gii.Item as CDateTimeGuidStringIntFloat).IntParam;
                            else if (_Indicator.Filter == EIndicatorFilter.Group || _Indicator.Filter == EIndicatorFilter.All)
                                grouptype = (gii.Item as CDateTimeGuidStringIntFloat).GuidParam;
                            else
                                grouptype = 1;

                            Hashtable intervals = groupshashtable[grouptype] as Hashtable;
                            if (intervals != null)
                            {
                                int hashtablecount = intervals.Count;

                                // Adds exactly ItemsCount bars, looking up interval keys from 200
                                // down to 1; a key is read only when the group holds more than i
                                // entries, so with 5 entries the first 196 bars are zero with
                                // DateTime.MinValue and keys 4 to 1 fill the rest.
                                for (int i = ItemsCount; i > 0; i--)
                                {
                                    double val = 0;
                                    DateTime currdate = DateTime.MinValue;
                                    if (hashtablecount - i > 0)
                                    {
                                        object[] objs = (object[])intervals[i];
                                        val = Convert.ToDouble(objs[0]);
                                        currdate = (DateTime)objs[1];
                                    }

                                    gii.Graph.Add(new BarItem(currdate, (float)val));
                                }
                            }

                            gii.Interval = VGI.Interval;
                        }
                }
                // Raised even when the query reported an error, in which case the graphs still
                // hold their previous bars.
                VGI.Refresh();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Adds Count random bars through GenerateRandomValue; Interval is not read.
        /// </summary>
        private static void AskServerForData(GraphsItemInfo item, int Count, int Interval)
        {
            for (int i = 0; i < Count; i++)
                GenerateRandomValue(item);
        }
        private static void AskServerForData(GraphsItemInfo item, DateTime LastDate, int Interval)
        {
            GenerateRandomValue(item);
        }

        private static void GenerateRandomValue(GraphsItemInfo item)
        {
            // Appends one bar stamped with the current time and a value from 0 to 99.
            float val = r.Next(Convert.ToInt32(100));
            item.Graph.Add(new BarItem(DateTime.Now, val));
        }
    }
}
