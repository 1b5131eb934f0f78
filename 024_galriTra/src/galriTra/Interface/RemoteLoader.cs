using System;
using System.Reflection;
using galriTra;

namespace galriTra.Interface
{
	/// <summary>
	/// Created inside the client domain and used by Loader through a proxy.
	/// </summary>
	public class RemoteLoader : MarshalByRefObject
	{
		Guid id=Guid.Empty;
		Assembly ClientAssembly=null;
		public RemoteLoader()
		{
			id=Guid.NewGuid();
		}
		public string GetDescription()
		{
			return "RemoteLoader Created on domain '"+AppDomain.CurrentDomain.FriendlyName+"' with id '"+id.ToString()+"'";
		}
		public void LoadAssembly(string assemblyname)
		{
			try
			{
				string appname=AppDomain.CurrentDomain.FriendlyName;
				AppDomain appdom = AppDomain.CurrentDomain;
				// A load failure is swallowed. ClientAssembly then stays null and Perform returns
				// 0.
				ClientAssembly=appdom.Load(assemblyname);
			}
			catch
			{
			}
		}
		/// <summary>
		/// This calls the static Perform of galriTra.LoginForm in the loaded assembly. A missing
		/// type, a missing method, a non-int result or an exception all return 0.
		/// </summary>
		public int Perform()
		{
			if (ClientAssembly!=null)
			{
				Type t = ClientAssembly.GetType("galriTra.LoginForm",false);
				if (t!=null)
				{
					try
					{
						MethodInfo method=t.GetMethod("Perform");
						if(method!=null)
						{
							object value=method.Invoke(null,null);
							if (value.GetType()==typeof(int))
							{
								return (int)value;
							}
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
        /// This is intentionally empty. A successful cross-domain call is itself the sign that the
        /// domain is responsive.
        /// </summary>
        public void Ping()
        {
        }
    }
}
