/*
 * Edits who may see a menu item. A two-entry combo box picks the mode: visible to all users except
 * the checked ones, or visible only to the checked ones. A checklist of every user holds those
 * exceptions. The host fills the checklist by assigning NegativeUsers and reads it back through
 * the same property, and it reads the mode through DefaultVisibleAll. The button bar's Save and
 * Cancel buttons raise SaveChanges or CancelChanges, so committing or discarding is left to
 * subscribers. Changing the mode swaps the grey note under the exceptions label between access
 * denied and access open.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.UI;
using galriTra.Controls;
using CProperties = galriTra.Controls.CProperties;

namespace galriTra.Admin.Plugins.SubControls
{
    public class MenuEditRightsControl : UserControl
    {
        /// <summary>
        /// Key prefix shared by SetLanguage and the mode-change handler for their localized texts.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.plugins.";
        private MethodInvoker m_SaveChanges;
        private MethodInvoker m_CancelChanges;
        private Container components;
        private lanvariaLabel lblInfo;
        private lanvariaLabel lblHeader;
        private lanvariaLabel lblExcept;
        private lanvariaLabel lblExceptDescr;
        private lanvariaCheckBoxList lstUsers;
        private lanvariaButtonBar ButtonBar;
        private lanvariaComboBox2 cbSharedMode;
        private EColorGroup m_ColorGroup = EColorGroup.cgAdmin;

        public event MethodInvoker SaveChanges
        {
            // Compare-exchange loop so that concurrent subscriptions cannot overwrite each other.
            // If the field changed between the read and the swap, the loop retries with the newer
            // delegate list.
            add
            {
                MethodInvoker current = this.m_SaveChanges;
                MethodInvoker expected;
                do
                {
                    expected = current;
                    MethodInvoker updated = (MethodInvoker) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<MethodInvoker>(ref this.m_SaveChanges, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                MethodInvoker current = this.m_SaveChanges;
                MethodInvoker expected;
                do
                {
                    expected = current;
                    MethodInvoker updated = (MethodInvoker) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<MethodInvoker>(ref this.m_SaveChanges, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same lock-free add/remove pattern as SaveChanges, over m_CancelChanges.
        /// </summary>
        public event MethodInvoker CancelChanges
        {
            add
            {
                MethodInvoker current = this.m_CancelChanges;
                MethodInvoker expected;
                do
                {
                    expected = current;
                    MethodInvoker updated = (MethodInvoker) Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<MethodInvoker>(ref this.m_CancelChanges, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                MethodInvoker current = this.m_CancelChanges;
                MethodInvoker expected;
                do
                {
                    expected = current;
                    MethodInvoker updated = (MethodInvoker) Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<MethodInvoker>(ref this.m_CancelChanges, updated, expected);
                }
                while (current != expected);
            }
        }

        public ArrayList NegativeUsers
        {
            get
            {
                // Collects the ids of the checked users in list order. The result is empty if
                // nothing is checked or the list was never filled.
                ArrayList ids = new ArrayList();
                for (int index = 0; index < this.lstUsers.Items.Count; ++index)
                {
                    ItemInfo itemInfo = this.lstUsers.Items[index];
                    if (itemInfo.Checked)
                        ids.Add(itemInfo.ID);
                }
                return ids;
            }
            set
            {
                // Every element of value must be a Guid, or the cast throws. The Hashtable serves
                // as a set, so duplicate ids collapse.
                Hashtable wantedIds = new Hashtable();
                for (int index = 0; index < value.Count; ++index)
                {
                    Guid guid = (Guid)value[index];
                    wantedIds[guid] = true;
                }
                // The list is rebuilt from the full user list, not from value. Ids that match no
                // user are dropped, so reading the property back can return fewer ids than were
                // assigned.
                GuidStringItemCollection allUsers = ClientStatic.CP.Info_GetAllUsersGS();
                ArrayList users = new ArrayList(allUsers);
                // ArrayList.Sort uses the elements' own IComparable ordering.
                users.Sort();
                this.lstUsers.Items.Clear();
                for (int index = 0; index < users.Count; ++index)
                {
                    CGuidString user = users[index] as CGuidString;
                    ItemInfo itemInfo = new ItemInfo();
                    itemInfo.ID = user.Id;
                    itemInfo.Text = user.Name;
                    itemInfo.Object = user;
                    itemInfo.Checked = wantedIds.Contains(user.Id);
                    this.lstUsers.Items.Add(itemInfo);
                }
                // Repaints once, after the whole batch of items has been added.
                this.lstUsers.Redraw();
            }
        }

        public bool DefaultVisibleAll
        {
            // Index 0 is the "visible to all except checked" entry added first in SetLanguage. Any
            // other index, including -1, reads as false.
            get
            {
                return this.cbSharedMode.SelectedIndex == 0;
            }
            set
            {
                if (value)
                    this.cbSharedMode.SelectedIndex = 0;
                else
                    this.cbSharedMode.SelectedIndex = 1;
            }
        }

        public MenuEditRightsControl()
        {
            this.InitializeComponent();
            // Must run after InitializeComponent, because it replaces the '#' placeholder texts
            // and fills the combo box, leaving the default mode at visible to all.
            this.SetLanguage();
            string saveText = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
            // The trailing 1 and 2 are the tags that ButtonBar_OnButtonPressed switches on to
            // choose save or cancel.
            this.ButtonBar.RightButtons.Add(new ButtonProperty(saveText, "F2", Keys.F2, 1));
            string cancelText = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(cancelText, "Esc", Keys.Escape, 2));
            // The admin colour group is applied here because InitializeComponent sets ColorGroup
            // to 0 and turns UseColorGroup off.
            this.ButtonBar.ColorGroup = this.m_ColorGroup;
            this.lstUsers.UseColorGroup = true;
            this.lstUsers.ColorGroup = this.m_ColorGroup;
            this.cbSharedMode.UseColorGroup = true;
            this.cbSharedMode.ColorGroup = this.m_ColorGroup;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the child controls and wires the button, mode-change and resize
        /// handlers. The label texts set here are placeholders that SetLanguage overwrites.
        /// </summary>
        private void InitializeComponent()
        {
            ItemInfo itemInfo = new ItemInfo();
            this.ButtonBar = new lanvariaButtonBar();
            this.lblInfo = new lanvariaLabel();
            this.lblHeader = new lanvariaLabel();
            this.lstUsers = new lanvariaCheckBoxList();
            this.lblExcept = new lanvariaLabel();
            this.lblExceptDescr = new lanvariaLabel();
            this.cbSharedMode = new lanvariaComboBox2();
            this.SuspendLayout();
            this.ButtonBar.BackColor = Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = (EColorGroup)0;
            this.ButtonBar.Dock = DockStyle.Bottom;
            this.ButtonBar.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.ButtonBar.Location = new Point(0, 349);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.ButtonBar.Size = new Size(608, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblInfo.Location = new Point(16, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(164, 13);
            this.lblInfo.TabIndex = 2;
            this.lblInfo.Text = "#Разграничение прав доступа:";
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblHeader.ForeColor = Color.Gray;
            this.lblHeader.Location = new Point(24, 43);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new Size(180, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "#Открытый доступ по умолчанию:";
            this.lstUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstUsers.BlockCheckBoxes = false;
            this.lstUsers.BorderColor = Color.FromArgb(120, 133, 144);
            this.lstUsers.ColorGroup = (EColorGroup)0;
            this.lstUsers.ColorScrollArrow = Color.FromArgb(220, 235, 240);
            this.lstUsers.ColorScrollBar = Color.FromArgb(195, 202, 208);
            this.lstUsers.ColorScrollEmpty = Color.FromArgb(220, 235, 240);
            this.lstUsers.DisabledBackColor = Color.White;
            this.lstUsers.DisabledColor = Color.FromArgb(248, 249, 250);
            this.lstUsers.FirstVisible = 0;
            this.lstUsers.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lstUsers.GrayColor = Color.FromArgb(234, 238, 242);
            this.lstUsers.Location = new Point(216, 80);
            this.lstUsers.MarkColor = Color.FromArgb(120, 133, 144);
            this.lstUsers.Name = "lstUsers";
            this.lstUsers.RectColor = Color.FromArgb(120, 133, 144);
            this.lstUsers.SelColor = Color.FromArgb(185, 197, 207);
            this.lstUsers.SelectedItem = itemInfo;
            this.lstUsers.ShowUpDown = false;
            this.lstUsers.Size = new Size(376, 261);
            this.lstUsers.TabIndex = 4;
            this.lstUsers.UseColorGroup = false;
            this.lblExcept.AutoSize = true;
            this.lblExcept.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblExcept.ForeColor = Color.Gray;
            this.lblExcept.Location = new Point(24, 83);
            this.lblExcept.Name = "lblExcept";
            this.lblExcept.Size = new Size(165, 13);
            this.lblExcept.TabIndex = 3;
            this.lblExcept.Text = "#Исключения для отмеченных:";
            this.lblExceptDescr.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblExceptDescr.ForeColor = Color.Gray;
            this.lblExceptDescr.Location = new Point(24, 99);
            this.lblExceptDescr.Name = "lblExceptDescr";
            this.lblExceptDescr.Size = new Size(176, 72);
            this.lblExceptDescr.TabIndex = 3;
            this.lblExceptDescr.Text = "#(доступ закрыт)";
            this.cbSharedMode.BorderColor = Color.FromArgb(152, 192, 109);
            ControlButton controlButton = new ControlButton();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(MenuEditRightsControl));
            controlButton.ButtonDown = (Bitmap)componentResourceManager.GetObject("controlButton1.ButtonDown");
            controlButton.ButtonHover = (Bitmap)componentResourceManager.GetObject("controlButton1.ButtonHover");
            controlButton.ButtonUp = (Bitmap)componentResourceManager.GetObject("controlButton1.ButtonUp");
            controlButton.Width = 16;
            this.cbSharedMode.ButtonRight = controlButton;
            this.cbSharedMode.DisabledBackColor = Color.Empty;
            this.cbSharedMode.DisabledBorderColor = Color.Empty;
            this.cbSharedMode.DisabledForeColor = Color.Empty;
            this.cbSharedMode.EditValue = (object)"";
            this.cbSharedMode.ForeColor = Color.Black;
            this.cbSharedMode.HighLightColor = Color.FromArgb(204, 223, 183);
            this.cbSharedMode.Location = new Point(216, 40);
            this.cbSharedMode.MainColor = Color.FromArgb(152, 192, 109);
            this.cbSharedMode.Name = "cbSharedMode";
            this.cbSharedMode.ReadOnly = true;
            this.cbSharedMode.SelectedIndex = -1;
            this.cbSharedMode.SelectedItem = (object)null;
            this.cbSharedMode.SelectedText = "";
            this.cbSharedMode.SelectionLength = 0;
            this.cbSharedMode.SelectionStart = 0;
            this.cbSharedMode.Size = new Size(272, 19);
            this.cbSharedMode.TabIndex = 5;
            this.cbSharedMode.UseLeftDots = false;
            this.cbSharedMode.ViewOnly = true;
            this.cbSharedMode.SelectedIndexChanged += new EventHandler(this.cbSharedMode_SelectedIndexChanged);
            this.BackColor = Color.White;
            this.Controls.Add((Control)this.cbSharedMode);
            this.Controls.Add((Control)this.lstUsers);
            this.Controls.Add((Control)this.lblHeader);
            this.Controls.Add((Control)this.lblInfo);
            this.Controls.Add((Control)this.ButtonBar);
            this.Controls.Add((Control)this.lblExcept);
            this.Controls.Add((Control)this.lblExceptDescr);
            this.Name = "MenuEditRightsControl";
            this.Size = new Size(608, 408);
            this.SizeChanged += new EventHandler(this.MenuEditRightsControl_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void SetLanguage()
        {
            this.lblInfo.Text = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.mrights", "Разграничение прав доступа:");
            this.lblHeader.Text = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.mfreeaccess", "Открытый доступ по умолчанию:");
            this.lblExcept.Text = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.melimination", "Исключения для отмеченных:");
            this.lblExceptDescr.Text = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.maccessdenied", "(доступ закрыт)");
            // Clearing first keeps a repeat call from duplicating the two entries, whose order
            // fixes the meaning of indexes 0 and 1.
            this.cbSharedMode.Properties.Items.Clear();
            this.cbSharedMode.Properties.Items.Add(lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.mitmallexcept", "Виден всем пользователям, кроме отмеченных"));
            this.cbSharedMode.Properties.Items.Add(lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.mitmset", "Виден только отмеченным пользователям"));
            this.cbSharedMode.SelectedIndex = 0;
        }

        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Tag is unboxed to int. Tags other than 1 or 2 do nothing, and nothing happens if no
            // one subscribed.
            switch ((int)Tag)
            {
                case 1:
                    if (this.m_SaveChanges == null)
                        break;
                    this.m_SaveChanges();
                    break;
                case 2:
                    if (this.m_CancelChanges == null)
                        break;
                    this.m_CancelChanges();
                    break;
            }
        }

        private void cbSharedMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            string deniedText = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.maccessdenied", "(доступ закрыт)");
            string freeText = lanvaria.Objects.Lang.Get(MenuEditRightsControl.m_LangPref + "labels.maccessfree", "(доступ открыт)");
            // Under mode 0 the checked users are denied access, and under mode 1 they are granted
            // it. An index of -1 leaves the note as it was.
            switch (this.cbSharedMode.SelectedIndex)
            {
                case 0:
                    this.lblExceptDescr.Text = deniedText;
                    break;
                case 1:
                    this.lblExceptDescr.Text = freeText;
                    break;
            }
        }

        private void MenuEditRightsControl_SizeChanged(object sender, EventArgs e)
        {
            // Keeps a 16-pixel right margin and caps the combo box at 304 pixels. At the designed
            // width of 608 with Left at 216, room is 392 and the width is 304. At 400, room is 184
            // and the width becomes 168. At 250, room is 34, so 18 ≤ 30 and the width is left
            // unchanged.
            int room = this.Width - this.cbSharedMode.Left;
            if (room - 16 <= 30)
                return;
            if (room - 16 < 304)
                this.cbSharedMode.Width = this.Width - this.cbSharedMode.Left - 16;
            else
                this.cbSharedMode.Width = 304;
        }
    }
}
