/*
 * A Windows Forms user control that fills a SettingsList with administrator settings panels. The
 * constructor runs the designer layout first, then builds every sub-control with the Administrator
 * color group, then styles the list and sets its offsets. After that it asks the server whether
 * RosFirm is in use and calls CreateFromServer under a wait cursor. List positions are updated
 * last, once content and offsets are in place.
 */
namespace galriTra.Admin.Settings.Sub.Settings
{
    #region ----- Using -----
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using lanvaria;
    using galriTra;
    using galriTra.Controls;
    #endregion

    /// <summary>
    /// Summary description for SystemSettingsControl.
    /// </summary>
    public partial class SystemSettingsControl : System.Windows.Forms.UserControl, galriTra.IClientControl
    {

#region --- Fields ---

        /// <summary>
        /// Each panel field is assigned once in the constructor, always with
        /// EColorGroup.Administrator.
        /// </summary>
        private galriTra.Admin.Settings.Sub.Settings.Controls.PackMixerSettingsControl PackMixer;
        private galriTra.Admin.Settings.Sub.Settings.Controls.LogObtainerCtrl logobtainer;
        private galriTra.Controls.SettingsList List;
        private galriTra.Admin.Settings.Sub.Settings.Controls.KeyControl keycontrol;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ServerRebootControl srvcontrol;
        private galriTra.Admin.Settings.Sub.Settings.Controls.DBManagementControl dbmanagementcontrol;
        /// <summary>
        /// DBTableControl is used for two separate instances, one in this field and one in the
        /// next.
        /// </summary>
        private galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl dbtcontrol_lc;
        private galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl dbtcontrol_ur;
        private galriTra.Admin.Settings.Sub.Settings.Controls.AdditionalMenu additionalMenu;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ZanzaraSmsControl zanzaraControl;
        private galriTra.Admin.Settings.Sub.Settings.Controls.YandexSpeechKitControl speechkitControl;
        private galriTra.Admin.Settings.Sub.Settings.Controls.WeekWorkTimeControl weekworktimeControl;
        private galriTra.Admin.Settings.Sub.Settings.Controls.EmailTestControl emailtestControl;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ExtLinesDirectionsControl emergencyLines;
        private galriTra.Admin.Settings.Sub.Settings.Controls.ExternalLicensing extlicensing;
        private galriTra.Admin.Settings.Sub.Settings.Controls.BlockAdmin blockadmin;
        private galriTra.Admin.Settings.Sub.Settings.Controls.WebClient webclient;
        private galriTra.Admin.Settings.Sub.Settings.Controls.WebCrmSettings webcrmsettings;
        private galriTra.Admin.Settings.Sub.Settings.Controls.CertX509 certx509;
        private galriTra.Admin.Settings.Sub.Settings.Controls.Bpium bpium;
        /// <summary>
        /// InitializeComponent never assigns this container, so Dispose has to tolerate a null
        /// value here.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// This flag stays false until the constructor asks the server. That call comes before
        /// CreateFromServer, so CreateFromServer already sees the server's answer.
        /// </summary>
        private bool m_enabledRosFirm = false;
#endregion

#region --- Internal ---

        private bool m_IsSettingValues = false;
        Guid m_LastNotifyId = Guid.Empty;

#endregion

#region --- Constructor ---

		public SystemSettingsControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// SetLanguage has an empty body, so this call leaves the control unchanged.
			SetLanguage();

            // Every panel gets the same Administrator group that the list itself is given below,
            // so the colors match.
            PackMixer = new galriTra.Admin.Settings.Sub.Settings.Controls.PackMixerSettingsControl(EColorGroup.Administrator);
            logobtainer = new galriTra.Admin.Settings.Sub.Settings.Controls.LogObtainerCtrl(EColorGroup.Administrator);

            additionalMenu = new galriTra.Admin.Settings.Sub.Settings.Controls.AdditionalMenu(EColorGroup.Administrator);
            keycontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.KeyControl(EColorGroup.Administrator);
            srvcontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.ServerRebootControl(EColorGroup.Administrator);
            dbmanagementcontrol = new galriTra.Admin.Settings.Sub.Settings.Controls.DBManagementControl(EColorGroup.Administrator);

            dbtcontrol_lc = new galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl(EColorGroup.Administrator);
            dbtcontrol_ur = new galriTra.Admin.Settings.Sub.Settings.Controls.DBTableControl(EColorGroup.Administrator);
            zanzaraControl = new galriTra.Admin.Settings.Sub.Settings.Controls.ZanzaraSmsControl(EColorGroup.Administrator);
            speechkitControl = new galriTra.Admin.Settings.Sub.Settings.Controls.YandexSpeechKitControl(EColorGroup.Administrator);
            weekworktimeControl = new galriTra.Admin.Settings.Sub.Settings.Controls.WeekWorkTimeControl(EColorGroup.Administrator);
            emailtestControl = new galriTra.Admin.Settings.Sub.Settings.Controls.EmailTestControl(EColorGroup.Administrator);
            emergencyLines = new galriTra.Admin.Settings.Sub.Settings.Controls.ExtLinesDirectionsControl(EColorGroup.Administrator);
            extlicensing = new galriTra.Admin.Settings.Sub.Settings.Controls.ExternalLicensing(EColorGroup.Administrator);
            blockadmin = new galriTra.Admin.Settings.Sub.Settings.Controls.BlockAdmin(EColorGroup.Administrator);
            webclient = new galriTra.Admin.Settings.Sub.Settings.Controls.WebClient( EColorGroup.Administrator );
            webcrmsettings=new galriTra.Admin.Settings.Sub.Settings.Controls.WebCrmSettings(EColorGroup.Administrator);
            certx509 = new Controls.CertX509(EColorGroup.Administrator);
            bpium = new Controls.Bpium(EColorGroup.Administrator);

            // устанавливаем префикс для всех текстовых сообщений панели аварийных внешних линий из файла локализации
            emergencyLines.LangPrefExtension = "emergency";

            // UseColorGroup makes the list apply the ColorGroup that is set on the next line.
            List.UseColorGroup = true;
            List.ColorGroup = EColorGroup.Administrator;

            // отступ от левой стороны панели до первого элемента списка
            List.StartOffsetX = 16;
            // отступ от верхнего края панели до первого элемента списка
            List.StartOffsetY = 16;

            // CursorSet returns a token that CursorClear needs in order to undo this exact cursor
            // change. Releasing it in finally restores the cursor even if a server call throws.
            // The exception still leaves the constructor afterwards.
            Guid g = ClientStatic.CursorSet( Cursors.WaitCursor );
            try
            {
                // A server round trip made while the control is being built. A slow server delays
                // construction, with the wait cursor showing.
                m_enabledRosFirm = ClientStatic.CP.Admin_Settings_CheckUseRosFirm();
                CreateFromServer();
            }
            finally
            {
                ClientStatic.CursorClear(g);
            }
            // This call sits outside the try, so it is skipped when a server call throws. When it
            // runs, it sees the 16/16 offsets, which replace the 0/0 values from
            // InitializeComponent.
            List.UpdatePositions();
		}

#endregion

        #region ----- Component Designer generated code -----
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// A true value means Dispose was called explicitly, so the managed container can be
			// released. A false value comes from finalization, where only the base class cleans
			// up.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			// The base class is disposed on both paths, after the container.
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
        #endregion
        /// <summary>
        /// Called only from the constructor, right after InitializeComponent and before any panel
        /// exists.
        /// </summary>
        private void SetLanguage()
		{
        }
    }
}
