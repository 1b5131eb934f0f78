using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Statistics
{
	/// <summary>
	/// The data page of an SQL report: its query, the items of its filter (each a code the query
	/// gets its value under, @Code, a caption and a kind), and, once the query is checked on the
	/// server, the roles of its result columns (first or second grouping, value) with their
	/// descriptions and value texts. ApplyChanges writes all of it into the report's CCubeReportSQL.
	/// </summary>
	public class CCStatisticsDiagramData : UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>The role of a result column.</summary>
		public enum EFieldRole
		{
			None,
			Group1,
			Group2,
			Value
		}

		/// <summary>A role as the role combo shows it.</summary>
		public class CRole
		{
			public CRole(EFieldRole role) { Role = role; }
			public EFieldRole Role { get; private set; }

			public override string ToString()
			{
				string p = "cli.modules.cc.stat.fieldroles.";
				switch (Role)
				{
					case EFieldRole.Group1: return Lang.Get(p + "group1", "Группировка");
					case EFieldRole.Group2: return Lang.Get(p + "group2", "Вторая группировка");
					case EFieldRole.Value: return Lang.Get(p + "value", "Значение");
					default: return Lang.Get(p + "none", "Не назначено");
				}
			}

			public override bool Equals(object obj) { return obj is CRole && ((CRole)obj).Role == Role; }
			public override int GetHashCode() { return (int)Role; }
		}

		/// <summary>A result column and its role.</summary>
		public class CFieldRow
		{
			public string Field { get; set; } = "";
			public CRole RoleItem { get; set; } = new CRole(EFieldRole.None);
			public string Description { get; set; } = "";
			/// <summary>The value's text: a column, or a format such as "{0} s".</summary>
			public string ValueString { get; set; } = "";
		}

		/// <summary>An item of the filter as its grid shows it.</summary>
		public class CFilterRow
		{
			public CFilterRow(CCubeReportFilterItem item) { Item = item; }
			public CCubeReportFilterItem Item { get; private set; }
			public string Code { get { return Item.Code; } set { Item.Code = value ?? ""; } }
			public string Caption { get { return Item.Caption; } set { Item.Caption = value ?? ""; } }
			public object FilterType { get { return Item.FilterType; } set { if (value is EFilterType) Item.FilterType = (EFilterType)value; } }
		}

		protected lanvariaLabel lblSQL;
		protected lanvariaSqlTextEditor mmeSQL;
		protected lanvariaButton btnCheck;
		private lanvariaLabel lblFields;
		private lanvariaGridUI grdFields;
		private lanvariaLabel lblFilter;
		private lanvariaGridUI grdFilter;
		private lanvariaButtonBar buttonBar;
		private OGrid2.CDataColumn colField, colRole, colDescription, colValueString;
		private OGrid2.CDataColumn colCode, colCaption, colType;
		protected string m_LangPref = "cli.modules.cc.stat.";
		private CCubeReport m_CubeReport;

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		public CCStatisticsDiagramData()
		{
			EColorGroup cg = CallCenterStatistics.ColorGroup;
			lblSQL = new lanvariaLabel() { AutoSize = true, Location = new System.Drawing.Point(16, 12), Text = Lang.Get(m_LangPref + "label.sql", "SQL-запрос:") };
			mmeSQL = new lanvariaSqlTextEditor() { Location = new System.Drawing.Point(16, 30), Size = new System.Drawing.Size(500, 110), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			btnCheck = new lanvariaButton() { Location = new System.Drawing.Point(528, 30), Size = new System.Drawing.Size(96, 22), Anchor = AnchorStyles.Top | AnchorStyles.Right, Text = Lang.Get(m_LangPref + "commands.check", "Проверить"), ColorGroup = cg };
			btnCheck.Click += new EventHandler(btnCheck_Click);
			lblFields = new lanvariaLabel() { AutoSize = true, Location = new System.Drawing.Point(16, 148), Text = Lang.Get(m_LangPref + "label.fields", "Поля результата:") };
			grdFields = new lanvariaGridUI() { Location = new System.Drawing.Point(16, 166), Size = new System.Drawing.Size(608, 110), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, ColorGroup = cg, HeaderHeight = 22, BorderWidth = 1, AllowSort = false };
			lblFilter = new lanvariaLabel() { AutoSize = true, Location = new System.Drawing.Point(16, 284), Text = Lang.Get(m_LangPref + "label.filteritems", "Условия фильтра:") };
			grdFilter = new lanvariaGridUI() { Location = new System.Drawing.Point(16, 302), Size = new System.Drawing.Size(608, 100), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, ColorGroup = cg, HeaderHeight = 22, BorderWidth = 1, AllowSort = false };
			buttonBar = new lanvariaButtonBar() { Dock = DockStyle.Bottom, ButtonHeight = 24, MaxWidth = 130, Size = new System.Drawing.Size(640, 59), BackColor = System.Drawing.Color.White, ColorGroup = cg };
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);
			BackColor = System.Drawing.Color.White;
			Size = new System.Drawing.Size(640, 480);
			Controls.AddRange(new Control[] { buttonBar, lblSQL, mmeSQL, btnCheck, lblFields, grdFields, lblFilter, grdFilter });

			ORepositoryItemComboBox roles = new ORepositoryItemComboBox();
			foreach (EFieldRole r in Enum.GetValues(typeof(EFieldRole))) roles.Properties.Items.Add(new CRole(r));
			colField = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.field", "Поле"), "Field") { Width = 150 };
			colRole = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.role", "Назначение"), "RoleItem") { Width = 150, ColumnEdit = roles };
			colDescription = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.description", "Описание"), "Description") { Width = 150, ColumnEdit = new ORepositoryItemTextBox() };
			colValueString = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.valuestring", "Текст значения"), "ValueString") { Width = 150, ColumnEdit = new ORepositoryItemTextBox() };
			grdFields.Columns = new OGrid2.CDataColumn[] { colField, colRole, colDescription, colValueString };

			ORepositoryItemComboBox types = new ORepositoryItemComboBox();
			foreach (EFilterType t in Enum.GetValues(typeof(EFilterType))) types.Properties.Items.Add(t);
			colCode = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.code", "Код"), "Code") { Width = 120, ColumnEdit = new ORepositoryItemTextBox() };
			colCaption = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.caption", "Заголовок"), "Caption") { Width = 200, ColumnEdit = new ORepositoryItemTextBox() };
			colType = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.filtertype", "Тип"), "FilterType") { Width = 160, ColumnEdit = types };
			grdFilter.Columns = new OGrid2.CDataColumn[] { colCode, colCaption, colType };

			buttonBar.LeftButtons.Add(new ButtonProperty(Lang.Get(m_LangPref + "commands.addfilteritem", "Добавить условие"), "Ctrl + N", Keys.N | Keys.Control, 3));
			buttonBar.LeftButtons.Add(new ButtonProperty(Lang.Get(m_LangPref + "commands.deletefilteritem", "Удалить условие"), "Ctrl + Del", Keys.Delete | Keys.Control, 4));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, 2));
		}

		/// <summary>The report edited; setting it loads its query, filter and column roles.</summary>
		public CCubeReport CubeReport
		{
			get { return m_CubeReport; }
			set { m_CubeReport = value; RefreshData(); }
		}

		protected CCubeReportSQL Sql
		{
			get
			{
				if (m_CubeReport == null) return null;
				if (!(m_CubeReport.Parameters is CCubeReportSQL)) m_CubeReport.Parameters = new CCubeReportSQL();
				return (CCubeReportSQL)m_CubeReport.Parameters;
			}
		}

		private void RefreshData()
		{
			CCubeReportSQL sql = Sql;
			if (sql == null) return;
			mmeSQL.MultilineText = sql.SQLText;
			mmeSQL.ReadOnly = !ClientStatic.User.RightIsSet("CanEditSQL");
			ArrayList filter = new ArrayList();
			foreach (CCubeReportFilterItem i in sql.Filter.Items) filter.Add(new CFilterRow(i));
			grdFilter.DataSource = filter;
			ArrayList fields = new ArrayList();
			AddFields(fields, sql.GroupFields1, sql.GroupDescriptions1, null, EFieldRole.Group1);
			AddFields(fields, sql.GroupFields2, sql.GroupDescriptions2, null, EFieldRole.Group2);
			AddFields(fields, sql.ValueFields, sql.ValueDescriptions, sql.ValueStrings, EFieldRole.Value);
			grdFields.DataSource = fields;
		}

		private static void AddFields(ArrayList rows, IList names, IList descriptions, IList strings, EFieldRole role)
		{
			for (int i = 0; i < names.Count; i++)
				rows.Add(new CFieldRow()
				{
					Field = (string)names[i], RoleItem = new CRole(role),
					Description = i < descriptions.Count ? (string)descriptions[i] : "",
					ValueString = strings != null && i < strings.Count ? (string)strings[i] : "",
				});
		}

		/// <summary>Writes the query, the filter items and the columns' roles into the report.</summary>
		public void ApplyChanges()
		{
			CCubeReportSQL sql = Sql;
			if (sql == null) return;
			grdFields.CloseEditor();
			grdFilter.CloseEditor();
			sql.SQLText = mmeSQL.MultilineText;
			sql.Filter.Items.Clear();
			if (grdFilter.DataSource != null)
				foreach (CFilterRow r in (IList)grdFilter.DataSource) sql.Filter.Items.Add(r.Item);
			sql.GroupFields1.Clear(); sql.GroupDescriptions1.Clear();
			sql.GroupFields2.Clear(); sql.GroupDescriptions2.Clear();
			sql.ValueFields.Clear(); sql.ValueDescriptions.Clear(); sql.ValueStrings.Clear();
			if (grdFields.DataSource != null)
				foreach (CFieldRow r in (IList)grdFields.DataSource)
					switch (r.RoleItem.Role)
					{
						case EFieldRole.Group1: sql.GroupFields1.Add(r.Field); sql.GroupDescriptions1.Add(r.Description); break;
						case EFieldRole.Group2: sql.GroupFields2.Add(r.Field); sql.GroupDescriptions2.Add(r.Description); break;
						case EFieldRole.Value: sql.ValueFields.Add(r.Field); sql.ValueDescriptions.Add(r.Description); sql.ValueStrings.Add(r.ValueString); break;
					}
		}

		/// <summary>Runs the query (with the filter's values as they are) and gives its result, or null with the error shown.</summary>
		protected virtual DataTable Run(CCubeReportSQL sql, ref Exception ex)
		{
			DataTable dt = null;
			ClientStatic.CP.CallCenter_ReportSQL_Exec(sql, ref dt, ref ex);
			return dt;
		}

		private void btnCheck_Click(object sender, EventArgs e)
		{
			ApplyChanges();
			Exception ex = null;
			DataTable dt = Run(Sql, ref ex);
			if (ex != null)
			{
				string notify = Lang.Get(m_LangPref + "notify.checkerror", "Проверка завершилась неудачей\n\nОписание ошибки\n{0}");
				ClientStatic.Notify.ShowWarning(string.Format(notify, ex.Message));
				return;
			}
			// The columns of the result, each keeping the role it had under its name.
			ArrayList old = grdFields.DataSource as ArrayList ?? new ArrayList();
			ArrayList rows = new ArrayList();
			foreach (DataColumn c in dt.Columns)
			{
				CFieldRow row = null;
				foreach (CFieldRow o in old)
					if (String.Equals(o.Field, c.ColumnName, StringComparison.OrdinalIgnoreCase)) { row = o; break; }
				rows.Add(row ?? new CFieldRow() { Field = c.ColumnName });
			}
			grdFields.DataSource = rows;
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					ApplyChanges();
					if (SaveClick != null) SaveClick(this, EventArgs.Empty);
					break;
				case 2:
					if (CancelClick != null) CancelClick(this, EventArgs.Empty);
					break;
				case 3:
					ArrayList filter = grdFilter.DataSource as ArrayList ?? new ArrayList();
					filter.Add(new CFilterRow(new CCubeReportFilterItem() { Code = "Param" + (filter.Count + 1), FilterType = EFilterType.DateTimeStart }));
					grdFilter.DataSource = null;
					grdFilter.DataSource = filter;
					break;
				case 4:
					if (grdFilter.FocusedRowHandle >= 0)
					{
						ArrayList items = (ArrayList)grdFilter.DataSource;
						items.Remove(grdFilter.GetRow(grdFilter.FocusedRowHandle));
						grdFilter.DataSource = null;
						grdFilter.DataSource = items;
					}
					break;
			}
		}

		public void ClientShow() { }
		public void ClientHide() { }

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
	}
}
