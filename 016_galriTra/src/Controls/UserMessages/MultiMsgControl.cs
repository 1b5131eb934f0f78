/*
 * Shows a message editor beside a checkable list of the other users, so that one message can be
 * written for several recipients. The constructor builds the layout, localizes the labels, and
 * then applies the shared font and colors. ReloadUsers fills the list from ClientStatic.CP, at
 * most once every ten minutes. SelectedUsers reads or sets which users are checked, by their IDs.
 * The draft is read and written through EditorText, and the history members of IMessagePage have
 * empty bodies here.
 */
using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls.UserMessages
{
    public class MultiMsgControl : UserControl, IMessagePage
    {
        private Panel PanelUsers;
        private Splitter splitter1;
        private Panel PanelEditor;
        private lanvariaLabel lblYourMessage;
        private OMultilineEditor MessageEditor;
        private lanvariaCheckBoxList BoxUsers;
        private lanvariaLabel lblUsers;
        private Container components = null;
        /// <summary>
        /// Prefix for the Lang keys; SetLanguage appends each label's key name to it.
        /// </summary>
        private string m_LangPref = "cli.controls.usermessages.";
        /// <summary>
        /// Time of the last user-list load; starting at MinValue makes the first ReloadUsers call
        /// always load.
        /// </summary>
        private DateTime m_LastLoaded = DateTime.MinValue;
        public MultiMsgControl()
        {
            // The labels must exist before SetLanguage writes their text.
            this.InitializeComponent();
            this.SetLanguage();
            // This is set before SetColors because SetColors copies this font into the editor.
            this.Font = CGraphic.GetFontInPixel(11f);
            this.SetColors();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.PanelUsers = new Panel();
            this.splitter1 = new Splitter();
            this.PanelEditor = new Panel();
            this.lblYourMessage = new lanvariaLabel();
            this.MessageEditor = new OMultilineEditor();
            this.BoxUsers = new lanvariaCheckBoxList();
            this.lblUsers = new lanvariaLabel();
            this.PanelUsers.SuspendLayout();
            this.PanelEditor.SuspendLayout();
            this.SuspendLayout();
            this.PanelUsers.Controls.Add((Control)this.lblUsers);
            this.PanelUsers.Controls.Add((Control)this.BoxUsers);
            this.PanelUsers.Dock = DockStyle.Right;
            this.PanelUsers.Location = new Point(320, 0);
            this.PanelUsers.Name = "PanelUsers";
            this.PanelUsers.Size = new Size(200, 336);
            this.PanelUsers.TabIndex = 0;
            this.splitter1.Dock = DockStyle.Right;
            this.splitter1.Location = new Point(317, 0);
            this.splitter1.MinExtra = 200;
            this.splitter1.MinSize = 70;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(3, 336);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            this.splitter1.Paint += new PaintEventHandler(this.splitter1_Paint);
            this.PanelEditor.Controls.Add((Control)this.lblYourMessage);
            this.PanelEditor.Controls.Add((Control)this.MessageEditor);
            this.PanelEditor.Dock = DockStyle.Fill;
            this.PanelEditor.Location = new Point(0, 0);
            this.PanelEditor.Name = "PanelEditor";
            this.PanelEditor.Size = new Size(317, 336);
            this.PanelEditor.TabIndex = 2;
            this.lblYourMessage.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblYourMessage.Location = new Point(16, 8);
            this.lblYourMessage.Name = "lblYourMessage";
            this.lblYourMessage.Size = new Size(128, 16);
            this.lblYourMessage.TabIndex = 8;
            this.lblYourMessage.Text = "#Ваше сообщение:";
            this.MessageEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.MessageEditor.MultilineText = "";
            this.MessageEditor.Location = new Point(16, 28);
            this.MessageEditor.BorderColor = Color.RoyalBlue;
            this.MessageEditor.Name = "MessageEditor";
            this.MessageEditor.AcceptTab = true;
            this.MessageEditor.BackColor = Color.White;
            this.MessageEditor.BorderColor = Color.RoyalBlue;
            this.MessageEditor.Font = new Font("Courier New", 13.33333f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.MessageEditor.Size = new Size(296, 300);
            this.MessageEditor.TabIndex = 7;
            this.MessageEditor.Tag = (object)"";
            this.BoxUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.BoxUsers.BlockCheckBoxes = false;
            this.BoxUsers.BorderColor = Color.FromArgb(23, 108, 167);
            this.BoxUsers.ColorGroup = EColorGroup.cgCommon;
            this.BoxUsers.ColorScrollArrow = Color.FromArgb(220, 235, 240);
            this.BoxUsers.ColorScrollBar = Color.FromArgb(195, 202, 208);
            this.BoxUsers.ColorScrollEmpty = Color.FromArgb(220, 235, 240);
            this.BoxUsers.DisabledBackColor = Color.White;
            this.BoxUsers.DisabledColor = Color.FromArgb(220, 235, 240);
            this.BoxUsers.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.BoxUsers.GrayColor = Color.FromArgb(220, 220, 220);
            this.BoxUsers.Location = new Point(8, 28);
            this.BoxUsers.MarkColor = Color.FromArgb(23, 108, 167);
            this.BoxUsers.Name = "BoxUsers";
            this.BoxUsers.RectColor = Color.FromArgb(23, 108, 167);
            this.BoxUsers.SelColor = Color.FromArgb(236, 238, 243);
            this.BoxUsers.ShowUpDown = false;
            this.BoxUsers.Size = new Size(176, 300);
            this.BoxUsers.TabIndex = 0;
            this.BoxUsers.UseColorGroup = true;
            this.lblUsers.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblUsers.Location = new Point(8, 8);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new Size(128, 16);
            this.lblUsers.TabIndex = 9;
            this.lblUsers.Text = "#Пользователи:";
            this.BackColor = Color.White;
            this.Controls.Add((Control)this.PanelEditor);
            this.Controls.Add((Control)this.splitter1);
            this.Controls.Add((Control)this.PanelUsers);
            this.Name = "MultiMsgControl";
            this.Size = new Size(520, 336);
            this.PanelUsers.ResumeLayout(false);
            this.PanelEditor.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private void SetLanguage()
        {
            this.lblYourMessage.Text = Lang.Get(this.m_LangPref + "LblMessage", "Ваше сообщение:");
            this.lblUsers.Text = Lang.Get(this.m_LangPref + "LblUsers", "Пользователи:");
        }
        private void SetColors()
        {
            this.BoxUsers.UseColorGroup = true;
            this.BoxUsers.ColorGroup = EColorGroup.cgCommon;
            this.MessageEditor.BorderColor = ClientColors.c_MainColor[4];
            this.MessageEditor.Font = this.Font;
        }
        public string EditorText
        {
            get
            {
                return this.MessageEditor.MultilineText;
            }
            set
            {
                this.MessageEditor.MultilineText = value;
            }
        }
        public void FocusEditor()
        {
            this.MessageEditor.Focus();
        }
        /// <summary>
        /// Only the editor scrolls here: the caret moves to the end of its text and the last line
        /// is brought into view. With false the call does nothing.
        /// </summary>
        public void ScrollDown(bool updatesendbox)
        {
            if (!updatesendbox)
                return;
            this.MessageEditor.SelectionStart = this.MessageEditor.MultilineText.Length;
            this.MessageEditor.SelectionLength = 0;
            this.MessageEditor.ScrollToView();
        }
        public event MethodInvoker OnSend;
        public event MethodInvoker OnCall;
        public void ClearHistory()
        {
        }
        public void AddHistoryText(CUserMessage msg)
        {
        }
        /// <summary>
        /// Draws a dotted vertical line on the splitter that spans the same height as the editor.
        /// </summary>
        private void splitter1_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.Gray, 1f);
            pen.DashStyle = DashStyle.Dot;
            e.Graphics.DrawLine(pen, 2, this.MessageEditor.Top, 2, this.MessageEditor.Bottom);
            pen.Dispose();
        }
        /// <summary>
        /// Returns early if the last load was under ten minutes ago: after a load at 12:00, a call
        /// at 12:09 returns and a call at 12:10 reloads. A reload clears the list, so every check
        /// mark is lost and all items start unchecked.
        /// </summary>
        public void ReloadUsers()
        {
            if ((DateTime.Now - this.m_LastLoaded).TotalMinutes < 10.0)
                return;
            this.m_LastLoaded = DateTime.Now;
            this.BoxUsers.Items.Clear();
            lanvaria.Objects.GuidStringItemCollection guidStringItemCollection = ClientStatic.CP.Info_GetAllUsersGS();
            guidStringItemCollection.Sort();
            for (int index = 0; index < guidStringItemCollection.Count; ++index)
            {
                lanvaria.Objects.CGuidString cguidString = guidStringItemCollection[index];
                // The signed-in user is left out of the list.
                if (cguidString.Id != ClientStatic.User.ID)
                {
                    ItemInfo itemInfo = new ItemInfo();
                    itemInfo.ID = cguidString.Id;
                    itemInfo.Text = cguidString.Name;
                    itemInfo.Selected = false;
                    itemInfo.SubText = "";
                    this.BoxUsers.Items.Add(itemInfo);
                }
            }
            this.BoxUsers.Redraw();
        }
        /// <summary>
        /// Gets the IDs of the checked users in list order. The setter checks exactly the items
        /// whose ID is in the given list and unchecks all the others, so the value must not be
        /// null. IDs that match no item are ignored.
        /// </summary>
        public ArrayList SelectedUsers
        {
            get
            {
                ArrayList ids = new ArrayList();
                for (int index = 0; index < this.BoxUsers.Items.Count; ++index)
                {
                    ItemInfo itemInfo = this.BoxUsers.Items[index];
                    if (itemInfo.Checked)
                        ids.Add(itemInfo.ID);
                }
                return ids;
            }
            set
            {
                for (int i = 0; i < this.BoxUsers.Items.Count; i++)
                {
                    ItemInfo item = BoxUsers.Items[i];
                    item.Checked = value.Contains(item.ID);
                }
                this.BoxUsers.Redraw();
            }
        }
    }
}
