using System;
using System.Collections;
using System.IO;
using System.Text;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
	/// <summary>
	/// The host's plugin jobs: WebClientPlugin.dll loaded through PluginWrapper in the host's own
	/// domain, in a domain of its own, and in lanvaria.PluginStarter.exe over TCP; its methods are
	/// called through the loader and its queries come back to the host.
	/// </summary>
	public class PluginLoadTests
	{
		public static readonly Guid WebClientPluginId = new Guid("C71615EA-8088-440B-AF71-ED5EBFF395D8");

		/// <summary>
		/// A plugin folder holding WebClientPlugin.dll, as the host's Plugins folder does.
		/// </summary>
		public static string PluginFolder(string manifestJson = null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"), "WebClientPlugin");
			Directory.CreateDirectory(dir);
			string dll = typeof(WebClientPlugin.GeneralClass).Assembly.Location;
			File.Copy(dll, Path.Combine(dir, "WebClientPlugin.dll"));
			if (manifestJson != null)
			{
				Directory.CreateDirectory(Path.Combine(dir, "WWW"));
				File.WriteAllText(Path.Combine(dir, "WWW", "manifest.json"), manifestJson);
			}
			return Path.Combine(dir, "WebClientPlugin.dll");
		}

		/// <summary>
		/// The service form call the web client makes: method and base64 JSON input.
		/// </summary>
		public static string ServiceCall(string method, string json)
		{
			CMapperXmlItemSetCollection coll = new CMapperXmlItemSetCollection("params");
			CMapperXmlItemSet input = new CMapperXmlItemSet();
			input.Name = "input";
			coll.Add(input);
			input.SubSets.Add(Param("method", method));
			input.SubSets.Add(Param("inputdata", Convert.ToBase64String(Encoding.UTF8.GetBytes(json))));
			return coll.WriteToXml("params");
		}

		private static CMapperXmlItemSet Param(string name, string value)
		{
			CMapperXmlItemSet p = new CMapperXmlItemSet();
			p.Name = "parameter";
			p.IdName = name;
			p.Add(CMapperXmlItem.GetItem("paramvalue", value));
			return p;
		}

		/// <summary>
		/// The JSON object a service form call answers with.
		/// </summary>
		public static Hashtable ServiceResult(string xml)
		{
			CMapperXmlItemSetCollection coll = CMapperXmlItemSetCollection.FromXml(xml);
			foreach (CMapperXmlItemSet set in coll)
				if (set.Name == "output")
					foreach (CMapperXmlItemSet p in set.SubSets)
						for (int i = 0; i < p.Count; i++)
							if (p[i].Key == "paramvalue")
								return ParserJSON.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(CMapperXmlItem.GetValueName(p[i])))) as Hashtable;
			return null;
		}

		/// <summary>
		/// The host's side of the plugin's queries: a server with no OkApp licence.
		/// </summary>
		public class Host
		{
			public readonly ArrayList Queries = ArrayList.Synchronized(new ArrayList());
			/// <summary>
			/// The server's web folder, answered to "getpath".
			/// </summary>
			public string WwwFolder = "";

			public string OnQuery(object sender, string xml)
			{
				Queries.Add(xml);
				CMapperXmlItemSetCollection q = CMapperXmlItemSetCollection.FromXml(xml);
				CMapperXmlItemSetCollection ans = new CMapperXmlItemSetCollection("result");
				foreach (CMapperXmlItemSet set in q)
				{
					CMapperXmlItemSet a = new CMapperXmlItemSet();
					a.Name = set.Name;
					if (set.Name == "getlicense")
						a.Add(CMapperXmlItem.GetItem("json", "{\"licenses\":[]}"));
					else if (set.Name == "getpath")
						a.Add(CMapperXmlItem.GetItem("www", WwwFolder));
					else
						continue;
					ans.Add(a);
				}
				return ans.WriteToXml("result");
			}
		}

		/// <summary>
		/// The folder of the test build, where lanvaria.PluginStarter.exe stands beside the
		/// libraries (xunit runs shadow copies elsewhere).
		/// </summary>
		public static string BuildFolder
		{
			get { return Path.GetDirectoryName(new Uri(typeof(PluginLoadTests).Assembly.CodeBase).LocalPath); }
		}

		/// <summary>
		/// The host's settings: the starter for this plugin (PlugTcp_&lt;name&gt;), as an install
		/// folder would have it beside the host.
		/// </summary>
		public static void UseHostSettings()
		{
			string config = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>" +
				"<add key=\"PlugTcp_webclientplugin\" value=\"" + Path.Combine(BuildFolder, "lanvaria.PluginStarter.exe") + "\" />" +
				"</appSettings></configuration>");
			AppConfiguration.Init(config);
		}

		private static void LoadCallAndQuery(EPluginLoadMode mode)
		{
			UseHostSettings();
			string path = PluginFolder();
			PluginLoader loader = PluginWrapper.GetPluginLoader(path, (int)mode, 0);
			Assert.NotNull(loader);
			try
			{
				Assert.Equal((int)mode, loader.LoadType);
				Assert.True(PluginWrapper.CheckLoaded(WebClientPluginId));
				Assert.Same(loader, PluginWrapper.GetPluginLoader(WebClientPluginId));
				Assert.Equal("WebClient service plugin", loader.GetModuleName());
				Assert.Contains("Provides service functions of webclient", loader.GetForms());

				// A service call asks the host for the OkApp licence; with none it is refused.
				Host host = new Host();
				loader.OnQueryDetailed += host.OnQuery;
				Hashtable res = ServiceResult(loader.PrepareShow(ServiceCall("getuserdata", "{\"key\":\"k\"}")));
				Assert.Equal(107, Utils.IsNullInt(res["error"], 0));
				Assert.Contains(host.Queries.ToArray(), q => ((string)q).Contains("getlicense") && ((string)q).Contains("2000"));
			}
			finally
			{
				PluginWrapper.UnloadAll();
				AppConfiguration.Init();
			}
			Assert.False(PluginWrapper.CheckLoaded(WebClientPluginId));
		}

		[Fact]
		public void AnAssemblyWithoutThePluginContractIsRefused()
		{
			string dir = Path.GetDirectoryName(PluginFolder());
			string path = Path.Combine(dir, "Lanvaria.Common.dll");
			File.Copy(typeof(Lanvaria.Common.Objects.Utils).Assembly.Location, path);
			Assert.Null(PluginWrapper.GetPluginLoader(path, (int)EPluginLoadMode.AnotherDomain, 0));
			Assert.Null(PluginWrapper.GetPluginLoader(Path.Combine(dir, "Missing.dll"), (int)EPluginLoadMode.AnotherDomain, 0));
			Assert.Equal(0, PluginWrapper.CountLoaded);
		}

		/// <summary>The loader's handlers subscribed to the domain's event of that name.</summary>
		private static int Handlers(RemotePluginLoader loader, string domainEvent)
		{
			Delegate d = (Delegate)typeof(AppDomain).GetField(domainEvent, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
			return d == null ? 0 : Array.FindAll(d.GetInvocationList(), h => h.Target == loader).Length;
		}

		[Fact]
		public void ResolveHandlersHookedOnceEachWhenSetTwice()
		{
			RemotePluginLoader loader = new RemotePluginLoader();
			loader.HandleExceptions(true);
			loader.HandleExceptions(true);
			try
			{
				Assert.Equal(1, Handlers(loader, "AssemblyResolve"));
				Assert.Equal(1, Handlers(loader, "ResourceResolve"));
			}
			finally
			{
				loader.Unhandle();
				ResolveEventHandler res = (ResolveEventHandler)typeof(RemotePluginLoader).GetField("m_ResourceResolve", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loader);
				AppDomain.CurrentDomain.ResourceResolve -= res;
				for (int i = 0; i < 2; i++)
					AppDomain.CurrentDomain.AssemblyResolve -= res;
			}
		}

		[Fact]
		public void PluginLoadsInTheHostsDomain()
		{
			LoadCallAndQuery(EPluginLoadMode.ApplicationDomain);
		}

		[Fact]
		public void PluginLoadsInADomainOfItsOwn()
		{
			LoadCallAndQuery(EPluginLoadMode.AnotherDomain);
		}

		[Fact]
		public void PluginRunsInThePluginStarterOverTcp()
		{
			LoadCallAndQuery(EPluginLoadMode.AnotherProcess);
		}
	}
}
