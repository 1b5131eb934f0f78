using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Indicators
{
	/// <summary>
	/// The indicators' settings tab: every indicator of the server, the ones watched (shown on the
	/// values and graphics tabs) checked; Add and Edit open an indicator's properties
	/// (ModifyIndicator, with CubeIndicator the one chosen, a new one for Add).
	/// </summary>
	public class SIndicatorsSettings : UserControl, IClientControl, IClientKeyDown
	{
		private lanvariaButtonBar ButtonBar;
		private lanvariaLabel lblCaption;
		private lanvariaGridUI grdList;
		private ORepositoryItemCheckEdit chkSelected;
		private OGrid2.CDataColumn colChecked;
		private OGrid2.CDataColumn colName;
		private OGrid2.CDataColumn colFilter;
		private OGrid2.CDataColumn colLow;
		private OGrid2.CDataColumn colHigh;

		private string m_LangPref = "cli.modules.cc.indicators.";
		private ArrayList m_Selected = new ArrayList();
		private CCubeIndicator m_CubeIndicator;

		/// <summary>Raised to open the properties of CubeIndicator.</summary>
		public event EventHandler ModifyIndicator;

		public SIndicatorsSettings()
		{
			InitializeComponent();

			EColorGroup cg = ParentCallcenterIndicators.ColorGroup;
			ButtonBar.ColorGroup = cg;
			grdList.ColorGroup = cg;

			chkSelected = new ORepositoryItemCheckEdit();
			colChecked = new OGrid2.CDataColumn("", "Selected");
			colChecked.ColumnEdit = chkSelected;
			colChecked.Width = 24;
			colChecked.HighLighted = true;
			colName = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.name", "Название"), "Name");
			colName.Width = 250;
			colName.HighLighted = true;
			colFilter = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.group", "Группировка"), "FilterName");
			colFilter.Width = 140;
			colLow = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.yellowlevel", "Желтая граница"), "LowValue");
			colLow.Width = 110;
			colHigh = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.redlevel", "Красная граница"), "HighValue");
			colHigh.Width = 110;
			grdList.Columns = new OGrid2.CDataColumn[] { colChecked, colName, colFilter, colLow, colHigh };
			grdList.SortColumn(colName, true);
			grdList.DoubleClick += new EventHandler(grdList_DoubleClick);

			lblCaption.Text = Lang.Get(m_LangPref + "label.indicatorslist", "Индикаторы:");
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.add", "Добавить"), "Ctrl + N", Keys.N | Keys.Control, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Редактировать"), "Ctrl + E", Keys.E | Keys.Control, 2));
		}

		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblCaption = new galriTra.Controls.lanvariaLabel();
			this.grdList = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.Size = new System.Drawing.Size(696, 59);
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			this.lblCaption.AutoSize = true;
			this.lblCaption.Location = new System.Drawing.Point(16, 16);
			this.lblCaption.Name = "lblCaption";
			this.grdList.AllowColumnResize = true;
			this.grdList.AllowSort = true;
			this.grdList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.grdList.BackColor = System.Drawing.Color.White;
			this.grdList.BorderWidth = 1;
			this.grdList.HeaderHeight = 22;
			this.grdList.Location = new System.Drawing.Point(16, 32);
			this.grdList.MultiSelect = false;
			this.grdList.Name = "grdList";
			this.grdList.Size = new System.Drawing.Size(664, 381);
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grdList);
			this.Controls.Add(this.lblCaption);
			this.Name = "SIndicatorsSettings";
			this.Size = new System.Drawing.Size(696, 480);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>The indicator chosen for Add or Edit.</summary>
		public CCubeIndicator CubeIndicator { get { return m_CubeIndicator; } }

		/// <summary>The indicators watched now (checked when the list loads).</summary>
		public void SetSelectedIndicators(ArrayList selected)
		{
			m_Selected = new ArrayList(selected);
		}

		/// <summary>The indicators checked in the list, in the list's order.</summary>
		public ArrayList GetSelectedIndicators()
		{
			ArrayList res = new ArrayList();
			IList rows = grdList.DataSource as IList;
			if (rows != null)
				foreach (CIndicatorRow row in rows)
					if (row.Selected) res.Add(row.Indicator);
			return res;
		}

		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
			// The checks are kept for the next load of the list.
			m_Selected = GetSelectedIndicators();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		private void RefreshData()
		{
			if (DesignMode || ClientStatic.CP == null) return;
			try
			{
				ArrayList rows = new ArrayList();
				foreach (CCubeIndicator ind in ClientStatic.CP.CallCenter_Indicator_GetAll())
				{
					ind.Localize();
					bool selected = false;
					foreach (CCubeIndicator s in m_Selected)
						if (s.Id == ind.Id) { selected = true; break; }
					rows.Add(new CIndicatorRow(ind, selected));
				}
				grdList.BeginUpdate();
				try { grdList.DataSource = rows; }
				finally { grdList.EndUpdate(); }
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					CCubeIndicator ind = new CCubeIndicator();
					ind.Id = Guid.NewGuid();
					ind.IsJustCreated = true;
					ind.Type = ECubeIndicatorType.SQL;
					ind.Filter = EIndicatorFilter.CallCenter;
					ind.Parameters = new CCubeIndicatorSQL();
					Modify(ind);
					break;
				case 2:
					if (grdList.FocusedRowHandle >= 0)
						Modify((grdList.GetRow(grdList.FocusedRowHandle) as CIndicatorRow).Indicator);
					break;
			}
		}

		private void grdList_DoubleClick(object sender, EventArgs e)
		{
			OGrid2.GridHitInfo hi = grdList.CalcHitInfo(grdList.PointToClient(Control.MousePosition));
			if (hi.InRow && hi.RowHandle >= 0 && hi.Column != colChecked)
				Modify((grdList.GetRow(hi.RowHandle) as CIndicatorRow).Indicator);
		}

		private void Modify(CCubeIndicator ind)
		{
			m_Selected = GetSelectedIndicators();
			m_CubeIndicator = ind;
			if (ModifyIndicator != null) ModifyIndicator(this, EventArgs.Empty);
		}

		/// <summary>A row of the list: an indicator and whether it is watched.</summary>
		public class CIndicatorRow
		{
			public CIndicatorRow(CCubeIndicator ind, bool selected)
			{
				Indicator = ind;
				Selected = selected;
			}

			public CCubeIndicator Indicator { get; private set; }
			public bool Selected { get; set; }
			public string Name { get { return Indicator.Name; } }
			public string FilterName { get { return IndicatorSettingsMain.CIndicatorFilter.ToString(Indicator.Filter); } }
			public double LowValue { get { return Indicator.LowValue; } }
			public double HighValue { get { return Indicator.HighValue; } }
		}
	}
}
