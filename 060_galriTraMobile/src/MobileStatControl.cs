using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Mobile
{
	/// <summary>
	/// The body of the mobile statistics screen (MobileNumbersControl): the filter of the mobile
	/// calls (days, time of day, user, number) and its three pages, the journal (JounalControl),
	/// the diagrams (StatsControl) and the report (SummaryControl); the tab panel picks the page,
	/// "Show" fills it by the filter.
	/// </summary>
	public class MobileStatControl : UserControl
	{
		private const string m_LangPref = "cli.modules.admin.mobile.";
		private readonly Panel pnlFilter = new Panel();
		private readonly Panel pnlPage = new Panel();
		private readonly DateTimePicker dtStartDate = new DateTimePicker();
		private readonly DateTimePicker dtFinishDate = new DateTimePicker();
		private readonly DateTimePicker dtStartTime = new DateTimePicker();
		private readonly DateTimePicker dtFinishTime = new DateTimePicker();
		private readonly ComboBox cbxUser = new ComboBox();
		private readonly lanvariaTextEdit2 txeNumber = new lanvariaTextEdit2();
		private readonly lanvariaButton btnShow = new lanvariaButton();
		private readonly JounalControl m_Journal = new JounalControl();
		private readonly StatsControl m_Stats = new StatsControl();
		private readonly SummaryControl m_Summary = new SummaryControl();
		private int m_Tab;

		public MobileStatControl()
		{
			pnlFilter.Dock = DockStyle.Top;
			pnlFilter.Height = 62;
			pnlFilter.BackColor = ClientColors.c_FilterPanel[(int)EColorGroup.Blue];
			dtStartDate.Format = dtFinishDate.Format = DateTimePickerFormat.Short;
			dtStartTime.Format = dtFinishTime.Format = DateTimePickerFormat.Custom;
			dtStartTime.CustomFormat = dtFinishTime.CustomFormat = "HH:mm";
			dtStartTime.ShowUpDown = dtFinishTime.ShowUpDown = true;
			dtStartDate.Value = dtFinishDate.Value = DateTime.Today;
			dtStartTime.Value = DateTime.Today;
			dtFinishTime.Value = DateTime.Today.AddMinutes(24 * 60 - 1);
			AddLabel(Lang.Get("cli.filter.date", "Дата:"), 8, 8);
			Place(dtStartDate, 70, 6, 100);
			Place(dtFinishDate, 176, 6, 100);
			AddLabel(Lang.Get("cli.filter.time", "Время:"), 8, 36);
			Place(dtStartTime, 70, 34, 100);
			Place(dtFinishTime, 176, 34, 100);
			AddLabel(Lang.Get(m_LangPref + "table.user", "Сотрудник") + ":", 300, 8);
			cbxUser.DropDownStyle = ComboBoxStyle.DropDownList;
			Place(cbxUser, 390, 6, 180);
			AddLabel(Lang.Get(m_LangPref + "table.abonent", "Абонент") + ":", 300, 36);
			Place(txeNumber, 390, 34, 180);
			btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
			btnShow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			Place(btnShow, 600, 18, 96);
			btnShow.Click += delegate { ShowTab(m_Tab); };

			pnlPage.Dock = DockStyle.Fill;
			foreach (Control c in new Control[] { m_Journal, m_Stats, m_Summary })
			{
				c.Dock = DockStyle.Fill;
				c.Visible = false;
				pnlPage.Controls.Add(c);
			}
			Controls.Add(pnlPage);
			Controls.Add(pnlFilter);
		}

		private void AddLabel(string text, int x, int y)
		{
			lanvariaLabel l = new lanvariaLabel();
			l.Text = text;
			l.SetBounds(x, y + 3, 80, 18);
			pnlFilter.Controls.Add(l);
		}

		private void Place(Control c, int x, int y, int width)
		{
			c.SetBounds(x, y, width, 22);
			pnlFilter.Controls.Add(c);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (ClientStatic.CP == null || DesignMode) return;
			cbxUser.Items.Add(new CGuidString(Guid.Empty, Lang.Get(m_LangPref + "allusers", "Все")));
			GuidStringItemCollection users = ClientStatic.CP.Info_GetAllUsersGS();
			users.Sort();
			foreach (CGuidString u in users) cbxUser.Items.Add(u);
			cbxUser.SelectedIndex = 0;
		}

		/// <summary>Shows the page of the tab (0 journal, 1 diagrams, 2 report), filled by the filter.</summary>
		public void ShowTab(int tab)
		{
			m_Tab = tab;
			Guid user = cbxUser.SelectedItem is CGuidString ? ((CGuidString)cbxUser.SelectedItem).Id : Guid.Empty;
			string number = txeNumber.Text.Trim();
			DateTime sd = dtStartDate.Value.Date, fd = dtFinishDate.Value.Date, st = dtStartTime.Value, ft = dtFinishTime.Value;
			Control page = tab == 1 ? m_Stats : tab == 2 ? m_Summary : m_Journal;
			foreach (Control c in pnlPage.Controls) c.Visible = c == page;
			switch (tab)
			{
				case 1: m_Stats.ShowDiagramm(user, sd, fd, st, ft, number); break;
				case 2: m_Summary.ShowSummary(user, sd, fd, st, ft, number); break;
				default: m_Journal.ShowJournal(user, sd, fd, st, ft, number); break;
			}
		}
	}
}
