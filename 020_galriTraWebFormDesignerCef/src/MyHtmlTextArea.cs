/*
 * Gives a textarea the same disabled flag as inputs and selects, read through Utils.IsNullBool
 * with false as the default and written by a script on the element's id.
 */
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlTextArea : MyHtmlElement, IMyHtmlDisablable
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
    }
}
