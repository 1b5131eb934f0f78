/*
 * Holds the groups of a form and stacks them top to bottom, numbering new groups for their
 * captions. RefreshAfter places each group below the previous one, optionally leaving room for a
 * 22-pixel place between groups, and unlocks each group it moves. Every entry must be a FormGroup,
 * because CollapseAll and RefreshAfter treat each one as such.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public class FormGroupCollection : AbstractFormControlCollection
    {
        public const int m_set_nVerticalGroupDelimeter = 2;

        private int m_nGroupNumber = 0;

        public FormGroupCollection( FormCtrl parent ) : base( parent ){ }

        public void CollapseAll()
        {
            foreach ( FormGroup grp in List )
                grp.Collapse();         
        }

        public string GetNewCaption()
        {            
            // The counter rises on every call, even when the returned caption is not used, and
            // only RemoveAll resets it.
            m_nGroupNumber++;            
            // The localized text is looked up by key, with the literal as fallback.
            string sGroup = lanvaria.Objects.Lang.Get( "cli.modules.admin.scripts.formdesigner.groupname", "Группа" );             
            return sGroup + " " + m_nGroupNumber.ToString();
        }

        public override void Refresh()
        {
            RefreshAfter( -1, false ); 
        }
        
        public void RefreshAfter( int nAfterPosition, bool bPutPlaces )
        {
            if ( nAfterPosition < -1 || nAfterPosition >= this.Count ) return;

            int offset = 0;
            Point NewPos;
            Point StartPos;
            
            if( nAfterPosition == -1 )
               StartPos = FormGroup.m_set_StartLocation;
            else
               StartPos = this[nAfterPosition].Location;

            int nPlaceHeight = 22;

            for ( int i = ( nAfterPosition + 1 ); i < this.Count; i++ )
            {    
                if ( i > 0 )
                {                    
                    int nPrevSizeHeight = ( this[i - 1] ).Size.Height;
                    // A previous group of zero height adds no gap. With heights 100 and 0 and
                    // places on, group 1 moves down 124 and group 2 a further 22.
                    offset = ( ( nPrevSizeHeight == 0 ) ? 0 : ( nPrevSizeHeight + FormGroupCollection.m_set_nVerticalGroupDelimeter ) ) + ( bPutPlaces ? nPlaceHeight : 0 );
                }

                NewPos = StartPos;
                NewPos.Offset( 0, offset );
                StartPos = NewPos;
                this[i].Location = NewPos;
                ( this[i] as FormGroup ).Locked = false;
            }
        }

        public override void RemoveAll()
        {
            base.RemoveAll();
            // Restarting the counter makes the next caption number 1 again once all groups are
            // gone.
            m_nGroupNumber = 0;
        }
    }
}
