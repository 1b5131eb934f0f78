/*
 * Describes anything exposing a readable and writable Data object of type IDataObject.
 */
using lanvaria.Service.ScriptLogicSpace.Talk.Common;

namespace galriTra.WebFormDesignerCef
{
    public interface IForm
    {
        IDataObject Data { get; set; }
    }
}
