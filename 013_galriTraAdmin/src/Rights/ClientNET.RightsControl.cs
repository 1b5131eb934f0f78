/*
 * Hosts three rights editors (users, lines and outgoing) under a tab panel and shows one at a
 * time, docked to fill. On each tab change the chosen editor is rebuilt. The selected user and
 * first visible row are read from the previous editor and written to the new one when they
 * implement IAdminRightsSelectedUser. ClientShow clears all three editors and re-runs tab
 * selection, while ClientHide saves all three, not only the visible one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra;
using galriTra.Controls;
using galriTra.Admin.Rights.Sub;

namespace galriTra.Admin.Rights
{
	public class AdminRightsControl : UserControl, IClientControl
	{
		private static string	m_LangPref = "cli.modules.admin.rights.";

		private galriTra.Controls.lanvariaTabPanel TabPanel;
		private AdminRightsUserControl adminRightsUser;
		private AdminRightsLinesControl adminRightsLines;
		private AdminRightsExtControl adminRightsExt;
		/// <summary>
		/// The visible editor; it stays null until a tab change matches one of the three cases.
		/// </summary>
		private System.Windows.Forms.Control m_CurrentControl;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Index into ClientColors.c_MainColor for the tab panel background.
		/// </summary>
		EColorGroup		m_ColorGroup = EColorGroup.Admin;

		#region AdminRightsControl
		public AdminRightsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetLanguage();

			string s = "";
			// The order in which tabs are added fixes the ActiveTabIndex values 0, 1 and 2 that
			// TabPanel_TabChange switches on.
			s = Lang.Get( m_LangPref + "tab.users", "Пользователи" );	TabPanel.AddTab( s );
			s = Lang.Get( m_LangPref + "tab.lines", "Линии" );			TabPanel.AddTab( s );
			s = Lang.Get( m_LangPref + "tab.outcoming", "Исходящие" );	TabPanel.AddTab( s );

			TabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.adminRightsUser = new galriTra.Admin.Rights.Sub.AdminRightsUserControl();
			this.adminRightsLines = new galriTra.Admin.Rights.Sub.AdminRightsLinesControl();
			this.adminRightsExt = new galriTra.Admin.Rights.Sub.AdminRightsExtControl();
			this.SuspendLayout();
			// 
			// TabPanel
			// 
			this.TabPanel.ActiveTabIndex = -1;
			this.TabPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.TabPanel.Caption = "#Права";
			this.TabPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TabPanel.Location = new System.Drawing.Point(0, 0);
			this.TabPanel.Name = "TabPanel";
			this.TabPanel.Size = new System.Drawing.Size(792, 84);
			this.TabPanel.TabIndex = 0;
			this.TabPanel.TabChange += new System.EventHandler(this.TabPanel_TabChange);
			// 
			// adminRightsUser
			// 
			this.adminRightsUser.BackColor = System.Drawing.Color.White;
			this.adminRightsUser.Location = new System.Drawing.Point(152, 96);
			this.adminRightsUser.Name = "adminRightsUser";
			this.adminRightsUser.Size = new System.Drawing.Size(480, 144);
			this.adminRightsUser.TabIndex = 1;
			this.adminRightsUser.Visible = false;
			// 
			// adminRightsLines
			// 
			this.adminRightsLines.BackColor = System.Drawing.Color.White;
			this.adminRightsLines.Location = new System.Drawing.Point(152, 248);
			this.adminRightsLines.Name = "adminRightsLines";
			this.adminRightsLines.Size = new System.Drawing.Size(480, 144);
			this.adminRightsLines.TabIndex = 2;
			this.adminRightsLines.Visible = false;
			// 
			// adminRightsExt
			// 
			this.adminRightsExt.BackColor = System.Drawing.Color.White;
			this.adminRightsExt.Location = new System.Drawing.Point(152, 400);
			this.adminRightsExt.Name = "adminRightsExt";
			this.adminRightsExt.Size = new System.Drawing.Size(480, 144);
			this.adminRightsExt.TabIndex = 3;
			this.adminRightsExt.Visible = false;
			// 
			// AdminRightsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.adminRightsExt);
			this.Controls.Add(this.adminRightsLines);
			this.Controls.Add(this.adminRightsUser);
			this.Controls.Add(this.TabPanel);
			this.Name = "AdminRightsControl";
			this.Size = new System.Drawing.Size(792, 536);
			this.Load += new System.EventHandler(this.AdminRightsControl_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region SetLanguage
		private void SetLanguage()
		{
			TabPanel.Caption = Lang.Get( m_LangPref + "tab.header", "Права" );
		}
		#endregion

		#region Show/Hide
		private void AdminRightsControl_Load( object sender, EventArgs e )
		{
		}
		#endregion

		#region TabPanel_TabChange
		/// <summary>
		/// Also called directly by ClientShow with null arguments. The selection is read before
		/// m_CurrentControl is replaced. If the previous editor does not implement the interface,
		/// Guid.Empty and -1 are passed on. An ActiveTabIndex outside 0 to 2, such as the
		/// designer's -1, changes nothing.
		/// </summary>
		private void TabPanel_TabChange( object sender, EventArgs e )
		{
			Guid selId = Guid.Empty;
			int firstIndex = -1;
			if ( m_CurrentControl is IAdminRightsSelectedUser )
			{
				selId = (m_CurrentControl as IAdminRightsSelectedUser).SelectedUser;
				firstIndex = (m_CurrentControl as IAdminRightsSelectedUser).FirstVisibleRow;
			}

			Guid NewCursor = ClientStatic.CursorSet( System.Windows.Forms.Cursors.WaitCursor );
			try
			{
				switch ( TabPanel.ActiveTabIndex )
				{
					case 0:		//Пользователи 
                        adminRightsUser.Dock = DockStyle.Fill;
						adminRightsUser.Build();
						adminRightsLines.Visible = false;
						adminRightsExt.Visible = false;
						adminRightsUser.Visible = true;
						m_CurrentControl = adminRightsUser;
						break;

					case 1:		//Линии 
						adminRightsLines.Dock = DockStyle.Fill;
						adminRightsLines.Build();
						adminRightsUser.Visible = false;
						adminRightsExt.Visible = false;
						adminRightsLines.Visible = true;
						m_CurrentControl = adminRightsLines;
						break;

					case 2:		//Внешние 
                        adminRightsExt.Dock = DockStyle.Fill;
						adminRightsExt.Build();
						adminRightsUser.Visible = false;
						adminRightsLines.Visible = false;
						adminRightsExt.Visible = true;
						m_CurrentControl = adminRightsExt;
						break;
				}
			}
			finally
			{
				// The wait cursor is cleared in finally, so it is restored even if Build throws.
				ClientStatic.CursorClear( NewCursor );
			}

			// Written after Build so that the values apply to the rebuilt editor.
			if ( m_CurrentControl is IAdminRightsSelectedUser )
			{
				(m_CurrentControl as IAdminRightsSelectedUser).SelectedUser = selId;
				(m_CurrentControl as IAdminRightsSelectedUser).FirstVisibleRow = firstIndex;
			}
		}
		#endregion

		#region ClientShow/Hide
		public void ClientShow()
		{
			// All three editors' lists are cleared first; then only the active tab's editor is
			// rebuilt by TabPanel_TabChange.
			adminRightsUser.ClearLists();
			adminRightsLines.ClearLists();
			adminRightsExt.ClearLists();

			TabPanel_TabChange(null, null);

			if (m_CurrentControl is IClientControl)
				(m_CurrentControl as IClientControl).ClientShow();
		}

		public void ClientHide()
		{
			// Every editor is saved regardless of which tab is visible.
			adminRightsUser.Save();
			adminRightsLines.Save();
			adminRightsExt.Save();

			if (m_CurrentControl is IClientControl)
				(m_CurrentControl as IClientControl).ClientHide();
		}
		#endregion
	}
}
