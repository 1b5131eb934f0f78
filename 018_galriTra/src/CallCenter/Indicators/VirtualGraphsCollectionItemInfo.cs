/*
 * Holds the state behind the indicator graphs: each VirtualGraphsCollectionItemInfo ties one
 * indicator (Rule) to a list of GraphsItemInfo entries, one per object whose bars are drawn.
 * IndicatorGraphs reads the Visible and Value flags through the implicit bool conversions, keeps
 * Ticks as its refresh counter, fills each Graph with bars and calls Refresh, which raises
 * GraphValueChanged for subscribers registered through HandleEvent.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
    public class GraphsItemInfo
    {
        public bool Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public string Text
        {
            get { return this.m_Text; }
            set { m_Text = value; }
        }

        public string SubText
        {
            get { return this.m_SubText; }
            set { m_SubText = value; }
        }

        public object Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }

        public ArrayList Graph
        {
            get { return m_Graph; }
            set { m_Graph = value; }
        }
        public int Interval
        {
            get { return m_Interval; }
            set { m_Interval = value; }
        }


        /// <summary>
        /// Lets an entry be tested as a bool, giving its checked Value flag.
        /// </summary>
        public static implicit operator bool(GraphsItemInfo li)
        {
            return li.m_Value;
        }
        /// <summary>
        /// Text "Queue" with SubText "A" gives "Queue (A)"; with empty Text the item's own string
        /// is used, and with neither the result is empty.
        /// </summary>
        public override string ToString()
        {
            if (m_Text != "")
            {
                if (m_SubText != "")
                    return m_Text + " (" + m_SubText + ")";
                else
                    return m_Text;
            }
            else if (m_Item != null)
                return m_Item.ToString();
            else
                return "";

        }

        private string m_Text = "";
        private string m_SubText = "";

        private bool m_Value;
        private object m_Item;
        private ArrayList m_Graph = new ArrayList();
        private int m_Interval;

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
        public GraphsItemInfo(object Item, bool Value)
            : this(Item, Value, "", "") { }
        public GraphsItemInfo(object Item, bool Value, string Text)
            : this(Item, Value, Text, "") { }
    }
    public class VirtualGraphsCollectionItemInfo
    {
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }
        public object Rule
        {
            get { return m_Rule; }
            set { m_Rule = value; }
        }
        public ArrayList Graphs
        {
            get { return m_Graph; }
            set { m_Graph = value; }
        }
        /// <summary>
        /// Setting the interval copies it to every entry currently in the list; entries added
        /// later, or a list swapped in through Graphs, keep their own value until RefreshGraph sets
        /// it.
        /// </summary>
        public int Interval
        {
            get { return m_Interval; }
            set
            {
                m_Interval = value;
                foreach (GraphsItemInfo gii in m_Graph)
                    gii.Interval = m_Interval;
            }
        }
        /// <summary>
        /// Refresh counter advanced and reset by IndicatorGraphs.RefreshGraphs.
        /// </summary>
        public int Ticks
        {
            get { return m_Ticks; }
            set { m_Ticks = value; }
        }

        public event GraphValueChangedDelegate GraphValueChanged;
        public void Refresh()
        {
            if (GraphValueChanged != null)
                GraphValueChanged();
        }
        /// <summary>
        /// Subscribes d only if an equal delegate is not already in the invocation list, so
        /// repeated calls for the same target and method still give one notification per Refresh.
        /// </summary>
        public void HandleEvent(GraphValueChangedDelegate d)
        {
            if (null == GraphValueChanged)
                GraphValueChanged += d;
            else
            {
                Delegate[] currDelegates = GraphValueChanged.GetInvocationList();
                bool found = false;
                for (int i = 0; i < currDelegates.Length; i++)
                {
                    if (currDelegates[i] == d)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) { GraphValueChanged += d; }
            }
        }

        /// <summary>
        /// Gives the Visible flag, which decides whether scheduled refreshes update the item.
        /// </summary>
        public static implicit operator bool(VirtualGraphsCollectionItemInfo li)
        {
            return li.m_Visible;
        }
        public override string ToString()
        {
            if (m_Rule != null)
                return m_Rule.ToString();
            else
                return "";
        }


        private bool m_Visible;
        private object m_Rule;
        private ArrayList m_Graph = new ArrayList();
        /// <summary>
        /// Minutes per bar sent to the server and, in ticks of five per minute, the refresh period;
        /// 10 unless changed.
        /// </summary>
        private int m_Interval = 10;
        private int m_Ticks;

        public VirtualGraphsCollectionItemInfo()
        {
        }
        public VirtualGraphsCollectionItemInfo(object Rule, bool Visible, ArrayList Graphs)
        {
            m_Rule = Rule;
            m_Visible = Visible;
            m_Graph = Graphs;
        }
        public VirtualGraphsCollectionItemInfo(object Rule, bool Visible)
            : this(Rule, Visible, new ArrayList()) { }
        public VirtualGraphsCollectionItemInfo(object Rule)
            : this(Rule, false, new ArrayList()) { }
    }
}
