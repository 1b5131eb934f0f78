/*
 * A user control that shows two read-only DevExpress grids side by side with a one-pixel splitter
 * between them, and paints its own borders so the focused row of the left grid looks joined to the
 * right pane. All colors come from ClientColors arrays indexed by m_ColorGroup; ChangeColors
 * applies them, first in the constructor and again whenever ColorScheme is set. When the left
 * focused row changes, the handler stores it in LastFocusedRow, draws the joining seam at once,
 * repaints the splitter and raises LeftGridRowChanged. Later paints of the left grid and splitter
 * draw the same seam from LastFocusedRow. A double-click on a right-grid row raises
 * RightGridDoubleClick, and one header-drawing handler serves both views.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Columns;
using galriTra.Controls;

namespace galriTra.Controls
{
	/// <summary>
	/// Window with double grids -left and right
	/// </summary>
	public class lanvariaDoubleGrid : System.Windows.Forms.UserControl
	{
		private DevExpress.XtraGrid.GridControl LeftGrid;
		private DevExpress.XtraGrid.Views.Grid.GridView LeftView;
		private DevExpress.XtraGrid.GridControl RightGrid;
		private DevExpress.XtraGrid.Views.Grid.GridView RightView;
		private System.Windows.Forms.Splitter splitter;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Pen for the outer border lines of both grids and the splitter; ChangeColors resets its
		/// color, so it follows the current scheme.
		/// </summary>
		private Pen m_Pen;
		/// <summary>
		/// Cast to int, this value indexes every ClientColors array used below.
		/// </summary>
		EColorGroup m_ColorGroup = EColorGroup.cgManagement;
		/// <summary>
		/// Row handle of the last focused left row, or -1 until one is focused; the paint code
		/// skips negative values.
		/// </summary>
		int LastFocusedRow = -1;

		public lanvariaDoubleGrid()
		{
			InitializeComponent();

			// This color only lasts until ChangeColors below sets it again from the current group.
			m_Pen = new Pen( ClientColors.c_MainColor[1] );

			//set fonts
			Font=CGraphic.UpdateFont( LeftView.Appearance.HeaderPanel.Font,  CGraphic.DefaultFontSize );
			// This assignment replaces the previous one, so the control's Font comes from the
			// right header font.
			Font=CGraphic.UpdateFont( RightView.Appearance.HeaderPanel.Font,  CGraphic.DefaultFontSize );
			// Must run after InitializeComponent, because it writes to both views and the
			// splitter, and after m_Pen exists, because it sets m_Pen.Color.
			ChangeColors();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.LeftGrid = new DevExpress.XtraGrid.GridControl();
			this.LeftView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.RightGrid = new DevExpress.XtraGrid.GridControl();
			this.RightView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.splitter = new System.Windows.Forms.Splitter();
			((System.ComponentModel.ISupportInitialize)(this.LeftGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RightGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RightView)).BeginInit();
			this.SuspendLayout();
			// 
			// LeftGrid
			// 
			this.LeftGrid.Dock = System.Windows.Forms.DockStyle.Left;
			// 
			// 
			// 
			this.LeftGrid.EmbeddedNavigator.Name = "";
			this.LeftGrid.Location = new System.Drawing.Point(0, 0);
			this.LeftGrid.MainView = this.LeftView;
			this.LeftGrid.Name = "LeftGrid";
			this.LeftGrid.Size = new System.Drawing.Size(232, 480);
			this.LeftGrid.TabIndex = 0;
			this.LeftGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
																									this.LeftView});
			this.LeftGrid.Paint += new System.Windows.Forms.PaintEventHandler(this.LeftGrid_Paint);
			// 
			// LeftView
			// 
			this.LeftView.ActiveFilterEnabled = false;
			this.LeftView.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
			this.LeftView.Appearance.FocusedRow.Options.UseForeColor = true;
			this.LeftView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
			this.LeftView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline);
			this.LeftView.Appearance.HeaderPanel.Options.UseBackColor = true;
			this.LeftView.Appearance.HeaderPanel.Options.UseFont = true;
			this.LeftView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.LeftView.ColumnPanelRowHeight = 20;
			this.LeftView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
			this.LeftView.GridControl = this.LeftGrid;
			this.LeftView.Name = "LeftView";
			this.LeftView.OptionsBehavior.Editable = false;
			this.LeftView.OptionsCustomization.AllowColumnMoving = false;
			this.LeftView.OptionsCustomization.AllowFilter = false;
			this.LeftView.OptionsCustomization.AllowGroup = false;
			this.LeftView.OptionsDetail.ShowDetailTabs = false;
			this.LeftView.OptionsMenu.EnableColumnMenu = false;
			this.LeftView.OptionsMenu.EnableFooterMenu = false;
			this.LeftView.OptionsMenu.EnableGroupPanelMenu = false;
			this.LeftView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.LeftView.OptionsSelection.EnableAppearanceHideSelection = false;
			this.LeftView.OptionsView.ShowDetailButtons = false;
			this.LeftView.OptionsView.ShowGroupPanel = false;
			this.LeftView.OptionsView.ShowHorzLines = false;
			this.LeftView.OptionsView.ShowIndicator = false;
			this.LeftView.OptionsView.ShowVertLines = false;
			this.LeftView.PaintStyleName = "Flat";
			this.LeftView.RowHeight = 18;
			this.LeftView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowOnlyInEditor;
			this.LeftView.CustomDrawColumnHeader += new DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventHandler(this.LeftView_CustomDrawColumnHeader);
			this.LeftView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.LeftView_FocusedRowChanged);
			// 
			// RightGrid
			// 
			this.RightGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// 
			// 
			this.RightGrid.EmbeddedNavigator.Name = "";
			this.RightGrid.Location = new System.Drawing.Point(233, 0);
			this.RightGrid.MainView = this.RightView;
			this.RightGrid.Name = "RightGrid";
			this.RightGrid.Size = new System.Drawing.Size(407, 480);
			this.RightGrid.TabIndex = 1;
			this.RightGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
																									  this.RightView});
			this.RightGrid.Paint += new System.Windows.Forms.PaintEventHandler(this.RightGrid_Paint);
			// 
			// RightView
			// 
			this.RightView.ActiveFilterEnabled = false;
			this.RightView.Appearance.Empty.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.RightView.Appearance.Empty.Options.UseBackColor = true;
			this.RightView.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(224)), ((System.Byte)(192)));
			this.RightView.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
			this.RightView.Appearance.FocusedRow.Options.UseBackColor = true;
			this.RightView.Appearance.FocusedRow.Options.UseForeColor = true;
			this.RightView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.RightView.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline);
			this.RightView.Appearance.HeaderPanel.Options.UseBackColor = true;
			this.RightView.Appearance.HeaderPanel.Options.UseFont = true;
			this.RightView.Appearance.Row.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.RightView.Appearance.Row.Options.UseBackColor = true;
			this.RightView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.RightView.ColumnPanelRowHeight = 20;
			this.RightView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
			this.RightView.GridControl = this.RightGrid;
			this.RightView.Name = "RightView";
			this.RightView.OptionsBehavior.AutoPopulateColumns = false;
			this.RightView.OptionsBehavior.AutoSelectAllInEditor = false;
			this.RightView.OptionsBehavior.AutoUpdateTotalSummary = false;
			this.RightView.OptionsBehavior.Editable = false;
			this.RightView.OptionsCustomization.AllowColumnMoving = false;
			this.RightView.OptionsCustomization.AllowFilter = false;
			this.RightView.OptionsCustomization.AllowGroup = false;
			this.RightView.OptionsDetail.AllowZoomDetail = false;
			this.RightView.OptionsDetail.ShowDetailTabs = false;
			this.RightView.OptionsMenu.EnableColumnMenu = false;
			this.RightView.OptionsMenu.EnableFooterMenu = false;
			this.RightView.OptionsMenu.EnableGroupPanelMenu = false;
			this.RightView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.RightView.OptionsSelection.EnableAppearanceHideSelection = false;
			this.RightView.OptionsView.ShowDetailButtons = false;
			this.RightView.OptionsView.ShowFilterPanel = false;
			this.RightView.OptionsView.ShowGroupPanel = false;
			this.RightView.OptionsView.ShowHorzLines = false;
			this.RightView.OptionsView.ShowIndicator = false;
			this.RightView.OptionsView.ShowVertLines = false;
			this.RightView.PaintStyleName = "Flat";
			this.RightView.RowHeight = 18;
			this.RightView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowOnlyInEditor;
			this.RightView.CustomDrawColumnHeader += new DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventHandler(this.LeftView_CustomDrawColumnHeader);
			this.RightView.DoubleClick += new System.EventHandler(this.RightView_DoubleClick);
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.splitter.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this.splitter.Location = new System.Drawing.Point(232, 0);
			this.splitter.MinExtra = 200;
			this.splitter.MinSize = 200;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(1, 480);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			this.splitter.Paint += new System.Windows.Forms.PaintEventHandler(this.splitter_Paint);
			// 
			// lanvariaDoubleGrid
			// 
			this.Controls.Add(this.RightGrid);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.LeftGrid);
			this.Name = "lanvariaDoubleGrid";
			this.Size = new System.Drawing.Size(640, 480);
			((System.ComponentModel.ISupportInitialize)(this.LeftGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RightGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RightView)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The same background color fills the left focused row and the right rows, empty area and
		/// header, so the selected left row seems to continue into the right pane.
		/// </summary>
		private void ChangeColors()
		{
			int l_Group = (int)m_ColorGroup;
			m_Pen.Color = ClientColors.c_MainColor[l_Group];
			Color l_BackgroundMainColor = ClientColors.c_GridMainColumnBackColor[l_Group];

			LeftView.Appearance.FocusedRow.BackColor = l_BackgroundMainColor;
			LeftView.Appearance.VertLine.BackColor = ClientColors.c_GridVertLineColor[l_Group];
			RightView.Appearance.FocusedRow.BackColor = ClientColors.c_GridFocusedRowBackColor[l_Group];
			RightView.Appearance.VertLine.BackColor = ClientColors.c_GridVertLineColor[l_Group];

			RightView.Appearance.Row.BackColor = l_BackgroundMainColor;
			RightView.Appearance.Empty.BackColor = l_BackgroundMainColor;
			RightView.Appearance.HeaderPanel.BackColor = l_BackgroundMainColor;
			splitter.BackColor = ClientColors.c_GridVertLineColor[l_Group];
		}

		///<summary>
		///Grid in the left window
		///</summary>
		public GridView LeftGridView
		{
			get{ return LeftView; }
		}

		/// <summary>
		/// Grid in the right window
		/// </summary>
		public GridView RightGridView
		{
			get{ return RightView; }
		}
		/// <summary>
		/// Event that watches when grid's focused row changes
		/// </summary>
		public event EventHandler LeftGridRowChanged;

		/// <summary>
		/// Gets or sets std color scheme
		/// </summary>
		public EColorGroup ColorScheme
		{
			set
			{
				m_ColorGroup = value;
				ChangeColors();
			}
			get
			{
				return m_ColorGroup;
			}
		}
		/// <summary>
		/// Event onDoubleClick in operators grid
		/// </summary>
		public event EventHandler RightGridDoubleClick;

		#region Painting
		/// <summary>
		/// Bounds come from the view's current layout, so a row scrolled out of sight gives
		/// Rectangle.Empty, which callers use as the skip-drawing case.
		/// </summary>
		private Rectangle GetCellRect(GridView view, int rowHandle, GridColumn column)
		{
			GridViewInfo viewInfo = view.GetViewInfo() as GridViewInfo;
			GridCellInfo cell = viewInfo.GetGridCellInfo(rowHandle, column.AbsoluteIndex);
			if (cell != null)
				return cell.Bounds;
			return Rectangle.Empty;
		}

		/// <summary>
		/// Runs after the grid draws itself. It adds column separators, lines above and below the
		/// focused row, a right edge that is white except for a gap at the saved row, and finally
		/// the top, left and bottom border.
		/// </summary>
		private void LeftGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			GridControl grid = sender as GridControl;
			if( grid == null )
				return;
			try
			{
				GridView view = grid.MainView as GridView;
				if( view != null )
				{
					GridViewInfo info = view.GetViewInfo() as GridViewInfo;

					using( Pen l_Dpen = new Pen( view.Appearance.VertLine.BackColor ) )
					{
						// Stopping at Count - 1 leaves out the line after the last column, where
						// the border goes.
						for( int i = 0; i < view.VisibleColumns.Count - 1; i++ )
						{
							GridColumnInfoArgs cell = info.ColumnsInfo[view.VisibleColumns[i]];
							if( cell != null )
								e.Graphics.DrawLine( l_Dpen, cell.Bounds.Right, e.ClipRectangle.Top, cell.Bounds.Right, e.ClipRectangle.Bottom );
						}
						//draw a horizontal line under the selected item
						int idx = view.FocusedRowHandle;
						// A negative focused handle means no data row is focused, so no row lines
						// are drawn.
						if( ( idx >= 0 ) && ( view.VisibleColumns.Count > 0 ) )
						{
							Rectangle rect = GetCellRect( view, idx, view.VisibleColumns[0] );
							e.Graphics.DrawLine( l_Dpen, e.ClipRectangle.Left, rect.Top, e.ClipRectangle.Right, rect.Top );
							e.Graphics.DrawLine( l_Dpen, e.ClipRectangle.Left, rect.Bottom - 1, e.ClipRectangle.Right, rect.Bottom - 1 );
						}
					}
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( "lanvariaDoubleGrid", ex );
			}

			// Shrinking by one makes Right and Bottom the last pixels inside the client area; a
			// 232x480 grid gives Right 231 and Bottom 479.
			Rectangle l_ControlArea = grid.ClientRectangle;
			l_ControlArea.Width -= 1;
			l_ControlArea.Height -= 1;

			using( Pen p1 = new Pen( Color.White ) )
				using( Pen p2 = new Pen( ClientColors.c_GridVertLineColor[(int)m_ColorGroup] ) )
				{
					Rectangle l_SelectedRect = Rectangle.Empty;
					if( ( LastFocusedRow >= 0 ) && ( LeftView.VisibleColumns.Count > 0 ) )
						l_SelectedRect = GetCellRect( LeftView, LastFocusedRow, LeftView.VisibleColumns[0] );

					int l_SelectedPos = LeftView.GetVisibleIndex( LastFocusedRow );
					int l_TopPos = LeftView.TopRowIndex;

					// White covers the right edge except its top and bottom pixels.
					e.Graphics.DrawLine( p1, l_ControlArea.Right, l_ControlArea.Top + 1, l_ControlArea.Right, l_ControlArea.Bottom - 1 );
					if( !l_SelectedRect.Equals( Rectangle.Empty ) )
					{
						// The row's span is drawn in the separator color, and then the same pen,
						// recolored, overdraws all but one pixel at each end, so only small
						// corners remain.
						e.Graphics.DrawLine( p2, l_ControlArea.Right, l_SelectedRect.Top, l_ControlArea.Right, l_SelectedRect.Bottom - 1 );
						p2.Color = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
						e.Graphics.DrawLine( p2, l_ControlArea.Right, l_SelectedRect.Top + 1, l_ControlArea.Right, l_SelectedRect.Bottom - 2 );
					}
				}
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Right, l_ControlArea.Top, l_ControlArea.Left, l_ControlArea.Top );
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Left, l_ControlArea.Top, l_ControlArea.Left, l_ControlArea.Bottom );
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Left, l_ControlArea.Bottom, l_ControlArea.Right, l_ControlArea.Bottom );

		}

		/// <summary>
		/// Separators are placed from summed VisibleWidth values, not from view info; widths 100,
		/// 80 and 60 give lines at x 99 and 179, and lines outside the clip area are skipped.
		/// </summary>
		private void RightGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				GridView view = ( sender as GridControl ).MainView as GridView;

				if( view != null )
				{
					int l_CurPos = 0;
					using( Pen l_Pen = new Pen( view.Appearance.VertLine.BackColor ) )
					{
						for( int i = 0; i < view.VisibleColumns.Count - 1; i++ )
						{
							l_CurPos += view.VisibleColumns[i].VisibleWidth;
							if( ( l_CurPos < e.ClipRectangle.Left ) || ( l_CurPos > e.ClipRectangle.Right ) )
								continue;
							e.Graphics.DrawLine( l_Pen, l_CurPos - 1, e.ClipRectangle.Top, l_CurPos - 1, e.ClipRectangle.Bottom );
						}
					}
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( "lanvariaDoubleGrid", ex );
			}
			Rectangle l_ControlArea = ( sender as GridControl ).ClientRectangle;
			l_ControlArea.Width -= 1;
			l_ControlArea.Height -= 1;
			
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Left, l_ControlArea.Top, l_ControlArea.Right, l_ControlArea.Top );//top
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Right, l_ControlArea.Top, l_ControlArea.Right, l_ControlArea.Bottom );//right
			e.Graphics.DrawLine( m_Pen, l_ControlArea.Left, l_ControlArea.Bottom, l_ControlArea.Right, l_ControlArea.Bottom );//bottom
			// The left edge uses the main background color so it blends with the splitter gap at
			// the focused row.
			using( Pen p1 = new Pen( ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup] ) )
				e.Graphics.DrawLine( p1, l_ControlArea.Left, l_ControlArea.Top + 1, l_ControlArea.Left, l_ControlArea.Bottom - 1 );//left


		}
		#endregion

		/// <summary>
		/// Handles headers for both views and suppresses default drawing through e.Handled. The
		/// caption gets 4 px left padding and 8 px less width, or 18 px less when sorted; for a 100
		/// px sorted header that is 82 px, with the sort triangle in the rightmost 16 px.
		/// </summary>
		private void LeftView_CustomDrawColumnHeader(object sender, DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventArgs e)
		{
			if( e.Column == null )
			{
				// A null column is the empty header area beyond the columns, and it is left
				// undrawn.
				e.Handled = true;
				return;
			}

			e.Graphics.FillRectangle( e.Cache.GetSolidBrush( e.Appearance.BackColor ), e.Bounds );
			bool l_AreSortIndicators = !( e.Column.SortOrder == DevExpress.Data.ColumnSortOrder.None );

			Rectangle r = e.Bounds;
			int wdth = r.Width - 8;

			if( l_AreSortIndicators )
				wdth -= 10;

			Color clrText = ( e.Appearance.ForeColor != Color.Empty ? e.Appearance.ForeColor : Color.FromKnownColor( KnownColor.ControlText ) );

			e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
			r = e.Bounds;
			r.X += 4;
			// This is an absolute Y, not an offset from e.Bounds.Y.
			r.Y = 2; //to center vertically
			r.Width = wdth;
			if( e.Column.OptionsColumn.ShowCaption )
				e.Graphics.DrawString( e.Column.Caption, e.Appearance.Font, e.Cache.GetSolidBrush( clrText ), r, ClientStatic.SF_NearNear_dots );
			//restore the rendering hint
			e.Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;

			r = e.Bounds;
			if( l_AreSortIndicators )
			{
				r.X = r.Right - 16;
				r.Width = 16;
				Image img;
				if( e.Column.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending )
					img = CGraphic.GetTriangePicture( true, m_ColorGroup );
				else
					img = CGraphic.GetTriangePicture( false, m_ColorGroup );
				e.Graphics.DrawImage( img, r.X, r.Y + 2 );
			}

			e.Handled = true;

		}

		/// <summary>
		/// Draws through a Graphics taken from the splitter's window. The splitter is one pixel
		/// wide, so x 0 is its whole width. The focused row's span is overdrawn in the background
		/// color to open the seam.
		/// </summary>
		private void splitter_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen l_BlackPen = new Pen( ClientColors.c_GridVertLineColor[(int)m_ColorGroup] );

			Graphics g = Graphics.FromHwnd( splitter.Handle );

			g.DrawLine( l_BlackPen, 0, 1, 0, splitter.Bottom - 2 );
			// Bottom and Right are parent coordinates; at Y 0, Bottom equals the height, so Bottom
			// - 1 is the last row.
			g.DrawLine( m_Pen, 0, splitter.Bottom - 1, splitter.Right, splitter.Bottom - 1 );

			g.DrawLine( m_Pen, 0, 0, splitter.Right, 0 );

			l_BlackPen.Color = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];

			int idx = LastFocusedRow;
			if( ( idx >= 0 ) && ( LeftView.VisibleColumns.Count > 0 ) )
			{
				Rectangle rect = GetCellRect( LeftView, idx, LeftView.VisibleColumns[0] );
				idx = LeftView.GetVisibleIndex( idx ) - LeftView.TopRowIndex;
				g.DrawLine( l_BlackPen, 0, rect.Top + 1, 0, rect.Bottom - 2 );
			}

			l_BlackPen.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Only nonnegative handles are stored and drawn. After drawing the seam directly on the
		/// grid window, the splitter is refreshed so it repaints with the new row.
		/// LeftGridRowChanged is then raised with a null sender and null arguments.
		/// </summary>
		private void LeftView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
		{
			if( e.FocusedRowHandle >= 0 )
			{
				Graphics g = Graphics.FromHwnd( LeftGrid.Handle );

				LastFocusedRow = e.FocusedRowHandle;

				Rectangle fRect = LeftGrid.ClientRectangle;
				fRect.Width -= 1;
				fRect.Height -= 1;

				Pen p1 = new Pen( Color.White );

				Pen p2 = new Pen( ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup] );
				
				// Restores white along the right edge, erasing the gap of the previously focused
				// row.
				g.DrawLine( p1, fRect.Right, fRect.Top+1, fRect.Right, fRect.Bottom-1 );


				int idx = LastFocusedRow;
				if( ( idx >= 0 ) && ( LeftView.VisibleColumns.Count > 0 ) )
				{
					Rectangle rect = GetCellRect( LeftView, idx, LeftView.VisibleColumns[0] );
					idx = LeftView.GetVisibleIndex( idx ) - LeftView.TopRowIndex;
					g.DrawLine( p2, fRect.Right, rect.Top, fRect.Right, rect.Bottom - 1 );
					p2.Color = LeftView.Appearance.VertLine.BackColor;
					// Short ticks at the top and bottom of the gap join the focused row's lines to
					// the edge.
					g.DrawLine( p2, fRect.Right - 1, rect.Top, fRect.Right, rect.Top );
					g.DrawLine( p2, fRect.Right - 1, rect.Bottom - 1, fRect.Right, rect.Bottom - 1 );
				}

				g.Dispose();
				p1.Dispose();
				p2.Dispose();
				// Refresh repaints the splitter at once, and splitter_Paint reads the updated
				// LastFocusedRow.
				splitter.Refresh();
				if( LeftGridRowChanged != null )
					LeftGridRowChanged( null, null );
			}
		}

		/// <summary>
		/// Only left-button double-clicks count. The current cursor position, converted to grid
		/// coordinates, is hit-tested, so clicks on headers or empty space raise nothing; the
		/// original sender and arguments are passed on.
		/// </summary>
		private void RightView_DoubleClick(object sender, EventArgs e)
		{
			if( ( e as MouseEventArgs ).Button == System.Windows.Forms.MouseButtons.Left )
			{
				Point pt = RightGrid.PointToClient( System.Windows.Forms.Control.MousePosition );
				DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo l_Info = RightView.CalcHitInfo( pt );
				if( ( l_Info.InRow ) && ( RightGridDoubleClick != null ) )
					RightGridDoubleClick( sender, e );
			}
		}
	}
}
