using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
	/// <summary>
	/// One strip of an indicator's time graph: the bars of its graph (GII.Graph, oldest first) and,
	/// at the right, a box with the latest value, both coloured by the low and high alarm values.
	/// </summary>
	public class IndicatorsTimeGraphItemControl : UserControl
	{
		private readonly lanvariaBarDiagramm m_Bars = new lanvariaBarDiagramm();
		private readonly lanvariaBoxDiagramm m_Box = new lanvariaBoxDiagramm();
		private GraphsItemInfo m_GII;
		private string m_BoxSubText;

		public IndicatorsTimeGraphItemControl()
		{
			m_Box.Dock = DockStyle.Right;
			m_Box.Width = 72;
			m_Bars.Dock = DockStyle.Fill;
			Controls.Add(m_Bars);
			Controls.Add(m_Box);
			Size = new Size(632, 72);
		}

		public float MaxValue { get { return m_Bars.MaxValue; } set { m_Bars.MaxValue = value; m_Box.MaxValue = value; } }
		public float MinValue { get { return m_Bars.MinValue; } set { m_Bars.MinValue = value; m_Box.MinValue = value; } }
		public float HighAlarmValue { get { return m_Bars.HighAlarmValue; } set { m_Bars.HighAlarmValue = value; m_Box.HighAlarmValue = value; } }
		public float LowAlarmValue { get { return m_Bars.LowAlarmValue; } set { m_Bars.LowAlarmValue = value; m_Box.LowAlarmValue = value; } }
		public float ItemWidth { get { return m_Bars.ItemWidth; } set { m_Bars.ItemWidth = value; } }
		public float ItemMargin { get { return m_Bars.ItemMargin; } set { m_Bars.ItemMargin = value; } }
		/// <summary>How many bars fit in the strip.</summary>
		public int ItemsCount { get { return m_Bars.ItemsCount; } }
		public int ReactionCount { get { return m_Bars.ReactionCount; } set { m_Bars.ReactionCount = value; } }
		/// <summary>The minutes of one bar.</summary>
		public int Interval { get { return m_Bars.Interval; } set { m_Bars.Interval = value; } }
		/// <summary>The text under the value in the box (the unit).</summary>
		public string BoxSubText { get { return m_BoxSubText; } set { m_BoxSubText = value; m_Box.SubText = value ?? ""; } }
		/// <summary>The caption under the bars.</summary>
		public string SubText { get { return m_Bars.SubCaption; } set { m_Bars.SubCaption = value; } }

		/// <summary>The latest value, shown in the box.</summary>
		public float Value { get { return m_Box.Value; } set { m_Box.Value = value; } }

		/// <summary>The graph shown: its bars and its name.</summary>
		public GraphsItemInfo GII
		{
			get { return m_GII; }
			set
			{
				m_GII = value;
				m_Bars.items = value == null ? new System.Collections.ArrayList() : value.Graph;
				m_Bars.Caption = value == null ? "" : value.Text;
				m_Box.Reference = value;
				m_Bars.Invalidate();
			}
		}
	}
}
