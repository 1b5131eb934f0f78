/*
 * Holds the designer's current selection kind, and saves and restores the look and content of a
 * highlighted HTML element. CSelectionInfo keeps three enum fields, which InitSelection sets
 * together and Clear resets to Null. Its IsPanel and IsDesigner checks need a matching location
 * plus non-Null element and select types, and CommonElementType folds concrete element kinds into
 * HTMLElement, Table or Null. SHtmlRestoreStyleElement captures border and background values in
 * its constructor and then paints the highlight. RevertStyles puts the captured style back, while
 * SaveProperties and Clear record and restore value, name and inner text.
 */
using System;

using galriTra;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;

namespace galriTra.WebFormDesignerCef.Classes
{
    public class CSelectionInfo
    {
        public EWebFormObject m_eElementType = EWebFormObject.Null;
        public EDesignArea m_eSelectedLocation;
        public ESelectType m_eSelectType;

        /// <summary>
        /// Groups concrete kinds for code that only needs the broad kind. For example, TextBox,
        /// HTMLTableRow or CheckBoxListItem give HTMLElement, Table gives Table, and every other
        /// value, Null included, gives Null.
        /// </summary>
        public EWebFormObject CommonElementType
        {
            get
            {
                switch (m_eElementType)
                {
                    case EWebFormObject.TextBox:
                    case EWebFormObject.Button:
                    case EWebFormObject.CheckBox:
                    case EWebFormObject.RadioButton:
                    case EWebFormObject.ComboBox:
                    case EWebFormObject.HTMLTable:
                    case EWebFormObject.HTMLTableBody:
                    case EWebFormObject.HTMLTableRow:
                    case EWebFormObject.CheckBoxList:
                    case EWebFormObject.CheckBoxListItem:
                        return EWebFormObject.HTMLElement;

                    case EWebFormObject.Table:
                        return EWebFormObject.Table;

                    default:
                        return EWebFormObject.Null;
                }
            }
        }

        /// <summary>
        /// Sets all three fields with no checks, so a caller can store a partly Null state that is
        /// neither IsNull nor IsPanel nor IsDesigner.
        /// </summary>
        public void InitSelection(EWebFormObject eElementType, EDesignArea eSelectedLocation, ESelectType eSelectType)
        {
            m_eElementType = eElementType;
            m_eSelectedLocation = eSelectedLocation;
            m_eSelectType = eSelectType;
        }

        public void Clear()
        {
            m_eElementType = EWebFormObject.Null;
            m_eSelectedLocation = EDesignArea.Null;
            m_eSelectType = ESelectType.Null;
        }

        public bool IsNull
        {
            get { return (m_eElementType == EWebFormObject.Null) && (m_eSelectedLocation == EDesignArea.Null) && (m_eSelectType == ESelectType.Null); }
        }

        /// <summary>
        /// Designer with element type Null gives false here and in IsDesigner, even though the
        /// location matches.
        /// </summary>
        public bool IsPanel
        {
            get { return (m_eSelectedLocation == EDesignArea.Panel) && (m_eElementType != EWebFormObject.Null) && (m_eSelectType != ESelectType.Null); }
        }

        public bool IsDesigner
        {
            get { return (m_eSelectedLocation == EDesignArea.Designer) && (m_eElementType != EWebFormObject.Null) && (m_eSelectType != ESelectType.Null); }
        }
    }

    /// <summary>
    /// Записывает состояние HtmlElement в собственном поле Элемента.
    /// Можно вернуть элементу состояние, которое было в начале записи методом SHtmlRestoreStyleElement.Clear()
    /// </summary>
    public class SHtmlRestoreStyleElement
    {
        public IMyHtmlElement Element;
        public bool xchecked, xdefaultchecked, xdisabled;
        public string borderStyle = "", borderWidth = "", borderColor = "", backgroundColor = "", xvalue = "", xname = "", xinnertext = "";

