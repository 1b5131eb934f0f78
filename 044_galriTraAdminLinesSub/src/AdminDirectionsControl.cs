/*
 * Shows all call routes in a grid and reports double-clicks on it to subscribers. The constructor
 * builds the designer controls, then the grid columns, then the localized captions, in that order
 * because each step uses what the one before created. ClientShow reloads the routes from
 * ClientStatic.CP and tries to keep the same route focused, matching it by Id. SelectedCR returns
 * the focused route, and the Enabled column is drawn by hand as a small green or grey rounded
 * square.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria;

namespace galriTra.Admin.Lines.Sub
{
	/// <summary>
	/// Summary description for AdminDirectionsControl.
	/// </summary>
	public class AdminDirectionsControl : System.Windows.Forms.UserControl, IClientControl
	{
		/// <summary>
		/// Backing delegate for DblClick. The add and remove accessors are marked Synchronized, so
		/// they lock on the instance and concurrent subscribers do not overwrite each other's
		/// changes.
		/// </summary>
		private DblClickHandler m_DblClick;

		public event DblClickHandler DblClick
        {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_DblClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_DblClick -= value;
			}
		}

        /// <summary>
        /// The delegate carries no row data, so a handler has to read SelectedCR to find out which
        /// route was double-clicked.
        /// </summary>
        public delegate void DblClickHandler();
		private class DirectionSource
		{
			private string _Caption;
			public string Caption
			{
				get{return _Caption;}
				set{_Caption = value;}
			}
			
			private string _LineCount;
			public string LineCount
			{
				get{return _LineCount;}
				set{_LineCount = value;}
			}
			private string _Direction;
			public string Direction
			{
				get{return _Direction;}
				set{_Direction = value;}
			}
		}

		//---oGrid controls
		galriTra.Controls.lanvariaGridUI gridItems;
		galriTra.Controls.lanvariaLabel lblList;
		galriTra.Controls.OGrid2.CDataColumn colId;
		galriTra.Controls.OGrid2.CDataColumn colEnabled;
		galriTra.Controls.OGrid2.CDataColumn colCaption;
		galriTra.Controls.OGrid2.CDataColumn colCode;
		galriTra.Controls.OGrid2.CDataColumn colLineCount;
		galriTra.Controls.OGrid2.CDataColumn colDirection;
		//---

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Prefix for localization keys; SetLanguage appends suffixes such as "labels.routelist" to
		/// it.
		/// </summary>
		static string m_LangPref = "cli.modules.admin.lines.";

		/// <summary>
		/// The order matters: InitializeComponent creates gridItems, InitializeGridControl attaches
		/// columns to it, and SetLanguage sets those columns' captions. The ColorGroup set here
		/// overrides the cgBlack that the designer code sets.
		/// </summary>
		public AdminDirectionsControl()
		{
			this.InitializeComponent();
			this.InitializeGridControl();
			this.SetLanguage();

            gridItems.ColorGroup = galriTra.Controls.EColorGroup.cgRed;
		}

		private void InitializeGridControl()
		{
			// The Id column is hidden, but RefreshLines searches it to find the previously focused
			// route again after a reload.
			colId = new galriTra.Controls.OGrid2.CDataColumn();
			colId.Caption = "";
			colId.FieldName = "Id";
			colId.Width = 40;
			colId.Visible = false;

			colEnabled = new galriTra.Controls.OGrid2.CDataColumn();
			colEnabled.Caption = "";
			// The empty FieldName binds no data; gridItems_CustomDrawCell paints this column's
			// whole content.
			colEnabled.FieldName = "";
			colEnabled.Width = 40;

			colCaption = new galriTra.Controls.OGrid2.CDataColumn();
			colCaption.Caption = "";
			colCaption.FieldName = "Name";
			colCaption.HighLighted = true;
			colCaption.Width = 200;

			colCode = new galriTra.Controls.OGrid2.CDataColumn();
			colCode.Caption = "";
			colCode.FieldName = "RouteCode";
			colCode.Width = 200;

			colLineCount = new galriTra.Controls.OGrid2.CDataColumn();
			colLineCount.Caption = "";
			colLineCount.FieldName = "LineCount";
			colLineCount.Width = 200;

			colDirection = new galriTra.Controls.OGrid2.CDataColumn();
			colDirection.Caption = "";
			colDirection.FieldName = "Direction";
			colDirection.Width = 200;

			this.gridItems.DoubleClick += new EventHandler(this.gridItems_DoubleClick);
			this.gridItems.CustomDrawCell+=new galriTra.Controls.OGrid2.CustomDrawHandler(gridItems_CustomDrawCell);
			// Replaces the empty column array set by the designer, and the array order is the
			// order the columns appear in.
			this.gridItems.Columns = new  galriTra.Controls.OGrid2.CDataColumn[] {this.colId,
																							   this.colEnabled,
																							   this.colCaption,
																							   this.colCode,
																							   this.colLineCount,
																							   this.colDirection};
			this.gridItems.SortColumn(colCaption, true);
		}
	
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.gridItems = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(124, 16);
			this.lblList.TabIndex = 2;
			this.lblList.Text = "#Список направлений:";
			// 
			// gridItems
			// 
			this.gridItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridItems.BackColor = System.Drawing.Color.White;
			this.gridItems.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridItems.BorderWidth = 1;
			this.gridItems.ColorGroup = galriTra.Controls.EColorGroup.cgBlack;
			this.gridItems.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridItems.DataSource = null;
            this.gridItems.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridItems.HeaderHeight = 22;
            this.gridItems.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.gridItems.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridItems.LoadColumnWidthFromRegistry = true;
            this.gridItems.Location = new System.Drawing.Point(16, 32);
			this.gridItems.Name = "gridItems";
            this.gridItems.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.gridItems.Size = new System.Drawing.Size(664, 328);
            this.gridItems.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.gridItems.TabIndex = 15;
			this.gridItems.Text = "oGrid1";
			// 
			// AdminDirectionsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblList);
			this.Controls.Add(this.gridItems);
			this.Name = "AdminDirectionsControl";
			this.Size = new System.Drawing.Size(696, 368);
			this.ResumeLayout(false);
			
		}
		#endregion

		private void SetLanguage()
		{
			// Each Lang.Get call takes a key and a fallback text. colId and colEnabled are not set
			// here, so their captions stay empty.
			lblList.Text = Lang.Get(m_LangPref + "labels.routelist", "Список направлений:");

			colCaption.Caption = Lang.Get(m_LangPref + "table.routename", "Название");
			colLineCount.Caption = Lang.Get(m_LangPref + "table.linecount", "Кол-во линий");
			colDirection.Caption = Lang.Get(m_LangPref + "table.rule", "Правило");
			colCode.Caption = Lang.Get(m_LangPref + "table.code", "Код");
		}

		/// <summary>
		/// The route list is fetched again every time the control is shown. ClientHide does
		/// nothing.
		/// </summary>
		public void ClientShow()
		{
			RefreshLines();
		}

		public void ClientHide()
		{

		}

		public void ChangeFocus()
		{
			// A handle of -1 removes the focus, so SelectedCR returns null after this call.
			gridItems.FocusedRowHandle = -1;
		}

		/// <summary>
		/// Example: route Id 7 is focused at handle 3, and after the reload a new route sorts above
		/// it, so LocateByValue finds it at handle 4. If route 7 is gone, the old handle 3 is used
		/// if it is still valid.
		/// </summary>
		public void RefreshLines()
		{
			CCallRouteCollection coll = ClientStatic.CP.Admin_CallRoutes_GetAll();
			
			// BeginUpdate and EndUpdate bracket the DataSource swap and the refocus step.
			gridItems.BeginUpdate();

			CCallRoute o = null;
			
			int targethandle = gridItems.FocusedRowHandle;
			if (gridItems.IsValidRowHandle(targethandle))
			{
				// The focused route is captured before DataSource is replaced, because afterwards
				// handles refer to rows of the new collection.
				o = gridItems.GetRow(targethandle) as CCallRoute;
			}

			gridItems.DataSource = coll;

			if (o != null)
			{
				// The search starts at row 0 and matches the route's Id in the hidden colId
				// column.
				int i = gridItems.LocateByValue(0, colId, o.Id);
				if (gridItems.IsValidRowHandle(i))
				{
					targethandle = i;
				}
			}

			if (gridItems.IsValidRowHandle(targethandle))
			{
				gridItems.SetFocusedRowHandleAndScroll(targethandle);
			}

			gridItems.EndUpdate();
		}
	
		private void gridItems_Load(object sender, System.EventArgs e)
		{
			this.RefreshLines();
		}

		private void gridItems_DoubleClick(object sender, System.EventArgs e)
		{
			if (m_DblClick != null)
			{
                m_DblClick();
			}
		}

		public CCallRoute SelectedCR
		{
			get
			{
				// A negative handle means no row is focused. The direct cast assumes every row is
				// a CCallRoute.
				if (gridItems.FocusedRowHandle >= 0)
					return (CCallRoute)gridItems.GetRow(gridItems.FocusedRowHandle);
				return null;
			}
		}

		private void gridItems_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
            // Only the Enabled column is custom-drawn; every other cell keeps its default drawing.
            if (e.Column == colEnabled)
			{
				e.DisplayText = "";
				int size = 8;
				// The marker is centred in the cell: a 40-pixel-wide cell gives x = Left + (40 -
				// 8) / 2 = Left + 16.
				int x = e.Bounds.Left + ((e.Bounds.Width-size) / 2);
				int y = e.Bounds.Top + ((e.Bounds.Height-size) / 2);

				System.Drawing.SolidBrush brush;
				if (((CCallRoute)gridItems.GetRow(e.RowHandle)).Enabled)
                    brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(127, 196, 32));
                else
                    brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(196, 196, 196));

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();

                float roundRadius = 1.5f;
                gp.Reset();
                // The four quarter arcs of radius 1.5 round the corners of the 8x8 square, and
                // CloseFigure joins them with straight edges.
                gp.AddArc(x, y, 2 * roundRadius, 2 * roundRadius, 180, 90);
                gp.AddArc(x - 2 * roundRadius + size, y, 2 * roundRadius, 2 * roundRadius, 270, 90);
                gp.AddArc(x - 2 * roundRadius + size, y - 2 * roundRadius + size, 2 * roundRadius, 2 * roundRadius, 0, 90);
                gp.AddArc(x, y - 2 * roundRadius + size, 2 * roundRadius, 2 * roundRadius, 90, 90);
                gp.CloseFigure();

                e.Graphics.FillPath(brush, gp);
                // The path and brush are created for each painted cell, so both are disposed here
                // after the fill.
                gp.Dispose();

                brush.Dispose();
			}
		}
	}
}
