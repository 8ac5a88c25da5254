using System.Diagnostics;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>005 as installed by run-tests.sh (published into the install folder, GalroTixCore.sh in /srv).</summary>
public class ZenneRoTests
{
    private const string InstallDir = "/root/GalrotixMpsServicesLinux/";

    [Fact]
    public void StartedProgramAppliesDownloadFolderAndTrimsOldLogs()
    {
        var download = InstallDir + "download/";
        var logs = InstallDir + "Logs/";
        Directory.CreateDirectory(download + "sub");
        Directory.CreateDirectory(logs);
        File.WriteAllText(download + "applied-test.txt", "new");
        File.WriteAllText(download + "sub/applied-test.txt", "sub");
        var oldLog = logs + $"monitoring{DateTime.Now.AddDays(-4):yyyyMMdd}-000.log";
        var recentLog = logs + $"monitoring{DateTime.Now.AddDays(-2):yyyyMMdd}-001.log";
        File.WriteAllText(oldLog, "old");
        File.WriteAllText(recentLog, "recent");

        using var process = Process.Start(new ProcessStartInfo(InstallDir + "ZenneRo") { WorkingDirectory = InstallDir });
        try
        {
            var deadline = DateTime.Now.AddSeconds(60);
            while ((Directory.Exists(download) || File.Exists(oldLog)) && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
            }
        }
        finally
        {
            process.Kill();
            process.WaitForExit();
        }

        try
        {
            Assert.False(Directory.Exists(download));
            Assert.Equal("new", File.ReadAllText(InstallDir + "applied-test.txt"));
            Assert.Equal("sub", File.ReadAllText(InstallDir + "sub/applied-test.txt"));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(recentLog));
            Assert.NotEmpty(Directory.GetFiles(logs, "coreupdator*-000.log"));
        }
        finally
        {
            // GalroTixCore.sh started the installed TelraVo and SelreLin again.
            UpdateTests.End("TelraVo");
            UpdateTests.End("SelreLin");
            File.Delete(InstallDir + "applied-test.txt");
            Directory.Delete(InstallDir + "sub", true);
            File.Delete(recentLog);
        }
    }
}
