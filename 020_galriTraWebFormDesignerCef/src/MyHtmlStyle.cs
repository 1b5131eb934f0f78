/*
 * Exposes a parent element's inline outline and background style as string properties backed by
 * the live page. Each get or set builds a script with JSQuery from the parent's Id and runs it
 * through the parent's BrowserControl. Nothing is cached, so every access is a separate
 * evaluation, and getters return whatever ExecuteJavascript gives back.
 */
using System;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlStyle
    {
        /// <summary>
        /// Assigned only in the constructor; it supplies both the element id and the browser for
        /// every property.
        /// </summary>
        private IMyHtmlElement m_ParentElement;



        public MyHtmlStyle(IMyHtmlElement parentelement)
        {
            // A null parent is rejected up front because every property dereferences it.
            if (parentelement == null)
            {
                throw new ArgumentException("Parent html element of style object cannod be null");
            }
            m_ParentElement = parentelement;
        }

        public IMyHtmlElement ParentElement
        {
            get { return m_ParentElement; }
        }

        /// <summary>
        /// Reads and writes CSS outlineStyle. JSQuery escapes the value, so any string can be
        /// passed and the page decides whether it is valid.
        /// </summary>
        public string borderStyle
        {
            get
            {
                var script = JSQuery.ElementById_GetBorderStyle(m_ParentElement.Id);
                var res = m_ParentElement.BrowserControl.ExecuteJavascript(script);
                return res;
            }
            set
            {
                var script = JSQuery.ElementById_SetBorderStyle(m_ParentElement.Id, value);
                m_ParentElement.BrowserControl.ExecuteJavascript(script);
            }
        }

        public string borderWidth
        {
            get
            {
                var script = JSQuery.ElementById_GetBorderWidth(m_ParentElement.Id);
                var res = m_ParentElement.BrowserControl.ExecuteJavascript(script);
                return res;
            }
            set
            {
                var script = JSQuery.ElementById_SetBorderWidth(m_ParentElement.Id, value);
                m_ParentElement.BrowserControl.ExecuteJavascript(script);
            }
        }

        public string borderColor
        {
            get
            {
                var script = JSQuery.ElementById_GetBorderColor(m_ParentElement.Id);
                var res = m_ParentElement.BrowserControl.ExecuteJavascript(script);
                return res;
            }
            set
            {
                var script = JSQuery.ElementById_SetBorderColor(m_ParentElement.Id, value);
                m_ParentElement.BrowserControl.ExecuteJavascript(script);
            }
        }

        public string backgroundColor
        {
            get
            {
                var script = JSQuery.ElementById_GetBackColor(m_ParentElement.Id);
                var res = m_ParentElement.BrowserControl.ExecuteJavascript(script);
                return res;
            }
            set
            {
                var script = JSQuery.ElementById_SetBackColor(m_ParentElement.Id, value);
                m_ParentElement.BrowserControl.ExecuteJavascript(script);
            }
        }
    }
}
