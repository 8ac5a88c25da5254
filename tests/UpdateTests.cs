using System.Diagnostics;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using QuavoFen;
using QuavoFen.Modules;
using SelreLin;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>Updates and process control on Linux, with the programs installed in /root/GalrotixMpsServicesLinux by run-tests.sh.</summary>
public class UpdateTests
{
    internal const string InstallDir = "/root/GalrotixMpsServicesLinux/";

    internal static Process[] Running(string name) =>
        Process.GetProcessesByName(name).Where(p => !p.HasExited).ToArray();

    /// <summary>
    /// Ends the processes of that name that a test's call started.
    /// </summary>
    internal static void End(string name)
    {
        foreach (var process in Running(name))
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    internal static string UpdateAnswer(params (string appName, string appType, string version, string file)[] updates) =>
        "[" + string.Join(",", updates.Select(u =>
            $"{{\"appName\":\"{u.appName}\",\"appType\":\"{u.appType}\",\"version\":\"{u.version}\",\"downloadUrl\":\"http://127.0.0.1:5080/download/{u.file}\"}}")) + "]";

    [Fact]
    public void UpdateCheckDownloadsAndAppliesNewerVersions()
    {
        MpsStandIn.Install();
        string baseDir = AppContext.BaseDirectory;
        string served = Directory.CreateDirectory(Path.Combine(MpsStandIn.Data, "download")).FullName;
        using (var zip = ZipFile.Open(Path.Combine(served, "agent-update.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("agent-note.txt").Open()))
                writer.Write("agent 3.0.0.5");
        File.WriteAllText(Path.Combine(served, "core-update.txt"), "core 3.0.0.5");
        File.WriteAllText(Path.Combine(served, "same-version.txt"), "not newer");
        try
        {
            MpsStandIn.WithAnswer("getAgentUpdateInfo2", UpdateAnswer(("GalroTixAgentV3", "ZIP", "3.0.0.5", "agent-update.zip"),
                ("GalroTixCoreSvcV3", "COU", "3.0.0.10", "core-update.txt"), ("GalroTixMpsSvcV3", "SVC", "3.0.0.2", "same-version.txt")),
                () => new UpdateManager("GalroTixMpsSvc", NullLogger.Instance).OnScheduledTimedEvent());

            var asked = Assert.Single(MpsStandIn.Received("getAgentUpdateInfo2")).AsArray();
            Assert.Equal(4, asked.Count);
            Assert.All(asked, v => Assert.Equal(("DEV-TEST-0001", 7, 11), ((string)v["deviceSerial"], (int)v["rentalcompanyId"], (int)v["accountId"])));
            Assert.Equal("agent 3.0.0.5", File.ReadAllText(Path.Combine(baseDir, "download", "agent-note.txt")));
            Assert.False(File.Exists(Path.Combine(baseDir, "download", "agent-update.zip")));
            Assert.Equal("core 3.0.0.5", File.ReadAllText(Path.Combine(baseDir, "core-update.txt")));
            Assert.False(File.Exists(Path.Combine(baseDir, "download", "same-version.txt")));
            // The core is replaced between stopping and starting ZenneRo, which starts from the install folder.
            Assert.Single(Running("ZenneRo"));
            var versions = MpsConfigurationManager.GetCurrentVersionInfos().ToDictionary(v => v.AppName, v => v.Version);
            Assert.Equal(("3.0.0.5", "3.0.0.10", "3.0.0.2"), (versions["GalroTixAgentV3"], versions["GalroTixCoreSvcV3"], versions["GalroTixMpsSvcV3"]));
        }
        finally
        {
            End("ZenneRo");
            Directory.Delete(Path.Combine(baseDir, "download"), true);
            File.Delete(Path.Combine(baseDir, "core-update.txt"));
        }
    }

    [Fact]
    public void ServicesAreActivatedStoppedAndStartedByName()
    {
        try
        {
            ProcessManager.ActivateService("SelreLin", InstallDir + "SelreLin");
            ProcessManager.ActivateService("SelreLin", InstallDir + "SelreLin");
            Thread.Sleep(500);
            Assert.Single(Running("SelreLin"));

            ProcessManager.StopService("GalrotixMpsUpdateService");
            Thread.Sleep(500);
            Assert.Empty(Running("SelreLin"));

            foreach (var (service, process) in new[] { ("GalrotixMpsMonitoringService", "TelraVo"), ("QuavoFenUpdateService", "ZenneRo") })
            {
                Assert.True(ProcessManager.IsInstalledService(service));
                ProcessManager.StartService(service);
                Thread.Sleep(500);
                Assert.Single(Running(process));
                ProcessManager.StopService(service);
                Thread.Sleep(500);
                Assert.Empty(Running(process));
            }
        }
        finally
        {
            End("SelreLin");
            End("TelraVo");
            End("ZenneRo");
        }
    }

    [Fact]
    public async Task UnixSocketStopsAndStartsTheService()
    {
        string path = Path.Combine(Path.GetTempPath(), "galrotix-test.sock");
        var worker = new GalrotixMpsUpdateWorker(NullLogger<GalrotixMpsUpdateWorker>.Instance);
        await worker.StartAsync(default);
        using var server = new ServiceManagementTcpServer(worker, path);
        try
        {
            foreach (var (command, running) in new[] { ("stop", false), ("start", true) })
            {
                var listening = Task.Run(server.StartListener);
                using var client = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                // The listener starts listening on its own thread.
                for (var deadline = DateTime.Now.AddSeconds(5); !client.Connected; Thread.Sleep(50))
                {
                    try { client.Connect(new UnixDomainSocketEndPoint(path)); }
                    catch (SocketException) when (DateTime.Now < deadline) { }
                }
                client.Send(Encoding.UTF8.GetBytes(command));
                var answer = new byte[16];
                Assert.Equal("ok", Encoding.UTF8.GetString(answer, 0, client.Receive(answer)));
                await listening;
                Assert.Equal(running, worker.IsRunning);
            }
        }
        finally
        {
            await worker.StopAsync(default);
        }
    }
}
