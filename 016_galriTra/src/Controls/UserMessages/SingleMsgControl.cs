/*
 * Shows one conversation: a read-only rich-text history sits above a splitter, and an edit panel
 * holds the message box and the Send and Call buttons. AddHistoryText appends each message as
 * colored RTF runs, and ScrollDown and JalridorKostil move the history to its end. The buttons
 * forward their clicks to the OnSend and OnCall events for the owner to handle. The owner reads
 * and replaces the draft through EditorText and can hide the whole edit panel with
 * SetEditorVisible.
 */
using lanvaria;
using lanvaria.Objects;
using lanvaria.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls.UserMessages
{
    public class SingleMsgControl : UserControl, IMessagePage
    {
        private Panel PanelHistory;
        private lanvariaRichEdit MessageHistory;
        private lanvariaLabel lblHistory;
        private Splitter splitter1;
        private Panel PanelEdit;
        private lanvariaLabel lblYourMessage;
        private lanvariaButton BtnSend;
        private OMultilineEditor MessageEditor;
        private lanvariaButton BtnCall;
        private Container components = null;
        private string m_LangPref = "cli.controls.usermessages.";
        public SingleMsgControl()
        {
            this.InitializeComponent();
            this.Font = this.Font;
            this.SetLanguage();
            // This is set before SetColors because SetColors copies this font into both the
            // history and the editor.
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
            this.PanelHistory = new Panel();
            this.MessageHistory = new lanvariaRichEdit();
            this.lblHistory = new lanvariaLabel();
            this.splitter1 = new Splitter();
            this.PanelEdit = new Panel();
            this.lblYourMessage = new lanvariaLabel();
            this.BtnSend = new lanvariaButton();
            this.MessageEditor = new OMultilineEditor();
            this.BtnCall = new lanvariaButton();
            this.PanelHistory.SuspendLayout();
            this.PanelEdit.SuspendLayout();
            this.SuspendLayout();
            this.PanelHistory.Controls.Add((Control)this.MessageHistory);
            this.PanelHistory.Controls.Add((Control)this.lblHistory);
            this.PanelHistory.Dock = DockStyle.Fill;
            this.PanelHistory.Location = new Point(0, 0);
            this.PanelHistory.Name = "PanelHistory";
            this.PanelHistory.Size = new Size(560, 217);
            this.PanelHistory.TabIndex = 5;
            this.MessageHistory.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.MessageHistory.BackColor = Color.Blue;
            this.MessageHistory.ColorGroup = EColorGroup.cgOffice;
            this.MessageHistory.Location = new Point(16, 36);
            this.MessageHistory.MainColor = Color.Blue;
            this.MessageHistory.Name = "MessageHistory";
            this.MessageHistory.Size = new Size(526, 174);
            this.MessageHistory.TabIndex = 8;
            this.MessageHistory.UseColorGroup = true;
            this.lblHistory.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblHistory.Location = new Point(16, 16);
            this.lblHistory.Name = "lblHistory";
            this.lblHistory.Size = new Size(168, 16);
            this.lblHistory.TabIndex = 7;
            this.lblHistory.Text = "#История сообщений:";
            this.splitter1.BackColor = Color.White;
            this.splitter1.Dock = DockStyle.Bottom;
            this.splitter1.Location = new Point(0, 217);
            this.splitter1.MinExtra = 120;
            this.splitter1.MinSize = 92;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(560, 3);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            this.splitter1.Paint += new PaintEventHandler(this.splitter1_Paint);
            this.PanelEdit.Controls.Add((Control)this.lblYourMessage);
            this.PanelEdit.Controls.Add((Control)this.BtnSend);
            this.PanelEdit.Controls.Add((Control)this.MessageEditor);
            this.PanelEdit.Controls.Add((Control)this.BtnCall);
            this.PanelEdit.Dock = DockStyle.Bottom;
            this.PanelEdit.Location = new Point(0, 220);
            this.PanelEdit.Name = "PanelEdit";
            this.PanelEdit.Size = new Size(560, 92);
            this.PanelEdit.TabIndex = 7;
            this.lblYourMessage.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblYourMessage.Location = new Point(16, 8);
            this.lblYourMessage.Name = "lblYourMessage";
            this.lblYourMessage.Size = new Size(128, 16);
            this.lblYourMessage.TabIndex = 6;
            this.lblYourMessage.Text = "#Ваше сообщение:";
            this.BtnSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.BtnSend.BackColor2 = Color.FromArgb(250, 240, 220);
            this.BtnSend.BackColor3 = Color.FromArgb(250, 240, 220);
            this.BtnSend.BorderColor = Color.FromArgb(152, 192, 109);
            this.BtnSend.ColorGroup = EColorGroup.cgOffice;
            this.BtnSend.DialogResult = DialogResult.None;
            this.BtnSend.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.BtnSend.Image = (Image)null;
            this.BtnSend.Location = new Point(446, 28);
            this.BtnSend.Name = "BtnSend";
            this.BtnSend.Size = new Size(96, 24);
            this.BtnSend.TabIndex = 5;
            this.BtnSend.Text = "#Отправить";
            this.BtnSend.UseColorGroup = false;
            this.BtnSend.Click += new EventHandler(this.BtnSend_Click);
            this.MessageEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.MessageEditor.MultilineText = "";
            this.MessageEditor.Location = new Point(16, 28);
            this.MessageEditor.BorderColor = Color.RoyalBlue;
            this.MessageEditor.Name = "MessageEditor";
            this.MessageEditor.AcceptTab = true;
            this.MessageEditor.BackColor = Color.White;
            this.MessageEditor.BorderColor = Color.RoyalBlue;
            this.MessageEditor.Font = new Font("Courier New", 13.33333f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.MessageEditor.Size = new Size(418, 56);
            this.MessageEditor.TabIndex = 2;
            this.MessageEditor.Tag = (object)"";
            this.BtnCall.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.BtnCall.BackColor2 = Color.FromArgb(250, 240, 220);
            this.BtnCall.BackColor3 = Color.FromArgb(250, 240, 220);
            this.BtnCall.BorderColor = Color.FromArgb(152, 192, 109);
            this.BtnCall.ColorGroup = EColorGroup.cgOffice;
            this.BtnCall.DialogResult = DialogResult.None;
            this.BtnCall.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.BtnCall.Image = (Image)null;
            this.BtnCall.Location = new Point(446, 60);
            this.BtnCall.Name = "BtnCall";
            this.BtnCall.Size = new Size(96, 24);
            this.BtnCall.TabIndex = 5;
            this.BtnCall.Text = "#Позвонить";
            this.BtnCall.UseColorGroup = false;
            this.BtnCall.Click += new EventHandler(this.BtnCall_Click);
            this.BackColor = Color.White;
            this.Controls.Add((Control)this.PanelHistory);
            this.Controls.Add((Control)this.splitter1);
            this.Controls.Add((Control)this.PanelEdit);
            this.Name = "SingleMsgControl";
            this.Size = new Size(560, 312);
            this.PanelHistory.ResumeLayout(false);
            this.PanelEdit.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private void SetLanguage()
        {
            this.lblHistory.Text = Lang.Get(this.m_LangPref + "LblHistory", "История сообщений:");
            this.lblYourMessage.Text = Lang.Get(this.m_LangPref + "LblMessage", "Ваше сообщение:");
            this.BtnSend.Text = Lang.Get(this.m_LangPref + "BtnSend", "Отправить");
            this.BtnCall.Text = Lang.Get(this.m_LangPref + "BtnCall", "Позвонить");
        }
        /// <summary>
        /// Replaces the designer colors of the buttons and the history with the common color group.
        /// It also makes the history read-only, word-wrapped and vertically scrollable, and
        /// HideSelection false keeps its selection shown while focus is in the editor.
        /// </summary>
        private void SetColors()
        {
            this.BtnSend.UseColorGroup = true;
            this.BtnSend.ColorGroup = EColorGroup.cgCommon;
            this.BtnCall.UseColorGroup = true;
            this.BtnCall.ColorGroup = EColorGroup.cgCommon;
            this.MessageHistory.UseColorGroup = true;
            this.MessageHistory.ColorGroup = EColorGroup.cgCommon;
            this.MessageHistory.Editor.Font = this.Font;
            this.MessageHistory.Editor.WordWrap = true;
            this.MessageHistory.Editor.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.MessageHistory.Editor.HideSelection = false;
            this.MessageHistory.Editor.ReadOnly = true;
            this.MessageEditor.BorderColor = ClientColors.c_MainColor[4];
            this.MessageEditor.Font = this.Font;
        }
        /// <summary>
        /// Raised by the Send and Call buttons; a click with no subscriber does nothing.
        /// </summary>
        public event MethodInvoker OnSend;
        public event MethodInvoker OnCall;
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
        /// The history is always scrolled to its end; the editor's caret moves to the end of the
        /// draft only when updatesendbox is true.
        /// </summary>
        public void ScrollDown(bool updatesendbox)
        {
            this.MessageHistory.Editor.SelectionStart = this.MessageHistory.Editor.Text.Length;
            this.MessageHistory.Editor.SelectionLength = 0;
            this.MessageHistory.Editor.ScrollToCaret();
            if (!updatesendbox)
                return;
            this.MessageEditor.SelectionStart = this.MessageEditor.MultilineText.Length;
            this.MessageEditor.SelectionLength = 0;
            this.MessageEditor.ScrollToView();
        }
        public void ClearHistory()
        {
            this.MessageHistory.ClearInit();
        }
        /// <summary>
        /// Each message becomes three runs: the sender name, a time header that ends the paragraph,
        /// and the escaped message text.
        /// </summary>
        public void AddHistoryText(CUserMessage msg)
        {
            // Own messages get a dark blue name and others a red one. For messages marked IsOld,
            // the name and text are lightened by 0.75 and the header by 0.4.
            Color nameColor = msg.IsMyMessage ? Color.DarkBlue : Color.FromArgb(200, 30, 30);
            if (msg.IsOld)
                nameColor = CGraphic.GetLighterColor(nameColor, 0.75);
            this.MessageHistory.AddText(msg.UserAName + " ", nameColor, true);
            string timeText = msg.SentDate.ToString("HH:mm:ss");
            DateTime sentDay = msg.SentDate.Date;
            // For a message sent today only the time is shown, as in "(14:05:09)". A message from
            // an earlier day also shows the day, month and two-digit year before the time.
            string header = "(" + (sentDay.CompareTo(DateTime.Now.Date) == 0 ? timeText : msg.SentDate.ToString("dd.MM.yy HH:mm:ss")) + ")";
            Color headerColor = Color.Silver;
            if (msg.IsOld)
                headerColor = CGraphic.GetLighterColor(headerColor, 0.4f);
            this.MessageHistory.AddText(header + "\\par", headerColor);
            Color textColor = Color.Black;
            if (msg.IsOld)
                textColor = CGraphic.GetLighterColor(textColor, 0.75);
            // Backslashes are doubled and braces escaped so RTF does not read them as control words
            // or groups. The two "\par" leave a blank line between messages.
            this.MessageHistory.AddText(msg.Text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}") + "\\par\\par", textColor);
        }
        /// <summary>
        /// Hides or shows the whole edit panel, including both buttons; the history panel is docked
        /// Fill, so it takes the freed space.
        /// </summary>
        public void SetEditorVisible(bool visible)
        {
            this.PanelEdit.Visible = visible;
        }
        public void JalridorKostil()
        {
            this.MessageHistory.AddText("", Color.Transparent);
            this.MessageHistory.ScrollToEnd();
        }
        private void BtnSend_Click(object sender, EventArgs e)
        {
            if (this.OnSend == null)
                return;
            this.OnSend();
        }
        private void BtnCall_Click(object sender, EventArgs e)
        {
            if (this.OnCall == null)
                return;
            this.OnCall();
        }
        private void splitter1_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.Gray, 1f);
            pen.DashStyle = DashStyle.Dot;
            e.Graphics.DrawLine(pen, 16, 2, this.Right - 16, 2);
            pen.Dispose();
        }
    }
}
