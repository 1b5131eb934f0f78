/*
 * Grid control whose default view is lanvariaGridView, which it creates by name through the
 * registrator it adds to the available views.
 */
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Registrator;
using System.Windows.Forms;

namespace galriTra.Controls
{
    public class lanvariaGridControl:GridControl
    {
        protected override BaseView CreateDefaultView()
        {
            // The name must match lanvariaGridViewInfoRegistrator.ViewName, or no view is created.
            return CreateView("lanvariaGridView");
        }

        protected override void RegisterAvailableViewsCore(InfoCollection collection)
        {
            base.RegisterAvailableViewsCore(collection);
            // Base registration runs first, so the built-in views stay available beside this one.
            collection.Add(new lanvariaGridViewInfoRegistrator());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
    }
}
