/*
 * Holds the groups currently selected in a FormCtrl, using the base list behavior with a Refresh
 * that does nothing.
 */
using System.Windows.Forms;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public class SelectedGroupsCollection: AbstractFormControlCollection { 
        public SelectedGroupsCollection( FormCtrl Parent ) : base( Parent ){ }

        public override void Refresh()
        {
        }        
    }
}
