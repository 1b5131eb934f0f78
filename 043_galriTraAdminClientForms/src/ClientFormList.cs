/*
 * Displays the client forms in a read-only grid and turns grid and button-bar actions into two
 * events for the hosting screen. RefreshData runs on Load and whenever the control becomes
 * visible. It fetches every form through ClientStatic.CP, wraps each in a CClientFormRow, and
 * rebinds the grid to the shared alForms list. Because the view sorts its rows, handlers map a row
 * handle back to an alForms index before reading a row. Editing and deleting first pass
 * CheckAccess; a delete removes the record, then the local and server files, then reloads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.ClientForms
{
	/// <summary>
	/// Содержит список клиентских форм в нквиде гриды
	/// </summary>
	public class ClientFormList : System.Windows.Forms.UserControl,IClientKeyDown	
	{
		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Data source of the grid, holding CClientFormRow items; RefreshData clears and refills it
		/// in place, so the grid and every handler read the same list.
		/// </summary>
		ArrayList alForms = new ArrayList();
		private galriTra.Controls.lanvariaGridColumn gridFormName;
		private galriTra.Controls.lanvariaGridColumn gridListCount;
		private galriTra.Controls.lanvariaGridColumn gridListUsedCount;
		private galriTra.Controls.lanvariaGridView grvForms;
		private galriTra.Controls.lanvariaGridControl grdForms;
		private galriTra.Controls.lanvariaButtonBar lanvariaButtonBar1;

		/// <summary>
		/// Carries the form to open: the chosen form for editing, or null when Add is pressed.
		/// </summary>
		public event FormListEventHandler FormListDblClick = null;
		/// <summary>
		/// Raised with the newly focused form, or with null when no data row is focused.
		/// </summary>
		public event FormListEventHandler FormListFocusedRecordChanged = null;

		public ClientFormList()
		{
			InitializeComponent();
			this.grdForms.DataSource = alForms;
			
				// The last argument is the tag that lanvariaButtonBar1_OnButtonPressed receives: 1
				// adds, 2 edits, and any other value deletes.
				this.lanvariaButtonBar1.RightButtons.Add( new galriTra.Controls.ButtonProperty(
					"Добавить",
					"Ctrl+N",
					Keys.Control | Keys.N,
					1 )
				);
			
				this.lanvariaButtonBar1.RightButtons.Add( new galriTra.Controls.ButtonProperty(
					"Редактировать",
					"Ctrl+E",
					Keys.Control | Keys.E,
					2 )
				);
			
				this.lanvariaButtonBar1.RightButtons.Add( new galriTra.Controls.ButtonProperty(
					"Удалить",
					"Ctrl+Del",
					Keys.Control | Keys.Delete,
					3 )
				);
		
			grvForms.ColorGroup = EColorGroup.LightGreen;
			grvForms.UseColorGroup = true;
			this.gridFormName.HighLighted = true;
		
				}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
			this.grdForms = new galriTra.Controls.lanvariaGridControl();
			this.grvForms = new galriTra.Controls.lanvariaGridView();
			this.gridFormName = new galriTra.Controls.lanvariaGridColumn();
			this.gridListCount = new galriTra.Controls.lanvariaGridColumn();
			this.gridListUsedCount = new galriTra.Controls.lanvariaGridColumn();
			this.lanvariaButtonBar1 = new galriTra.Controls.lanvariaButtonBar();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.grdForms)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.grvForms)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lanvariaLabel1
			// 
			this.lanvariaLabel1.AutoSize = true;
			this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
			this.lanvariaLabel1.Name = "lanvariaLabel1";
			this.lanvariaLabel1.Size = new System.Drawing.Size(158, 16);
			this.lanvariaLabel1.TabIndex = 0;
			this.lanvariaLabel1.Text = "Список внутренних номеров:";
			// 
			// grdForms
			// 
			this.grdForms.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right))));
			// 
			// 
			// 
			this.grdForms.EmbeddedNavigator.Name = "";
			this.grdForms.Location = new System.Drawing.Point(16, 32);
			this.grdForms.MainView = this.grvForms;
			this.grdForms.Name = "grdForms";
			this.grdForms.Size = new System.Drawing.Size(608, 376);
			this.grdForms.TabIndex = 1;
			this.grdForms.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {this.grvForms});
			// 
			// grvForms
			// 
			this.grvForms.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.grvForms.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
			this.grvForms.Appearance.FocusedCell.Options.UseBackColor = true;
			this.grvForms.Appearance.FocusedCell.Options.UseForeColor = true;
			this.grvForms.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.grvForms.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
			this.grvForms.Appearance.FocusedRow.Options.UseBackColor = true;
			this.grvForms.Appearance.FocusedRow.Options.UseForeColor = true;
			this.grvForms.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
			this.grvForms.Appearance.HeaderPanel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point);
			this.grvForms.Appearance.HeaderPanel.Options.UseBackColor = true;
			this.grvForms.Appearance.HeaderPanel.Options.UseFont = true;
			this.grvForms.Appearance.Row.ForeColor = System.Drawing.Color.Black;
			this.grvForms.Appearance.Row.Options.UseForeColor = true;
			this.grvForms.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(163)), ((System.Byte)(171)), ((System.Byte)(180)));
			this.grvForms.Appearance.VertLine.Options.UseBackColor = true;
			this.grvForms.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.grvForms.ColumnPanelRowHeight = 20;
			this.grvForms.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
																							this.gridFormName,
																							this.gridListCount,
																							this.gridListUsedCount});
			this.grvForms.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
			this.grvForms.GridControl = this.grdForms;
			this.grvForms.Name = "grvForms";
			this.grvForms.OptionsBehavior.Editable = false;
			this.grvForms.OptionsCustomization.AllowColumnMoving = false;
			this.grvForms.OptionsCustomization.AllowFilter = false;
			this.grvForms.OptionsCustomization.AllowGroup = false;
			this.grvForms.OptionsMenu.EnableColumnMenu = false;
			this.grvForms.OptionsMenu.EnableFooterMenu = false;
			this.grvForms.OptionsMenu.EnableGroupPanelMenu = false;
			this.grvForms.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.grvForms.OptionsSelection.EnableAppearanceHideSelection = false;
			this.grvForms.OptionsView.ShowDetailButtons = false;
			this.grvForms.OptionsView.ShowFilterPanel = false;
			this.grvForms.OptionsView.ShowGroupPanel = false;
			this.grvForms.OptionsView.ShowHorzLines = false;
			this.grvForms.OptionsView.ShowIndicator = false;
			this.grvForms.PaintStyleName = "Flat";
			this.grvForms.RowHeight = 18;
			this.grvForms.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
																									 new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridListCount, DevExpress.Data.ColumnSortOrder.Descending),
																									 new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridFormName, DevExpress.Data.ColumnSortOrder.Ascending)});
			this.grvForms.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.grvForms_FocusedRowChanged);
			this.grvForms.DoubleClick += new System.EventHandler(this.grvForms_DoubleClick);
			this.grvForms.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grvForms_KeyDown);
			this.grvForms.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.grvForms_CustomDrawCell);
			// 
			// gridFormName
			// 
			this.gridFormName.Caption = "Название формы";
			this.gridFormName.FieldName = "FormName";
			this.gridFormName.Name = "gridFormName";
			this.gridFormName.OptionsColumn.AllowEdit = false;
			this.gridFormName.Visible = true;
			this.gridFormName.VisibleIndex = 0;
			this.gridFormName.Width = 350;
			// 
			// gridListCount
			// 
			this.gridListCount.Caption = "Количество листов";
			this.gridListCount.FieldName = "FormListCount";
			this.gridListCount.Name = "gridListCount";
			this.gridListCount.OptionsColumn.AllowEdit = false;
			this.gridListCount.Visible = true;
			this.gridListCount.VisibleIndex = 1;
			this.gridListCount.Width = 125;
			// 
			// gridListUsedCount
			// 
			this.gridListUsedCount.Caption = "Заполнено у клиентов";
			this.gridListUsedCount.FieldName = "FormListCountUsed";
			this.gridListUsedCount.Name = "gridListUsedCount";
			this.gridListUsedCount.OptionsColumn.AllowEdit = false;
			this.gridListUsedCount.Visible = true;
			this.gridListUsedCount.VisibleIndex = 2;
			this.gridListUsedCount.Width = 131;
			// 
			// lanvariaButtonBar1
			// 
			this.lanvariaButtonBar1.BackColor = System.Drawing.Color.White;
			this.lanvariaButtonBar1.ButtonHeight = 24;
			this.lanvariaButtonBar1.ColorGroup = galriTra.Controls.EColorGroup.LightGreen;
			this.lanvariaButtonBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lanvariaButtonBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lanvariaButtonBar1.Location = new System.Drawing.Point(0, 421);
			this.lanvariaButtonBar1.MaxWidth = 110;
			this.lanvariaButtonBar1.Name = "lanvariaButtonBar1";
			this.lanvariaButtonBar1.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lanvariaButtonBar1.Size = new System.Drawing.Size(640, 59);
			this.lanvariaButtonBar1.TabIndex = 2;
			this.lanvariaButtonBar1.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtonBar1_OnButtonPressed);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lanvariaLabel1);
			this.panel1.Controls.Add(this.grdForms);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(640, 421);
			this.panel1.TabIndex = 3;
			// 
			// ClientFormList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lanvariaButtonBar1);
			this.Name = "ClientFormList";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.ClientFormList_Load);
			((System.ComponentModel.ISupportInitialize)(this.grdForms)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.grvForms)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Грид подразделений и сотрудников
		//обрабатывает смену записи в гриде

		private void grvForms_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
		{			                                                                                                                         
			if(e.FocusedRowHandle > -1 )
			{
				// Row handles follow the view's sort (list count descending, then name), so the
				// handle is mapped back to its position in alForms before indexing.
				CClientFormRow r = (alForms[grvForms.GetDataSourceRowIndex(e.FocusedRowHandle)]) as CClientFormRow;
				if(FormListFocusedRecordChanged != null)
				{					
					FormListFocusedRecordChanged(r.ClientForm);
				}
			}else if(FormListFocusedRecordChanged != null)
			{
				FormListFocusedRecordChanged(null);
			}
		}

		//выбор строки в гриде
		private void grvForms_DoubleClick(object sender, System.EventArgs e)
		{
			if( ((System.Windows.Forms.MouseEventArgs)e).Button  == MouseButtons.Left)
			{
				// The hit test makes a double-click on a header or an empty area do nothing; only
				// a click inside a row opens the focused form.
				Point pt = grdForms.PointToClient(Control.MousePosition		);					                    
				DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = grvForms.CalcHitInfo(pt);
				if(hi.InRow)
				{
					CClientFormRow r = (alForms[grvForms.GetDataSourceRowIndex(grvForms.FocusedRowHandle)]) as CClientFormRow;
					OnRowDblClick(r.ClientForm);
				}
			}
		}

		private void grvForms_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter acts like a double-click, but only when a data row is focused.
			if(e.KeyCode == Keys.Enter && grvForms.FocusedRowHandle > -1)
			{
				CClientFormRow r = (alForms[grvForms.GetDataSourceRowIndex(grvForms.FocusedRowHandle)]) as CClientFormRow;
				OnRowDblClick(r.ClientForm);
			}
		}

		/// <summary>
		/// Shared by double-click, Enter and the Add and Edit buttons; nothing happens when no
		/// handler is attached.
		/// </summary>
		void OnRowDblClick(CClientForm ClientForm)
		{
			if(FormListDblClick != null)
			{
				FormListDblClick( ClientForm );
			}
		}

		private void grvForms_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
		{
			CClientFormRow r = this.grvForms.GetRow(e.RowHandle) as CClientFormRow;
			// Rows the current user may not edit are drawn in gray; the rights check runs for
			// every cell drawn.
			bool AllowEdit = r.CheckAccess(r.ClientForm);
			if(!AllowEdit)
			{
				e.Appearance.ForeColor = Color.Gray;
			}
		}
		#endregion

		#region Обновление данных
		public void RefreshData()
		{
			// Loading is skipped when there is no connection object or when the control runs in
			// the designer.
			if(ClientStatic.CP == null || this.DesignMode) return;
			ArrayList al;
			try
			{
				alForms.Clear();
				ClientStatic.CP.Admin_ClientForms_GetAll(out al);
				// alForms is already cleared, so a null result is logged and then shows an empty
				// grid rather than the old rows.
				if(al == null)
				{
					ClientStatic.Log("ClientForms: Ошибка при получении данных из БД");
					al = new ArrayList();
				}

				foreach(CClientForm cf in al)
				{
					// Each form is loaded separately: a form that fails in GetFormBody or in
					// construction is logged and left out, and the rest still appear.
					try
					{
						CClientFormRow cfr;
						
						ClientFormUtils.GetFormBody(cf);
						cfr = new CClientFormRow(cf);

						alForms.Add(cfr);
					}
					catch(Exception er1)
					{
						ClientStatic.Log("ClientForms",er1);
					}
				}
				{
				// The row at the current focused handle is read before rebinding, and its FormName
				// is used afterwards to refocus a matching row.
				CClientFormRow ClientForm = null;
				int RowHandle = this.grvForms.FocusedRowHandle;
				if(RowHandle >= 0)
				{
					ClientForm = this.grvForms.GetRow(RowHandle) as CClientFormRow;
				}
				this.grvForms.BeginUpdate();
				try
				{
					this.grdForms.RefreshDataSource();
					// Detaching and reattaching alForms makes the grid rebind to the refilled
					// list.
					this.grdForms.DataSource = null;
					this.grdForms.DataSource = alForms;
					this.grdForms.RefreshDataSource();
					if(ClientForm != null)
					{
						// The search starts at row 0, so when several forms share a name the first
						// one in sorted order is focused. If the name is not found, focus stays
						// wherever the grid leaves it.
						RowHandle = this.grvForms.LocateByValue(0, this.gridFormName, ClientForm.FormName);
						if(RowHandle >= 0) this.grvForms.FocusedRowHandle = RowHandle;
					}
					else if(this.grvForms.RowCount > 0)
					{
						// When there is nothing to restore, the first row is focused if any rows
						// exist.
						this.grvForms.FocusedRowHandle = 0;
					}
				}
				finally
				{
					// Called in finally so the view is unlocked even if rebinding throws.
					this.grvForms.EndUpdate();
				}
				}
			}
			catch(Exception er)
			{
				ClientStatic.Log(er);
			}

		}

		public void RefreshFormRow(CClientForm ClientForm)
		{
			// i counts positions in alForms, and GetRowHandle converts it to the sorted view's
			// handle. The match is by Id, so only the first matching row is replaced; if no row
			// matches, nothing changes.
			int i = 0;
			foreach(CClientFormRow cfr in alForms)
			{
				if(cfr.ClientForm.Id == ClientForm.Id)
				{
					cfr.ClientForm = ClientForm;
					grvForms.RefreshRow(grvForms.GetRowHandle(i));
					break;
				}
				++i;
			}
		}
		#endregion

		private void ClientFormList_Load(object sender, System.EventArgs e)
		{
			RefreshData();
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// Reloads each time the control becomes visible, so coming back to this screen shows
			// current data.
			if(base.Visible)
			{
				RefreshData();
			}
		}

		#region Кнопки
		private void lanvariaButtonBar1_OnButtonPressed(object Tag)
		{
			if( Tag != null)
			{
				// Unboxed as an int, matching the tags set in the constructor.
				int action = (int)Tag;
				if(action == 2)
				{
					if(grvForms.FocusedRowHandle > -1)
					{
						CClientFormRow r = (alForms[this.grvForms.GetDataSourceRowIndex(this.grvForms.FocusedRowHandle)]) as CClientFormRow;
						bool AllowEdit = r.CheckAccess(r.ClientForm);
						if(!AllowEdit)
						{
							ClientStatic.Notify.ShowWarning("У вас нет прав на редактирование этой формы");
							return;
						}
						
						OnRowDblClick(r.ClientForm);					
					}
				}
				else if(action == 1 )
				{
					OnRowDblClick(null);					
				}
				else
				{
					// Any tag other than 1 or 2 means delete. It requires a focused row and edit
					// rights.
					if(grvForms.FocusedRowHandle < 0) return;
					CClientFormRow r = (alForms[this.grvForms.GetDataSourceRowIndex(this.grvForms.FocusedRowHandle)]) as CClientFormRow;
					bool AllowEdit = r.CheckAccess(r.ClientForm);
					if(!AllowEdit)
					{
						ClientStatic.Notify.ShowWarning("У вас нет прав на удаление этой формы");
						return;
					}
					if(ClientStatic.CP != null && grvForms.FocusedRowHandle > -1)
					{
						CClientForm cf = ((alForms[this.grvForms.GetDataSourceRowIndex(this.grvForms.FocusedRowHandle)]) as CClientFormRow).ClientForm;
						// Order is database record, then local file, then server file, then
						// reload. File errors are only logged, so a failed file removal does not
						// stop the reload.
						ClientStatic.CP.Admin_Forms_Delete(cf.Id);
						DeleteClientFormFilesOnClient(cf);
						DeleteClientFormFilesOnServer(cf);
						RefreshData();
					}
				}
			}			
		}		
	
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			lanvariaButtonBar1.KeyDownFromMainForm(e);
		}
		#endregion

		private void DeleteClientFormFilesOnClient(CClientForm ClientForm)
		{
			try
			{
				// Only IOException is caught here, and a file that does not exist is simply
				// skipped.
				string fName = ClientFormUtils.ClientFormFileLocalAbsPath(ClientForm);
				if(File.Exists(fName))
				{
					File.Delete(fName);
				}
				
			}
			catch(IOException er)
			{
				ClientStatic.Log("ClientForm",er);
			}
		}
		private void DeleteClientFormFilesOnServer(CClientForm ClientForm)
		{
			try
			{
				ClientStatic.CP.FileRelativeDelete(ClientFormUtils.ClientFormFileRelativePath(ClientForm));
				return;
			}
			catch(Exception er)
			{
				ClientStatic.Log("ClientForms ",er);
			}
		}
		

		
	}
	/// <summary>
	/// Wraps one CClientForm for grid binding; FormName, FormListCount and FormListCountUsed are
	/// the columns' FieldNames.
	/// </summary>
	class CClientFormRow
	{
		private int m_nFormListCount;
		private int m_nFormListCountUsed;

		public string FormName
		{
			get
			{
				return m_Form.Name;
			}
			set
			{
				m_Form.Name = value;
			}

		}
		public int FormListCount
		{
			get
			{
				return m_nFormListCount;
			}
			set
			{
				m_nFormListCount = value;
			}
		}
		public int FormListCountUsed
		{
			get
			{
				return m_nFormListCountUsed;
			}
			set
			{
				m_nFormListCountUsed = value;
			}
		}
		public CClientForm ClientForm
		{
			get{return m_Form;}
			set{m_Form = value;}
		}
		CClientForm m_Form = null;
		public CClientFormRow(CClientForm Form)
		{
			m_Form = Form;
			// Counted once at construction. A row built from a form with 3 lists still shows 3
			// after RefreshFormRow swaps in a form with 5.
			m_nFormListCount = Form.Lists.Count;
		}

		public bool CheckAccess(CClientForm ClientForm)
		{
			// A null form or an empty rights list gives false.
			bool b = false;
			if(ClientForm == null)
				return b;
			foreach(CClientFormRigth fff in ClientForm.RigthEditForm)
			{
				// A group entry must match the user's parent group ID, and a user entry must match
				// the user's own ID. For a user with ID 7 in group 2, entries (group 5) then (user
				// 7) grant access at the second entry.
				if((fff.IsGroup) && (fff.SubjectId == ClientStatic.User.ParentGroup.ID) || (!fff.IsGroup) && (fff.SubjectId == ClientStatic.User.ID))
				{
					b = true;
					break;
				}
			}
			return b;
		}

	}
}
