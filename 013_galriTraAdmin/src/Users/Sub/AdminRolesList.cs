/*
 * A WinForms user control that shows roles in a grid, skipping basic ones, and offers Add, Edit
 * and Delete buttons with keyboard shortcuts. Add, Edit and a double-click on a row do not change
 * anything themselves. They raise BtnClick with a new or focused CRole2 and leave the editing to
 * the subscriber. Delete asks for confirmation and detaches any descendant roles, copying rights
 * to them from RightsList. It then removes the role from the local list, refreshes the grid and
 * asks ClientStatic.CP to remove it. Callers set RolesList, optionally call SetSelectedRole, then
 * call GridUpdate. The skipchange flag stops the focus handler from overwriting the remembered
 * selection while the data source is swapped.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;

using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using galriTra.Admin.Users.Sub.Roles;
namespace galriTra.Admin.Users.Sub
{
	public class AdminRolesList : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		/// <summary>
		/// Raised by Add with a freshly built role named from the localized default, and by Edit
		/// and double-click with the focused row's role.
		/// </summary>
		public delegate void BtnClickHandler(CRole2 role);
		public event BtnClickHandler BtnClick;

		/// <summary>
		/// Prefix for every localization key this control looks up through Lang.Get.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.users.";

		private lanvariaButtonBar ButtonBar;
		private lanvariaLabel lblList;
		private lanvariaGridUI RolesGridControl;

		/// <summary>
		/// These initial instances are replaced in InitializeGridControl; the replacements are the
		/// ones placed in the grid and captioned by SetLanguage.
		/// </summary>
		private CDataColumn ColName = new CDataColumn("","Name");
		private CDataColumn ColParentRole = new CDataColumn("","ParentRole");
		private CDataColumn ColUserCount = new CDataColumn("","UserCount");
		private CDataColumn ColId = new CDataColumn("","IdRole");
      
		/// <summary>
		/// Id of the role to refocus when GridUpdate runs without a row index; reset to Guid.Empty
		/// when focus lands on no valid row.
		/// </summary>
		private Guid m_SelectedRole = Guid.Empty;



		private System.ComponentModel.Container components = null;

		public AdminRolesList()
		{
			InitializeComponent();
			// InitializeGridControl must follow InitializeComponent, which creates
			// RolesGridControl, and precede SetLanguage, which captions the new column objects.
			InitializeGridControl();
			SetLanguage();
			string Caption = "";
			Caption = Lang.Get("cli.buttons.add", "Добавить");
			// The int tag comes from the BtnClicked enum and is matched by the switch in
			// ButtonBar_OnButtonPressed.
			this.ButtonBar.RightButtons.Add(new ButtonProperty(Caption, "Ctrl+N", System.Windows.Forms.Keys.N|System.Windows.Forms.Keys.Control, (int)BtnClicked.Add));
			Caption = Lang.Get("cli.buttons.edit", "Редактировать");
			this.ButtonBar.RightButtons.Add(new ButtonProperty(Caption, "Enter", System.Windows.Forms.Keys.Return, (int)BtnClicked.Edit));
			Caption = Lang.Get("cli.buttons.delete", "Удалить");
			this.ButtonBar.RightButtons.Add(new ButtonProperty(Caption, "Ctrl+Del", System.Windows.Forms.Keys.Delete|System.Windows.Forms.Keys.Control, (int)BtnClicked.Delete));            
			this.ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			// Overrides the Green color group assigned in InitializeComponent.
			RolesGridControl.ColorGroup = EColorGroup.Orange;
		}

		public void InitializeGridControl()
		{

			ColId = new CDataColumn("","IdRole");
			ColId.Visible = false;
	
			ColName = new CDataColumn("","Name");
			ColName.Width = 200;

			ColParentRole = new CDataColumn("","ParentRole");
			ColParentRole.Width = 200;

			ColUserCount = new CDataColumn("","UserCount");
			ColUserCount.Alignment = StringAlignment.Far;			
			ColUserCount.Width = 120;

            // ColId stays hidden but bound, so GridUpdate can find a row by role Id.
            RolesGridControl.Columns = new CDataColumn[]{ColId,ColName,ColParentRole, ColUserCount};

			RolesGridControl.SortColumn(ColName, true);

			RolesGridControl.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(RolesGridControl_SelectedIndexChanged);
			RolesGridControl.DoubleClick += new EventHandler(RolesGridControl_DoubleClick);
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
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.RolesGridControl = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Orange;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(600, 59);
			this.ButtonBar.TabIndex = 4;
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(87, 13);
			this.lblList.TabIndex = 5;
			this.lblList.Text = "#Список ролей:";
			// 
			// RolesGridControl
			// 
			this.RolesGridControl.AllowColumnResize = true;
			this.RolesGridControl.AllowSort = true;
			this.RolesGridControl.AllowToolTip = false;
			this.RolesGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.RolesGridControl.BackColor = System.Drawing.Color.White;
			this.RolesGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.RolesGridControl.BorderWidth = 1;
			this.RolesGridControl.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.RolesGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.RolesGridControl.DataSource = null;
			this.RolesGridControl.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.RolesGridControl.DisabledForeColor = System.Drawing.Color.Gray;
			this.RolesGridControl.DrawLines = false;
			this.RolesGridControl.FocusedColumn = null;
			this.RolesGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.RolesGridControl.HeaderHeight = 22;
			this.RolesGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.RolesGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.RolesGridControl.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.RolesGridControl.LoadColumnWidthFromRegistry = true;
			this.RolesGridControl.Location = new System.Drawing.Point(16, 32);
			this.RolesGridControl.MultiSelect = false;
			this.RolesGridControl.Name = "RolesGridControl";
			this.RolesGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.RolesGridControl.Size = new System.Drawing.Size(568, 381);
			this.RolesGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.RolesGridControl.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.RolesGridControl.TabIndex = 7;
			this.RolesGridControl.Text = "oGrid1";
			this.RolesGridControl.TopPixel = 0;
			this.RolesGridControl.TopRowIndex = 0;
			// 
			// AdminRolesList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.RolesGridControl);
			this.Controls.Add(this.lblList);
			this.Name = "AdminRolesList";
			this.Size = new System.Drawing.Size(600, 480);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private void SetLanguage()
		{
			this.lblList.Text = lanvaria.Objects.Lang.Get(m_LangPref+"labels.rolelist","Список ролей:");
			
			ColName.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.rolename","Название роли");
			ColParentRole.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.baserole","Базовая роль");
			ColUserCount.Caption = lanvaria.Objects.Lang.Get(m_LangPref+"table.usercount","Количество пользователей");
		}

		private ArrayList m_RolesList;
		/// <summary>
		/// The setter copies only roles whose IsBasic is false into a new list, leaving the
		/// caller's list untouched; null clears it. The grid shows the change only after
		/// GridUpdate.
		/// </summary>
		public ArrayList RolesList
		{
			get{return this.m_RolesList;}
			set
			{
				if(value == null)
				{
					this.m_RolesList = null;
					return;
				}
				this.m_RolesList = new ArrayList();
				foreach(CRole2 role in value)
				{
					if(!role.IsBasic)
						this.m_RolesList.Add(role);
				}
			}
		}

		private bool skipchange;


		public void GridUpdate()
		{
			this.GridUpdate(-1);
		}


		/// <summary>
		/// With -1, focus is restored by m_SelectedRole; otherwise by row position. For example,
		/// deleting the last of five rows passes handle 4, which is now invalid, so focus moves to
		/// handle 3.
		/// </summary>
		private void GridUpdate(int focusedrow)
		{			
			this.skipchange = true;
			try
			{
				this.RolesGridControl.BeginUpdate();
				this.RolesGridControl.DataSource = this.m_RolesList;
			}
			finally
			{
				// EndUpdate and the skipchange reset sit in finally, so the grid leaves update
				// mode even if binding throws.
				this.RolesGridControl.EndUpdate();
				this.skipchange = false;

				if(focusedrow != -1)
				{
					if(!this.RolesGridControl.IsValidRowHandle(focusedrow))
					{
						focusedrow--;
					}
					if(this.RolesGridControl.IsValidRowHandle(focusedrow))
					{
						this.RolesGridControl.FocusedRowHandle = focusedrow;
					}
				}
				else
				{					
					int focused = this.RolesGridControl.LocateByValue(0, this.ColId, this.m_SelectedRole);
					if(this.RolesGridControl.IsValidRowHandle(focused))
					{
						this.RolesGridControl.FocusedRowHandle = focused;
					}
				}
			}
		}


		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// The wait cursor and the disabled button are restored in finally, which also covers
			// the early returns below.
			Guid CurrCursor = ClientStatic.CursorSet(Cursors.WaitCursor);
			try 
			{
				this.ButtonBar.ChangeButtonEnable(Tag, false);
				switch((int)Tag)
				{
					case (int)BtnClicked.Add:
						if(this.BtnClick!=null)
						{
							string name = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"newrole","Новая роль");
							this.BtnClick(new CRole2(name));
						}
						break;
					case (int)BtnClicked.Edit:
						if(this.RolesGridControl.FocusedRowHandle >= 0)
						{
							CRole2 role2edit = (CRole2)this.RolesGridControl.GetRow(this.RolesGridControl.FocusedRowHandle);
							if(this.BtnClick != null)
							{
								this.BtnClick(role2edit);
							}
						}
						break;
					case (int)BtnClicked.Delete:
						// If BlockAdmin_Check fails, the delete is abandoned without a prompt.
						if(!ClientStatic.BlockAdmin_Check())
							return;
						if(this.RolesGridControl.FocusedRowHandle >= 0)
						{
							CRole2 role2remove = (CRole2)this.RolesGridControl.GetRow(this.RolesGridControl.FocusedRowHandle);
							// A role flagged IsAdmin is never deleted; the user gets an info
							// message instead.
							if(role2remove.IsAdmin)
							{
								string msg = "Роль администратора нельзя удалить!";
									msg = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"notify.adminroledenied", msg);
									lanvariaMB.ShowInfo(msg);
								return;
							}
							// With descendants, one question names the single child through
							// Childrens[0], and another gives the count when there are several.
							if(role2remove.Childrens!=null && role2remove.Childrens.Count>0)
							{
								int count = role2remove.Childrens.Count;
								if(count>0)
								{
									string msg1 = "";
									msg1 = "Выбранная роль является базовой для роли «{0}».\nСкопировать в нее все наследуемые права?";
									msg1 = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"notify.roledescendantquery", msg1);
									string _msg1 = string.Format(msg1, role2remove.Childrens[0]);

									msg1 = "У выбранной роли есть наследники ({0}).\nСкопировать для них все наследуемые права?";
									msg1 = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"notify.roledescendantsquery", msg1);
									string _msg2 = string.Format(msg1, count);

									DialogResult result = lanvariaMB.ShowQuestion((count==1?_msg1:_msg2), StyleType.mbsYesNoCancel);
									switch(result)
									{
										// Unlinks the role from its parent. Then, for each
										// descendant, it copies rights via InheritAllRights with
										// RightsList and clears its ParentRole.
										case DialogResult.Yes: //подтвержение да
											if(role2remove.ParentRole!=null)
											{
												role2remove.ParentRole.Childrens.Remove(role2remove);
											}
											for(int i = 0; i < count; i++)
											{
												CRole2 descendant = (CRole2)role2remove.Childrens[i];												
												AdminRolesEdit.InheritAllRights(descendant, this.RightsList);
												descendant.ParentRole = null;
											}											
											break;

										// Performs the same steps, but clears ParentRole before
										// the rights are copied.
										case DialogResult.No: // нет
											if(role2remove.ParentRole!=null)
											{
												role2remove.ParentRole.Childrens.Remove(role2remove);
											}											
											for(int i = 0; i < count; i++)
											{
												CRole2 descendant = (CRole2)role2remove.Childrens[i];
												descendant.ParentRole = null;
												AdminRolesEdit.InheritAllRights(descendant, this.RightsList);
											}
											
											break;

										// Cancel ends the delete with nothing changed.
										case DialogResult.Cancel: // отмена операции
											return;
									}
									
								}
							}
							else
							{
								// Without descendants, the prompt wording depends on whether any
								// users hold the role.
								if(role2remove.UserCount>0)
								{
									string msg = "Данная роль назначена некоторым пользователям, удалить?";
									msg = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"notify.deleteroleusersquery", msg);
									if(lanvariaMB.ShowQuestion(msg, StyleType.mbsYesNo)!=DialogResult.Yes)
									{
										return;
									}
								}
								else
								{
									string msg = "Удалить выбранную роль?";
									msg = lanvaria.Objects.Lang.Get(AdminRolesList.m_LangPref+"notify.deleterolequery", msg);				
									if(lanvariaMB.ShowQuestion(msg, StyleType.mbsYesNo)!=DialogResult.Yes)
									{
										return;
									}
								}
							}

							// The row handle is taken before removal so GridUpdate can focus the
							// neighbouring row. The server removal runs after the local list and
							// grid are updated.
							int focusedrow = this.RolesGridControl.FocusedRowHandle;
							this.m_RolesList.Remove(role2remove);
							this.GridUpdate(focusedrow);
							ClientStatic.CP.AdminRole_RemoveRole(role2remove);
						}
						break;
				}
			}
			finally
			{
				this.ButtonBar.ChangeButtonEnable(Tag, true);
				ClientStatic.CursorClear(CurrCursor);
			}
		}

		/// <summary>
		/// Must be set before deleting a role that has descendants, because it is passed to
		/// InheritAllRights for each of them.
		/// </summary>
		public System.Collections.ArrayList RightsList;

		#region IClient memebers



		/// <summary>
		/// Forwards keys from the main form so the button shortcuts (Ctrl+N, Enter, Ctrl+Del) fire.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			this.ButtonBar.KeyDownFromMainForm(e);
		}

		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}
		#endregion

		/// <summary>
		/// Takes effect on the next GridUpdate call without a row index.
		/// </summary>
		public void SetSelectedRole(Guid id)
		{
			this.m_SelectedRole = id;
		}

		private void RolesGridControl_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// The hit test limits the action to double-clicks on a row; exceptions are logged
				// rather than shown.
				Point pt = this.RolesGridControl.PointToClient(Control.MousePosition);
				GridHitInfo hit = this.RolesGridControl.CalcHitInfo(pt);
				if(hit.InRow)
				{
					int focused = this.RolesGridControl.FocusedRowHandle;					
					if(focused >= 0)
					{
						CRole2 role = this.RolesGridControl.GetRow(focused) as CRole2;
						if(this.BtnClick != null)
						{
							this.BtnClick(role);
						}
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}			
		}

		private void RolesGridControl_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
		{
			// Ignored while GridUpdate swaps the data source, so the remembered role Id survives
			// the rebuild.
			if(this.skipchange)
			{
				return;
			}
			
			int focused = this.RolesGridControl.FocusedRowHandle;
			if(this.RolesGridControl.IsValidRowHandle(focused))
			{				
				CRole2 role = this.RolesGridControl.GetRow(focused) as CRole2;
				this.m_SelectedRole = role.Id;
				return;
			}
			this.m_SelectedRole = Guid.Empty;
		}

	}
}
