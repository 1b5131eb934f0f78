using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A framed rich text box (Editor). AddText appends an RTF fragment ("\par" ends a line) in a
	/// colour, optionally bold; ClearInit starts an empty document.
	/// </summary>
	public class lanvariaRichEdit : UserControl
	{
		public RichTextBox Editor = new RichTextBox();
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private bool m_UseColorGroup = false;
		private Color m_MainColor = Color.Gray;
		private readonly ArrayList m_Colors = new ArrayList();
		private readonly StringBuilder m_Body = new StringBuilder();

		public lanvariaRichEdit()
		{
			Editor.BorderStyle = BorderStyle.None;
			Editor.Dock = DockStyle.Fill;
			Editor.Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
			Controls.Add(Editor);
			Padding = new Padding(1);
			BackColor = m_MainColor;
		}

		public EColorGroup ColorGroup { get { return m_ColorGroup; } set { m_ColorGroup = value; ApplyColor(); } }
		public bool UseColorGroup { get { return m_UseColorGroup; } set { m_UseColorGroup = value; ApplyColor(); } }
		/// <summary>The frame colour.</summary>
		public Color MainColor { get { return m_MainColor; } set { m_MainColor = value; ApplyColor(); } }

		private void ApplyColor()
		{
			BackColor = m_UseColorGroup ? ClientColors.c_MainColor[(int)m_ColorGroup] : m_MainColor;
		}

		public void ClearInit()
		{
			m_Colors.Clear();
			m_Body.Length = 0;
			Editor.Clear();
		}

		public void AddText(string rtf, Color color)
		{
			AddText(rtf, color, false);
		}

		public void AddText(string rtf, Color color, bool bold)
		{
			if (!string.IsNullOrEmpty(rtf))
			{
				int index = m_Colors.IndexOf(color);
				if (index < 0) index = m_Colors.Add(color);
				m_Body.Append("{\\cf").Append(index + 1).Append(bold ? "\\b " : " ").Append(Escape(rtf)).Append(bold ? "\\b0}" : "}");
			}
			StringBuilder doc = new StringBuilder("{\\rtf1\\ansi\\deff0{\\colortbl;");
			foreach (Color c in m_Colors) doc.Append("\\red").Append(c.R).Append("\\green").Append(c.G).Append("\\blue").Append(c.B).Append(";");
			doc.Append("}").Append(m_Body).Append("}");
			Editor.Rtf = doc.ToString();
		}

		/// <summary>Writes characters beyond ASCII as RTF unicode escapes.</summary>
		private static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char ch in s)
			{
				if (ch > 127) sb.Append("\\u").Append((int)(short)ch).Append('?');
				else if (ch == '\n') sb.Append("\\par ");
				else if (ch != '\r') sb.Append(ch);
			}
			return sb.ToString();
		}

		public void ScrollToEnd()
		{
			Editor.SelectionStart = Editor.TextLength;
			Editor.ScrollToCaret();
		}
	}
}
