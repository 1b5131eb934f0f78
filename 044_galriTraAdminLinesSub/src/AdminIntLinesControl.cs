/*
 * Shows internal lines in a grid with columns for server, type icon, stream, ID, name, enabled
 * flag, city flag and code; name, code, enabled and city are edited through two shared in-cell
 * editors. Load, ClientShow and the IntLines setter all go through RefreshLines, which in full
 * mode re-fetches the lines from ClientStatic.CP, rebinds the grid and restores focus to the
 * previously focused line by its ID string. A committed row edit raises RowUpdated, which hands
 * the CIntLine to SetLine for saving. The Full flag controls layout, fetching, saving and whether
 * the server column shows.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Controls.OGrid2;

namespace galriTra.Admin.Lines.Sub
{
	public class AdminIntLinesControl : System.Windows.Forms.UserControl, IClientControl
	{
		new private galriTra.Controls.lanvariaLabel lblList;
		private galriTra.Controls.lanvariaGridUI gridItems;
		private CDataColumn colId;
		private CDataColumn colServer;
		private CDataColumn colImg;
		private CDataColumn colStream;
		private CDataColumn colEnabled;
		private CDataColumn colCity;
		private CDataColumn colName;
		private CDataColumn colCode;
		private ORepositoryItemCheckEdit chkEdit;
		private ORepositoryItemTextBox txtEdit;
        
		/// <summary>
		/// The setter only repositions controls: false hides the label and puts the grid at top 16,
		/// true shows it at 32. Height is always Height - Top - 13, so a 272-high control in full
		/// mode gets a 227-high grid.
		/// </summary>
		public bool Full
		{
			set
			{
				this.m_Full = value;
				if (!this.m_Full)
				{
					this.gridItems.Top = 16;
					this.lblList.Visible = false;
					this.gridItems.Height = this.Height - this.gridItems.Top - 13;
				}
				else
				{
					this.gridItems.Top = 32;
					this.lblList.Visible = true;
					this.gridItems.Height = this.Height - this.gridItems.Top - 13;
				}
			}
			get
			{
				return m_Full;
			}
		}

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// In full mode with a non-null ClientStatic.CP, RefreshLines replaces whatever was
		/// assigned here with the server list. An externally supplied collection therefore stays
		/// bound only when Full is false or CP is null.
		/// </summary>
		private IntLineItemCollection m_IntLines = new IntLineItemCollection();
		/// <summary>
		/// Key prefix for every Lang.Get lookup in SetLanguage, e.g.
		/// "cli.modules.admin.lines.table.server".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.lines.";

		private bool m_Full = true;

		public IntLineItemCollection IntLines
		{
			set
			{
				this.m_IntLines = value;
				this.RefreshLines();
			}
			get
			{
				return m_IntLines;
			}
		}

		/// <summary>
		/// The order matters: InitializeComponent creates gridItems and lblList,
		/// InitializeGridControl needs gridItems to attach columns and handlers, and SetLanguage
		/// needs the columns to exist. The Light colour group then overrides the Orig group set in
		/// the designer code.
		/// </summary>
		public AdminIntLinesControl()
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();
			this.gridItems.ColorGroup = EColorGroup.Light;
			this.chkEdit.ColorGroup = EColorGroup.Light;
			this.txtEdit.ColorGroup = EColorGroup.Light;
		}

		private void InitializeGridControl()
		{
			// One check editor serves both the Enabled and City columns, and one text editor
			// serves both Name and Code, so a setting changed on either editor affects two
			// columns.
			this.chkEdit = new ORepositoryItemCheckEdit();
			this.chkEdit.Name = "chkEdit";

			this.txtEdit = new ORepositoryItemTextBox();
			this.txtEdit.Name = "txtEdit";

			// Captions set here are overwritten by SetLanguage. The image column is not, so it
			// keeps its empty caption.
			this.colServer = new CDataColumn();
			this.colServer.Caption = "#Сервер";
			this.colServer.FieldName = "ServerName";
			this.colServer.TextEditorStyle = CDataColumn.ETextEditorStyle.Standard;
			this.colServer.Alignment = StringAlignment.Near;
			this.colServer.VisibleIndex = 0;
			this.colServer.HighLighted = true;
			this.colServer.Width = 62;

			this.colImg = new CDataColumn();
			this.colImg.Caption = "";
			// The cells of this column are painted with an icon by gridItems_CustomDrawCell
			// instead of showing the bound value.
			this.colImg.FieldName = "LineTypeSorted";
			this.colImg.FixedWidth = true;
			this.colImg.VisibleIndex = 1;
			this.colImg.HighLighted = true;
			this.colImg.Width = 35;

			this.colStream = new CDataColumn();
			this.colStream.Caption = "#Поток";
			this.colStream.FieldName = "ParentStream";
			this.colStream.Name = "colStream";
			this.colStream.VisibleIndex = 2;
			this.colStream.HighLighted = true;
			this.colStream.Width = 68;

			this.colId = new CDataColumn();
			this.colId.Caption = "#ID линии";
			this.colId.FieldName = "SystemNumStr";
			this.colId.Name = "LineIDgridColumn";
			this.colId.Alignment = StringAlignment.Center;
			this.colId.VisibleIndex = 3;
			this.colId.HighLighted = true;
			this.colId.Width = 58;

			this.colName = new CDataColumn();
			this.colName.Caption = "#Название";
			this.colName.FieldName = "Caption";
			this.colName.Name = "colName";
			this.colName.ColumnEdit = this.txtEdit;
			this.colName.VisibleIndex = 4;
			this.colName.Width = 80;

			this.colEnabled = new CDataColumn();
			this.colEnabled.Caption = "#Вкл";
			this.colEnabled.FieldName = "Enabled";
			this.colEnabled.Name = "colEnabled";
			this.colEnabled.ColumnEdit = this.chkEdit;
			this.colEnabled.Alignment = StringAlignment.Center;
			this.colEnabled.VisibleIndex = 5;
			this.colEnabled.Width = 54;

			this.colCity = new CDataColumn();
			this.colCity.Caption = "#Город";
			this.colCity.FieldName = "CityStraight";
			this.colCity.Name = "colCity";
			this.colCity.ColumnEdit = this.chkEdit;
			this.colCity.Alignment = StringAlignment.Center;
			this.colCity.VisibleIndex = 6;
			this.colCity.Width = 54;

			this.colCode = new CDataColumn();
			this.colCode.Caption = "#Код";
			this.colCode.FieldName = "LineCode";
			this.colCode.Name = "colCode";
			this.colCode.ColumnEdit = this.txtEdit;
			this.colCode.VisibleIndex = 7;
			this.colCode.Width = 70;

			this.gridItems.CustomDrawCell += new CustomDrawHandler(gridItems_CustomDrawCell);
			this.gridItems.LostFocus += new EventHandler(gridItems_LostFocus);
			this.gridItems.RowUpdated += new RowObjectEventHandler(gridItems_RowUpdated);

			this.gridItems.Columns = new CDataColumn[] { this.colServer, this.colImg, colStream, this.colId, this.colName, this.colEnabled, this.colCity, this.colCode };
			// Columns are assigned before the initial sort so that colId is one of the grid's
			// columns.
			this.gridItems.SortColumn(this.colId, true);
		}
        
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
		private void InitializeComponent()
		{
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.gridItems = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(150, 16);
			this.lblList.TabIndex = 1;
			this.lblList.Text = "#Список внутренних линий:";
			// 
			// gridItems
			// 
			this.gridItems.AllowSort = true;
			this.gridItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gridItems.BackColor = System.Drawing.Color.White;
			this.gridItems.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridItems.BorderWidth = 1;
			this.gridItems.ColorGroup = galriTra.Controls.EColorGroup.Orig;
			this.gridItems.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridItems.DataSource = null;
			this.gridItems.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridItems.HeaderHeight = 22;
			this.gridItems.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridItems.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridItems.LoadColumnWidthFromRegistry = true;
			this.gridItems.Location = new System.Drawing.Point(16, 32);
			this.gridItems.MultiSelect = false;
			this.gridItems.Name = "gridItems";
			this.gridItems.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridItems.Size = new System.Drawing.Size(600, 232);
			this.gridItems.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridItems.TabIndex = 21;
			// 
			// AdminIntLinesControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridItems);
			this.Controls.Add(this.lblList);
			this.Name = "AdminIntLinesControl";
			this.Size = new System.Drawing.Size(632, 272);
			this.Load += new System.EventHandler(this.AdminIntLinesControl_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
			// Each Lang.Get call takes a prefixed key plus the Russian text to use as fallback.
			this.lblList.Text = Lang.Get(m_LangPref + "labels.intlinelist", "Список внутренних линий:");

			this.colServer.Caption = Lang.Get(m_LangPref + "table.server", "Сервер");
			this.colStream.Caption = Lang.Get(m_LangPref + "table.stream", "Поток");
			this.colId.Caption = Lang.Get(m_LangPref + "table.idline", "ID линии");
			this.colName.Caption = Lang.Get(m_LangPref + "table.intlinename", "Название");
			this.colEnabled.Caption = Lang.Get(m_LangPref + "table.intlineenabled", "Включена");
			this.colCity.Caption = Lang.Get(m_LangPref + "table.citydirect", "Город");
			this.colCode.Caption = Lang.Get(m_LangPref + "table.linecode", "Код");
		}

		private void RefreshLines()
		{
			try
			{
				// When this check fails, the grid is simply rebound to the current m_IntLines.
				if (this.m_Full && ClientStatic.CP != null)
				{
					this.m_IntLines = ClientStatic.CP.Admin_LinesInt_GetAll();
				}

				// The focused row object is read before DataSource is replaced, so focus can be
				// restored by the line's ID rather than by a row position that may now point to
				// another line.
				CIntLine selRow = null;
				int focusedHandle = this.gridItems.FocusedRowHandle;
				if (this.gridItems.IsValidRowHandle(focusedHandle))
				{
					selRow = this.gridItems.GetRow(focusedHandle) as CIntLine;
				}
				this.gridItems.DataSource = this.m_IntLines;

				if (selRow != null)
				{
					// Searches from row 0 for the old ID. If the line is gone, focus falls back to
					// the old handle when that handle is still valid.
					int rh = this.gridItems.LocateByValue(0, this.colId, selRow.SystemNumStr);
					if (this.gridItems.IsValidRowHandle(rh))
						focusedHandle = rh;
				}
				if (this.gridItems.IsValidRowHandle(focusedHandle))
				{
					this.gridItems.SetFocusedRowHandleAndScroll(focusedHandle);
				}
			}
			catch (Exception exc)
			{
				// Errors are logged and not rethrown, so a failed fetch or rebind leaves the grid
				// as it was at that point.
				ClientStatic.Log(exc);
			}
		}

		private void SetLine(CIntLine line)
		{
			// When BlockAdmin_Check fails, nothing is saved. In non-full mode an edit also changes
			// only the local CIntLine object.
			if (!ClientStatic.BlockAdmin_Check())
			{
				return;
			}

			try
			{
				if (this.m_Full)
				{
					ClientStatic.CP.Admin_LineInt_Set(line);
				}
			}
			catch (Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		private void AdminIntLinesControl_Load(object sender, EventArgs e)
		{
			// Non-full mode hides the server column. Load also performs the first RefreshLines.
			if (!this.m_Full)
				this.colServer.Visible = false;
			this.RefreshLines();
		}

		#region IClientControl Members

		public void ClientShow()
		{
			this.RefreshLines();
		}

		public void ClientHide()
		{
		}

		public void ChangeFocus()
		{
			// A handle of -1 leaves no row focused.
			this.gridItems.FocusedRowHandle = -1;
		}

		#endregion

		/// <summary>
		/// Only the image column is custom-drawn; every other column, and any invalid handle, keeps
		/// default drawing.
		/// </summary>
		private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			if (!gridItems.IsValidRowHandle(e.RowHandle))
				return;

			if (e.Column == this.colImg)
			{
				CIntLine row = gridItems.GetRow(e.RowHandle) as CIntLine;
				String resourceName = "";

				// Several line types share an icon: both E1 types use "e1", NET_SIP and NET_RTP
				// use "sipin", and both SIP-out types use "sipout". A type not listed leaves the
				// suffix empty, giving the bare name "ICON_monitoring2_".
				switch (row.LineType)
				{
					case ELineType.FXO:
						resourceName = "fxo";
						break;
					case ELineType.GSM:
						resourceName = "gsm";
						break;
					case ELineType.FXS:
						resourceName = "fxs";
						break;
					case ELineType.USB:
						resourceName = "usb";
						break;
					case ELineType.NET_SIP:
						resourceName = "sipin";
						break;
					case ELineType.VRTFXO_E1:
						resourceName = "e1";
						break;
					case ELineType.VRTGSM_E1:
						resourceName = "e1";
						break;
					case ELineType.NET_SIP_OUT:
						resourceName = "sipout";
						break;
					case ELineType.VRTFXO_COM:
						resourceName = "com";
						break;
					case ELineType.VRTFXO_DYN:
						resourceName = "dyn";
						break;
					case ELineType.NET_RTP:
						resourceName = "sipin";
						break;
					case ELineType.VRTFXO_SPEC:
						resourceName = "virtual";
						break;
					case ELineType.NET_SIP_RTP_OUT:
						resourceName = "sipout";
						break;
					case ELineType.NOTDEFINED:
						resourceName = "na";
						break;
				}

				resourceName = "ICON_monitoring2_" + resourceName;
				Image res = XmlResource.GetImageByName(resourceName);

				Int32 resW = 0;
				Int32 resH = 0;
				// The size is read while holding a lock on the image object, so the read waits on
				// any other code that locks the same image.
				lock (res)
				{
					resH = res.Height;
					resW = res.Width;
				}

				// Centres the icon in the cell with integer division. A 35-pixel cell and a
				// 16-pixel icon give a left offset of (35 - 16) / 2 = 9.
				Rectangle newBounds = new Rectangle(e.Bounds.Left + (e.Bounds.Width - resW) / 2, e.Bounds.Top + (e.Bounds.Height - resH) / 2, resW, resH);
				CGraphic.DrawResourceImage(e.Graphics, res, (Rectangle)newBounds);

				// Setting Handled keeps the grid from also drawing the bound LineTypeSorted value
				// over the icon.
				e.Handled = true;
			}
		}

		private void gridItems_LostFocus(object sender, EventArgs e)
		{
			// Ends any open in-cell editor when the grid loses focus.
			this.gridItems.CloseEditor();
		}

		private void gridItems_RowUpdated(object sender, RowObjectEventArgs e)
		{
			// Negative row handles are skipped, and only CIntLine rows are passed on for saving.
			if (e.RowHandle >= 0)
			{
				try
				{
					if (e.Row is CIntLine)
					{
						SetLine(e.Row as CIntLine);
					}
				}
				catch (Exception exc)
				{
					ClientStatic.Log(exc);
				}
			}
		}
	}
}
