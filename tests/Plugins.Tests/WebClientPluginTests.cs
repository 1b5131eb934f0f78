using System;
using System.IO;
using lanvaria.Classes;
using lanvaria.Plugins;
using Xunit;

namespace Plugins.Tests
{
	/// <summary>
	/// WebClientPlugin's own jobs that run without the product server's database and the module
	/// store, loaded as the host loads it.
	/// </summary>
	public class WebClientPluginTests
	{
		[Fact]
		public void FirstStartCopiesTheWebFilesNamedInInstallConfig()
		{
			string path = PluginLoadTests.PluginFolder();
			string dir = Path.GetDirectoryName(path);
			File.WriteAllText(Path.Combine(dir, "install.config"), "{\"wwwDir\":\"WWW\",\"defaultModules\":[]}");
			Directory.CreateDirectory(Path.Combine(dir, "WWW", "app"));
			File.WriteAllText(Path.Combine(dir, "WWW", "app", "index.html"), "<html></html>");

			PluginLoadTests.Host host = new PluginLoadTests.Host();
			host.WwwFolder = Path.Combine(Path.GetTempPath(), "www-" + Guid.NewGuid().ToString("N"));
			PluginLoader loader = PluginWrapper.GetPluginLoader(path, (int)EPluginLoadMode.AnotherDomain, 0);
			try
			{
				loader.OnQueryDetailed += host.OnQuery;
				loader.DoQuerySimple(EDoQueryType.PluginStarted);
				Assert.Equal("<html></html>", File.ReadAllText(Path.Combine(host.WwwFolder, "app", "index.html")));

				// The started notice is handled once.
				Directory.Delete(host.WwwFolder, true);
				loader.DoQuerySimple(EDoQueryType.PluginStarted);
				Assert.False(Directory.Exists(host.WwwFolder));
			}
			finally
			{
				PluginWrapper.UnloadAll();
			}
		}

		[Fact]
		public void ModuleVersionIsTheManifestsAppVersionWhenItIsAVersion()
		{
			foreach (var c in new[] { new[] { "{\"appVersion\":\"2.11.0.140704\"}", "2.11.0.140704" }, new[] { "{\"appVersion\":\"2.x\"}", "1.0.2" } })
			{
				PluginLoader loader = PluginWrapper.GetPluginLoader(PluginLoadTests.PluginFolder(c[0]), (int)EPluginLoadMode.AnotherDomain, 0);
				try
				{
					Assert.Equal(c[1], loader.GetModuleVersion());
				}
				finally
				{
					PluginWrapper.UnloadAll();
				}
			}
		}
	}
}
