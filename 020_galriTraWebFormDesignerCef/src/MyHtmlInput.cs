/*
 * Exposes the disabled, checked and default-checked state of an input element through scripts run
 * on its id, and tells text-like inputs apart from checkboxes and radios.
 */
using System;
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlInput : MyHtmlElement, IMyHtmlDisablable, IMyHtmlCheckable
    {
        #region IMyHtmlDisablablable Members
        /// <summary>
        /// Each boolean script result is converted by Utils.IsNullBool, with false as the default.
        /// </summary>
        public bool Disabled
        {
            get
            {
                string cmd = JSQuery.ElementById_GetDisabled(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return Utils.IsNullBool(res, false);
            }
            set
            {
                string cmd = JSQuery.ElementById_SetDisabled(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }

        #endregion

        #region IMyHtmlCheckable Members
        public bool Checked
        {
            get
            {
                string cmd = JSQuery.ElementById_GetChecked(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return Utils.IsNullBool(res, false);
            }
            set
            {
                string cmd = JSQuery.ElementById_SetChecked(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }

        public bool DefaultChecked
        {
            get
            {
                string cmd = JSQuery.ElementById_GetDefaultChecked(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return Utils.IsNullBool(res, false);
            }
            set
            {
                string cmd = JSQuery.ElementById_SetDefaultChecked(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
        #endregion

        /// <summary>
        /// Matches CheckHtmlElement: every type except checkbox and radio, including an empty one,
        /// counts as text. Each comparison reads Type again, so this makes up to two page queries.
        /// </summary>
        public bool IsText
        {
            get
            {
                return (Type != "checkbox" && Type != "radio");
            }
        }
    }
}
