/*
 * Shows a client's history notes in a grid and keeps local additions and deletions until
 * SaveChanges sends them. Setting ClientId or making the control visible reloads the notes through
 * ClientStatic.CP, unless unsaved edits exist. The ids loaded from the server are kept in
 * m_PrimaryId. SaveChanges diffs the grid against them, and the editor uses them to keep saved
 * notes read-only. Only notes added since the last load can be typed into.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using System.Collections;

namespace galriTra
{
	public class ClientsHistoryControl : System.Windows.Forms.UserControl
	{
		private galriTra.Controls.lanvariaButton btnAddHistory;
		private galriTra.Controls.lanvariaButton btnDeleteHistory;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaGridUI gridTable;
		private galriTra.Controls.EColorGroup m_ColorGroup;
		private galriTra.Controls.ORepositoryItemMemoEdit txtMemo;

		private galriTra.Controls.OGrid2.CDataColumn colId;
		private galriTra.Controls.OGrid2.CDataColumn colContent;
		private galriTra.Controls.OGrid2.CDataColumn colDate;
		

		private Guid m_ClientId = Guid.Empty;
		/// <summary>
		/// Nothing in this class changes dstart or dstop, so every load asks for the client's
		/// history from DateTime.MinValue to DateTime.MaxValue.
		/// </summary>
		private DateTime dstart = DateTime.MinValue;
		private DateTime dstop = DateTime.MaxValue;
		private lanvaria.Objects.ClientHistoryCollection history = new lanvaria.Objects.ClientHistoryCollection();
		/// <summary>
		/// Ids of the notes as last loaded or saved; a note whose id is absent here counts as new.
		/// </summary>
		private ArrayList m_PrimaryId = new ArrayList();
		/// <summary>
		/// Set by adding or deleting a note and cleared only by ResetData; while set, reloads are
		/// skipped so that pending edits are not overwritten.
		/// </summary>
		private bool m_IsEdited;

		/// <summary>
		/// InitializeComponent must run first because InitializeGridControl assigns columns to the
		/// grid it creates, and SetLanguage then relabels those columns; the colour group is
		/// applied last, after the designer's settings.
		/// </summary>
		public ClientsHistoryControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			btnAddHistory.UseColorGroup = true;
			btnAddHistory.ColorGroup = m_ColorGroup;
			btnDeleteHistory.UseColorGroup = true;
			btnDeleteHistory.ColorGroup = m_ColorGroup;
			gridTable.ColorGroup = m_ColorGroup;
			txtMemo.ColorGroup = m_ColorGroup;
			txtMemo.ForeColor = Color.Black;
		}

		private void InitializeGridControl()
		{
			txtMemo = new galriTra.Controls.ORepositoryItemMemoEdit();
			txtMemo.Name = "txtMemo";
			txtMemo.ReadOnly = false;
			
			// 
			// colId
			// 
			this.colId = new galriTra.Controls.OGrid2.CDataColumn();
			this.colId.Caption = "colId";
			this.colId.FieldName = "Id";
			this.colId.Name = "colId";
			this.colId.Visible = false;
			// 
			// colDate
			// 
			this.colDate = new galriTra.Controls.OGrid2.CDataColumn();
			this.colDate.Caption = "#Дата\\Время создания";
			this.colDate.FieldName = "CreationDateTime";
			this.colDate.Name = "colDate";
			this.colDate.Width = 132;
			// 
			// colContent
			// 
			this.colContent = new galriTra.Controls.OGrid2.CDataColumn();
			this.colContent.Caption = "#Содержание";
			this.colContent.FieldName = "Content";
			this.colContent.Name = "colContent";
			// Content cells are edited with the memo editor, whose ReadOnly flag
			// gridTable_ShowingEditor switches for each row.
			this.colContent.ColumnEdit = this.txtMemo;
			this.colContent.Width = 354;

			this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
					this.colId,
					this.colContent,
					this.colDate};

			gridTable.SortColumn(colDate, false);

			gridTable.ShowingEditor += new CancelEventHandler(gridTable_ShowingEditor);
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnAddHistory = new galriTra.Controls.lanvariaButton();
			this.btnDeleteHistory = new galriTra.Controls.lanvariaButton();
			this.gridTable = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// btnAddHistory
			// 
			this.btnAddHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddHistory.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddHistory.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnAddHistory.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAddHistory.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAddHistory.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAddHistory.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnAddHistory.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnAddHistory.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAddHistory.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAddHistory.Image = null;
			this.btnAddHistory.Location = new System.Drawing.Point(520, 16);
			this.btnAddHistory.Name = "btnAddHistory";
			this.btnAddHistory.ShowFocusRect = true;
			this.btnAddHistory.Size = new System.Drawing.Size(104, 24);
			this.btnAddHistory.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAddHistory.TabIndex = 1;
			this.btnAddHistory.Text = "#Добавить";
			this.btnAddHistory.UseColorGroup = false;
			this.btnAddHistory.Click += new System.EventHandler(this.btnAddHistory_Click);
			// 
			// btnDeleteHistory
			// 
			this.btnDeleteHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDeleteHistory.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteHistory.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnDeleteHistory.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDeleteHistory.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDeleteHistory.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDeleteHistory.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnDeleteHistory.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnDeleteHistory.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDeleteHistory.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDeleteHistory.Image = null;
			this.btnDeleteHistory.Location = new System.Drawing.Point(520, 48);
			this.btnDeleteHistory.Name = "btnDeleteHistory";
			this.btnDeleteHistory.ShowFocusRect = true;
			this.btnDeleteHistory.Size = new System.Drawing.Size(104, 24);
			this.btnDeleteHistory.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDeleteHistory.TabIndex = 2;
			this.btnDeleteHistory.Text = "#Удалить";
			this.btnDeleteHistory.UseColorGroup = false;
			this.btnDeleteHistory.Click += new System.EventHandler(this.btnDeleteHistory_Click);
			// 
			// gridTable
			// 
			this.gridTable.AllowColumnResize = true;
			this.gridTable.AllowSort = true;
			this.gridTable.AllowToolTip = false;
			this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridTable.DisabledForeColor = System.Drawing.Color.Gray;
			this.gridTable.DrawLines = false;
			this.gridTable.FocusedColumn = null;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(16, 16);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridTable.Size = new System.Drawing.Size(488, 456);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.TabIndex = 23;
			this.gridTable.TopPixel = 0;
			this.gridTable.TopRowIndex = 0;
			// 
			// ClientsHistoryControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.gridTable);
			this.Controls.Add(this.btnDeleteHistory);
			this.Controls.Add(this.btnAddHistory);
			this.Name = "ClientsHistoryControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}
		#endregion

		#region Set language
		private void SetLanguage()
		{
			// Each Lang.Get call takes a lookup key and the Russian text to show, replacing the
			// '#'-prefixed captions set earlier.
			colDate.Caption = Lang.Get("cli.modules.office.contacts.datetimecreation", "Дата\\Время создания");
			colContent.Caption = Lang.Get("cli.modules.office.contacts.content", "Содержание");
			btnAddHistory.Text = Lang.Get("cli.modules.office.contacts.addhistory", "Добавить");
			btnDeleteHistory.Text = Lang.Get("cli.modules.office.contacts.deletehistory", "Удалить");
		}

		#endregion
		/// <summary>
		/// The property is write-only; assigning it reloads unless m_IsEdited is set, in which case
		/// only the id is stored.
		/// </summary>
		public Guid ClientId
		{
			set
			{
				m_ClientId = value;
				if(!m_IsEdited)
					RefreshData();
			}
		}

		private void RefreshData()
		{
			// With no client proxy the method returns early, leaving the grid and m_PrimaryId
			// unchanged.
			if(ClientStatic.CP == null)
				return;

			// EndUpdate is in the finally block so the grid resumes drawing even if the server
			// call throws.
			gridTable.BeginUpdate();
			try
			{
				history.Clear();
				history = ClientStatic.CP.OfficeClients_History_GetAllForClient(m_ClientId,dstart,dstop);
				gridTable.DataSource = history;

				// Snapshot of the server's ids, which SaveChanges later diffs against.
				m_PrimaryId.Clear();
				foreach(CClientHistoryString s in history)
				{
					m_PrimaryId.Add(s.Id);
				}
			}
			finally
			{
				gridTable.EndUpdate();
			}

		}

		/// <summary>
		/// Diffs the grid against the ids loaded from the server. A row whose Id is not in
		/// m_PrimaryId is sent as an addition; matched ids are removed, so whatever is left was
		/// deleted in the grid and goes out in one Delete call. A failed Add is logged; the other
		/// changes are still sent, unsent notes are kept and the error is thrown to the caller.
		/// </summary>
		public void SaveChanges()
		{
			Exception addError = null;
			ArrayList failedIds = new ArrayList();
			foreach(CClientHistoryString s in history)
			{
				int index = m_PrimaryId.IndexOf(s.Id);
				if(index == -1)
				{
					try
					{
						ClientStatic.CP.OfficeClients_History_Add(s);
					}
					catch(Exception e)
					{
						ClientStatic.Log("ClientsHistory",e);
						addError = e;
						failedIds.Add(s.Id);
					}
				}
				else
				{
					// Matched ids are removed here, so after the loop m_PrimaryId holds only the
					// ids deleted in the grid.
					m_PrimaryId.RemoveAt(index);
				}
			}

			try
			{
				if(m_PrimaryId.Count > 0)
					ClientStatic.CP.OfficeClients_History_Delete(m_PrimaryId);
			}
			catch(Exception e)
			{
				// A failed Delete is only logged and does not stop the save.
				ClientStatic.Log("ClientsHistory",e);
			}

			if(addError != null)
			{
				// Example: A was loaded, B was deleted, N1 was added, and N2's Add failed. B is
				// sent for deletion and the list is rebuilt as [A, N1], so the next save retries
				// only N2.
				m_PrimaryId.Clear();
				foreach(CClientHistoryString h in history)
				{
					if(!failedIds.Contains(h.Id))
						m_PrimaryId.Add(h.Id);
				}
				// If several Adds failed, only the last exception is thrown.
				throw addError;
			}

			// On success all state is cleared, so the next ClientId assignment or visibility
			// change loads fresh data.
			ResetData();
		}

		public void ResetData()
		{
			m_IsEdited = false;
			m_ClientId = Guid.Empty;
			history.Clear();
			m_PrimaryId.Clear();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// Reloads each time the control becomes visible, unless there are unsaved edits.
			if(this.Visible && !m_IsEdited)
				RefreshData();
		}

		private void btnAddHistory_Click(object sender, System.EventArgs e)
		{
			CClientHistoryString s = new CClientHistoryString(m_ClientId);
			// A fresh Guid is never in m_PrimaryId, so SaveChanges sends this note as an addition
			// and its content stays editable.
			s.Id = Guid.NewGuid();
			s.CreationDateTime = DateTime.Now;
			s.UserId = ClientStatic.User.ID;
			history.Add(s);
			gridTable.DataSource = history;
			// The new note is last in the collection; its row handle is looked up from that index
			// because the grid is sorted by date.
			gridTable.FocusedRowHandle = gridTable.GetRowHandle(history.Count-1);
			m_LastRow = -1;
			m_LastColumn = null;
			m_IsEdited = true;
		}

		private void btnDeleteHistory_Click(object sender, System.EventArgs e)
		{
			int row = gridTable.FocusedRowHandle;
			// With no valid focused row the click does nothing.
			if(!gridTable.IsValidRowHandle(row))
				return;
			gridTable.DeleteRow(row);
			m_LastColumn = null;
			m_LastRow = -1;
			m_IsEdited = true;
		}

		private void gridTable_ShowingEditor(object sender, CancelEventArgs e)
		{
			int row = gridTable.FocusedRowHandle;
			galriTra.Controls.OGrid2.CDataColumn col = gridTable.FocusedColumn;
			if(!gridTable.IsValidRowHandle(row))
			{
				e.Cancel = true;
				return;
			}
			object o = gridTable.GetFocusedRowCellValue(colId);
			// Notes already on the server open read-only; only notes added since the last load can
			// be edited.
			txtMemo.ReadOnly = m_PrimaryId.Contains(o);
			m_LastRow = row;
			m_LastColumn = col;
		}
		
		/// <summary>
		/// Recorded when an editor opens and reset to -1 and null after an add or delete.
		/// </summary>
		private int m_LastRow=-1;
		private galriTra.Controls.OGrid2.CDataColumn m_LastColumn;
	}
}
