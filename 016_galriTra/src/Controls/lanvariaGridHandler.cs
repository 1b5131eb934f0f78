/*
 * Input handler the registrator creates for lanvariaGridView; it passes the view to GridHandler
 * unchanged.
 */
using DevExpress.XtraGrid.Views.Grid.Handler;
using DevExpress.XtraGrid.Views.Grid;

namespace galriTra.Controls
{
    public class lanvariaGridHandler:GridHandler
    {
        public lanvariaGridHandler(GridView gridView):base(gridView)
        {
        }
    }
}
