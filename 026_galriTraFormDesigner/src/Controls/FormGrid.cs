/*
 * Puts a table element on a designer form, backed by a lanvariaGridUI and a DataGridControl model.
 * Each column is both appended to the grid's Columns array and registered in the Items hashtable
 * under a column id or field name. New elements, and loaded ones opened in the designer, start
 * with three localized placeholder columns. SetByData rebuilds the columns from the model's column
 * items. DataSync rejects sizes under 90 pixels before applying them, and colors and fonts follow
 * the parent group.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Data;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;

using galriTra.Controls;

using galriTra.FormDesigner.DataElements;
using galriTra.Controls.FormObjectInspector;

using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

namespace galriTra.FormDesigner.Controls
{

	//класс грид
	public class FormGrid : AbstractFormUICompositControl, IFormUIControl, IDisposable
	{

	

		//конструктор для загрузки данных
		public FormGrid(FormCell Parent, IDataObject Data) : base(Parent, m_set_StartLocation, "")
		{
			//параметры по умолчанию
			Init();

			//загружаем данные
			this.Data = Data;
			InitAfter_Data();
			if (m_Check != null)
				m_Check.Visible = false;
			// In the designer a loaded grid starts with the placeholder columns; SetByData
			// rebuilds them from the model.
			if (this.Executer is Designer)
			    InitStartElements();
			
		}
		
		//конструктор создает элемент со стандартными параметрывми
		public FormGrid(FormCell Parent, Point Location) : base(Parent, Location, "#Поле ввода")
		{
			//параметры по умолчанию
			Init();

			//загружаем данные
			this.Data = new DataGridControl(Parent.Data, this.DefaultText);
			// The new model is registered with the parent cell before InitAfter; the subscription
			// is cleared on both the label and the model.
			Parent.Data.ItemCollection.Add(Data);
			InitAfter();
			this.HasSubscription = false;
			if (m_LabelSubscription != null)
				m_LabelSubscription.Text = String.Empty;
			((DataGridControl)Data).Subscription.Value = String.Empty;
			if (m_Check != null)
				m_Check.Visible = false;
			// InitStartElements ends with DataSync, which validates the new model's size.
			InitStartElements();
		}
		
		//конструктор создает элемент со стандартными параметрывми
		public FormGrid(FormCell Parent) : this(Parent,m_set_StartLocation)
		{
		}

		//параметры по умолчанию
		void Init()
		{

			m_Type = EFormObject.Grid;
			// The grid must exist before it becomes m_Control, and the Items table is created only
			// here, so AddItem works only after Init.
			InitializeGridControl();

			m_htItems  = new System.Collections.Hashtable();

			this.m_Control = this.m_Grid;
			this.m_Grid.Width = m_set_MinWidth;
			this.m_nWidth = m_Control.Width;


			this.m_Grid.Parent = this.Panel;

		}

		public lanvariaGridUI Grid
		{
			get { return m_Grid; }
		}

		 
		//создание таблицы
		void InitializeGridControl() 
		{

			this.m_Grid = new lanvariaGridUI();

			// Layout is suspended while the grid is configured and added, then resumed without
			// forcing a layout pass.
			this.Panel.SuspendLayout();

			this.m_Grid.Location = new System.Drawing.Point(40, 24);
			this.m_Grid.Name = "m_Grid";
			this.m_Grid.Size = new System.Drawing.Size(400, 264);
			this.m_Grid.SplitterWidth = 1;
			this.m_Grid.TabIndex = 1;
			if (this.Executer is Designer)
			    m_Grid.MouseMove += new MouseEventHandler(m_Grid_MouseMove);


			// Colors need m_Grid to exist and are applied before it joins the panel.
			UpdateColors();
			this.Panel.Controls.Add(this.m_Grid);
			this.Panel.ResumeLayout(false);

		}

		//установка начальных элементов
		void InitStartElements()
		{
			// Items must not already hold ColID1 to ColID3, because Hashtable.Add throws
			// ArgumentException on a duplicate key.
			String sTableColumn = Lang.Get("cli.modules.admin.scripts.formdesigner.designertablecolumnname", "Столбец");
			this.AddItem("ColID1", sTableColumn+" 1");
			this.AddItem("ColID2", sTableColumn+" 2");
			this.AddItem("ColID3", sTableColumn+" 3");
			this.DataSync();
		}

		//обновить цвета со слоя
		protected override void UpdateColors()
		{


			DataGroup group = null;

			FormGroup parentGroup = this.ParentGroup;

			if (parentGroup != null)
				group = parentGroup.Data;

			// Container colors are used when the grid is in no group or its group has no
			// background; otherwise the border is the group color darkened by 0.4 and the text is
			// black.
			bool isTransparent = group == null || group.BackColor == null;

			Color BorderColor = isTransparent ? this.Container.ColorElementBorder : group.BackColor.Colour.GetDarkerColor(0.4);
			Color TextColor = isTransparent ? this.Container.ColorElementText : Color.Black;
			Color selectColor = Color.White;

			m_Grid.HeaderColor = Color.White;
			m_Grid.BackColor = Color.White;
			m_Grid.ForeColor = TextColor;
			m_Grid.SelectColor = selectColor;
			m_Grid.SplitterColor = BorderColor;

			// SelectColor and SplitterColor set above are overwritten here, so the final select
			// color is the border lightened by 0.8 and the splitter the border lightened by 0.5.
			m_Grid.BorderColor = BorderColor;
			m_Grid.SelectColor = BorderColor.GetLighterColor(0.8);
			m_Grid.HighLightColor = BorderColor.GetLighterColor(0.9);
			m_Grid.HoverColor = BorderColor.GetLighterColor(0.9);
			m_Grid.SplitterColor = BorderColor.GetLighterColor(0.5);
			m_Grid.SplitterDownColor = BorderColor;
			m_Grid.LineColor = BorderColor.GetLighterColor(0.5);

		}
		
		protected override void SetInnerControlBackColor(Control ctrl, Color color)
		{
			
			// The grid takes the color on both body and header.
			if (ctrl is lanvariaGridUI) {
				(ctrl as lanvariaGridUI).BackColor = color;
				(ctrl as lanvariaGridUI).HeaderColor = color;
			}
			else
				base.SetInnerControlBackColor(ctrl, color);
			
		}

		//установка шрифта
		public override void SetFont()
		{
			// The target size comes from the FormGroup three Parent steps up. The delta is rounded
			// with Math.Round's default to-even rule: group 12 and grid 9.5 give 2.5, which rounds
			// to 2. A delta of 0 changes nothing.
			float newFontSize = (this.Parent.Parent.Parent as FormGroup).FontSize;
			int nChangedFontSize=0;
			nChangedFontSize = Convert.ToInt32(Math.Round(newFontSize - m_Grid.Font.Size));
			if(nChangedFontSize!=0)
				SetFont(nChangedFontSize);
		}

		//задать шрифт для элементов контрола
		public override void SetFont(int nFontDelta)
		{
			base.SetFont(nFontDelta);
			// Column fonts are refreshed after the base has changed the grid font.
			SetColumnsFont();
		}

		//установить шрифты для столбцов
		private void SetColumnsFont()
		{
			try	
			{
				for (int i=0; i<m_Grid.Columns.Length;i++)
				{
				 	// Only columns that already carry their own header or cell font are switched
				 	// to the grid font.
				 	if (m_Grid.Columns[i].HeaderFont!=null) 
						m_Grid.Columns[i].HeaderFont = m_Grid.Font;
					if (m_Grid.Columns[i].Font!=null)
						m_Grid.Columns[i].Font = m_Grid.Font;	

				}
				float nFontChange = m_Grid.Font.Size;
				// Header and row heights follow the font around an 11-point baseline and are
				// truncated to int: at 9.75 points the header is (int)20.75 = 20 and rows
				// (int)18.75 = 18.
				m_Grid.HeaderHeight = (int)(22 + (nFontChange - 11));
				m_Grid.RowHeight = (int)(20 + (nFontChange - 11));
			}
			catch(Exception e)
			{
				// A failure here is logged, and the font change made by the caller stays.
				ClientStatic.Log("_Designer", e);
			}
		}

		//добавить элемент в таблицу при создании
		public void AddItem(string sColumnId, String ColumnName)
		{	
			// The column is appended to the grid before its id is registered; m_nColumnCount
			// counts every add and Items.Clear does not reset it.
			OGrid2.CDataColumn t_Column = AddInitialColumn(sColumnId, ColumnName);
			Items.Add(sColumnId, t_Column);
			m_nColumnCount++;
		}

		//добавить элемент в таблицу при загрузке
		public void AddItem(GridColumnItem GridItem)
		{
			Guid g = Guid.NewGuid();
			OGrid2.CDataColumn t_Column = AddBoundColumn(GridItem);
			// A column with no field name gets a fresh Guid key, so several unnamed columns can
			// coexist; a repeated field name throws ArgumentException.
			Items.Add((GridItem.Field==null)?g.ToString():GridItem.Field,t_Column);
			m_nColumnCount++;
		}

		//добавить начальную колонку
		private OGrid2.CDataColumn AddInitialColumn(String sColumnId, String ColumnName)
		{
			OGrid2.CDataColumn t_Column = new OGrid2.CDataColumn();
			SetDEProperties(t_Column);
			t_Column.Caption = ColumnName;
			t_Column.Name = sColumnId;
			// Columns is replaced by a copy one entry longer, with earlier columns in order and
			// the new one last.
			int length = m_Grid.Columns.Length;
			OGrid2.CDataColumn[] cols = new OGrid2.CDataColumn[length + 1];
			cols[length] = t_Column;
			for(int i = 0;i < length;i++)
			{
				cols[i] = m_Grid.Columns[i];
			}
			m_Grid.Columns = cols;
			return t_Column;
		}

		//добавить в инспектор объектов столбцов грида из модели
		public void SetByData()
		{
			bool isInnerDataExist = false;
            
			// An empty model gets the three placeholder columns.
			if ((Data as DataGridControl).Values.Count == 0)
			{
				InitStartElements();
                SetFont();
                this.DataSync();
				return;
			}	
			
			foreach (GridColumnItem column in (Data as DataGridControl).Values)
			{
				//если столбец не константа. Некорректное определение типа в луа скрипте может добавить столбцы неправильного типа
				if(column.Name.ArgType != EArgumentType.Self)
				{	
					isInnerDataExist = true;
					break;
				}	
			}
			// If any column name is not a constant, Items is cleared and the placeholder columns
			// are added. Otherwise the grid's columns are dropped and rebuilt, one per model item,
			// in order.
			if(isInnerDataExist)
			{
				Items.Clear();
				InitStartElements();
			}
			else
			{			
                Items.Clear();
			    m_Grid.Columns = null;
			  	foreach (GridColumnItem t_DataItem in (Data as DataGridControl).Values)
		    		AddItem(t_DataItem);
			}

            SetFont();
            this.DataSync();
		}

		//добавить колонку привязанную к элементу данных
		private OGrid2.CDataColumn AddBoundColumn(GridColumnItem DataItem)
		{
			OGrid2.CDataColumn t_Column = new OGrid2.CDataColumn();
			SetDEProperties(t_Column);
			// The caption comes from the name's value, Name and FieldName both use Field, and
			// visibility and width from the model override the SetDEProperties defaults.
			t_Column.Caption = DataItem.Name.Value.ToString();
			t_Column.Name = DataItem.Field;
			
			t_Column.FieldName = DataItem.Field;
			t_Column.Visible = DataItem.Visible.Value;
			t_Column.Width = DataItem.Width;
			int length = m_Grid.Columns.Length;
			OGrid2.CDataColumn[] cols = new OGrid2.CDataColumn[length + 1];
			cols[length] = t_Column;
			for(int i = 0;i < length;i++)
			{
				cols[i] = m_Grid.Columns[i];
			}
			m_Grid.Columns = cols;
			return t_Column;
		}

		//установить параметры колонки
		private void SetDEProperties(OGrid2.CDataColumn newColumn)
		{
			// Columns are created unsortable, without an editor, and visible.
			newColumn.AllowSort = false;
			
			newColumn.ColumnEdit = null;
			
			newColumn.Visible = true;

		}

		
		public override void UpdateSize(IFormControl sender)
		{
			base.UpdateSize(sender);
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();
		}

		//переопределим размер
		public override void Resize()
		{
			base.Resize();
		}

      
		//обработчик нажатия мыши
		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
		
			base.UserPaintPanel_MouseDown(sender, e);
		}


		//перемещение мышки для таблицы
		void m_Grid_MouseMove(object sender, MouseEventArgs e)
		{
	
			m_Panel_MouseMove(sender, e);
		}

		//синхронизация объекта
		public override void DataSync()
		{

            // Sizes are checked before base.DataSync, and width is applied before height is
            // checked: a width of 90 with a height of 89 throws after the width is set.
            DataGridControl t_Data = this.Data as DataGridControl;
            if (t_Data.SizeWidth < 90)
            {
                String Error = "Недопустимая ширина для таблицы";
                Error = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.tablewidthincorrect", Error);
                throw new InvalidPropertyValueException(Error);
            }
            this.SizeWidth = t_Data.SizeWidth;
            if (t_Data.SizeHeight < 90)
            {
                String Error = "Недопустимая высота для таблицы";
                Error = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.tableheightincorrect", Error);
                throw new InvalidPropertyValueException(Error);
            }           
            this.SizeHeight = t_Data.SizeHeight;

			//применяем заголовок и подписку
			base.DataSync();
		}


		//очистка грида
		public override void Dispose()
		{
			//освободим ресурсы
			base.Dispose();
			// The grid is released after the base, and only if it is not already disposed.
			if (m_Grid != null && !m_Grid.IsDisposed)
				m_Grid.Dispose();
		}
		
		
		/// <summary>
		/// Maps a column id or field name to its CDataColumn; filled by AddItem.
		/// </summary>
		System.Collections.Hashtable m_htItems;
		private int m_nSizeHeight;
		int m_nColumnCount;
		
		//координаты группы контролов по умолчанию.
		public static readonly Point m_set_StartLocation = new Point(1, 1);
		
		
		
		public System.Collections.Hashtable Items
		{
			get { return m_htItems; }
		}
		
	
				
		public int SizeHeight
		{
			set 
			{ 
				// Height goes straight to the grid, then size and position are recomputed.
				m_nSizeHeight = value;
				this.m_Grid.Height = value;
				UpdateSize(null);
				SetControl(LeftInterval);
	
			}
			get { return m_nSizeHeight; }
		}
		
		lanvariaGridUI m_Grid;
		
		public DataTable DataSource
		{
			set
			{
				// A table is bound only while Items is empty; the grid then builds its own
				// columns, which get the grid font.
				if (Items.Count == 0)
				{
					m_Grid.DataSource = value;
					m_Grid.PopulateColumns();
					this.SetColumnsFont();
				}
			}
		}
	}
}
