/*
 * Exposes an anchor's href by running JavaScript against the element's id in the page.
 */
namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlAnchor : MyHtmlElement
    {
        /// <summary>
        /// Both reading and writing go to the live page each time; nothing is cached.
        /// </summary>
        public string HRef
        {
            get
            {
                string cmd = JSQuery.ElementById_GetHRef(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }
            set
            {
                string cmd = JSQuery.ElementById_SetHRef(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
    }
}
