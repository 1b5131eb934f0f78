using System.Collections.Generic;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace galriTra.Controls
{
    /// <summary>
    /// Column collection whose new columns are always lanvariaGridColumn, so the typed indexers
    /// below return non-null for columns it created.
    /// </summary>
    public class lanvariaGridColumnCollection:GridColumnCollection
    {
        public lanvariaGridColumnCollection(ColumnView view):base(view){}

        /// <summary>
        /// Called by the base collection whenever it needs a fresh column instance.
        /// </summary>
        protected override GridColumn CreateColumn()
        {
            return new lanvariaGridColumn();
        }

        /// <summary>
        /// A column added from elsewhere that is not a lanvariaGridColumn comes back as null here.
        /// </summary>
        public new lanvariaGridColumn this[int i]
        {
            get { return base[i] as lanvariaGridColumn;}
        }

        public new lanvariaGridColumn this[string fieldName]
        {
            get { return base[fieldName] as lanvariaGridColumn; }
        }

        public void AddRange(lanvariaGridColumn[] columns)
        {
            base.AddRange(columns);
        }
    }
}
