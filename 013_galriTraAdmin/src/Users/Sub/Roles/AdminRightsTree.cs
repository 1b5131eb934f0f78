using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Users.Sub.Roles
{
	/// <summary>
	/// Tree of users that hold a role.
	/// </summary>
	public class AdminRightsTree : UserControl, IClientKeyDown, IClientControl
	{
        private static string m_LangPref = "cli.modules.admin.users.";//Файл локализации
        public delegate void BtnClickHandler(CRole2 role);				//Обработчик кнопки
        private BtnClickHandler BtnClick;							//Обработчик кнопки
		public event BtnClickHandler SaveClick
		{
			add    { BtnClick += value; }
			remove { BtnClick -= value; }
		}

        public delegate void CancelClickHandler();                      //Обработчик кнопки
        private CancelClickHandler CancelBtnClick;						//Обработчик кнопки
        public event CancelClickHandler CancelClick
        {
            add { CancelBtnClick += value; }
            remove { CancelBtnClick -= value; }
        }
        

        private Container components;                                   //Компоненты
		private lanvariaTreeSimple UsersTree;								//Дерево пользователей
		private lanvariaButtonBar ButtonBar;								//Кнопки на правой панели
		private lanvariaLabel lblList;									//Метка списка пользователей
		private CRole2 m_CurrentRole;									//Текущая роль
        public CRole2 CurrentRole { get { return m_CurrentRole; } set { m_CurrentRole = value; } }

        /// <summary>
        /// Holds each user's state as loaded by RefreshUsers. It is compared against RoleIsSet to
        /// find changes.
        /// </summary>
        private Hashtable m_RoleIsSet = new Hashtable();				        //Матрица доступности юзеров для предыдущей роли
		public Hashtable RoleIsSet = new Hashtable();					        //Матрица доступности юзеров для текущей роли
        public bool Edit = false;                                               //Идет редактирование

		public class COtdel : IComparable
		{
			public Guid						Id = Guid.Empty;				//ID отдела
			public string					Name = "";						//Имя отдела
			public CUserCollection			Users = new CUserCollection();	//Коллекция пользователей отдела
			
			public COtdel(Guid id, string name)
			{
				Id			= id;
				Name		= name;
			}

			public int CompareTo(Object obj)
			{
				// Departments sort by name. Anything that is not a COtdel compares as equal.
				if (obj is COtdel)
					return(Name.CompareTo((obj as COtdel).Name));
				return(0);
			}
		}
			
		private CUserCollection m_UserList = new CUserCollection();			//Список всех пользователей 
		ArrayList m_ModifedUsers = new ArrayList();							//Измененные пользователи

		/// <summary>
		/// Constructor
		/// </summary>
		public AdminRightsTree()
		{
			InitializeComponent();
			SetLanguage();
			
			 //Заполним кнопки справа
			String title = "";
			title = Lang.Get("cli.buttons.save", "Сохранить");
			ButtonBar.RightButtons.Add(new ButtonProperty(title, "Ctrl+S", Keys.S, 1));
			title = Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new ButtonProperty(title, "Esc", Keys.Escape, 2));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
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
			galriTra.Controls.TreeSimpleItemInfo selectedItem = new galriTra.Controls.TreeSimpleItemInfo();
			UsersTree = new galriTra.Controls.lanvariaTreeSimple();
			ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			lblList = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// UsersTree
			// 
			this.UsersTree.AllowRangeSelection = true;
			this.UsersTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.UsersTree.AutoCheckParent = false;
			this.UsersTree.AutoCheckSelection = true;
			this.UsersTree.BackColor = System.Drawing.Color.White;
			this.UsersTree.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.UsersTree.ColorGroup = galriTra.Controls.EColorGroup.Grape;
			this.UsersTree.DrawCheckBoxes = true;
			this.UsersTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.UsersTree.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(220)), ((System.Byte)(220)));
			this.UsersTree.ItemHeight = 20;
			this.UsersTree.Location = new System.Drawing.Point(16, 32);
			this.UsersTree.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.UsersTree.MultiSelect = false;
			this.UsersTree.Name = "UsersTree";
			this.UsersTree.ScrollArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.UsersTree.ScrollColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(237)), ((System.Byte)(217)));
			this.UsersTree.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			selectedItem.Gray = false;
			this.UsersTree.SelectedItem = selectedItem;
			this.UsersTree.Size = new System.Drawing.Size(568, 381);
			this.UsersTree.TabIndex = 14;
			this.UsersTree.UniqueStepSize = 24;
			this.UsersTree.UseUniqueStepSize = false;
			this.UsersTree.NodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.UsersTree_NodeChecked);
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Grape;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(600, 59);
			this.ButtonBar.TabIndex = 4;
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(231, 13);
			this.lblList.TabIndex = 5;
			this.lblList.Text = "#Список пользователей имеющих эту роль:";
			// 
			// AdminRightsTree
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.UsersTree);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.lblList);
			this.Name = "AdminRightsTree";
			this.Size = new System.Drawing.Size(600, 480);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Переводим интерфейс на текущий язык
		/// </summary>
		private void SetLanguage()
		{
			lblList.Text = Lang.Get(m_LangPref+"labels.usersbyrole", "Список пользователей имеющих эту роль:");
		}

		/// <summary>
		/// Возвращает список пользователей, у которых изменился доступ к роли (нажали/отжали галочку, не сохраняя)
		/// </summary>
		public ArrayList ModifedUsers()
		{
			// The list is built anew on every call from the two tables. It does not use
			// m_ModifedUsers.
			ArrayList modusers = new ArrayList();
			for (int i = 0; i < m_UserList.Count; i++)
			{
				CUser cu = m_UserList[i];
				// The values are unboxed as bool, so every user in m_UserList needs an entry in
				// both tables. RefreshUsers adds one for each user it loads.
				if ((bool)RoleIsSet[cu] != (bool)m_RoleIsSet[cu])
					modusers.Add(cu);
			}

			return (modusers);
		}

		/// <summary>
		/// Обновляет список пользователей
		/// </summary>
		public void RefreshUsers()
		{
			// Edit stays true until Save or Cancel is called.
			Edit = true;
		    
			//Очищаем и обновляем таблицы и список пользователей
			m_UserList.Clear();
			m_RoleIsSet.Clear();
			RoleIsSet.Clear();
			m_ModifedUsers.Clear();

		    this.UsersTree.Items.Clear();

            //Запрос к базе
			CUserDBSearchParam param = new CUserDBSearchParam();
			param.bLoadDeleted			= true;
			param.bLoadGroups			= true;
			param.bLoadRoles			= true;
			param.bLoadControlledUsers	= false;
			param.bLoadControlledLines	= false;
			// RefreshUsers dereferences m_CurrentRole, so CurrentRole must be set before it is
			// called.
			param.onlyForRole			= m_CurrentRole.Id;
			ClientStatic.CP.Admin_UserGroup_GetAllFromDB(ref param);
			// The user list is replaced by the list the query filled in, not refilled in place.
			m_UserList = param.Users;

			//Получим список отделов
			Hashtable	hOtdels = new Hashtable();		//Список отделов
			ArrayList	aOtdels = new ArrayList();		//Список отделов

			string otherdep   = Lang.Get(m_LangPref+"otherdepartment", "Прочие отделы");
			string alldep	  = Lang.Get(m_LangPref+"alldepartments", "Все отделы");
			
			//Цикл по пользователям
			for (int i = 0; i < m_UserList.Count; i++)
			{
				//Текущий пользователь
				CUser cu = m_UserList[i];

				//Отдел пользователя
				string  OtdelName = otherdep;
				Guid	OtdelID	  = Guid.Empty;
				// Users without a group share the Guid.Empty key, so they form a single "other
				// departments" bucket.
				if (cu.ParentGroup != null) 
				{
					OtdelName = cu.ParentGroup.Name;
					OtdelID   = cu.ParentGroup.ID;
				}

				//Если отдела нет в списке - создаем его
				if (hOtdels.Contains(OtdelID) == false)
				{
					// Maps a department id to its position in aOtdels. The map is used only while
					// grouping, because aOtdels is sorted afterwards.
					hOtdels[OtdelID] = aOtdels.Count;
					COtdel otd = new COtdel(OtdelID, OtdelName);
					aOtdels.Add(otd);
				}

				//Добавим пользователя к отделу
				int index = (int)hOtdels[OtdelID];
				COtdel cot = (COtdel)aOtdels[index];
				cot.Users.Add(cu);
			}

			//Сортим отделы
			aOtdels.Sort();

			//Сортим пользователей
			for (int i = 0; i < aOtdels.Count; i++)
			{
				COtdel yy = (COtdel)aOtdels[i];
				yy.Users.Sort();
			}

			//Переместим прочие отдела в конец			
			for (int i = 0; i < aOtdels.Count; i++)
			{
				COtdel cot = (COtdel)aOtdels[i];
				// Only one department can have the Guid.Empty key. For [A, Empty, B], it is moved
				// so the order becomes [A, B, Empty]. When the loop reaches it again at the end,
				// it is re-added there and stays last.
				if (cot.Id == Guid.Empty)
				{
					aOtdels.RemoveAt(i);
					aOtdels.Add(cot);
				}
			}

			//Заполняем дерево
			TreeSimpleItemInfo allDepartmentsItem = new TreeSimpleItemInfo();
			allDepartmentsItem.Text		= alldep;
			allDepartmentsItem.Checked	= false;
			allDepartmentsItem.ParentTree= UsersTree;
			allDepartmentsItem.Visible	= true;
			allDepartmentsItem.Color		= ClientColors.c_GridVertLineColor[(int)UsersTree.ColorGroup];
			allDepartmentsItem.Selected	= false;
			UsersTree.Items.Add(allDepartmentsItem);

			//Цикл по отделам
			for (int i = 0; i < aOtdels.Count; i++)
			{
				//Текущий отдел
				COtdel cot = (COtdel)aOtdels[i];
				
				//Создаем узел дерева для отдела
				TreeSimpleItemInfo departmentItem = new TreeSimpleItemInfo();
				departmentItem.Text		= cot.Name;
				departmentItem.Checked	= false;
				departmentItem.ParentTree= UsersTree;
				departmentItem.Visible	= true;
				departmentItem.Color		= ClientColors.c_GridVertLineColor[(int)UsersTree.ColorGroup];
				departmentItem.Selected	= false;
				allDepartmentsItem.Children.Add(departmentItem);

				//Цикл по пользователям
				for (int j = 0; j < cot.Users.Count; j++)
				{
					//Создаем узел дерева для пользователя
					CUser cu = cot.Users[j];

					TreeSimpleItemInfo userItem = new TreeSimpleItemInfo();
					userItem.Text = cu.Name;
					// Both tables and the checkbox start with the same value, so ModifedUsers
					// returns nothing until a box is toggled. Only RoleIsSet changes after this.
					RoleIsSet[cu] = m_RoleIsSet[cu] = userItem.Checked = cu.RoleIsSet(m_CurrentRole.Id);
					userItem.ParentTree= UsersTree;
					userItem.Visible	= true;
					userItem.Color		= ClientColors.c_GridVertLineColor[(int)UsersTree.ColorGroup];
					userItem.Selected	= false;
					userItem.Parent = departmentItem;
					userItem.Tag = cu;
					departmentItem.Children.Add(userItem);
				}
			}
			UsersTree.Redraw(true);
        }

		/// <summary>
		/// Сохранение пользователей
		/// </summary>
		public void Save()
		{
			Edit = false;
		}

		/// <summary>
		/// Отмена
		/// </summary>
		public void Cancel()
		{
			Edit = false;
		}

		/// <summary>
		/// Отработка кнопок меню
		/// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tags 1 and 2 are the ids given to the Save and Cancel buttons in the constructor.
			switch((int)Tag)
			{
				//Сохранение
				case 1:
					// Save only raises the event with the role. Save() itself just clears Edit.
					if (BtnClick != null) BtnClick(m_CurrentRole);
					break;

				//Отмена
				case 2:
					if (CancelBtnClick != null) CancelBtnClick();
					break;
			}
		}

		#region Обработчики и делегаты дерева пользователей
        private void UsersTree_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			//Если Родитель null, то выделили группу "Все отделы" -> изменим состояния всех потомков
			if (item.Parent == null)
			{
				// In RefreshUsers only user nodes are given a Parent, so department nodes also
				// come here. Their children are user nodes tagged with their CUser, and each one
				// takes the new state in both the tree and RoleIsSet. Under the top node the
				// children are department nodes, so their user nodes take the new state too.
				for (int i = 0; i < item.Children.Count; i++)
				{
					item.Children[i].Checked = Value;
					if (item.Children[i].Tag is CUser)
						RoleIsSet[(CUser)item.Children[i].Tag] = Value;
					for (int j = 0; j < item.Children[i].Children.Count; j++)
					{
						CUser cu = (CUser)item.Children[i].Children[j].Tag;
						RoleIsSet[cu] = item.Children[i].Children[j].Checked = Value;
					}
				}
			}
			else
			{
				//=> выделили пользователей -> Изменят состояние пользователя
				CUser cu = (CUser)item.Tag;
				if (Value == true) RoleIsSet[cu] = true;
				else			   RoleIsSet[cu] = false;

				//Изменяем состояние отдела, если пользователи в этом отделе выделены
				bool all = true;
				// AutoCheckParent is off, so the department box is kept here instead. It is ticked
				// only when every user in it is ticked, and clearing one user clears it.
				for (int i = 0; i < item.Parent.Children.Count; i++)
				{
					if (item.Parent.Children[i].Checked == false) 
					{
						all = false;
						break;
					}
				}

				item.Parent.Checked = all;
			}
			UsersTree.Redraw(true);
		}

		#endregion

		/// <summary>
		/// Нажали клавишу
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwarding keys lets Ctrl+S and Esc trigger the bar's buttons.
			ButtonBar.KeyDownFromMainForm(e);
		}

		/// <summary>
		/// Делегат: показали клиент
		/// </summary>
		public void ClientShow() {}

		/// <summary>
		/// Делегат: закрыли клиент
		/// </summary>
		public void ClientHide() {}
	}
}
