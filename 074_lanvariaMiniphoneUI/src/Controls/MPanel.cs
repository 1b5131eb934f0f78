using System.Drawing;
using System.Windows.Forms;

namespace lanvaria.Miniphone.UI.Controls
{
    /// <summary>
    /// Panel of the Miniphone dialogs that groups controls on a transparent back.
    /// </summary>
    public class MPanel : Panel
    {
        public MPanel()
            : base()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            this.BackColor = Color.Transparent;
        }
    }
}
