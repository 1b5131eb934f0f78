/*
 * Shows a list of plugin records in a grid and turns button presses, forwarded shortcuts and
 * double-clicks into events for the hosting code to handle: open, delete, create and apply.
 * RefreshData takes the caller's list and first fills in each record's State and Version. It does
 * this by asking PluginWrapper for a loader, loading the assembly from the plugin directory when
 * none is in memory yet. It then binds the list to the grid and moves focus back to the previously
 * focused plugin by Id. The state column is drawn in red for every plugin whose State is not
 * Loaded.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using lanvaria.SrvLib;
using lanvaria.Objects;
using lanvaria.Plugins;
using galriTra;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;

namespace galriTra.Admin.Plugins.SubControls
{
	/// <summary>
	/// Signature shared by OpenPlugin and DeletePlugin; the argument is the record behind the
	/// focused or clicked row, taken with an "as" cast, so it is null if the row object is not a
	/// CPluginInfo.
	/// </summary>
	public delegate void PluginOperationHandler( CPluginInfo PI );

	public class PluginListControl : UserControl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.plugins.";

		/// <summary>
		/// Raised by the Edit button and by a double-click on any column except Description.
		/// </summary>
		public event PluginOperationHandler OpenPlugin;
		/// <summary>
		/// Raised only after the user answers Yes to the confirmation question.
		/// </summary>
		public event PluginOperationHandler DeletePlugin;

		public event MethodInvoker CreatePlugin;
		public event MethodInvoker ApplyChanges;

		lanvariaButtonBar		ButtonBar;
		lanvariaLabel			lblHeader;

		lanvariaGridUI grdList;
		private System.ComponentModel.Container components = null;

		private CDataColumn colId;
		private CDataColumn colName;
		private CDataColumn colVersion;
		private CDataColumn colDescription;
		private CDataColumn colState;
		private CDataColumn gridColumnNumber;
		private CDataColumn gridColumnType;
		private CDataColumn gridColumnDescription;

		/// <summary>
		/// Record that had focus when RefreshData started, kept so its row can be found again after
		/// the grid is rebound.
		/// </summary>
		private CPluginInfo m_LastPI = null;
		/// <summary>
		/// The caller's own list instance, so the State and Version values written by
		/// UpdateInfoByLocal are visible to the caller as well.
		/// </summary>
		private ArrayList m_ViewedList = null;

		public PluginListControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run after InitializeComponent, because grdList has to exist, and before
			// SetLanguage, which writes captions onto these column objects.
			InitializeGridControl();

			SetLanguage();

			string s = "";
			// Apply sits on the left and the rest on the right with shortcuts; each button's int
			// tag is the value ButtonBar_OnButtonPressed switches on.
			s = Lang.Get( "cli.buttons.apply", "Применить" );	ButtonBar.LeftButtons.Add( new ButtonProperty( s, "", Keys.None, (int) ButtonsEnum.Apply ) );
			s = Lang.Get( "cli.buttons.add", "Добавить" );		ButtonBar.RightButtons.Add( new ButtonProperty( s, "Ctrl+N", Keys.N | Keys.Control, (int) ButtonsEnum.Add ) );
			s = Lang.Get( "cli.buttons.edit", "Редактировать" );	ButtonBar.RightButtons.Add( new ButtonProperty( s, "Ctrl+E", Keys.E | Keys.Control, (int) ButtonsEnum.Edit ) );
			s = Lang.Get( "cli.buttons.delete", "Удалить" );		ButtonBar.RightButtons.Add( new ButtonProperty( s, "Ctrl+Del", Keys.Delete | Keys.Control, (int) ButtonsEnum.Delete ) );

			// Replaces the Default color group set by the designer code.
			this.grdList.ColorGroup = EColorGroup.Admin;
			this.ButtonBar.ColorGroup = EColorGroup.Admin;
		}

		#region InitializeGridControl
		/// <summary>
		/// colId is hidden but still part of the grid's columns, because RefreshData finds rows by
		/// searching it with LocateByValue.
		/// </summary>
		private void InitializeGridControl()
		{
			colId = new CDataColumn("", "Id");
			colId.Visible = false;

			colName = new CDataColumn("", "Name");
			colName.Width = 130;

			colVersion = new CDataColumn("", "Version");
			colVersion.Width = 70;

			colDescription = new CDataColumn("", "Description");
			colDescription.Width = 200;

			colState = new CDataColumn("", "StateInfo");
			colState.Width = 80;

			gridColumnNumber = new CDataColumn("", "Number");
			gridColumnNumber.Visible = false;
			gridColumnType = new CDataColumn("", "Type");
			gridColumnType.Visible = false;
			gridColumnDescription = new CDataColumn("", "Description");
			gridColumnDescription.Visible = false;


			grdList.Columns = new CDataColumn[] { colId, colName, colVersion,
				colDescription, colState };
			grdList.SortColumn(colName, true);

			this.grdList.DoubleClick += new System.EventHandler(this.grdList_DoubleClick);
			this.grdList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grdList_KeyDown);
			this.grdList.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(this.grdList_SelectedIndexChanged);
			this.grdList.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.grdList_CustomDrawCell);
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.grdList = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(648, 59);
			this.ButtonBar.TabIndex = 0;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(16, 16);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(223, 13);
			this.lblHeader.TabIndex = 1;
			this.lblHeader.Text = "#Список подключенных внешних модулей:";
			// 
			// grdList
			// 
			this.grdList.AllowColumnResize = true;
			this.grdList.AllowSort = true;
			this.grdList.AllowToolTip = false;
			this.grdList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grdList.BackColor = System.Drawing.Color.White;
			this.grdList.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdList.BorderWidth = 1;
			this.grdList.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdList.DataSource = null;
			this.grdList.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdList.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdList.DrawLines = false;
			this.grdList.FocusedColumn = null;
			this.grdList.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdList.HeaderHeight = 22;
			this.grdList.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.grdList.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.grdList.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.grdList.LoadColumnWidthFromRegistry = true;
			this.grdList.Location = new System.Drawing.Point(16, 32);
			this.grdList.MultiSelect = false;
			this.grdList.Name = "grdList";
			this.grdList.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.grdList.Size = new System.Drawing.Size(616, 381);
			this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdList.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.grdList.TabIndex = 19;
			this.grdList.Text = "oGrid1";
			this.grdList.TopPixel = 0;
			this.grdList.TopRowIndex = 0;
			// 
			// PluginListControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grdList);
			this.Controls.Add(this.lblHeader);
			this.Name = "PluginListControl";
			this.Size = new System.Drawing.Size(648, 480);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region SetLanguage
		private void SetLanguage()
		{
			lblHeader.Text = Lang.Get( m_LangPref + "labels.plist", "Список подключенных внешних модулей:" );

			colName.Caption = Lang.Get(m_LangPref + "table.p1name", "Название");
			colVersion.Caption = Lang.Get(m_LangPref + "table.p1version", "Версия");
			colDescription.Caption = Lang.Get(m_LangPref + "table.p1description", "Описание");
			colState.Caption = Lang.Get(m_LangPref + "table.p1state", "Статус");

			gridColumnNumber.Caption = Lang.Get(m_LangPref + "table.p2number", "Номер");
			gridColumnType.Caption = Lang.Get(m_LangPref + "table.p2type", "Тип");
			gridColumnDescription.Caption = Lang.Get(m_LangPref + "table.p2description", "Описание");
		}
		#endregion

		#region ButtonBar_OnButtonPressed
		/// <summary>
		/// The pressed button is disabled while its action runs and re-enabled in finally, so an
		/// exception from an event handler does not leave it disabled.
		/// </summary>
		private void ButtonBar_OnButtonPressed( object Tag )
		{
			try
			{
				ButtonBar.ChangeButtonEnable( Tag, false );
				int row = 0;

				switch ( (int) Tag )
				{
					case (int) ButtonsEnum.Add:
						if ( CreatePlugin != null )
							CreatePlugin();
						break;

					case (int) ButtonsEnum.Edit:
						// FocusedRowHandle is negative when no row has focus; in that case Edit
						// and Delete do nothing.
						row = grdList.FocusedRowHandle;

						if ( row >= 0 )
						{
							CPluginInfo PI = grdList.GetRow( row ) as CPluginInfo;

							if ( OpenPlugin != null )
								OpenPlugin( PI );
						}
						break;

					case (int) ButtonsEnum.Delete:
						row = grdList.FocusedRowHandle;

						if ( row >= 0 )
						{
							CPluginInfo PI = grdList.GetRow( row ) as CPluginInfo;

							string s = "Удалить регистрацию plugin-программы «{0}»?";
							s = Lang.Get( m_LangPref + "notify.deleteplugin", s );
							// The plugin name replaces {0} in the localized question text.
							s = string.Format( s, PI.Name );

							if ( lanvariaMB.ShowQuestion( s ) == DialogResult.Yes )
								if ( DeletePlugin != null )
									DeletePlugin( PI );
						}
						break;

					case (int) ButtonsEnum.Apply:
						if ( ApplyChanges != null )
							ApplyChanges();
						break;
				}
			}
			finally
			{
				ButtonBar.ChangeButtonEnable( Tag, true );
			}
		}
		#endregion

		#region m_RefreshData()
		/// <summary>
		/// Errors from the state update or the rebinding are logged rather than rethrown, and the
		/// finally block restores focus even after such an error.
		/// </summary>
		public void RefreshData( ArrayList plugins )
		{
			this.m_LastPI = null;
			int row = grdList.FocusedRowHandle;
			if ( row >= 0 )
				m_LastPI = grdList.GetRow(row) as CPluginInfo;

			try
			{
				UpdateInfoByLocal( plugins );

				try
				{
					// The DataSource is swapped between BeginDataUpdate and EndDataUpdate, and
					// EndDataUpdate runs in finally so the grid always leaves update mode.
					grdList.BeginDataUpdate();
					this.m_ViewedList = plugins;
					grdList.DataSource = m_ViewedList;
				}
				finally
				{
					grdList.EndDataUpdate();
				}
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
			finally
			{
				if ( m_LastPI != null )
				{
					// For example, if the plugin focused before now sits at row 4, focus moves to
					// row 4; if its Id is no longer in the list, locRow is negative and focus
					// falls back to row 0; if nothing had focus, focus is left as the grid sets
					// it.
					int locRow = grdList.LocateByValue( 0, colId, m_LastPI.Id );
					grdList.FocusedRowHandle = (locRow < 0) ? 0 : locRow;
				}
			}
		}


		/// <summary>
		/// A loader already in memory for the Id means Loaded. Otherwise the file is looked up and
		/// loaded from the plugin directory, and if that fails, the CheckAssemblyState code decides
		/// the State. A file missing from disk gives NotFoundOnDisk.
		/// </summary>
		private void UpdateInfoByLocal( ArrayList plugins )
		{
			// The same registry load type is used for every plugin in one pass.
			int RegLoadType = PluginWrapper.DefaultRegLoadType;

			for ( int i = 0 ; i < plugins.Count ; i++ )
			{
				CPluginInfo pi = plugins[ i ] as CPluginInfo;
				PluginLoader pl = PluginWrapper.GetPluginLoader( pi.Id );

				if ( pl == null )
				{
					//	юзер-ассемблея не занесена в память
					string path = LanvariaApp.PluginDirectory;
					// Path.Combine returns pi.Path unchanged when it is already an absolute path.
					path = Path.Combine( path, pi.Path );

					if ( File.Exists( path ) )
					{
						pl = PluginWrapper.GetPluginLoader( path, RegLoadType, (int) pi.LogMode );

						if ( pl == null )
						{
							string errorMessage = "";
							int CheckStatus = PluginWrapper.CheckAssemblyState( path, RegLoadType, ref errorMessage );
							// Status codes not listed below leave State as it was before.
							switch ( CheckStatus )
							{
								case 0:
								case 1:
									//ok, plugin может быть не инициализируемый
									pi.State = CPluginInfo.EState.NotInitialized;
									break;

								case -1:	//не сборка
								case 2:		//не оболчка
								case 5:		//ошибки при инициализации
									pi.State = CPluginInfo.EState.FileWrongType;
									break;

								case 3:		//не найден инициализатор
									pi.State = CPluginInfo.EState.FailedByLicense;
									break;

								case 4:		//инициализация провалена лицензией
									pi.State = CPluginInfo.EState.FailedByLicense;
									break;
							}
						}
					}
					else
						pi.State = CPluginInfo.EState.NotFoundOnDisk;
				}

				//	заполняем версию
				if ( pl != null )
				{
					// Any loader obtained, whether from memory or just loaded, sets the State to
					// Loaded with the version the module reports.
					string newVersion = pl.GetModuleVersion();
					pi.Version = newVersion;
					pi.State = CPluginInfo.EState.Loaded;
				}
			}
		}
		#endregion

		#region Show/Hide
		/// <summary>
		/// Both do nothing; the grid only changes when the host calls RefreshData.
		/// </summary>
		public void ClientShow() { }
		public void ClientHide() { }
		#endregion

		/// <summary>
		/// Forwards key presses from the main form so that the Ctrl+N, Ctrl+E and Ctrl+Del
		/// shortcuts reach the button bar.
		/// </summary>
		public void KeyDownFromMainForm( KeyEventArgs e )
		{
			ButtonBar.KeyDownFromMainForm( e );
		}

		#region grdList_DoubleClick()
		/// <summary>
		/// DoubleClick carries no coordinates, so the current mouse position is converted to grid
		/// coordinates and hit-tested to find the row and column.
		/// </summary>
		private void grdList_DoubleClick( object sender, EventArgs e )
		{
			Point ptGrid = grdList.PointToClient( MousePosition );
			GridHitInfo hitTest = grdList.CalcHitInfo( ptGrid );
			if ( hitTest.InRow )
			{
				CPluginInfo pi = grdList.GetRow( hitTest.RowHandle ) as CPluginInfo;

				if ( hitTest.Column == colDescription )
				{
					string s = "Сборка: {0}\n\nНазвание: {1}\n\n{2}";
					s = Lang.Get( m_LangPref + "notify.plugininfostring", s );
					// Only the file name of the plugin path is shown, not its directory.
					s = string.Format( s, Path.GetFileName( pi.Path ), pi.Name, pi.Description );
					lanvariaMB.ShowInfo( s );
				}
				else
				{
					if ( OpenPlugin != null )
						OpenPlugin( pi );
				}
			}
		}
		#endregion

		private void grdList_KeyDown( object sender, KeyEventArgs e )
		{
		}

		private void grdList_SelectedIndexChanged( object sender, FocusedRowChangedEventArgs e )
		{
		}

		/// <summary>
		/// Only the text color of the state column changes; rows whose object is not a CPluginInfo
		/// are drawn as usual.
		/// </summary>
		private void grdList_CustomDrawCell( object sender, CustomDrawEventArgs e )
		{
			if ( e.Column == colState )
			{
				CPluginInfo pi = grdList.GetRow(e.RowHandle) as CPluginInfo;
				if ( pi == null )
					return;

				if ( pi.State != CPluginInfo.EState.Loaded )
					e.Appearance.ForeColor = Color.Red;
			}
		}

		/// <summary>
		/// These values are the button tags set in the constructor and compared in
		/// ButtonBar_OnButtonPressed.
		/// </summary>
		private enum ButtonsEnum
		{
			Add = 1,
			Edit = 2,
			Delete = 3,
			Apply = 153
		}
	}
}
