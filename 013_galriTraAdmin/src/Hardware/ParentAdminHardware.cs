/*
 * Hosts a tab strip above a white fill panel for hardware settings and swaps the settings control
 * shown in that panel when the tab changes. Each tab's control is created on its first selection,
 * parented to the panel and kept for reuse. The newly current control is shown and the previous
 * one hidden. Show and hide calls, key presses and mouse-wheel events from the main form are
 * passed on only to the current control. The server tab exists only when ClientStatic.IsIxtanixHW
 * is true, which shifts the tab indices.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;

using galriTra;
using galriTra.Controls;

namespace galriTra.Admin.Hardware
{
	/// <summary>
	/// Parent class of the 'hardware settings' module.
	/// </summary>
	public class ParentAdminHardware : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		#region Variables

		/// <summary>
		/// Prefix joined to each key passed to Lang.Get, for example
		/// "cli.modules.admin.hw.tab.hal".
		/// </summary>
		private static string								m_LangPref			= "cli.modules.admin.hw.";

		private lanvariaTabPanel								Tab;
		private System.Windows.Forms.Panel					BackPanel;
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Control				m_CurrentControl	= null;

		private galriTra.Admin.Hardware.Sub.HalSettings	m_SettingsCtrl		= null;
		private galriTra.Admin.Hardware.Sub.IxtanixHSS	m_IxtanixHSS			= null;

		/// <summary>
		/// Tracks whether ClientShow or ClientHide was called last. A control selected later gets
		/// ClientShow only while this is true.
		/// </summary>
		public bool											m_IsShown			= false;

		#endregion

		#region Init module

		public ParentAdminHardware()
		{
			this.InitializeComponent();
			this.SetLanguage();

			String tabText = "";
			this.Tab.BackColor = ClientColors.c_MainColor[(int)EColorGroup.cgAdmin];

			// The server tab is added before the HAL tab so that it takes index 0 when present.
			if (ClientStatic.IsIxtanixHW)
			{
				tabText = Lang.Get(m_LangPref + "tab.zyxelhss", "Настройка сервера");
				this.Tab.AddTab(tabText);
			}

			tabText = Lang.Get(m_LangPref + "tab.hal", "Настройка HAL");
			this.Tab.AddTab(tabText);

			this.Tab.ActiveTabIndex = 0;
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Tab = new lanvariaTabPanel();
			this.BackPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.ActiveTabIndex = -1;
			this.Tab.Caption = "#Параметры аппаратуры";
			this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
			this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Tab.Location = new System.Drawing.Point(0, 0);
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(744, 84);
			this.Tab.TabIndex = 0;
			this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
			// 
			// BackPanel
			// 
			this.BackPanel.BackColor = System.Drawing.Color.White;
			this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BackPanel.Location = new System.Drawing.Point(0, 84);
			this.BackPanel.Name = "BackPanel";
			this.BackPanel.Size = new System.Drawing.Size(744, 460);
			this.BackPanel.TabIndex = 2;
			// 
			// ParentAdminHardware
			// 
			this.Controls.Add(this.BackPanel);
			this.Controls.Add(this.Tab);
			this.Name = "ParentAdminHardware";
			this.Size = new System.Drawing.Size(744, 544);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Language support

		private void SetLanguage()
		{
			this.Tab.Caption = Lang.Get(m_LangPref + "tab.header", "Параметры оборудования");
		}
		#endregion

		#region IClientControl Members

		public void ClientShow()
		{
			m_IsShown = true;
			// Only the current control is notified; controls on tabs not selected keep the state
			// they had when they were hidden.
			if (m_CurrentControl is IClientControl)
			{
				(m_CurrentControl as IClientControl).ClientShow();
			}
		}

		public void ClientHide()
		{
			m_IsShown = false;
			if (m_CurrentControl is IClientControl)
			{
				(m_CurrentControl as IClientControl).ClientHide();
			}
		}
		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			if (m_CurrentControl is IClientKeyDown)
			{
				(m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
			}
		}

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			if (m_CurrentControl is IoktellMouseWheel)
			{
				(m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
			}
		}

		#endregion

		#region Events

		private void Tab_TabChange(object sender, System.EventArgs e)
		{
			Control old = m_CurrentControl;


			int index = this.Tab.ActiveTabIndex;

			// Shifts the index so the switch always follows the two-tab layout. Without the server
			// tab, HAL is tab 0 and becomes 1, which matches its case.
			if (!ClientStatic.IsIxtanixHW)
			{
				index ++;
			}


			switch (index)
			{
				case 0: // Настройка сервера
					
					
					// Created once and reused on later selections. It starts invisible and is only
					// revealed by Show further down.
					if (m_IxtanixHSS == null)
					{
						m_IxtanixHSS = new galriTra.Admin.Hardware.Sub.IxtanixHSS();

						m_IxtanixHSS.Dock = DockStyle.Fill;
						m_IxtanixHSS.Visible = false;

						m_IxtanixHSS.Parent = this.BackPanel;
					}

					m_CurrentControl = m_IxtanixHSS;

					break;
				case 1: // Настройка HAL
					
					if (m_SettingsCtrl == null)
					{
						m_SettingsCtrl = new galriTra.Admin.Hardware.Sub.HalSettings();

						m_SettingsCtrl.Dock = DockStyle.Fill;
						m_SettingsCtrl.Visible = false;

						m_SettingsCtrl.Parent = this.BackPanel;
					}

					m_CurrentControl = m_SettingsCtrl;

					break;
			}

			// Reselecting the current tab stops here, so ClientShow and ClientHide are not called
			// on the same control.
			if (m_CurrentControl == old)
			{
				return;
			}

			// The new control is shown before the old one is hidden.
			m_CurrentControl.Show();
			if (m_IsShown && m_CurrentControl is IClientControl)
			{
				(m_CurrentControl as IClientControl).ClientShow();
			}

			// old is null on the first selection, when no control has been created yet.
			if (old != null)
			{
				if(old is IClientControl)
				{
					(old as IClientControl).ClientHide();
				}

				old.Hide();
			}

		}

		#endregion
	}
}
