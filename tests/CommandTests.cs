/*
 * Drives MpsMonitoringManager.ProcessCommand end to end. Each test writes a command list to the
 * getCommands.json file that MpsStandIn serves and runs one drain. It then checks the
 * setCommandResult reports, the pages recorded under GALROTIX_PRINTER_RECORD, the stored printer
 * list and the sync calls MpsStandIn received. Cmd builds one queued command in the JSON shape the
 * drain reads, and Run ties writing, draining and collecting together. Printed and StoredIps read
 * back the side effects. Each test starts with MpsStandIn.Install, whose argument sets the
 * printers stored before the commands act.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging.Abstractions;
using QuavoFen;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>
/// Every command code, drained from the MPS stand-in's /getCommands queue by MpsMonitoringManager.ProcessCommand
/// (what 006's CMD_GET_TIMER calls) and reported to /setCommandResult; the printer is snmpd with the printer web stand-in.
/// </summary>
public class CommandTests
{
    /// <summary>
    /// Serial of the printer the tests expect to find. Commands default to it, and tests pass
    /// another serial to see a command refused or skipped.
    /// </summary>
    private const string Serial = "SN12345678";
    /// <summary>
    /// Folder where the printer records what its pages were sent, one text file per page; it comes
    /// from the environment the tests run in.
    /// </summary>
    private static readonly string PrinterRecord = Environment.GetEnvironmentVariable("GALROTIX_PRINTER_RECORD");

    /// <summary>
    /// errCode and devSerial are fixed. A null ip or data is still written as a JSON null, since
    /// JsonSerializer keeps null properties by default.
    /// </summary>
    private static string Cmd(int id, int cmd, string ip = null, string data = null, string serial = Serial) =>
        JsonSerializer.Serialize(new { cmdData = new { errCode = 1, cmdId = id, cmd, prtSerial = serial, prtIp = ip, data, devSerial = MpsStandIn.DeviceSerial } });

    /// <summary>
    /// Queues the commands, drains them and gives the results the stand-in received, by command id.
    /// </summary>
    private static Dictionary<int, JsonNode> Run(params string[] commands)
    {
        // The queue file is replaced, not appended, so each Run drains only its own commands. The
        // elements are joined into one JSON array: two commands give "[{...},{...}]".
        File.WriteAllText(Path.Combine(MpsStandIn.Data, "getCommands.json"), "[" + string.Join(",", commands) + "]");
        // Wait blocks until the drain's task has finished, so the reports are read only after
        // every queued command was handled.
        new MpsMonitoringManager(NullLogger.Instance).ProcessCommand().Wait();
        // Keeps one entry per cmdId, the first one received. A command that posted no result has
        // no key, which the tests use to check that a command was skipped.
        return MpsStandIn.Received("setCommandResult").GroupBy(r => (int)r["cmdId"]).ToDictionary(g => g.Key, g => g.First());
    }

    /// <summary>
    /// A page name such as "Calibration_Session" maps to "Calibration_Session.txt" in the record
    /// folder.
    /// </summary>
    private static string Printed(string page) => File.ReadAllText(Path.Combine(PrinterRecord, page + ".txt"));

    /// <summary>
    /// Comma-joined IPs of the stored printers, so an empty list reads as an empty string.
    /// </summary>
    private static string StoredIps() => string.Join(",", MpsConfigurationManager.GetPrinterInfos().Select(p => p.IpAddress));

    [Fact]
    public void RestartAndPrinterPageCommands()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // The fifth command names an unknown serial and must get no report at all, hence only ids
        // 1 to 4 below.
        var results = Run(Cmd(1, 6), Cmd(2, 1), Cmd(3, 2), Cmd(4, 4, "10.77.0.2"), Cmd(5, 1, serial: "UNKNOWN"));

        Assert.Equal(new[] { 1, 2, 3, 4 }, results.Keys.Order());
        Assert.All(results.Values, r => Assert.Equal((1, 3), ((int)r["result"], (int)r["status"])));
        Assert.Contains("Printing</cal:CalibrationState>", Printed("Calibration_Session"));
        Assert.Contains("<ipdyn:JobType>cleaningPage</ipdyn:JobType>", Printed("DevMgmt_InternalPrintDyn.xml"));
        Assert.Contains("<ipdyn:JobType>pqDiagnosticsPage</ipdyn:JobType>", Printed("DevMgmt_InternalPrintDyn.xml"));
    }

    [Fact]
    public void StoredPrinterCommands100To102()
    {
        MpsStandIn.Install();
        // Code 100 with an IP stores that printer and syncs the registered list.
        Assert.Equal(1, (int)Run(Cmd(1, 100, "10.77.0.2"))[1]["result"]);
        Assert.Equal("10.77.0.2", StoredIps());
        Assert.Equal(Serial, (string)MpsStandIn.Received("syncRegisteredPrinter").Last()[0]["serial"]);

        // The same code with a serial the printer does not have leaves the stored list unchanged.
        Run(Cmd(2, 100, "10.77.0.2", serial: "OTHER"));
        Assert.Equal("10.77.0.2", StoredIps());

        // 102 moves the stored printer to the new IP, and the following sync carries it.
        Run(Cmd(3, 102, "10.77.0.7"));
        Assert.Equal("10.77.0.7", StoredIps());
        Assert.Equal("10.77.0.7", (string)MpsStandIn.Received("syncRegisteredPrinter").Last()[0]["ipAddress"]);

        // 101 needs no IP: it empties the stored list and sends the device serial through
        // syncClearedPrinter.
        Run(Cmd(4, 101));
        Assert.Equal("", StoredIps());
        Assert.Equal(MpsStandIn.DeviceSerial, (string)Assert.Single(MpsStandIn.Received("syncClearedPrinter")));
    }

    [Fact]
    public void Commands305To307And105()
    {
        MpsStandIn.Install();
        // 305 with a foreign serial stores nothing, so the Single below sees only the printer
        // added by the next Run.
        Run(Cmd(1, 305, "10.77.0.2", serial: "OTHER"));
        Assert.Equal("", StoredIps());

        // 307's data "2" becomes the stored CISS value and appears in the last registered sync.
        // 105 runs after them and must also report result 1.
        var results = Run(Cmd(2, 305, "10.77.0.2"), Cmd(3, 307, "10.77.0.2", "2"), Cmd(4, 105));
        var stored = Assert.Single(MpsConfigurationManager.GetPrinterInfos());
        Assert.Equal(("10.77.0.2", 2), (stored.IpAddress, stored.CISS));
        // The MAC is filled in while the command runs, since nothing was installed. It is
        // lowercase and colon-separated, such as 0a:1b:2c:3d:4e:5f.
        Assert.Matches("^([0-9a-f]{2}:){5}[0-9a-f]{2}$", stored.MacAddress);
        Assert.Equal(2, MpsStandIn.Received("syncRegisteredPrinter").Count);
        Assert.Equal(2, (int)MpsStandIn.Received("syncRegisteredPrinter").Last()[0]["ciss"]);
        Assert.All(results.Values, r => Assert.Equal(1, (int)r["result"]));

        // 306 removes the printer by IP, emptying the list and sending exactly one cleared sync.
        Run(Cmd(5, 306, "10.77.0.2"));
        Assert.Equal("", StoredIps());
        Assert.Single(MpsStandIn.Received("syncClearedPrinter"));
    }

    [Fact]
    public void Command310CollectsOnlyTheNamedPrinter()
    {
        MpsStandIn.Install();
        // Two 310 commands in one drain; only the one whose serial matches collects and sends
        // data.
        var results = Run(Cmd(1, 310, "10.77.0.2", serial: "OTHER"), Cmd(2, 310, "10.77.0.2"));

        Assert.Equal("Different Serial Printer", (string)results[1]["resultData"]);
        // A successful 310 reports no resultData; only the refused one carries the text checked
        // above.
        Assert.Null((string)results[2]["resultData"]);
        var data = Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        Assert.Equal((Serial, "10.77.0.2"), ((string)data["serial"], (string)data["ipAddress"]));
    }

    [Fact]
    public void Command901SendsTheWholeTree()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // 901's resultData is a JSON array of Key/Value pairs from walking the printer's SNMP
        // tree, here more than a thousand entries.
        var walk = JsonNode.Parse((string)Run(Cmd(1, 901))[1]["resultData"]).AsArray();

        Assert.True(walk.Count > 1000);
        Assert.Contains(walk, v => (string)v["Key"] == "1.3.6.1.2.1.1.5.0" && (string)v["Value"] == "test-printer");
    }

    [Fact]
    public void Commands302And303PutTheDecodedConfiguration()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        string enable = "<nadyn:NetAppsDyn><nadyn:State>enabled</nadyn:State></nadyn:NetAppsDyn>";
        string disable = "<nadyn:NetAppsDyn><nadyn:State>disabled</nadyn:State></nadyn:NetAppsDyn>";
        // The XML travels Base64-encoded as UTF-8 and must reach the printer's page decoded. There
        // is one body per command, in queue order, each followed by a newline in the record.
        var results = Run(Cmd(1, 302, data: Convert.ToBase64String(Encoding.UTF8.GetBytes(enable))),
                          Cmd(2, 303, data: Convert.ToBase64String(Encoding.UTF8.GetBytes(disable))));

        Assert.Equal(2, results.Count);
        Assert.Equal(enable + "\n" + disable + "\n", Printed("DevMgmt_NetAppsDyn.xml"));
    }

    [Fact]
    public void Command304ScansAndSyncs()
    {
        MpsStandIn.Install();
        // Nothing is stored here, so the synced printer can only come from the scan.
        Assert.Equal(1, (int)Run(Cmd(1, 304))[1]["result"]);
        Assert.Equal(Serial, (string)Assert.Single(MpsStandIn.Received("syncSearchedPrinter"))[0]["serial"]);
    }

    [Fact]
    public void ConfigFilesStayInTheConfigurationFolder()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // Where the escaping 402 would write: one folder above the configuration folder.
        string outside = Path.Combine(AppContext.BaseDirectory, "galrotix", "outside.json");
        // 402 writes configInfoData to the named file and 401 returns it as resultData. Names that
        // climb out with ".." must fail with result 0 and write nothing.
        var results = Run(
            Cmd(1, 402, data: JsonSerializer.Serialize(new { fileName = "custom.json", configInfoData = "{\"level\":3}" })),
            Cmd(2, 401, data: JsonSerializer.Serialize(new { fileName = "custom.json" })),
            Cmd(3, 402, data: JsonSerializer.Serialize(new { fileName = "../outside.json", configInfoData = "{}" })),
            Cmd(4, 401, data: JsonSerializer.Serialize(new { fileName = "../../GalrotixMps.Tests.dll" })));

        Assert.Equal("{\"level\":3}", (string)results[2]["resultData"]);
        Assert.Equal(0, (int)results[3]["result"]);
        // The refused write still produces exactly one report for its id.
        Assert.Single(MpsStandIn.Received("setCommandResult"), r => (int)r["cmdId"] == 3);
        Assert.False(File.Exists(outside));
        Assert.Equal(0, (int)results[4]["result"]);
        // The failure's resultData holds the error text, which names GetConfigFilePath.
        Assert.Contains("GetConfigFilePath", (string)results[4]["resultData"]);
    }

    [Fact]
    public void LogCommandsSendTheNewestLog()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // Log files live in Logs under the base directory. Each prefix gets an older and a later
        // dated file, and the later one must be the file sent.
        string logs = Path.Combine(AppContext.BaseDirectory, "Logs");
        Directory.CreateDirectory(logs);
        foreach (string name in new[] { "monitoring", "updator", "app" })
        {
            File.WriteAllText(Path.Combine(logs, $"{name}20200101-000.log"), "old " + name);
            File.WriteAllText(Path.Combine(logs, $"{name}20991231-001.log"), "newest " + name);
        }
        // 411, 412 and 413 each send the newest file of one prefix: monitoring, updator and app in
        // that order.
        var results = Run(Cmd(1, 411), Cmd(2, 412), Cmd(3, 413));

        Assert.Equal(("newest monitoring", "newest updator", "newest app"),
            ((string)results[1]["resultData"], (string)results[2]["resultData"], (string)results[3]["resultData"]));
    }

    [Fact]
    public void FailingCommandIsReportedAndTheNextRuns()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // 306 names an IP with no stored printer and fails, and 999 gets no report. 6 still runs,
        // so one failure does not stop the rest of the drain.
        var results = Run(Cmd(1, 306, "10.77.0.99"), Cmd(2, 999), Cmd(3, 6));

        Assert.Equal((0, 3), ((int)results[1]["result"], (int)results[1]["status"]));
        // The failed command's resultData carries the exception text, which mentions
        // MpsCommandManager.
        Assert.Contains("MpsCommandManager", (string)results[1]["resultData"]);
        Assert.False(results.ContainsKey(2));
        Assert.Equal(1, (int)results[3]["result"]);
        // The failed removal leaves the installed printer in place.
        Assert.Equal("10.77.0.2", StoredIps());
    }
}
