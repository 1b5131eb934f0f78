using System;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The handlers of the database page's buttons that the designer names and the page lacks:
	/// each asks the server for its maintenance job (behind the admin lock) as the backup does,
	/// the long ones in the background with OptimizeReturned telling the outcome.
	/// </summary>
	public partial class DBManagementControl
	{
		private void RunAsync(MethodInvoker job, AsyncCallback done, string sentkey, string senttext)
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;
			job.BeginInvoke(done, null);
			ClientStatic.Notify.ShowInfo(Lang.Get(m_LangPref + sentkey, senttext));
		}

		private void btnOptimizeDb_Click(object sender, EventArgs e)
		{
			RunAsync(delegate { ClientStatic.CP.System_OptimizeDb_Optimize(); }, new AsyncCallback(OptimizeReturned),
				"optimizesent", "Запрос к серверу на оптимизацию базы данных отправлен");
		}

		private void btnOptimizeRemoveDb_Click(object sender, EventArgs e)
		{
			RunAsync(delegate { ClientStatic.CP.System_OptimizeDb_Remove(); }, new AsyncCallback(OptimizeReturned),
				"removesent", "Запрос к серверу на удаление устаревших данных отправлен");
		}

		private void btnClearTask_Click(object sender, EventArgs e)
		{
			RunAsync(delegate { ClientStatic.CP.System_OptimizeDb_ClearTasks(); }, new AsyncCallback(OptimizeReturned),
				"cleartasksent", "Запрос к серверу на очистку задач отправлен");
		}

		private void btnSeedStatistics_Click(object sender, EventArgs e)
		{
			if (!ClientStatic.BlockAdmin_Check())
				return;
			ClientStatic.CP.System_OptimizeDb_SeedStatistics();
			ClientStatic.Notify.ShowInfo(Lang.Get(m_LangPref + "txtoperationfinished", "Операция завершена"));
		}

		private void btnBackupScripts_Click(object sender, EventArgs e)
		{
			RunAsync(delegate { ClientStatic.CP.System_BackupScripts(); }, new AsyncCallback(BackupScrReturned),
				"backupscrsent", "Запрос к серверу на резервное копирование сценариев отправлен");
		}
	}
}
