/*
 * Periodically rebuilds call-center indicator bar graphs from server query results. A Windows
 * Forms timer ticks every 12 seconds. Each tick reloads the indicator list, advances a tick
 * counter on every VirtualGraphsCollectionItemInfo in the shared static VGC, and calls
 * RefreshGraph for visible entries whose interval has elapsed. RefreshGraph matches the entry's
 * Rule to an indicator Id and runs that indicator's SQL with the ids of the selected graph items.
 * It then buckets the result rows by group and interval, refills each selected
 * GraphsItemInfo.Graph and raises the entry's GraphValueChanged event. Timed refreshes begin only
 * after Start is called.
 */
using System;
using System.Collections;
using lanvaria.Objects;
using System.Windows.Forms;
namespace galriTra.CallCenter.Indicators
{
	public class IndicatorGraphs
	{
		/// <summary>
		/// Shared registry of graph sets that RefreshGraphs walks; while it is empty a refresh
		/// returns at once without querying the server.
		/// </summary>
		public static VirtualGraphsCollection VGC = new VirtualGraphsCollection();

		public static System.Collections.ArrayList oldIndicators = new ArrayList();
		private static System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Number of intervals requested per query; RefreshGraph also reads back interval keys 100
		/// down to 1, so only rows whose interval value is a boxed int in that range become bars.
		/// </summary>
		private static int ItemsCount = 100;

		/// <summary>
		/// Indicator cache searched by RefreshGraph; RefreshGraphs replaces it on every call, so a
		/// direct RefreshGraph call uses whatever the last load returned.
		/// </summary>
		private static System.Collections.ArrayList indicators;

