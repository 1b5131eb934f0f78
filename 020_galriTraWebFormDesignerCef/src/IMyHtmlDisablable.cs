/*
 * Exposes a settable Disabled flag for elements that can be disabled.
 */
namespace galriTra.WebFormDesignerCef
{
    public interface IMyHtmlDisablable
    {
        bool Disabled { get; set; }
    }
}
