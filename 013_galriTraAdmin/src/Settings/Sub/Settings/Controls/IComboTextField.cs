/*
 * Contract that pairs a value-to-text conversion with a getter for the current value.
 */
namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    public interface IComboTextField
    {
        string GetText(object val);
        object GetCurrentValue();
    }
}
