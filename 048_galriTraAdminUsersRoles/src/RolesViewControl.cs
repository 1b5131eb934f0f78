/*
 * Shows the list of user roles in a grid, with the number of users assigned to each role, and lets
 * the host form add or edit a role. ClientShow calls RefreshData, which first loads users and
 * groups into the static fields and then loads the roles. Each role is wrapped in a CRoleRow,
 * whose constructor counts users from the static users collection, so users must be loaded before
 * any rows are built. The Add and Edit buttons, their shortcuts, and a double-click on a row all
 * set the Role property and then raise ModifyRule, which tells the host to open the selected role.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using lanvaria.Objects;

using galriTra.MainForm;
using galriTra.Controls;
using galriTra.Resources;
using lanvaria.Srv.Interfaces;

using System.Security;
using lanvaria.Security;

namespace galriTra.Admin.UsersRoles
{
	public class RolesViewControl : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private galriTra.Controls.lanvariaGridControl grdRoles;
		private galriTra.Controls.lanvariaGridView grvRoles;
		private galriTra.Controls.lanvariaGridColumn colName;
		private galriTra.Controls.lanvariaGridColumn colUsersCount;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		
		private ArrayList roles;

		/// <summary>
		/// These fields are static and shared by every instance of the control, so CRoleRow counts
		/// users against whichever collection the most recent RefreshData loaded.
		/// </summary>
		private static CUserCollection    users;
		private static CGroupCollection   groups;

		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Wraps a role as a grid row; colName and colUsersCount bind to RoleName and UsersCount
        /// through their FieldName values. The count is fixed when the row is built and changes
        /// only on the next refresh.
        /// </summary>
        private class CRoleRow
        {
            private CUserRole m_Role;
            private int m_UsersCount = 0;

            public CRoleRow(CUserRole role)
            {
                m_Role = role;
                m_UsersCount = 0;
                // Считаем количество пользователей у данной роли
                foreach (CUser user in users)
                {
                    // For example, three users whose RoleId equals this role's Id give the role a
                    // UsersCount of 3.
                    if (user.RoleId.Equals(m_Role.Id))
                        m_UsersCount++;
                }
            }

            public string RoleName
            {
                get { return m_Role.Name; }
            }

            public int UsersCount
            {
                get { return m_UsersCount; }
            }

            public CUserRole Role
            {
                get { return m_Role; }
            }
        }

        /// <summary>
        /// Holds the role picked by the last Add or Edit action; null means a new role should be
        /// created. ModifyRule handlers read it through Role.
        /// </summary>
        CUserRole m_Role = null;

        public CUserRole Role
        {
          get { return m_Role; }
        }

        /// <summary>
        /// Raised with a null sender and null arguments, so handlers must read Role to find the
        /// target.
        /// </summary>
        public event EventHandler ModifyRule;

		public RolesViewControl()
		{
			InitializeComponent();

			grvRoles.ColorGroup = EColorGroup.Yellow;
			grvRoles.UseColorGroup = true;

			// Copies the focused colours so the selected row keeps its look when the grid loses
			// focus.
			grvRoles.Appearance.HideSelectionRow.BackColor = 
                 grvRoles.Appearance.FocusedRow.BackColor;
			grvRoles.Appearance.HideSelectionRow.ForeColor = 
                 grvRoles.Appearance.Row.ForeColor;
      
			colName.HighLighted = true;
      
			ButtonBar.ColorGroup = EColorGroup.Yellow;
			// The numbers 1, 2 and 3 are the Tag values that ButtonBar_OnButtonPressed switches
			// on.
			ButtonBar.RightButtons.Add(new ButtonProperty("Добавить","Ctrl+N",Keys.Control|Keys.N,1));
			ButtonBar.RightButtons.Add(new ButtonProperty("Редактировать","Ctrl+E",Keys.Control|Keys.E,2));
			ButtonBar.RightButtons.Add(new ButtonProperty("Удалить","Ctrl+Del",Keys.Control|Keys.Delete,3));
			
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
			this.grdRoles = new galriTra.Controls.lanvariaGridControl();
			this.grvRoles = new galriTra.Controls.lanvariaGridView();
			this.colName = new galriTra.Controls.lanvariaGridColumn();
			this.colUsersCount = new galriTra.Controls.lanvariaGridColumn();
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			((System.ComponentModel.ISupportInitialize)(this.grdRoles)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.grvRoles)).BeginInit();
			this.SuspendLayout();
			// 
			// lanvariaLabel1
			// 
			this.lanvariaLabel1.AutoSize = true;
			this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel1.Location = new System.Drawing.Point(16, 8);
			this.lanvariaLabel1.Name = "lanvariaLabel1";
			this.lanvariaLabel1.Size = new System.Drawing.Size(80, 16);
			this.lanvariaLabel1.TabIndex = 0;
			this.lanvariaLabel1.Text = "Список ролей:";
			// 
			// grdRoles
			// 
			this.grdRoles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			// 
			// grdRoles.EmbeddedNavigator
			// 
			this.grdRoles.EmbeddedNavigator.Name = "";
			this.grdRoles.Location = new System.Drawing.Point(16, 32);
			this.grdRoles.MainView = this.grvRoles;
			this.grdRoles.Name = "grdRoles";
			this.grdRoles.Size = new System.Drawing.Size(608, 368);
			this.grdRoles.TabIndex = 1;
			this.grdRoles.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
																									 this.grvRoles});
			// 
			// grvRoles
			// 
			this.grvRoles.Appearance.Empty.BackColor = System.Drawing.Color.White;
			this.grvRoles.Appearance.Empty.Options.UseBackColor = true;
			this.grvRoles.Appearance.FocusedCell.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.grvRoles.Appearance.FocusedCell.ForeColor = System.Drawing.Color.Black;
			this.grvRoles.Appearance.FocusedCell.Options.UseBackColor = true;
			this.grvRoles.Appearance.FocusedCell.Options.UseForeColor = true;
			this.grvRoles.Appearance.FocusedRow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.grvRoles.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
			this.grvRoles.Appearance.FocusedRow.Options.UseBackColor = true;
			this.grvRoles.Appearance.FocusedRow.Options.UseForeColor = true;
			this.grvRoles.Appearance.HeaderPanel.BackColor = System.Drawing.Color.White;
			this.grvRoles.Appearance.HeaderPanel.ForeColor = System.Drawing.Color.Black;
			this.grvRoles.Appearance.HeaderPanel.Options.UseBackColor = true;
			this.grvRoles.Appearance.HeaderPanel.Options.UseForeColor = true;
			this.grvRoles.Appearance.HorzLine.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(225)), ((System.Byte)(225)), ((System.Byte)(225)));
			this.grvRoles.Appearance.HorzLine.Options.UseBackColor = true;
			this.grvRoles.Appearance.Row.BackColor = System.Drawing.Color.White;
			this.grvRoles.Appearance.Row.ForeColor = System.Drawing.Color.Black;
			this.grvRoles.Appearance.Row.Options.UseBackColor = true;
			this.grvRoles.Appearance.Row.Options.UseForeColor = true;
			this.grvRoles.Appearance.Row.Options.UseTextOptions = true;
			this.grvRoles.Appearance.Row.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
			this.grvRoles.Appearance.SelectedRow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.grvRoles.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
			this.grvRoles.Appearance.SelectedRow.Options.UseBackColor = true;
			this.grvRoles.Appearance.SelectedRow.Options.UseForeColor = true;
			this.grvRoles.Appearance.VertLine.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(225)), ((System.Byte)(225)), ((System.Byte)(225)));
			this.grvRoles.Appearance.VertLine.Options.UseBackColor = true;
			this.grvRoles.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.grvRoles.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.grvRoles.ColumnPanelRowHeight = 20;
			this.grvRoles.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
																							this.colName,
																							this.colUsersCount});
			this.grvRoles.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
			this.grvRoles.GridControl = this.grdRoles;
			this.grvRoles.Name = "grvRoles";
			this.grvRoles.OptionsBehavior.Editable = false;
			this.grvRoles.OptionsMenu.EnableColumnMenu = false;
			this.grvRoles.OptionsMenu.EnableFooterMenu = false;
			this.grvRoles.OptionsMenu.EnableGroupPanelMenu = false;
			this.grvRoles.OptionsView.ShowDetailButtons = false;
			this.grvRoles.OptionsView.ShowFilterPanel = false;
			this.grvRoles.OptionsView.ShowGroupPanel = false;
			this.grvRoles.OptionsView.ShowHorzLines = false;
			this.grvRoles.OptionsView.ShowIndicator = false;
			this.grvRoles.PaintStyleName = "Flat";
			this.grvRoles.RowHeight = 18;
			this.grvRoles.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
																									 new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.colName, DevExpress.Data.ColumnSortOrder.Ascending)});
			this.grvRoles.UseColorGroup = true;
			this.grvRoles.DoubleClick += new System.EventHandler(this.grvRoles_DoubleClick);
			this.grvRoles.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.grvRoles_CustomDrawCell);
			// 
			// colName
			// 
			this.colName.AppearanceHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.colName.AppearanceHeader.Options.UseBackColor = true;
			this.colName.Caption = "Название роли";
			this.colName.FieldName = "RoleName";
			this.colName.HighLighted = true;
			this.colName.Name = "colName";
			this.colName.Visible = true;
			this.colName.VisibleIndex = 0;
			// 
			// colUsersCount
			// 
			this.colUsersCount.Caption = "Количество пользователей";
			this.colUsersCount.FieldName = "UsersCount";
			this.colUsersCount.Name = "colUsersCount";
			this.colUsersCount.Visible = true;
			this.colUsersCount.VisibleIndex = 1;
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 2;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// RolesViewControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grdRoles);
			this.Controls.Add(this.lanvariaLabel1);
			this.Name = "RolesViewControl";
			this.Size = new System.Drawing.Size(640, 480);
			((System.ComponentModel.ISupportInitialize)(this.grdRoles)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.grvRoles)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#region private void ButtonBar_OnButtonPressed(object Tag)
		private void ButtonBar_OnButtonPressed(object Tag)
		{

            // A negative handle means no data row is focused, for example when the grid is empty,
            // and in that case Edit does nothing.
            int hand = grvRoles.FocusedRowHandle;

			switch((int)Tag)
			{
				case 1: 
                    {
                        m_Role = null;
                        OnModifyRule(null);
                        break;
                    }
				case 2:
                    {
                        if (hand >= 0)
                        {
                            // GetRow returns the bound CRoleRow, which carries the role that will
                            // be edited.
                            m_Role = (grvRoles.GetRow(hand) as CRoleRow).Role;
                            OnModifyRule(null);
                        }
                        break;
                    }
				case 3:
					break;

				default:
					break;
			}
		}
		#endregion

        private void OnModifyRule(object rule)
        {
            if (ModifyRule != null)
                ModifyRule(null, null);
        }

		#region public void KeyDownFromMainForm(KeyEventArgs e)
		/// <summary>
		/// Forwards keys from the main form so that the Ctrl shortcuts trigger the matching
		/// buttons.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion
		
		#region public void ClientShow()
		public void ClientShow()
		{	
			RefreshData();
		}
		#endregion

		#region public void ClientHide()
		public void ClientHide()
		{
			
		}
		#endregion
	
		#region private void RefreshData()
		private void RefreshData()
		{
			// Must run before the rows are built, because each CRoleRow counts users from the
			// static users collection.
			ClientStatic.CP.Admin_UserGroup_GetAll(ref users, ref groups);
            roles = ClientStatic.CP.Admin_UserRoles_GetAll();

            // Reuses the list already bound to the grid when there is one, and creates a new one
            // otherwise.
            IList ds = grdRoles.DataSource as IList;
            if (ds == null)
                ds = new ArrayList(roles.Count);
            ds.Clear();

            // Repaints the grid with the emptied list and detaches it, so it never shows the list
            // while it is being refilled.
            grdRoles.RefreshDataSource();
            grdRoles.DataSource = null;

            for (int i = 0; i < roles.Count; i++)
            {
                CUserRole item = roles[i] as CUserRole;
                ds.Add(new CRoleRow(item));
            }
            grdRoles.DataSource = ds;

		}
		#endregion

        private void grvRoles_DoubleClick(object sender, EventArgs e)
        {
            if (e is MouseEventArgs && (e as MouseEventArgs).Button == MouseButtons.Left)
            {
                Point pt = grdRoles.PointToClient(Control.MousePosition);
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo lastHitInfo
                 = grvRoles.CalcHitInfo(pt);

                // Accepts only double-clicks on data rows, not on headers or empty space, and then
                // acts like the Edit button.
                if (lastHitInfo.InRow)
                {
                    ButtonBar_OnButtonPressed(2); //ModifyRule
                }
            }
        }

        private void grvRoles_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {

            if (e.Column == colUsersCount)
            {
                // CellValue is a boxed int, so a role with no users shows "нет" in grey instead of
                // 0.
                if (e.CellValue.Equals(0))
                {
                    e.DisplayText = "нет";
                    e.Appearance.ForeColor = Color.DimGray;
                }
                else
                    e.DisplayText = e.CellValue.ToString();
            } 

        }
	}

}
