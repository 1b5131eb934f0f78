/*
 * Builds a settings page as a UserControl wrapped around a single SettingsList created by
 * InitializeComponent. The constructor first creates a set of sub-setting controls, all in the
 * GroupSystem color group, and hooks the web client's enabled-changed event. It then restyles the
 * list and, under a wait cursor, reads a flag from the server through ClientStatic.CP and calls
 * CreateFromServer. It finishes by laying the list out with UpdatePositions. Dispose releases the
 * designer container.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Objects.Settings;
using lanvaria.Converters;
using galriTra.Admin.Settings.Sub.Settings.Controls;
using lanvaria.Data;

namespace galriTra.Admin.Settings.Sub.Settings
{
	public partial class SystemSettingsControl : System.Windows.Forms.UserControl, IClientControl
	{
		/// <summary>
		/// Each of these fields starts as null and is assigned in the constructor, so all of them
		/// are non-null once construction succeeds.
		/// </summary>
		private galriTra.Admin.Settings.Sub.Settings.Controls.PackMixerSettingsControl PackMixer = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.LogObtainerCtrl logobtainer = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.KeyControl keycontrol = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.ServerRebootControl srvcontrol = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.DBManagementControl dbmanagementcontrol = null;
		/// <summary>
		/// Two separate DBTableControl instances are kept in their own fields, both built with the
		/// same color group.
		/// </summary>
		private galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl dbtcontrol_lc = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl dbtcontrol_ur = null;
		private galriTra.Admin.Settings.Sub.Settings.Controls.AdditionalMenu additionalMenu = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ZanzaraSmsControl zanzaraControl = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.WeekWorkTimeControl weekworktimeControl = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.EmailTestControl emailtestControl = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ExtLinesDirectionsControl emergencyLines = null;
	    private galriTra.Admin.Settings.Sub.Settings.Controls.ExternalLicensing extlicensing = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.BlockAdmin blockadmin = null;
        private galriTra.Admin.Settings.Sub.Settings.Controls.WebClient webclient = null;

        /// <summary>
        /// The designer anchors this list to all four edges with AutoScroll on, so it grows with
        /// the control and scrolls when its content overflows.
        /// </summary>
        private galriTra.Controls.SettingsList List;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

    	/// <summary>
    	/// Filled from the server call inside the constructor's try block, before CreateFromServer
    	/// runs.
    	/// </summary>
    	private bool m_enabledRosFirm = false;
        private int m_WebSockCrmFolder = -1;
        private int m_WebSockCrmModeItem = -1;
        private bool m_WebSockSkipAutoChange = false;

		public SystemSettingsControl()
		{
			InitializeComponent();

            SetLanguage();

            PackMixer = new galriTra.Admin.Settings.Sub.Settings.Controls.PackMixerSettingsControl(galriTra.Controls.EColorGroup.GroupSystem);
            logobtainer = new galriTra.Admin.Settings.Sub.Settings.Controls.LogObtainerCtrl(galriTra.Controls.EColorGroup.GroupSystem);
            additionalMenu = new galriTra.Admin.Settings.Sub.Settings.Controls.AdditionalMenu(galriTra.Controls.EColorGroup.GroupSystem);
            keycontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.KeyControl(galriTra.Controls.EColorGroup.GroupSystem);
            srvcontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.ServerRebootControl(galriTra.Controls.EColorGroup.GroupSystem);
            dbmanagementcontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.DBManagementControl(galriTra.Controls.EColorGroup.GroupSystem);
            dbtcontrol_lc = new galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl(galriTra.Controls.EColorGroup.GroupSystem);
            dbtcontrol_ur = new galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl(galriTra.Controls.EColorGroup.GroupSystem);
            zanzaraControl = new galriTra.Admin.Settings.Sub.Settings.Controls.ZanzaraSmsControl(galriTra.Controls.EColorGroup.GroupSystem);
            weekworktimeControl = new galriTra.Admin.Settings.Sub.Settings.Controls.WeekWorkTimeControl(galriTra.Controls.EColorGroup.GroupSystem);
            emailtestControl = new galriTra.Admin.Settings.Sub.Settings.Controls.EmailTestControl(galriTra.Controls.EColorGroup.GroupSystem);
            emergencyLines = new galriTra.Admin.Settings.Sub.Settings.Controls.ExtLinesDirectionsControl(galriTra.Controls.EColorGroup.GroupSystem);
            extlicensing = new galriTra.Admin.Settings.Sub.Settings.Controls.ExternalLicensing(galriTra.Controls.EColorGroup.GroupSystem);
            blockadmin = new galriTra.Admin.Settings.Sub.Settings.Controls.BlockAdmin(galriTra.Controls.EColorGroup.GroupSystem);
            webclient = new galriTra.Admin.Settings.Sub.Settings.Controls.WebClient(galriTra.Controls.EColorGroup.GroupSystem);
            emergencyLines.LangPrefExtension = "emergency";

            // The handler is subscribed only once, here in the constructor, and nothing in this
            // file unsubscribes it.
            webclient.WebClientEnabledChanged += new MethodInvokerBool(webclient_WebClientEnabledChanged);

			// InitializeComponent sets StartOffsetX and StartOffsetY to 0, so these lines override
			// both with 16 once the list exists.
			List.UseColorGroup = true;
			List.ColorGroup = galriTra.Controls.EColorGroup.GroupSystem;
			List.StartOffsetX = 16;
			List.StartOffsetY = 16;

            // The Guid returned here identifies this particular wait-cursor request, and the same
            // value is passed back to CursorClear.
            Guid cguid = ClientStatic.CursorSet(Cursors.WaitCursor);
            try
            {
                m_enabledRosFirm = ClientStatic.CP.Admin_Settings_CheckUseRosFirm();
                CreateFromServer();
            }
            finally
            {
                ClientStatic.CursorClear(cguid);
            }

			// This runs only after CreateFromServer has returned normally, so the layout is
			// computed after the server-driven setup.
			List.UpdatePositions();
		}
		/// <summary>
		/// Only the designer container is disposed here, and only when disposing is true.
		/// base.Dispose runs on both paths.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
         this.List = new galriTra.Controls.SettingsList();
         this.SuspendLayout();
         // 
         // List
         // 
         this.List.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.List.AutoScroll = true;
         this.List.BackColor = System.Drawing.Color.White;
         this.List.Location = new System.Drawing.Point(0, 0);
         this.List.Name = "List";
         this.List.Size = new System.Drawing.Size(576, 424);
         this.List.StartOffsetX = 0;
         this.List.StartOffsetY = 0;
         this.List.TabIndex = 0;
         // 
         // SystemSettingsControl
         // 
         this.BackColor = System.Drawing.Color.White;
         this.Controls.Add(this.List);
         this.Name = "SystemSettingsControl";
         this.Size = new System.Drawing.Size(576, 432);
         this.ResumeLayout(false);
      }
		#endregion
        /// <summary>
        /// This is called from the constructor right after InitializeComponent and before any
        /// sub-setting control is created.
        /// </summary>
        private void SetLanguage()
        {
        }
    }
}
