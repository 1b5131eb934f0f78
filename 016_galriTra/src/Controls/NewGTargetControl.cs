/*
 * Declares popup border styles and the display modes of a text editor.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public enum PopupBorderStyles { NoBorder, Simple }

    public enum TextEditStyles { Standard, HideTextEditor, DisableTextEditor, }
}
