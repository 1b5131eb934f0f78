/*
 * A user control that lists a collection of SIP channel streams in a grid, with Add, Edit and
 * Delete buttons beside it. Assigning Streams binds the collection to the grid and keeps the same
 * stream focused, matched by its Id. Add and Edit open no form here: they raise OnModifyStream
 * with the stream and a flag that is true for a new stream, so the host decides what to show.
 * Delete removes the focused row, moves focus to a neighbouring row and raises OnDeletedStream. A
 * custom draw handler paints the line type column as an icon with a localized label, and the trunk
 * count column as plain text.
 */
namespace galriTra.Admin.Workplaces.PropertyPages.Sub
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using galriTra.Controls;
	using lanvaria.Objects;

	/// <summary>
	/// Список потоков.
	/// </summary>
	public class StreamList : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Prefix for every localization key used in SetLanguage and in the custom draw handler.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.map.";

		private galriTra.Controls.lanvariaLabel InfoLabel;
		private galriTra.Controls.lanvariaButton btnDel;
		private galriTra.Controls.lanvariaButton btnAdd;
		private galriTra.Controls.lanvariaButton btnEdit;
		private galriTra.Controls.lanvariaGridUI grdStreams;
		public event MethodInvoker OnDeletedStream;
		public event ModifyStreamHandler OnModifyStream;
		/// <summary>
		/// Collection bound to the grid; btnAdd_Click adds new streams to it directly.
		/// </summary>
		private CSipChannelStreamCollection m_Streams;		
		private galriTra.Controls.OGrid2.CDataColumn colId;
		private galriTra.Controls.OGrid2.CDataColumn colName;
		private galriTra.Controls.OGrid2.CDataColumn colUserName;
		private galriTra.Controls.OGrid2.CDataColumn colLogin;
		private galriTra.Controls.OGrid2.CDataColumn colLineType;
		private galriTra.Controls.OGrid2.CDataColumn colTrunk;

		public StreamList()
		{
			InitializeComponent();
			// Must run after InitializeComponent, which creates grdStreams, and before
			// SetLanguage, which sets captions on the columns created here.
			InitializeGridControl();
			SetStyle(ControlStyles.UserMouse | ControlStyles.Selectable,true);


			this.SetLanguage();
			this.grdStreams.ColorGroup = EColorGroup.Yellow;

			//Инициализация

			// buttons
			this.btnAdd.UseColorGroup = true;
			this.btnAdd.ColorGroup = EColorGroup.Yellow;
			this.btnEdit.UseColorGroup = true;
			this.btnEdit.ColorGroup = EColorGroup.Yellow;
			this.btnDel.UseColorGroup = true;
			this.btnDel.ColorGroup = EColorGroup.Yellow;		
		}
		
		/// <summary>
		/// Инициалезация грида.
		/// </summary>
		void InitializeGridControl()
		{	
			//Столбцы
			this.colId = new galriTra.Controls.OGrid2.CDataColumn("","Id");
			// Hidden from view but still needed, because LocateByValue searches this column for a
			// stream Id to restore focus.
			this.colId.Visible = false;
			this.colName = new galriTra.Controls.OGrid2.CDataColumn("","Name");
			this.colName.Width = 100f;
			this.colUserName = new galriTra.Controls.OGrid2.CDataColumn("","UserName");
			this.colUserName.Width = 80f;
			this.colLogin = new galriTra.Controls.OGrid2.CDataColumn("","Login");
			this.colLogin.Width = 80f;
			this.colLineType = new galriTra.Controls.OGrid2.CDataColumn("","LineType");
			this.colLineType.Width = 80;
			this.colTrunk = new galriTra.Controls.OGrid2.CDataColumn("","TrunkCount");
			// The draw handler paints this column itself whenever the cell has a value, using its
			// own string format.
			this.colTrunk.Alignment = StringAlignment.Far;
			this.colTrunk.Width = 100f;
			this.grdStreams.Columns = new galriTra.Controls.OGrid2.CDataColumn[]{
				this.colId,
				this.colName,
				this.colUserName,
				this.colLogin,
				this.colLineType , 
				this.colTrunk
			};
			this.grdStreams.CustomDrawCell += new OGrid2.CustomDrawHandler(this.grdStreams_CustomDrawCell);
			this.grdStreams.DoubleClick += new EventHandler(this.grdStreams_DoubleClick);
		}

		/// <summary>
		/// Освобождение неуправляемых ресурсов.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Свойства.

		/// <summary>
		/// Список потоков.
		/// </summary>
		public CSipChannelStreamCollection Streams
		{
			get
			{
				return m_Streams;
			}
			set
			{
				m_Streams = value;
				// The rebind is bracketed by BeginDataUpdate and EndDataUpdate, and EndDataUpdate
				// sits in finally so it still runs if rebinding throws; errors are logged, not
				// rethrown.
				this.grdStreams.BeginDataUpdate();
				try
				{
					// Запоминаем фокус
					CSipChannelStream cur = grdStreams.GetRow(grdStreams.FocusedRowHandle) as CSipChannelStream;
					// The focused stream's Id is read before DataSource changes; Guid.Empty stands
					// for no focused stream.
					Guid focused = Guid.Empty;
					if(cur != null)
					{
						focused = cur.Id;
					}
					grdStreams.DataSource = m_Streams;
					// Ставим фокус обратно
					int index = grdStreams.LocateByValue(0,colId,focused);
					// The row index found for the saved Id in colId is assigned straight to the
					// focus.
					grdStreams.FocusedRowHandle = index;
				}
				catch(Exception err)
				{
					ClientStatic.Log("AdminWorkplaces.Streams",err);
				}
				finally
				{
					grdStreams.EndDataUpdate();
				}
			}
		}

		/// <summary>
		/// Сфокусированный поток.
		/// </summary>
		public Guid FocusedStream
		{
			get
			{
				// Returns Guid.Empty when the focused row is missing or does not hold a
				// CSipChannelStream.
				CSipChannelStream streamInfo = grdStreams.GetRow(grdStreams.FocusedRowHandle) as CSipChannelStream;
				if(streamInfo != null)
				{
					return streamInfo.Id;
				}
				return Guid.Empty;
			}
			set
			{
				// Uses the same Id lookup in colId as the Streams setter.
				int index = grdStreams.LocateByValue(0,colId,value);
				grdStreams.FocusedRowHandle = index;			
			}
		}
		
		#endregion

		#region Инициализация.

		private System.ComponentModel.Container components = null;

		void InitializeComponent()
		{
			this.InfoLabel = new galriTra.Controls.lanvariaLabel();
			this.btnDel = new galriTra.Controls.lanvariaButton();
			this.btnAdd = new galriTra.Controls.lanvariaButton();
			this.btnEdit = new galriTra.Controls.lanvariaButton();
			this.grdStreams = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// InfoLabel
			// 
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.InfoLabel.Location = new System.Drawing.Point(16, 16);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(134, 16);
			this.InfoLabel.TabIndex = 30;
			this.InfoLabel.Text = "#Информация о потоках";
			// 
			// btnDel
			// 
			this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
			this.btnDel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
			this.btnDel.BackColor3 = System.Drawing.Color.White;
			this.btnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDel.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.btnDel.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnDel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDel.Image = null;
			this.btnDel.Location = new System.Drawing.Point(552, 96);
			this.btnDel.Name = "btnDel";
			this.btnDel.ShowFocusRect = true;
			this.btnDel.Size = new System.Drawing.Size(88, 24);
			this.btnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDel.TabIndex = 34;
			this.btnDel.Text = "#Удалить";
			this.btnDel.UseColorGroup = false;
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAdd.Image = null;
			this.btnAdd.Location = new System.Drawing.Point(552, 32);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ShowFocusRect = true;
			this.btnAdd.Size = new System.Drawing.Size(88, 24);
			this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAdd.TabIndex = 33;
			this.btnAdd.Text = "#Добавить";
			this.btnAdd.UseColorGroup = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
			this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
			this.btnEdit.BackColor3 = System.Drawing.Color.White;
			this.btnEdit.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnEdit.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.btnEdit.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnEdit.Image = null;
			this.btnEdit.Location = new System.Drawing.Point(552, 64);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.ShowFocusRect = true;
			this.btnEdit.Size = new System.Drawing.Size(88, 24);
			this.btnEdit.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnEdit.TabIndex = 34;
			this.btnEdit.Text = "#Изменить";
			this.btnEdit.UseColorGroup = false;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// grdStreams
			// 
			this.grdStreams.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdStreams.BackColor = System.Drawing.Color.White;
			this.grdStreams.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdStreams.BorderWidth = 1;
			this.grdStreams.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.grdStreams.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdStreams.DataSource = null;
			this.grdStreams.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdStreams.HeaderHeight = 22;
			this.grdStreams.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdStreams.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdStreams.LoadColumnWidthFromRegistry = true;
			this.grdStreams.Location = new System.Drawing.Point(16, 32);
			this.grdStreams.Name = "grdStreams";
			this.grdStreams.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdStreams.Size = new System.Drawing.Size(520, 180);
			this.grdStreams.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdStreams.TabIndex = 35;
			this.grdStreams.Text = "oGrid1";
			// 
			// StreamList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.grdStreams);
			this.Name = "StreamList";
			this.Size = new System.Drawing.Size(656, 228);
			this.SizeChanged += new System.EventHandler(this.StreamList_SizeChanged);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Установка языка.
		/// </summary>
		void SetLanguage()
		{
			// Replaces the placeholder texts set in InitializeComponent; each Lang.Get call takes
			// a key under m_LangPref and a Russian default.
			this.InfoLabel.Text = Lang.Get(m_LangPref + "labels.streaminfo","Информация о потоках");
			this.btnDel.Text = Lang.Get(m_LangPref + "buttons.deletestream","Удалить");
			this.btnAdd.Text = Lang.Get(m_LangPref + "buttons.addstream","Добавить");
			this.btnEdit.Text = Lang.Get(m_LangPref + "buttons.editstream","Изменить");
			this.colName.Caption = Lang.Get(m_LangPref + "table.streamname","Название потока");
			this.colLogin.Caption = Lang.Get(m_LangPref + "table.login","Логин");
			this.colLineType.Caption = Lang.Get(m_LangPref + "table.linetype","Тип линий");
			this.colTrunk.Caption = Lang.Get(m_LangPref + "table.trunkcount","Кол-во транков");
			this.colUserName.Caption = Lang.Get(m_LangPref + "table.account" , "Аккаунт");
		}
		#endregion

		#region Обработчики событий.

		/// <summary>
		/// Кнопка Добавить поток.
		/// </summary>
		void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{			
				// Создаем новый
				CSipChannelStream newStream = PropertyGate.StaticGetNewStream();

				// Going through the Streams setter binds the new empty collection to the grid, so
				// the stream added below appears in it.
				if (this.m_Streams == null)
					this.Streams = new CSipChannelStreamCollection();
				// The new stream takes its ParentGate from the first existing stream, when the
				// collection already holds one.
				if (this.m_Streams.Count > 0)
				{
					CSipChannelStream st = this.m_Streams[0];
					newStream.ParentGate = st.ParentGate;
				}

				// The stream is added before EditStream, so it is already in the collection when
				// OnModifyStream fires with isnew set to true.
				this.m_Streams.Add(newStream);
			
				// Показываем свойства его.
				EditStream(newStream,true);
			}
			catch(Exception err)
			{
				ClientStatic.Log(err);
			}
		}

		/// <summary>
		/// Кнопка Удалить поток.
		/// </summary>
		void btnDel_Click(object sender, System.EventArgs e)
		{
			try
			{			
				int row = grdStreams.FocusedRowHandle;
				// Удаляем админского потока.
				CSipChannelStream si = grdStreams.GetRow(row) as CSipChannelStream;
				if(si != null)
				{
					this.grdStreams.DeleteRow(row);
					// Focus stays on the same index unless the last row was deleted. With rows 0
					// to 4, deleting row 4 leaves RowCount 4, which is at most 4, so focus moves
					// to row 3. Deleting row 2 leaves focus on row 2, which now holds the next
					// stream. Deleting the only row gives -1.
					if(grdStreams.RowCount <= row)
					{
						row--;
					}
					grdStreams.FocusedRowHandle = row;
					// вызываем событие.
					if(this.OnDeletedStream != null)
					{
						// Raised only after a row holding a stream was actually deleted.
						OnDeletedStream();
					}
				}
				
			}
			catch(Exception err)
			{
				ClientStatic.Log(err);
			}
		}
		
		/// <summary>
		/// Кнопка Изменить поток.
		/// </summary>
		void btnEdit_Click(object sender, System.EventArgs e)
		{
			try
			{			
				int row = grdStreams.FocusedRowHandle;
				CSipChannelStream si = grdStreams.GetRow(row) as CSipChannelStream;
				if(si != null)
				{
					// Показываем свойства его.
					EditStream(si,false);				
				}
				
			}
			catch(Exception err)
			{
				ClientStatic.Log(err);
			}
		}

		/// <summary>
		/// Раскрывает форму для редактирования или создания потока.
		/// </summary>
		void EditStream(CSipChannelStream stream,bool isnew)
		{
			// With no subscriber, Add and Edit change nothing beyond Add's insertion into the
			// collection.
			if(OnModifyStream != null)
			{
				OnModifyStream(stream,isnew);
			}
		}
		
		
		#endregion
		
		#region Работа с Гридом.
		
		void StreamList_SizeChanged(object sender, System.EventArgs e)
		{
			
		}

		private void grdStreams_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			if(e.Column == this.colLineType)
			{
				// Внутренний/Внешний
				string image = "";
				string label = "";
				if(e.CellValue != null)
				{
					// The cell value is cast directly to the line type enum; for other values the
					// image name and label stay empty.
					ESipStreamLineType tp = (ESipStreamLineType)e.CellValue;
					switch(tp)
					{
						case ESipStreamLineType.Internal:
							image = "ICON_call_in";
							label = Lang.Get(m_LangPref + "sets.linetypes.int","Внутренние");
							break;
						case ESipStreamLineType.External:
							image = "ICON_call_out";
							label = Lang.Get(m_LangPref + "sets.linetypes.ext","Внешние");
							break;
					}
					// Отрисовываем их
					Bitmap b = XmlResource.GetImageByName(image);
					int width=0;
					int height=0;
					// Width and height are read under a lock on the bitmap object.
					lock(b)
					{
						height=b.Height;
						width=b.Width;
					}					
					
					int x = e.Bounds.Left + 4;
					// Centers the bitmap height vertically. For example, bounds top 10, bounds
					// height 20 and image height 16 give y = 12, and the image is drawn in a 12 by
					// 12 box at y + 2 = 14.
					int y = e.Bounds.Top + (e.Bounds.Height - height)/2;
					galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics,b,new Rectangle(x,y+2,12,12));

					// The text starts after the bitmap's actual width plus 2 pixels, not after the
					// 12 pixel box the image is drawn into.
					int x1 = x + width + 2;
					e.Graphics.DrawString(label,e.Appearance.Font,Brushes.Black,new Rectangle(x1,y+1,e.Bounds.Right - x1,e.Bounds.Height-2),ClientStatic.SF_NearNear_dots);
					// Marks the cell as painted so default drawing is skipped; cells with a null
					// value fall through to default drawing.
					e.Handled = true;
					return;					
				}
			}
			else if (e.Column == this.colTrunk)
			{
				string trunks = "";
				if(e.CellValue != null)
				{
					trunks = e.CellValue.ToString();
					int x = e.Bounds.Left + 2;
					int y = e.Bounds.Top;
					e.Graphics.DrawString(trunks,e.Appearance.Font,Brushes.Black,new Rectangle(x,y+1,e.Bounds.Right - x,e.Bounds.Height-2),ClientStatic.SF_NearNear_dots);
					e.Handled = true;
				}
			}
			

		}

		private void grdStreams_DoubleClick(object sender, System.EventArgs e)
		{
			MouseEventArgs me = e as MouseEventArgs;
			if(me.Button == MouseButtons.Left)
			{
				// The hit test uses the current mouse position converted to grid coordinates, not
				// coordinates from the event arguments.
				Point point = this.grdStreams.PointToClient(Control.MousePosition);
				OGrid2.GridHitInfo hit = grdStreams.CalcHitInfo(point);

				// Смотрим па какую строку попали
				if(hit.InRow || hit.InRowCell)
				{
					// Смотрим строку
					CSipChannelStream streamInfo = this.grdStreams.GetRow(hit.RowHandle) as CSipChannelStream;
					if(streamInfo != null)
					{
						// Opens the clicked stream for editing with isnew false, the same path as
						// the Edit button.
						EditStream(streamInfo,false);
					}
				}
			}

		}
		#endregion
	}
}
