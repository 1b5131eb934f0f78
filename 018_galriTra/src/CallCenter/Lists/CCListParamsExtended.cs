using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Lists
{
	/// <summary>
	/// The Connection tab of an abonent list: its name and where its rows are, a table of its own
	/// (local), an existing table, or a query. Next (F2) goes on to the data, Cancel (Esc) back to
	/// the lists; FindDifferences tells the screen whether the data must be loaded again.
	/// </summary>
	public class CCListParamsExtended : UserControl, IClientControl, IClientKeyDown
	{
		private const int BtnNext = 1, BtnCancel = 2;
		private static readonly ETaskListType[] Types = { ETaskListType.TableLocal, ETaskListType.TableExternal, ETaskListType.Query };

		private string m_LangPref = "cli.modules.cc.lists.";
		private CTaskListInfo m_ListInfo;
		/// <summary>The source (type, table, query) whose data the screen holds now.</summary>
		private string m_LoadedSource = null;
		private lanvariaTextEdit2 txtName, txtTable;
		private lanvariaComboBox2 cbxType;
		private TextBox txtQuery;
		private lanvariaButtonBar buttonBar;

		public event EventHandler NextClick;
		public event EventHandler CancelClick;

		public CCListParamsExtended()
		{
			Panel fields = new Panel();
			fields.Dock = DockStyle.Fill;
			int top = 12;
			txtName = Add(fields, ref top, "params.name", "Наименование списка:", new lanvariaTextEdit2(), 20);
			cbxType = Add(fields, ref top, "params.type", "Источник данных:", new lanvariaComboBox2(), 20);
			cbxType.Properties.Items.Add(Lang.Get(m_LangPref + "params.typelocal", "Собственная таблица"));
			cbxType.Properties.Items.Add(Lang.Get(m_LangPref + "params.typetable", "Существующая таблица"));
			cbxType.Properties.Items.Add(Lang.Get(m_LangPref + "params.typequery", "SQL-запрос"));
			txtTable = Add(fields, ref top, "params.table", "Таблица:", new lanvariaTextEdit2(), 20);
			txtQuery = Add(fields, ref top, "params.query", "Запрос:", new TextBox(), 80);
			txtQuery.Multiline = true;

			buttonBar = new lanvariaButtonBar();
			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.next", "Далее"), "F2", Keys.F2, BtnNext));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, BtnCancel));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);
			BackColor = Color.White;
			Controls.Add(fields);
			Controls.Add(buttonBar);
		}

		private T Add<T>(Panel fields, ref int top, string langkey, string caption, T field, int height) where T : Control
		{
			lanvariaLabel lbl = new lanvariaLabel();
			lbl.Text = Lang.Get(m_LangPref + langkey, caption);
			lbl.ForeColor = Color.Gray;
			lbl.Location = new Point(20, top + 3);
			lbl.Size = new Size(200, 16);
			field.Location = new Point(230, top);
			field.Size = new Size(360, height);
			fields.Controls.Add(lbl);
			fields.Controls.Add(field);
			top += height + 8;
			return field;
		}

		public CTaskListInfo ListInfo
		{
			get { return m_ListInfo; }
			set
			{
				if (value != m_ListInfo) m_LoadedSource = null;
				m_ListInfo = value;
				if (value == null) return;
				txtName.Text = value.Name;
				int t = Array.IndexOf(Types, value.Type);
				cbxType.SelectedIndex = t < 0 ? 0 : t;
				txtTable.Text = value.JoinedTable;
				txtQuery.Text = value.Query;
			}
		}

		/// <summary>Writes the name and source into ListInfo; false (with a warning) while the list has no name.</summary>
		public bool ApplyChanges()
		{
			if (m_ListInfo == null) return false;
			m_ListInfo.Name = txtName.Text.Trim();
			m_ListInfo.Type = Types[Math.Max(0, cbxType.SelectedIndex)];
			m_ListInfo.JoinedTable = txtTable.Text.Trim();
			m_ListInfo.Query = m_ListInfo.Type == ETaskListType.Query ? txtQuery.Text.Trim() : "";
			if (m_ListInfo.Name.Length == 0)
			{
				ClientStatic.Notify.ShowWarning(Lang.Get(m_LangPref + "notify.listnamenotset", "Не задано имя списка"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes the fields into ListInfo and compares its source with the one whose data the
		/// screen holds: 0 the same, 1 changed (the data is loaded again), 2 no source given.
		/// </summary>
		public int FindDifferences()
		{
			ApplyChanges();
			if (m_ListInfo.JoinedTable.Length == 0 && m_ListInfo.Query.Length == 0) return 2;
			string source = m_ListInfo.Type + "|" + m_ListInfo.JoinedTable + "|" + m_ListInfo.Query;
			if (source == m_LoadedSource) return 0;
			m_LoadedSource = source;
			return 1;
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case BtnNext: if (NextClick != null) NextClick(this, EventArgs.Empty); break;
				case BtnCancel: if (CancelClick != null) CancelClick(this, EventArgs.Empty); break;
			}
		}

		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
	}
}
