/*
 * A user control with two checkbox trees of groups and users: the left tree grants the right to
 * edit a client form's data, and the right tree grants the right to edit the form itself.
 * RefreshData gets every user and group through ClientStatic.CP and rebuilds both trees with
 * RefreshTree. Each build fills a hashtable that maps subject IDs to tree items, and for an
 * existing ClientForm those tables are used to tick the subjects named in its right lists. Ticking
 * a node cascades down to its children and their children, and unticking a leaf unticks its parent
 * and grandparent. The reload runs on Load or on becoming visible, but only once until Clear
 * resets m_bNeedRefresh.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Admin.ClientForms
{
	public class ClientFormEditorRights : UserControl, IClientKeyDown, IClientFormEditor
	{
		private galriTra.Controls.lanvariaLabel lanvariaLabel3;
		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private galriTra.Controls.lanvariaLabel lanvariaLabel2;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTreeSimple treeEditFormDataRigths;
		private galriTra.Controls.lanvariaTreeSimple treeEditFormRigths;
		private galriTra.Controls.EColorGroup	  m_eColorGroup;

		private lanvaria.Objects.CClientForm m_ClientForm;
		private bool				m_bIsNew;
		/// <summary>
		/// Maps a group ID, user ID or Guid.Empty (the "Прочие" node) to its item in the
		/// form-editing tree; RefreshTree fills it and RefreshData looks rights up in it.
		/// </summary>
		private Hashtable			m_htSubjectsEditForm;
		/// <summary>
		/// Same mapping as m_htSubjectsEditForm, but for the data-editing tree.
		/// </summary>
		private Hashtable			m_htSubjectsEditFormData;

		// Это свойство предоставлено для того, чтобы в других формах мы могли менять в этой
		public  galriTra.Controls.TreeSimpleItemCollection TreeEditFormRigths
		{
			get { return treeEditFormRigths.Items; }
		}
		// Это свойство предоставлено для того, чтобы в других формах мы могли менять в этой
		public  galriTra.Controls.TreeSimpleItemCollection TreeEditDataRigths
		{
			get { return treeEditFormDataRigths.Items; }
		}

		/// <summary>
		/// The event accessors and the IClientFormEditor properties share the same delegate fields,
		/// so assigning through the interface replaces any handlers added here with +=.
		/// </summary>
		public event EventHandler CancelClick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_CancelClick += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_CancelClick -= value; }
		}

		public event EventHandler NextClick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_NextClick += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_NextClick -= value; }
		}

		public ClientFormEditorRights() : this(galriTra.Controls.EColorGroup.ST1_BUTTONS2)
		{
		}

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Stays true until a RefreshData pass completes without an exception, so a failed load is
		/// retried on the next Load or show.
		/// </summary>
		private bool m_bNeedRefresh = true;

		// Вставляем методы в делегат
		private EventHandler m_CancelClick=null;
		private EventHandler m_NextClick=null;

		/// <summary>
		/// InitializeComponent must run first because it creates the trees and the button bar; the
		/// colours set after it then override the designer's fixed green colours with the entries
		/// for eColorGroup.
		/// </summary>
		public ClientFormEditorRights(galriTra.Controls.EColorGroup	eColorGroup)
		{
			m_eColorGroup = eColorGroup;

			m_htSubjectsEditForm		= new Hashtable();
			m_htSubjectsEditFormData	= new Hashtable();

			InitializeComponent();

			treeEditFormDataRigths.BorderColor			= ClientColors.c_MainColor[(int)m_eColorGroup];
			treeEditFormDataRigths.ScrollArrowsColor	= ClientColors.c_MainColor[(int)m_eColorGroup];
			treeEditFormDataRigths.ScrollColor			= ClientColors.c_GridVertLineColor[(int)m_eColorGroup];
			treeEditFormDataRigths.SelColor				= ClientColors.c_GridFocusedRowBackColor[(int)m_eColorGroup];
			treeEditFormDataRigths.ColorGroup		  = this.m_eColorGroup;

			treeEditFormRigths.BorderColor				= ClientColors.c_MainColor[(int)m_eColorGroup];
			treeEditFormRigths.ScrollArrowsColor		= ClientColors.c_MainColor[(int)m_eColorGroup];
			treeEditFormRigths.ScrollColor				= ClientColors.c_GridVertLineColor[(int)m_eColorGroup];
			treeEditFormRigths.SelColor					= ClientColors.c_GridFocusedRowBackColor[(int)m_eColorGroup];
			treeEditFormRigths.ColorGroup			  = this.m_eColorGroup;

			ButtonBar.ColorGroup	= this.m_eColorGroup;

			// Each button's tag is an EMode, which ButtonBar_OnButtonPressed casts back to choose
			// which event to raise.
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Далее","F2", Keys.F2 ,EMode.NEXT));
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty("Отмена","Esc", Keys.Escape ,EMode.CANCEL));
			ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);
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

		private void InitializeComponent()
		{
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.treeEditFormDataRigths = new galriTra.Controls.lanvariaTreeSimple();
            this.treeEditFormRigths = new galriTra.Controls.lanvariaTreeSimple();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.ST1_Blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 12;
            // 
            // lanvariaLabel3
            // 
            this.lanvariaLabel3.AutoSize = true;
            this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel3.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel3.Location = new System.Drawing.Point(16, 36);
            this.lanvariaLabel3.Name = "lanvariaLabel3";
            this.lanvariaLabel3.Size = new System.Drawing.Size(152, 16);
            this.lanvariaLabel3.TabIndex = 14;
            this.lanvariaLabel3.Text = "на редактирование данных:";
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(40, 16);
            this.lanvariaLabel1.TabIndex = 13;
            this.lanvariaLabel1.Text = "Права:";
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel2.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel2.Location = new System.Drawing.Point(328, 36);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(151, 16);
            this.lanvariaLabel2.TabIndex = 14;
            this.lanvariaLabel2.Text = "на редактирование формы:";
            // 
            // treeEditFormDataRigths
            // 
            this.treeEditFormDataRigths.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeEditFormDataRigths.AutoCheckParent = false;
            this.treeEditFormDataRigths.BackColor = System.Drawing.Color.White;
            this.treeEditFormDataRigths.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.treeEditFormDataRigths.ColorGroup = galriTra.Controls.EColorGroup.ST1_Green;
            this.treeEditFormDataRigths.DrawCheckBoxes = true;
            this.treeEditFormDataRigths.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.treeEditFormDataRigths.Location = new System.Drawing.Point(18, 56);
            this.treeEditFormDataRigths.MainColor = System.Drawing.Color.Empty;
            this.treeEditFormDataRigths.MultiSelect = false;
            this.treeEditFormDataRigths.Name = "treeEditFormDataRigths";
            this.treeEditFormDataRigths.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.treeEditFormDataRigths.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
            this.treeEditFormDataRigths.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
            this.treeEditFormDataRigths.Size = new System.Drawing.Size(298, 352);
            this.treeEditFormDataRigths.TabIndex = 16;
            this.treeEditFormDataRigths.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treeEditFormDataRigths_NodeChecked);
            // 
            // treeEditFormRigths
            // 
            this.treeEditFormRigths.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeEditFormRigths.AutoCheckParent = false;
            this.treeEditFormRigths.BackColor = System.Drawing.Color.White;
            this.treeEditFormRigths.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.treeEditFormRigths.ColorGroup = galriTra.Controls.EColorGroup.ST1_Green;
            this.treeEditFormRigths.DrawCheckBoxes = true;
            this.treeEditFormRigths.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.treeEditFormRigths.Location = new System.Drawing.Point(330, 56);
            this.treeEditFormRigths.MainColor = System.Drawing.Color.Empty;
            this.treeEditFormRigths.MultiSelect = false;
            this.treeEditFormRigths.Name = "treeEditFormRigths";
            this.treeEditFormRigths.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.treeEditFormRigths.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
            this.treeEditFormRigths.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
            this.treeEditFormRigths.Size = new System.Drawing.Size(298, 352);
            this.treeEditFormRigths.TabIndex = 17;
            this.treeEditFormRigths.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.treeEditFormRigths_NodeChecked);
            // 
            // ClientFormEditorRights
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.treeEditFormRigths);
            this.Controls.Add(this.treeEditFormDataRigths);
            this.Controls.Add(this.lanvariaLabel3);
            this.Controls.Add(this.lanvariaLabel1);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.lanvariaLabel2);
            this.Name = "ClientFormEditorRights";
            this.Size = new System.Drawing.Size(640, 480);
            this.Load += new System.EventHandler(this.ClientFormEditorRights_Load);
            this.SizeChanged += new System.EventHandler(this.ClientFormEditorRights_SizeChanged);
            this.ResumeLayout(false);

		}
		
		public void RefreshData()
		{
			// Skips the reload when there is no CP connection, when running in the designer, or
			// when the trees are already filled.
			if (ClientStatic.CP == null || DesignMode || !m_bNeedRefresh)
				return;

			try
			{
				// This must be set before RefreshTree, because RefreshTree reads it to pre-tick
				// the current user only when the form is new.
				m_bIsNew = ClientForm == null;
				lanvaria.Objects.CUserCollection		Users	= new lanvaria.Objects.CUserCollection();
				lanvaria.Objects.CGroupCollection		Groups	= new lanvaria.Objects.CGroupCollection();
				ClientStatic.CP.Admin_UserGroup_GetAll(ref Users, ref Groups);

				// Обновим список прав редактирования данных
				RefreshTree(Groups, Users, treeEditFormDataRigths, m_htSubjectsEditFormData);
				RefreshTree(Groups, Users, treeEditFormRigths, m_htSubjectsEditForm);
				if (!m_bIsNew)
				{
					// Counts the group rights of the form-editing list; when the count equals the
					// number of root children, which include the "Прочие" node, the "Все
					// пользователи" root is ticked too.
					int countGroupsEditData = 0;
					foreach (lanvaria.Objects.CClientFormRigth Rigth in ClientForm.RigthEditForm)
					{
						// A right whose SubjectId is not in the table gives a null item, and that
						// right is skipped.
						galriTra.Controls.TreeSimpleItemInfo item = m_htSubjectsEditForm[Rigth.SubjectId] as galriTra.Controls.TreeSimpleItemInfo;
						if (item == null)
							continue;
						item.Checked = true;
						// Running the check handler cascades the tick, so a granted group also
						// ticks all its users.
						treeEditFormRigths_NodeChecked(item,true);
						if(Rigth.IsGroup)
							countGroupsEditData++;
					}
					if(countGroupsEditData == treeEditFormRigths.Items[0].Children.Count)
						treeEditFormRigths.Items[0].Checked = true;
					treeEditFormRigths.Redraw();
					foreach (lanvaria.Objects.CClientFormRigth Rigth in ClientForm.RigthEditFormData)
					{
						galriTra.Controls.TreeSimpleItemInfo item = m_htSubjectsEditFormData[Rigth.SubjectId] as galriTra.Controls.TreeSimpleItemInfo;
						if (item == null)
							continue;
						item.Checked = true;
						treeEditFormDataRigths_NodeChecked(item, true);
					}
					if(countGroupsEditData == treeEditFormDataRigths.Items[0].Children.Count)
						treeEditFormDataRigths.Items[0].Checked = true;
					treeEditFormDataRigths.Redraw();
				}

				m_bNeedRefresh = false;
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, and m_bNeedRefresh stays true.
				ClientStatic.Log(e);
			}
		}

		/// <summary>
		/// Builds a three-level tree: the "Все пользователи" root, then each group with its users,
		/// then a "Прочие" node with the users that have no ParentGroup. The table is cleared first
		/// because Hashtable.Add throws on a duplicate key; a user ID seen twice would also throw,
		/// and RefreshData catches that.
		/// </summary>
		private void RefreshTree(lanvaria.Objects.CGroupCollection Groups, lanvaria.Objects.CUserCollection Users, 
			galriTra.Controls.lanvariaTreeSimple Tree, System.Collections.Hashtable htSubjects)
		{
			htSubjects.Clear();
			Tree.Items.Clear();
			Tree.Redraw();

			Controls.TreeSimpleItemInfo RootItem = new galriTra.Controls.TreeSimpleItemInfo();
			RootItem.Text = "Все пользователи";
			RootItem.Opened = true;
			RootItem.Checked = false;
			RootItem.ParentTree = Tree;
			RootItem.Parent = null;
			Tree.Items.Add(RootItem);

			if (Groups != null)
			{
				foreach (lanvaria.Objects.CGroup Group in Groups)
				{
					galriTra.Controls.TreeSimpleItemInfo GroupItem = new galriTra.Controls.TreeSimpleItemInfo();
					GroupItem.Tag       = Group.ID;
					GroupItem.Text = Group.Name;
					GroupItem.ParentTree = Tree;
					GroupItem.Parent = RootItem;
					GroupItem.Opened = true;
					RootItem.Children.Add(GroupItem);
					htSubjects.Add(Group.ID, GroupItem);

					foreach (lanvaria.Objects.CUser User in Group.Users)
					{
						galriTra.Controls.TreeSimpleItemInfo UserItem = new galriTra.Controls.TreeSimpleItemInfo();
						UserItem.Tag		 = User.ID;
						UserItem.Text = User.Name;
						UserItem.ParentTree = Tree;
						UserItem.Parent = GroupItem;
						UserItem.Opened = false;
						// On a new form, the signed-in user is found by login and ticked, so the
						// creator holds the right by default.
						if (m_bIsNew && User.Login == ClientStatic.User.Login)
						{
							UserItem.Checked = true;
							CheckAndDisableOwner(User.Name,Tree,UserItem);
						}
						GroupItem.Children.Add(UserItem);
						htSubjects.Add(User.ID, UserItem);
					}
				}
			}
			// Все остальные пользователи в группу "Прочие"
			{
				galriTra.Controls.TreeSimpleItemInfo OtherItem = new galriTra.Controls.TreeSimpleItemInfo();
				// Guid.Empty is the key, so a right whose SubjectId is Guid.Empty ticks the
				// "Прочие" node.
				OtherItem.Tag					= Guid.Empty;
				OtherItem.Text				= "Прочие";
				OtherItem.ParentTree = Tree;
				OtherItem.Parent = RootItem;
				OtherItem.Opened			= true;
				RootItem.Children.Add(OtherItem);
				htSubjects.Add(Guid.Empty, OtherItem);
				foreach (lanvaria.Objects.CUser User in Users)
				{
					// Users who belong to a group were already added under that group, so only
					// users without one go under "Прочие".
					if (User.ParentGroup == null)
					{
						galriTra.Controls.TreeSimpleItemInfo parentRoot = new galriTra.Controls.TreeSimpleItemInfo();
						parentRoot.Tag      = User.ID;
						parentRoot.Text = User.Name;
						parentRoot.ParentTree = Tree;
						parentRoot.Parent = OtherItem;
						parentRoot.Opened	 = false;
						if (m_bIsNew && User.Login == ClientStatic.User.Login)
						{
							parentRoot.Checked = true;
							CheckAndDisableOwner(User.Name,Tree,parentRoot);
						}
						OtherItem.Children.Add(parentRoot);
						htSubjects.Add(User.ID, parentRoot);
					}
				}
				Tree.Redraw();
			}
		}

		/// <summary>
		/// Acts only in the form-editing tree and matches by display name against
		/// ClientStatic.User.Name. Because the cascade calls it for every child, an item with that
		/// name is ticked again and stays disabled even when its parent is unticked.
		/// </summary>
		private void CheckAndDisableOwner(string sTextToCheck, Controls.lanvariaTreeSimple Tree, Controls.TreeSimpleItemInfo Item)
		{
			if (sTextToCheck == ClientStatic.User.Name && Tree == treeEditFormRigths)
			{
				Item.Enabled = false;
				Item.Checked = true;
			}
		}

		private void ClientFormEditorRights_Load(object sender, System.EventArgs e)
		{
			RefreshData();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Also reached when the control is hidden, so only a change to visible refreshes.
			base.OnVisibleChanged(e);
			if (Visible)
				RefreshData();
		}

		private void ClientFormEditorRights_SizeChanged(object sender, System.EventArgs e)
		{
			// A zero width, for example while minimised, would give a negative tree width: (0 -
			// 50) / 2 = -25.
			if (Width <= 0)
				return;
			// Работаем с размером панелей редактирования формы
			int iLeftOffset = 16;
			int iRightOffset = 16;
			int iMiddleOffset = 18;
			// For example, Width 640 gives (640 - 16 - 16 - 18) / 2 = 295, so the data tree starts
			// at 16 and the form tree at 16 + 295 + 18 = 329.
			int iTreeWidth = (Width - iLeftOffset - iRightOffset - iMiddleOffset) / 2;

			treeEditFormRigths.Width = treeEditFormDataRigths.Width = iTreeWidth;
			treeEditFormDataRigths.Left = iLeftOffset;
			treeEditFormRigths.Left = iLeftOffset + iTreeWidth + iMiddleOffset;

			lanvariaLabel1.Left = lanvariaLabel3.Left = iLeftOffset;
			lanvariaLabel2.Left = iLeftOffset + iTreeWidth + iMiddleOffset;
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tag is the EMode given to ButtonProperty in the constructor; the handlers receive
			// null for both sender and args.
			switch ((EMode) Tag)
			{
				case EMode.NEXT:
					if (m_NextClick!=null)
						m_NextClick(null,null);
					break;			
				case EMode.CANCEL:
					if (m_CancelClick!=null)
						m_CancelClick(null,null);
					break;
			}
		}

		/// <summary>
		/// The cascade goes at most two levels below the item, which matches the root, group and
		/// user depth that RefreshTree builds. Ticking a leaf never ticks its parents; only
		/// unticking moves upward.
		/// </summary>
		private void treeEditFormDataRigths_NodeChecked(Controls.TreeSimpleItemInfo item, bool Value)
		{
			// Проверим все вниз
			if ( item.Children.Count != 0 )
			{
				foreach (Controls.TreeSimpleItemInfo Item in item.Children)
				{
					Item.Checked = item.Checked;
					CheckAndDisableOwner(Item.Text,item.ParentTree,Item);
					// Если есть дети у детей:
					if( Item.Children.Count != 0 )
					{
						foreach (Controls.TreeSimpleItemInfo ItemChild in Item.Children)
						{
							ItemChild.Checked = item.Checked;
							CheckAndDisableOwner(ItemChild.Text,item.ParentTree,ItemChild);
						}
					}
				}
			}
			else
				if ( !item.Checked )
			{
				// бежим наверх
				item.Parent.Checked = false;
				// A user's grandparent is the root, but a group's parent is the root, whose Parent
				// is null, so the second step needs this guard.
				if (item.Parent.Parent != null)
					item.Parent.Parent.Checked = false;
			}
			item.ParentTree.Redraw();
		}

		/// <summary>
		/// Uses the same logic as the data tree; CheckAndDisableOwner tells the two apart by
		/// comparing the tree against treeEditFormRigths.
		/// </summary>
		private void treeEditFormRigths_NodeChecked(Controls.TreeSimpleItemInfo item, bool Value)
		{
			treeEditFormDataRigths_NodeChecked(item, Value);
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Passes keys from the main form on so that F2 and Esc reach the bar's buttons.
			ButtonBar.KeyDownFromMainForm(e);
		}

		#region IClientFormEditor Members

		/// <summary>
		/// Gets or replaces the whole Next delegate, which ButtonBar_OnButtonPressed invokes.
		/// </summary>
		EventHandler IClientFormEditor.NextClick
		{
			get { return m_NextClick; }
			set { m_NextClick = value; }
		}

		EventHandler IClientFormEditor.CancelClick
		{
			get	{ return m_CancelClick;}
			set	{ m_CancelClick = value; }
		}

		DockStyle IClientFormEditor.Dock
		{
			set { Dock = value; }
		}

		Control IClientFormEditor.Parent
		{
			set { Parent = value; }
		}

		bool IClientFormEditor.Visible
		{
			set { Visible = value; }
		}
		/// <summary>
		/// When this is null, RefreshData treats the form as new; otherwise its RigthEditForm and
		/// RigthEditFormData lists decide which items start ticked.
		/// </summary>
		public lanvaria.Objects.CClientForm ClientForm
		{
			get	{ return m_ClientForm; }
			set { m_ClientForm = value; }
		}

		#endregion


		/// <summary>
		/// Empties both trees and sets the flag, so the next Load or show reloads them, for example
		/// for another ClientForm; the hashtables are cleared later by RefreshTree.
		/// </summary>
		public void Clear()
		{
			treeEditFormDataRigths.Items.Clear();
			treeEditFormRigths.Items.Clear();

			m_bNeedRefresh = true;
		}


	}
}
