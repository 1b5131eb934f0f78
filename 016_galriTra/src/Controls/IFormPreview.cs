/*
 * Declares a form preview contract with a write-only show-button visibility flag and a maximize
 * call.
 */
namespace galriTra.Controls
{
    public interface IFormPreview
    {
        bool ButtonShowVisible { set; }
        void Maximize();
    }
}
