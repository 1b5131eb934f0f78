/*
 * Holds the cells of a FormRow and lines them up left to right, each cell placed after the
 * previous one's width plus a two-pixel gap. Refresh does nothing here; only RefreshAfter
 * repositions cells.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.FormDesigner.Controls.Collections
{
    public class FormCellCollection : AbstractFormControlCollection
    {
        public const int m_set_nHorizontalDelimeter = 2;
        public FormCellCollection( FormRow Parent ) : base( Parent ){ }

        public override void Refresh()
        {
        }

        public void RefreshAfter( int nAfterPosition )
        {
            // An index of -1 repositions every cell from the start location; any index outside -1
            // to Count-1 leaves all cells in place.
            if ( nAfterPosition < -1 || nAfterPosition >= this.Count ) return;

            Size NewOffset = new Size( 0, 0 );
            Point NewPos;
            Point StartPos;

            if ( nAfterPosition == -1 )
            {                
                StartPos = FormCell.m_set_StartLocation;
            }
            else
            {
                StartPos = this[nAfterPosition].Location;
            }

            for ( int i = ( nAfterPosition + 1 ); i < this.Count; i++ )
            {
                // With widths 50 and 30 and a start X of s, cell 1 lands at s+52 and cell 2 at
                // s+84; cell 0 keeps a zero offset.
                if ( i > 0 )
                    NewOffset = new Size( FormCellCollection.m_set_nHorizontalDelimeter + this[i-1].Size.Width, 0 );

                NewPos = StartPos + NewOffset;
                StartPos = NewPos;
                this[i].Location = NewPos;
            }
        }
    }
}
