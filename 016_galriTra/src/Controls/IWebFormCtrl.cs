/*
 * Declares a web form editing control that holds a script handle, the selected web form data and
 * its source. It reports whether it was modified and has color and browser-mode settings.
 */
using System.Windows.Forms;
using System.Drawing;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using galriTra.WebFormDesigner;

namespace galriTra.Controls
{
    public interface IWebFormCtrl
    {
        CScriptHandle Script { get; set; }
        DataWebForm SelectedObject { get; set; }
        CWebFormSource WebFormSource { get; set; }
        bool IsModified { get; }
        EColorGroup ColorGroup { get; set; }
        Color ColorBack { get; set; }
        EBrowserModes BrowserMode { get; set; }

        bool CanShowSource();
        bool CanPreview();
        void SaveCurrentDomDocumentToTemp();
        /// <summary>
        /// The DOM text is passed back through the ref string argument.
        /// </summary>
        void GetCurrentDom(ref string sDOM);
    }
}
