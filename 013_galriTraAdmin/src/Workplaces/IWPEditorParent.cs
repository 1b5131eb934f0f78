/*
 * Contract with two no-argument notification methods and a read-only current EObjectWPPanelType.
 */
namespace galriTra.Admin.Workplaces
{
    public interface IWPEditorParent
    {
        void SetObjectCreated();

        void SetSelection();

        EObjectWPPanelType CurrentType { get; }
    }
}
