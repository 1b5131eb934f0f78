/*
 * Hosts two browsing pages (client list and journal) and three editor pages in one container
 * panel, and shows one of them at a time according to the tab chosen in the header. In browse mode
 * the header has two tabs. An edit request from the main page switches to edit mode with three
 * tabs, either loading the given contragent into the editors or clearing them for a new one.
 * Saving copies the editors' contents into the contragent object, and cancel or certain saves
 * return to browse mode. Key presses go to the visible page, and show/hide notifications go to
 * every page and editor.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using lanvaria.Objects;
using galriTra.Common;

namespace galriTra.Office.Contragents
{
	/// <summary>
	/// »нициализирует страницы и обЁед€ет событи€ мевду ними
	/// </summary>
	public class ContragentControl : UserControl, IClientKeyDown, IClientControl
	{
		private System.Windows.Forms.Panel pnlContainer;
		private galriTra.Controls.lanvariaTabPanel tpHeader;

		/// <summary>
		/// Browse pages; used only to send ClientShow and ClientHide.
		/// </summary>
		private ArrayList m_Pages;
		/// <summary>
		/// Editors; used to pass on the contragent, clear the editors and send ClientShow and
		/// ClientHide.
		/// </summary>
		private ArrayList m_Editors;

		private ClientMainPage m_ClientMain;
		private ClientJournalPage m_ClientJournal;

		private ClientEditorCommon m_EditorCommon;
		private ClientEditorData m_EditorData;
		private ClientEditorGroup m_EditorGroup;

		/// <summary>
		/// Page now visible in pnlContainer, null until the first tab change; tpHeader_TabChange
		/// hides it when another page takes its place.
		/// </summary>
		private UserControl m_ActiveControl;


		/// <summary>
		/// Contragent being edited; null in browse mode and for a new client until SaveClient
		/// creates one.
		/// </summary>
		private CContragent m_Contragent;
		private bool m_bIsEdit;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ContragentControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_Pages = new ArrayList(2);
			m_Editors = new ArrayList(3);


			m_ClientMain = new ClientMainPage();
			InitTabPage(m_ClientMain);
			m_ClientMain.OnEdit += new ContragentEventHandler(ClientMainPage_OnEdit);
			// OnShown is assigned, not added to, so this replaces any handler the page already
			// held.
			m_ClientMain.OnShown = new EventHandler(ClientMainPage_OnShown);

			m_ClientJournal = new ClientJournalPage();
			m_ClientJournal.OnShown = new EventHandler(ClientJournalPage_OnShown);
			InitTabPage(m_ClientJournal);

			m_Pages.Add(m_ClientMain);
			m_Pages.Add(m_ClientJournal);

			m_EditorCommon = new ClientEditorCommon();
			InitTabPage(m_EditorCommon);

			m_EditorData = new ClientEditorData();
			InitTabPage(m_EditorData);

			m_EditorGroup = new ClientEditorGroup();
			InitTabPage(m_EditorGroup);


			m_Editors.Add(m_EditorCommon);
			m_Editors.Add(m_EditorData);
			m_Editors.Add(m_EditorGroup);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Designer
		private void InitializeComponent()
		{
			this.tpHeader = new galriTra.Controls.lanvariaTabPanel();
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// tpHeader
			// 
			this.tpHeader.ActiveTabIndex = -1;
			this.tpHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.tpHeader.Caption = "Клиенты";
			this.tpHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.tpHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.tpHeader.Location = new System.Drawing.Point(0, 0);
			this.tpHeader.Name = "tpHeader";
			this.tpHeader.Size = new System.Drawing.Size(640, 84);
			this.tpHeader.TabIndex = 3;
			this.tpHeader.TabChange += new System.EventHandler(this.tpHeader_TabChange);
			// 
			// pnlContainer
			// 
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 84);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(640, 396);
			this.pnlContainer.TabIndex = 4;
			// 
			// ContragentControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlContainer);
			this.Controls.Add(this.tpHeader);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Name = "ContragentControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.ContragentControl_Load);
			this.ResumeLayout(false);

		}		
		#endregion

		#region Main Pages
		private void InitTabPage(IContragentPage Page)
		{
			// At construction m_Contragent is still null, so every page starts without a
			// contragent. Pages start hidden; only tpHeader_TabChange shows them.
			Page.Contragent = m_Contragent;
			Page.Dock = DockStyle.Fill;
			Page.Parent = pnlContainer;
			Page.Visible = false;
		}

		private void InitTabPage(IContragentEditor Editor)
		{
			// The cast selects the page overload, so this does not call itself again.
			InitTabPage((IContragentPage)Editor);
			Editor.SaveClick += new EventHandler(Editor_SaveClick);
			Editor.CancelClick += new EventHandler(Editor_CancelClick);
		}

		/// <summary>
		/// ”становка заголовков в en062зависимости от режима работы
		/// </summary>
		/// <param name="bIsEdit">ѕризнак, редактирование мы или нет</param>
		private void RefreshHeaders(bool bIsEdit)
		{
			// The mode is stored before the tabs are rebuilt because tpHeader_TabChange reads
			// m_bIsEdit to decide which set of pages an index refers to.
			m_bIsEdit = bIsEdit;

			tpHeader.ClearTabs();

			if (bIsEdit)
			{
				tpHeader.AddTab("Общие сведения");
				tpHeader.AddTab("Данные клиента");
				tpHeader.AddTab("Группы");
			}
			else
			{
				tpHeader.AddTab("Клиенты");
				tpHeader.AddTab("Журнал");
				// Leaving edit mode drops the contragent, so a later new-client edit saves into a
				// fresh object.
				m_Contragent = null;
			}
			// Selects the first tab of the new set; tpHeader_TabChange, wired to TabChange, maps
			// the index to a page.
			tpHeader.ActiveTabIndex = 0;
		}

		private void EditContragent(CContragent Contragent)
		{
			m_Contragent = Contragent;
			// Only the editors get the contragent; browse pages keep their own.
			foreach (IContragentEditor Editor in m_Editors)
			{
				Editor.Contragent = m_Contragent;
			}
			RefreshHeaders(true);
		}

		private void NewContragent()
		{
			foreach (IContragentEditor Editor in m_Editors)
			{
				// No contragent is assigned here; SaveClient sees m_Contragent as null and creates
				// one.
				Editor.Clear();
			}
			RefreshHeaders(true);
		}

		private void SaveClient()
		{
			if (m_Contragent == null)
			{
				// Only m_EditorData gets the new object, before its SaveData call below; the other
				// editors are read through their properties.
				m_Contragent = new CContragent();
				m_EditorData.Contragent = m_Contragent;
			}

			m_Contragent.Code = m_EditorCommon.Code;
			m_Contragent.Name = m_EditorCommon.ClientName;

			// Keywords and contacts are rebuilt from scratch each save, so entries removed in the
			// editor disappear from the contragent.
			m_Contragent.KeyWords.Clear();
			foreach (DictionaryEntry Word in m_EditorCommon.KeyWords)
			{
				galriTra.Controls.TreeSimpleItemInfo Item = Word.Value as galriTra.Controls.TreeSimpleItemInfo;
				m_Contragent.KeyWords.Add(Word.Key, Item.Text);
			}

			m_Contragent.Contacts.Clear();
			foreach (CContragentContactRow Contact in m_EditorCommon.Contacts)
			{
				m_Contragent.Contacts.Add(new CContragentContact(Contact.Caption, Contact.Number, Contact.Type, Contact.IsDefalut));
			}

			m_EditorData.SaveData();

			m_Contragent.Groups.Clear();
			// Only checked group items are kept; each is stored with its own Tag and its parent's
			// Tag as Guids. A group whose parent was missing at load has no Parent and is stored
			// with Guid.Empty as its parent.
			foreach (Guid TreeID in m_EditorGroup.TreeItems.Keys)
			{
				galriTra.Controls.TreeSimpleItemInfo Item = m_EditorGroup.TreeItems[TreeID] as galriTra.Controls.TreeSimpleItemInfo;
				Guid ItemID = (Guid)Item.Tag;
				Guid ParentID = Item.Parent != null ? (Guid)Item.Parent.Tag : Guid.Empty;
				if (Item.Checked)
				{
					m_Contragent.Groups.Add(new CContragentGroup(ItemID, Item.Text, ParentID));
				}
			}
		}
		#endregion

		#region Event Handlers
		private void ContragentControl_Load(object sender, System.EventArgs e)
		{
			RefreshHeaders(false);
		}

		private void tpHeader_TabChange(object sender, System.EventArgs e)
		{
			// The new page is shown before the old one is hidden. For example, entering edit mode
			// from the journal tab gives index 0, so m_EditorCommon is shown and the journal page
			// hidden. An index with no case gives null: the old page is hidden and nothing is
			// shown.
			UserControl OldControl = m_ActiveControl;
			if (m_bIsEdit)
			{
				IContragentEditor Editor = null;
				switch (tpHeader.ActiveTabIndex)
				{
					case 0:
						Editor = m_EditorCommon;
						break;
					case 1:
						Editor = m_EditorData;
						break;
					case 2:
						Editor = m_EditorGroup;
						break;
				}

				m_ActiveControl = Editor as UserControl;
			}
			else
			{
				IContragentPage Page = null;
				switch (tpHeader.ActiveTabIndex)
				{
					case 0:
						Page = m_ClientMain;
						break;
					case 1:
						Page = m_ClientJournal;
						break;
				}

				m_ActiveControl = Page as UserControl;
			}

			if (m_ActiveControl != OldControl)
			{
				if (m_ActiveControl != null)
				{
					m_ActiveControl.Show();
				}
				if (OldControl != null)
				{
					OldControl.Hide();
				}
			}
		}
		#endregion

		#region ContragentPage
		private void ClientMainPage_OnEdit(CContragent Contragent)
		{
			// A null contragent from the main page means a new client.
			if (Contragent != null)
			{
				EditContragent(Contragent);
			}
			else
			{
				NewContragent();
			}
		}

		private void ClientMainPage_OnShown(object sender, System.EventArgs e)
		{
			// Each browse page, when shown, is handed the other page's search panel, so the panel
			// moves to whichever of the two is visible.
			m_ClientMain.SetSearchPanel(m_ClientJournal.SearchPanel);
		}

		private void ClientJournalPage_OnShown(object sender, System.EventArgs e)
		{
			m_ClientJournal.SetSearchPanel(m_ClientMain.SearchPanel);
		}
		#endregion

		#region ContragentEditor
		private void Editor_SaveClick(object sender, System.EventArgs e)
		{
			// The data editor saves and stays in edit mode; the common and group editors save and
			// return to browse mode; any other sender just moves to the next tab.
			if (sender is ClientEditorData)
			{
				SaveClient();
			}
			else if (sender is ClientEditorCommon || sender is ClientEditorGroup)
			{
				SaveClient(); 
				RefreshHeaders(false);
			}
			else
			{
				tpHeader.ActiveTabIndex++;
			}
		}

		private void Editor_CancelClick(object sender, System.EventArgs e)
		{
			// Cancel discards unsaved editor input by leaving edit mode without copying anything
			// into the contragent.
			RefreshHeaders(false);
		}
		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Keys are dropped when no page is visible or the visible one does not handle them.
			IClientKeyDown InterfaceControl = m_ActiveControl as IClientKeyDown;
			if (InterfaceControl != null)
			{
				InterfaceControl.KeyDownFromMainForm(e);
			}
			InterfaceControl = null;
		}

		#endregion

		#region IClientControl Members

		public void ClientShow()
		{
			// Every page and editor is notified, visible or not.
			foreach (object Page in m_Pages)
			{
				if (Page is IClientControl)
				{
					(Page as IClientControl).ClientShow();
				}
			}

			foreach (object Editor in m_Editors)
			{
				if (Editor is IClientControl)
				{
					(Editor as IClientControl).ClientShow();
				}
			}
		}

		public void ClientHide()
		{
			foreach (object Page in m_Pages)
			{
				if (Page is IClientControl)
				{
					(Page as IClientControl).ClientHide();
				}
			}

			foreach (object Editor in m_Editors)
			{
				if (Editor is IClientControl)
				{
					(Editor as IClientControl).ClientHide();
				}
			}
		}

		#endregion

	}

	/// <summary>
	/// Raised with null to ask for a new contragent.
	/// </summary>
	public delegate void ContragentEventHandler(CContragent Contragent);
	public delegate void ContragentContactEventHandler(CContragentContactRow ContactRow);

	/// <summary>
	/// Dock, Parent and Visible match Control's own properties, so user controls meet them through
	/// inherited members.
	/// </summary>
	public interface IContragentPage
	{
		CContragent Contragent { get; set; }
		DockStyle Dock { set; }
		Control Parent { set; }
		bool Visible { set; }
	}

	/// <summary>
	/// Save and cancel handlers are properties rather than events; InitTabPage adds to them with
	/// +=.
	/// </summary>
	public interface IContragentEditor : IContragentPage
	{
		EventHandler SaveClick { get; set; }
		EventHandler CancelClick { get; set; }
		void Clear();
	}
}
