using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for StandardGrid.
	/// </summary>
	public class StandardGrid : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.DataGrid				grid;
		private System.Windows.Forms.DataGridTableStyle		tableStyle;
		private System.Windows.Forms.DataGridTextBoxColumn	colDefault;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
 
		public class CDataColumn
		{
			public string						ColumnName = "";
			public string						Caption = "";
			public bool							Visible = true;
			public System.Object				Tag;
			public DataGridColumnStyle			ColumnData;
		}

		private System.EventHandler m_MappingNameChanged;
		private Hashtable m_ColumnsHash = new Hashtable();
		private ArrayList m_Columns = new ArrayList();
		private bool m_ReadOnly = false;
		private System.Drawing.Color m_MainColor = System.Drawing.Color.Empty;
		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;

		public StandardGrid()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			InitializeGridControl();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.grid = new System.Windows.Forms.DataGrid();
			this.tableStyle = new System.Windows.Forms.DataGridTableStyle();
			this.colDefault = new System.Windows.Forms.DataGridTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grid.BackgroundColor = System.Drawing.Color.White;
			this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.grid.CaptionBackColor = System.Drawing.Color.WhiteSmoke;
			this.grid.CaptionVisible = false;
			this.grid.DataMember = "";
			this.grid.GridLineColor = System.Drawing.Color.White;
			this.grid.HeaderBackColor = System.Drawing.Color.White;
			this.grid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.grid.Location = new System.Drawing.Point(1, 1);
			this.grid.Name = "grid";
			this.grid.ParentRowsBackColor = System.Drawing.Color.White;
			this.grid.PreferredColumnWidth = 80;
			this.grid.PreferredRowHeight = 19;
			this.grid.RowHeaderWidth = 20;
			this.grid.SelectionBackColor = System.Drawing.Color.IndianRed;
			this.grid.Size = new System.Drawing.Size(566, 318);
			this.grid.TabIndex = 20;
			this.grid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																							  this.tableStyle});
			// 
			// tableStyle
			// 
			this.tableStyle.DataGrid = this.grid;
			this.tableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																										  this.colDefault});
			this.tableStyle.GridLineColor = System.Drawing.Color.White;
			this.tableStyle.HeaderBackColor = System.Drawing.Color.White;
			this.tableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.tableStyle.MappingName = "";
			this.tableStyle.PreferredRowHeight = 19;
			this.tableStyle.SelectionBackColor = System.Drawing.Color.Firebrick;
			// 
			// colDefault
			// 
			this.colDefault.Format = "";
			this.colDefault.FormatInfo = null;
			this.colDefault.MappingName = "";
			this.colDefault.Width = 75;
			// 
			// StandardGrid
			// 
			this.Controls.Add(this.grid);
			this.Name = "StandardGrid";
			this.Size = new System.Drawing.Size(568, 320);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.StandardGrid_Paint);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void InitializeGridControl()
		{
			m_MappingNameChanged = new System.EventHandler(Column_MappingNameChanged);
			grid.CurrentCellChanged += new System.EventHandler(this.grid_CurrentCellChanged);

		}

		public EColorGroup ColorGroup
		{
			set
			{
				m_ColorGroup = value;
				m_MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
				tableStyle.GridLineColor = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				tableStyle.SelectionBackColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
				tableStyle.SelectionForeColor = Color.Black;
			}
			get
			{
				return m_ColorGroup; 
			}
		}
		private void Column_MappingNameChanged(object sender, EventArgs e)
		{

		}

		public bool ReadOnly
		{
			set { m_ReadOnly = value; }
			get { return m_ReadOnly; }
		}
		public ArrayList Columns
		{
			get { return m_Columns; }
			set { m_Columns = value; }
		}
		
		public void ClearColumns()
		{
			m_Columns.Clear();

			m_ColumnsHash.Clear();
			tableStyle.GridColumnStyles.Clear();
		}
		public CDataColumn AddColumn(string fieldName)
		{
			CDataColumn column = new CDataColumn();
			column.Visible = true;
			column.ColumnName = fieldName;
			column.ColumnData = null;
			column.Caption = "";

			m_Columns.Add(column);
			return column;
		}
		public void BuildSpecifiedColumns()
		{
			DataTable source = grid.DataSource as DataTable;
			if (source == null) return;

			Hashtable fast = new Hashtable();
			for (int i = 0; i < m_Columns.Count; i++)
			{
				CDataColumn column = m_Columns[i] as CDataColumn;
				fast[column.ColumnName] = column;
			}
			tableStyle.GridColumnStyles.Clear();
			m_ColumnsHash.Clear();
			for (int i = 0; i < source.Columns.Count; i++)
			{
				DataColumn dataColumn = source.Columns[i];
				string ColumnName = dataColumn.ColumnName;

				CDataColumn column = fast[ColumnName] as CDataColumn;
				if (column == null || !column.Visible) continue;

				DataGridColumnStyle GridColumn;
				if (dataColumn.DataType == typeof(bool))
				{
					GridColumn = new DataGridBoolColumn();
				}
				else
				{
					GridColumn = new DataGridTextBoxColumn();
				}
				GridColumn.MappingName = ColumnName;
				GridColumn.HeaderText = column.Caption != "" ? column.Caption : dataColumn.Caption;
				GridColumn.Alignment = HorizontalAlignment.Left;
				GridColumn.NullText = "(null)";
				GridColumn.ReadOnly = m_ReadOnly;
				GridColumn.Width = 80;

				column.ColumnData = GridColumn;
				tableStyle.GridColumnStyles.Add(GridColumn);
				m_ColumnsHash[dataColumn.ColumnName] = GridColumn;
			}
			// Bound again (through null: Mono's DataGrid binds the same table again only so) with the
			// styles built, and shown only with some: bound with none, Mono's DataGrid makes its own,
			// and its paint threw once they were swapped (a red cross).
			grid.Visible = tableStyle.GridColumnStyles.Count > 0;
			grid.DataSource = null;
			grid.DataSource = source;
		}
		public void PopulateColumns()
		{
			ClearColumns();

			DataTable source = grid.DataSource as DataTable;
			if (source == null) return;

			for (int i = 0; i < source.Columns.Count; i++)
			{
				DataColumn dataColumn = source.Columns[i];

				DataGridColumnStyle GridColumn;
				if (dataColumn.DataType == typeof(bool))
				{
					GridColumn = new DataGridBoolColumn();
				}
				else
				{
					GridColumn = new DataGridTextBoxColumn();
				}
				GridColumn.MappingName = dataColumn.ColumnName;
				GridColumn.HeaderText = dataColumn.Caption;
				GridColumn.Alignment = HorizontalAlignment.Left;
				GridColumn.NullText = "(null)";
				GridColumn.ReadOnly = m_ReadOnly;
				GridColumn.Width = 80;

				tableStyle.GridColumnStyles.Add(GridColumn);
				m_ColumnsHash[dataColumn.ColumnName] = GridColumn;

				CDataColumn column = new CDataColumn();
				column.ColumnName = dataColumn.ColumnName;
				column.ColumnData = GridColumn;
				column.Caption = dataColumn.Caption;
				column.Tag = null;
				column.Visible = true;
				m_Columns.Add(column);
			}

		}
		public object DataSource
		{
			set
			{
				DataTable table = value as DataTable;
				if (table == null)
					table = new DataTable("NULL");

				tableStyle.MappingName = table.TableName;
				grid.DataSource = table;
			}
			get
			{
				return grid.DataSource;
			}
		}

		public void RefreshDataSource()
		{
			grid.DataSource = grid.DataSource;
		}
		public void BeginDataUpdate()
		{
		}
		public void EndDataUpdate()
		{
		}
		public int FocusedRowHandle
		{
			get 
			{
				if (grid.DataSource == null)
					return -1;

				return grid.CurrentRowIndex;
			}
			set
			{
				if (grid.DataSource == null)
					return;
				
				grid.CurrentRowIndex = value;
			}
		}
		public int[] GetSelectedRows()
		{
			object DataSource = grid.DataSource;
			CurrencyManager cmanager = this.BindingContext[DataSource] as CurrencyManager;	

			int RowCount = cmanager.Count;

			ArrayList rows = new ArrayList();
			for (int i = 0; i < RowCount; i++)
			{
				if (grid.IsSelected(i))
					rows.Add(i);
			}
			int[] SelectedRows = new int[rows.Count];
			for (int i = 0; i < rows.Count; i++)
				SelectedRows[i] = (int)rows[i];

			return SelectedRows;

		}
		public DataRow[] GetSelectedDataRows()
		{
			int[] RowHandles = GetSelectedRows();
			DataRow[] rows = new DataRow[RowHandles.Length];

			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	

			for (int i = 0; i < RowHandles.Length; i++)
			{
				rows[i] = (cmanager.List[RowHandles[i]] as DataRowView).Row;
			}
			return rows;

		}
		public DataRow GetFocusedDataRow()
		{
			if (grid.DataSource == null)
				return null;

			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			if (cmanager.Position < 0 || cmanager.Count == 0)
				return null;

			return (cmanager.Current as System.Data.DataRowView).Row;
		}
		public void DeleteRow(int rowHandle)
		{
			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			if (rowHandle >=0 && rowHandle < cmanager.Count)
			{
				DataRow row = (cmanager.List[rowHandle] as System.Data.DataRowView).Row;
				row.Delete();
			}
			else
			{
				throw new ArgumentOutOfRangeException("Invalid rowHandle");
			}
		}
		public void DeleteAllRows()
		{
			DataTable table = grid.DataSource as DataTable;
			if (table == null) return;

			table.BeginLoadData();
			for (int i = table.Rows.Count - 1; i >= 0; i--)
				if (table.Rows[i].RowState != DataRowState.Deleted)
					table.Rows[i].Delete();

			table.EndLoadData();
		}
		public void DeleteSelectedRows()
		{
			DataRow[] rows = GetSelectedDataRows();
			for (int i = 0; i < rows.Length; i++)
				rows[i].Delete();
		}
		public bool IsValidRowHandle(int rowHandle)
		{
			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			if (rowHandle >=0 && rowHandle < cmanager.Count)
				return true;
			return false;
		}
		public void SetSortField(string sortfield)
		{
			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			DataView view = cmanager.List as DataView;
			if (view != null)
			{
				view.Sort = sortfield;
			}
		}
		public void AbortEditor()
		{
			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			cmanager.CancelCurrentEdit();
		}
		public void CloseEditor()
		{
			CurrencyManager cmanager = this.BindingContext[grid.DataSource] as CurrencyManager;	
			cmanager.EndCurrentEdit();
		}

		public int RowCount
		{
			get
			{
				object DataSource = grid.DataSource;
				CurrencyManager cmanager = this.BindingContext[DataSource] as CurrencyManager;	

				int RowCount = cmanager.Count;

				return RowCount;
			}
		}

		private void StandardGrid_Paint(object sender, PaintEventArgs e)
		{
			Pen pen = new Pen(m_MainColor, 1);
				
			e.Graphics.DrawRectangle(pen, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
			pen.Dispose();
		}

		private void grid_CurrentCellChanged(object sender, EventArgs e)
		{

		}
	}

	public class StandardGridColumn
	{
		public StandardGridColumn()
		{}
	}

}
