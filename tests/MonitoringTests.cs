/*
 * Runs full monitoring passes of MpsMonitoringManager against MpsStandIn's server and the test
 * snmpd printer. It then inspects what the server received: the login, rule requests, monitoring
 * data, error reports and printer syncs. One MpsMonitoringServiceEvent call logs in, asks for the
 * rules of each stored printer's model, and sends what it read. MpsMonitoringServiceSync reads a
 * given list instead, and SendRegList syncs or clears the stored printers. WithAnswer sets one
 * endpoint's reply while its callback runs, which is how failures are produced.
 */
using Microsoft.Extensions.Logging.Abstractions;
using QuavoFen;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>004's login, settings, SNMP monitoring and printer sync against the MPS stand-in and snmpd.</summary>
public class MonitoringTests
{
    [Fact]
    public void LogsInWithTheDecryptedPassword()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent();

        var login = Assert.Single(MpsStandIn.Received("login"));
        // The login carries the password in plain text, so the stored value was decrypted before
        // sending.
        Assert.Equal(("agent01", "secret-pw", 7, "N"), ((string)login["loginId"], (string)login["password"], (int)login["rentalCompanyId"], (string)login["manualYn"]));
    }

    [Fact]
    public void FailedLoginIsReportedAsError()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // The error report's own failure (an answer that is not JSON) is only logged.
        MpsStandIn.WithAnswer("login", "null", () => MpsStandIn.WithAnswer("sendMpsErrorData", "not json", () =>
        {
            new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent();
            MpsStandIn.WaitFor("sendMpsErrorData");
            Thread.Sleep(500);
        }));

        var error = Assert.Single(MpsStandIn.Received("sendMpsErrorData"));
        Assert.Contains("Login failed", (string)error["exceptionMessage"]);
        // After a failed login no monitoring data is sent.
        Assert.Empty(MpsStandIn.Received("sendMonitoringData"));
    }

    [Fact]
    public void MonitoringPassSendsRuleCommonSupplyAndAlertData()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        var manager = new MpsMonitoringManager(NullLogger.Instance);
        manager.MpsMonitoringServiceEvent();

        var rulesRequest = Assert.Single(MpsStandIn.Received("getPrinterRules"));
        Assert.Equal("TestJet Pro 9000", (string)rulesRequest["printerModelName"]);
        var data = Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        Assert.Equal(("10.77.0.2", "SN12345678", 100, "DEV-TEST-0001"), ((string)data["ipAddress"], (string)data["serial"], (int)data["ptlId"], (string)data["deviceSerial"]));
        var results = MpsStandIn.ResultsByRule(data);
        // Results are indexed first by rule code, then by OID, with every value as a string.
        Assert.Equal("12345", (string)results[7]["1.3.6.1.2.1.43.10.2.1.4.1.1"]);
        Assert.Equal("80", (string)results[260]["1.3.6.1.2.1.43.11.1.1.9.1.1"]);
        Assert.Equal("7", (string)results[10]["1.3.6.1.2.1.43.10.2.1.2.1.1"]);
        Assert.Equal("Cyan Toner", (string)results[380]["1.3.6.1.2.1.43.11.1.1.6.1.2"]);
        Assert.Equal("Cyan toner low", (string)results[100]["1.3.6.1.2.1.43.18.1.1.8.1.1"]);

        // The settings arrive during the pass; the workers' timers read these intervals.
        for (var deadline = DateTime.Now.AddSeconds(10); manager.MonitoringSettings == null && DateTime.Now < deadline;)
            Thread.Sleep(100);
        Assert.Equal(new[] { (1, 10), (101, 30), (102, 60) }, manager.MonitoringSettings.Intervals.Select(i => (i.Code, i.Interval)));

        // Nothing changed: the second pass only updates the collection time.
        manager.MpsMonitoringServiceEvent();
        // Still one sendMonitoringData in total: the second pass sends no new data.
        Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        var times = Assert.Single(MpsStandIn.Received("updateCollectedTimes"));
        // The collection-time update lists no rule results, since none changed.
        Assert.Empty(times["printerRuleResults"].AsArray());
    }

    [Fact]
    public void MonitoringServiceSyncSendsTheGivenPrinters()
    {
        MpsStandIn.Install();
        // The given printer is read even though none is stored.
        new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceSync(new List<QuavoFen.Models.PrinterInfo> { MpsStandIn.Printer() });

        var data = Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        Assert.Equal("12345", (string)MpsStandIn.ResultsByRule(data)[7]["1.3.6.1.2.1.43.10.2.1.4.1.1"]);
    }

    [Fact]
    public async Task RegisteredPrintersAreSyncedOrCleared()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        await new MpsMonitoringManager(NullLogger.Instance).SendRegList();
        var registered = Assert.Single(MpsStandIn.Received("syncRegisteredPrinter"));
        Assert.Equal("SN12345678", (string)Assert.Single(registered.AsArray())["serial"]);

        // With nothing stored the same call clears instead, sending the device serial and
        // registering nothing.
        MpsStandIn.Install();
        await new MpsMonitoringManager(NullLogger.Instance).SendRegList();
        Assert.Equal("DEV-TEST-0001", (string)Assert.Single(MpsStandIn.Received("syncClearedPrinter")));
        Assert.Empty(MpsStandIn.Received("syncRegisteredPrinter"));
    }
}
