using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Statistics
{
	/// <summary>
	/// The statistics' settings tab: the reports of the server by group; Add and Edit open a
	/// report's properties (ModifyClick, with CubeReport the one chosen, a new one for Add, and
	/// Folders every group in use), a double click shows the report on the diagrams tab
	/// (GridDoubleClick).
	/// </summary>
	public class CCStatisticsSettings : UserControl, IClientControl, IClientKeyDown
	{
		private lanvariaButtonBar buttonBar;
		private lanvariaLabel lblCaption;
		private lanvariaGridUI grdList;
		private OGrid2.CDataColumn colName;
		private OGrid2.CDataColumn colGroup;
		private OGrid2.CDataColumn colDescription;

		private string m_LangPref = "cli.modules.cc.stat.";
		private CCubeReport m_CubeReport;
		private Guid m_Selected = Guid.Empty;

		public event EventHandler ModifyClick;
		public event EventHandler GridDoubleClick;

		public CCStatisticsSettings()
		{
			buttonBar = new lanvariaButtonBar();
			lblCaption = new lanvariaLabel();
			grdList = new lanvariaGridUI();
			SuspendLayout();
			buttonBar.BackColor = System.Drawing.Color.White;
			buttonBar.ButtonHeight = 24;
			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.MaxWidth = 110;
			buttonBar.Size = new System.Drawing.Size(640, 59);
			buttonBar.ColorGroup = CallCenterStatistics.ColorGroup;
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);
			lblCaption.AutoSize = true;
			lblCaption.Location = new System.Drawing.Point(16, 16);
			lblCaption.Text = Lang.Get(m_LangPref + "label.reports", "Отчеты:");
			grdList.AllowColumnResize = true;
			grdList.AllowSort = true;
			grdList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grdList.BackColor = System.Drawing.Color.White;
			grdList.BorderWidth = 1;
			grdList.HeaderHeight = 22;
			grdList.MultiSelect = false;
			grdList.Location = new System.Drawing.Point(16, 32);
			grdList.Size = new System.Drawing.Size(608, 321);
			grdList.ColorGroup = CallCenterStatistics.ColorGroup;
			BackColor = System.Drawing.Color.White;
			Controls.Add(buttonBar);
			Controls.Add(grdList);
			Controls.Add(lblCaption);
			Size = new System.Drawing.Size(640, 420);
			ResumeLayout(false);
			PerformLayout();

			colName = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.name", "Название"), "Name");
			colName.Width = 250;
			colName.HighLighted = true;
			colGroup = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.group", "Группа"), "GroupName");
			colGroup.Width = 150;
			colDescription = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.description", "Описание"), "Description");
			colDescription.Width = 200;
			grdList.Columns = new OGrid2.CDataColumn[] { colName, colGroup, colDescription };
			grdList.SortColumn(colGroup, true);
			grdList.DoubleClick += new EventHandler(grdList_DoubleClick);

			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.add", "Добавить"), "Ctrl + N", Keys.N | Keys.Control, 1));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Редактировать"), "Ctrl + E", Keys.E | Keys.Control, 2));
		}

		/// <summary>The report chosen for Add, Edit or a double click.</summary>
		public CCubeReport CubeReport { get { return m_CubeReport; } }

		/// <summary>The groups the reports are listed in.</summary>
		public ArrayList Folders
		{
			get
			{
				ArrayList res = new ArrayList();
				IList rows = grdList.DataSource as IList;
				if (rows != null)
					foreach (CCubeReport r in rows)
						foreach (string g in r.Groups)
							if (!res.Contains(g)) res.Add(g);
				res.Sort();
				return res;
			}
		}

		/// <summary>The id of the report focused in the list.</summary>
		public Guid SelectedDiagram
		{
			get
			{
				CCubeReport r = grdList.FocusedRowHandle >= 0 ? grdList.GetRow(grdList.FocusedRowHandle) as CCubeReport : null;
				return r == null ? m_Selected : r.Id;
			}
			set
			{
				m_Selected = value;
				Focus(value);
			}
		}

		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}

		private void RefreshData()
		{
			if (DesignMode || ClientStatic.CP == null) return;
			try
			{
				ArrayList reports = ClientStatic.CP.CallCenter_Report_GetAll();
				foreach (CCubeReport r in reports) r.Localize();
				grdList.BeginUpdate();
				try { grdList.DataSource = reports; }
				finally { grdList.EndUpdate(); }
				Focus(m_Selected);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void Focus(Guid id)
		{
			IList rows = grdList.DataSource as IList;
			if (rows == null) return;
			for (int i = 0; i < rows.Count; i++)
				if (((CCubeReport)rows[i]).Id == id) { grdList.FocusedRowHandle = grdList.GetRowHandle(i); break; }
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					CCubeReport r = new CCubeReport();
					r.Id = Guid.NewGuid();
					r.IsJustCreated = true;
					r.Type = ECubeReportType.SQL;
					r.ViewType = EReportViewType.Table;
					r.Parameters = new CCubeReportSQL();
					Modify(r);
					break;
				case 2:
					if (grdList.FocusedRowHandle >= 0)
						Modify(grdList.GetRow(grdList.FocusedRowHandle) as CCubeReport);
					break;
			}
		}

		private void Modify(CCubeReport r)
		{
			m_CubeReport = r;
			m_Selected = r.Id;
			if (ModifyClick != null) ModifyClick(this, EventArgs.Empty);
		}

		private void grdList_DoubleClick(object sender, EventArgs e)
		{
			OGrid2.GridHitInfo hi = grdList.CalcHitInfo(grdList.PointToClient(Control.MousePosition));
			if (!hi.InRow || hi.RowHandle < 0) return;
			m_CubeReport = grdList.GetRow(hi.RowHandle) as CCubeReport;
			m_Selected = m_CubeReport.Id;
			if (GridDoubleClick != null) GridDoubleClick(this, EventArgs.Empty);
		}
	}
}
