/*
 * Shows a borderless, always-on-top popup that lets the user pick a phone address from a tree,
 * raising ItemSelected with the chosen id, name and address kind. Prepare builds a root node with
 * one category node per address kind and a "..." stub under each. The real entries are loaded on
 * first expansion through ExpandItem, which records each loaded kind in m_Loaded. Typing in the
 * search box starts a one-second timer (Enter runs it at once), and Search then hides every node
 * whose text, or whose descendants' text, does not contain the string. ShowForm places the popup
 * next to a control, and closing is cancelled so the same instance is hidden and shown again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Numbers.Sub.Controls
{
	public class ItemPopupForm : galriTra.Controls.lanvariaForm
	{
		/// <summary>
		/// Prefix for every Lang.Get key used here, e.g. m_LangPref + "users" gives
		/// "cli.modules.admin.numbers.users".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.numbers.";
		private EColorGroup m_ColorGroup;
		private galriTra.Controls.lanvariaTextEditDefaultValue2 Edit;
		private galriTra.Controls.lanvariaTreeSimple Tree;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Timer m_SearchTimer;
        /// <summary>
        /// One flag per category type, indexed by type - 1, so type 11 (departments) uses slot 10.
        /// A set flag stops ExpandItem from reloading that category until Prepare rebuilds the tree
        /// and InitLoaded clears the flags.
        /// </summary>
        private bool[] m_Loaded;

        /// <summary>
        /// Raised on double-click with an object[] of { Guid id, string name, EInnerPhAddress kind
        /// }.
        /// </summary>
        public event CommonHandler ItemSelected;

		/// <summary>
		/// Time of the last full rebuild; starting at MinValue makes the first Prepare always
		/// rebuild.
		/// </summary>
		private System.DateTime m_LastLoadedDT = DateTime.MinValue;

        #region Initialization

        public ItemPopupForm( EColorGroup cg )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SetLanguage();

            m_Loaded = new bool[20];
            for ( int i = 0; i < m_Loaded.Length; i++ )
            {
                m_Loaded[i] = false;
            }

			// Expansion drives lazy loading and double-click drives selection, so these handlers
			// must be attached before the tree is filled.
			Tree.NodeDblClicked +=new galriTra.Controls.DoOnNodeDblClickedTreeSimple( Tree_NodeDblClicked );
			Tree.NodeExpanded += new galriTra.Controls.DoOnNodeExpandedTreeSimple( Tree_NodeExpanded );
			Tree.NodeSelected += new galriTra.Controls.DoOnNodeSelectedTreeSimple( Tree_NodeSelected );

			m_ColorGroup = cg;
			Tree.ColorGroup = cg;
			Edit.UseColorGroup = true;
			Edit.ColorGroup = cg;
			// Localized placeholder; Edit_EditValueChanged compares against it so the placeholder
			// is never searched for.
			Edit.DefaultValue = Lang.Get( m_LangPref + "search", "Поиск" );

			// One-second debounce for typing: each edit restarts the timer, so the search runs
			// only after a second without changes.
			m_SearchTimer = new System.Windows.Forms.Timer();
			m_SearchTimer.Interval = 1000;
			m_SearchTimer.Tick += new EventHandler(m_SearchTimer_Tick);
		}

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
            this.Edit = new galriTra.Controls.lanvariaTextEditDefaultValue2();
            this.Tree = new galriTra.Controls.lanvariaTreeSimple();
            this.SuspendLayout();
            // 
            // Edit
            // 
            this.Edit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Edit.AutoSize = false;
            this.Edit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Edit.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.Edit.DefaultValue = "#Поиск";
            this.Edit.DefaultValueForeColor = System.Drawing.Color.LightGray;
            this.Edit.EditValue = "";
            this.Edit.EmptyValue = "";
            this.Edit.ForeColor = System.Drawing.Color.LightGray;
            this.Edit.Location = new System.Drawing.Point(0, 241);
            this.Edit.MainColor = System.Drawing.Color.Empty;
            this.Edit.Name = "Edit";
            this.Edit.NormalForeColor = System.Drawing.Color.Black;
            this.Edit.ReturnEmptyIfDefault = false;
            this.Edit.SelectionLength = 0;
            this.Edit.SelectionStart = 0;
            this.Edit.Size = new System.Drawing.Size(288, 19);
            this.Edit.TabIndex = 3;
            this.Edit.Text = "#Поиск";
            this.Edit.UseColorGroup = false;
            this.Edit.Enter += new System.EventHandler(this.Edit_Enter);
            this.Edit.EditValueChanged += new System.EventHandler(this.Edit_EditValueChanged);
            this.Edit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Edit_KeyUp);
            this.Edit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Edit_KeyDown);
            // 
            // Tree
            // 
            this.Tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Tree.AutoCheckParent = false;
            this.Tree.BackColor = System.Drawing.Color.White;
            this.Tree.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Tree.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.Tree.DrawCheckBoxes = true;
            this.Tree.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tree.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(220)))));
            this.Tree.ItemHeight = 20;
            this.Tree.Location = new System.Drawing.Point(0, 0);
            this.Tree.MainColor = System.Drawing.Color.Empty;
            this.Tree.MultiSelect = false;
            this.Tree.Name = "Tree";
            this.Tree.ScrollArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Tree.ScrollColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(237)))), ((int)(((byte)(217)))));
            this.Tree.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(247)))), ((int)(((byte)(236)))));
            this.Tree.Size = new System.Drawing.Size(288, 236);
            this.Tree.TabIndex = 2;
            this.Tree.UniqueStepSize = 24;
            this.Tree.UseUniqueStepSize = false;
            // 
            // ItemPopupForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(288, 260);
            this.Controls.Add(this.Edit);
            this.Controls.Add(this.Tree);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ItemPopupForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PopupForm";
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PopupForm_Closing);
            this.Deactivate += new System.EventHandler(this.ItemPopupForm_Deactivate);
            this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private void SetLanguage()
		{
		}

		/// <summary>
		/// Marks every category as not loaded so the next expansion of each one queries the data
		/// again.
		/// </summary>
		private void InitLoaded()
		{
			for ( int i = 0; i < m_Loaded.Length; i++ )
				m_Loaded[i] = false;
		}

		/// <summary>
		/// Must be called before each ShowForm. It clears the search box and either restores the
		/// cached tree or rebuilds the category skeleton, and errors are only logged.
		/// </summary>
		public void Prepare()
		{
			try
			{
				m_LastSearch = "";

				Edit.Text = "";
				Edit.ForeColor = Color.Gray;
				
				Tree.Focus();

				System.TimeSpan ts = System.DateTime.Now - m_LastLoadedDT;

				// Reuses the tree if it was built less than 300 seconds ago. For example, a call 4
				// minutes after the last rebuild only resets visibility, while a call 6 minutes
				// after it rebuilds everything.
				if ( ts.TotalSeconds < 5 * 60 && Tree.Items.Count > 0 )
				{// если данные приемлемо новые - не загружаем заново, просто покажем дерево

					TreeSimpleItemInfo root = Tree.Items[ 0 ];

					RecursiveSetVisible( root );
					
					Tree.Redraw( true );

					return;
				}

				// The load flags are reset before the items are cleared so the new category nodes
				// load their data again when expanded.
				InitLoaded();

				m_LastLoadedDT = System.DateTime.Now;
				Tree.Items.Clear();

				Tree.DrawCheckBoxes = false;

				// коневой пункт
				TreeSimpleItemInfo item;
				// Each node's Tag is object[] { type, opened, flag, id, ... }. Type 0 is the root
				// and 1, 11, 2, 3, 4, 5 are the categories. Opened is 0 only on category nodes,
				// which is what ExpandItem checks before loading.
				TreeSimpleItemInfo root_item = new TreeSimpleItemInfo();
				root_item.Text = Lang.Get( m_LangPref + "allobjects", "Все" );
				root_item.Parent = null;
				root_item.ParentTree = Tree;
				root_item.Visible = true;
				root_item.Opened = true;
				root_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				root_item.Selected = false;
				root_item.ForeColor = Color.Black;
				root_item.Tag	=	new object[] { 0, 1, 0, Guid.Empty };
				Tree.Items.Add( root_item );

				//все пользователи
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "users", "Сотрудники" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 1, 0, 0, Guid.Empty };
				root_item.Children.Add( item );

				// The "..." placeholder child gives the collapsed category something to expand.
				// ExpandItem clears it on first expansion and replaces it with the loaded entries.
				TreeSimpleItemInfo stub_item = new TreeSimpleItemInfo();
				stub_item.Text = "...";
				stub_item.Parent = item;
				stub_item.ParentTree = Tree;
				stub_item.Visible = true;
				stub_item.Opened = false;
				stub_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				stub_item.Selected = false;
				stub_item.ForeColor = Color.Black;
				stub_item.Tag	=	new object[] { 1, 1, 0, Guid.Empty };
				item.Children.Add( stub_item );

				//все отделы
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "departments", "Отделы" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 11, 0, 0, Guid.Empty };
				root_item.Children.Add( item );

				stub_item = new TreeSimpleItemInfo();
				stub_item.Text = "...";
				stub_item.Parent = item;
				stub_item.ParentTree = Tree;
				stub_item.Visible = true;
				stub_item.Opened = false;
				stub_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				stub_item.Selected = false;
				stub_item.ForeColor = Color.Black;
				stub_item.Tag	=	new object[] { 11, 1, 0, Guid.Empty };
				item.Children.Add( stub_item );

				//все внутренние линии
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "intlines", "Внутренние линии" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 2, 0, 0, Guid.Empty };
				root_item.Children.Add( item );

				stub_item = new TreeSimpleItemInfo();
				stub_item.Text = "...";
				stub_item.Parent = item;
				stub_item.ParentTree = Tree;
				stub_item.Visible = true;
				stub_item.Opened = false;
				stub_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				stub_item.Selected = false;
				stub_item.ForeColor = Color.Black;
				stub_item.Tag	=	new object[] { 2, 1, 0, Guid.Empty };
				item.Children.Add( stub_item );

				//все внутренние номера
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "intnumbers", "Внутренние номера" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 3, 0, 1, Guid.Empty };
				root_item.Children.Add( item );

				stub_item = new TreeSimpleItemInfo();
				stub_item.Text = "...";
				stub_item.Parent = item;
				stub_item.ParentTree = Tree;
				stub_item.Visible = true;
				stub_item.Opened = false;
				stub_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				stub_item.Selected = false;
				stub_item.ForeColor = Color.Black;
				stub_item.Tag	=	new object[] { 3, 1, 0, Guid.Empty };
				item.Children.Add( stub_item );


				//все внутренние SIP-потоки
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "sipgates", "Внутренние SIP-потоки" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 4, 0, 0, Guid.Empty };
				root_item.Children.Add( item );

				stub_item = new TreeSimpleItemInfo();
				stub_item.Text = "...";
				stub_item.Parent = item;
				stub_item.ParentTree = Tree;
				stub_item.Visible = true;
				stub_item.Opened = false;
				stub_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				stub_item.Selected = false;
				stub_item.ForeColor = Color.Black;
				stub_item.Tag	=	new object[] { 4, 1, 0, Guid.Empty };
				item.Children.Add( stub_item );

				//все внешние номера
				item = new TreeSimpleItemInfo();
				item.Text = Lang.Get( m_LangPref + "extnumbers", "Внешние номера" );
				item.Parent = null;
				item.ParentTree = Tree;
				item.Visible = true;
				item.Opened = false;
				item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				item.Selected = false;
				item.ForeColor = Color.Black;
				item.Tag	=	new object[] { 5, 0, 0, Guid.Empty };
				root_item.Children.Add( item );


				Tree.Redraw( true );
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		/// <summary>
		/// Turns the double-clicked node into an ItemSelected payload. The kind comes from Tag[0]
		/// and the display name from the CGuidString at Tag[4] when one is present.
		/// </summary>
		private void Tree_NodeDblClicked( galriTra.Controls.TreeSimpleItemInfo item )
		{
			try
			{
				object[] tag_val = (object[])item.Tag;
				int type = (int)tag_val[0];
				Guid id = (Guid)tag_val[3];

				CGuidString add_val = new CGuidString( Guid.Empty, "" );
				switch ( type )
				{
					case 1:
					case 2:
					case 3:
					case 4:
					case 11:
						// Category nodes and department group nodes carry Guid.Empty, so
						// double-clicking them selects nothing. Only loaded leaf entries pass.
						if ( id == Guid.Empty ) return;
						if ( tag_val.Length > 4 )
							add_val = tag_val[4] as CGuidString;

						break;
				}
					
				// Type 11 (a user listed under a department) maps to User just like type 1. Types
				// not listed here, such as the root's 0, keep the User default.
				EInnerPhAddress type2 = EInnerPhAddress.User;
				switch ( type )
				{
					case 1:
					case 11:
						type2 = EInnerPhAddress.User;
						break;
					case 2:
						type2 = EInnerPhAddress.IntLine;
						break;
					case 3:
						type2 = EInnerPhAddress.IntPhone;
						break;
					case 4:
						type2 = EInnerPhAddress.SipGate;
						break;
					case 5:
						type2 = EInnerPhAddress.ExtPhone;
						break;
				}

				if ( ItemSelected != null )
					ItemSelected( new object[] { id, add_val.Name, type2 } );
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		/// <summary>
		/// Returns the span of internal line numbers in a stream, from lowest to highest by string
		/// comparison. Despite the names, begin collects the largest value and end the smallest.
		/// For example, "102", "105", "101" gives "101 - 105", and a single line "300" gives "300".
		/// </summary>
		private string GetStreamDiaName( CLineStream stream )
		{
			string begin = "";
			string end = "";
			for ( int i = 0; i < stream.IntLines.Count; i++ )
			{
				string cur = stream.IntLines[i].SystemNumStr;
				// CompareTo is a string comparison, so "9" sorts above "10".
				if ( begin == "" || cur.CompareTo( begin ) > 0 )
					begin = cur;

				if ( end == "" || cur.CompareTo( end ) < 0 )
					end = cur;
			}

			if ( !begin.Equals( end ) )
				return end + " - " + begin;

			return end;
		}

		/// <summary>
		/// Loads the children of a category node the first time it is expanded and returns true
		/// only when the children changed, so callers know whether to redraw. Leaf and group nodes
		/// (Tag[1] == 1) and categories already loaded return false.
		/// </summary>
		private bool ExpandItem( TreeSimpleItemInfo item )
		{
			if ( item == null )
				return false;

			object[] tag_val = (object[])item.Tag;
			int type = (int)tag_val[0];
			int opened = (int)tag_val[1];

			if ( opened == 0 )
			{
				bool loaded = m_Loaded[type - 1];
				if ( loaded )
					return false;

				// Removes the "..." stub before adding real entries. For type 5 there is no case
				// below, so the category just ends up empty and is marked as loaded.
				item.Children.Clear();
				switch ( type )
				{
					case 1: // сотрудники
						{
                            GuidStringItemCollection users = ClientStatic.CP.Info_GetAllUsersGS_DB();
							for ( int i = 0; i < users.Count; i++ )
							{
								TreeSimpleItemInfo node_item = new TreeSimpleItemInfo();
								node_item.Text = users[i].Name;
								node_item.Parent = item;
								node_item.ParentTree = Tree;
								node_item.Visible = true;
								node_item.Opened = false;
								node_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
								node_item.Selected = false;
								node_item.ForeColor = Color.Black;
								node_item.Tag = new object[] { 1, 1, 0, users[i].Id, users[i], node_item };
								item.Children.Add( node_item );
							}

							break;
						}
					case 2: // внутренние линии
						{
							IntLineItemCollection lines = ClientStatic.CP.Admin_LinesInt_GetAll();
							if ( lines != null )
							{
								for ( int i = 0; i < lines.Count; i++ )
								{
									CIntLine line = lines[i];
									// Lines of type GSLine are left out of the list.
									if ( line.LineType == ELineType.GSLine )
										continue;

									TreeSimpleItemInfo node_item = new TreeSimpleItemInfo();
									string txt = line.SystemNumStr;
									if ( line.LineCode != "" ) txt += ": «" + line.LineCode + "»";

									node_item.Text = txt;

									string sub_txt = TextFunctions.GetLineTypeNameLower( line.LineType );
									if ( line.Caption.Trim() != string.Empty )
										sub_txt += ", " + line.Caption.Trim();

									node_item.SubText = sub_txt;
									node_item.Parent = item;
									node_item.ParentTree = Tree;
									node_item.Visible = true;
									node_item.Opened = false;
									node_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
									node_item.Selected = false;
									node_item.ForeColor = Color.Black;
									node_item.Tag = new object[] { 2, 1, 0, line.ID, new CGuidString( line.ID, line.SystemNumStr + ", " +
										TextFunctions.GetLineTypeNameLower( line.LineType ) ), node_item };
									item.Children.Add( node_item );
								}
							}

							break;
						}
					case 3: // внутренние номера
						{
							// Internal numbers come from the StaticWhare cache, which is refreshed
							// first if it has never been loaded.
							if ( !StaticWhare.IsLoaded )
								StaticWhare.RefreshCollections();

							NumberPlanCollection numbers = StaticWhare.cNumbers;
							for ( int i = 0; i < numbers.Count; i++ )
							{
								// Only numbers whose first action is LineInt are listed.
								if ( numbers[i].Actions[0].Type != EIntNumberType.LineInt )
									continue;

								TreeSimpleItemInfo node_item = new TreeSimpleItemInfo();
								node_item.Text = numbers[ i ].Prefix;
								node_item.SubText = numbers[ i ].Description;

								// The subtext falls back in order: the number's description, then
								// the name of a rule it points to, then the address of a user
								// group it points to.
								if ( node_item.SubText == string.Empty )
								{ // номер может соответствовать правилу
									CRule rule = numbers[i].Actions[0].ReactObject as CRule;
									if ( rule != null )
										node_item.SubText = rule.Name;
								}

								if ( node_item.SubText == string.Empty )
								{// может соответствовать поьзователю
									CUserGroup user = numbers[i].Actions[0].ReactObject as CUserGroup;
									if ( user != null )
										node_item.SubText = numbers[i].Actions[0].Address;
								}

								node_item.Visible = true;
								node_item.Opened = false;
								node_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
								node_item.Selected = false;
								node_item.ForeColor = Color.Black;
								// This Tag also carries the NumberPlan object at index 5, ahead of
								// the node itself.
								node_item.Tag = new object[] { 3, 1, 0, numbers[i].ID, 
									new CGuidString( numbers[i].ID, numbers[i].Prefix), numbers[i], node_item };
								node_item.Parent = item;
								node_item.ParentTree = Tree;
								item.Children.Add( node_item );
							}

							break;
						}
					case 4: // внутренние SIP-потоки
						{
							LineStreamCollection streams = ClientStatic.CP.Admin_LineStream_GetAll_withLines();
							if ( streams != null )
							{
								for ( int i = 0; i < streams.Count; i++ )
								{
									CLineStream stream = streams[i];
									// Streams without internal lines are skipped, so
									// GetStreamDiaName always gets at least one line here.
									if ( stream.IntLines.Count == 0 )
										continue;

									TreeSimpleItemInfo node_item = new TreeSimpleItemInfo();
									node_item.Text = stream.Name;
									node_item.SubText = GetStreamDiaName( stream );
									node_item.Parent = item;
									node_item.ParentTree = Tree;
									node_item.Visible = true;
									node_item.Opened = false;
									node_item.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
									node_item.Selected = false;
									node_item.ForeColor = Color.Black;
									node_item.Tag = new object[] { 4, 1, 0, stream.Id,
										new CGuidString( stream.Id, stream.Name ), node_item };
									item.Children.Add( node_item );
								}
							}

							break;
						}

					case 11:	// отделы
						{
							// Only simple group membership is requested, which is enough to list
							// each department with its users.
							CUserDBSearchParam search_param = new CUserDBSearchParam();
							search_param.bLoadDeleted = false;
							search_param.bLoadGroups = false;
							search_param.bLoadGroupsSimple = true;
							search_param.bLoadRoles = false;
							search_param.bLoadRolesSimple = false;
							search_param.bLoadControlledUsers = false;
							search_param.bLoadControlledLines = false;
							ClientStatic.CP.Admin_UserGroup_GetAllFromDB( ref search_param );

							CGroupCollection groups = search_param.Groups;
							for ( int g = 0; g < groups.Count; g++ )
							{
								CGroup group = groups[g];

								TreeSimpleItemInfo node_item_gr = new TreeSimpleItemInfo();
								node_item_gr.Text = group.Name;
								node_item_gr.Parent = item;
								node_item_gr.ParentTree = Tree;
								node_item_gr.Visible = true;
								node_item_gr.Opened = false;
								node_item_gr.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
								node_item_gr.Selected = false;
								node_item_gr.ForeColor = Color.Black;
								// Department group nodes are marked as opened (1) with an empty
								// id, so ExpandItem never reloads them and double-clicking them
								// selects nothing. Only the users beneath them can be picked.
								node_item_gr.Tag = new object[] { 11, 1, 0, Guid.Empty };
								item.Children.Add( node_item_gr );

								for ( int j = 0; j < group.Users.Count; j++ )
								{
									CUser user = group.Users[j];

									TreeSimpleItemInfo node_item_us = new TreeSimpleItemInfo();
									node_item_us.Text = user.Name;
									node_item_us.Parent = node_item_gr;
									node_item_us.ParentTree = Tree;
									node_item_us.Visible = true;
									node_item_us.Opened = false;
									node_item_us.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
									node_item_us.Selected = false;
									node_item_us.ForeColor = Color.Black;
									node_item_us.Tag = new object[] { 11, 1, 0, user.ID, new CGuidString( user.ID, user.Name ), node_item_us };
									node_item_gr.Children.Add( node_item_us );
								}
							}

							break;
						}
				}

				// Set even when the query returned no rows, so an empty category is not queried
				// again until the next rebuild.
				m_Loaded[type - 1] = true;
				return true;
			}
			return false;
		}

		private void Tree_NodeExpanded( galriTra.Controls.TreeSimpleItemInfo item, bool Value )
		{
			// Collapsing a node needs no work.
			if ( !Value ) return;

			try
			{
				bool ch = ExpandItem( item );
				if ( ch )
					Tree.Redraw();
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		private void Tree_NodeSelected( galriTra.Controls.TreeSimpleItemInfo item )
		{
			object[] tag_val = (object[])item.Tag;
			int type = (int)tag_val[0];

			Guid id = (Guid)tag_val[3];
			if ( id == Guid.Empty )
				return;

			CGuidString add_val = (CGuidString)tag_val[4];
		}

		#region Search

		private System.String m_SearchString = String.Empty;
		private System.String m_LastSearch = String.Empty;

		private void Edit_KeyUp( object sender, System.Windows.Forms.KeyEventArgs e )
		{
		}
        /// <summary>
        /// Loads every category when the search box gets focus, because RecursiveSearch only looks
        /// at nodes that already exist in the tree.
        /// </summary>
        private void Edit_Enter( object sender, System.EventArgs e )
        {
            CheckFullLoad();
        }

		private void Edit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == System.Windows.Forms.Keys.Return) 
			{
				m_SearchTimer.Stop();
				// Enter searches at once and cancels the pending timer. An unchanged search string
				// is skipped.
				if (m_LastSearch != Edit.Text.ToLower()) 
				{
					Search(Edit.Text);
				}
			}
		}

		private void Edit_EditValueChanged(object sender, System.EventArgs e)
		{
			m_SearchTimer.Stop();
			m_SearchString = Edit.Text;
			// While the placeholder is displayed the box counts as empty, which clears any filter.
			if ( m_SearchString == Edit.DefaultValue ) m_SearchString = "";

			if ( m_SearchString.ToLower() != m_LastSearch )
			{
				m_SearchTimer.Start();
			}
		}

		/// <summary>
		/// Runs the delayed search only if the box still holds the text captured when the timer
		/// started.
		/// </summary>
		private void m_SearchTimer_Tick( object sender, System.EventArgs e )
		{
			m_SearchTimer.Stop();
            if ( m_SearchString.ToLower() == Edit.Text.ToLower() )
			    Search( m_SearchString );
		}

        /// <summary>
        /// Calls ExpandItem on each category under the root. Categories that are already loaded
        /// return at once, so repeated focus costs little.
        /// </summary>
        private void CheckFullLoad()
        {
            try
            {
                TreeSimpleItemInfo root_item = Tree.Items[ 0 ];
                for ( int i = 0; i < root_item.Children.Count; i++ )
                {
                    TreeSimpleItemInfo item = root_item.Children[ i ];
                    ExpandItem( item );

                }
            }
            catch ( Exception ex )
            {
                ClientStatic.Log( ex );
            }
        }

		/// <summary>
		/// Stores the lowercased string, shows the whole tree with only the root open, and then
		/// filters it when the string is not empty. An empty string just restores the full view.
		/// </summary>
		private void Search( string searchstring )
		{
			try
			{
				m_LastSearch = searchstring.ToLower();

				TreeSimpleItemInfo root_item = Tree.Items[ 0 ];
				RecursiveSetVisible( root_item );

				if ( m_LastSearch.Length > 0 )
					RecursiveSearch( root_item );

				// The root stays visible even when nothing matches, so the tree is never blank.
				root_item.Visible = true;
				
				Tree.Redraw( true );
			}
			catch ( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		/// <summary>
		/// Case-insensitive substring match on Text or SubText. A matching node is shown and opened
		/// without searching its children, so all of them stay visible. A node that does not match
		/// is shown only if some descendant matches. For example, "ivan" under a department that
		/// does not match keeps the department visible and opened.
		/// </summary>
		private bool RecursiveSearch( TreeSimpleItemInfo info )
		{
			bool ref_val1 = false;
			bool ref_val2 = false;

			ref_val1 = (info.Text.ToLower().IndexOf( m_LastSearch ) == -1) ? false : true;
			ref_val1 |= (info.SubText.ToLower().IndexOf( m_LastSearch ) == -1) ? false : true;

			if ( info.Children.Count > 0 && !ref_val1 ) 
			{
				for ( int i = 0; i < info.Children.Count; i++ )
				{
					ref_val2 |= RecursiveSearch( info.Children[i] );
				}
			}

			bool ret_val = ref_val1 || ref_val2;

			info.Visible = ret_val;
			info.Opened = ret_val;
	
			return ret_val;
		}

		private void RecursiveSetVisible( TreeSimpleItemInfo info )
		{
			RecursiveSetVisible( info, 0 );
		}

		/// <summary>
		/// Makes every node visible, with only the root (level 0) opened and all deeper nodes
		/// collapsed.
		/// </summary>
		private void RecursiveSetVisible( TreeSimpleItemInfo info, int level )
		{
			info.Visible = true;
			if ( level < 1 )
				info.Opened = true;
			else
				info.Opened = false;

			for ( int i = 0; i < info.Children.Count; i++ )
			{
				RecursiveSetVisible( info.Children[i], level+1 );
			}
		}

		#endregion

		/// <summary>
		/// Closing is cancelled except while the session is ending, so the popup instance survives
		/// and is only hidden and shown again.
		/// </summary>
		private void PopupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if ( ClientStatic.SessionEnding )
				return;

			e.Cancel = true;
		}


		/// <summary>
		/// Right and Bottom are in the parent's coordinates, so the point is converted to screen
		/// space through ctrl.Parent before positioning.
		/// </summary>
		public void ShowForm( Control ctrl )
		{
			if ( ctrl == null ) return;

			Point p = new Point( ctrl.Right, ctrl.Bottom );
			p = ctrl.Parent.PointToScreen( p );

			ShowAt( p.X, p.Y, ctrl.Height );
		}

		/// <summary>
		/// Aligns the popup's right edge with the control's right edge and its top with the
		/// control's bottom, then keeps it inside the screen's working area.
		/// </summary>
		private void ShowAt( int right, int top, int height )
		{
			int left = right - this.Width;
			int bottom = top;

			Rectangle r = Screen.GetWorkingArea( new Point( right, top ) );

			if ( ( left ) < r.Left )
				left = r.Left;
			else if ( ( left + this.Width ) > r.Right )
				left = r.Right - this.Width;

			// If the popup would run past the bottom, it moves above the control. For example,
			// with the control bottom at 700, control height 20, popup height 260 and working area
			// bottom 768, the popup gets Top = 700 - 260 - 20 = 420, ending at the control's top
			// edge.
			if ( bottom < r.Top )
				bottom = r.Top;
			else if ( ( bottom + this.Height ) > r.Bottom )
				bottom = top - this.Height - height;

			this.Left = left;
			this.Top = bottom;

			Show();
		}

		public void HideForm()
		{
			// Stops any pending search so it cannot run while the popup is hidden.
			m_SearchTimer.Stop();

			Hide();
		}

		/// <summary>
		/// Clicking anywhere outside the popup hides it.
		/// </summary>
		private void ItemPopupForm_Deactivate(object sender, System.EventArgs e)
		{
			HideForm();
		}
	}
}
