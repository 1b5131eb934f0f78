/*
 * Adds src access for image elements and defines a small pair of folder and file name.
 */
namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlImage : MyHtmlElement
    {
        /// <summary>
        /// Each read and write goes to the page.
        /// </summary>
        public string Src
        {
            get
            {
                string cmd = JSQuery.ElementById_GetSrc(m_Id);
                var res = m_BrowserControl.ExecuteJavascript(cmd);
                return res;
            }
            set
            {
                string cmd = JSQuery.ElementById_SetSrc(m_Id, value);
                m_BrowserControl.ExecuteJavascript(cmd);
            }
        }
    }

    /// <summary>
    /// Holds a folder and a file name, both given together at construction.
    /// </summary>
    public class SHtmlFileInfo
    {
        public string Folder = "";
        public string FileName = "";
        public SHtmlFileInfo(string folder, string filename)
        {
            this.Folder = folder;
            this.FileName = filename;
        }
    }
}
