/*
 * Holds the rows of a FormGroup and stacks them top to bottom, each below the previous one's
 * height plus a two-pixel gap.
 */
using System.Windows.Forms;
using System.Drawing;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public class FormRowCollection: AbstractFormControlCollection { 
        public const int m_set_nVerticalDelimeter = 2; 
        public FormRowCollection( FormGroup Parent ) : base( Parent ){ }

        public override void Refresh()
        {
        }
        
        public void RefreshAfter( int nAfterPosition )
        {
           
            // An empty list must stop here, because the -1 path reads the first row.
            if ( nAfterPosition < -1 || nAfterPosition >= this.Count || this.Count == 0 ) return;

            Size NewOffset = new Size( 0, 0 );
            Point NewPos;
            Point StartPos;
            
            if( nAfterPosition == -1 )
            {
                FormRow firow = this[0] as FormRow;
                // The start point comes from the first row rather than a shared constant, so each
                // group's rows can begin at their own offset.
                StartPos = firow.Set_StartLocation;
            }
            else
            {
                StartPos = this[nAfterPosition].Location;
            }

            for ( int i = ( nAfterPosition + 1 ); i < this.Count; i++ )
            {    
                // With heights 20 and 30 from start Y of s, row 1 lands at s+22 and row 2 at s+54.
                if ( i > 0 ) 
                    NewOffset = new Size( 0, FormRowCollection.m_set_nVerticalDelimeter + this[i - 1].Size.Height );
                
                NewPos = StartPos + NewOffset;
                StartPos = NewPos;
                this[i].Location = NewPos;
            }
        }
    }
}
