/*
 * Declares two save kinds for property forms: a plain save, or source.
 */
namespace galriTra.Controls.FormObjectInspector.PropForms
{
    public enum EFormSaveType { ftSave, ftSource }
}
