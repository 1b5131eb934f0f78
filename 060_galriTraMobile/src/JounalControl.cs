/*
 * Shows mobile call journal records in a grid and opens playback of recorded calls. ShowJournal
 * builds a filter, fetches the records through ClientStatic.CP into RC and rebinds the grid to
 * them. CustomDrawCell draws a marker in the recorded column and turns the stored length into a
 * clock-style duration. Double-clicking a recorded row reads that row from RC and hands it to
 * ClientPlayer. Moving the focused row or hiding the control hides the player again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;
using GridHitInfo = galriTra.Controls.OGrid2.GridHitInfo;
using FocusedRowChangedEventHandler = galriTra.Controls.OGrid2.FocusedRowChangedEventHandler;
using FocusedRowChangedEventArgs = galriTra.Controls.OGrid2.FocusedRowChangedEventArgs;
using CustomDrawHandler = galriTra.Controls.OGrid2.CustomDrawHandler;
using CustomDrawEventArgs = galriTra.Controls.OGrid2.CustomDrawEventArgs;


namespace galriTra.Mobile
{
	public class JounalControl : UserControl, IClientControl
	{	
		

		#region Designer members
		private galriTra.Controls.lanvariaGridUI  TalkTableGridControl;
		/// <summary>
		/// Collection currently bound to the grid. It is indexed by data source row index, not by
		/// row handle, because sorting changes display order.
		/// </summary>
		private MobileJournalRecordCollection		RC;

		private galriTra.Controls.EColorGroup	m_ColorGroup = EColorGroup.Blue;

		private CDataColumn  DateTimeGridColumn;
		private CDataColumn  SotrudnikGridColumn;
		private CDataColumn  TypeGridColumn;
		private CDataColumn  AbonentGridColumn;
		private CDataColumn  LengthGridColumn;
		private CDataColumn  RecGridColumn;

		private System.ComponentModel.Container components = null;

		#endregion
		private string m_LangPref = "cli.modules.admin.mobile.";

		public JounalControl()
		{
			// Order matters: InitializeComponent creates the grid, InitializeGridControl creates
			// the columns, and SetLanguage writes captions onto those columns, so it would hit
			// null fields if called earlier.
			InitializeComponent();
			InitializeGridControl();
			this.SetLanguage();
			// Replaces the Green group set in InitializeComponent.
			TalkTableGridControl.ColorGroup		= EColorGroup.Blue;
			SotrudnikGridColumn.HighLighted		= true;
		}

		void InitializeGridControl()
		{
			this.DateTimeGridColumn=	new galriTra.Controls.OGrid2.CDataColumn("","Start");
			this.DateTimeGridColumn.DisplayFormat.FormatString=	"G";
			this.DateTimeGridColumn.DisplayFormat.FormatType=	galriTra.Controls.EFormatType.DateTime;
			this.DateTimeGridColumn.Width=100;

			this.SotrudnikGridColumn=	new galriTra.Controls.OGrid2.CDataColumn("","UserName");
			this.SotrudnikGridColumn.Width=150;

			this.TypeGridColumn			=	new galriTra.Controls.OGrid2.CDataColumn("","");
			this.TypeGridColumn.Width	=	70;

			this.AbonentGridColumn=	new galriTra.Controls.OGrid2.CDataColumn("","OutNumber");
			this.AbonentGridColumn.Width=150;

			this.LengthGridColumn=	new galriTra.Controls.OGrid2.CDataColumn("","Length");
			// This format is not what the user sees: CustomDrawCell overwrites DisplayText for
			// this column.
			this.LengthGridColumn.DisplayFormat.FormatString=	"d";
			this.LengthGridColumn.DisplayFormat.FormatType	=	galriTra.Controls.EFormatType.DateTime;			
			this.LengthGridColumn.Width=80;

			this.RecGridColumn=	new galriTra.Controls.OGrid2.CDataColumn("","IsRecorded");
			this.RecGridColumn.Width=40;

			this.TalkTableGridControl.Columns		= new CDataColumn[]{ DateTimeGridColumn, SotrudnikGridColumn, TypeGridColumn,
										 AbonentGridColumn,LengthGridColumn,RecGridColumn							};
			// Passes false as the second argument, where the masks grid passes true for its mask
			// column.
			this.TalkTableGridControl.SortColumn(DateTimeGridColumn, false);
			this.TalkTableGridControl.DoubleClick +=new EventHandler(TalkTableGridControl_DoubleClick);
			TalkTableGridControl.FocusedRowChanged	+= new FocusedRowChangedEventHandler(TalkTableGridControl_SelectedIndexChanged);
			TalkTableGridControl.CustomDrawCell			+= new CustomDrawHandler(TalkTableGridControl_CustomDrawCell);
		}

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
			this.TalkTableGridControl = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();

			this.TalkTableGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.TalkTableGridControl.BackColor = System.Drawing.Color.White;
			this.TalkTableGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TalkTableGridControl.BorderWidth = 1;
			this.TalkTableGridControl.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.TalkTableGridControl.Columns = new CDataColumn[0];
			this.TalkTableGridControl.DataSource = null;
			this.TalkTableGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TalkTableGridControl.HeaderHeight = 22;
			this.TalkTableGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.TalkTableGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TalkTableGridControl.LoadColumnWidthFromRegistry = true;
			this.TalkTableGridControl.Location = new System.Drawing.Point(8, 0);
			this.TalkTableGridControl.Name = "TalkTableGridControl";
			this.TalkTableGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.TalkTableGridControl.Size = new System.Drawing.Size(664, 552);
			this.TalkTableGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.TalkTableGridControl.TabIndex = 9;
			this.TalkTableGridControl.Text = "oGrid1";

			this.BackColor			= System.Drawing.Color.White;
			this.Controls.Add(this.TalkTableGridControl);
			this.Name				= "JounalControl";
			this.Size				= new System.Drawing.Size(680, 560);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			this.DateTimeGridColumn.Caption		= Lang.Get(m_LangPref+"table.datetime"	,"Дата\\Время");
			this.SotrudnikGridColumn.Caption	= Lang.Get(m_LangPref+"table.user"		,"Сотрудник");
			this.TypeGridColumn.Caption			= Lang.Get(m_LangPref+"table.type"		,"Тип");
			this.AbonentGridColumn.Caption		= Lang.Get(m_LangPref+"table.abonent"	,"Абонент");
			this.LengthGridColumn.Caption		= Lang.Get(m_LangPref+"table.duration"	,"Продолжительность");

		}

		/// <summary>
		/// If ClientStatic.CP is null, or the fetch throws (the exception is logged), the grid
		/// keeps whatever it showed before.
		/// </summary>
		public void ShowJournal(Guid g, DateTime startDate, DateTime finishDate, DateTime startTime, 
			DateTime finishTime, string abonentnumber)
		{
			try
			{
				if(ClientStatic.CP != null)
				{
					CMobileControlFilter mcf = new CMobileControlFilter(startDate,finishDate,startTime,finishTime,abonentnumber,g);
					RC = ClientStatic.CP.MobileControl_Journal_Get(mcf);
					// Clearing the source before assigning makes the grid drop the previous
					// binding before the new collection is attached.
					TalkTableGridControl.DataSource	= null;
					TalkTableGridControl.DataSource	= RC;
					TalkTableGridControl.Refresh();
				}
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}

		private void TalkTableGridControl_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// MousePosition is in screen coordinates, so it is converted to grid-client
				// coordinates before hit testing.
				Point clickedPoint		= TalkTableGridControl.PointToClient(MousePosition);
				GridHitInfo HitInfo		= TalkTableGridControl.CalcHitInfo(clickedPoint);
				// Only a click on a data cell continues; headers and empty space are ignored. A
				// null recorded flag would fail the bool cast, and the catch below logs it.
				if (HitInfo.InRow && HitInfo.InRowCell)
				if ((bool)TalkTableGridControl.GetRowCellValue(HitInfo.RowHandle,RecGridColumn))
				{
					// An already visible player blocks a new playback; it is hidden through focus
					// change or ClientHide.
					if (ClientPlayer.Visible == true)
						return;
						
					// Converts the display handle to the index in RC, so the right record is used
					// under any sort order.
					int rowIndex			= TalkTableGridControl.GetDataSourceRowIndex(HitInfo.RowHandle);
					Guid RecordId			= RC[rowIndex].Id;
					DateTime RDateTime		= RC[rowIndex].Start;
					string ALineNum			= RC[rowIndex].ALineNum;
					string BLineNum			= RC[rowIndex].BLineNum;
					string UserName			= RC[rowIndex].UserName;
					string OutNumber		= RC[rowIndex].OutNumber;
					int IdRecDir			= RC[rowIndex].IdRecDir;
					ClientPlayer.CPlayerSetup oCPlayerSetup = 
						new ClientPlayer.CPlayerSetup(	false, true, false, 0,
						Guid.Empty, "", false, EColorGroup.Blue	);
					ClientPlayer.Setup(oCPlayerSetup);
					// Passes this control as the first argument together with the fields read from
					// the record.
					ClientPlayer.PlayFilesCombined(this, RecordId, RDateTime, IdRecDir, ALineNum, BLineNum, UserName, OutNumber);
				}
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}

		#region IClientControl Members
		public void ClientShow()
		{
		}

		public void ClientHide()
		{
			ClientPlayer.HidePlayer();
		}
		#endregion

		private void TalkTableGridControl_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
		{
			ClientPlayer.HidePlayer();
		}

		/// <summary>
		/// Only the recorded and length columns are customised; other cells draw normally.
		/// </summary>
		private void TalkTableGridControl_CustomDrawCell(object sender, CustomDrawEventArgs e)
		{
			try
			{
				if (e.Column == RecGridColumn)
				{
					if (e.CellValue != null && (bool)e.CellValue == true)
					{
						e.Graphics.SmoothingMode	= SmoothingMode.AntiAlias;
						Rectangle r					= e.Bounds;
						// Centers a 12x12 box in the cell. Example: bounds X=100, width 40, Y=50,
						// height 20 give X=100+20-6=114 and Y=50+10-6=54.
						r.Width						= 12;
						r.Height					= 12;
						r.X							= e.Bounds.Left+e.Bounds.Width/2-6;
						r.Y							= e.Bounds.Top +e.Bounds.Height/2-6;
						// The brush spans the full 12px box, while the ellipse is shrunk to 8x8
						// with a 2px inset. The gradient therefore runs a little beyond the
						// visible circle.
						using (LinearGradientBrush b = new LinearGradientBrush(r,Color.White,Color.Red,LinearGradientMode.ForwardDiagonal))
						{
							r.Width	-= 4;
							r.Height-= 4;
							r.X		+= 2;
							r.Y		+= 2;
							e.Graphics.FillEllipse(b,r);
						}
						// Restores the mode so later drawing on the shared Graphics is not
						// antialiased.
						e.Graphics.SmoothingMode	= SmoothingMode.Default;
					}
					// Marks the cell handled even when the flag is false or null, so the grid
					// never draws the raw bool text.
					e.Handled	= true;
				}
				else 
				if (e.Column == LengthGridColumn)
				{
					string l = "";
					if (e.CellValue != null)
					{
					// The value is read as a fraction of a day. Example: 0.0625 * 864000000000
					// ticks = 54000000000 ticks = 1h30m. Adding 0.5 before the cast rounds to the
					// nearest tick.
					TimeSpan ts = new TimeSpan((long)((double)e.CellValue*TimeSpan.TicksPerDay + 0.5));
					// Only hours, minutes and seconds are kept, so a length of one day or more
					// loses its days.
					DateTime dt = new DateTime(2000,1,1,ts.Hours,ts.Minutes,ts.Seconds);
					// ToLongTimeString follows the current culture's time format. A null value
					// leaves the text empty.
					l	= dt.ToLongTimeString();
					}
					e.DisplayText	= l;
				}
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}
	}
}
