/*
 * Grid view with flat, simple-bordered defaults and a color group that recolors its appearance.
 * SetColors applies the ColorGroup's entries to the border, focus and selection rows, grid lines,
 * rows and header, and a disabled grid control gets the group's disabled color in place of the
 * white and focus backgrounds. It runs when UseColorGroup is switched on, when ColorGroup changes
 * while it is on, on attaching to a grid control and on every EnabledChanged of that control. The
 * painter reads BorderColor, UseColorGroup and ColorGroup when drawing.
 */
using System;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using System.Drawing;
using DevExpress.XtraEditors.Controls;
using System.ComponentModel;
using DevExpress.XtraGrid;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;

namespace galriTra.Controls
{
    public class lanvariaGridView:GridView
    {
        /// <summary>
        /// Kept in one field so the same delegate is removed from the previous grid control and
        /// added to the new one.
        /// </summary>
        protected EventHandler h_EnabledInvoker;

        public lanvariaGridView():this(null)
        {}

        private Color m_BorderColor = Color.Black;
        private EColorGroup m_ColorGroup = EColorGroup.cgAdmin;
        private bool m_UseColorGroup = false;

        /// <summary>
        /// Sizes, flat style and no focus rectangle are set for every instance; the option changes
        /// below run only when DesignMode is true.
        /// </summary>
        public lanvariaGridView(GridControl grid)
            : base(grid)
        {
            this.BorderStyle = BorderStyles.Simple;
            ColumnPanelRowHeight = 20;
            RowHeight = 18;
            this.PaintStyleName = "Flat";
            this.FocusRectStyle = DrawFocusRectStyle.None;

            if (this.DesignMode)
            {
                this.OptionsCustomization.BeginUpdate();
                this.OptionsCustomization.AllowColumnMoving = false;
                this.OptionsCustomization.AllowFilter = false;
                this.OptionsCustomization.AllowGroup = false;
                this.OptionsCustomization.EndUpdate();

                this.OptionsBehavior.Editable = false;

                this.OptionsMenu.BeginUpdate();
                this.OptionsMenu.EnableColumnMenu = false;
                this.OptionsMenu.EnableFooterMenu = false;
                this.OptionsMenu.EnableGroupPanelMenu = false;
                this.OptionsMenu.EndUpdate();

                this.OptionsSelection.BeginUpdate();
                this.OptionsSelection.EnableAppearanceFocusedCell = false;
                this.OptionsSelection.EnableAppearanceHideSelection = false;
                this.OptionsSelection.EndUpdate();

                this.OptionsView.BeginUpdate();
                this.OptionsView.ShowIndicator = false;
                this.OptionsView.ShowHorzLines = false;
                this.OptionsView.ShowGroupPanel = false;
                this.OptionsView.ShowDetailButtons = false;
                this.OptionsView.EndUpdate();
            }

            }

        /// <summary>
        /// Must equal the registrator's ViewName and the name lanvariaGridControl passes to
        /// CreateView.
        /// </summary>
        protected override string ViewName
        {
            get
            {
                return "lanvariaGridView";
            }
    }

        /// <summary>
        /// The typed collection creates lanvariaGridColumn for each new column, which the painter's
        /// per-column settings rely on.
        /// </summary>
        protected override GridColumnCollection CreateColumnCollection()
        {
            return new lanvariaGridColumnCollection(this);
        }

        [CategoryAttribute("Appearance")]
        [DefaultValue(typeof(Color), "Black")]
        public Color BorderColor
        {
            get { return m_BorderColor; }
            // Invalidate repaints so the border, sort triangles and header bottom lines pick up
            // the new color.
            set
            {
                m_BorderColor = value;
                Invalidate();
            }
        }        

        [DefaultValue(false)]
        [CategoryAttribute("Appearance")]	
        public bool UseColorGroup 
        {
            get { return m_UseColorGroup; }
            // Switching on applies the group colors at once; switching off leaves the appearance
            // as SetColors last set it.
            set
            {
                m_UseColorGroup = value;
                if (m_UseColorGroup) SetColors();
            }
        }

        [DefaultValue(EColorGroup.cgAdmin)]
        [CategoryAttribute("Appearance")]	
        public EColorGroup ColorGroup 
        {
            get { return m_ColorGroup; }
            // A new group is applied only while UseColorGroup is on; otherwise it is just stored.
            set
            {
                m_ColorGroup = value;
                if (m_UseColorGroup) SetColors();
            }
        }

