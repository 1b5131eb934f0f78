/*
 * Defines the contract for one HTML element in a browser: its id, tag and common attributes, and
 * generic attribute access. It also covers class and style changes, a parent lookup, and a
 * settable link back to the owning IMyBrowser.
 */
namespace galriTra.WebFormDesignerCef
{
    public interface IMyHtmlElement
    {
        // стоит ли присваивать id элементу при наполнении, если он не указан
        bool HasCustomId { get; set; }
        string Id { get; set; }
        string TagName { get; set; }

        string Type { get; set; }
        string InnerText { get; set; }
        string Value { get; set; }
        string Title { get; set; }
        string Name { get; set; }

        string UniqueId { get; }

        string UniqueClassName { get; }
        void UpdateUniqueClassName();

        // уникальный атрибут (для отлова элемента при клике)
        string UniqueAttrName { get; }
        void UpdateUniqueAttrName();

        string GetAttribute(string attrname);
        string SetAttribute(string attrname, string attrvalue);

        bool HasClass(string classname);
        void SetClass(string classname);
        void RemoveClass(string classname);        

        IMyHtmlElement GetParentElement();

        /// <summary>
        /// SetStyle takes border style, width, colour and background colour as separate strings,
        /// alongside the whole-style Style property.
        /// </summary>
        void SetStyle(string borderStyle, string borderWidth, string borderColor, string backColor);
        MyHtmlStyle Style { get; set; }

        IMyBrowser BrowserControl { get; set; }
    }
}
