using System.Diagnostics;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>006 and 007 started as programs from their build output, then stopped as a service manager stops them.</summary>
public class WorkerProgramTests
{
    internal static string RepoRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "GalrotixMps.slnx")))
            folder = folder.Parent;
        return folder.FullName;
    }

    private static (Process process, string log) Start(string part, string program, string logName)
    {
        string output = Path.Combine(RepoRoot(), part, "bin", "Debug", "net10.0");
        string log = Path.Combine(output, "Logs", $"{logName}{DateTime.Now:yyyyMMdd}-000.log");
        if (File.Exists(log)) File.Delete(log);
        return (Launch(Path.Combine(output, program)), log);
    }

    /// <summary>
    /// Starts a program in its own folder; its console output is read and dropped.
    /// </summary>
    internal static Process Launch(string path)
    {
        var process = Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path), RedirectStandardOutput = true });
        process.BeginOutputReadLine();
        return process;
    }

    /// <summary>
    /// Reads the log until it holds the text or 30 seconds have passed, and gives what it read last.
    /// </summary>
    private static string WaitForLog(string log, string text)
    {
        string read = "";
        for (var deadline = DateTime.Now.AddSeconds(30); !read.Contains(text) && DateTime.Now < deadline; Thread.Sleep(200))
            read = File.Exists(log) ? File.ReadAllText(log) : "";
        return read;
    }

    private static void Stop(Process process)
    {
        Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
        Assert.True(process.WaitForExit(15000));
    }

    /// <summary>
    /// 006 as installed, with 005 beside it, and 007 from its build output run against the stand-in;
    /// the update that 006 downloads at its first tick is applied by 005 through GalroTixCore.sh.
    /// </summary>
    [Fact]
    public void FirstTicksAfterTenMinutesReachTheStandInAndTheUpdateIsApplied()
    {
        string install = UpdateTests.InstallDir;
        MpsStandIn.Install(Path.Combine(RepoRoot(), "SelreLin", "bin", "Debug", "net10.0"));
        MpsStandIn.Install(install, MpsStandIn.Printer());
        string served = Directory.CreateDirectory(Path.Combine(MpsStandIn.Data, "download")).FullName;
        using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(served, "e2e-update.zip"), System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("e2e-applied.txt").Open()))
                writer.Write("applied by 005");
        string monitoringLog = Path.Combine(install, "Logs", $"monitoring{DateTime.Now:yyyyMMdd}-000.log");
        if (File.Exists(monitoringLog)) File.Delete(monitoringLog);

        MpsStandIn.WithAnswer("getAgentUpdateInfo2", UpdateTests.UpdateAnswer(("GalroTixMpsSvcV3", "ZIP", "3.0.0.9", "e2e-update.zip")), () =>
        {
            var core = Launch(install + "ZenneRo");
            Launch(install + "TelraVo");
            var (_, updatorLog) = Start("SelreLin", "SelreLin", "updator");
            try
            {
                Thread.Sleep(TimeSpan.FromMinutes(9));
                Assert.Empty(MpsStandIn.Received("sendMonitoringData"));
                Assert.Single(MpsStandIn.WaitFor("sendMonitoringData", 1, 150));
                MpsStandIn.WaitFor("getAgentUpdateInfo2", 2, 60);
                Assert.NotEmpty(MpsStandIn.Received("getCommands"));
                Assert.Equal(2, MpsStandIn.Received("getMonitoringSettings").Count);
                // The stand-in records the body before it answers: the pass logs its end after that.
                Assert.Contains("***** Now check and applying interval: 101", WaitForLog(monitoringLog, "MonitoringTimer..."));
                Assert.Contains("CheckPerformInterval...", File.ReadAllText(updatorLog));

                // 005 passes every three minutes.
                for (var deadline = DateTime.Now.AddMinutes(4); !File.Exists(install + "e2e-applied.txt") && DateTime.Now < deadline;)
                    Thread.Sleep(1000);
                Assert.Equal("applied by 005", File.ReadAllText(install + "e2e-applied.txt"));
                Assert.False(Directory.Exists(install + "download"));
            }
            finally
            {
                core.Kill();
                UpdateTests.End("TelraVo");
                UpdateTests.End("SelreLin");
                File.Delete(install + "e2e-applied.txt");
            }
        });
    }

    [Theory]
    [InlineData("TelraVo", "TelraVo", "monitoring", "*** MONITORING RELEASE ***")]
    [InlineData("SelreLin", "SelreLin", "updator", "*** UPDATE RELEASE ***")]
    public void StartsWritesItsLogAndStopsCleanly(string part, string program, string logName, string startLine)
    {
        var (process, log) = Start(part, program, logName);
        string text = WaitForLog(log, "Application started");

        Stop(process);
        Assert.Equal(0, process.ExitCode);
        Assert.Contains(startLine, text);
        Assert.Contains("Application started", text);
        // The timers' first tick comes ten minutes after the start.
        Assert.DoesNotContain("Elapsed Start", File.ReadAllText(log));
    }

    [Fact]
    public void FailedStartIsReportedWithItsExitCode()
    {
        // A settings file that is not JSON, in the folder the program starts in, fails the host's build.
        var folder = Directory.CreateTempSubdirectory();
        File.WriteAllText(Path.Combine(folder.FullName, "appsettings.json"), "{ not json");
        try
        {
            var process = Process.Start(new ProcessStartInfo(Path.Combine(RepoRoot(), "TelraVo", "bin", "Debug", "net10.0", "TelraVo"))
                { WorkingDirectory = folder.FullName, RedirectStandardError = true });
            string error = process.StandardError.ReadToEnd();
            Assert.True(process.WaitForExit(30000));
            Assert.Equal(1, process.ExitCode);
            Assert.Contains("appsettings.json", error);
        }
        finally
        {
            folder.Delete(true);
        }
    }
}
