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
        return (Process.Start(new ProcessStartInfo(Path.Combine(output, program)) { WorkingDirectory = output, RedirectStandardOutput = true }), log);
    }

    private static void Stop(Process process)
    {
        Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
        Assert.True(process.WaitForExit(15000));
    }

    [Fact]
    public void FirstTicksAfterTenMinutesReachTheStandIn()
    {
        string root = RepoRoot();
        MpsStandIn.Install(Path.Combine(root, "007_SelreLin", "bin", "Debug", "net10.0"));
        MpsStandIn.Install(Path.Combine(root, "006_TelraVo", "bin", "Debug", "net10.0"), MpsStandIn.Printer());
        var (monitoring, monitoringLog) = Start("006_TelraVo", "TelraVo", "monitoring");
        var (updator, updatorLog) = Start("007_SelreLin", "SelreLin", "updator");
        try
        {
            Thread.Sleep(TimeSpan.FromMinutes(9));
            Assert.Empty(MpsStandIn.Received("sendMonitoringData"));
            Assert.Single(MpsStandIn.WaitFor("sendMonitoringData", 1, 150));
            MpsStandIn.WaitFor("getAgentUpdateInfo2", 2, 60);
        }
        finally
        {
            Stop(monitoring);
            Stop(updator);
        }
        Assert.NotEmpty(MpsStandIn.Received("getCommands"));
        Assert.Equal(2, MpsStandIn.Received("getMonitoringSettings").Count);
        Assert.Contains("***** Now check and applying interval: 101", File.ReadAllText(monitoringLog));
        Assert.Contains("CheckPerformInterval...", File.ReadAllText(updatorLog));
        Assert.Equal(2, MpsStandIn.Received("getAgentUpdateInfo2").Count);
    }

    [Theory]
    [InlineData("006_TelraVo", "TelraVo", "monitoring", "*** MONITORING RELEASE ***")]
    [InlineData("007_SelreLin", "SelreLin", "updator", "*** UPDATE RELEASE ***")]
    public void StartsWritesItsLogAndStopsCleanly(string part, string program, string logName, string startLine)
    {
        var (process, log) = Start(part, program, logName);
        string text = "";
        for (var deadline = DateTime.Now.AddSeconds(30); !text.Contains("Application started") && DateTime.Now < deadline; Thread.Sleep(200))
            text = File.Exists(log) ? File.ReadAllText(log) : "";

        Stop(process);
        Assert.Equal(0, process.ExitCode);
        Assert.Contains(startLine, text);
        Assert.Contains("Application started", text);
        // The timers' first tick comes ten minutes after the start.
        Assert.DoesNotContain("Elapsed Start", File.ReadAllText(log));
    }
}
