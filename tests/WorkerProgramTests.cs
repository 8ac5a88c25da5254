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

    [Theory]
    [InlineData("006_TelraVo", "TelraVo", "monitoring", "*** MONITORING RELEASE ***")]
    [InlineData("007_SelreLin", "SelreLin", "updator", "*** UPDATE RELEASE ***")]
    public void StartsWritesItsLogAndStopsCleanly(string part, string program, string logName, string startLine)
    {
        string output = Path.Combine(RepoRoot(), part, "bin", "Debug", "net10.0");
        string log = Path.Combine(output, "Logs", $"{logName}{DateTime.Now:yyyyMMdd}-000.log");
        if (File.Exists(log)) File.Delete(log);

        using var process = Process.Start(new ProcessStartInfo(Path.Combine(output, program)) { WorkingDirectory = output, RedirectStandardOutput = true });
        string text = "";
        for (var deadline = DateTime.Now.AddSeconds(30); !text.Contains("Application started") && DateTime.Now < deadline; Thread.Sleep(200))
            text = File.Exists(log) ? File.ReadAllText(log) : "";

        Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
        Assert.True(process.WaitForExit(15000));
        Assert.Equal(0, process.ExitCode);
        Assert.Contains(startLine, text);
        Assert.Contains("Application started", text);
        // The timers' first tick comes ten minutes after the start.
        Assert.DoesNotContain("Elapsed Start", File.ReadAllText(log));
    }
}
