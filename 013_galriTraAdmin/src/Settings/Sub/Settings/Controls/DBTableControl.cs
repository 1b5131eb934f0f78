/*
 * Shows one database table, named by TableName, in an editable grid inside a settings page, and
 * writes the edited table back. Loading waits until the control has been loaded and is visible;
 * m_IsLoaded and m_IsFilled track this, and SaveToDB reloads after a successful write. Columns are
 * built from the fetched DataTable and shaped by four hashtables keyed by lowercased column name:
 * caption, width, visibility and editor. For columns that have an editor,
 * gridTable_CustomUnboundColumnData translates between raw cell values and the display text of
 * combo items. CComboTextBool is such a combo item, pairing a bool with its captions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class DBTableControl : UserControl, ISettingItem
	{
		private Container components = null;
		private galriTra.Controls.lanvariaBevel Bevel;
		private galriTra.Controls.lanvariaLabel lHeader;
		private galriTra.Controls.lanvariaButton btnAdd;
		private galriTra.Controls.lanvariaButton btnDelete;
		private galriTra.Controls.lanvariaGridUI gridTable;
		protected EColorGroup m_ColorGroup;

		static readonly string m_LangPref = "cli.modules.admin.settings.dbtable.";

		/// <summary>
		/// Empty by default; it must be set through TableName before the first fill, because
		/// internal_Refresh and SaveToDB pass it to the server as is.
		/// </summary>
		string m_TableName = "";
		/// <summary>
		/// Values are a caption string, a boxed int width, a boxed bool visibility, and an
		/// IRepositoryItem editor. Lookups always lowercase the column name, so a key with capitals
		/// never matches.
		/// </summary>
		Hashtable m_ColumnCaptions = new Hashtable();
		Hashtable m_ColumnWidths = new Hashtable();
		Hashtable m_ColumnVisible = new Hashtable();
		Hashtable m_ColumnEditors = new Hashtable();

		/// <summary>
		/// Becomes true only after a fill succeeds; ReloadFromDB clears it while the control is
		/// hidden, so the next Load or show fetches again.
		/// </summary>
		bool m_IsFilled;
		bool m_IsLoaded;

		// Редакторы
		galriTra.Controls.ORepositoryItemTextBox txtEdit;

		/// <summary>
		/// InitializeComponent must run first so the buttons and grid exist before
		/// InitializeGridControl subscribes to the grid and creates txtEdit, which the color lines
		/// below then use.
		/// </summary>
		public DBTableControl(EColorGroup cg)
		{
			InitializeComponent();

			// грид
			InitializeGridControl();
			
			SetLanguage();

			// задаем цветовую схему
			m_ColorGroup = cg;

			btnAdd.UseColorGroup = true;
			btnAdd.ColorGroup = cg;
			btnDelete.UseColorGroup = true;
			btnDelete.ColorGroup = cg;
			gridTable.ColorGroup = cg;
			txtEdit.ColorGroup = cg;
		}

		void InitializeGridControl()
		{
			// настраиваем редакторы...
			txtEdit = new galriTra.Controls.ORepositoryItemTextBox();

			gridTable.CustomUnboundColumnData += new galriTra.Controls.OGrid2.CustomColumnDataEventHandler(gridTable_CustomUnboundColumnData);
		}

		/// <summary>
		/// Освобождение ресурсов
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Код, автоматически создаваемый конструктором компонентов

		/// <summary>
		/// Обязательная процедура для поддержки конструктора - не изменяйте
		/// содержимое данной процедуры при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnAdd = new galriTra.Controls.lanvariaButton();
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.lHeader = new galriTra.Controls.lanvariaLabel();
			this.btnDelete = new galriTra.Controls.lanvariaButton();
			this.gridTable = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAdd.Image = null;
			this.btnAdd.Location = new System.Drawing.Point(560, 24);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ShowFocusRect = true;
			this.btnAdd.Size = new System.Drawing.Size(88, 24);
			this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "#Добавить";
			this.btnAdd.UseColorGroup = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 0);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(642, 4);
			this.Bevel.TabIndex = 5;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// lHeader
			// 
			this.lHeader.AutoSize = true;
			this.lHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lHeader.ForeColor = System.Drawing.Color.Black;
			this.lHeader.Location = new System.Drawing.Point(7, 8);
			this.lHeader.Name = "lHeader";
			this.lHeader.Size = new System.Drawing.Size(222, 16);
			this.lHeader.TabIndex = 4;
			this.lHeader.Text = "#Список предустановленных перерывов:";
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnDelete.BackColor3 = System.Drawing.Color.White;
			this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDelete.Image = null;
			this.btnDelete.Location = new System.Drawing.Point(560, 56);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.ShowFocusRect = true;
			this.btnDelete.Size = new System.Drawing.Size(88, 24);
			this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDelete.TabIndex = 2;
			this.btnDelete.Text = "#Удалить";
			this.btnDelete.UseColorGroup = false;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// gridTable
			// 
			this.gridTable.AllowSort = true;
			this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(7, 24);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
			this.gridTable.Size = new System.Drawing.Size(545, 168);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.gridTable.TabIndex = 22;
			// 
			// DBTableControl
			// 
			this.Controls.Add(this.gridTable);
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lHeader);
			this.Controls.Add(this.btnDelete);
			this.Name = "DBTableControl";
			this.Size = new System.Drawing.Size(656, 192);
			this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
			this.Load += new System.EventHandler(this.this_Load);
			this.ResumeLayout(false);
		}

		#endregion

		void SetLanguage()
		{
			lHeader.Text = Lang.Get(m_LangPref + "list", "Список предустановленных перерывов:");
			btnAdd.Text = Lang.Get(m_LangPref + "add", "Добавить");
			btnDelete.Text = Lang.Get(m_LangPref + "delete", "Удалить");
		}

		/// <summary>
		/// VisibleChanged can fill the grid before Load, so Load refills only when that has not
		/// already happened.
		/// </summary>
		private void this_Load(object sender, EventArgs e)
		{
			m_IsLoaded = true;
			if( !m_IsFilled )
				internal_Refresh();
		}

		/// <summary>
		/// Only the first show after the flag is cleared triggers a fetch; later hide and show
		/// cycles reuse the data already loaded.
		/// </summary>
		private void this_VisibleChanged(object sender, EventArgs e)
		{
			if( !m_IsFilled )
			{
				if( this.Visible )
				{
					internal_Refresh();
				}
			}
		}

		/// <summary>
		/// When the control is not yet loaded or is hidden, the fetch is deferred by clearing the
		/// flag instead of calling the server.
		/// </summary>
		public void ReloadFromDB()
		{
			if( m_IsLoaded && this.Visible )
				internal_Refresh();
			else
				m_IsFilled = false;
		}

		void internal_Refresh()
		{
			// The token returned here is released in finally, so the wait cursor clears even when
			// the fetch fails.
			Guid g = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				DataTable dt = ClientStatic.CP.Admin_Settings_GetDBTableData(m_TableName);

				gridTable.DataSource = null;

				ArrayList al = new ArrayList();

				for( int i = 0; i < dt.Columns.Count; i++ )
				{
					DataColumn d = dt.Columns[i];
					
					string cname = d.ColumnName;
					string cname_lower = cname.ToLower();

					OGrid2.CDataColumn col = new OGrid2.CDataColumn();
					col.Caption = cname;
					col.FieldName = cname;
					// The default width of 100 applies unless m_ColumnWidths has an entry for the
					// column.
					col.Width = 100;

					string stemp = m_ColumnCaptions[cname_lower] as string;
					if( stemp != null )
						col.Caption = stemp;

					// сохраняем имя и в теге, чтобы было доступно при обратной записи
					col.Tag = cname;

					// встраиваем заданные настройки видимости и ширины
					if( m_ColumnVisible.Contains(cname_lower) )
					{
						// A column marked false is skipped before al.Add, so it is missing from
						// the grid entirely. With five table columns and one hidden, cols has four
						// entries.
						bool b = (bool)m_ColumnVisible[cname_lower];
						col.Visible = b;
						if( !b )
							continue;
					}

					if( m_ColumnWidths.Contains(cname_lower) )
					{
						// Anything but a boxed int throws here; the catch below logs it, and the
						// grid stays unbound because DataSource was already set to null.
						int w = (int)m_ColumnWidths[cname_lower];
						col.Width = w;
					}

					// встраиваем стандартные настройки (тип)
					if( m_ColumnEditors.Contains(cname_lower) )
					{
						IRepositoryItem ri = (IRepositoryItem)m_ColumnEditors[cname_lower];
						col.ColumnEdit = ri;

						if( ri is ORepositoryItemComboBox )
						{
							ORepositoryItemComboBox _cb = ri as ORepositoryItemComboBox;
							_cb.Properties.TextEditStyle = TextEditStyles.Standard;
							_cb.UseColorGroup = true;
							_cb.ColorGroup = m_ColorGroup;
						}
					}
					else
					{
						// Every column without its own editor shares this one text editor
						// instance.
						col.ColumnEdit = txtEdit;
					}

					al.Add(col);
				}

				OGrid2.CDataColumn[] cols = new OGrid2.CDataColumn[al.Count];
				for( int i = 0; i < al.Count; i++ )
					cols[i] = al[i] as OGrid2.CDataColumn;

				gridTable.Columns = cols;

				gridTable.DataSource = dt;
				// The flag is set before sorting, so an error in SortColumn leaves the data shown
				// and marked as filled.
				m_IsFilled = true;

				gridTable.SortColumn(0, true);
			}
			catch(Exception e)
			{
				// Errors are logged and swallowed, so callers see no failure; m_IsFilled stays
				// false if the fetch or binding failed, and the next Load or show tries again.
				ClientStatic.Log(e);
			}
			finally
			{
				ClientStatic.CursorClear(g);
			}
		}

		/// <summary>
		/// Closing the editor first commits the cell being edited. The whole table is sent only
		/// when at least one row is not Unchanged (added, modified or deleted), and it is then
		/// fetched again. Failures are logged and rethrown to the caller.
		/// </summary>
		public void SaveToDB()
		{
			try
			{
				// закрываем редактор
				this.gridTable.CloseEditor();

				// проверяем, есть ли изменения
				bool changed = false;

				// сохраняем
				DataTable dt = gridTable.DataSource as DataTable;
				if( dt != null )
				{
					// сохраняем
					for( int i = 0; i < dt.Rows.Count; i++ )
					{
						DataRow d = dt.Rows[i];
						if( d.RowState != DataRowState.Unchanged )
							changed = true;
					}

					if( changed )
					{
						ClientStatic.CP.Admin_Settings_SetDBTableData(m_TableName, dt);
						ReloadFromDB();
					}
				}
			}
			catch(Exception e)
			{
				ClientStatic.Log(e);
				throw;
			}
		}

		#region Properties

		public string HeaderText
		{
			set{ lHeader.Text = value; }
			get{ return lHeader.Text; }
		}

		/// <summary>
		/// Always reports true; assignments are ignored.
		/// </summary>
		public bool AutoColumnWidth
		{
			set{}
			get{ return true; }
		}

		public Hashtable ColumnCaptions
		{
			set{ m_ColumnCaptions = value; }
			get{ return m_ColumnCaptions; }
		}

		public Hashtable ColumnWidths
		{
			set{ m_ColumnWidths = value; }
			get{ return m_ColumnWidths; }
		}

		public Hashtable ColumnVisible
		{
			set{ m_ColumnVisible = value; }
			get{ return m_ColumnVisible; }
		}

		public Hashtable ColumnEditors
		{
			set{ m_ColumnEditors = value; }
			get{ return m_ColumnEditors; }
		}

		public event MethodInvoker OnModified;

		#endregion

		#region ISettingItem Members

		/// <summary>
		/// Of the ISettingItem members, only ColorLabelText and ColorBack change anything. The
		/// other setters do nothing, Value is always null and Checked is always false.
		/// </summary>
		public Color ColorLabelText
		{
			set{ lHeader.ForeColor = value; }
		}

		public Color ColorElementDisabledBack
		{
			set{}
		}

		public Control MainControl
		{
			get{ return this.gridTable; }
		}

		public object Value
		{
			set{} 
			get{ return null; }
		}

		public Color ColorBack
		{
			set{ this.BackColor = value; }
		}

		public bool Checked
		{
			set{} 
			get{ return false; }
		}

		public Color ColorElementBorder
		{
			set{}
		}

		public Color ColorElementText
		{
			set{}
		}

		public Color ColorElementBack
		{
			set{}
		}
		#endregion

		private void btnAdd_Click(object sender, EventArgs e)
		{
			DataTable dt = gridTable.DataSource as DataTable;
			if( dt == null )
				return;

			// New cells get defaults by column type: string "", bool false, int and decimal 0;
			// every other type is assigned null.
			DataRow d = dt.NewRow();

			for( int i = 0; i < dt.Columns.Count; i++ )
			{
				object val = null;
				Type t = dt.Columns[i].DataType;
				if( t == typeof(string) ) val = "";
				if( t == typeof(bool) ) val = false;
				if( t == typeof(int) ) val = 0;
				if( t == typeof(decimal) ) val = 0;
				d[dt.Columns[i].ColumnName] = val;
			}

			dt.Rows.Add(d);

			// The new row is the last one in dt.Rows; the grid is rebound and that row is focused
			// through GetRowHandle.
			int fRowHandle = dt.Rows.Count - 1;

			gridTable.DataSource = dt;

			gridTable.FocusedRowHandle = gridTable.GetRowHandle(fRowHandle);
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			int fRowHandle = gridTable.FocusedRowHandle;

			// When no valid row is focused, the click does nothing.
			if( gridTable.IsValidRowHandle(fRowHandle) )
			{
				gridTable.DeleteRow(fRowHandle);
			}
		}

		public string TableName
		{
			get
			{
				return m_TableName;
			}
			set
			{
				m_TableName = value;
			}
		}

		/// <summary>
		/// The column Tag holds the real column name, set in internal_Refresh. On read, a raw value
		/// becomes combo text; on write, a chosen IComboTextField is turned back into its raw
		/// value.
		/// </summary>
		private void gridTable_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e)
		{
			if( e.IsGetData )
			{
				string colname = e.Column.Tag as string;
				if( m_ColumnEditors.Contains(colname.ToLower()) )
				{
					DataRowView dv = gridTable.GetRow(e.RowHandle) as DataRowView;
					if( dv == null )
						return;

					object val = dv.Row[colname];

					IRepositoryItem ri = m_ColumnEditors[colname.ToLower()] as IRepositoryItem;
					if( ri is ORepositoryItemComboBox )
					{
						ORepositoryItemComboBox _cb = ri as ORepositoryItemComboBox;
						if( _cb.Properties.Items.Count > 0 )
						{
							// Only the first item formats text for every row. For CComboTextBool,
							// a true cell shows that item's true caption, and a non-bool value
							// shows "".
							IComboTextField ici = _cb.Properties.Items[0] as IComboTextField;
							e.Value = ici.GetText(val);
							return;
						}
					}
				}
			}
			else if( e.IsSetData )
			{
				string colname = e.Column.Tag as string;
				if( m_ColumnEditors.Contains(colname.ToLower()) )
				{
					object val = e.Value;
					if( e.Value is IComboTextField )
					{
						IComboTextField ici = e.Value as IComboTextField;
						val = ici.GetCurrentValue();
					}

					e.Value = val;

				}
			}
		}
	}

	/// <summary>
	/// Only ToBoolean, ToInt32 (1 or 0) and ToString carry the value. The other conversions return
	/// zero, default or null.
	/// </summary>
	public class CComboTextBool : IConvertible, IComboTextField
	{
		bool m_Value;
		string m_Caption = "";

		public override string ToString()
		{
			return m_Caption;
		}

		#region Properties

		public bool Value
		{
			set
			{
				// The caption is recomputed from the true and false captions, replacing any
				// caption given to the two-argument constructor.
				m_Value = value;
				m_Caption = ToString(m_Value);
			}
			get{ return m_Value; }
		}

		#endregion

		public bool ToBoolean(IFormatProvider provider)
		{
			return this.m_Value;
		}

		#region IConvertible Members

		public ulong ToUInt64(IFormatProvider provider)
		{
			return 0;
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return 0;
		}

		public double ToDouble(IFormatProvider provider)
		{
			return 0;
		}

		public System.DateTime ToDateTime(IFormatProvider provider)
		{
			return new DateTime();
		}

		public float ToSingle(IFormatProvider provider)
		{
			return 0;
		}

		public int ToInt32(IFormatProvider provider)
		{
			return m_Value ? 1 : 0;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return 0;
		}

		public short ToInt16(IFormatProvider provider)
		{
			return 0;
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return m_Caption;
		}

		public byte ToByte(IFormatProvider provider)
		{
			return 0;
		}

		public char ToChar(IFormatProvider provider)
		{
			return '\0';
		}

		public long ToInt64(IFormatProvider provider)
		{
			return 0;
		}

		public TypeCode GetTypeCode()
		{
			// new TypeCode() is TypeCode.Empty.
			return new TypeCode();
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			return 0;
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			return null;
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return 0;
		}

		#endregion

		private string m_TrueCap = "";
		private string m_FalseCap = "";

		public CComboTextBool(bool val, string text)
		{
			m_Value = val;
			// This constructor leaves the true and false captions empty, so GetText returns "" for
			// any bool, and assigning Value later clears the caption.
			m_Caption = text;
		}

		public CComboTextBool(bool val, string trucap, string falscap)
		{
			m_TrueCap = trucap;
			m_FalseCap = falscap;

			m_Value = val;
			m_Caption = ToString(val);
		}

		public string ToString(bool val)
		{
			switch( val )
			{
				case true:
					return m_TrueCap;
				case false:
					return m_FalseCap;
				default:
					return "";
			}
		}

		#region IComboTextField Members

		public string GetText(object val)
		{
			if( val is bool )
			{
				return (bool)val ? m_TrueCap : m_FalseCap;
			}

			return "";
		}

		public object GetCurrentValue()
		{
			return m_Value;
		}

		#endregion

		/// <summary>
		/// An item with value true equals another item with value true, whatever their captions,
		/// and also equals a boxed true. Any other object is compared by its ToString against the
		/// caption.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			if( obj is CComboTextBool )
				return m_Value.Equals((obj as CComboTextBool).Value);
			else if( obj is Boolean )
				return m_Value.Equals((Boolean)obj);
			else
				return m_Caption.Equals(obj.ToString()); 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