        /// <summary>
        /// Records value, name and inner text for Clear to write back later. Null, undefined or
        /// empty inputs, as judged by JSQuery, are stored as empty strings.
        /// </summary>
        public void SaveProperties(string name, string value, string innertext)
        {
            xvalue = JSQuery.CheckValueIsNullUndefinedOrEmpty(value) ? "" : value;
            xname = JSQuery.CheckValueIsNullUndefinedOrEmpty(name) ? "" : name;
            xinnertext = JSQuery.CheckValueIsNullUndefinedOrEmpty(innertext) ? "" : innertext;
        }
        /// <summary>
        /// Expects the element's current border and background values, normalised as in
        /// SaveProperties. The element is then repainted with the highlight at once, so these
        /// fields are the only copy of its original look. Highlight errors are logged, not thrown.
        /// </summary>
        public SHtmlRestoreStyleElement(IMyHtmlElement element, string borderStyle, string borderWidth, string borderColor, string backColor)
        {
            Element = element;
            this.borderStyle = JSQuery.CheckValueIsNullUndefinedOrEmpty(borderStyle) ? "" : borderStyle;
            this.borderWidth = JSQuery.CheckValueIsNullUndefinedOrEmpty(borderWidth) ? "" : borderWidth;
            this.borderColor = JSQuery.CheckValueIsNullUndefinedOrEmpty(borderColor) ? "" : borderColor;
            this.backgroundColor = JSQuery.CheckValueIsNullUndefinedOrEmpty(backColor) ? "" : backColor;

            try
            {
                SetCheckedStyles();
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, Constructor", ex); }
        }

        /// <summary>
        /// Writes back the four style values captured in the constructor, undoing SetCheckedStyles;
        /// errors are logged.
        /// </summary>
        public void RevertStyles()
        {
            try
            {
                Element.Style.borderStyle = borderStyle;
                Element.Style.borderWidth = borderWidth;
                Element.Style.backgroundColor = backgroundColor;
                Element.Style.borderColor = borderColor;
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, SetCheckedStyles", ex); }
        }

        /// <summary>
        /// Paints a groove yellow border on a yellow background. The border is 2px for MyHtmlSelect
        /// and MyHtmlTable elements and 3px for any other element.
        /// </summary>
        public void SetCheckedStyles()
        {
            try
            {
                if (Element is MyHtmlSelect)
                {
                    Element.Style.borderStyle = "groove";
                    Element.Style.borderWidth = "2px";
                    Element.Style.borderColor = "yellow";
                    Element.Style.backgroundColor = "yellow";
                }
                else if (Element is MyHtmlTable)
                {
                    Element.Style.borderStyle = "groove";
                    Element.Style.borderWidth = "2px";
                    Element.Style.borderColor = "yellow";
                    Element.Style.backgroundColor = "yellow";
                }
                else
                {
                    Element.Style.borderStyle = "groove";
                    Element.Style.borderWidth = "3px";
                    Element.Style.borderColor = "yellow";
                    Element.Style.backgroundColor = "yellow";
                }
            }
            catch (Exception ex) { ClientStatic.Log("_WebDesigner, SHtmlRestoreStyleElement, SetCheckedStyles", ex); }
        }
        /// <summary>
        /// Restores value, inner text and name, then the checked flags only for IMyHtmlCheckable
        /// elements and the disabled flag only for IMyHtmlDisablable ones. There is no try block,
        /// so a failure reaches the caller.
        /// </summary>
        public void Clear()
        {
            Element.Value = xvalue;
            Element.InnerText = xinnertext;
            Element.Name = xname;
            if (Element is IMyHtmlCheckable)
            {
                (Element as IMyHtmlCheckable).Checked = xchecked;
                (Element as IMyHtmlCheckable).DefaultChecked = xdefaultchecked;
            }
            if (Element is IMyHtmlDisablable)
            {
                (Element as IMyHtmlDisablable).Disabled = xdisabled;
            }
        }
    }
}
