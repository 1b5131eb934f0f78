/*
 * Registers the program with Windows at install time. The install utility finds this class through
 * RunInstaller(true) and runs two installers: a process installer that sets the LocalSystem
 * account, and a service installer that creates a service started automatically at boot.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace lanvaria.VideoConf
{
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		private ServiceInstaller fService;
		private ServiceProcessInstaller fServiceInstaller;

        private Container components=null;

        public Installer ()
		{
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.fServiceInstaller = new ServiceProcessInstaller();
            this.fService = new ServiceInstaller();
            // 
            // fServiceInstaller
            // 
            this.fServiceInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.fServiceInstaller.Password = null;
            this.fServiceInstaller.Username = null;
            // 
            // fService
            // 
            this.fService.DisplayName = "Lanvaria VideoConf";
            this.fService.ServiceName = "LanvariaVideoConfService";
            this.fService.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // Installer
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                                                                                      this.fServiceInstaller,
                                                                                      this.fService});

        }
        #endregion // END Component Designer generated code
    }
}
