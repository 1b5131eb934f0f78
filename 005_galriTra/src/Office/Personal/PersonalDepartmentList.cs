/*
 * A WinForms user control that shows a department tree on the left and, on the right, the staff of
 * the selected department in a list view or a table view. Assigning Objects rebuilds the tree from
 * the server's group list, restores the previously selected node where its Guid still exists, and
 * calls UpdateListView. UpdateListView filters staff by the selected department and passes that
 * subset and its settings to the active view. The View setter creates the chosen child control on
 * first use and swaps it in, and most other members forward to whichever child m_View names.
 * Selecting a tree node runs the same filtering again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Classes;

namespace galriTra.Office.Personal
{
	// Менеджер списка сотрудников
	public class PersonalDepartmentList : System.Windows.Forms.UserControl, IPersonalViewControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Created by the View setter the first time List is chosen and kept afterwards; null until
		/// then. The members that forward to it only do so when m_View is List.
		/// </summary>
		private PersonalList m_PersonalList = null;
		/// <summary>
		/// Created by the View setter the first time Table is chosen and kept afterwards; null
		/// until then. The members that forward to it only do so when m_View is Table.
		/// </summary>
		private PersonalTable m_PersonalTable = null;

		private System.Windows.Forms.Panel ListPanel;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel ViewPanel;
		private System.Windows.Forms.Panel IconViewPanel;
		private galriTra.Controls.lanvariaTreeSimple treeDepartment;

		public PersonalDepartmentList()
		{
			InitializeComponent();

			// Overrides the designer's ColorGroup with m_ColorGroup. No code in this class assigns
			// m_ColorGroup, so it holds the enum's default value.
			treeDepartment.ColorGroup = m_ColorGroup;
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
			galriTra.Controls.TreeSimpleItemInfo treeSimpleItemInfo5 = new galriTra.Controls.TreeSimpleItemInfo();
			this.ListPanel = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ViewPanel = new System.Windows.Forms.Panel();
			this.IconViewPanel = new System.Windows.Forms.Panel();
			this.treeDepartment = new galriTra.Controls.lanvariaTreeSimple();
			this.ListPanel.SuspendLayout();
			this.ViewPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ListPanel
			// 
			this.ListPanel.Controls.Add(this.treeDepartment);
			this.ListPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.ListPanel.Location = new System.Drawing.Point(0, 0);
			this.ListPanel.Name = "ListPanel";
			this.ListPanel.Size = new System.Drawing.Size(200, 488);
			this.ListPanel.TabIndex = 0;
			this.ListPanel.SizeChanged += new System.EventHandler(this.ListPanel_SizeChanged);
			this.ListPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewPanel_Paint);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(200, 0);
			this.splitter1.MinExtra = 100;
			this.splitter1.MinSize = 200;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(8, 488);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// ViewPanel
			// 
			this.ViewPanel.Controls.Add(this.IconViewPanel);
			this.ViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ViewPanel.Location = new System.Drawing.Point(208, 0);
			this.ViewPanel.Name = "ViewPanel";
			this.ViewPanel.Size = new System.Drawing.Size(504, 488);
			this.ViewPanel.TabIndex = 2;
			this.ViewPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewPanel_Paint);
			// 
			// IconViewPanel
			// 
			this.IconViewPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.IconViewPanel.Location = new System.Drawing.Point(1, 1);
			this.IconViewPanel.Name = "IconViewPanel";
			this.IconViewPanel.Size = new System.Drawing.Size(502, 486);
			this.IconViewPanel.TabIndex = 0;
			// 
			// treeDepartment
			// 
			this.treeDepartment.AllowRangeSelection = true;
			this.treeDepartment.AutoCheckParent = false;
			this.treeDepartment.AutoCheckSelection = true;
			this.treeDepartment.BackColor = System.Drawing.Color.White;
			this.treeDepartment.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treeDepartment.ColorGroup = galriTra.Controls.EColorGroup.Main;
			this.treeDepartment.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeDepartment.DrawCheckBoxes = false;
			this.treeDepartment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.treeDepartment.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(230)), ((System.Byte)(220)));
			this.treeDepartment.ItemHeight = 20;
			this.treeDepartment.Location = new System.Drawing.Point(0, 0);
			this.treeDepartment.MainColor = System.Drawing.Color.Empty;
			this.treeDepartment.MultiSelect = false;
			this.treeDepartment.Name = "treeDepartment";
			this.treeDepartment.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.treeDepartment.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.treeDepartment.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
			treeSimpleItemInfo5.Gray = false;
			this.treeDepartment.SelectedItem = treeSimpleItemInfo5;
			this.treeDepartment.Size = new System.Drawing.Size(200, 488);
			this.treeDepartment.TabIndex = 1;
			this.treeDepartment.UniqueStepSize = 16;
			this.treeDepartment.UseUniqueStepSize = true;
			this.treeDepartment.NodeSelected += new galriTra.Controls.DoOnNodeSelectedTreeSimple(this.treeDepartment_NodeSelected);
			// 
			// PersonalDepartmentList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ViewPanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.ListPanel);
			this.Name = "PersonalDepartmentList";
			this.Size = new System.Drawing.Size(712, 488);
			this.SizeChanged += new System.EventHandler(this.PersonalDepartmentList_SizeChanged);
			this.ListPanel.ResumeLayout(false);
			this.ViewPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		// Свойства 
		#region Данные

		// выделенные элементы текущего представления
		public System.Collections.ArrayList Selected
		{
			get
			{
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        // When no view is active yet (m_View is None), neither case matches and
                        // the property returns null.
                        return m_PersonalList.Selected;
                    case EPersonalViewMode.Table:
                        return m_PersonalTable.Selected;
                }
				return null;
			}
		}

		// Объекты
		private ObjectPersonalItemCollection m_Objects = null;
		public ObjectPersonalItemCollection Objects
		{
			get
			{
				return m_Objects;
			}
			set
			{
				m_Objects = value;
                                
				// рассчитываем отделы
				System.Guid CurrentId = m_CurrentDepartmentId;
                                // CurrentId is read before the tree is rebuilt so the selection
                                // can be restored afterwards. A node whose Tag equals this id
                                // becomes FindItemToSelect, and the last match found wins.
                                TreeSimpleItemInfo FindItemToSelect = null;
				// получаем список всех отделов
				GuidStringItemCollection liDeps = ClientStatic.CP.Info_GetAllGroupsGS();
				// удаляем узлы без отдела
				liDeps.RemoveById(System.Guid.Empty);
                                // чистим данные
                                treeDepartment.Items.Clear();


                    treeDepartment.ItemHeight = StaticPView.m_ListCellY; // обнуление стиля
                        

                        treeDepartment.Items.Clear();
 				// The root "Departments" node gets a fresh Guid on every rebuild. A CurrentId left
 				// over from a previous root therefore never matches it, and the fallback below
 				// selects the root anyway.
 				string sText = "";
				// строим дерево - добавляем корневой узел отделов
				m_ParentId = System.Guid.NewGuid();
				sText = lanvaria.Objects.Lang.Get("cli.modules.office.personal.departments", "Отделы");
				TreeSimpleItemInfo iiSrv = new TreeSimpleItemInfo();
				iiSrv.Text = sText;
				iiSrv.Tag = m_ParentId;
				iiSrv.Visible = true;
				iiSrv.Opened = true;
				// The node colour is picked from a per-colour-group table, indexed by the numeric
				// value of m_ColorGroup.
				iiSrv.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				iiSrv.Selected = false;
				iiSrv.ForeColor = System.Drawing.Color.Black;
				iiSrv.Parent = null;
				iiSrv.ParentTree = treeDepartment;
				treeDepartment.Items.Add(iiSrv);
                                // This check can only succeed if CurrentId equals the Guid
                                // generated just above, so in practice the root is selected
                                // through the fallback.
                                if (CurrentId == m_ParentId) FindItemToSelect = iiSrv;
				// строим дерево - добавляем узел 
				if (m_OtherId == System.Guid.Empty) m_OtherId = System.Guid.NewGuid();
				// m_OtherId is created once and then reused. Because it is stable, a selected
				// "Others" node is found and selected again after each rebuild. This node is added
				// at the top level, as a sibling of the root rather than its child.
				sText = lanvaria.Objects.Lang.Get("cli.modules.office.personal.others", "Прочие");
				TreeSimpleItemInfo iiLogin = new TreeSimpleItemInfo();
				iiLogin.Text = sText;
				iiLogin.Tag = m_OtherId;
				iiLogin.Visible = true;
				iiLogin.Opened = true;
				iiLogin.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				iiLogin.Selected = false;
				iiLogin.ForeColor = System.Drawing.Color.Black;
                                iiLogin.Parent = null;
				iiLogin.ParentTree = treeDepartment;
                                treeDepartment.Items.Add(iiLogin);
                                if (CurrentId == m_OtherId) FindItemToSelect = iiLogin;
                                // строим дерево - добавляем отделы 


                                // варианты представления
                                if (lanvaria.Classes.AppConfiguration.AppSettings["SplitDepartmentsTreeByDot"] == "1")
                                {
                                    // In this mode each name is split on '.' into path segments,
                                    // and every prefix path is kept in hPathNode so that shared
                                    // prefixes map to one node. For "Sales.North" and
                                    // "Sales.South", the first name creates an intermediate node
                                    // "Sales" under the root plus a leaf "North". The second name
                                    // finds "Sales" in the table and adds only the leaf "South".
                                    liDeps.Sort();
                                    // этот вариант создает древовидное представление отделов, по точкам	
                                    Hashtable hPathNode = new Hashtable();

                                    TreeSimpleItemInfo item = null;
                                    for (int i = 0; i < liDeps.Count; i++)
                                    {
                                        // Every department's path starts again from the root node.
                                        item = iiSrv;
                                        lanvaria.Objects.CGuidString gs = liDeps[i];
                                        string[] s = gs.Name.Split('.');
                                        System.Text.StringBuilder ss = new System.Text.StringBuilder();
                                        for (int j = 0; j < s.Length; j++)
                                        {
                                            string name = s[j];
                                            if (j > 0) ss.Append(".");
                                            ss.Append(name);
                                            string sss = ss.ToString();
                                            // обработка
                                            if (j < s.Length - 1)
                                            {
                                                // создаем узел
                                                if (hPathNode.Contains(sss))
                                                {
                                                    // An existing node for this prefix becomes the
                                                    // parent of the next segment. Leaves are stored in
                                                    // the table too, so a department named "Sales" can
                                                    // act as the parent of later "Sales.X" entries.
                                                    item = (TreeSimpleItemInfo)hPathNode[sss];
                                                }
                                                else
                                                {
                                                    // Intermediate path nodes get a new random Guid on
                                                    // each rebuild. A previously selected path node
                                                    // therefore does not match CurrentId, and selection
                                                    // falls back to the root. Selecting such a node
                                                    // lists nobody, because no staff member's department
                                                    // id equals it.
                                                    System.Guid idq = System.Guid.NewGuid();
                                                    TreeSimpleItemInfo iq = new TreeSimpleItemInfo();
                                                    iq.Text = name;
                                                    iq.Tag = idq;
                                                    iq.Visible = true;
                                                    iq.Opened = true;
                                                    iq.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                                                    iq.Selected = false;
                                                    iq.ForeColor = System.Drawing.Color.Black;
                                                    iq.Parent = item;
                                                    iq.ParentTree = treeDepartment;
                                                    item.Children.Add(iq);
                                                    if (CurrentId == idq) FindItemToSelect = iq;
                                                    // добавляем узел
                                                    hPathNode[sss] = iq;
                                                    item = iq;

                                                }
                                            }
                                            else
                                            {
                                                // конечный узел - сам отдел
                                                System.Guid idq = gs.Id;
                                                // The leaf carries the real department Id, which is
                                                // what UpdateListView compares staff departments
                                                // against.
                                                TreeSimpleItemInfo iq = new TreeSimpleItemInfo();
                                                iq.Text = name;
                                                iq.Tag = idq;
                                                iq.Visible = true;
                                                iq.Opened = true;
                                                iq.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                                                iq.Selected = false;
                                                iq.ForeColor = System.Drawing.Color.Black;
                                                iq.Parent = item;
                                                iq.ParentTree = treeDepartment;
                                                item.Children.Add(iq);
                                                if (CurrentId == idq) FindItemToSelect = iq;
                                                // добавляем узел
                                                hPathNode[sss] = iq;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                // плоский список отделов	
                                    for (int i = 0; i < liDeps.Count; i++)
                                    {
                                        // In flat mode every department becomes a collapsed direct
                                        // child of the root, labelled with its full name.
                                        TreeSimpleItemInfo depItem = new TreeSimpleItemInfo();
                                        depItem.Text = liDeps[i].Name;
                                        depItem.Tag = liDeps[i].Id;
                                        depItem.Visible = true;
                                        depItem.Opened = false;
                                        depItem.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                                        depItem.Selected = false;
                                        depItem.ForeColor = System.Drawing.Color.Black;
                                        depItem.Parent = iiSrv;
                                        depItem.ParentTree = treeDepartment;
                       
                                        iiSrv.Children.Add(depItem);
                                        if (liDeps[i].Id == CurrentId) FindItemToSelect = depItem;

                                    }
                                }
                // перестраиваем
 				treeDepartment.Redraw(true, iiSrv);
				// выбираем выделенный элемент, если есть
                                if (FindItemToSelect != null)
                                {
                                    treeDepartment.SelectedItem = FindItemToSelect;
                                    // The selected node's Tag becomes the current department.
                                    // Every node built here has a Guid Tag, so the cast holds.
                                    m_CurrentDepartmentId = (System.Guid)FindItemToSelect.Tag;
                                }
                                else
                                {
                                    treeDepartment.SelectedItem = iiSrv;
                                    m_CurrentDepartmentId = (System.Guid)iiSrv.Tag;
                                }
                                // This runs even before any view is chosen. In that case the staff
                                // subset is still computed, but no child control receives it.
                                UpdateListView();
			}

		}
		public event lanvaria.Objects.CommonHandler OnRefreshListNeed;

		private galriTra.Controls.EColorGroup m_ColorGroup;
		private System.Guid m_ParentId = System.Guid.Empty;
		private System.Guid m_OtherId = System.Guid.Empty;


		// объекты сотрудников выбранного отдела	
		private ObjectPersonalItemCollection m_ObjectsToView = new ObjectPersonalItemCollection();
		// настройки объектов сотрудников
		private Hashtable m_ObjectSettingsHash = null;
		/// <summary>
		/// The settings for the filtered staff, keyed by NumberId. It is cleared and refilled
		/// together with m_ObjectsToView on each UpdateListView call.
		/// </summary>
		private Hashtable m_SettingsToView = new Hashtable();
		/// <summary>
		/// UpdateListView indexes this table for every staff member that passes the filter. It
		/// therefore has to be assigned before Objects whenever any staff will match, otherwise the
		/// lookup fails on null.
		/// </summary>
		public System.Collections.Hashtable ObjectSettingsHash
		{
			get
			{
				return m_ObjectSettingsHash;
			}
			set
			{
				m_ObjectSettingsHash = value;
			}
		}
		// Изменен список или нет
		public bool IsModified
		{
			get
			{
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        return m_PersonalList.IsModified;
                    case EPersonalViewMode.Table:
                        return m_PersonalTable.IsModified;
                }
				// Returns false when no view is active.
				return false;
			}
		}
		// обновить данные в представлении
		public void UpdateState(System.Guid numid, lanvaria.Objects.EUserState nstate)
		{
                // The state change goes only to the active child. A child that is not active
                // receives nothing.
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        m_PersonalList.UpdateState(numid, nstate);
                        break;
                    case EPersonalViewMode.Table:
                        m_PersonalTable.UpdateState(numid, nstate);
                        break;
                }
 		}

		// активная вкладка текущего представления
		private EPersonalTab m_Tab = EPersonalTab.None;
		public EPersonalTab Tab
		{
			get
			{
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        return m_PersonalList.Tab;
                    case EPersonalViewMode.Table:
                        return m_PersonalTable.Tab;
                }
				return EPersonalTab.None;
			}
			set
			{
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        m_PersonalList.Tab = value;
                        break;
                    case EPersonalViewMode.Table:
                        m_PersonalTable.Tab = value;
                        break;
                }
				// m_Tab records the value even when no view is active, but the getter reads the
				// child's Tab and never reads m_Tab.
				m_Tab = value;
			}
		}
		// тип представления
		private EPersonalViewMode m_View = EPersonalViewMode.None;
		public EPersonalViewMode View
		{
			get
			{
                switch (m_View)
                {
                    case EPersonalViewMode.List:
                        return m_PersonalList.View;
                    case EPersonalViewMode.Table:
                        return m_PersonalTable.View;
                }
				// Once a child is active, the child's own View is returned rather than m_View.
				return m_View;
			}
			set
			{
				if (m_View == value)
				{
					// Setting the current mode again does nothing, so the child is not refreshed
					// twice.
					return;
				}
				m_View = value;
				// The previously shown control is remembered so it can be hidden only after the
				// new one has been shown.
				System.Windows.Forms.Control c = m_CurrentControl;
				bool bIconPanelVisible = false;

                switch (m_View)
				{
                    case EPersonalViewMode.List:
                        //listview
						if (m_PersonalList == null)
						{
							m_PersonalList = new PersonalList();
							m_PersonalList.OnPopup += m_View_OnPopup;
							m_PersonalList.Dock = System.Windows.Forms.DockStyle.Fill;
							// The list is hosted inside IconViewPanel, which is therefore made
							// visible for this mode.
							m_PersonalList.Parent = IconViewPanel;
						}
						bIconPanelVisible = true;
						m_PersonalList.View = value;
						m_PersonalList.RefreshView();
						m_CurrentControl = m_PersonalList;
                        break;
                    case EPersonalViewMode.Table:
                        //table
						if (m_PersonalTable == null)
						{
							m_PersonalTable = new PersonalTable();
							m_PersonalTable.OnPopup += m_View_OnPopup;
							m_PersonalTable.Dock = System.Windows.Forms.DockStyle.Fill;
							// The table is docked directly in ViewPanel. For this mode
							// IconViewPanel is hidden so that the list no longer covers it.
							m_PersonalTable.Parent = ViewPanel;
						}
						bIconPanelVisible = false;
						m_PersonalTable.View = value;
						m_PersonalTable.RefreshView();
						m_CurrentControl = m_PersonalTable;
                        break;
                }

				// The current department's staff subset is pushed into the newly chosen child
				// before that child is shown.
				UpdateListView();
				m_CurrentControl.Show();
				IconViewPanel.Visible = bIconPanelVisible;
				if (c != null)
				{
					if (c != m_CurrentControl)
					{
						// The old control is only hidden, not disposed, so switching back later
						// reuses it with its state intact.
						c.Hide();
					}
				}
			}
		}
		// обновить список сотрудников
		public void RefreshView()
		{
            switch (m_View)
            {
                case EPersonalViewMode.List:
                    m_PersonalList.RefreshView();
                    break;
                case EPersonalViewMode.Table:
                    m_PersonalTable.RefreshView();
                    break;
            }
		}
		// событие - клик по иконке
		public event PopupClickedBtn OnPopup;
		// Текущий контрол
		private System.Windows.Forms.Control m_CurrentControl = null;

        #endregion
		// Методы
		#region Прочие действия
		// основной метод отображения сотрудников по выбранным отделам
		// предварительно выбрав объекты
		void UpdateListView()
		{
			// The selected department's Guid decides the filter. The root id and m_OtherId are
			// special cases handled below.
			System.Guid id = m_CurrentDepartmentId;

			// The same two collection instances are cleared and refilled on every call, then
			// handed to the active view again.
			m_ObjectsToView.Clear();
			m_SettingsToView.Clear();


			// отбираем объекты
			Hashtable hFilter = null;
			if (m_Objects != null)
			{
				// hFilter stays null when no Objects have been assigned, and that null is what the
				// server filter call then receives.
				hFilter = new Hashtable();
				for (int i = 0; i < m_Objects.Count; i++)
				{
					CObjectPersonal o = m_Objects[i];
					// A staff member is kept in one of three cases: its department id equals the
					// selection; it has no department and "Others" is selected; or it has any
					// department and the root is selected. For example, with the root selected,
					// staff without a department are excluded and everyone else is shown.
					if (o.Department.Id == id ||
						(o.Department.Id == System.Guid.Empty && id == m_OtherId) ||
						(o.Department.Id != System.Guid.Empty && id == m_ParentId)
						)
					{
						m_ObjectsToView.Add(o);
						// Hashtable.Add throws on a duplicate key, so two matching staff members
						// with the same NumberId would abort the update.
						m_SettingsToView.Add(o.NumberId, m_ObjectSettingsHash[o.NumberId]);
						hFilter[o.NumberId] = true;
					}
				}
			}

			// устанавливаем фильтр
			if (lanvaria.Classes.AppConfiguration.AppSettings["PersonalHandleDepartments"] == "1")
			if (ClientStatic.CP.OfficePersonal_SetFilter(hFilter))
			{
				// This point is reached only when the PersonalHandleDepartments setting is "1" and
				// the server filter call returns true. Listeners then receive the filter table
				// wrapped as the single element of an object array.
				if (OnRefreshListNeed != null)
				{
					OnRefreshListNeed(new object[] { hFilter });
				}
			}
			// обновляем грид
            switch (m_View)
            {
                case EPersonalViewMode.List:
                    // The settings are assigned before Objects, matching the order in which this
                    // control itself expects the two properties.
                    m_PersonalList.ObjectSettingsHash = m_SettingsToView;
                    m_PersonalList.Objects = m_ObjectsToView;
                    break;
                case EPersonalViewMode.Table:
                    m_PersonalTable.ObjectSettingsHash = m_SettingsToView;
                    m_PersonalTable.Objects = m_ObjectsToView;
                    break;
            }

		}

		private System.Guid m_CurrentDepartmentId = System.Guid.Empty;

        #endregion
		// События

		// Управление
		#region Управление

		// клиент отображен
		public void ClientShow()
		{
			//• После переключения вида контент-панели показываем его.
			ViewPanel.Visible = false;
			// ViewPanel is hidden while it is re-parented to this control. Its Dock is then
			// switched to None and back to Fill, because assigning Fill again while it is already
			// Fill would not change the property, so the detour forces the docking layout to be
			// applied anew.
			ViewPanel.Parent = this;
                        ViewPanel.Dock = System.Windows.Forms.DockStyle.None;
			ViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			ViewPanel.Visible = true;
		}
		// клиент скрыт
		public void ClientHide()
		{
		}
		public event System.Windows.Forms.MethodInvoker OnSearchFree;
		public void Search(string s)
		{
            switch (m_View)
            {
                case EPersonalViewMode.List:
                    m_PersonalList.Search(s);
                    break;
                case EPersonalViewMode.Table:
                    m_PersonalTable.Search(s);
                    break;
            }
		}
		#endregion
		// Виджеты
		#region Панорама отделов
		private void treeDepartment_NodeSelected(galriTra.Controls.TreeSimpleItemInfo item)
		{
			// событие выбора отдела	
			if (item == null) return;
			// Every node in this tree gets a Guid Tag, so the cast holds. The root and "Others"
			// nodes select the special filter cases in UpdateListView.
			m_CurrentDepartmentId = (System.Guid)item.Tag;
			UpdateListView();
		}
		#endregion

		private void ViewPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// внешняя рамка панели
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd((sender as System.Windows.Forms.Panel).Handle);
			System.Drawing.Pen p = new System.Drawing.Pen(ClientColors.c_ButtonBorderColor[0], 1);
			System.Drawing.Rectangle rect = (sender as System.Windows.Forms.Panel).ClientRectangle;
			// DrawRectangle with a one-pixel pen draws its right and bottom edges at x plus width
			// and y plus height. Shrinking by one keeps the border inside the client area. For a
			// 200 by 488 panel, the edges land at x 0 and 199 and at y 0 and 487.
			rect.Width = rect.Width - 1;
			rect.Height = rect.Height - 1;
			g.DrawRectangle(p, rect);
			p.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Popup clicks from the list and the table are both subscribed here and re-raised
		/// unchanged through this control's OnPopup. Nothing is raised when no one is subscribed.
		/// </summary>
		private void m_View_OnPopup(object Tag)
		{
			// прокачка события
			if (OnPopup != null)
			{
				OnPopup(Tag);
			}
		}

		private void ListPanel_SizeChanged(object sender, System.EventArgs e)
		{
		}

		private void PersonalDepartmentList_SizeChanged(object sender, System.EventArgs e)
		{
		}
	}
}
