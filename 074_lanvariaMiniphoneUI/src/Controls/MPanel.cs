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

        /// <summary>
        /// A child whose window was made before the hidden panel had its own (the text boxes make
        /// theirs at once) is not drawn in it once shown: the panel's windows are made anew when
        /// it is shown.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) RecreateHandle();
        }
    }
}
