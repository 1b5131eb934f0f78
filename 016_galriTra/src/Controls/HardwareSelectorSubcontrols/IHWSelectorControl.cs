/*
 * Declares a hardware selector subcontrol that takes a picture box and an image Hashtable through
 * write-only properties, and has a PrepareShow step.
 */
using System.Collections;
using System.Windows.Forms;

namespace galriTra.Controls.HardwareSelectorSubcontrols
{
    public interface IHWSelectorControl
    {
        PictureBox pBox { set; }
        Hashtable ImagesHash { set; }
        void PrepareShow();
    }
}
