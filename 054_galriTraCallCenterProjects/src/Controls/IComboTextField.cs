/*
 * Lets a combo field format a value as text and report its current value.
 */
using System.Windows.Forms;

namespace galriTra.CallCenter.Projects.Controls
{
    public interface IComboTextField
    {
        string GetText(object val);
        object GetCurrentValue();
    }
}
