/*
 * Wraps a select element. Its disabled state, option count, selected index and option texts and
 * values are all read and changed by scripts run against its id. Option lists are passed as lists
 * of string arrays. Nothing is cached, so each access reflects the page at that moment.
 */
using System.Collections.Generic;
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlSelect : MyHtmlElement, IMyHtmlDisablable
    {
        #region IMyHtmlDisablablable Members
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

        /// <summary>
        /// Numeric answers go through Utils.IsNullInt with 0 as the default, so a missing or
        /// unreadable result reads as 0 options. The setter passes the count to the page script.
        /// </summary>
        public int Length
        {
            get
            {
                string cmd = JSQuery.ElementById_GetOptionLength(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return Utils.IsNullInt(res, 0);
            }
            set
            {
                string cmd = JSQuery.ElementById_SetOptionLength(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
        /// <summary>
        /// Uses the same default of 0 as Length, so an unreadable result reads as index 0.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                string cmd = JSQuery.ElementById_GetSelectedIndex(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return Utils.IsNullInt(res, 0);
            }
            set
            {
                string cmd = JSQuery.ElementById_SetSelectedIndex(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
        /// <summary>
        /// Option indexes are passed to the script exactly as given; no range check is made here.
        /// </summary>
        public string GetOptionText(int idx)
        {
            string cmd = JSQuery.ElementById_GetOptionText(m_Id, idx);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
        public string GetOptionValue(int idx)
        {
            string cmd = JSQuery.ElementById_GetOptionValue(m_Id, idx);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
        public void RemoveOption(int idx)
        {
            string cmd = JSQuery.ElementById_RemoveOption(m_Id, idx);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public void ClearOptions()
        {
            string cmd = JSQuery.ElementById_ClearOptions(m_Id);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        /// <summary>
        /// SetOptions and AddOptions each hand the whole list to one script, with every entry being
        /// a string array built by the caller.
        /// </summary>
        public void SetOptions(List<string[]> options)
        {
            string cmd = JSQuery.ElementById_SetOptions(m_Id, options);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public void AddOptions(List<string[]> options)
        {
            string cmd = JSQuery.ElementById_AddOptions(m_Id, options);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        /// <summary>
        /// Selects an option by its value rather than its position; GetSelectedOptionValue and
        /// GetSelectedOptionText read the current choice back.
        /// </summary>
        public void SelectOptionByValue(string val)
        {
            string cmd = JSQuery.ElementById_SelectOptionByValue(m_Id, val);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public string GetSelectedOptionValue()
        {
            string cmd = JSQuery.ElementById_GetSelectedOptionValue(m_Id);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
        public string GetSelectedOptionText()
        {
            string cmd = JSQuery.ElementById_GetSelectedOptionText(m_Id);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return res;
        }
    }
}
