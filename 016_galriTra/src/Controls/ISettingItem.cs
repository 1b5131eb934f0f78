/*
 * Declares one settings entry that holds a value, a checked state and its main control, raises
 * OnModified, and takes write-only colors for its back, border, label, text and disabled parts.
 */
using System.Windows.Forms;
using System.Drawing;

namespace galriTra.Controls
{
    public interface ISettingItem
    {
        event MethodInvoker OnModified;

        // Значения для чекбокса буллевые
        object Value { get; set; }
        bool Checked { get; set; }
        Control MainControl { get; }

        // Задание цвета
        Color ColorBack { set; }
        Color ColorElementBorder { set; }
        Color ColorLabelText { set; }
        Color ColorElementText { set; }
        Color ColorElementDisabledBack { set; }
        Color ColorElementBack { set; }
    }
}