		/// <summary>
		/// Runs on first use of the class, so the indicator cache is filled before the first timed
		/// refresh.
		/// </summary>
		static IndicatorGraphs()
		{
			indicators = ClientStatic.CP.CallCenter_Indicator_GetAll();

			r = new Random();
			// 60000 ms divided by 5 gives a 12000 ms tick, i.e. five ticks per minute, which the
			// interval arithmetic in RefreshGraphs relies on.
			timer.Interval = 60000;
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

		private static void timer_Tick(object sender, System.EventArgs e)
		{
			RefreshGraphs();
		}

		public static void RefreshGraphs()
		{
			RefreshGraphs(false);
		}

		/// <summary>
		/// With forceRefresh true every entry is redrawn, visible or not, and tick counters are
		/// neither advanced nor reset, so the timed schedule is left as it was.
		/// </summary>
		public static void RefreshGraphs(bool forceRefresh)
		{
			if (VGC.Count == 0)
				return;

			indicators = ClientStatic.CP.CallCenter_Indicator_GetAll();

			foreach (VirtualGraphsCollectionItemInfo VGI in VGC)
			{
				if (!forceRefresh)
					VGI.Ticks++;

				// Interval is in minutes: an entry with Interval 10 needs 10 × 5 = 50 ticks, and
				// 50 × 12 s = 600 s, before it is redrawn; resetting Ticks to zero then starts the
				// next count.
				int PassedInterval = VGI.Interval;
				int PastTicks = VGI.Ticks;
				bool TooShort = false;

				// Graphs with an interval of 1 minute are redrawn on every tick; others after
				// five ticks per minute of interval.
				if (PassedInterval == 1)
				{
					TooShort = true;
				}
				else if (PastTicks >= PassedInterval * 5)
				{
					TooShort = true;
				}

				// && binds tighter than ||, so this reads (TooShort && visible) || forceRefresh,
				// and the bool cast yields the entry's Visible flag.
				if (TooShort && (bool)VGI || forceRefresh)
				{
					if (!forceRefresh)
						VGI.Ticks = 0;

					RefreshGraph(VGI);
				}
			}
		}

		/// <summary>
		/// Any exception in the lookup, query or parsing is logged and swallowed, so one failing
		/// entry does not stop the loop in RefreshGraphs.
		/// </summary>
		public static void RefreshGraph(VirtualGraphsCollectionItemInfo VGI)
		{
			try
			{
				if (VGI == null)
					return;

				if (VGI.Rule == null)
					return;

				ArrayList Graphs = VGI.Graphs;
				Exception ex = null;
				ArrayList Results = new ArrayList();
				CCubeIndicator ind = null;

				foreach (CCubeIndicator i in indicators)
				{
					if (VGI.Rule.Equals(i.Id))
					{
						ind = i;
						break;
					}
				}

				if (ind == null)
					return;

				IndicatorExecParams p = new IndicatorExecParams();
	
				p.IntervalCount = ItemsCount;
				p.IntervalMinutes = VGI.Interval;
	
				// Object ids are sent only when the entry holds more than one graph item, and then
				// only for items whose Value flag is set; User and DD indicators use IntParam, the
				// others GuidParam.
				if (Graphs.Count > 1)
				{
					foreach (GraphsItemInfo GII in Graphs)
					{
						if ((bool)GII)
						{
							if (ind.Filter == EIndicatorFilter.User || ind.Filter == EIndicatorFilter.DD)
								p.ObjectIds.Add((GII.Item as CDateTimeGuidStringIntFloat).IntParam);
							else
								p.ObjectIds.Add((GII.Item as CDateTimeGuidStringIntFloat).GuidParam);
						}
					}
				}

				ClientStatic.CP.CallCenter_IndicatorSQL_Exec(ind, p, ref Results, ref ex);

				if (ex == null)
				{
					CCubeIndicatorSQL SQL = ind.Parameters as CCubeIndicatorSQL;

					// Row 0 of Results holds the column names and data rows start at index 1;
					// names are matched case-insensitively, and a field left at -1 counts as
					// absent below.
					object[] ColNames = Results[0] as object[];
					int IntervalFieldIndex = -1;
					int GroupFieldIndex = -1;
					int ValueFieldIndex = -1;
					int TimeFieldIndex = -1;

					for (int i = 0; i < ColNames.Length; i++)
					{
						if (((string)ColNames[i]).ToLower() == SQL.IntervalField.ToLower())
							IntervalFieldIndex = i;
	
						if (((string)ColNames[i]).ToLower() == SQL.GroupField.ToLower())
							GroupFieldIndex = i;
	
						if (((string)ColNames[i]).ToLower() == SQL.ValueField.ToLower())
							ValueFieldIndex = i;
						
						if (((string)ColNames[i]).ToLower() == SQL.TimeField.ToLower())
							TimeFieldIndex = i;
					}

					Hashtable Groups = new Hashtable();
					DateTime LastTime = DateTime.MinValue;

					for (int i = 1; i < Results.Count; i++)
					{
						object[] Row = Results[i] as object[];
						// Without a group column every row falls into one group keyed by boxed int
						// 1, which is the key the CCId and zero filters look up later.
						object GroupId = (GroupFieldIndex == -1) ? 1 : Row[GroupFieldIndex];
						Hashtable GroupValues = Groups[GroupId] as Hashtable;
	
						if (GroupValues == null)
						{
							GroupValues = new Hashtable(ItemsCount);

							Groups[GroupId] = GroupValues;
						}

						// Reset for each row, so a row whose time column is missing or not a
						// DateTime carries DateTime.MinValue.
						LastTime = DateTime.MinValue;

						if (TimeFieldIndex > -1)
						{
							if (Row[TimeFieldIndex] is DateTime)
								LastTime = (DateTime)Row[TimeFieldIndex];
						}

						// A later row with the same interval value overwrites an earlier one; each
						// stored pair is the value followed by the time.
						if (IntervalFieldIndex > -1)
							GroupValues[Row[IntervalFieldIndex]] = new object[]{Row[ValueFieldIndex], LastTime};
					}

					foreach (GraphsItemInfo GII in Graphs)
					{
						if ((bool)GII)
						{
							// The graph is emptied first, so an item whose group is absent from
							// the results is left with no bars.
							GII.Graph.Clear();

							object ObjId;

							if (ind.Filter == EIndicatorFilter.User || ind.Filter == EIndicatorFilter.DD)
								ObjId = (GII.Item as CDateTimeGuidStringIntFloat).IntParam;
							else
							{
								if (ind.Filter == EIndicatorFilter.CCId || ind.Filter == 0)
									ObjId = 1;
								else
									ObjId = (GII.Item as CDateTimeGuidStringIntFloat).GuidParam;
							}

							Hashtable GroupValues = Groups[ObjId] as Hashtable;

							if (GroupValues != null)
							{
								// Walks keys 100 down to 1 and appends one bar for each, so bars
								// are added in that order; values pass through double to float.
								for (int i = ItemsCount; i > 0; i--)
								{
									object[] Res = (object[])GroupValues[i];
	
									double val = Convert.ToDouble(Res[0]);
				
									GII.Graph.Add(new galriTra.Controls.BarItem((DateTime)Res[1], (float)val));
								}
							}
						}

						GII.Interval = VGI.Interval;
					}
				}

				// Raised whether or not the query reported an error, so listeners redraw from
				// whatever the graphs now hold.
				VGI.Refresh();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private static void AskServerForData(GraphsItemInfo item, int Count, int Interval)
		{
			for (int i = 0; i < Count; i++)
				GenerateRandomValue(item);
		}

		private static void AskServerForData(GraphsItemInfo item, DateTime LastDate, int Interval)
		{
			GenerateRandomValue(item);
		}

		static Random r;
		private static void GenerateRandomValue(GraphsItemInfo item)
		{
			float Max = 100f;
			float rnd = (float)r.Next(Convert.ToInt32(Max));
			item.Graph.Add(new galriTra.Controls.BarItem(System.DateTime.Now, rnd));
		}
	}

	/// <summary>
	/// One line in a graph set: a Value selection flag, display text, the source Item carrying the
	/// object id, and its list of bars.
	/// </summary>
	public class GraphsItemInfo
	{
		private bool m_Value = false;
		public bool Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		private string m_Text = "";
		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		private string m_SubText = "";
		public string SubText
		{
			get { return m_SubText; }
			set { m_SubText = value; }
		}

		private object m_Item = null;
		public object Item
		{
			get { return m_Item; }
			set { m_Item = value; }
		}

		private System.Collections.ArrayList m_Graph = new System.Collections.ArrayList();
		public System.Collections.ArrayList Graph
		{
			get { return m_Graph; }
			set { m_Graph = value; }
		}

		private int m_Interval = 0;
		public int Interval
		{
			get { return m_Interval; }
			set {m_Interval = value;}
		}

		/// <summary>
		/// Lets an item be tested as a bool, yielding Value; a null operand throws because its
		/// field is dereferenced.
		/// </summary>
		public static implicit operator Boolean (GraphsItemInfo li)
		{
			return li.m_Value;
		}

		/// <summary>
		/// Gives Text with SubText in parentheses, e.g. "Queue (North)"; otherwise falls back to
		/// Item's text, then to an empty string.
		/// </summary>
		public override string ToString()
		{
			if (m_Text != "")
				return (m_SubText != "") ? m_Text + " (" + m_SubText + ")" : m_Text;

			if (m_Item != null)
				return m_Item.ToString();

			return "";
		}

		public GraphsItemInfo()
		{
		}

		public GraphsItemInfo(object Item, bool Value, string Text, string SubText)
		{
			m_Value = Value;
			m_Item = Item;
			m_Text = Text;
			m_SubText = SubText;
		}

		public GraphsItemInfo(object Item, bool Value) : this(Item, Value, "", "")
		{
		}

		public GraphsItemInfo(object Item, bool Value, string Text) : this(Item, Value, Text, "")
		{
		}
	}

	/// <summary>
	/// A graph set tied to one indicator through Rule, with a Visible flag, the tick counter used
	/// by RefreshGraphs, and an interval in minutes shared with its items.
	/// </summary>
	public class VirtualGraphsCollectionItemInfo
	{
		#region События
		
		public event GraphValueChangedDelegate GraphValueChanged;

		#endregion
		#region Поля и Свойства

		private bool m_Visible = false;
		public bool Visible
		{
			get { return m_Visible; }
			set { m_Visible = value; }
		}

		private object m_Rule = null;
		public object Rule
		{
			get { return m_Rule; }
			set { m_Rule = value; }
		}

		private System.Collections.ArrayList m_Graph = new System.Collections.ArrayList();
		public System.Collections.ArrayList Graphs
		{
			get { return m_Graph; }
			set { m_Graph = value; }
		}

		private int m_Ticks = 0;
		public int Ticks
		{
			get { return m_Ticks; }
			set { m_Ticks = value; }
		}

		/// <summary>
		/// Setting it copies the value to every item now in Graphs; items added later keep their
		/// own value until the next set.
		/// </summary>
		private int m_Interval = 10;
		public int Interval
		{
			get { return m_Interval; }
			set
			{
				m_Interval = value;

				foreach (GraphsItemInfo GII in m_Graph)
				{
					GII.Interval = m_Interval;
				}
			}
		}

		#endregion
		#region Методы

		public void Refresh()
		{
			if (GraphValueChanged != null)
				GraphValueChanged();
		}

		/// <summary>
		/// Subscribes gvcd only if an equal delegate (same target and method) is not already in the
		/// invocation list, so repeated calls do not make the handler run several times per
		/// refresh.
		/// </summary>
		public void HandleEvent(GraphValueChangedDelegate gvcd)
		{
			if (this.GraphValueChanged == null)
			{
				this.GraphValueChanged += gvcd;
			}
			else
			{
				Delegate[] ds = GraphValueChanged.GetInvocationList();

				bool found = false;
				for (int i = 0; i < ds.Length; i++)
				{
					if (ds[i] == gvcd)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					this.GraphValueChanged += gvcd;
				}
			}
		}

		public static implicit operator Boolean (VirtualGraphsCollectionItemInfo li)
		{
			return li.m_Visible;
		}

		public override string ToString()
		{
			if (m_Rule != null)
				return m_Rule.ToString();

			return "";
		}

		#endregion
		#region Конструкторы
		public VirtualGraphsCollectionItemInfo()
		{
		}

		/// <summary>
		/// Keeps the caller's list itself, so later changes to that list show here; Interval is not
		/// pushed to these items.
		/// </summary>
		public VirtualGraphsCollectionItemInfo(object Rule, bool Visible, System.Collections.ArrayList Graphs)
		{
			m_Rule = Rule;
			m_Visible = Visible;
			m_Graph = Graphs;
		}

		public VirtualGraphsCollectionItemInfo(object Rule, bool Visible) : this(Rule, Visible, new System.Collections.ArrayList())
		{
		}

		public VirtualGraphsCollectionItemInfo(object Rule) : this(Rule, false, new System.Collections.ArrayList())
		{
		}
		#endregion
	}
}
