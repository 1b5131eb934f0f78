/*
 * Edits which users control which other users through two side-by-side check-box lists that hold
 * the same users. Build loads the users and a controller-to-subordinates map from the server, then
 * derives the reverse map. Picking a user in either list selects that user in both lists, checks
 * its direct controllers on the left and its direct subordinates on the right. Each check change
 * updates both maps and marks the touched ids, and an idle-time pass grays users that are related
 * only indirectly. The button bar saves the marked entries, then either raises OnButtonClicked or
 * asks the server to reload rights.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Classes;

namespace galriTra.Admin.Rights.Sub
{
    /// <summary>
    /// The left list (List1) shows who controls the selected user, and the right list (List2) shows
    /// whom the selected user controls. Both lists are filled from the same users and sorted the
    /// same way, so row indexes line up between them.
    /// </summary>
    public class AdminRightsUserControl : System.Windows.Forms.UserControl, IClientControl, IAdminRightsSelectedUser
    {
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaCheckBoxList List1;
        private galriTra.Controls.lanvariaCheckBoxList List2;
        private galriTra.Controls.lanvariaLabel lblHeader;
        private galriTra.Controls.lanvariaLabel lblUsers1;
        private galriTra.Controls.lanvariaLabel lblUsers2;
        /// <summary>
        /// Raised with the pressed button's tag, only after the save button's Save succeeds.
        /// </summary>
        public event OnBP OnButtonClicked;

        /// <summary>
        /// User objects from the server; only CUserSimple entries become list items.
        /// </summary>
        private ArrayList m_Users = new ArrayList();
        /// <summary>
        /// Controller id mapped to an ArrayList of subordinate ids, as loaded from the server and
        /// then edited in place by UpdateChecked.
        /// </summary>
        private System.Collections.Hashtable m_Controls = new System.Collections.Hashtable();
        /// <summary>
        /// Reverse of m_Controls: subordinate id mapped to an ArrayList of controller ids. Build
        /// rebuilds it from m_Controls, and UpdateChecked keeps the two maps mirrored.
        /// </summary>
        private System.Collections.Hashtable m_Controlled = new System.Collections.Hashtable();

        /// <summary>
        /// User id mapped to its ItemInfo in List1. These two maps give direct lookup without
        /// scanning the lists.
        /// </summary>
        private System.Collections.Hashtable LeftItemInfoById = new System.Collections.Hashtable();
        private System.Collections.Hashtable RightItemInfoById = new System.Collections.Hashtable();

        /// <summary>
        /// Last user picked in either list; Guid.Empty means none.
        /// </summary>
        private Guid m_SelectedUser = Guid.Empty;

        /// <summary>
        /// Used as sets: each key is a controller id whose subordinate list changed since the last
        /// Build or successful Save. The stored value is always true and is never read.
        /// </summary>
        private System.Collections.Hashtable m_ModifiedControlers = new System.Collections.Hashtable();
        /// <summary>
        /// Same as m_ModifiedControlers, but keyed by subordinate ids whose controller lists
        /// changed.
        /// </summary>
        private System.Collections.Hashtable m_ModifiedSubordinates = new System.Collections.Hashtable();
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AdminRightsUserControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Replaces the designer's placeholder label texts with localized ones. Lang.Get takes
            // a key and fallback text.
            SetLanguage();
            string s = "";
            s = Lang.Get("cli.buttons.apply", "Применить");
            // Tag 1 is the apply button and tag 0 is the save button on F2.
            // ButtonBar_OnButtonPressed switches on these tags.
            ButtonBar.LeftButtons.Add(new ButtonProperty(s, "", Keys.None, 1));
            s = Lang.Get("cli.buttons.save", "Сохранить");
            ButtonBar.RightButtons.Add(new ButtonProperty(s, "F2", Keys.F2, 0));
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
            ButtonBar.ColorGroup = EColorGroup.Default;
            List1.UseColorGroup = true;
            List1.ColorGroup = EColorGroup.Default;
            List2.UseColorGroup = true;
            List2.ColorGroup = EColorGroup.Default;

            // Gray marks are recomputed from Application_Idle, not inside the check handlers.
            Application.Idle += new EventHandler(Application_Idle);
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
		
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            galriTra.Controls.ItemInfo itemInfo1 = new galriTra.Controls.ItemInfo();
            galriTra.Controls.ItemInfo itemInfo2 = new galriTra.Controls.ItemInfo();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.List1 = new galriTra.Controls.lanvariaCheckBoxList();
            this.List2 = new galriTra.Controls.lanvariaCheckBoxList();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.lblUsers1 = new galriTra.Controls.lanvariaLabel();
            this.lblUsers2 = new galriTra.Controls.lanvariaLabel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 461);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(776, 59);
            this.ButtonBar.TabIndex = 0;
            // 
            // List1
            // 
            this.List1.BlockCheckBoxes = false;
            this.List1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List1.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.List1.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.List1.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
            this.List1.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.List1.DisabledBackColor = System.Drawing.Color.White;
            this.List1.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.List1.FirstVisible = 0;
            this.List1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.List1.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
            this.List1.Location = new System.Drawing.Point(24, 36);
            this.List1.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List1.Name = "List1";
            this.List1.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List1.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
            this.List1.SelectedItem = itemInfo1;
            this.List1.ShowUpDown = false;
            this.List1.Size = new System.Drawing.Size(336, 376);
            this.List1.TabIndex = 1;
            this.List1.UseColorGroup = false;
            this.List1.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List1_ItemSelected);
            this.List1.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List1_ItemChecked);
            // 
            // List2
            // 
            this.List2.BlockCheckBoxes = false;
            this.List2.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List2.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.List2.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.List2.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
            this.List2.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
            this.List2.DisabledBackColor = System.Drawing.Color.White;
            this.List2.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.List2.FirstVisible = 0;
            this.List2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.List2.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
            this.List2.Location = new System.Drawing.Point(408, 36);
            this.List2.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List2.Name = "List2";
            this.List2.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.List2.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
            this.List2.SelectedItem = itemInfo2;
            this.List2.ShowUpDown = false;
            this.List2.Size = new System.Drawing.Size(336, 376);
            this.List2.TabIndex = 2;
            this.List2.UseColorGroup = false;
            this.List2.ItemSelected += new galriTra.Controls.DoOnItemSelected(this.List2_ItemSelected);
            this.List2.ItemChecked += new galriTra.Controls.DoOnItemChecked(this.List2_ItemChecked);
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.Location = new System.Drawing.Point(24, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(311, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "#Контролирование пользователями других пользователей:";
            // 
            // lblUsers1
            // 
            this.lblUsers1.AutoSize = true;
            this.lblUsers1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUsers1.ForeColor = System.Drawing.Color.Gray;
            this.lblUsers1.Location = new System.Drawing.Point(24, 424);
            this.lblUsers1.Name = "lblUsers1";
            this.lblUsers1.Size = new System.Drawing.Size(176, 13);
            this.lblUsers1.TabIndex = 4;
            this.lblUsers1.Text = "#Контролирующие пользователи";
            // 
            // lblUsers2
            // 
            this.lblUsers2.AutoSize = true;
            this.lblUsers2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUsers2.ForeColor = System.Drawing.Color.Gray;
            this.lblUsers2.Location = new System.Drawing.Point(408, 424);
            this.lblUsers2.Name = "lblUsers2";
            this.lblUsers2.Size = new System.Drawing.Size(172, 13);
            this.lblUsers2.TabIndex = 5;
            this.lblUsers2.Text = "#Подчиняющиеся пользователи";
            // 
            // AdminRightsUserControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.List2,
                                                                          this.List1,
                                                                          this.ButtonBar,
                                                                          this.lblHeader,
                                                                          this.lblUsers1,
                                                                          this.lblUsers2});
            this.Name = "AdminRightsUserControl";
            this.Size = new System.Drawing.Size(776, 520);
            this.Load += new System.EventHandler(this.AdminRightsSystemControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Key prefix shared by this control's localized label texts.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.rights.";

        private void SetLanguage()
        {
            this.lblHeader.Text = Lang.Get(m_LangPref + "labels.usrheader", "Контролирование пользователями других пользователей:");
            this.lblUsers1.Text = Lang.Get(m_LangPref + "labels.usrusers1", "Контролирующие пользователи");
            this.lblUsers2.Text = Lang.Get(m_LangPref + "labels.usrusers2", "Подчиняющиеся пользователи");				
        }

        /// <summary>
        /// Lays out the two lists as equal columns with a 16-pixel margin. For example, at 776x520
        /// with a 59-pixel button bar, List1 is (776-48)/2 = 364 wide, List2 starts at 364+32 = 396
        /// and is 776-48-364 = 364 wide, and both are 520-36-59-28 = 397 tall. The captions go 4
        /// pixels below, at y = 437.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            int p = 16;
            this.List1.Location = new Point(p, 36);
            this.List1.Size = new Size((this.Width - p * 3) / 2, this.Height - this.List1.Top - this.ButtonBar.Height - 28);
            this.List2.Location = new Point(this.List1.Width + p * 2, 36);
            // List2 takes whatever width remains after List1, so an odd leftover pixel from the
            // integer halving goes to List2.
            this.List2.Size = new Size(this.Width - p * 3 - this.List1.Width, this.Height - this.List2.Top - this.ButtonBar.Height - 28);
            this.lblHeader.Left = p;
            this.lblUsers1.Location = new Point(p, this.List1.Height + this.List1.Top + 4);
            this.lblUsers2.Location = new Point(this.List2.Left, this.List1.Height + this.List1.Top + 4);
            this.lblUsers1.Width = this.List1.Width;
            this.lblUsers2.Width = this.List1.Width;
            base.OnResize (e);
        }

        private bool m_Modified = false;

        public bool Modified
        {
            get
            {
                return m_Modified;
            }
            set
            {
                m_Modified = value;
            }
        }

        private int m_FirstVisibleRow = 0;

        private bool m_SaveFailed = false;
        
        /// <summary>
        /// Runs only when ClientStatic.BlockAdmin_Check passes. The pressed button is disabled and
        /// a wait cursor is shown for the duration. The finally block restores both even if Save or
        /// the reload throws.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            if (!ClientStatic.BlockAdmin_Check())
            {
                return;
            }

            Guid SavedCursor = ClientStatic.CursorSet(Cursors.WaitCursor);
		
            try
            {
                ButtonBar.ChangeButtonEnable(Tag, false);
                switch ((int)Tag)
                {
                    case 0:
                        // Save catches its own exceptions and reports them only through
                        // m_SaveFailed, so the flag has to be checked right after the call.
                        Save();
                        if (m_SaveFailed)
                        {
                            break;
                        }
                        if (this.OnButtonClicked != null)
                        {
                            this.OnButtonClicked(Tag);
                        }
                        break;
					
                    case 1:
                        Save();
                        if (m_SaveFailed)
                        {
                            break;
                        }
                        string ErrorString = "";
                        // Apply tag: after a successful save, the server reloads its rights from
                        // the database.
                        ClientStatic.Admin_ReloadServerFromDB(ESrvReloadDirection.srdRights, ref ErrorString);
                        break;
                }
            }
            finally
            {
                ButtonBar.ChangeButtonEnable(Tag, true);
                ClientStatic.CursorClear(SavedCursor);
            }
        }

        private void AdminRightsSystemControl_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Empties both lists and the id lookups so that the next Build reloads from the server.
        /// The modified-id sets are left for Build to clear.
        /// </summary>
        public void ClearLists()
        {
            this.List1.Items.Clear();
            this.List2.Items.Clear();
            this.LeftItemInfoById.Clear();
            this.RightItemInfoById.Clear();
        }

        /// <summary>
        /// Loads once. While List1 already has items it returns at once, so a refresh needs
        /// ClearLists first. It discards any unsaved marks, refills both lists with one item per
        /// CUserSimple, sorts them and selects the first user.
        /// </summary>
        public void Build()
        {
            if (this.DesignMode)
            {
                return;
            }
            if (this.List1.Items.Count != 0)
            {
                return;
            }
            this.List1.Items.Clear();
            this.List2.Items.Clear();
            this.m_ModifiedControlers.Clear();
            this.m_ModifiedSubordinates.Clear();
            this.LeftItemInfoById.Clear();
            this.RightItemInfoById.Clear();

            ItemInfo LeftItemInfo = new ItemInfo();
            ItemInfo RightItemInfo = new ItemInfo();

            m_Users = ClientStatic.CP.Admin_UserGroup_GetUserNamesAndGroupsDB();

            // Inverts the loaded map. For example, {A: [B, C]} yields m_Controlled {B: [A], C:
            // [A]}.
            m_Controls = ClientStatic.CP.Admin_UserGroup_GetUsersControlsDB();
            m_Controlled.Clear();
            foreach (System.Collections.DictionaryEntry item in m_Controls)
            {
                Guid id1 = (Guid)item.Key;
                ArrayList ControlledALfromDB = (ArrayList)item.Value;
                for (int i = 0; i < ControlledALfromDB.Count; i++)
                {
                    Guid id2 = (Guid)ControlledALfromDB[i];
                    ArrayList AL = m_Controlled[id2] as ArrayList;
                    if (AL == null)
                    {
                        AL = new ArrayList();
                        m_Controlled[id2] = AL;
                    }
                    AL.Add(id1);
                }
            }

            for (int i = 0; i < this.m_Users.Count; i++)
            {
                CUserSimple us = this.m_Users[i] as CUserSimple;
                if (us != null)
                {
                    LeftItemInfo = new ItemInfo();
                    LeftItemInfo.ID = us.Id;
                    LeftItemInfo.Text = us.Name;
                    RightItemInfo = new ItemInfo();
                    RightItemInfo.ID = us.Id;
                    RightItemInfo.Text = us.Name;
                    // The department name becomes the item's subtext only when it is neither null
                    // nor empty.
                    if (us.DepartmentName != null)
                    {
                        if (us.DepartmentName != "")
                        {
                            LeftItemInfo.SubText = us.DepartmentName;
                            RightItemInfo.SubText = us.DepartmentName;
                        }
                    }
                    this.List1.Items.Add(LeftItemInfo);
                    this.List2.Items.Add(RightItemInfo);

                    this.LeftItemInfoById[LeftItemInfo.ID] = LeftItemInfo;
                    this.RightItemInfoById[RightItemInfo.ID] = RightItemInfo;
                }
            }

            this.List1.Items.SortByName();
            this.List2.Items.SortByName();

            if (this.List1.Items.Count > 0)
            {
                // Selecting the first user checks and grays its relations straight away, so the
                // lists never show without a selected user.
                this.List1.SelectedItem = this.List1.Items[0];
                SelectInLists(this.List1.SelectedItem.ID);
            }
        }

        /// <summary>
        /// Sends only the edited relations. For each marked controller it sends that controller's
        /// full subordinate list, and for each marked subordinate its full controller list. Each
        /// list also gets its own key id added; the list is the one stored in the map, so that
        /// entry stays in memory as well. Only one of the two tables is sent: the controller-keyed
        /// one (flag true) when it is non-empty and no larger than the other, otherwise the
        /// subordinate-keyed one (flag false). For example, 1 controller and 3 subordinates marked
        /// sends the controller table.
        /// </summary>
        public void Save()
        {
            m_SaveFailed = false;
            try
            {
                // формируем массив измененных контролеров
                System.Collections.Hashtable Controlled = new System.Collections.Hashtable();
                foreach (System.Collections.DictionaryEntry item in this.LeftItemInfoById)
                {
                    Guid id1 = (Guid)item.Key;
                    if (this.m_ModifiedControlers.Contains(id1))
                    {
                        ArrayList ControlledAL = this.m_Controls[id1] as ArrayList;
                        if (ControlledAL == null)
                        {
                            ControlledAL = new ArrayList();
                        }
                        if (!ControlledAL.Contains(id1))
                        {
                            ControlledAL.Add(id1); //чтобы при сохранении не обнулить тех, для кого мы группа
                        }
                        Controlled[id1] = ControlledAL;
                    }
                }

                //формируем массив измененных подчиненных
                System.Collections.Hashtable Controled = new System.Collections.Hashtable();
                foreach (System.Collections.DictionaryEntry item in this.RightItemInfoById)
                {
                    Guid id2 = (Guid)item.Key;
                    if (this.m_ModifiedSubordinates.Contains(id2))
                    {
                        ArrayList ControlledAL = this.m_Controlled[id2] as ArrayList;
                        if (ControlledAL == null)
                        {
                            ControlledAL = new ArrayList();
                        }
                        if (!ControlledAL.Contains(id2))
                        {
                            ControlledAL.Add(id2); //чтобы при сохранении не обнулить тех, для кого мы группа
                        }
                        Controled[id2] = ControlledAL;
                    }
                }

                if (Controlled.Count > 0 && Controlled.Count <= Controled.Count)
                {
                    ClientStatic.CP.Admin_UserGroup_SaveControlled(Controlled, true);
                }
                else if (Controled.Count > 0)
                {
                    ClientStatic.CP.Admin_UserGroup_SaveControlled(Controled, false);
                }

                // The marks are cleared only after a successful send. On an exception they remain,
                // so the next Save retries them.
                this.m_ModifiedControlers.Clear();
                this.m_ModifiedSubordinates.Clear();
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
                m_SaveFailed = true;
            }
        }

        /// <summary>
        /// Shows the relations of user id. The id must be a key of both lookups, because the
        /// selected items are dereferenced without a null check. The user is checked and disabled
        /// in both lists so it cannot be related to itself. Direct controllers from m_Controlled
        /// are checked on the left, and direct subordinates from m_Controls on the right. Gray
        /// marks are then recomputed for the new set of checked items.
        /// </summary>
        private void SelectInLists(Guid id)
        {
            this.List1.EmptyAll();
            this.List2.EmptyAll();

            this.List1.SelectedItem = this.LeftItemInfoById[id] as ItemInfo;
            this.List2.SelectedItem = this.RightItemInfoById[id] as ItemInfo;

            this.List1.SelectedItem.Checked = true;
            this.List2.SelectedItem.Checked = true;

            this.List1.EnableAll();
            this.List2.EnableAll();

            this.List1.SelectedItem.Enabled = false;
            this.List2.SelectedItem.Enabled = false;

            ArrayList AL1 = this.m_Controlled[id] as ArrayList;
            if (AL1 == null)
            {
                AL1 = new ArrayList();
            }
            for (int i = 0; i < AL1.Count; i++)
            {
                Guid g1 = (Guid)AL1[i];
                ItemInfo I1 = this.LeftItemInfoById[g1] as ItemInfo;
                if (I1 != null)
                {
                    I1.Checked = true;
                }
            }
            ArrayList AL2 = this.m_Controls[id] as ArrayList;
            if (AL2 == null)
            {
                AL2 = new ArrayList();
            }
            for (int i = 0; i < AL2.Count; i++)
            {
                Guid g2 = (Guid)AL2[i];
                ItemInfo I2 = this.RightItemInfoById[g2] as ItemInfo;
                if (I2 != null)
                {
                    I2.Checked = true;
                }
            }

            GrayControlsMe();
            GrayControlledByMe();

            this.List1.Redraw();
            this.List2.Redraw();
        }

        /// <summary>
        /// Grays, in List1, every user that controls a checked user directly or through a chain.
        /// For example, with A controlling B and B controlling selected C, both B and A are grayed,
        /// since C itself is checked.
        /// </summary>
        private void GrayControlsMe()
        {
            List1.DegrayAll();
            foreach (System.Collections.DictionaryEntry item in this.LeftItemInfoById)
            {
                Guid id = (Guid)item.Key;
                ItemInfo II = item.Value as ItemInfo;
                if (II != null)
                {
                    if (II.Checked == true)
                    {
                        DoGrayControlsMe(id);
                    }
                }
            }
            List1.Redraw();
        }

        private void DoGrayControlsMe(Guid id)
        {
            ArrayList L2 = this.m_Controlled[id] as ArrayList;
            if (L2 == null)
            {
                L2 = new ArrayList();
            }
            for (int i = 0; i < L2.Count; i++)
            {
                Guid gg = (Guid)L2[i];
                ItemInfo I2 = this.LeftItemInfoById[gg] as ItemInfo;
                if (I2 != null)
                {
                    // Recursion stops at users that are already gray, so a cycle of controllers
                    // cannot loop forever.
                    if (I2.Gray == false)
                    {
                        I2.Gray = true;
                        DoGrayControlsMe(gg);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of GrayControlsMe for List2: grays every user controlled, directly or through a
        /// chain, by a checked user, following m_Controls.
        /// </summary>
        private void GrayControlledByMe()
        {
            List2.DegrayAll();
            foreach (System.Collections.DictionaryEntry item in this.RightItemInfoById)
            {
                Guid id = (Guid)item.Key;
                ItemInfo II = item.Value as ItemInfo;
                if (II != null)
                {
                    if (II.Checked == true)
                    {
                        DoGrayControlledByMe(id);
                    }
                }
            }
            List2.Redraw();
        }

        private void DoGrayControlledByMe(Guid id)
        {
            ArrayList L1 = this.m_Controls[id] as ArrayList;
            if (L1 == null)
            {
                L1 = new ArrayList();
            }
            for (int i = 0; i < L1.Count; i++)
            {
                Guid gg = (Guid)L1[i];
                ItemInfo I2 = this.RightItemInfoById[gg] as ItemInfo;
                if (I2 != null)
                {
                    if (I2.Gray == false)
                    {
                        I2.Gray = true;
                        DoGrayControlledByMe(gg);
                    }
                }
            }
        }

        /// <summary>
        /// Setting a non-empty id that is in List1 selects it, scrolls it into view and runs the
        /// same handling as a click. An id that is not found only updates the stored value.
        /// </summary>
        public Guid SelectedUser
        {
            get { return m_SelectedUser; }
            set 
            { 
                m_SelectedUser = value;
                if (m_SelectedUser!= Guid.Empty)
                {
                    for (int i = 0; i < this.List1.Items.Count; i++)
                    {
                        ItemInfo II = List1.Items[i];
                        if (II.ID == m_SelectedUser)
                        {
                            List1.SelectedItem = II;
                            List1.MakeSelectedVisible();
                            List1_ItemSelected(II);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies List1's scroll position to List2 so the same rows stay aligned, then shows the
        /// picked user's relations.
        /// </summary>
        private void List1_ItemSelected(ItemInfo item)
        {
            this.m_SelectedUser = item.ID;
            this.m_FirstVisibleRow = this.List1.FirstVisible;
            this.List2.FirstVisible = this.m_FirstVisibleRow;
            SelectInLists(item.ID);
        }

        /// <summary>
        /// Same as List1_ItemSelected with the roles of the lists swapped.
        /// </summary>
        private void List2_ItemSelected(ItemInfo item)
        {
            this.m_SelectedUser = item.ID;
            this.m_FirstVisibleRow = this.List2.FirstVisible;
            this.List1.FirstVisible = this.m_FirstVisibleRow;
            SelectInLists(item.ID);
        }

        /// <summary>
        /// Records that g1 controls g2 (Value true) or no longer does (false). Both directions of
        /// the relation are updated in the two maps, and both ids are marked modified even on
        /// removal. The Contains checks prevent duplicate entries. Remove does nothing when the id
        /// is absent.
        /// </summary>
        private void UpdateChecked(Guid g1, Guid g2, bool Value)
        {
            ArrayList subordinates = m_Controls[g1] as ArrayList;
            if (subordinates == null)
            {
                subordinates = new ArrayList();
                m_Controls[g1] = subordinates;
            }
            m_ModifiedControlers[g1] = true;
            ArrayList controllers = m_Controlled[g2] as ArrayList;
            if (controllers == null)
            {
                controllers = new ArrayList();
                m_Controlled[g2] = controllers;
            }
            m_ModifiedSubordinates[g2] = true;

            if (Value == true)
            {
                if (subordinates.Contains(g2) == false)
                {
                    subordinates.Add(g2);
                }
                if (controllers.Contains(g1) == false)
                {
                    controllers.Add(g1);
                }
            }
            else
            {
                subordinates.Remove(g2);
                controllers.Remove(g1);
            }
            this.Modified = true;
        }

        /// <summary>
        /// A left-list check means the checked user controls the selected user. SelectInLists keeps
        /// List2's selection equal to List1's.
        /// </summary>
        private void List1_ItemChecked(ItemInfo item, bool Value)
        {
            Guid g1 = item.ID;
            Guid g2 = List2.SelectedItem.ID;
            UpdateChecked(g1, g2, Value);
            // Defers the gray recomputation to the next idle pass.
            this.InvalidGray = true;
        }

        /// <summary>
        /// A right-list check means the selected user controls the checked user.
        /// </summary>
        private void List2_ItemChecked(ItemInfo item, bool Value)
        {
            Guid g1 = List1.SelectedItem.ID;
            Guid g2 = item.ID;
            UpdateChecked(g1, g2, Value);
            this.InvalidGray = true;
        }

        /// <summary>
        /// Negative values are ignored. Accepted values scroll both lists to the same first row.
        /// </summary>
        public int FirstVisibleRow
        {
            get
            {
                return m_FirstVisibleRow;
            }
            set
            {
                if (value > -1)
                {
                    m_FirstVisibleRow = value;
                    this.List1.FirstVisible = value;
                    this.List2.FirstVisible = value;
                }
            }
        }

        /// <summary>
        /// Set by the check handlers and cleared by Application_Idle once the gray marks are
        /// rebuilt.
        /// </summary>
        private bool InvalidGray = false;

        /// <summary>
        /// Collects several check changes into a single gray recomputation per idle period.
        /// </summary>
        private void Application_Idle(object sender, System.EventArgs e)
        {
            if (this.InvalidGray)
            {
                this.InvalidGray = false;
                GrayControlsMe();
                GrayControlledByMe();
            }
        }

        #region IClientControl Members

        public void ClientShow()
        {
        }



        public void ClientHide()
        {
        }

        #endregion
    }
}
