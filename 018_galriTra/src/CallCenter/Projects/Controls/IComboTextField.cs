/*
 * Contract for a field that turns a value into display text and reports its current value.
 */
namespace galriTra.CallCenter.Projects.Controls
{
    public interface IComboTextField
    {
        string GetText(object val);
        object GetCurrentValue();
    }
}
