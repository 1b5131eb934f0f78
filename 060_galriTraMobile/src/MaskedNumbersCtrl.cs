/*
 * Maintains the list of allowed number masks. RefreshGrid loads every mask from ClientStatic.CP
 * into MC and binds it to the grid; ClientShow triggers that load. Edits made in the grid are
 * saved back row by row through RowUpdated. Button bar actions add a mask through a dialog, import
 * rows from an Excel clipboard, or delete the focused mask. The grid is reloaded from the server
 * after every button action.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;
using RowObjectEventHandler = galriTra.Controls.OGrid2.RowObjectEventHandler;
using RowObjectEventArgs = galriTra.Controls.OGrid2.RowObjectEventArgs;

namespace galriTra.Mobile
{
	public class MaskedNumbersCtrl : UserControl, IClientControl
	{
		#region Designer members

		private galriTra.Controls.lanvariaLabel lblHeader;
		private galriTra.Controls.lanvariaButtonBar lanvariaButtonBar;
		/// <summary>
		/// Bound to the grid and indexed by data source row index, never by row handle.
		/// </summary>
		private MobileMaskCollection	    MC;
		private galriTra.Controls.lanvariaGridUI  NumbersGridControl;
		private CDataColumn  MaskGridColumn;
		private CDataColumn  DescriptionGridColumn;
		private System.ComponentModel.Container components = null;

		#endregion
		private int prevRow = -1;

		private string m_LangPref = "cli.modules.admin.mobile.";

		public MaskedNumbersCtrl()
		{
			InitializeComponent();
			InitializeGridControl();

			this.SetLanguage();

			string	LangString	= "";
			LangString		= Lang.Get("cli.buttons.add","Добавить");
			// The last argument is the tag that lanvariaButtonBar_OnButtonPressed switches on: 1
			// adds, 2 imports from Excel, 3 deletes.
			lanvariaButtonBar.RightButtons.Add( new ButtonProperty(LangString,"Ctrl+N",Keys.N | Keys.Control, 1 ));
			LangString		= Lang.Get("cli.buttons.importfromexcel","Импорт из Excel");
			lanvariaButtonBar.RightButtons.Add( new ButtonProperty(LangString,"Ins",Keys.Insert, 2 ));
			LangString		= Lang.Get("cli.buttons.delete","Удалить");
			lanvariaButtonBar.RightButtons.Add( new ButtonProperty(LangString,"Ctrl+Del",Keys.Delete | Keys.Control, 3 ));
			NumbersGridControl.ColorGroup = EColorGroup.Blue;
		}

		void InitializeGridControl()
		{
			this.MaskGridColumn=new CDataColumn("","Mask");
			this.MaskGridColumn.Width=100;
			this.DescriptionGridColumn=new CDataColumn("","Description");
			this.DescriptionGridColumn.Width=200;

			this.NumbersGridControl.Columns=new CDataColumn[] { MaskGridColumn, DescriptionGridColumn };
			this.NumbersGridControl.SortColumn(MaskGridColumn, true);
			// Every edited row is pushed to the server as soon as the grid reports the update.
			this.NumbersGridControl.RowUpdated += new RowObjectEventHandler(NumbersGridControl_RowUpdated);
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
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.lanvariaButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.NumbersGridControl = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();

			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(16, 16);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(131, 16);
			this.lblHeader.TabIndex = 2;
			this.lblHeader.Text = "#Разрешенные номера:";

			this.lanvariaButtonBar.BackColor = System.Drawing.Color.White;
			this.lanvariaButtonBar.ButtonHeight = 24;
			this.lanvariaButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.lanvariaButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lanvariaButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaButtonBar.Location = new System.Drawing.Point(0, 421);
			this.lanvariaButtonBar.MaxWidth = 110;
			this.lanvariaButtonBar.Name = "lanvariaButtonBar";
			this.lanvariaButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaButtonBar.Size = new System.Drawing.Size(640, 59);
			this.lanvariaButtonBar.TabIndex = 4;
			this.lanvariaButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtonBar_OnButtonPressed);

			this.NumbersGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.NumbersGridControl.BackColor = System.Drawing.Color.White;
			this.NumbersGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.NumbersGridControl.BorderWidth = 1;
			this.NumbersGridControl.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.NumbersGridControl.Columns = new CDataColumn[0];
			this.NumbersGridControl.DataSource = null;
			this.NumbersGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.NumbersGridControl.HeaderHeight = 22;
			this.NumbersGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.NumbersGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.NumbersGridControl.LoadColumnWidthFromRegistry = true;
			this.NumbersGridControl.Location = new System.Drawing.Point(16, 32);
			this.NumbersGridControl.Name = "NumbersGridControl";
			this.NumbersGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.NumbersGridControl.Size = new System.Drawing.Size(608, 376);
			this.NumbersGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.NumbersGridControl.TabIndex = 10;
			this.NumbersGridControl.Text = "oGrid1";

			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lanvariaButtonBar);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.NumbersGridControl);
			this.Name = "MaskedNumbersCtrl";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
		}
		#endregion


		private void SetLanguage()
		{
			this.MaskGridColumn.Caption		= Lang.Get(m_LangPref+"table.mask"			,"Маска");
			this.DescriptionGridColumn.Caption	= Lang.Get(m_LangPref+"table.description"	,"Описание");

			this.lblHeader.Text					= Lang.Get(m_LangPref+"label.allowedmaskstitle"	,"Разрешенные номера:");
		}

		private void RefreshGrid()
		{
			try
			{
				if(ClientStatic.CP != null)
				{
					// Unbinds the grid before fetching, so it is not left bound to the old
					// collection if the fetch throws.
					NumbersGridControl.DataSource	= null;
					MC = ClientStatic.CP.MobileControl_MaskFree_GetAll();
					NumbersGridControl.DataSource	= MC;
					NumbersGridControl.Refresh();
				}
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}

		/// <summary>
		/// Вставка из буфера обмена Excel в грид по определённым колонкам
		/// </summary>
		private void PasteFromExcel()
		{
			try
			{
                // Rows are dimension 0 and columns dimension 1. Column 0 becomes the mask and
                // column 1 the description; further columns are ignored.
                object[,] rangeOfCell = (object[,]) XMLparser.ParseClipboardFromExcel();
				
				// Needs at least two columns and at least one row; otherwise nothing is saved.
				if (rangeOfCell != null)
				if (rangeOfCell.GetLength(1) >= 2)
				if (rangeOfCell.GetLength(0) > 0)
				{
					for(int i=0; i < rangeOfCell.GetLength(0); i++)
					{
						// Each row is saved at once with a fresh Guid. If a row fails, such as a
						// null cell on ToString, earlier rows stay saved and the rest are skipped.
						ClientStatic.CP.MobileControl_MaskFree_Save
							(new CMobileMask(Guid.NewGuid(), rangeOfCell[i,0].ToString(), rangeOfCell[i,1].ToString()));
					}
				}
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}

		private void lanvariaButtonBar_OnButtonPressed(object Tag)
		{
			try
			{
				// Tags 1 to 3 come from the buttons added in the constructor; any other tag only
				// reaches the refresh below.
				switch((int)Tag)
				{
					case 1:
						AddNumbersForm anf = new AddNumbersForm();
						anf.Denied = false;
						// Modal, so the refresh after this switch picks up whatever the dialog
						// saved.
						anf.ShowDialog();
					break;
					case 2: 
						this.PasteFromExcel();
					break;
					case 3:
						// A handle of -1 means no row is focused, and nothing is deleted.
						if( NumbersGridControl.FocusedRowHandle >	-1	)
						{
							// Deletes on the server first, then removes the same entry from MC;
							// the focused handle does not change between the two index lookups.
							ClientStatic.CP.MobileControl_MaskFree_Delete
								(MC[NumbersGridControl.GetDataSourceRowIndex(NumbersGridControl.FocusedRowHandle)].Id);
							MC.RemoveAt(NumbersGridControl.GetDataSourceRowIndex(NumbersGridControl.FocusedRowHandle));
						}
					break;	
				}
				// Reloads from the server after every button action, so local edits to MC are
				// replaced by server data.
				RefreshGrid();
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}

		#region IClientControl Members
		public void ClientShow()
		{
			RefreshGrid();
		}

		public void ClientHide()
		{
		}
		#endregion

		private void NumbersGridControl_RowUpdated(object sender, RowObjectEventArgs e)
		{
			try
			{
				if (ClientStatic.CP != null)
					ClientStatic.CP.MobileControl_MaskFree_Save(MC[NumbersGridControl.GetDataSourceRowIndex(e.RowHandle)]);
			}
			catch(Exception E)
			{
				ClientStatic.Log(E);
			}
		}
	}
}
