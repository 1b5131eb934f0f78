using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Controls
{
	/// <summary>
	/// The query page of the argument dialog: the text of an SQL query (its [variables] taken from
	/// the script) and, where the argument is one value, the field of the result it takes.
	/// </summary>
	public class CtrlSqlQuery : UserControl
	{
		private readonly lanvariaLabel lblQuery = new lanvariaLabel();
		private readonly lanvariaSqlTextEditor txtQuery = new lanvariaSqlTextEditor();
		private readonly lanvariaLabel lblField = new lanvariaLabel();
		private readonly lanvariaTextEdit2 txtField = new lanvariaTextEdit2();
		private readonly Panel pnlField = new Panel();
		private readonly EColorGroup m_ColorGroup;
		private CScriptHandle m_ScriptH;

		public CtrlSqlQuery(EColorGroup cg)
		{
			m_ColorGroup = cg;
			BackColor = Color.White;
			lblQuery.Text = Lang.Get("cli.controls.argumentform.query", "Запрос:");
			lblQuery.Dock = DockStyle.Top;
			lblQuery.Height = 20;
			lblField.Text = Lang.Get("cli.controls.argumentform.queryfield", "Поле результата:");
			lblField.Dock = DockStyle.Top;
			lblField.Height = 20;
			txtField.Dock = DockStyle.Top;
			pnlField.Dock = DockStyle.Bottom;
			pnlField.Height = 48;
			pnlField.Controls.Add(txtField);
			pnlField.Controls.Add(lblField);
			txtQuery.Dock = DockStyle.Fill;
			Controls.Add(txtQuery);
			Controls.Add(pnlField);
			Controls.Add(lblQuery);
		}

		/// <summary>Whether the page asks for the field of the result.</summary>
		public bool ShowQueryField
		{
			get { return pnlField.Visible; }
			set { pnlField.Visible = value; }
		}

		/// <summary>The script whose variables the query may name.</summary>
		public CScriptHandle ScriptH
		{
			get { return m_ScriptH; }
			set { m_ScriptH = value; }
		}

		public string QueryString
		{
			get { return txtQuery.MultilineText; }
			set { txtQuery.MultilineText = value ?? ""; }
		}

		public string QueryField
		{
			get { return txtField.Text; }
			set { txtField.Text = value ?? ""; }
		}
	}
}
