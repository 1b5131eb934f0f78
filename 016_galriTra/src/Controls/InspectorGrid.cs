using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;

using static galriTra.Controls.OGrid2;

namespace galriTra.Controls
{

	/// <summary>
	/// Компонент для отображения свойств объекта в стиле Delphi
	/// Представляет таблицу, состоящую из двух колонок: свойство и значение
	/// Значение можно редактировать, ячейки в колонке "свойство" выделены цветом
	/// С компонентом можно работать как со списком объектов CEditorRow, назначая его в свойство DataSource
	/// или как с таблицей (различий между этими режимами работы нет)
	/// CEditorRow является записью, которая содержит описание редактора, который
	/// назначается в свойство ColumnEdit колонки значений
	/// Также, каждая запись может хранить произвольные тэги.
	/// По выбранной строке можно получить CEditorRow
	/// </summary>
	public class InspectorGrid : System.Windows.Forms.UserControl
	{

		#region Поля описания редактируемых свойств строки таблицы - CEditorRow, выбранная строка - FocusedRow		
		
		/// <summary>
		/// Описывает строку таблицы
		/// </summary>
		public class CEditorRow
		{
			/// <summary>
			/// Видимость строки в списке
			/// </summary>
			public bool Visible
			{
				get { return m_Visible; }
				set
				{ 
					m_Visible = value;
				}
			}

			/// <summary>
			/// Описывает конфигурацию ячейки редактирования
			/// </summary>
			public IRepositoryItem ColumnEdit
			{
				get { return m_ColumnEdit	; }
				set { m_ColumnEdit = value;	}
			}

			/// <summary>
			/// Индекс в списке свойств datasource
			/// </summary>
			public int Index
			{
				get { return m_Index	; }
				set { m_Index = value;	}
			}

			/// <summary>
			/// Уникальный текстовый ключ
			/// </summary>
			public string Key
			{
				get { return m_Key	; }
				set { m_Key = value;	}
			}

			/// <summary>
			/// Текст заголовка
			/// </summary>
			public string Caption
			{
				get { return m_Caption	; }
				set { m_Caption = value;	}
			}

			#region private private private , m_Visible            


			/// <summary>
			/// Цвет фона ячейки значения
			/// </summary>
			public Color BackColor
			{
				get { return m_BackColor	; }
				set { m_BackColor = value;	}
			}

			/// <summary>
			/// Значение в ячейке
			/// </summary>
			public object Value
			{
				get { return m_Value	; }
				set { m_Value = value;	}
			}
			
			/// <summary>
			/// Любые Tag, который можно будет хранить в этом объекте
			/// </summary>
			public object TagPropertyInfo
			{
				get { return m_TagPropertyInfo	; }
				set { m_TagPropertyInfo = value;	}
			}

			/// <summary>
			/// Tag, который хранит (спец) обработчики события, которые должны вызываться при изменении данных в полях данной записи
			/// </summary>
			public object TagChangedInvoker
			{
				get { return m_TagChangedInvoker	; }
				set { m_TagChangedInvoker = value;	}
			}



			#region private data
			/// <summary>
			/// A new row is visible, has no editor, and keeps Index -1 until a refresh numbers it.
			/// </summary>
			private bool m_Visible = true;
			private IRepositoryItem m_ColumnEdit;
			private int m_Index = -1;
			private string m_Key = "";
			private string m_Caption = "";
			private Color m_BackColor = Color.Empty;
			private object m_Value;
			private System.Object m_TagPropertyInfo;
			private System.Object m_TagChangedInvoker;		
			#endregion

			#endregion

		}
		/// <summary>
		/// Коллекция записей (row) таблицы
		/// </summary>
		public class CEditorRowCollection : IList
		{
			/// <summary>
			/// Очищена
			/// </summary>
			public event EventHandler Cleared;

			/// <summary>
			/// Доб. или удалена запись
			/// </summary>
			public event EventHandler Modified;

			/// <summary>
			/// Строки сортированы еще каким то образом
			/// </summary>
			public event EventHandler Sorted;

			#region constructor - CEditorRowCollection 
			/// <summary>
			/// Создает коллекцию записей
			/// </summary>
			public CEditorRowCollection()
			{
				// The list keeps order and allows duplicates. The hash maps Key to row for
				// GetByKey and Contains(string).
				list = ArrayList.Synchronized( new ArrayList() );
				hash = Hashtable.Synchronized( new Hashtable() );
			}            
			#endregion

