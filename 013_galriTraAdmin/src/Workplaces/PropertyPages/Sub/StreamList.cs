/*
 * A WinForms user control that lists SIP channel streams in a grid, with buttons to add, edit and
 * delete them. Assigning Streams rebinds the grid and tries to keep focus on the same stream,
 * matched by Id through the hidden colId column. The control opens no editor itself: adding
 * appends a stream to the bound collection, and both add and edit (button or left double-click) go
 * through EditStream, which raises OnModifyStream for the host. Deleting removes the focused grid
 * row and then raises OnDeletedStream. The line type and trunk count cells are painted by a custom
 * draw handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.PropertyPages.Sub
{
	public class StreamList : UserControl
	{
		private System.ComponentModel.Container components = null;

		private lanvariaLabel InfoLabel;
		private lanvariaButton btnDel;
		private lanvariaButton btnAdd;
		private lanvariaButton btnEdit;
		private lanvariaGridUI grdStreams;

		/// <summary>
		/// Raised with no arguments after a row is deleted, so listeners must read Streams or
		/// FocusedStream to see the new state.
		/// </summary>
		public event MethodInvoker OnDeletedStream = null;
		/// <summary>
		/// Receives the stream and a flag that is true only when the call comes from btnAdd_Click.
		/// </summary>
		public event ModifyStreamHandler OnModifyStream = null;
		
		private CSipChannelStreamCollection m_Streams = null;
		public CSipChannelStreamCollection Streams 
		{
			get 
			{
				return m_Streams;
			}
			set 
			{
				m_Streams = value;
				grdStreams.BeginDataUpdate();
				
				try
				{
					// The focused stream's Id is captured before DataSource changes, because
					// rebinding can change row handles.
					CSipChannelStream row = grdStreams.GetRow(grdStreams.FocusedRowHandle) as CSipChannelStream;
					Guid streamId = Guid.Empty;
					if(row != null)
					{
						streamId = row.Id;
					}
					grdStreams.DataSource = m_Streams;
					// When nothing was focused, this searches for Guid.Empty. The result is
					// assigned as is, whereas btnAdd_Click clamps a negative result to 0.
					int newrow = grdStreams.LocateByValue(0, colId, streamId);
					grdStreams.FocusedRowHandle = newrow;
				}
				catch (Exception ex) 
				{
					// Errors are logged and swallowed, and finally still calls EndDataUpdate so
					// that every BeginDataUpdate is paired.
					ClientStatic.Log("AdminWorkplaces.Streams", ex);
				}
				finally
				{
					grdStreams.EndDataUpdate();
				}
			}
		}
        
		public Guid FocusedStream 
		{
			get 
			{
				// Returns Guid.Empty when the focused row is missing or is not a
				// CSipChannelStream.
				CSipChannelStream stream = grdStreams.GetRow(grdStreams.FocusedRowHandle) as CSipChannelStream;
				if(stream != null)
				{
					return stream.Id;
				}
			
				return Guid.Empty;
			}
			set 
			{
				// The setter finds the row by Id in colId, so focus follows the stream even when
				// sorting has moved its row.
				int handle = grdStreams.LocateByValue(0, colId, value);
				grdStreams.FocusedRowHandle = handle;
			}
		}

		
		private CDataColumn colId;
		private CDataColumn colName;
		private CDataColumn colUserName;
		private CDataColumn colLogin;
		private CDataColumn colLineType;
		private CDataColumn colTrunk;

		/// <summary>
		/// Order matters: InitializeComponent creates the grid and buttons, InitializeGridControl
		/// creates the columns, and SetLanguage then sets their captions, which would fail if the
		/// columns did not exist yet.
		/// </summary>
		public StreamList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			InitializeGridControl();

			SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);

			SetLanguage();

            // InitializeComponent sets UseColorGroup to false on each button, so the green group
            // is switched on here, after it.
            grdStreams.ColorGroup = EColorGroup.Green;
            btnAdd.UseColorGroup = true;
            btnAdd.ColorGroup = EColorGroup.Green;
            btnEdit.UseColorGroup = true;
            btnEdit.ColorGroup = EColorGroup.Green;
            btnDel.UseColorGroup = true;
            btnDel.ColorGroup = EColorGroup.Green;
		}

		private void InitializeGridControl()
		{
			// Columns are bound by property name. colId is hidden, yet every row lookup by Id
			// depends on it.
			colId = new CDataColumn("", "Id");
			colId.Visible = false;

			colName = new CDataColumn("", "Name");
			colName.Width = 100;
			
			colUserName = new CDataColumn("", "UserName");
			colUserName.Width = 80;

			colLogin = new CDataColumn("", "Login");
			colLogin.Width = 80;

			colLineType = new CDataColumn("", "LineType");
			colLineType.Width = 80;

			colTrunk = new CDataColumn("", "TrunkCount");
			colTrunk.Alignment = StringAlignment.Far;
            colTrunk.Width = 100;
						
			grdStreams.Columns = new CDataColumn[]
			{
				colId,
				colName,
				colUserName,
				colLogin,
				colLineType,
				colTrunk
			};

            // The grid is sorted by name, so grid row order can differ from collection order. This
            // is why rows are located by Id, not by index.
            grdStreams.SortColumn(colName, true);

			grdStreams.CustomDrawCell += new CustomDrawHandler(grdStreams_CustomDrawCell);
			grdStreams.DoubleClick += new EventHandler(grdStreams_DoubleClick);			
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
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
            this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.InfoLabel.Location = new System.Drawing.Point(16, 16);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(132, 13);
            this.InfoLabel.TabIndex = 30;
            this.InfoLabel.Text = "#Информация о потоках";
            // 
            // btnDel
            // 
            this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnDel.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnDel.BackColor3 = System.Drawing.Color.White;
            this.btnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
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
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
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
            this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnEdit.BackColor3 = System.Drawing.Color.White;
            this.btnEdit.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnEdit.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnEdit.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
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
            this.grdStreams.AllowColumnResize = true;
            this.grdStreams.AllowSort = true;
            this.grdStreams.AllowToolTip = false;
            this.grdStreams.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdStreams.BackColor = System.Drawing.Color.White;
            this.grdStreams.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStreams.BorderWidth = 1;
            this.grdStreams.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.grdStreams.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdStreams.DataSource = null;
            this.grdStreams.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdStreams.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdStreams.DrawLines = false;
            this.grdStreams.FocusedColumn = null;
            this.grdStreams.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStreams.HeaderHeight = 22;
            this.grdStreams.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdStreams.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdStreams.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.grdStreams.LoadColumnWidthFromRegistry = true;
            this.grdStreams.Location = new System.Drawing.Point(16, 32);
            this.grdStreams.MultiSelect = false;
            this.grdStreams.Name = "grdStreams";
            this.grdStreams.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdStreams.Size = new System.Drawing.Size(520, 180);
            this.grdStreams.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdStreams.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdStreams.TabIndex = 35;
            this.grdStreams.Text = "oGrid1";
            this.grdStreams.TopPixel = 0;
            this.grdStreams.TopRowIndex = 0;
            // 
            // StreamList
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.grdStreams);
            this.Controls.Add(this.InfoLabel);
            this.Name = "StreamList";
            this.Size = new System.Drawing.Size(656, 228);
            this.SizeChanged += new System.EventHandler(this.StreamList_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region Language
		/// <summary>
		/// Each text has a key under this prefix and a Russian fallback that is used when no
		/// translation is returned.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.map.";

		private void SetLanguage()
		{
            InfoLabel.Text = Lang.Get(m_LangPref + "labels.streaminfo", "Информация о потоках");
            btnDel.Text    = Lang.Get(m_LangPref + "buttons.deletestream", "Удалить");
            btnAdd.Text    = Lang.Get(m_LangPref + "buttons.addstream", "Добавить");
            btnEdit.Text   = Lang.Get(m_LangPref + "buttons.editstream", "Изменить");
            
            colName.Caption = Lang.Get(m_LangPref + "table.streamname", "Название потока");
            colLogin.Caption = Lang.Get(m_LangPref + "table.login", "Логин");
            colLineType.Caption = Lang.Get(m_LangPref + "table.linetype", "Тип линий");
            colTrunk.Caption = Lang.Get(m_LangPref + "table.trunkcount", "Кол-во транков");
            colUserName.Caption = Lang.Get(m_LangPref + "table.account", "Аккаунт");
		}
		#endregion


		#region Events
		private void StreamList_SizeChanged(object sender, System.EventArgs e)
		{
		}

        #endregion

        #region management

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            try
            {
                CSipChannelStream newStream = PropertyGate.StaticGetNewStream();
                if(m_Streams == null)
                {
                    // Assigning through the property instead of the field also binds the new empty
                    // collection to the grid.
                    Streams = new CSipChannelStreamCollection();
                }
                // The new stream takes its ParentGate from the first stream in the list, when the
                // list already holds one.
                if(m_Streams.Count > 0)
                {
                    // A new stream takes its ParentGate from the first stream in the list, if
                    // there is one.
                    CSipChannelStream firstStream = m_Streams[0];
                    newStream.ParentGate = firstStream.ParentGate;
                }

                m_Streams.Add(newStream);

                // After the add, the row is located by Id because sorting may have placed the new
                // stream anywhere. If it is not found, focus falls back to row 0.
                int newrow = grdStreams.LocateByValue(0, colId, newStream.Id);
                if(newrow < 0)
                {
                    newrow = 0;
                }
                
                grdStreams.SetFocusedRowHandleAndScroll(newrow);
                
                // isnew is true here, so the host can tell that the stream it is editing was just
                // created.
                EditStream(newStream, true);
            }
            catch (Exception ex) 
            {
                ClientStatic.Log(ex);
            }
        }

        private void btnDel_Click(object sender, System.EventArgs e)
        {
            try
            {
                int handle = grdStreams.FocusedRowHandle;
                CSipChannelStream stream = grdStreams.GetRow(handle) as CSipChannelStream;
                if(stream != null)
                {
                    // Only the grid row is deleted here; m_Streams is not touched directly.
                    grdStreams.DeleteRow(handle);

                    // Focus steps back when the deleted row was the last one. For example, with 3
                    // rows and handle 2, RowCount becomes 2, which is at most 2, so focus moves to
                    // 1. Deleting the only row leaves the handle at -1.
                    if(grdStreams.RowCount <= handle)
                    {
                        handle--;
                    }
                    
                    grdStreams.FocusedRowHandle = handle;

					if (OnDeletedStream != null) OnDeletedStream();
                }
            }
            catch (Exception ex) 
            {
                ClientStatic.Log(ex);
            }
        }

        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            try
            {
                int handle = grdStreams.FocusedRowHandle;
                CSipChannelStream stream = grdStreams.GetRow(handle) as CSipChannelStream;
                if(stream != null)
                {
                    EditStream(stream, false);
                }
            }
            catch (Exception ex) 
            {
                ClientStatic.Log(ex);
            }
        }

        
        private void grdStreams_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            if(e.Column == colLineType)
            {
                string icon = "";
                string typetext = "";
                if(e.CellValue != null)
                {
                    // The cell value is cast straight to ESipStreamLineType. Only Internal and
                    // External set an icon and text.
                    ESipStreamLineType linetype = (ESipStreamLineType)e.CellValue;
                    switch(linetype)
                    {
                        case ESipStreamLineType.Internal:
                            icon = "ICON_call_in";
                            typetext = Lang.Get(m_LangPref + "sets.linetypes.int", "Внутренние");
                            break;
                        case ESipStreamLineType.External:
                            icon = "ICON_call_out";
                            typetext = Lang.Get(m_LangPref + "sets.linetypes.ext", "Внешние");
                            break;
                    }

                    Bitmap image = XmlResource.GetImageByName(icon);
                    int width;
                    int height;
                    // The image's size is read inside a lock on the bitmap returned by
                    // XmlResource.
                    lock(image)
                    {
                        height = image.Height;
                        width = image.Width;
                    }
                    // The icon is drawn at 12x12, 4 px from the left edge, with y centered using
                    // the image's own height. For a 20 px cell and a 16 px image, y is Top+2. The
                    // text then starts at x + image width + 2, so with Left 100 and a 16 px image
                    // it starts at 122.
                    int x = e.Bounds.Left + 4;
                    int y = e.Bounds.Top + (e.Bounds.Height - height) / 2;

                    galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, image, new Rectangle(x,y+2,12,12));
                    int tx = x + width + 2;
                    e.Graphics.DrawString(typetext, e.Appearance.Font, Brushes.Black, new Rectangle(tx, y+1, e.Bounds.Right-tx, e.Bounds.Height-2), ClientStatic.SF_NearNear_dots);
                    // Handled is set so the grid skips its default drawing; the return then ends
                    // the handler for this cell.
                    e.Handled = true;
                    return;
                }
            }
            else if(e.Column == colTrunk)
            {
                if(e.CellValue != null)
                {
                    // The trunk count is drawn as its ToString text, inset 2 px from the left with
                    // the near/near format, and Handled suppresses default drawing.
                    string count = e.CellValue.ToString();
                    
                    int tx = e.Bounds.Left + 2;
                    int ty = e.Bounds.Top;

                    e.Graphics.DrawString(count, e.Appearance.Font, Brushes.Black, new Rectangle(tx, ty+1, e.Bounds.Right-tx, e.Bounds.Height-2), ClientStatic.SF_NearNear_dots);
                    e.Handled = true;
                }
            }
        }

        #region Edit
        private void grdStreams_DoubleClick(object sender, System.EventArgs e)
        {
            if((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                // The hit test uses the current cursor position converted to grid coordinates, so
                // only double-clicks on a row or row cell open a stream.
                Point p = grdStreams.PointToClient(MousePosition);
                GridHitInfo hit = grdStreams.CalcHitInfo(p);

                if(hit.InRow || hit.InRowCell)
                {
                    CSipChannelStream stream = grdStreams.GetRow(hit.RowHandle) as CSipChannelStream;
                    if(stream != null)
                    {
                        EditStream(stream, false);
                    }
                }
            }
        }

        private void EditStream(CSipChannelStream stream, bool isnew)
        {
            // Nothing happens unless the host has subscribed to OnModifyStream.
            if(OnModifyStream != null) OnModifyStream(stream, isnew);
        }
        #endregion

        #endregion
        
	}
}
