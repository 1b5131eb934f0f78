/*
 * Layout info for lanvariaGridView with no additions; the painter casts its view info to this
 * type.
 */
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;

namespace galriTra.Controls
{
    public class lanvariaGridViewInfo:GridViewInfo
    {
        public lanvariaGridViewInfo(GridView gridView)
            : base(gridView) 
        { 
        }
    }
}
