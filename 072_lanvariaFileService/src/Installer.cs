using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace lanvaria.FileService
{
	/// <summary>
	/// Picked up by installutil through this attribute; without it the service account and start
	/// settings below are never applied.
	/// </summary>
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		private ServiceInstaller fService;
		private ServiceProcessInstaller fServiceInstaller;

		private System.ComponentModel.Container components = null;

		public Installer()
		{
            InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			// компонент инсталлятора сервиса
			fServiceInstaller = new ServiceProcessInstaller();

			// параметры работы сервиса
			fServiceInstaller.Account = ServiceAccount.LocalSystem;
			fServiceInstaller.Password = null;
			fServiceInstaller.Username = null;

			// компонент установки параметров сервиса
			fService = new ServiceInstaller();

			// выводимая в службах информация о Вашем сервисе
			fService.DisplayName = "Lanvaria FileService";
			// имя для инсталяции
			fService.ServiceName = "LanvariaFileService";
			// режим запуска 
			fService.StartType = ServiceStartMode.Automatic;

			// добавляем компоненты в инсталлер
			Installers.AddRange( new System.Configuration.Install.Installer[] {
																				   fServiceInstaller,
																				   fService} );
		}
	}
}
