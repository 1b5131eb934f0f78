/*
 * A borderless popup lists client contact types in a grid, hands the chosen type to subscribers of
 * ContactTypeSelected on double-click or Enter, and lets users holding the
 * "OfficeClients_EditTypes" right add, edit and delete types. ShowAt fits the window into the
 * screen working area, reloads the list through ClientStatic.CP, clears the remembered edit cell
 * and shows it. m_ContactTypes is the grid's data source, and every handler reads it by mapping
 * grid row handles to collection indexes. An edited row is saved when the grid raises RowUpdated,
 * after a case-insensitive duplicate-name check. Losing activation or pressing Escape hides the
 * form rather than closing it.
 */
namespace galriTra
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using lanvaria.Objects;
    using galriTra;
    using galriTra.Controls;
    using static galriTra.Controls.OGrid2;

    public class ClientContactTypesPopupForm : lanvariaForm
    {
        private ContextMenu contextMenu1;
        private MenuItem mniAddCType;
        private MenuItem mniDeleteCType;
        private lanvariaGridUI grdContactTypes;

        private Container components = null;

        private ORepositoryItemTextBox txtTypeName;
        private ORepositoryItemCheckEdit chkIsPhone;
        private CDataColumn gridColumnId;
        private CDataColumn gridColumnTypeName;
        private CDataColumn gridColumnIsPhone;
        private int m_ColorScheme;
        /// <summary>
        /// Together with m_Row, this holds the cell of the last editor request, so ShowingEditor
        /// can let an editor open only on a repeated request for the same cell; -1 and null mean no
        /// cell yet.
        /// </summary>
        private CDataColumn m_Column;
        private int m_Row;
        /// <summary>
        /// Grid data source; RefreshData replaces the instance, so other code should not keep
        /// references to an older one.
        /// </summary>
        private ClientContactTypeCollection m_ContactTypes = new ClientContactTypeCollection();

        public ClientContactTypesPopupForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it uses grdContactTypes and contextMenu1
            // created there, and must precede SetLanguage, which sets captions on the columns
            // built here.
            InitializeGridControl();
            SetLanguage();
            grdContactTypes.ColorGroup = 0;
            m_Row = -1;
        }

        private void InitializeGridControl()
        {
            txtTypeName = new ORepositoryItemTextBox();
            chkIsPhone = new ORepositoryItemCheckEdit();

            // The hidden Id column is still needed, since mniAddCType_Click locates the new row by
            // its Id value.
            gridColumnId = new CDataColumn("", "Id");
            gridColumnId.Visible = false;

            gridColumnTypeName = new CDataColumn("", "Name");
            gridColumnTypeName.ColumnEdit = txtTypeName;
            gridColumnTypeName.Width = 200;

            gridColumnIsPhone = new CDataColumn("", "IsPhone");
            gridColumnIsPhone.ColumnEdit = chkIsPhone;
            gridColumnIsPhone.Width = 100;

            // Replaces the empty column array set in InitializeComponent; array order is display
            // order.
            grdContactTypes.Columns = new CDataColumn[] { gridColumnId, gridColumnTypeName, gridColumnIsPhone };
            // With sorting off, rows stay in collection order, which the add handler relies on
            // when it focuses the last row.
            grdContactTypes.AllowSort = false;

            this.grdContactTypes.ContextMenu = this.contextMenu1;
            this.grdContactTypes.DoubleClick += new System.EventHandler(this.grdContactTypes_DoubleClick);
            this.grdContactTypes.KeyDown += new KeyEventHandler(this.grdContactTypes_KeyDown);
            this.grdContactTypes.ShowingEditor += new CancelEventHandler(this.grdContactTypes_ShowingEditor);
            this.grdContactTypes.RowUpdated += new RowObjectEventHandler(this.grdContactTypes_RowUpdated);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mniAddCType = new System.Windows.Forms.MenuItem();
            this.mniDeleteCType = new System.Windows.Forms.MenuItem();
            this.grdContactTypes = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniAddCType,
            this.mniDeleteCType});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // mniAddCType
            // 
            this.mniAddCType.Index = 0;
            this.mniAddCType.Text = "#Добавить";
            this.mniAddCType.Click += new System.EventHandler(this.mniAddCType_Click);
            // 
            // mniDeleteCType
            // 
            this.mniDeleteCType.Index = 1;
            this.mniDeleteCType.Text = "#Удалить";
            this.mniDeleteCType.Click += new System.EventHandler(this.mniDeleteCType_Click);
            // 
            // grdContactTypes
            // 
            this.grdContactTypes.BackColor = System.Drawing.Color.White;
            this.grdContactTypes.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdContactTypes.BorderWidth = 1;
            this.grdContactTypes.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
            this.grdContactTypes.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdContactTypes.DataSource = null;
            this.grdContactTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdContactTypes.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdContactTypes.HeaderHeight = 22;
            this.grdContactTypes.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdContactTypes.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdContactTypes.LoadColumnWidthFromRegistry = true;
            this.grdContactTypes.Location = new System.Drawing.Point(0, 0);
            this.grdContactTypes.Name = "grdContactTypes";
            this.grdContactTypes.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdContactTypes.Size = new System.Drawing.Size(280, 296);
            this.grdContactTypes.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdContactTypes.TabIndex = 15;
            this.grdContactTypes.Text = "oGrid1";
            // 
            // ClientContactTypesPopupForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(280, 296);
            this.Controls.Add(this.grdContactTypes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientContactTypesPopupForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ClientContactTypesPopupForm";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ClientContactTypesPopupForm_KeyDown);
            this.Deactivate += new System.EventHandler(this.ClientContactTypesPopupForm_Deactivate);
            this.ResumeLayout(false);

        }
        #endregion

        private void SetLanguage()
        {
            // Lang.Get takes a key and a fallback text, and replaces the "#"-prefixed placeholder
            // texts set in InitializeComponent.
            mniAddCType.Text = Lang.Get("cli.modules.office.contacts.add", "Добавить");
            mniDeleteCType.Text = Lang.Get("cli.modules.office.contacts.delete", "Удалить");

            gridColumnTypeName.Caption = Lang.Get("cli.modules.office.contacts.name", "Название");
            gridColumnIsPhone.Caption = Lang.Get("cli.modules.office.contacts.phone", "Телефон"); 
        }
        
        public event ContactTypeSelectHandler ContactTypeSelected;

        private Image GetPicture(int x)
        {
            Bitmap bmp = new Bitmap(14, 14);

            Graphics gr = Graphics.FromImage(bmp);
            Rectangle r = new Rectangle(0, 0, 13, 13);
            gr.FillRectangle(Brushes.White, r);
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            Pen p = new Pen(ClientColors.c_MainColor[m_ColorScheme]);

            gr.DrawRectangle(p, r);

            if (x == 1)
            {
                p.Width = 2f;
                gr.DrawLine(p, 3.25f, 3.25f, 9.75f, 9.75f);
                gr.DrawLine(p, 3.25f, 9.75f, 9.75f, 3.25f);
            }

            p.Dispose();
            gr.Dispose();
            return bmp;
        }

        private void RefreshData()
        {
            // With no CP there is nothing to load, so the grid keeps whatever it showed before.
            if (ClientStatic.CP == null)
                {
                    return;
                }

            try
            {
                // The list is fetched before the grid is touched, so a failing call leaves the old
                // rows in place and only logs.
                ClientContactTypeCollection m_ContactTypesTemp = ClientStatic.CP.OfficeClients_ContactType_GetAll();
                
                try
                {
                    grdContactTypes.BeginDataUpdate();
                    m_ContactTypes.Clear();
                    // The old binding is dropped before the new collection is assigned, all
                    // between Begin and EndDataUpdate so the grid redraws once.
                    grdContactTypes.DataSource = null;
                    m_ContactTypes = m_ContactTypesTemp;
                    grdContactTypes.DataSource = m_ContactTypes;
                }
                finally
                {
                    grdContactTypes.EndDataUpdate();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("ClientContactTypesForm", ex); 
            }
        }

        public void ShowAt(int right, int top, int height)
        {
            // The popup's right edge is aligned to right, then clamped into the working area of
            // the screen that holds that point; e.g. Width 280 and right 1000 give left 720.
            int left = right - Width;

            Rectangle rect = Screen.GetWorkingArea(new Point(right, top));

            if (left < rect.Left)
                {
                    left = rect.Left;
                }
            else if (left + Width > rect.Right)
                {
                    left = rect.Right - Width;
                }

            if (top < rect.Top)
                {
                    top = rect.Top;
                }
            else if (top + Height > rect.Bottom)
                {
                    // If the popup would run past the bottom, it moves up by its own height plus
                    // the height argument; e.g. top 900, Height 296, height 20 and a bottom of
                    // 1040 give 900+296 > 1040, so top becomes 584.
                    top = top - Height - height;
                }

            Left = left;
            Top = top;

            RefreshData();
            // The remembered cell is cleared so the first click after showing only focuses a cell
            // instead of opening an editor.
            m_Row = -1;
            m_Column = null;
            Show();
        }

        private void ClientContactTypesPopupForm_Deactivate(object sender, EventArgs e)
        {
            // The open editor is closed before hiding, so a pending cell value is ended rather
            // than left in an editor on a hidden form.
            grdContactTypes.CloseEditor();
            Hide();
        }

        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {
            // Both items appear only for users with the edit right; without it the menu shows no
            // items.
            mniAddCType.Visible = ClientStatic.User.RightIsSet("OfficeClients_EditTypes");
            mniDeleteCType.Visible = ClientStatic.User.RightIsSet("OfficeClients_EditTypes");
        }

        private void mniAddCType_Click(object sender, EventArgs e)
        {
            // The new type exists only locally until the user edits its row and RowUpdated saves
            // it.
            CClientContactType contactType = new CClientContactType();
            contactType.Id = Guid.NewGuid();
            contactType.Name = Lang.Get("cli.modules.office.contacts.newcontacttype", "<Новый тип контакта>").Trim();
            contactType.IsPhone = false;

            m_ContactTypes.Add(contactType);

            grdContactTypes.RefreshDataSource();

            grdContactTypes.LocateByValue(0, gridColumnId, contactType.Id);
            // The new item is last in the collection, so its handle is taken from index Count - 1
            // and focused.
            int rowHandle = grdContactTypes.GetRowHandle(m_ContactTypes.Count - 1);
            grdContactTypes.FocusedRowHandle = rowHandle;
        }

        private void mniDeleteCType_Click(object sender, EventArgs e)
        {
            int row = grdContactTypes.FocusedRowHandle;
            if (!grdContactTypes.IsValidRowHandle(row))
            {
                return;
            }

            try
            {
                CClientContactType contactType = grdContactTypes.GetRow(row) as CClientContactType;

                if (contactType != null)
                {
                    // The delete call takes a list of ids, here with one entry; the grid is then
                    // reloaded so it matches the stored list.
                    ArrayList ids = new ArrayList();
                    ids.Add(contactType.Id);
                    ClientStatic.CP.OfficeClients_ContactTypes_Delete(ids);
                    RefreshData();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("ContactTypesPopup", ex); 
            }
        }

        private void OnRowDblClick()
        {
            // Nothing happens without a subscriber; the handle is mapped to a collection index and
            // bounds-checked before use.
            if (ContactTypeSelected != null)
                {
                    int row = grdContactTypes.FocusedRowHandle;
                    if (grdContactTypes.IsValidRowHandle(row))
                        {
                            int rowState = grdContactTypes.GetDataSourceRowIndex(row);
                            if (rowState >= 0 && rowState < m_ContactTypes.Count)
                                {
                                    // The form is hidden before the event is raised, so the popup
                                    // is gone when the subscriber reacts.
                                    Hide();
                                    ContactTypeSelected(m_ContactTypes[rowState]);
                                }
                        }
                }
        }

	    private void ClientContactTypesPopupForm_KeyDown(object sender, KeyEventArgs e)
	    {
            if (e.KeyCode == Keys.Escape)
                {
                    Hide();
                }
	    }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // With this style, showing the popup does not take activation from the window that
                // opened it.
                cp.ExStyle |= 0x08000000; // Turn on the WS_EX_NOACTIVATE style
                return cp;
            }
        }

        private void grdContactTypes_DoubleClick(object sender, System.EventArgs e)
        {
            MouseEventArgs me = e as MouseEventArgs;
            if (me.Button == MouseButtons.Left)
            {
                // The hit test uses the current cursor position, so double-clicks on the header or
                // empty area below the rows select nothing.
                Point pt = grdContactTypes.PointToClient(Control.MousePosition);
                GridHitInfo hi = grdContactTypes.CalcHitInfo(pt);
                if (hi.InRow)
                    {
                        OnRowDblClick();
                    }
            }
        }

        private void grdContactTypes_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The editor is closed first so a value still being typed is ended before the row
                // is returned.
                grdContactTypes.CloseEditor();
                OnRowDblClick();
            }
        }

        private void grdContactTypes_ShowingEditor(object sender, CancelEventArgs e)
        {
            // An editor opens only when the same cell is asked for twice in a row; e.g. the first
            // request on row 2, Name, is cancelled and stored, and a second request there is
            // allowed.
            if (m_Row != grdContactTypes.FocusedRowHandle || m_Column != grdContactTypes.FocusedColumn)
            {
                e.Cancel = true;
            }

            if (!ClientStatic.User.RightIsSet("OfficeClients_EditTypes"))
            {
                e.Cancel = true;
            }

            // The cell is recorded even when the request is cancelled, which is what makes the
            // second request pass.
            m_Row = grdContactTypes.FocusedRowHandle;
            m_Column = grdContactTypes.FocusedColumn;
        }

        private void grdContactTypes_RowUpdated(object sender, RowObjectEventArgs e)
        {
            try
            {
                string caption;

                int row = grdContactTypes.GetDataSourceRowIndex(e.RowHandle);
                CClientContactType contactType = m_ContactTypes[row];
                // Names are compared lower-cased, so "Phone" and "phone" count as duplicates.
                string name = contactType.Name.ToLower();
                for (int i = 0; i < m_ContactTypes.Count; i++)
                {
                    if (i != row && m_ContactTypes[i].Name.ToLower() == name)
                    {
                        caption = "Тип с названием «{0}» уже существует в списке";
                        caption = Lang.Get("cli.modules.office.contacts.notify.typenamealreadyexists", caption);
                        caption = string.Format(caption, contactType.Name);

                        ClientStatic.Notify.ShowWarning(caption);

                        // On a duplicate nothing is saved, but the edited name stays in the local
                        // collection.
                        return;
                    }
                }

                // Only the changed row is sent to the server; any failure, including a bad row
                // index, is logged.
                ClientStatic.CP.OfficeClients_ContactType_Save(contactType);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("ContactTypesPopup", ex); 
            }
        }
    }
}
