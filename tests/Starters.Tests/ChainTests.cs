using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Starters.Tests
{
    /// <summary>
    /// Runs the starter chain's programs, as built, in a prepared temporary install folder.
    /// </summary>
    public class ChainTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "starters_" + Guid.NewGuid().ToString("N"));

        public ChainTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose()
        {
            // Programs started by the chain (a starter waiting in its message box) are ended here.
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(proc, "cmdline")).Contains(m_Dir))
                        Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                }
                catch { }
            }
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        private static string Built(string assembly)
        {
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(ChainTests).Assembly.CodeBase).LocalPath), assembly + ".exe");
        }

        private void Install(string assembly, string asName = null, bool withConfig = true)
        {
            string target = Path.Combine(m_Dir, (asName ?? assembly) + ".exe");
            File.Copy(Built(assembly), target);
            if (withConfig) File.Copy(Built(assembly) + ".config", target + ".config");
        }

        private string Put(string relative, string text)
        {
            string path = Path.Combine(m_Dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private int Run(string exe, int seconds, string registry = null)
        {
            var si = new ProcessStartInfo("mono", "\"" + Path.Combine(m_Dir, exe) + "\"") { UseShellExecute = false, WorkingDirectory = m_Dir };
            if (registry != null) si.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process p = Process.Start(si))
            {
                Assert.True(p.WaitForExit(seconds * 1000), exe + " did not end");
                return p.ExitCode;
            }
        }

        private string WaitLog(string sub, string line)
        {
            string dir = Path.Combine(m_Dir, "Log", sub);
            for (int i = 0; i < 300; i++)
            {
                if (Directory.Exists(dir))
                    foreach (string f in Directory.GetFiles(dir))
                    {
                        string text;
                        using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            text = new StreamReader(s).ReadToEnd();
                        if (text.Contains(line)) return text;
                    }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("log line not written: " + line);
        }

        [Fact]
        public void StarterMovesLiveUpdateAndEndsWithoutClientLibrary()
        {
            Install("lanvaria.ClientStarter4");
            string update = Put(Path.Combine("LiveUpdate", "Res", "r.txt"), "r");
            Put(Path.Combine("LiveUpdate", "new.txt"), "n");
            var si = new ProcessStartInfo("mono", "\"" + Path.Combine(m_Dir, "lanvaria.ClientStarter4.exe") + "\"") { UseShellExecute = false };
            Process.Start(si).Dispose();

            WaitLog("Starter", "Main assembly file not found");
            Assert.True(File.Exists(Path.Combine(m_Dir, "new.txt")));
            Assert.True(File.Exists(Path.Combine(m_Dir, "Res", "r.txt")));
            Assert.False(Directory.Exists(Path.GetDirectoryName(Path.GetDirectoryName(update))));
        }

        [Fact]
        public void BootstrapFindsFramework4ThroughTesterAndStartsStarter4()
        {
            Install("lanvaria.ClientStarter");
            Install("lanvaria.ClientStarter4", withConfig: false);
            Install("lanvaria.TesterFW4");
            // The registry a Windows machine with .NET 4 has, in a registry of this test's own.
            string registry = Path.Combine(m_Dir, "registry");
            Put(Path.Combine("registry", "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full", "1033", "values.xml"),
                "<values><value name=\"Install\" type=\"int\">1</value></values>");

            Assert.Equal(0, Run("lanvaria.ClientStarter.exe", 60, registry));

            Assert.Contains("sku=\".NETFramework,Version=v4.0\"", File.ReadAllText(Path.Combine(m_Dir, "lanvaria.ClientStarter4.exe.config")));
            WaitLog("Starter", "Loading Client application FW40");
        }

        [Fact]
        public void Copier4MovesLiveUpdateAndRelaunchesStarter4()
        {
            Install("lanvaria.ClientCopier4");
            Install("lanvaria.TesterFW4", "lanvaria.ClientStarter4");
            Put(Path.Combine("LiveUpdate", "new.txt"), "n");

            Assert.Equal(0, Run("lanvaria.ClientCopier4.exe", 60));

            Assert.Equal("n", File.ReadAllText(Path.Combine(m_Dir, "new.txt")));
            Assert.False(File.Exists(Path.Combine(m_Dir, "LiveUpdate", "new.txt")));
            WaitLog("Copier", "Success launch 4.0");
        }

        [Fact]
        public void CopierMovesLiveUpdateAndRelaunchesStarter()
        {
            Install("lanvaria.ClientCopier");
            Install("lanvaria.TesterFW4", "lanvaria.ClientStarter");
            Put(Path.Combine("LiveUpdate", "lanvaria.ClientStarter.exe.config"), "<configuration/>");
            Put(Path.Combine("LiveUpdate", "new.txt"), "n");

            Assert.Equal(0, Run("lanvaria.ClientCopier.exe", 60));

            Assert.Equal("n", File.ReadAllText(Path.Combine(m_Dir, "new.txt")));
            Assert.Equal("<configuration/>", File.ReadAllText(Path.Combine(m_Dir, "lanvaria.ClientStarter.exe.config")));
            string log = WaitLog("Copier", "Launching lanvaria.Client...");
            Assert.DoesNotContain("File not found 'lanvaria.ClientStarter.exe'", log);
        }

        [Fact]
        public void ServerCopierMergesConfigsSavesOldFilesAndMovesNewVersion()
        {
            Install("lanvaria.ServerCopier");
            Install("lanvaria.TesterFW4", "lanvaria.ServerForm");
            Put("lanvaria.SrvLib.dll", "old");
            Put("lanvaria.ServerService.exe.config", "<configuration><appSettings><add key=\"A\" value=\"old\"/></appSettings></configuration>");
            Put(Path.Combine("NewVersion", "lanvaria.SrvLib.dll"), "new");
            Put(Path.Combine("NewVersion", "lanvaria.ServerService.exe.config"), "<configuration><appSettings><add key=\"A\" value=\"new\"/><add key=\"B\" value=\"new\"/></appSettings></configuration>");

            Assert.Equal(0, Run("lanvaria.ServerCopier.exe", 120));

            string config = File.ReadAllText(Path.Combine(m_Dir, "lanvaria.ServerService.exe.config"));
            Assert.Contains("key=\"A\" value=\"old\"", config);
            Assert.Contains("key=\"B\" value=\"new\"", config);
            Assert.Equal("new", File.ReadAllText(Path.Combine(m_Dir, "lanvaria.SrvLib.dll")));
            string saved = Directory.GetDirectories(Path.Combine(m_Dir, "SavedOldVersions"))[0];
            Assert.Equal("old", File.ReadAllText(Path.Combine(saved, "lanvaria.SrvLib.dll")));
            Assert.False(Directory.Exists(Path.Combine(m_Dir, "NewVersion")));
            Assert.Contains("Starting application...", WaitLog("Copier", "Done!"));
        }
    }
}
