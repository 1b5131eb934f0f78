using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls.UserMessages;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// The window of messages between users (opened from the monitoring and call centre screens).
	/// Each conversation is a page (CMessagePage) in the list on the left: a colleague's page shows
	/// a SingleMsgControl with what was said in this session, the page for several colleagues a
	/// MultiMsgControl. Send hands the text to the server (Messaging_SendMessage), which delivers
	/// it to the addressee as UserMessage; a message that comes in joins its sender's page and shows
	/// as a notice. One window for the session; its pages outlive it.
	/// </summary>
	public class UserMessageForm : Form
	{
		private static readonly object m_Lock = new object();
		private static readonly List<CMessagePage> m_Pages = new List<CMessagePage>();
		private static UserMessageForm m_Form;
		private static CommonHandler h_UserMessage;
		private static string m_LangPref = "cli.controls.usermessages.";

		private readonly ListBox m_List = new ListBox();
		private readonly SingleMsgControl m_Single = new SingleMsgControl();
		private readonly MultiMsgControl m_Multi = new MultiMsgControl();
		private readonly Panel m_Bottom = new Panel();
		private readonly lanvariaButton BtnSend = new lanvariaButton();
		private readonly lanvariaButton BtnHistory = new lanvariaButton();
		private HistoryForm m_History;
		private CMessagePage m_Current;

		private UserMessageForm()
		{
			Text = Lang.Get(m_LangPref + "caption", "Сообщения");
			Icon = CGraphic.GetAppIcon();
			Size = new Size(760, 420);
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Color.White;
			Font = CGraphic.GetFontInPixel(11f);
			m_List.Dock = DockStyle.Left;
			m_List.Width = 180;
			m_List.DisplayMember = "UserName";
			m_List.SelectedIndexChanged += delegate { if (m_List.SelectedItem != null) ShowPage((CMessagePage)m_List.SelectedItem); };
			m_Single.Dock = DockStyle.Fill;
			m_Multi.Dock = DockStyle.Fill;
			m_Single.OnSend += Page_OnSend;
			m_Multi.OnSend += Page_OnSend;
			m_Bottom.Dock = DockStyle.Bottom;
			m_Bottom.Height = 36;
			// The multi page has no Send of its own: the window's button sends it.
			BtnSend.Text = Lang.Get(m_LangPref + "BtnSend", "Отправить");
			BtnSend.Click += delegate { Page_OnSend(); };
			BtnHistory.Text = Lang.Get(m_LangPref + "BtnHistory", "История");
			BtnHistory.Click += BtnHistory_Click;
			foreach (lanvariaButton b in new[] { BtnSend, BtnHistory })
			{
				b.Size = new Size(96, 24);
				b.UseColorGroup = true;
				b.ColorGroup = EColorGroup.cgCommon;
				b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				m_Bottom.Controls.Add(b);
			}
			BtnHistory.Location = new Point(m_Bottom.Width - 112, 6);
			BtnSend.Location = new Point(m_Bottom.Width - 216, 6);
			Controls.Add(m_Single);
			Controls.Add(m_Multi);
			Controls.Add(m_List);
			Controls.Add(m_Bottom);
		}

		/// <summary>Takes the messages the server delivers to this user (set up after the login).</summary>
		public static void HandleEvent()
		{
			h_UserMessage = new CommonHandler(Server_UserMessage);
			ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.UserMessage, h_UserMessage);
		}

		/// <summary>Opens the conversation with the user.</summary>
		public static void Messaging_ShowWindow(Guid iduser)
		{
			UserMessageForm f = Open();
			f.ShowPage(PageOf(iduser, null));
			f.Page.FocusEditor();
		}

		/// <summary>Opens the page for several colleagues, with these users checked.</summary>
		public static void Messaging_ShowMulti(ArrayList users)
		{
			UserMessageForm f = Open();
			f.m_Multi.ReloadUsers();
			f.ShowPage(PageOf(Guid.Empty, Lang.Get(m_LangPref + "multi", "Нескольким пользователям")));
			f.m_Multi.SelectedUsers = users;
		}

		private static UserMessageForm Open()
		{
			if (m_Form == null || m_Form.IsDisposed) m_Form = new UserMessageForm();
			m_Form.Show();
			m_Form.Activate();
			return m_Form;
		}

		/// <summary>The page of the user (Guid.Empty: the page for several), made when there is none.</summary>
		private static CMessagePage PageOf(Guid iduser, string name)
		{
			lock (m_Lock)
			{
				CMessagePage page = m_Pages.Find(p => p.UserId == iduser);
				if (page != null) return page;
				page = new CMessagePage(iduser);
				page.IsMultiPage = iduser == Guid.Empty;
				page.UserName = name ?? ClientStatic.CP.Messaging_GetUserName(iduser);
				m_Pages.Add(page);
				return page;
			}
		}

		private IMessagePage Page
		{
			get { return m_Current != null && m_Current.IsMultiPage ? m_Multi : m_Single; }
		}

		private void ShowPage(CMessagePage page)
		{
			if (!m_List.Items.Contains(page)) m_List.Items.Add(page);
			m_List.SelectedItem = page;
			if (m_Current == page) return;
			if (m_Current != null) m_Current.CurrentText = Page.EditorText;
			m_Current = page;
			m_Single.Visible = !page.IsMultiPage;
			m_Multi.Visible = BtnSend.Visible = page.IsMultiPage;
			IMessagePage p = Page;
			p.ClearHistory();
			lock (m_Lock)
				foreach (CUserMessage msg in page.VisibleHistory) p.AddHistoryText(msg);
			p.EditorText = page.CurrentText;
			p.ScrollDown(true);
		}

		/// <summary>Sends the editor's text to the page's user, or to each user checked on the multi page.</summary>
		private void Page_OnSend()
		{
			IMessagePage p = Page;
			string text = p.EditorText.Trim();
			if (m_Current == null || text == "") return;
			ArrayList to = m_Current.IsMultiPage ? m_Multi.SelectedUsers : new ArrayList() { m_Current.UserId };
			try
			{
				foreach (Guid id in to)
				{
					CUserMessage msg = ClientStatic.CP.Messaging_SendMessage(id, text);
					msg.IsMyMessage = true;
					CMessagePage page = PageOf(id, msg.UserBName);
					lock (m_Lock) page.VisibleHistory.Add(msg);
					if (page == m_Current) p.AddHistoryText(msg);
				}
				p.EditorText = "";
				p.ScrollDown(true);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
				ClientStatic.Notify.ShowError(Lang.Get(m_LangPref + "senderror", "Сообщение не отправлено"));
			}
		}

		/// <summary>A message to this user: kept on its sender's page and shown as a notice.</summary>
		private static void Server_UserMessage(object[] args)
		{
			CUserMessage msg = args != null && args.Length > 0 ? args[0] as CUserMessage : null;
			if (msg == null) return;
			CMessagePage page = PageOf(msg.UserAId, msg.UserAName);
			lock (m_Lock) page.VisibleHistory.Add(msg);
			CNotifyLogRecord rec = new CNotifyLogRecord();
			rec.TextInfo = msg.Text;
			rec.TextSender = msg.UserAName;
			rec.LogType = ENotifyLogType.nltUserSent;
			rec.NotifyDateTime = msg.SentDate;
			rec.AutoHide = true;
			ClientStatic.Notify.Show(rec);
			UserMessageForm f = m_Form;
			if (f != null && !f.IsDisposed && f.IsHandleCreated)
				f.BeginInvoke(new MethodInvoker(delegate { f.Received(page, msg); }));
		}

		private void Received(CMessagePage page, CUserMessage msg)
		{
			if (!m_List.Items.Contains(page)) m_List.Items.Add(page);
			if (m_Current != page) return;
			m_Single.AddHistoryText(msg);
			m_Single.ScrollDown(false);
		}

		private void BtnHistory_Click(object sender, EventArgs e)
		{
			if (m_History == null || m_History.IsDisposed) m_History = new HistoryForm();
			m_History.Show();
			if (m_Current != null && !m_Current.IsMultiPage) m_History.SelectedUser = m_Current.UserId;
			m_History.Activate();
		}
	}
}
