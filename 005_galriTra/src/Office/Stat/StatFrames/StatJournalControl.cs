using System;
using System.Data;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Stat.StatFrames
{
	/// <summary>
	/// The statistics' "Journal" page: the calls of the filter, one a row (start, caller, called,
	/// length, recorded), from the server (OfficeStat_GetJournal); a double click on a recorded
	/// call plays it.
	/// </summary>
	public class StatJournalControl : UserControl, IStatControl
	{
		private const string m_LangPref = "cli.modules.office.stat.journal.";
		private readonly lanvariaGridUI grdJournal = new lanvariaGridUI();
		private StatFilter m_Filter;
		private DataSet m_Journal;

		public StatJournalControl()
		{
			grdJournal.Dock = DockStyle.Fill;
			grdJournal.Columns = new OGrid2.CDataColumn[]
			{
				new OGrid2.CDataColumn(Lang.Get(m_LangPref + "start", "Начало"), "TimeStart") { Width = 130, DisplayFormat = "dd.MM.yyyy HH:mm:ss" },
				new OGrid2.CDataColumn(Lang.Get(m_LangPref + "from", "Кто звонил"), "ALineNum") { Width = 130 },
				new OGrid2.CDataColumn(Lang.Get(m_LangPref + "to", "Кому"), "BLineNum") { Width = 130 },
				new OGrid2.CDataColumn(Lang.Get(m_LangPref + "length", "Длительность, с"), "Length") { Width = 110 },
				new OGrid2.CDataColumn(Lang.Get(m_LangPref + "recorded", "Запись"), "IsRecorded") { Width = 60 },
			};
			grdJournal.DoubleClick += grdJournal_DoubleClick;
			Controls.Add(grdJournal);
		}

		/// <summary>The calls shown.</summary>
		public DataTable Journal
		{
			get { return m_Journal == null || m_Journal.Tables.Count == 0 ? null : m_Journal.Tables[0]; }
		}

		public void ApplyFilter(StatFilter filter)
		{
			m_Filter = filter;
			try
			{
				m_Journal = ClientStatic.CP.OfficeStat_GetJournal(filter);
				grdJournal.DataSource = Journal;
			}
			catch (Exception ex)
			{
				ClientStatic.Log("StatJournal", ex);
			}
		}

		public void ApplyFilterIfEmpty(StatFilter filter)
		{
			if (m_Filter == null) ApplyFilter(filter);
		}

		/// <summary>The journal's query runs at once: there is nothing to stop.</summary>
		public bool CancelRefresh()
		{
			return false;
		}

		private void grdJournal_DoubleClick(object sender, EventArgs e)
		{
			DataRow r = grdJournal.GetDataRow(grdJournal.FocusedRowHandle);
			if (r == null || (int)r["IsRecorded"] != 1) return;
			ClientPlayer.Setup(new ClientPlayer.CPlayerSetup(false, true, false, 0, Guid.Empty, "", false, EColorGroup.Green));
			ClientPlayer.PlayFilesCombined(this, (Guid)r["Id"], (DateTime)r["TimeStart"], 0, (string)r["ALineNum"], (string)r["BLineNum"], "", "");
			ClientPlayer.StartPlay();
		}
	}
}
