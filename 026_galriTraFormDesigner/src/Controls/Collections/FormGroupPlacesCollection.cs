/*
 * Holds form controls for a FormCtrl parent with all of the base list behavior, and adds only a
 * visibility flag that the class itself never reads.
 */
using System.Windows.Forms;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public class FormGroupPlacesCollection: AbstractFormControlCollection
    {
        //Start Constructors
        #region Constructors
        public FormGroupPlacesCollection( FormCtrl Parent ) : base( Parent ){ } 
        #endregion
        //End Constructors

        //Start Class Variables
        #region Class Variables
        private bool m_bIsVisible;
        #endregion
        //End Class Variables

        //Start Properties
        #region Properties
        public bool IsVisible
        {
            // Starts as false until a caller sets it.
            get { return m_bIsVisible; }
            set { m_bIsVisible = value; }
        }
        #endregion
        //End Properties
    }
}
