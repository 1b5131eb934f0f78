using System.Configuration.Install;
using System.ServiceProcess;

namespace lanvaria.VideoConf
{
	/// <summary>
	/// Summary description for ProjectInstaller.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		#region Fields (2) 

		/// <summary>
		/// Registers the service itself; its ServiceName must match the name the service control
		/// manager uses to start the process.
		/// </summary>
		private System.ServiceProcess.ServiceInstaller fService;
		/// <summary>
		/// Process-level installer; paired with fService so the service runs under LocalSystem with
		/// no username or password.
		/// </summary>
		private System.ServiceProcess.ServiceProcessInstaller fServiceInstaller;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Installer entry point found through RunInstaller(true); all settings are applied in
		/// InitializeComponent.
		/// </summary>
		public Installer()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		#endregion Constructors 

		#region Methods (2) 

		// Private Methods (2) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			this.fServiceInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.fService = new System.ServiceProcess.ServiceInstaller();
			// 
			// fServiceInstaller
			// 
			this.fServiceInstaller.Account 




				= System.ServiceProcess.ServiceAccount.LocalSystem;
			this.fServiceInstaller.Password = null;
			this.fServiceInstaller.Username = null;
			// 
			// fService
			// 
			this.fService.DisplayName = "Lanvaria Facetime";
			this.fService.ServiceName = "LanvariaFacetimeService";
			this.fService.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// Installer
			// 
			this.Installers.AddRange(
				new System.Configuration.Install.Installer[] {										 this.fServiceInstaller,
																 this.fService});

		}
		#endregion
		#endregion Methods 

	}
}
