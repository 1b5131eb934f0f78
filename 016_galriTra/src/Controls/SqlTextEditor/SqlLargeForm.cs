using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.UI;

namespace galriTra.Controls.SqlTextEditor
{
	/// <summary>
	/// The large window of lanvariaSqlTextEditor: a resizable form with a header and the SQL text
	/// in a big editor; the text is read back when the window closes.
	/// </summary>
	public class SqlLargeForm : lanvariaResizableFormByFrame
	{
		private readonly lanvariaSmallTabPanel m_Header = new lanvariaSmallTabPanel();
		private readonly OMultilineEditor m_Editor = new OMultilineEditor();

		public SqlLargeForm()
		{
			ShowInTaskbar = false;
			KeyPreview = true;
			m_Header.AutoMakeTopDock = false;
			m_Header.OnCrossClicked += delegate { Close(); };
			m_Editor.Keywords = new SQLKeywords();
			m_Editor.Font = ClientSettings.font_SqlEditor;
			FormPanelMain.Controls.Add(m_Editor);
			FormPanelMain.Controls.Add(m_Header);
			FormPanelMain.Resize += delegate { UpdateSize(); };
		}

		public string Caption { get { return m_Header.Caption; } set { m_Header.Caption = value; Text = value; } }
		public string SqlText { get { return m_Editor.MultilineText; } set { m_Editor.MultilineText = value; } }
		public bool ReadOnly { get { return m_Editor.ReadOnly; } set { m_Editor.ReadOnly = value; } }

		/// <summary>Lays the header and the editor out over the form's panel.</summary>
		public void UpdateSize()
		{
			m_Header.Bounds = new Rectangle(0, 0, FormPanelMain.Width, 40);
			m_Editor.Bounds = new Rectangle(4, 44, Math.Max(1, FormPanelMain.Width - 8), Math.Max(1, FormPanelMain.Height - 48));
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape) Close();
		}
	}
}
