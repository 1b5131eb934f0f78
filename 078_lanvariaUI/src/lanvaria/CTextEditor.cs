using System;
using System.Windows.Forms;
using System.Drawing;

namespace lanvaria
{
  /// <summary>
  /// Write accepts any text and does nothing with it.
  /// </summary>
  public static class Log
  {
    public static void Write(string text)
    {
    }
  }
}
namespace lanvaria.UI.Components
{
  /// <summary>
  /// Results returned by IKeywords.
  /// </summary>
  public class CMultilineSettings
  {
    public int[] CRLFs;
    public lanvaria.UI.Classes.CStatic.StrMeasure.CLight[] Lights;
  }


  /// <summary>
  /// Контекстное меню текстового редактора.
  /// 
  /// 0 отменить: 
  /// 1 --
  /// 2 Вырезать
  /// 3 Копировать
  /// 4 Копировать всё
  /// 5 Вставить
  /// 6 Удалить
  /// 7 --
  /// 8 Выделить всё
  /// </summary>
  public class CTextEditorContextMenu
  {
    /// <summary>
    /// Snapshot of the editor state used to enable menu items before showing.
    /// </summary>
    public class CContextMenuParams
    {
      public ITextEditor Owner;
      public Point Position = Point.Empty;
      public string Text = "";
      public int SelStart;
      public int SelLength;
      public bool AllowUndo;

      public CContextMenuParams() { }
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
    /// One menu shared by all editors; item indices 0..8 are used by Show, so the order here must
    /// not change.
    /// </summary>
    static ContextMenu m_menu = null;
    static ContextMenu menu
    {
      get
      {
        if (null == m_menu)
        {
          MenuItem[] items = new MenuItem[9];

          items[0] = new MenuItem("Отменить", new EventHandler(ActionCancel));
          items[1] = new MenuItem("-");
          items[2] = new MenuItem("Вырезать", new EventHandler(ActionCut));
          items[3] = new MenuItem("Копировать", new EventHandler(ActionCopy));
          items[4] = new MenuItem("Копировать все", new EventHandler(ActionCopyAll));
          items[5] = new MenuItem("Вставить", new EventHandler(ActionPaste));
          items[6] = new MenuItem("Удалить", new EventHandler(ActionDelete));
          items[7] = new MenuItem("-");
          items[8] = new MenuItem("Выделить все", new EventHandler(ActionSelectAll));
          m_menu = new ContextMenu(items);
        }

        return m_menu;
      }
    }


    /// <summary>
    /// The chosen editor is kept in a static field that the item handlers use; each Show replaces
    /// it. The menu is only displayed when Owner is a Control.
    /// </summary>
    public static void Show(CContextMenuParams parameters)
    {
      editor = parameters.Owner;
      //настройка состояния элементов меню перед показом меню

      //0: Для отмены операции: должен быть разрешен Undo и не быть режима чтения
      menu.MenuItems[0].Enabled = !parameters.Owner.ReadOnly && parameters.AllowUndo;
      //2: Вырезать можно только при выделении и разрешении редактирования объекта
      menu.MenuItems[2].Enabled = !parameters.Owner.ReadOnly && parameters.SelLength != 0;
      //3: Копировать можно только при выделении
      menu.MenuItems[3].Enabled = parameters.Owner.AllowCopy && parameters.SelLength != 0;
      //4: Копировать все можно только при наличии текста
      menu.MenuItems[4].Enabled = parameters.Owner.AllowCopy && parameters.Text != "";
      //5: Вставлять можно только текст из буфера
      menu.MenuItems[5].Enabled = !parameters.Owner.ReadOnly && Clipboard.GetDataObject().GetData(typeof(string)) is string;
      //6: Удалять можно только при выделении и разрешении редактирования
      menu.MenuItems[6].Enabled = !parameters.Owner.ReadOnly && parameters.SelLength != 0;
      //8: Выделять нет смысла, если нет текста вообще
      menu.MenuItems[8].Enabled = parameters.Text != "";

      if (parameters.Owner is Control)
        menu.Show(parameters.Owner as Control, parameters.Position);

    }


    static ITextEditor editor = null;

    /// <summary>
    /// 0 отменить
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionCancel(object sender, EventArgs e) { if (editor != null) editor.ActionCancel(); }

    /// <summary>
    /// 2 Вырезать
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionCut(object sender, EventArgs e) { if (editor != null) editor.ActionCut(); }

    /// <summary>
    /// 3 Копировать
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionCopy(object sender, EventArgs e) { if (editor != null) editor.ActionCopy(); }

    /// <summary>
    /// 4 Копировать всё
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionCopyAll(object sender, EventArgs e) { if (editor != null) editor.ActionCopyAll(); }

    /// <summary>
    /// 5 Вставить
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionPaste(object sender, EventArgs e) { if (editor != null) editor.ActionPaste(); }


    /// <summary>
    /// 6 Удалить
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionDelete(object sender, EventArgs e) { if (editor != null) editor.ActionDelete(); }

    /// <summary>
    /// 8 Выделить всё
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    static void ActionSelectAll(object sender, EventArgs e) { if (editor != null) editor.ActionSelectAll(); }
    /// <summary>
    /// Not wired to any menu item.
    /// </summary>
    static void ActionLayout(object sender, EventArgs e) { if (editor != null) editor.ActionLayout(); }






  }

  /// <summary>
  /// Returns null from both methods, meaning no keyword data.
  /// </summary>
  public class NoneKeywords : IKeywords
  {
    public CMultilineSettings SelectKeywords(string text, bool rntoo)
    {
      return null;
    }

    public CMultilineSettings UpdateKeywords(string text, string oldValue, string newValue, int index)
    {
      return null;
    }


  }






}