        /// <summary>
        /// Every color is read from a ClientColors table at index (int)m_ColorGroup, so each table
        /// needs an entry for every EColorGroup value.
        /// </summary>
        private void SetColors()
        {
            int clrGroup = (int)m_ColorGroup;
            BorderColor = ClientColors.c_MainColor[clrGroup];

            // enabled is true when the grid control is disabled; with no control attached it stays
            // false and the normal colors are used.
            bool enabled = false;
            if (GridControl != null)
            {
                enabled = !GridControl.Enabled;
            }

            Color disabledColor = ClientColors.c_DisabledColor[clrGroup];

            // Focused, selected and hidden-selection rows share one focus color, or the disabled
            // color.
            Appearance.FocusedRow.BackColor = enabled ? disabledColor : ClientColors.c_GridFocusedRowBackColor[clrGroup];
            Appearance.FocusedRow.Options.UseBackColor = true;

            Appearance.FocusedCell.BackColor = enabled ? disabledColor : ClientColors.c_GridFocusedRowBackColor[clrGroup]; ;
            Appearance.FocusedCell.Options.UseBackColor = true;

            Appearance.SelectedRow.BackColor = enabled ? disabledColor : ClientColors.c_GridFocusedRowBackColor[clrGroup]; ;
            Appearance.SelectedRow.Options.UseBackColor = true;

            Appearance.HideSelectionRow.BackColor = enabled ? disabledColor : ClientColors.c_GridFocusedRowBackColor[clrGroup]; ;
            Appearance.HideSelectionRow.Options.UseBackColor = true;

            Appearance.VertLine.BackColor = ClientColors.c_GridVertLineColor[clrGroup];
            Appearance.VertLine.Options.UseBackColor = true;
            Appearance.HorzLine.BackColor = ClientColors.c_GridVertLineColor[clrGroup];
            Appearance.HorzLine.Options.UseBackColor = true;

            Appearance.Row.ForeColor = Color.Black;
            Appearance.Row.Options.UseForeColor = true;

            // Empty area, rows and header go white, or the disabled color, so a disabled grid
            // shows one flat tint.
            Appearance.Empty.BackColor = (enabled ? disabledColor : Color.White);
            Appearance.Empty.Options.UseBackColor = true;

            Appearance.Row.BackColor = (enabled ? disabledColor : Color.White);
            Appearance.Row.Options.UseBackColor = true;

            Appearance.HeaderPanel.BackColor = (enabled ? disabledColor : Color.White);
            Appearance.HeaderPanel.Options.UseBackColor = true;
            Appearance.HeaderPanel.ForeColor = Color.Black;
            Appearance.HeaderPanel.Options.UseForeColor = true;

            Appearance.FocusedRow.ForeColor = Color.Black;
            Appearance.FocusedRow.Options.UseForeColor = true;

            Appearance.FocusedCell.ForeColor = Color.Black;
            Appearance.FocusedCell.Options.UseForeColor = true;

            Appearance.SelectedRow.ForeColor = Color.Black;
            Appearance.SelectedRow.Options.UseForeColor = true;
        }
        /// <summary>
        /// Moves the EnabledChanged subscription from the previous control to the new one, then
        /// recolors at once; SetColors runs here whether or not UseColorGroup is set.
        /// </summary>
        protected override void OnGridControlChanged(GridControl prevControl)
        {
            base.OnGridControlChanged(prevControl);
            if (h_EnabledInvoker == null) h_EnabledInvoker = new EventHandler(grid_EnabledChanged);
            if (prevControl != null) prevControl.EnabledChanged -= h_EnabledInvoker;
            if (GridControl != null)
            {
                GridControl.EnabledChanged += h_EnabledInvoker;
                UpdateEnabledColors();
            }
        }

        private void grid_EnabledChanged(object sender, EventArgs e)
        {
            UpdateEnabledColors();
        }

        /// <summary>
        /// Refresh needs GridControl to be set; both callers only run with a control attached.
        /// </summary>
        private void UpdateEnabledColors()
        {
            SetColors();
            GridControl.Refresh();
        }
    }
}
