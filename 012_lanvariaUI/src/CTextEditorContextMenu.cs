/*
 * Builds one context menu for text editors and shares it among all of them. Show records the
 * target editor in a static field, enables each item from that editor's ReadOnly and AllowCopy
 * flags and the passed selection and text, then pops the menu up over the editor. Each click
 * handler forwards to the matching action on whichever editor was recorded last, so the menu acts
 * on the editor it was most recently shown for.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace lanvaria.UI
{
	public class CTextEditorContextMenu
	{
		public class CContextMenuParams
		{
			public ITextEditor Owner;
			public Point Position = Point.Empty;
			public string Text = "";
			public int SelStart;
			public int SelLength;
			public bool AllowUndo;

			public CContextMenuParams()
			{
			}
			public CContextMenuParams(ITextEditor owner, Point pos, string text, int selStart, int selLength, bool allowUndo)
			{
				Owner = owner;
				Position = pos;
				Text = text;
				SelStart = selStart;
				SelLength = selLength;
				AllowUndo = allowUndo;
			}
		}
		/// <summary>
		/// Created on first use by the menu getter and reused for every later Show.
		/// </summary>
		private static ContextMenu m_menu;
		/// <summary>
		/// Set on every Show and never cleared, so handlers act on the editor the menu was last
		/// shown for.
		/// </summary>
		private static ITextEditor editor;
		private static ContextMenu menu
		{
			get
			{
				if (m_menu == null)
				{
					MenuItem[] list = new MenuItem[]{
						new MenuItem("Отменить", new EventHandler(ActionCancel)),
						new MenuItem("-"),
						new MenuItem("Вырезать", new EventHandler(ActionCut)),
						new MenuItem("Копировать", new EventHandler(ActionCopy)),
						new MenuItem("Копировать все", new EventHandler(ActionCopyAll)),
						new MenuItem("Вставить", new EventHandler(ActionPaste)),
						new MenuItem("Удалить", new EventHandler(ActionDelete)),
						new MenuItem("-"),
						new MenuItem("Выделить все", new EventHandler(ActionSelectAll))
					};
					m_menu = new ContextMenu(list);
				}
				return m_menu;
			}
		}
		public static void Show(CContextMenuParams parameters)
		{
			editor = parameters.Owner;
			// Indices follow the item list in the getter; 1 and 7 are separators, so they are
			// never enabled or disabled here.
			menu.MenuItems[0].Enabled = !editor.ReadOnly && parameters.AllowUndo;
			menu.MenuItems[2].Enabled = !editor.ReadOnly && parameters.SelLength != 0;
			menu.MenuItems[3].Enabled = editor.AllowCopy && parameters.SelLength != 0;
			menu.MenuItems[4].Enabled = editor.AllowCopy && parameters.Text != "";
			// Paste is enabled only when the clipboard currently holds data readable as a string.
			menu.MenuItems[5].Enabled = !editor.ReadOnly && (Clipboard.GetDataObject().GetData(typeof(string)) is string);
			menu.MenuItems[6].Enabled = !editor.ReadOnly && parameters.SelLength != 0;
			menu.MenuItems[8].Enabled = parameters.Text != "";
			// If the editor is not a Control, nothing is shown, but it stays recorded as the
			// current editor.
			if (editor is Control)
			{
				menu.Show((editor as Control), parameters.Position);
			}
		}
		/// <summary>
		/// The null check covers a menu click before any Show has recorded an editor.
		/// </summary>
		private static void ActionCancel(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionCancel();
			}
		}
		private static void ActionCut(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionCut();
			}
		}
		private static void ActionCopy(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionCopy();
			}
		}
		private static void ActionCopyAll(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionCopyAll();
			}
		}
		private static void ActionPaste(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionPaste();
			}
		}
		private static void ActionDelete(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionDelete();
			}
		}
		private static void ActionSelectAll(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionSelectAll();
			}
		}
		private static void ActionLayout(object sender, EventArgs e)
		{
			if (editor != null)
			{
				editor.ActionLayout();
			}
		}
	}
}
