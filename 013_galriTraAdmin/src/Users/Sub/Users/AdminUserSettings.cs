/*
 * Edits one user account through up to three sub-pages (card, access and numbers), which sit in a
 * fill panel above a button bar with Save (F2) and Cancel (Esc). SetupUserForEdit loads or creates
 * the user held in m_User and passes it to every page already built. SwitchControls builds each
 * page the first time it is requested and gives it the same user. On Save, the card's fields are
 * copied back into the user, the OnSaveUser handler may stop the save, then the photo, access and
 * numbers pages persist their changes and OnCloseEditUser fires. Show and hide notifications from
 * the host reach only the page currently selected.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Users.Sub.Users
{
	public class AdminUserSettings : UserControl, IClientKeyDown, IClientControl
	{
		static string m_LangPref = "cli.modules.admin.users.";

		/// <summary>
		/// Raised after a save finishes every step, and also on Cancel.
		/// </summary>
		public event MethodInvoker OnCloseEditUser;
		/// <summary>
		/// The handler returns a bool; false stops the save before the photo, access and numbers
		/// steps run, and the editor stays open.
		/// </summary>
		public event EditUserInvoker OnSaveUser;

		#region Variables

		private AdminUserNumbersControl adminUserNumbersControl = null;
		private AdminUserCardControl adminUserCardControl = null;
		private AdminUserAccess adminUserAccess = null;

		private Control m_CurrentCtrl = null;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;

		private System.ComponentModel.Container components = null;
		private AdminUserViewControl m_parent;
		private Panel pnlContainer;

		/// <summary>
		/// Shared by all pages; SetupUserForEdit replaces it and pushes the new object into pages
		/// that already exist, so the order of SetupUserForEdit and SwitchControls calls does not
		/// matter.
		/// </summary>
		CUser m_User = null;

		#endregion

		public AdminUserSettings()
		{
			InitializeComponent();
			this.SetLanguage();

			string lang = null;

			// Кнопки
			lang = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			// The last argument is the tag that ButtonBar_OnButtonPressed switches on: 1 is Save,
			// 2 is Cancel.
			this.ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(lang, "F2", System.Windows.Forms.Keys.F2, 1));

			lang = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			this.ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(lang, "Esc", System.Windows.Forms.Keys.Escape, 2));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.email;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 29;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// pnlContainer
			// 
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(640, 421);
			this.pnlContainer.TabIndex = 30;
			// 
			// AdminUserSettings
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlContainer);
			this.Controls.Add(this.ButtonBar);
			this.Name = "AdminUserSettings";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}

		#endregion

		private void SetLanguage()
		{

		}

		/// <summary>
		/// Index 0 selects the card page, 1 the access page and 2 the numbers page. Any other index
		/// leaves m_CurrentCtrl unchanged, so the equality check below returns with nothing shown
		/// or hidden.
		/// </summary>
		public void SwitchControls(int Index)
		{
			Control oldCtrl = m_CurrentCtrl;

			switch (Index)
			{
				case 0:
					if (adminUserCardControl == null)
					{
						adminUserCardControl = new AdminUserCardControl();
						// Only the card page reports name edits back to this control.
						adminUserCardControl.UserNameChanged += new EventHandler(adminUserCardControl_UserNameChanged);
						adminUserCardControl.Parent = this.pnlContainer;
						adminUserCardControl.Dock = DockStyle.Fill;
						adminUserCardControl.Visible = false;
						adminUserCardControl.SetCard(m_User);
					}
					m_CurrentCtrl = adminUserCardControl;
					break;

				case 1:
					if (adminUserAccess == null)
					{
						adminUserAccess = new AdminUserAccess();
						adminUserAccess.Parent = this.pnlContainer;
						adminUserAccess.Visible = false;
						adminUserAccess.Dock = DockStyle.Fill;
						adminUserAccess.SetUser(m_User);
					}
					m_CurrentCtrl = adminUserAccess;

					break;

				case 2:
					if (adminUserNumbersControl == null)
					{
						adminUserNumbersControl = new AdminUserNumbersControl();
						adminUserNumbersControl.Parent = this.pnlContainer;
						adminUserNumbersControl.Visible = false;
						adminUserNumbersControl.Dock = DockStyle.Fill;
						adminUserNumbersControl.SetUser(m_User);
					}
					m_CurrentCtrl = adminUserNumbersControl;
					break;
			}

			// Selecting the page that is already current does nothing, so ClientShow is not sent
			// twice.
			if (m_CurrentCtrl == oldCtrl)
				return;

			m_CurrentCtrl.Show();
			if (m_CurrentCtrl is IClientControl)
				(m_CurrentCtrl as IClientControl).ClientShow();

			// On the first switch there is no earlier page to hide; otherwise the new page is
			// shown before the old one is hidden.
			if (oldCtrl == null)
				return;

			if (oldCtrl is IClientControl)
				(oldCtrl as IClientControl).ClientHide();
			oldCtrl.Hide();
		}

		/// <summary>
		/// Устанавливает родительский элемент просмотра пользователей
		/// </summary>
		public void SetParent(AdminUserViewControl parent)
		{
			m_parent = parent;

		}

		/// <summary>
		/// Инициализировать страницу с данным пользователем для его последующего редактирования
		/// </summary>
		public void SetupUserForEdit(CUser user)
		{
			// The token from CursorSet is released in finally, even when the server call throws.
			// Exceptions are only logged, so after a failed load m_User keeps its previous value.
			Guid guid = ClientStatic.CursorSet(Cursors.WaitCursor);
			try
			{
				if (user != null)
				{
					// The full record is fetched again by ID instead of using the passed object.
					CUser reallyuser = ClientStatic.CP.Admin_UserGroup_GetUserDB(user.ID);
					this.m_User = reallyuser;
				}
				else //Создаем нового пользователя
				{
					// A new user gets a fresh Guid, empty link lists and the IsJustCreated flag.
					m_User = new CUser();
					m_User.ControlledByMeGuids = new ArrayList();
					m_User.ControlsMeGuids = new ArrayList();
					m_User.ID = Guid.NewGuid();

					m_User.IsJustCreated = true;
				}

				if (adminUserCardControl != null)
				{
					adminUserCardControl.SetCard(m_User);
				}

				if (adminUserAccess != null)
				{
					adminUserAccess.SetUser(m_User);
				}

				if (adminUserNumbersControl != null)
				{
					adminUserNumbersControl.SetUser(m_User);
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				ClientStatic.CursorClear(guid);
			}
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			try
			{
				switch ((int)Tag)
				{
					case 1:
						#region Сохранение пользователя

						// If the check fails, the save is abandoned before the wait cursor is set.
						if (!ClientStatic.BlockAdmin_Check())
							return;

						Guid guid = ClientStatic.CursorSet(Cursors.WaitCursor);
                        try
                        {
                            if (adminUserCardControl != null)
                            {
                                // GetParams writes the card's fields into m_User by ref, so
                                // OnSaveUser receives the edited values.
                                adminUserCardControl.GetParams(ref m_User);
                            }

                            if (OnSaveUser != null)
                            {
                                // Returning here still runs the finally block, which clears the
                                // cursor.
                                if (!OnSaveUser(m_User))
                                    return;
                            }

                            if (adminUserCardControl != null)
                            {
                                var rup = adminUserCardControl.UserImageData;

                                if (rup != null)
                                {
                                    rup.UserId = m_User.ID;

                                    // An image named "new.jpg" is uploaded from its local Location
                                    // to a server temp path whose extension is changed to jpg (for
                                    // example, abc.tmp becomes abc.jpg). A new photo record
                                    // pointing to that path is then registered.
                                    if (rup.ImageFileInfo != null && rup.ImageFileInfo.Name == "new.jpg")
                                    {
                                        var tmpfile = ClientStatic.CP.Files_GetTempFilePath();
                                        tmpfile = Path.Combine(Path.GetDirectoryName(tmpfile), string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(tmpfile), "jpg"));

                                        ClientStatic.Files_UploadToServer(rup.ImageFileInfo.Location, tmpfile, false);

                                        var np = new CUserPhotoImage()
                                        {
                                            UserId = m_User.ID,
                                            ImageFileInfo = new CFileDataStore() { LastWrite = DateTime.Now, Location = tmpfile, Name = Path.GetFileName(tmpfile), Bytes = null }
                                        };
                                        ClientStatic.CP.Admin_SetUserPhotoImage(np);
                                    }
                                    else
                                    {
                                        // With no image info, the record is sent as it is; an
                                        // existing image with any other name is not sent again.
                                        if (rup.ImageFileInfo == null)
                                        {
                                            ClientStatic.CP.Admin_SetUserPhotoImage(rup);
                                        }
                                    }
                                }
                            }

                            if (adminUserAccess != null)
                            {
                                // The result of ApplyUpdates is not checked.
                                adminUserAccess.ApplyUpdates();
                            }
                            if (adminUserNumbersControl != null)
                            {
                                // A false result keeps the editor open, although the user, photo
                                // and access changes above have already been sent.
                                if (!adminUserNumbersControl.ApplyAndSaveChanges())
                                    return;
                            }

                            // Closing happens only when every earlier step has finished without a
                            // veto.
                            if (OnCloseEditUser != null)
                                OnCloseEditUser();
						}
                        finally
						{
							ClientStatic.CursorClear(guid);
						}

						#endregion
						break;

					case 2:
						if (OnCloseEditUser != null)
							OnCloseEditUser();
						break;
				}
			}
			catch (Exception ex)
			{
				// An exception from any step is logged, and the editor stays open.
				ClientStatic.Log(ex);
			}
		}

		private void adminUserCardControl_UserNameChanged(object sender, EventArgs e)
		{
			// при смене имени пользователя меняем имя пользователя в списке пользователей системы
			if (m_User != null)
			{
				// Only a change from the text-edit control updates the name; changes from other
				// senders are ignored.
				if (sender is galriTra.Controls.lanvariaTextEdit2)
					m_User.Name = (sender as galriTra.Controls.lanvariaTextEdit2).Text;
			}
		}

		#region IClientControl Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Key presses are forwarded so that F2 and Esc trigger the button bar.
			ButtonBar.KeyDownFromMainForm(e);
		}

		public void ClientShow()
		{
			// Does nothing until SwitchControls has selected a page.
			if (m_CurrentCtrl is IClientControl)
				(m_CurrentCtrl as IClientControl).ClientShow();
		}

		public void ClientHide()
		{
			if (m_CurrentCtrl is IClientControl)
				(m_CurrentCtrl as IClientControl).ClientHide();
		}
		#endregion
	}
}
