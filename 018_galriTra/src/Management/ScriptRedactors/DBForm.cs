using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// The dialog of a database query a script object hands to a plugin (the plugin parameter
	/// page's table-query parameter): where it connects and the query's text. The button beside the
	/// connection string opens the connection dialog (DBConnectionForm) of the connection's kind.
	/// </summary>
	public class DBForm : Form
	{
		private readonly ComboBox cbType = new ComboBox();
		private readonly TextBox txtConnection = new TextBox();
		private readonly lanvariaSqlTextEditor txtSql = new lanvariaSqlTextEditor();
		private readonly EColorGroup m_ColorGroup;
		private CSQL m_SelectedSql = new CSQL();
		private string m_LangPref = "cli.modules.admin.scripts.dbform.";

		public DBForm(EColorGroup cg)
		{
			m_ColorGroup = cg;
			Text = Lang.Get(m_LangPref + "caption", "Запрос к базе данных");
			Size = new Size(520, 380);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Label lblType = new Label();
			lblType.Text = Lang.Get(m_LangPref + "connectiontype", "Подключение:");
			lblType.SetBounds(8, 10, 120, 20);
			cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			cbType.SetBounds(130, 8, 370, 20);
			cbType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			foreach (ESQLDirection d in Enum.GetValues(typeof(ESQLDirection))) cbType.Items.Add(d);
			Label lblConn = new Label();
			lblConn.Text = Lang.Get(m_LangPref + "connectionstring", "Строка подключения:");
			lblConn.SetBounds(8, 38, 120, 20);
			txtConnection.SetBounds(130, 36, 340, 20);
			txtConnection.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Button btnConnection = new Button();
			btnConnection.Text = "…";
			btnConnection.SetBounds(474, 35, 26, 22);
			btnConnection.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnConnection.Click += delegate { EditConnection(); };
			txtSql.SetBounds(8, 66, 492, 230);
			txtSql.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			Button ok = new Button();
			ok.Text = Lang.Get("cli.buttons.ok", "OK");
			ok.SetBounds(340, 306, 76, 26);
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			ok.Click += delegate { GetValues(); IsSelected = true; Hide(); };
			Button cancel = new Button();
			cancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
			cancel.SetBounds(424, 306, 76, 26);
			cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cancel.Click += delegate { IsSelected = false; Hide(); };
			Controls.AddRange(new Control[] { lblType, cbType, lblConn, txtConnection, btnConnection, txtSql, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>The script whose variables the query may name.</summary>
		public CScriptHandle ScriptH { get; set; }
		/// <summary>The argument dialog the query's parameters are picked with.</summary>
		public ArgumentForm ArgForm { get; set; }
		/// <summary>Whether the dialog was closed by OK.</summary>
		public bool IsSelected { get; private set; }

		/// <summary>The query edited (a copy of it; the dialog's result after OK).</summary>
		public CSQL SelectedSql
		{
			get { return m_SelectedSql; }
			set { m_SelectedSql = value == null ? new CSQL() : (CSQL)value.GetAnotherExample(); }
		}

		/// <summary>Shows the query's values before the dialog is shown.</summary>
		public void PrepareShow()
		{
			IsSelected = false;
			cbType.SelectedItem = m_SelectedSql.ConnectionType;
			txtConnection.Text = m_SelectedSql.ConnectionString;
			txtSql.MultilineText = m_SelectedSql.SQLText;
		}

		/// <summary>Edits the connection string in the connection dialog of the kind chosen.</summary>
		private void EditConnection()
		{
			DBConnectionForm cf = new DBConnectionForm(m_ColorGroup);
			try
			{
				cf.SqlDir = cbType.SelectedItem is ESQLDirection ? (ESQLDirection)cbType.SelectedItem : ESQLDirection.ADO;
				cf.ConnStr = txtConnection.Text;
				cf.ShowDialog(this);
				if (cf.IsSelected) txtConnection.Text = cf.ConnStr;
			}
			finally { cf.Dispose(); }
		}

		private void GetValues()
		{
			CSQL sql = new CSQL();
			if (cbType.SelectedItem is ESQLDirection) sql.ConnectionType = (ESQLDirection)cbType.SelectedItem;
			sql.ConnectionString = txtConnection.Text;
			sql.SQLText = txtSql.MultilineText;
			m_SelectedSql = sql;
		}
	}
}