			#region methods - Add/AddRange/Insert/Remove/RemoveAt/Contains/GetByKey/IndexOf

			/// <summary>
			/// Добавляет запись
			/// </summary>
			public int Add( CEditorRow value )
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}	
				// A duplicate Key replaces the lookup entry but both rows stay in the list, so
				// GetByKey returns the row added last.
				hash[value.Key] = value;

				int index = list.Add( value );
				if( Modified != null )
					Modified( this, new EventArgs() );

				return index;
			}

			/// <summary>
			/// Добавляет записи из коллекции
			/// </summary>
			public void AddRange( ICollection c )
			{
				// An empty collection changes nothing and raises no Modified.
				if( c.Count == 0 )
					return; //ничего

				// This marks where the appended items start, so only they are added to the key
				// lookup.
				int firstAdded = list.Count;  //запоминаем число уже имеющихся записей

				list.AddRange( c );  //type of item can be incorrect!
				//но если нет - то разберемся здесь
				for( int i = firstAdded ; i < list.Count ; i++ )
				{
					CEditorRow a = list[i] as CEditorRow;
                    hash[a.Key] = a;
				}

				if( Modified != null )
					Modified( this, new EventArgs() );
				
			}

			/// <summary>
			/// Вставляет в заданную позицию
			/// </summary>
			public void Insert(int index, CEditorRow value)
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}	
				list.Insert(index, value);
				hash[value.Key] = value; 
				if( Modified != null )
					Modified( this, new EventArgs() );
			}

			/// <summary>
			/// Удаляет указанную запись
			/// </summary>
			public void Remove(CEditorRow value)
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}	
				
				list.Remove( value );
				hash.Remove( value.Key );
				if( Modified != null )
					Modified( this, new EventArgs() );
			}

			/// <summary>
			/// Удаляет запись по индексу
			/// </summary>
			public void RemoveAt(int index)
			{
				// The row is read before removal so its key is still known.
				CEditorRow m = (CEditorRow)list[index];  
				hash.Remove( m.Key );
				list.RemoveAt( index );
				if( Modified != null )
					Modified( this, new EventArgs() );
			}

			/// <summary>
			/// Проверяет, есть ли указанная запись в коллекции
			/// </summary>
			protected bool Contains(CEditorRow value)
			{
				if( value == null )
				{
					return false;
				}	
				return list.Contains( value );
			}

			/// <summary>
			/// Проверяет есть ли запись с указанным ключом
			/// </summary>
			public bool Contains(string key)
			{		
				return hash.Contains(key);
			}

			/// <summary>
			/// Ищет запись по ключу
			/// </summary>
			public CEditorRow GetByKey( string key )
			{		
				return hash[key] as CEditorRow;				
			}			

			/// <summary>
			/// Возвращает индекс записи
			/// </summary>
			public int IndexOf(CEditorRow value)
			{
				if( value == null )
				{
					return -1;
				}	
				return list.IndexOf( value );
			}
			#endregion

			#region index read and write - indexer 

			/// <summary>
			/// Доступ к записям по индексу
			/// </summary>
			[System.Runtime.CompilerServices.IndexerName("indexer")]
			public CEditorRow this[int index]
			{
				get
				{
					return list[index] as CEditorRow;
				}
				set
				{
					if( value == null )
					{
						throw new ArgumentNullException();
					}	

                    // The old row is read before it is overwritten so its key can be dropped. The
                    // old key is removed before the new one is stored, so replacing a row with one
                    // of the same key leaves the new row in the lookup.
                    CEditorRow editorRow = list[index] as CEditorRow;
                    
					list[index] = value;
                    
                    if(editorRow != null)
                        hash.Remove(editorRow.Key);

                    hash[value.Key] = value;					
					
					if( Modified != null )
						Modified( this, new EventArgs() );
				}
			}
			#endregion

			#region procedure Clear, procedure Sort, Sort( IComparer comparer )

			/// <summary>
			/// Удаляет все 
			/// </summary>
			public void Clear()
			{
				// Modified is raised before Cleared, and the grid refreshes on both, so one Clear
				// rebuilds the grid twice.
				list.Clear();
				hash.Clear();
				if( Modified != null )
					Modified( this, new EventArgs() );
				if( Cleared != null )
					Cleared( this, new EventArgs() );
			}
			
			/// <summary>
			/// Сортирует
			/// </summary>
			public void Sort()
			{
				// Sorting only reorders the list. Keys do not change, so the lookup table needs no
				// update.
				list.Sort();
				if( Sorted != null )
					Sorted( this, new EventArgs() );
			}

			/// <summary>
			/// Сортирует с использованием сравнителя
			/// </summary>
			public void Sort( IComparer comparer )
			{
				list.Sort( comparer );
				if( Sorted != null )
					Sorted( this, new EventArgs() );
			}


			#endregion
			
			#region protected data
			/// <summary>
			/// Основной список записей
			/// </summary>
			protected ArrayList list;

			/// <summary>
			/// Список с ключами, вспомогательный (для более быстрого нахождения записей)
			/// </summary>
			protected Hashtable hash;
			#endregion

			#region ICollection 
			public bool IsSynchronized {
				get {
					return list.IsSynchronized;
				}
			}

			public int Count {
				get {
					return list.Count;
				}
			}

			public void CopyTo(Array array, int index) {
				list.CopyTo(array, index);
			}

			public object SyncRoot {
				get {
					return list.SyncRoot;
				}
			}
			#endregion
			#region IEnumerable
			public IEnumerator GetEnumerator() {
				return list.GetEnumerator();
			}
			#endregion
			#region IList 
			public bool IsReadOnly {
				get {
					return false;
				}
			}

			object IList.this[int index] {
				get {
					return this[index];
				}
				set {
					if( value == null )
					{
						throw new ArgumentNullException();
					}	
					if( !(value is CEditorRow) )
					{
						throw new ArgumentException();
					}	
					this[index] = (CEditorRow)value;
				}
			} 

			void IList.Insert(int index, object value) {
				if( value == null )
				{
					throw new ArgumentNullException();
				}	
				if( !(value is CEditorRow) )
				{
					throw new ArgumentException();
				}
				Insert(index, (CEditorRow)value);
			}

			void IList.Remove(object value) {
				if( value == null )
				{
					throw new ArgumentNullException();
				}	
				if( !(value is CEditorRow) )
				{
					throw new ArgumentException();
				}	
				Remove((CEditorRow)value);
			}

			bool IList.Contains(object value) {
				if( value == null )
				{
					return false;
				}
				// IList.Contains returns false for null but throws for a value of another type.
				if( !(value is CEditorRow) )
				{
					throw new ArgumentException();
				}
				return Contains((CEditorRow)value);
			}

			int IList.IndexOf(object value) {
				if( value == null )
				{
					return -1;
				}
				if( !(value is CEditorRow) )
				{
					throw new ArgumentException();
				}
				return IndexOf((CEditorRow)value);
			}

			int IList.Add(object value) {
				if( !(value is CEditorRow) )
				{
					throw new ArgumentException();
				}
				// Null fails the type test, so IList.Add rejects null with ArgumentException
				// rather than ArgumentNullException.
				return Add((CEditorRow)value);
			}

			public bool IsFixedSize {
				get {
					return false;
				}
			}           
			#endregion
		}



		/// <summary>
		/// Текущая строка - не нулл, если у объекта вызван BeginUpate
		/// </summary>
		private CEditorRow m_ToSetFocusedRow = null;

		/// <summary>
		/// Текущая запись - не -1, если у объекта вызван BeginUpdate
		/// </summary>
		private int m_ToSetFocusedRecord = -1;
		
		#endregion


		#region события FocusedRowChanged, CellValueChanged

		/// <summary>
		/// Передается вместе с событием, свойства:
		/// Index: индекс записи в DataSource объекта. ЕСЛИ -1, то EditorRow не определена
		/// RowValue: непосредственно строки
		/// </summary>
		public class FocusedRowChangedEventArgs:EventArgs
		{			
			public readonly int Index;
			public readonly CEditorRow RowValue;
			public FocusedRowChangedEventArgs(int index, CEditorRow rowvalue)
			{
				Index=index;
				RowValue=rowvalue;
			}
		}
		/// <summary>
		/// Обработчик изменения строки грида
		/// </summary>
		public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

		/// <summary>
		/// Передается вместе с событием CellValueChanged, его свойства:
		/// RowValue: строка, которая была отредактирована в гриде
		/// CellValue: текущее значение ячейки
		/// </summary>
		public class CellValueChangedEventArgs : EventArgs
		{
			public readonly CEditorRow RowValue;
			public object CellValue;

			public CellValueChangedEventArgs( CEditorRow rowvalue, object cellvalue )
			{
				RowValue = rowvalue;
				CellValue = cellvalue;
			}            
		}
		/// <summary>
		/// Обработчик изменения значения ячейки (строки)
		/// </summary>
		public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
		#endregion


		#region constructor - InitializeGridControl 


		/// <summary>
		/// Создает компонент
		/// </summary>
		public InspectorGrid()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();		
			
			// This must follow InitializeComponent, where gridTable is created.
			InitializeGridControl();

			// Running the setter pushes the colour set into gridTable. The field already holds
			// cgCommon, but the grid does not have it until this call.
			ColorGroup = EColorGroup.cgCommon;

			// The grid is not docked, so it is fitted to the client area by hand on every resize.
			this.Resize += new EventHandler(InspectorGrid_Resize);
		}

		/// <summary>
		/// Инициализирует колонки и обработчики грида
		/// </summary>
		private void InitializeGridControl()
		{


			// The handlers are created before DataSource is assigned, because its setter
			// subscribes them. They are kept in fields so the same instances can later be removed.
			m_ClearedInvoker = new EventHandler(DataSource_Cleared);
			m_ModifiedInvoker = new EventHandler(DataSource_Modified);
			m_SortedInvoker = new EventHandler(DataSource_Sorted);

			// The setter refreshes the grid immediately, before the columns below are assigned.
			DataSource  = new CEditorRowCollection();
			
			//Нужно для редактируемых ячеек
			
			btnEdit = new ORepositoryItemButtonEdit();

			// 
			// colHeader
			// 
			colHeader = new CDataColumn();
            colHeader.Caption = "";
            // FieldName binds this column to CEditorRow.Caption, and colValue binds to Value.
            colHeader.FieldName = "Caption";
            colHeader.Name = "colHeader";
			colHeader.Alignment = StringAlignment.Near;
			colHeader.AllowSort = false;
            colHeader.HighLighted = true;
			
			
			// 
			// colValue
			// 
			colValue = new CDataColumn();
            colValue.Caption = "";
            colValue.FieldName = "Value";
            colValue.Name = "colValue";
            colValue.Alignment = StringAlignment.Near;
            colValue.AllowSort = false;
            colValue.HideEditor = true;
            colValue.HighLighted = false;

		
			// 
			// gridTable
			// 
			gridTable.Columns =  new OGrid2.CDataColumn[] {colHeader, colValue};
			
			// This overrides the designer's AllowSort = true, so rows keep DataSource order.
			gridTable.AllowSort = false;
			
			gridTable.BorderWidth = 1;
			// The header is hidden, overriding the designer height of 22.
			gridTable.HeaderHeight = 0;
			gridTable.DrawLines = true;
			
			gridTable.AllowToolTip = true;


			

			gridTable.CustomColumnDisplayText +=new CustomColumnDisplayTextEventHandler(gridTable_CustomColumnDisplayText);
			gridTable.CustomDrawCell +=new OGrid2.CustomDrawHandler(gridTable_CustomDrawCell);
			gridTable.ShowingEditor +=new System.ComponentModel.CancelEventHandler(gridTable_ShowingEditor);
			gridTable.HiddenEditor +=new EventHandler(gridTable_HiddenEditor);
			gridTable.CustomDefineEditor +=new OGrid2.CustomDefineEditorHandler(gridTable_CustomDefineEditor);
		
			gridTable.FocusedRowChanged +=new OGrid2.FocusedRowChangedEventHandler(gridTable_SelectedIndexChanged);
			gridTable.CustomUnboundColumnData +=new OGrid2.CustomColumnDataEventHandler(gridTable_CustomUnboundColumnData);
			
			gridTable.CellValueChanged +=new OGrid2.CellValueChangedEventHandler(gridTable_CellValueChanged);
		
		}
		#endregion

		#region member Dispose(bool disposing ) 

		/// <summary>
		/// Освобождает используемые ресурсы
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region member InitializeComponent() 

		private lanvariaGridUI gridTable;

		/// <summary>
		/// Контейнер компонентов дизайнера
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Редактор по умолчанию для колонки значений
		/// </summary>
		private ORepositoryItemButtonEdit btnEdit;

		private CDataColumn colHeader;

		private CDataColumn colValue;

		/// <summary>
		/// Инициализация компонентов установлена в режим Windows Form Designer.
		/// </summary>
		private void InitializeComponent()
		{
			this.gridTable = new lanvariaGridUI();
			this.SuspendLayout();
			// 
			// gridTable
			// 
			this.gridTable.AllowColumnResize = true;
			this.gridTable.AllowSort = true;
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = EColorGroup.cgOffice;
			this.gridTable.Columns = new OGrid2.CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.Dock = System.Windows.Forms.DockStyle.None;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(0, 0);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridTable.Size = new System.Drawing.Size(504, 368);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.TabIndex = 23;
			this.gridTable.TopPixel = 0;
			this.gridTable.TopRowIndex = 0;
			// 
			// InspectorGrid
			// 
			this.Controls.Add(this.gridTable);
			this.Name = "InspectorGrid";
			this.Size = new System.Drawing.Size(504, 368);
			this.ResumeLayout(false);

		}
		#endregion


		#region property ColorGroup /  DrawBorder 

		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		/// <summary>
		/// Группа цветов, используемая самим гридом
		/// </summary>
		[Category("Appearance")]
		[Browsable(true)]
		public EColorGroup ColorGroup
		{
			get {return m_ColorGroup;}
			set 
			{
				m_ColorGroup = value;
				gridTable.ColorGroup = m_ColorGroup;	
				gridTable.BackColor = Color.White;
				BackColor = Color.White;
				// The enum value is used as an array index, so both colour arrays need an entry
				// for every EColorGroup value.
				gridTable.HighLightColor = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
				gridTable.LineColor = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				gridTable.SplitterColor = gridTable.LineColor; 
				gridTable.SplitterDownColor = System.Drawing.Color.DimGray;
			}
		}

		


		/// <summary>
		/// Обводит ли сам грид таблицу рамкой
		/// </summary>
		[Category("Appearance")]
		[Browsable(true)]
		public bool DrawBorder
		{
			// Any positive width counts as drawn, and setting true always resets the width to 1.
			get{return gridTable.BorderWidth>0;}
			set{gridTable.BorderWidth = ( value ? 1 : 0 );}
		}

		#endregion

		#region datasource 

		/// <summary>
		/// Доступ к редактируемым записям
		/// </summary>
		public CEditorRowCollection DataSource
		{			
			get { return m_DataSource	; }
			set //если назначается null, то будет просто очищен список
			{
				// Unsubscribing with the same stored delegates stops the old collection from
				// refreshing this grid.
				if( m_DataSource != null )
				{
					m_DataSource.Cleared -= m_ClearedInvoker;
					m_DataSource.Modified -= m_ModifiedInvoker;
					m_DataSource.Sorted -= m_SortedInvoker;
				}
				m_DataSource = value;
				// Null is replaced by an empty collection, so m_DataSource is never null after
				// this setter. RefreshDataSource and FocusedRecord read it without a check.
				if( m_DataSource == null)
				{
					m_DataSource = new CEditorRowCollection();
				}
				m_DataSource.Cleared +=  m_ClearedInvoker;
				m_DataSource.Modified += m_ModifiedInvoker;
				m_DataSource.Sorted += m_SortedInvoker;
				
				//обновим данные
				RefreshDataSource();
				
			}
		}

		/// <summary>
		/// Указатель на список записей CEditorRow, которые описывают поля объекта для редактирования
		/// </summary>
		private CEditorRowCollection m_DataSource;


		/// <summary>
		/// Указатель на список записей CEditorRow, которые описывают поля объекта для редактирования,
		/// и которые можно выводить (видимые)
		/// </summary>
		private CEditorRowCollection m_VisibleRows = new CEditorRowCollection();

		/// <summary>
		/// Алиас для свойства datasource
		/// </summary>
		public CEditorRowCollection Rows {
			get {return DataSource;}
			set { DataSource = value;}
		}

		/// <summary>
		/// Нужно для того, чтобы не перерисовывать грид лишний раз
		/// </summary>
		private bool m_IsUpdating  = false;

		/// <summary>
		/// Делегат вызова нашего обработчика DataSource_Cleared
		/// </summary>
		private EventHandler m_ClearedInvoker;



		/// <summary>
		/// Делегат вызова нашего обработчика DataSource_Modified
		/// </summary>
		private EventHandler m_ModifiedInvoker;
		
		/// <summary>
		/// Делегат вызова нашего обработчика DataSource_Sorted
		/// </summary>
		private EventHandler m_SortedInvoker;
		#endregion

		#region member BeginUpdate/EndUpdate 

		/// <summary>
		/// Начинает режим ввода большого количество новых строк, чтоб не перерисовывать свойства
		/// </summary>
		public bool BeginUpdate()
		{
			// Batches do not nest. A second call returns false, and the first EndUpdate ends the
			// batch for everyone, so only the caller that got true should call EndUpdate.
			if( m_IsUpdating )
				return false;
			 m_IsUpdating = true;
			return true;
		}

		/// <summary>
		/// Заканчивает режим ввода большого количество новых строк и обновляет грид
		/// </summary>
		public void EndUpdate()
		{
			// This refreshes even when no batch was open.
			m_IsUpdating = false;	
			RefreshDataSource();
		}


		#endregion
			
		#region event handlers for m_DataSource 

		private void DataSource_Cleared(object sender, EventArgs e)
		{
			RefreshDataSource();
		}

		private void DataSource_Modified(object sender, EventArgs e)
		{
			RefreshDataSource();
		}
		
		private void DataSource_Sorted(object sender, EventArgs e)
		{
			RefreshDataSource();
		}


		#endregion

		#region member  RefreshDataSource 

		/// <summary>
		/// Инициирует обновление грида в соответствии с новым DataSource
		/// </summary>
		public void RefreshDataSource()
		{
			// Inside a batch the rebuild is skipped, and EndUpdate performs it once.
			if( m_IsUpdating )
				return;

			m_VisibleRows.Clear();

			//Строим список видимых записей
			for( int i = 0 ; i < m_DataSource.Count ; i++ )
			{				
				CEditorRow info = m_DataSource[i];
				//Перезаписываем индексы
				info.Index = i;

				if(info.Visible)
					m_VisibleRows.Add( info );				
			}

			gridTable.DataSource = m_VisibleRows;

            // At most one pending target is set, because each setter clears the other. With
            // nothing pending the focus is dropped, so every refresh outside a batch leaves no row
            // focused, including one raised by a single Add.
            if (m_ToSetFocusedRow != null)
            {             
                FocusedRow = m_ToSetFocusedRow;
                m_ToSetFocusedRow = null;
            } else if( m_ToSetFocusedRecord != -1 ) {
                FocusedRecord  = m_ToSetFocusedRecord;
                m_ToSetFocusedRecord = -1;
            } else 
                FocusedRecord = -1;
	
		}


		#endregion

		#region event handlers for grid 

		private void gridTable_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
		{
		}

		private void gridTable_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			if (e.RowHandle == gridTable.FocusedRowHandle)
			{
				e.Appearance.Font = e.Cache.GetFont(e.Appearance.Font, FontStyle.Bold);
			}

			if (e.Column == colValue)
			{
				CEditorRow info = gridTable.GetRow(e.RowHandle) as CEditorRow;
				// Color.Empty means the grid's own background is kept.
				if (info.BackColor != Color.Empty) e.Appearance.BackColor = info.BackColor;
			}

		}
		

		/// <summary>
		/// Перед показом редактора назначает колонке значений редактор текущей строки.
		/// Если у строки нет редактора - показ редактора отменяется
		/// </summary>
		private void gridTable_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int hrow = gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(hrow)) return;
			// 
			// Если у строки есть редактор, тогда мы редактируем ее
			// 
			CEditorRow info = gridTable.GetRow(hrow) as CEditorRow;
			if (info.ColumnEdit == null)
			{
				e.Cancel = true;
				return;
			}
			// The value column's editor is swapped per row just before editing. A row without
			// ColumnEdit cannot be edited.
			colValue.ColumnEdit = info.ColumnEdit;
			
		}

		private void gridTable_HiddenEditor(object sender, EventArgs e)
		{
			// The default editor is restored once editing ends, so the previous row's editor does
			// not stay on the column.
			colValue.ColumnEdit = btnEdit;
		}

		/// <summary>
		/// Отменяет стандартный алгоритм поиска редактора 
		/// </summary>
		private void gridTable_CustomDefineEditor(object sender, CustomDefineEditorArgs e)
		{
			if (e.Column != colValue) return;
			 
			e.IsComboBox = false;
			e.IsButtonEdit = false;
			CEditorRow info = e.RowValue as CEditorRow;
			if (info.ColumnEdit is ORepositoryItemComboBox)
			{				 
				e.IsComboBox = true;
				 
			}
			else
			{
				if (info.ColumnEdit is ORepositoryItemButtonEdit)
				{					
					e.IsButtonEdit = true;
				}

			}
			// Handled is set for every value cell, so the grid's own editor lookup never runs
			// there. Editors other than combo box and button edit get neither flag.
			e.Handled = true;
		}


		/// <summary>
		/// Собственный обработчик изменения строки: извещает своих клиентов о изменении строки
		/// </summary>
		private void gridTable_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			//Через свой собственный делегат извещаем об изменении строки
			if( m_FocusedRowChangedHandler != null)
			{
				// The handle is checked because focus can move to no row at all.
				int hrow = e.FocusedRowHandle;
				if (gridTable.IsValidRowHandle(hrow))
				{					
					CEditorRow info = gridTable.GetRow(hrow) as CEditorRow;
					// Index is the position in DataSource, not the grid row. An invalid handle is
					// reported as -1 with a null row.
					FocusedRowChangedEventArgs inew = new FocusedRowChangedEventArgs(info.Index, info);
					m_FocusedRowChangedHandler(this, inew );					
				}else
				{
					FocusedRowChangedEventArgs inew = new FocusedRowChangedEventArgs(-1, null);
					m_FocusedRowChangedHandler(this, inew );					
				}
			}
		}

		
		/// <summary>
		/// Подбирает для значения ячейки соответствующий элемент списка комбобокса
		/// </summary>
		private void gridTable_CustomUnboundColumnData(object sender, OGrid2.CustomColumnDataEventArgs e)
		{

			
			if( e.IsGetData == true )
			{

				if( e.Value == null )
					return;

				if( e.Column !=  colValue )
					return;

					CEditorRow cpi = gridTable.GetRow(e.RowHandle) as CEditorRow;
			
					ORepositoryItemComboBox combo = cpi.ColumnEdit as ORepositoryItemComboBox;
					if( combo == null )
						return;

					if( combo.Properties.Items.Count <= 0 )
						return;  //ничего не делаем

					object first = combo.Properties.Items[0];
					
					// A value that already has the item type is shown unchanged, even when it is
					// not in the list.
					if( e.Value.GetType() == first.GetType() )
						return; //Типы объектов значения ячейки и первого элемента списка совпадают, искать в списке дальше не нужно

					// Matching runs in this order: the exact item via the list's IndexOf, then the
					// value wrapped as a CObjectString, then a caption match for strings. If the
					// list holds CObjectString items and nothing matches, the cell shows null. For
					// other item types an unmatched value is left as it was.
					if( internal_TryUnbound( combo, e.Value, e ) )
						return;
					
					if( first is CObjectString )
					{
						//Попробуем превратить в CObjectString
						if( internal_TryUnbound( combo, new CObjectString( e.Value, "" ), e ) )
							return;

						// Попробуем найти по слову (не по объекту)
						if( e.Value is string )
						{                            
							string csval  = e.Value as string; 
							for( int i = 0  ; i < combo.Properties.Items.Count ; i++ )
							{								
								CObjectString cs = combo.Properties.Items[i] as CObjectString;
								if( cs.Caption == csval )
								{
									e.Value = cs;
									return;									
								}
							}																						
						}
						e.Value = null;

					}
				
			}

		}
		/// <summary>
		/// Попытка найти элемент в списке комбобокса; при успехе назначает его значением ячейки
		/// </summary>
		private bool	internal_TryUnbound( ORepositoryItemComboBox combo, object item, OGrid2.CustomColumnDataEventArgs e )
		{
			int ind = combo.Properties.Items.IndexOf( item );
			if( ind >= 0 )
			{
				e.Value = combo.Properties.Items[ind];
				return true;
			}
			return false;
		}

		private void gridTable_CellValueChanged(object sender, OGrid2.CellValueChangedEventArgs e)
		{
            // 
            // Значение применяется в тот момент, когда сворачивается эдитор
            // 
            if ( gridTable.IsValidRowHandle(e.RowHandle) == false) return; 
			if( m_CellValueChangedHandler != null )
			{
				CEditorRow cpi = gridTable.GetRow(e.RowHandle) as CEditorRow;
				// The row's Value is reported, not a value taken from the grid's event.
				CellValueChangedEventArgs pNew = new CellValueChangedEventArgs( cpi, cpi.Value );
				m_CellValueChangedHandler(this, pNew );
			}            
		}
		#endregion

		#region methods FocusLast/FocusFirst/FocusedRow/FocusedRecord
		/// <summary>
		/// Устанавливает фокус на последнюю строку таблицы
		/// </summary>
		public void FocusLast()
		{
			// Grid row handles are positions among the visible rows. An empty list leaves the
			// focus unchanged.
			if( m_VisibleRows.Count > 0 )
				gridTable.FocusedRowHandle = m_VisibleRows.Count - 1;
		}

		/// <summary>
		/// Устанавливает фокус на первую строку таблицы
		/// </summary>
		public void FocusFirst()
		{
			if( m_VisibleRows.Count > 0 )
				gridTable.FocusedRowHandle = 0;
		}
	
	

		
		/// <summary>
		/// Текущая строка таблицы
		/// </summary>
		public CEditorRow FocusedRow
		{
			get
			{
				// During a batch the pending row is returned before any refresh has applied it.
				if( m_IsUpdating && m_ToSetFocusedRow != null )
				{
					return m_ToSetFocusedRow;
				}

				int hrow = gridTable.FocusedRowHandle;
				if (gridTable.IsValidRowHandle(hrow))
				{					
					return gridTable.GetRow( hrow ) as CEditorRow;
				}
				return null;
			}
			
			set 
			{
				if( m_IsUpdating )
				{
					// Whichever of FocusedRow or FocusedRecord is set last during a batch wins.
					m_ToSetFocusedRow = value;
					m_ToSetFocusedRecord = -1;
					return;
				}


				if( value == null )
				{
					gridTable.FocusedRowHandle = -1;
					return;
				}
				// A hidden row, or one not in the collection, gives -1 here.
				int irecord = m_VisibleRows.IndexOf(value);
				gridTable.SetFocusedRowHandleAndScroll(irecord);
			}
		}	

		/// <summary>
		/// Текущая запись таблицы
		/// </summary>
		public int FocusedRecord
		{
			get
			{
				//Свойство таблицы currentrecord !=  focusedrowhandle
				
				if( m_IsUpdating && m_ToSetFocusedRecord != -1 )
				{
					// A pending value of -1 means nothing pending, so the getter falls through and
					// reads the grid.
					return m_ToSetFocusedRecord;
				}
               
                // The record is taken from the focused grid row through its Index.
                int hrow = gridTable.FocusedRowHandle;

				if (gridTable.IsValidRowHandle(hrow))
				{					
					CEditorRow info = gridTable.GetRow( hrow ) as CEditorRow;
					return info.Index;
				}
				
				return -1;
			}
			set 
			{
				if( m_IsUpdating )
				{
					m_ToSetFocusedRecord = value;
					m_ToSetFocusedRow = null;
					return;
				}


				//Записи
				
				if( m_DataSource.Count <= value || value < 0 )
				{
					// A record outside DataSource clears the focus.
					gridTable.FocusedRowHandle = -1;
					return;
				}
				
				// A hidden record gives -1 from IndexOf.
				CEditorRow info = m_DataSource[value];
				//Находим индекс строки грида
				int hrow = m_VisibleRows.IndexOf( info );

				gridTable.SetFocusedRowHandleAndScroll(hrow);


			}
		}	

		
		/// <summary>
		/// Закрывает редактор ячейки грида
		/// </summary>
		public void CloseEditor()
		{
			gridTable.CloseEditor();
		}

		/// <summary>
		/// Отменяет редактирование ячейки грида
		/// </summary>
		public void AbortEditor()
		{
			gridTable.AbortEditor();
		}
		
		#endregion


		#region event FocusedRowChanged / CellValueChanged определяют, для сообщений от компонента
		private FocusedRowChangedEventHandler m_FocusedRowChangedHandler;
		/// <summary>
		/// Любые обработчики переключения строк грида будут в этом событии
		/// </summary>
		public event FocusedRowChangedEventHandler FocusedRowChanged
		{
			add { m_FocusedRowChangedHandler += value; }
			remove {  m_FocusedRowChangedHandler -=value;}
		}



		private CellValueChangedEventHandler m_CellValueChangedHandler;
		/// <summary>
		/// Любые обработчики изменения ячейки (строки) будут в этом событии (CellValueChanged)
		/// </summary>
		public event CellValueChangedEventHandler CellValueChanged
		{
			add { m_CellValueChangedHandler += value; }
			remove {  m_CellValueChangedHandler -=value;}
		}

		#endregion

		#region private data

		
		/// <summary>
		/// Обработчик события изменения размеров контрола - меняет размеры грида
		/// </summary>
		private void InspectorGrid_Resize(object sender, EventArgs e)
		{
			//Привязываем грид к нашей клиентской области
			gridTable.Bounds = this.ClientRectangle;
		}

		
		#endregion


	}
}
