/*
 * Declares enums for editor kinds and invalid-property kinds, plus two contracts: a form that
 * holds a data object and redoes its layout, and an object that syncs data.
 */
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using System.Windows.Forms;
using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

namespace galriTra.Controls.FormObjectInspector
{
    public enum EEditorType
    {
        etTextEdit,
        etComboEdit,
        etButtonEdit,
        etNone
    }

    public enum EInvalidPropertyType
    {
        ipCommon,
        ipLeftInterval,
        ipWidth
    }

    public interface IForm
    {
        void UpdateLayout();
        IDataObject Data { get; set; }
    }

    public interface IDataSync
    {
        void DataSync();
    }


}
