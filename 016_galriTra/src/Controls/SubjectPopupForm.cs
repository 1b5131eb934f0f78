/*
 * Shows a borderless, topmost popup in which the user picks a policy subject from a tree grouped
 * into users, departments and roles, and reports the pick through ItemSelected on double-click.
 * Callers pass the list with SetSubjects, call Prepare to build the tree (or reuse it if it is
 * recent and built from the same list object), then place the form with ShowForm or ShowAt. Typing
 * in the search box restarts a one-second timer; on the timer tick or on Enter, Search makes every
 * node visible again and then hides nodes whose own text, subtext and descendants do not contain
 * the lowercased query. Closing is cancelled unless the session is ending, so the same instance is
 * hidden and shown again, and losing activation hides it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using System.Collections.Generic;

namespace galriTra.Controls
{
    public class SubjectPopupForm : lanvariaForm
    {
        #region поля
        /// <summary>
        /// Prefix for every Lang.Get key used by this form.
        /// </summary>
        private static string m_LangPref = "cli.controls.policy.";
        private EColorGroup m_ColorGroup;
        private lanvariaTextEditDefaultValue2 Edit;
        private lanvariaTreeSimple Tree;
        private System.ComponentModel.Container components = null;
        private Timer m_SearchTimer;
        /// <summary>
        /// Twenty flags that InitLoaded resets to false before each full rebuild of the tree.
        /// </summary>
        private bool[] m_Loaded;
        /// <summary>
        /// Time of the last full rebuild in Prepare; MinValue makes the first Prepare call always
        /// rebuild.
        /// </summary>
        private DateTime m_LastLoadedDT = DateTime.MinValue;
        /// <summary>
        /// Raw search text captured on the last edit, with the placeholder text replaced by an
        /// empty string.
        /// </summary>
        private string m_SearchString = "";
        /// <summary>
        /// Lowercased query last applied by Search; an empty value means no filter is active.
        /// </summary>
        private string m_LastSearch = "";
        /// <summary>
        /// Hash of the subject list the tree was last built from; Prepare compares it with the
        /// current list to decide whether the cached tree still fits.
        /// </summary>
        private int m_SubjectLoadedHashcode;
        /// <summary>
        /// The caller's list is stored by reference, so it must be set through SetSubjects before
        /// Prepare runs.
        /// </summary>
        private List<CPolicySubjectGroup> m_Subjects; // список субъектов
        #endregion поля

        #region события
        /// <summary>
        /// Raised with the subject stored in a tree node's Tag when that node is double-clicked.
        /// </summary>
        public delegate void ItemSelectedInvoker(CPolicySubjectGroup subject);
        public event ItemSelectedInvoker ItemSelected = null;
        #endregion события

        #region методы компонента
        public SubjectPopupForm(EColorGroup cg)
        {
            InitializeComponent();
            SetLanguage();
            m_Loaded = new bool[20];
            for (int i = 0; i < m_Loaded.Length; i++)
            {
                m_Loaded[i] = false;
            }
            Tree.NodeDblClicked += new DoOnNodeDblClickedTreeSimple(Tree_NodeDblClicked);
            Tree.NodeExpanded += new DoOnNodeExpandedTreeSimple(Tree_NodeExpanded);
            Tree.NodeSelected += new DoOnNodeSelectedTreeSimple(Tree_NodeSelected);
            m_ColorGroup = cg;
            Tree.ColorGroup = cg;	
            Edit.UseColorGroup = true;
            Edit.ColorGroup = cg;
            Edit.DefaultValue = Lang.Get(m_LangPref+"search", "Поиск");
            m_SearchTimer = new Timer();
            // One-second debounce: each edit restarts the timer, so a search runs only after
            // typing pauses for a second.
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
        private void InitializeComponent()
        {
            TreeSimpleItemInfo phantomiteminfo1 = new TreeSimpleItemInfo();
            this.Edit = new lanvariaTextEditDefaultValue2();
            this.Tree = new lanvariaTreeSimple();
            this.SuspendLayout();
            // 
            // Edit
            // 
            this.Edit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Edit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Edit.ColorGroup = EColorGroup.cgOffice;
            this.Edit.DefaultValue = "#Поиск";
            this.Edit.DefaultValueForeColor = System.Drawing.Color.LightGray;
            this.Edit.DisabledBackColor = System.Drawing.Color.Empty;
            this.Edit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.Edit.DisabledForeColor = System.Drawing.Color.Empty;
            this.Edit.EditValue = "";
            this.Edit.EmptyValue = "";
            this.Edit.ForeColor = System.Drawing.Color.LightGray;
            this.Edit.Location = new System.Drawing.Point(0, 301);
            this.Edit.MainColor = System.Drawing.Color.Empty;
            this.Edit.Name = "Edit";
            this.Edit.NormalForeColor = System.Drawing.Color.Black;
            this.Edit.ReturnEmptyIfDefault = false;
            this.Edit.SelectionLength = 0;
            this.Edit.SelectionStart = 0;
            this.Edit.Size = new System.Drawing.Size(320, 19);
            this.Edit.TabIndex = 3;
            this.Edit.Text = "#Поиск";
            this.Edit.UseColorGroup = false;
            this.Edit.EditValueChanged += new System.EventHandler(this.Edit_EditValueChanged);
            this.Edit.Enter += new System.EventHandler(this.Edit_Enter);
            this.Edit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Edit_KeyDown);
            this.Edit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Edit_KeyUp);
            // 
            // Tree
            // 
            this.Tree.AllowRangeSelection = true;
            this.Tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Tree.AutoCheckParent = false;
            this.Tree.AutoCheckSelection = true;
            this.Tree.BackColor = System.Drawing.Color.White;
            this.Tree.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Tree.ColorGroup = EColorGroup.cgOffice;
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
            phantomiteminfo1.Gray = false;
            this.Tree.SelectedItem = phantomiteminfo1;
            this.Tree.Size = new System.Drawing.Size(320, 296);
            this.Tree.TabIndex = 2;
            this.Tree.UniqueStepSize = 24;
            this.Tree.UseUniqueStepSize = false;
            // 
            // SubjectPopupForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 320);
            this.Controls.Add(this.Edit);
            this.Controls.Add(this.Tree);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SubjectPopupForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "PopupForm";
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PopupForm_Closing);
            this.Deactivate += new System.EventHandler(this.SubjectPopupForm_Deactivate);
            this.ResumeLayout(false);
        }
        #endregion методы компонента

        private void SetLanguage()
        { }

        //Обнуление флагов, где уже обновляли
        private void InitLoaded()
        {
            for (int i = 0; i < m_Loaded.Length; i++)
            {
                m_Loaded[i] = false;
            }
        }

        /// <summary>
        /// Must be called after SetSubjects; with no list set, GetHashCode throws and the exception
        /// is only logged.
        /// </summary>
        public void Prepare()
        {
            try
            {
                m_LastSearch = "";
                Edit.Text = "";
                Edit.ForeColor = Color.Gray;
                this.Tree.Focus();

                //заполнение дерева
                TimeSpan ts = DateTime.Now - m_LastLoadedDT;
                // Reuse path: the tree is kept if it is under 300 seconds old, not empty, and
                // built from a list with the same hash; List does not override GetHashCode, so a
                // different list instance usually forces a rebuild, while items added to the same
                // list do not.
                if (ts.TotalSeconds < 300 && Tree.Items.Count > 0 && m_SubjectLoadedHashcode == m_Subjects.GetHashCode())
                {// 5 минут
                    TreeSimpleItemInfo item = Tree.Items[0];
                    // Clears any filter left from an earlier search so the reused tree opens
                    // unfiltered, with only the root expanded.
                    RecursiveSetVisible(item);
                    Tree.Redraw(true);
                    return;
                }
                
                InitLoaded();
                m_LastLoadedDT = DateTime.Now;
                m_SubjectLoadedHashcode = m_Subjects.GetHashCode();

                Tree.Items.Clear();
                Tree.DrawCheckBoxes = false;

                //Все
                //  Пользователи
                //  Отделы
                //  Роли
                Hashtable ht = new Hashtable();
                for (int i = 0; i < m_Subjects.Count; i++)
                {
                    CPolicySubjectGroup subj = m_Subjects[i];
                    List<CPolicySubjectGroup> list = ht[subj.subjectType] as List<CPolicySubjectGroup>;
                    if (list == null)
                    {
                        list = new List<CPolicySubjectGroup>();
                        ht[subj.subjectType] = list;
                    }
                    list.Add(subj);
                }
                List<CPolicySubjectGroup> group = null;
                Hashtable used = new Hashtable();

                TreeSimpleItemInfo item_all = new TreeSimpleItemInfo();
                item_all.Text = Lang.Get(m_LangPref+"allobjects", "Все");
                item_all.Parent = null;
                item_all.ParentTree = Tree;
                item_all.Visible = true;
                item_all.Opened = true;
                // Node colours are indexed by the numeric value of the colour group passed to the
                // constructor.
                item_all.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                item_all.Selected = false;
                item_all.ForeColor = Color.Black;
                // The root Tag is an object array, not a CPolicySubjectGroup, so double-clicking
                // the root selects nothing.
                item_all.Tag = new object[] { 0, 1, 0, Guid.Empty };
                Tree.Items.Add(item_all);

                TreeSimpleItemInfo item_users = new TreeSimpleItemInfo();
                item_users.Text = Lang.Get(m_LangPref+"users", "Сотрудники");
                item_users.Parent = null;
                item_users.ParentTree = Tree;
                item_users.Visible = true;
                item_users.Opened = false;
                item_users.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                item_users.Selected = false;
                item_users.ForeColor = Color.Black;
                // Header nodes carry a null Tag, which Tree_NodeDblClicked ignores; the three
                // headers are created even when their bucket is empty.
                item_users.Tag = null;
                item_all.Children.Add(item_users);

                group = ht[1] as List<CPolicySubjectGroup>;
                // Marks key 1 as consumed so the loop over leftover buckets skips it.
                used[1] = true;
                if (group != null)
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        TreeSimpleItemInfo item_guser = new TreeSimpleItemInfo();
                        item_guser.Text = group[i].name;
                        item_guser.Parent = item_users;
                        item_guser.ParentTree = Tree;
                        item_guser.Visible = true;
                        item_guser.Opened = false;
                        item_guser.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                        item_guser.Selected = false;
                        item_guser.ForeColor = Color.Black;
                        item_guser.Tag = group[i];
                        item_users.Children.Add(item_guser);
                    }
                }
                
                item_users = new TreeSimpleItemInfo();
                item_users.Text = Lang.Get(m_LangPref + "departments", "Отделы");
                item_users.Parent = null;
                item_users.ParentTree = Tree;
                item_users.Visible = true;
                item_users.Opened = false;
                item_users.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                item_users.Selected = false;
                item_users.ForeColor = Color.Black;
                item_users.Tag = null;
                item_all.Children.Add(item_users);
                group = ht[2] as List<CPolicySubjectGroup>;
                used[2] = true;
                if (group != null)
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        TreeSimpleItemInfo item_guser = new TreeSimpleItemInfo();
                        item_guser.Text = group[i].name;
                        item_guser.Parent = item_users;
                        item_guser.ParentTree = Tree;
                        item_guser.Visible = true;
                        item_guser.Opened = false;
                        item_guser.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                        item_guser.Selected = false;
                        item_guser.ForeColor = Color.Black;
                        item_guser.Tag = group[i];
                        item_users.Children.Add(item_guser);
                    }
                }

                item_users = new TreeSimpleItemInfo();
                item_users.Text = Lang.Get(m_LangPref + "roles", "Роли" );
                item_users.Parent = null;
                item_users.ParentTree = Tree;
                item_users.Visible = true;
                item_users.Opened = false;
                item_users.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                item_users.Selected = false;
                item_users.ForeColor = Color.Black;
                item_users.Tag = null;
                item_all.Children.Add(item_users);
                group = ht[3] as List<CPolicySubjectGroup>;
                used[3] = true;
                if (group != null)
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        TreeSimpleItemInfo item_guser = new TreeSimpleItemInfo();
                        item_guser.Text = group[i].name;
                        item_guser.Parent = item_users;
                        item_guser.ParentTree = Tree;
                        item_guser.Visible = true;
                        item_guser.Opened = false;
                        item_guser.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                        item_guser.Selected = false;
                        item_guser.ForeColor = Color.Black;
                        item_guser.Tag = group[i];
                        item_users.Children.Add(item_guser);
                    }
                }

                // Subjects whose type is not 1, 2 or 3 are added directly as children of the root
                // node, after the three headers.
                foreach (DictionaryEntry entry in ht)
                {
                    if (used.Contains(entry.Key))
                    {
                        continue;
                    }
                    group = entry.Value as List<CPolicySubjectGroup>;
                    if (group != null)
                    {
                        for (int i = 0; i < group.Count; i++)
                        {
                            TreeSimpleItemInfo item_guser = new TreeSimpleItemInfo();
                            item_guser.Text = group[i].name;
                            item_guser.Parent = item_users;
                            item_guser.ParentTree = Tree;
                            item_guser.Visible = true;
                            item_guser.Opened = false;
                            item_guser.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
                            item_guser.Selected = false;
                            item_guser.ForeColor = Color.Black;
                            item_guser.Tag = group[i];
                            item_all.Children.Add(item_guser);
                        }
                    }
                }
                // Full rebuild finishes with one redraw; the cache stamps were set earlier, so a
                // failed build is still treated as fresh until the five minutes pass.
                Tree.Redraw(true);
            }
            catch (Exception ex)
            {
                galriTra.ClientStatic.Log(ex);
            }
        }

        #region обработка событий в дереве
        private void Tree_NodeDblClicked(TreeSimpleItemInfo item)
        {
            try
            {
                // Only leaf nodes carry a subject in Tag; double-clicks on the root or the headers
                // fall through here and do nothing.
                CPolicySubjectGroup subj = item.Tag as CPolicySubjectGroup;
                if (subj == null)
                {
                    return;
                }
                if (ItemSelected != null)
                {
                    ItemSelected(subj);
                }
            }
            catch (Exception ex)
            {
                galriTra.ClientStatic.Log(ex);
            }
        }

        private bool ExpandItem(TreeSimpleItemInfo item)
        {
            if (item == null)
            {
                return false;
            }
            return false;
        }

        private void Tree_NodeExpanded(TreeSimpleItemInfo item, bool Value)
        {
            if (!Value)
            {
                return;
            }
            try
            {
                bool res = ExpandItem(item);
                if (res)
                {
                    Tree.Redraw();
                }
            }
            catch (Exception ex)
            {
                galriTra.ClientStatic.Log(ex);
            }
        }

        private void Tree_NodeSelected(TreeSimpleItemInfo item)
        {
            CPolicySubjectGroup subj = item.Tag as CPolicySubjectGroup;
            if (subj == null)
            {
                return;
            }
        }
        #endregion обработка событий в дереве

        #region обработка событий от текстового поля
        private void Edit_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }
        private void Edit_Enter(object sender, EventArgs e)
        {
            // Runs when the search box gains focus, passing each top-level child of the root to
            // ExpandItem.
            CheckFullLoad();
        }
        private void Edit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                m_SearchTimer.Stop();
                // Enter bypasses the timer; the lowercased text is compared with the last applied
                // query, so pressing Enter on an unchanged query does not filter again.
                if (m_LastSearch != Edit.Text.ToLower())
                {
                    Search(Edit.Text);
                }
            }
        }
        private void Edit_EditValueChanged(object sender, EventArgs e)
        {
            m_SearchTimer.Stop();
            m_SearchString = Edit.Text;
            // The placeholder text counts as an empty query, so focusing or clearing the box does
            // not start a search for the placeholder.
            if (m_SearchString == Edit.DefaultValue)
            {
                m_SearchString = "";
            }
            // The timer starts only when the new text differs from the applied query, compared
            // case-insensitively.
            if (m_SearchString.ToLower() != m_LastSearch)
            {
                m_SearchTimer.Start();
            }
        }
        private void m_SearchTimer_Tick(object sender, EventArgs e)
        {
            m_SearchTimer.Stop();
            // The search runs only if the captured string still matches the box text ignoring
            // case; otherwise the tick does nothing.
            if (m_SearchString.ToLower() != Edit.Text.ToLower())
            {
                return;
            }
            Search(m_SearchString);
        }
        #endregion обработка событий от текстового поля

        private void CheckFullLoad()
        {
            try
            {
                // Assumes Prepare has built the tree; with no items the index throws and the
                // exception is logged.
                TreeSimpleItemInfo item = Tree.Items[0];
                for (int i = 0; i < item.Children.Count; i++)
                {
                    TreeSimpleItemInfo child = item.Children[i];
                    ExpandItem(child);
                }
            }
            catch (Exception ex)
            {
                galriTra.ClientStatic.Log(ex);
            }
        }

        #region поиск
        #region query
        private void Search(string searchstring)
        {
            try
            {
                // Stored lowercased so RecursiveSearch can compare it with lowercased node text
                // and subtext.
                m_LastSearch = searchstring.ToLower();

                TreeSimpleItemInfo item = Tree.Items[0];
                // Resets every node to visible first, so an empty query leaves the full tree shown
                // with only the root expanded.
                RecursiveSetVisible(item);

                if (m_LastSearch.Length > 0)
                {
                    RecursiveSearch(item);
                }
                // The root stays visible even when nothing matches, so the tree never becomes
                // empty.
                item.Visible = true;
                Tree.Redraw(true);
            }
            catch (Exception ex)
            {
                galriTra.ClientStatic.Log(ex);
            }
        }

        #region search routine
        private bool RecursiveSearch(TreeSimpleItemInfo info)
        {
            bool finded = false;
            bool childfinded = false;

            // Substring match on lowercased text or subtext; for example the query "отд" matches
            // the header "Отделы", which then stays visible and opened.
            finded = (info.Text.ToLower().IndexOf(m_LastSearch) != -1);
            finded = finded | (info.SubText.ToLower().IndexOf(m_LastSearch) != -1);

            // Children are searched only when the node itself does not match; a matching node's
            // descendants keep the visible state set by the reset in Search, so a matching header
            // shows all its subjects.
            if (info.Children.Count > 0 && !finded)
            {
                for (int i = 0; i < info.Children.Count; i++)
                {
                    // The non-short-circuit | visits every child, so each one gets its Visible
                    // flag updated even after an earlier sibling has matched.
                    childfinded = childfinded | RecursiveSearch(info.Children[i]);
                }
            }

            bool res = (finded ? true : childfinded );
            info.Visible = res;
            // Matching nodes and ancestors of matches are expanded, so every hit is reachable
            // without manual expanding.
            info.Opened = res;
            return res;
        }

        private void RecursiveSetVisible(TreeSimpleItemInfo info)
        {
            RecursiveSetVisible(info, 0);
        }

        /// <summary>
        /// Level 0 (the root) is opened and all deeper nodes are collapsed, while every node is
        /// made visible.
        /// </summary>
        private void RecursiveSetVisible(TreeSimpleItemInfo info, int level)
        {
            info.Visible = true;
            if (level >= 1)
            {
                info.Opened = false;
            }
            else
            {
                info.Opened = true;
            }
            for (int i = 0; i < info.Children.Count; i++)
            {
                RecursiveSetVisible(info.Children[i], level + 1);
            }
        }
        #endregion search routine
        #endregion query
        #endregion поиск

        #region работа с формой - сохранение, закрытие
        private void PopupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(galriTra.ClientStatic.SessionEnding)
                return;

            // Closing is cancelled so the form survives and can be shown again; only a session
            // ending lets it close.
            e.Cancel = true;
        }
        public void ShowForm(Control ctrl)
        {
            if (ctrl == null)
            {
                return;
            }
            Point outPoint = new Point(ctrl.Right, ctrl.Bottom);
            // Right and Bottom are in the parent's client coordinates, so the point is converted
            // through the parent to screen coordinates.
            outPoint = ctrl.Parent.PointToScreen(outPoint);
            ShowAt(outPoint.X, outPoint.Y, ctrl.Height);
        }
        /// <summary>
        /// Places the form so its right edge lines up with the given x and its top with the given
        /// y, keeping it inside the working area of the screen that contains that point.
        /// </summary>
        public void ShowAt(int right, int top, int height)
        {
            int left = right - this.Width;
            int top2 = top;

            // Uses the working area of the screen that contains the anchor point, which on
            // multi-monitor setups may differ from the primary screen.
            Rectangle workArea = Screen.GetWorkingArea(new Point(right, top));
            if (left < workArea.Left)
            {
                left = workArea.Left;
            }
            else if (left + this.Width > workArea.Right)
            {
                left = workArea.Right - this.Width;
            }
            if (top2 < workArea.Top)
            {
                top2 = workArea.Top;
            }
            else if (top2 + this.Height > workArea.Bottom)
            {
                // When the form would run past the bottom, it flips above the anchor control: with
                // top 700, control height 20 and form height 320, top2 becomes 360, so the form
                // ends at 680, the control's top edge.
                top2 = top - this.Height - height;
            }
            this.Left = left;
            this.Top = top2;

            base.Show();
        }
        
        public void HideForm()
        {
            // Stops a pending debounced search so it does not fire while the form is hidden.
            m_SearchTimer.Stop();
            this.Hide();
        }

#endregion работа с формой - сохранение, закрытие

        private void SubjectPopupForm_Deactivate(object sender, EventArgs e)
        {
            // Hides the popup as soon as it loses activation, for example when the user clicks
            // elsewhere.
            HideForm();
        }

        public void SetSubjects(List<CPolicySubjectGroup> list)
        {
            // Only stores the reference; the tree is rebuilt from it on the next Prepare if the
            // cached one does not match.
            m_Subjects = list;
        }
    }
}
