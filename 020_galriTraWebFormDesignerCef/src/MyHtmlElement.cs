/*
 * Wraps one element of the page shown in the embedded browser and addresses it by its id. Its
 * properties are read and written by building JavaScript with JSQuery and running it through
 * BrowserControl, which must be set before any such member is used. Most properties query the page
 * on every access, while TagName, UniqueId, UniqueClassName and UniqueAttrName cache their first
 * result. Class membership is handled case-insensitively by splitting the class attribute on
 * spaces. UniqueId stores a generated prefixed class on the element so the element can be
 * recognised again.
 */
using System;
using System.Linq;
using System.Text;
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlElement : IMyHtmlElement
    {
        protected bool m_HasCustomId = false;
        #region IMyHtistElement Members
        public bool HasCustomId
        {
            get
            {
                return m_HasCustomId;
            }
            set
            {
                m_HasCustomId = value;
            }
        }
        /// <summary>
        /// This is the id used in every script. Changing it here does not rename the element in the
        /// page, unlike SetId.
        /// </summary>
        protected string m_Id = "";
        public string Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }
        /// <summary>
        /// Renames the element in the page first, while m_Id still holds the old id the script must
        /// find, and only then updates the local id.
        /// </summary>
        public void SetId(string id)
        {
            m_BrowserControl.ChangeElementId(m_Id, id);
            m_Id = id;
        }
        private string m_UniqueId = "";
        /// <summary>
        /// Computed once by GetUniqueId, which may add a class to the element, and then cached for
        /// the life of this wrapper.
        /// </summary>
        public string UniqueId
        {
            get
            {
                if (string.IsNullOrEmpty(m_UniqueId))
                {
                    m_UniqueId = GetUniqueId();
                }
                return m_UniqueId;
            }
        }
        protected string m_TagName = "";
        /// <summary>
        /// Read once from the page, lower-cased and cached. The setter only fills an empty cache,
        /// so once the tag has been read or set, a further assignment throws.
        /// </summary>
        public string TagName
        {
            get
            {
                if (string.IsNullOrEmpty(m_TagName))
                {
                    string cmd = JSQuery.ElementById_GetTagname(m_Id);
                    var res = m_BrowserControl.ExecuteJavascript(cmd);
                    m_TagName = res.ToLower();
                }
                return m_TagName;
            }
            set
            {
                if (string.IsNullOrEmpty(m_TagName))
                {
                    m_TagName = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot change tagName by JS");
                }
            }
        }
        protected string m_Type = "";
        /// <summary>
        /// The getter always asks the page and lower-cases the answer. The setter accepts a single
        /// assignment and throws after that.
        /// </summary>
        public string Type
        {
            get
            {
                string cmd = JSQuery.ElementById_GetType(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                var s = res.ToLower();
                return s;
            }
            set
            {
                if (string.IsNullOrEmpty(m_Type))
                {
                    m_Type = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot change type by JS");
                }
            }
        }
        public string InnerText
        {
            get
            {
                string cmd = JSQuery.ElementById_GetInnerText(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }
            set
            {
                string cmd = JSQuery.ElementById_SetInnerText(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
        public string Value
        {
            get
            {
                string cmd = JSQuery.ElementById_GetValue(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }
            set
            {
                string cmd = JSQuery.ElementById_SetValue(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
        public string Name
        {
            get
            {
                string cmd = JSQuery.ElementById_GetName(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }
            set
            {
                string cmd = JSQuery.ElementById_SetName(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
                // A new name makes the cached UniqueAttrName result stale, so it is cleared and
                // recomputed on the next read.
                UpdateUniqueAttrName();
            }
        }
        public string Title
        {
            get
            {
                string cmd = JSQuery.ElementById_GetTitle(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }

            set
            {
                string cmd = JSQuery.ElementById_SetTitle(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }

        public string GetAttribute( string attrname)
        {
            string cmd = JSQuery.ElementById_GetAttributeValue(m_Id, attrname);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
        public string SetAttribute(string attrname, string attrvalue)
        {
            string cmd = JSQuery.ElementById_SetAttributeValue(m_Id, attrname, attrvalue);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
        public IMyHtmlElement GetParentElement()
        {
            // The script returns an id for the parent, possibly generated, and the result is
            // used for lookup as returned.
            string cmd = JSQuery.ElementById_GetGenerateParentId(m_Id);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            // A null, undefined or empty result means there is no parent, so null is returned;
            // CheckHtmlElement stops climbing at that point.
            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(res))
            {
                return null;
            }
            return m_BrowserControl.GetElementById(res);
        }

        /// <summary>
        /// The comparison is case-insensitive, so the class attribute 'Foo bar' contains both 'foo'
        /// and 'BAR'.
        /// </summary>
        public bool HasClass(string classname)
        {
            //во всех браузерах класс задается аттрибутом class='a [aa]'
            var cls = GetAttribute("class");
            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(cls)) //если нет таг class или он пустой
            {
                return false;
            }
            string needclsname = classname.ToLower();

            var list = cls.ToLower().Split(' ');
            foreach (var s in list)
            {
                if (s.Equals(needclsname))
                {
                    return true; //bool есть
                }

            }
            return false;
        }
        /// <summary>
        /// Adds the class, keeping its given case, only if no case-insensitive match already
        /// exists, and always prefixes it with a space. For example, 'a' plus 'b' gives 'a b', and
        /// an empty attribute plus 'b' gives ' b'.
        /// </summary>
        public void SetClass( string classname)
        {
            var cls = GetAttribute( "class");
            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(cls))
            {
                cls = "";
            }
            string needclsname = classname.ToLower();
            var list = cls.ToLower().Split(' ');
            foreach (var s in list)
            {
                if (s.Equals(needclsname))
                {
                    return; // уже есть такой класс, вернуться 
                }
            }
            //добавить в cls 
            cls += " " + classname;
            SetAttribute("class", cls);
            return;
        }
        public void RemoveClass(string classname)
        {
            var cls = GetAttribute("class");
            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(cls))
            {
                //класса и так нет
                return ;
            }
            string needclsname = classname.ToLower();
            StringBuilder sb = new StringBuilder();
            var list = cls.Split(' ');
            foreach (var s in list)
            {
                if (!s.ToLower().Equals(needclsname))
                {
                   // The remaining classes are written back with their case kept, so "Foo Bar" minus "bar"
                   // becomes "Foo".
                   sb.Append(s + " "); //сохранить остальные классы
                }
            }//удалить из cls needclsname
            // Trim drops the trailing space, and removing the last class writes an empty
            // attribute.
            SetAttribute("class", sb.ToString().Trim());
        }
        #endregion
        #region unique
        /// <summary>
        /// Looks for a class that starts with JSQuery.UniqueClassPrefix among the lower-cased
        /// classes and reuses it. Otherwise it adds a class made of the prefix plus the first 8
        /// characters of a new GUID, so later lookups find the same value.
        /// </summary>
        private string GetUniqueId()
        {
            var cls = GetAttribute( "class");
            if (JSQuery.CheckValueIsNullUndefinedOrEmpty(cls))
            {
                cls = "";
            }
            string prefix = JSQuery.UniqueClassPrefix;
            var list = cls.ToLower().Split(' ');
            foreach (var s in list)
            {
                if (s.StartsWith(prefix))
                {
                    return s; //уже есть
                }
            }
            //сгенерировать префикс
            string res = prefix + Guid.NewGuid().ToString().Substring(0, 8);
            SetClass(res);
            return res;
        }

        private string m_UniqueClassName = "";
        #region IMyHtistElement Members

        /// <summary>
        /// Finds the first class, skipping prefixed unique classes, that the page reports as held
        /// by only one element. The result, null included, is stored and then returned without
        /// further queries until UpdateUniqueClassName clears it.
        /// </summary>
        public string UniqueClassName
        {
            get
            {
                while (m_UniqueClassName == "")
                {
                    string ret = null;
                    var cls = GetAttribute("class");
                    if (JSQuery.CheckValueIsNullUndefinedOrEmpty(cls))
                    {
                        ret = null;//пустой класс не годится для определения уникальности
                    }
                    else
                    {
                        foreach (var s in cls.Split(' '))
                        {
                            if (s.StartsWith(JSQuery.UniqueClassPrefix))
                            {
                                continue; //не годится для распознания типа объекта
                            }
                            var query = JSQuery.Document_CheckObjectIsUniqueByClassName(s);
                            string res = m_BrowserControl.ExecuteJavascript(query);
                            if (Utils.IsNullBool(res, false))
                            {
                                ret = s;
                                break;
                            }
                        }
                    }
                    m_UniqueClassName = ret;
                }
                return m_UniqueClassName;
            }
        }
        /// <summary>
        /// Call this after the element's classes or the page change, so that the next read
        /// recomputes the value.
        /// </summary>
        public void UpdateUniqueClassName()
        {
            m_UniqueClassName = ""; //для определения класса
        }
        #endregion

        private string m_UniqueAttrName = "";
        #region IMyHtistElement Members
        /// <summary>
        /// Works like UniqueClassName but uses the name attribute. The name is returned only when
        /// the page reports it as unique, otherwise null, and the answer stays cached until
        /// UpdateUniqueAttrName, which the Name setter calls.
        /// </summary>
        public string UniqueAttrName
        {
            get
            {
                while (m_UniqueAttrName == "")
                {
                    string ret = null;
                    var name = this.Name;
                    if (JSQuery.CheckValueIsNullUndefinedOrEmpty(name))
                    {
                        ret = null; //пустой атрибут name не годится для распознания типа объекта
                    }
                    else
                    {
                        var query = JSQuery.Document_CheckObjectIsUniqueByAttrName(name);
                        var res = m_BrowserControl.ExecuteJavascript(query);
                        if (Utils.IsNullBool(res, false))
                        {
                            ret = name;
                        }
                    }
                    m_UniqueAttrName = ret;
                }
                return m_UniqueAttrName;
            }
        }
        public void UpdateUniqueAttrName()
        {
            m_UniqueAttrName = "";
        }
        #endregion

        #endregion

        /// <summary>
        /// Sends the border style, width, color and the background color to the page in a single
        /// script.
        /// </summary>
        public void SetStyle(string borderStyle, string borderWidth, string borderColor, string backColor)
        {
            string cmd = JSQuery.ElementById_SetStyle(m_Id, borderStyle, borderWidth, borderColor, backColor);
            m_BrowserControl.ExecuteJavascript(cmd);
        }

        protected MyHtmlStyle m_Style;
        #region IMyHtistElement Members

        /// <summary>
        /// Kept only in this object; setting it does not change the page.
        /// </summary>
        public MyHtmlStyle Style
        {
            get
            {
                return m_Style;
            }
            set
            {
                m_Style = value;
            }
        }

        #endregion

        #region IMyHtistElement Members

        protected IMyBrowser m_BrowserControl;
        /// <summary>
        /// Every page-backed member runs its script through this control, so it must be set before
        /// any of them is used.
        /// </summary>
        public IMyBrowser BrowserControl
        {
            get
            {
                return m_BrowserControl;
            }
            set
            {
                m_BrowserControl = value;
            }
        }

        #endregion
    }
}
