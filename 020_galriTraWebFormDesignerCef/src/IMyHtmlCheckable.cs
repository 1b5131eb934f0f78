/*
 * Checked state of an element, current and default, both settable.
 */
namespace galriTra.WebFormDesignerCef
{
    public interface IMyHtmlCheckable
    {
        bool Checked { get; set; }
        bool DefaultChecked { get; set; }
    }
}
