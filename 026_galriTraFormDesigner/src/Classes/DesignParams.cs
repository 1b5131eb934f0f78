using System;

namespace galriTra.FormDesigner.Classes {
    /// <summary>
    /// The handler receives only a point, with no sender or event args, so it cannot tell from its
    /// arguments which object raised the click.
    /// </summary>
    public delegate void UserClickHandler(System.Drawing.Point P);

    /// <summary>
    /// Режим перемещения объекта
    /// </summary>
    public enum EObjectMoveModes { Refresh, Spaces };

    /// <summary>
    /// Режим отрисовки компонентов
    /// </summary>
    public enum EDrawMode { FirstRow };

    /// <summary>
    /// направление изменения размера
    /// </summary>
    public enum EResizeDirection { Horizontal, Vertical };

    /// <summary>
    /// тип выделения
    /// </summary>
    public enum ESelectType { Null, Single, Multiple, None = Null };

    /// <summary>
    /// область дизайнера, над которой был клик
    /// </summary>
    public enum EDesignArea { Null, Designer, Panel };

    /// <summary>
    /// режим вставки объекта
    /// </summary>
    public enum EInsertMode { InsertBefore, InsertAfter };
}
