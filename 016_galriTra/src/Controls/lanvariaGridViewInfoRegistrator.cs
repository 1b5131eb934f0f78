/*
 * Tells the grid control how to build a lanvariaGridView under its view name: the view itself plus
 * its layout info, input handler and painter, so the control's default view draws through
 * lanvariaGridPainter.
 */
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid;

namespace galriTra.Controls
{
    public class lanvariaGridViewInfoRegistrator:GridInfoRegistrator
    {
        public override string ViewName
        {
            // The name must stay equal to the strings in lanvariaGridControl and lanvariaGridView.
            get { return "lanvariaGridView"; }
        }

        public override BaseView CreateView(GridControl grid)
        {
            return new lanvariaGridView(grid);
        }

        public override BaseViewInfo CreateViewInfo(BaseView view)
        {
            // The as cast hands null to these constructors when the view is of another type.
            return new lanvariaGridViewInfo(view as lanvariaGridView);
        }

        public override BaseViewHandler CreateHandler(BaseView view)
        {
            return new lanvariaGridHandler(view as lanvariaGridView);
        }

        public override BaseViewPainter CreatePainter(BaseView view)
        {
            return new lanvariaGridPainter(view as lanvariaGridView);
        }
    }
}
