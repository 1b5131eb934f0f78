using System;
using System.Collections.Generic;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Mobile
{
	public partial class StatsControl
	{
		/// <summary>
		/// Takes the filter and draws the chosen indicator (the number of calls, their average or
		/// total length in minutes) over the chosen base: by days or by hours as a histogram, by
		/// users as a circle diagram, from the mobile calls of the filter.
		/// </summary>
		public void ShowDiagramm(Guid iduser, DateTime startDate, DateTime finishDate, DateTime startTime, DateTime finishTime, string abonent)
		{
			m_UserId = iduser;
			m_startDate = startDate;
			m_finishDate = finishDate;
			m_startTime = startTime;
			m_finishTime = finishTime;
			m_Abonent = abonent;
			if (ClientStatic.CP == null) return;
			try
			{
				MobileJournalRecordCollection journal = ClientStatic.CP.MobileControl_Journal_Get(
					new CMobileControlFilter(startDate, finishDate, startTime, finishTime, abonent, iduser));
				int parameter = Math.Max(0, cbxParameter.Properties.Items.IndexOf(cbxParameter.EditValue));
				int view = Math.Max(0, cbxView.Properties.Items.IndexOf(cbxView.EditValue));

				// the calls by day, hour or user, in the order of the base
				SortedDictionary<string, List<double>> groups = new SortedDictionary<string, List<double>>();
				if (view == 1)
					for (int h = m_startTime.Hour; h <= Math.Min(23, m_finishTime.Hour); h++) groups[h.ToString("00") + ":00"] = new List<double>();
				else if (view == 0)
					for (DateTime d = startDate.Date; d <= finishDate.Date; d = d.AddDays(1)) groups[d.ToString("yyyy-MM-dd")] = new List<double>();
				foreach (CMobileJournalRecord r in journal)
				{
					string key = view == 0 ? r.Start.ToString("yyyy-MM-dd") : view == 1 ? r.Start.Hour.ToString("00") + ":00" : r.UserName;
					if (!groups.ContainsKey(key)) groups[key] = new List<double>();
					groups[key].Add(r.Length * 24 * 60);
				}

				HourHistogramm.Items.Clear();
				StuffCircleDiagramm.Items.Clear();
				foreach (KeyValuePair<string, List<double>> g in groups)
				{
					double sum = 0;
					foreach (double m in g.Value) sum += m;
					float value = parameter == 0 ? g.Value.Count : parameter == 1 ? (g.Value.Count == 0 ? 0 : (float)(sum / g.Value.Count)) : (float)sum;
					string caption = view == 0 ? DateTime.Parse(g.Key).ToString("dd.MM") : g.Key;
					if (view == 2) StuffCircleDiagramm.Items.Add(new lanvariaCircleDiagrammItem(new CGuidString(Guid.Empty, caption), value, value.ToString("0.##")));
					else HourHistogramm.Items.Add(new lanvariaHistogrammItem(caption, value));
				}
				HourHistogramm.Visible = view != 2;
				StuffCircleDiagramm.Visible = view == 2;
				lanvariaLabel4.Text = "\"" + cbxParameter.EditValue + " / " + cbxView.EditValue + "\"";
				if (view == 2) StuffCircleDiagramm.RefreshControl();
				else HourHistogramm.RefreshControl();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}
	}
}
