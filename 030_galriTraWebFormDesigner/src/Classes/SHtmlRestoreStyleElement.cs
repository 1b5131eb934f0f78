/*
 * Highlights an HTML element as selected in the designer and later puts its earlier border and
 * background styles back. The constructor records the element and the styles to restore, then
 * calls SetCheckedStyles itself, so creating an instance already applies the yellow groove
 * highlight. RevertStyles undoes the highlight, and Clear drops the element reference. Select
 * boxes, tables and other elements each take their own branch in all three methods, and tables are
 * handled cell by cell. Failures are logged, not thrown.
 */
namespace galriTra.WebFormDesigner.Classes
{
    /// <summary>
    /// Структура хранит стили элемента и элемент.
    /// </summary>
    public struct SHtmlRestoreStyleElement
    {
        /// <summary>
        /// html элемент.
        /// </summary>
        public mshtml.IHTMLElement Element;

        /// <summary>
        /// Стиль границы.
        /// </summary>
        public string borderStyle;

        /// <summary>
        /// ширина границы.
        /// </summary>
        public string borderWidth;

        /// <summary>
        /// Цвет границы.
        /// </summary>
        public object borderColor;

        /// <summary>
        /// цвет фона.
        /// </summary>
        public object backgroundColor;

        /// <summary>
        /// Инициализация структуры.
        /// </summary>
        /// <param name="Element">Элемент.</param>
        /// <param name="borderStyle">Стиль границы.</param>
        /// <param name="borderWidth">ширина границы.</param>
        /// <param name="Color">цвет границы.</param>
        public SHtmlRestoreStyleElement(mshtml.IHTMLElement Element, string borderStyle, string borderWidth, object Color)
        {
            this.Element = Element;
            // A struct's fields must all be assigned before an instance method may run on it, so
            // all four are cleared here, ahead of the branches and the SetCheckedStyles call.
            this.borderStyle = null; this.borderWidth = null; backgroundColor = null; borderColor = null;
            try
            {
                // For a select element the passed colour is kept as the background colour, not the
                // border colour, matching the yellow background its highlight sets.
                if (Element is mshtml.IHTMLSelectElement)
                {
                    this.borderStyle = borderStyle;
                    this.borderWidth = borderWidth;
                    backgroundColor = Color;
                    borderColor = null;
                }
                else if (Element is mshtml.IHTMLTable)
                {
                    // Tables ignore the arguments, and every saved value stays null so that
                    // SetCheckedStyles fills them from the cells' own current styles.
                    this.borderStyle = null;
                    this.borderWidth = null;
                    borderColor = null;
                    backgroundColor = null;
                }
                else
                {
                    // Any other element keeps the passed border style, width and colour.
                    this.borderStyle = borderStyle;
                    this.borderWidth = borderWidth;
                    borderColor = Color;
                    backgroundColor = null;
                }

                // The highlight is applied during construction, and for a table this call also
                // captures the values that RevertStyles will later write back.
                SetCheckedStyles();
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, so the instance is still created.
                ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, Constructor", ex);
            }
        }

        /// <summary>
        /// Возврат начального состояния элемента.
        /// </summary>
        public void RevertStyles()
        {
            try
            {
                // Every cell gets the same saved values, so cells that had different borders
                // before the highlight end up alike after the revert.
                if (Element is mshtml.IHTMLTable)
                {
                    mshtml.IHTMLTable table = Element as mshtml.IHTMLTable;
                    foreach (mshtml.IHTMLTableRow row in table.rows)
                    {
                        foreach (mshtml.IHTMLTableCell cell in row.cells)
                        {
                            (cell as mshtml.IHTMLElement).style.borderWidth = borderWidth;
                            // A null saved colour clears the inline border colour instead of
                            // writing text.
                            if (borderColor != null)
                                (cell as mshtml.IHTMLElement).style.borderColor = borderColor.ToString();
                            else (cell as mshtml.IHTMLElement).style.borderColor = null;

                            (cell as mshtml.IHTMLElement).style.borderStyle = borderStyle;
                        }
                    }
                }
                else if (Element is mshtml.IHTMLSelectElement)
                {
                    Element.style.borderStyle = borderStyle;
                    Element.style.borderWidth = borderWidth;
                    // With no saved background, the select is set to white rather than having its
                    // background cleared.
                    if (backgroundColor != null)
                        Element.style.backgroundColor = backgroundColor;
                    else Element.style.backgroundColor = "white";
                }
                else
                {
                    Element.style.borderStyle = borderStyle;
                    Element.style.borderWidth = borderWidth;
                    if (borderColor != null)
                        Element.style.borderColor = borderColor.ToString();
                    else Element.style.borderColor = null;
                }
            }
            catch (System.Exception ex)
            {
                // An exception stops the remaining steps, so a table can be left with some cells
                // restored and others still highlighted.
                ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, SetCheckedStyles", ex);
            }
        }

        /// <summary>
        /// Установка дополнительных стилей для элемента для отображения выделения в дизайнере.
        /// </summary>
        public void SetCheckedStyles()
        {
            try
            {
                if (Element is mshtml.IHTMLSelectElement)
                {
                    // A select gets a width of 2 and a yellow background, and its border colour is
                    // left as it is.
                    Element.style.borderStyle = "groove";
                    Element.style.borderWidth = "2";
                    Element.style.backgroundColor = "yellow";
                }
                else if (Element is mshtml.IHTMLTable)
                {
                    // Because this is a struct, the values captured below live only in the
                    // instance this method runs on; a copy taken earlier still holds nulls.
                    mshtml.IHTMLTable table = Element as mshtml.IHTMLTable;
                    foreach (mshtml.IHTMLTableRow row in table.rows)
                    {
                        foreach (mshtml.IHTMLTableCell cell in row.cells)
                        {
                            // Each value is taken from the first cell whose read gives non-null
                            // and is then kept, so a second call does not overwrite it with the
                            // highlight; for example, in a 2×2 table whose first cell reads 1px,
                            // that 1px is saved and all four cells later revert to 1px.
                            if (borderWidth == null)
                                borderWidth = (cell as mshtml.IHTMLElement).style.borderWidth;
                            if (borderColor == null)
                                borderColor = (cell as mshtml.IHTMLElement).style.borderColor;
                            if (borderStyle == null)
                                borderStyle = (cell as mshtml.IHTMLElement).style.borderStyle;

                            (cell as mshtml.IHTMLElement).style.borderWidth = "2";
                            (cell as mshtml.IHTMLElement).style.borderColor = "yellow";
                            (cell as mshtml.IHTMLElement).style.borderStyle = "groove";
                        }
                    }
                }
                else
                {
                    Element.style.borderStyle = "groove";
                    // Other elements get a border width of 3, one more than selects and table
                    // cells.
                    Element.style.borderWidth = "3";
                    Element.style.borderColor = "yellow";
                }
            }
            catch (System.Exception ex)
            {
                ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, SetCheckedStyles", ex);
            }
        }

        /// <summary>
        /// Сброс данных при закрытии файла..
        /// </summary>
        public void Clear()
        {
            // Only the element reference is dropped, and the saved styles stay. A later
            // RevertStyles falls to its last branch, fails on the null element and is logged.
            Element = null;
        }
    }
}
