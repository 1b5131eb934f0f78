/*
 * Contract for a resource page: a settable selected interval, a data refresh taking three untyped
 * lists, and a rights refresh.
 */
namespace galriTra.CallCenter.Resources
{
    using System.Collections;
    using System.Drawing.Printing;

    public interface IResourceModulePage
    {
        int SelectedInterval { get; set;}

        /// <summary>
        /// Обновление состояний операторов и задач
        /// </summary>
        void RefreshData(ArrayList opers, ArrayList lines, ArrayList tasks);

        void RefreshRights();
    }
}
