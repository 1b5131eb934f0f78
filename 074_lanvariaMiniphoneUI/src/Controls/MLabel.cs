using System.Drawing;
using System.Windows.Forms;

namespace lanvaria.Miniphone.UI.Controls
{
    /// <summary>
    /// Label of the Miniphone dialogs: drawn smooth on a transparent back over the dialog, sized to
    /// its text (the dialogs' layout gives the sizes of their texts in the designer's font).
    /// </summary>
    public class MLabel : Label
    {
        public MLabel()
            : base()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            this.BackColor = Color.Transparent;
            this.UseCompatibleTextRendering = false;
            this.AutoSize = true;
        }
    }
}
