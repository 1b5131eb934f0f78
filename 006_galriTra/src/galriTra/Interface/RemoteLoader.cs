using System;
using System.Windows.Forms;
using System.Reflection;

namespace galriTra.Interface
{
	/// <summary>
	/// Загружается в отдельном AppDomain'е.
	/// Загружает сборку клиента, запускает ее метод Perform.
	/// Является прокси в сборку клиента, остальные интерфейсы определены тольком в самой сборке клиента.
	/// </summary>
	public class RemoteLoader:MarshalByRefObject
	{
		private Assembly ClientAssembly;
		private Guid id = Guid.Empty;

		public RemoteLoader()
		{
			// The id only tells instances apart in the description written to the log.
			id = Guid.NewGuid();
		}

		public string GetDescription()
		{
			return "RemoteLoader Created on domain '" + AppDomain.CurrentDomain.FriendlyName + "' with id '" + id.ToString() + "'"; 
		}

		/// <summary>
		/// Загрузка сборки-клиента в AppDomain.
		/// </summary>
		/// <param name="assemblyname">assemblyname</param>
		public void LoadAssembly(string assemblyname)
		{
			try
			{
				string adn = AppDomain.CurrentDomain.FriendlyName;
				AppDomain ad = AppDomain.CurrentDomain;
				// Load failures are swallowed; ClientAssembly then stays null and Perform returns
				// 0.
				ClientAssembly = ad.Load(assemblyname);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Запуск клиента и ожидание конца.
		/// </summary>
		/// <returns>0 - не загружена, 1-ок, остальное - код завершения основного сервиса</returns>
		public int Perform()
		{
			if (ClientAssembly != null) 
			{
				// The client must expose galriTra.LoginForm with a static parameterless Perform
				// that returns an int; anything else yields 0.
				Type form = ClientAssembly.GetType("galriTra.LoginForm", false);
				if (form != null)
				{
					try
					{
						MethodInfo perform = form.GetMethod("Perform");
						if (perform != null)
						{
							object res = perform.Invoke(null, null);
							if (res.GetType() == typeof(Int32)) return (Int32)res;
						}
					}
					catch
					{
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// An empty body is enough: the cross-domain call alone is what the ping timer checks for.
		/// </summary>
		public void Ping()
		{
		}
	}
}
