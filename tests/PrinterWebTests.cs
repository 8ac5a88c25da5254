/*
 * Covers monitoring rules read from the printer's web pages rather than SNMP, and Basic
 * authentication on those pages. It also covers the login flow used for ptlId 2710, an offline
 * printer found again by its MAC, the subnet scan, and the error report of a failed pass. Rule
 * builds the one-element list returned for getPrinterRules. WithAnswer installs it so each pass
 * uses only that rule. Pages the printer receives are recorded as files under
 * GALROTIX_PRINTER_RECORD.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging.Abstractions;
using QuavoFen;
using QuavoFen.Services;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>
/// Monitoring over the printer's web pages (the printer web stand-in on 10.77.0.2), offline
/// printers and the discovery scan of the agent namespace's /24.
/// </summary>
public class PrinterWebTests
{
    /// <summary>
    /// Comma-separated prefix@uri pairs that bind the XPath prefixes pudyn and dd to their
    /// namespaces.
    /// </summary>
    private const string UsageNamespaces = "pudyn@http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11,dd@http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
    private static readonly string PrinterRecord = Environment.GetEnvironmentVariable("GALROTIX_PRINTER_RECORD");

    /// <summary>
    /// baseUrl keeps its {0} and {1} placeholders for the monitoring code to fill. The rule results
    /// echo the protocol back. The XPath and namespaces are inserted unescaped into JSON, so they
    /// must hold no double quotes.
    /// </summary>
    private static string Rule(int ptlId, int ruleCd, string baseUrl, string oid, string namespaces = "") =>
        $"[{{\"rId\":1,\"ptlId\":{ptlId},\"ruleCd\":{ruleCd},\"ruleName\":\"xml\",\"protocol\":2,\"method\":7,\"baseUrl\":\"{baseUrl}\",\"oid\":\"{oid}\",\"xmlNamespaces\":\"{namespaces}\"}}]";

    [Fact]
    public void XmlRulesReadThePrintersPage()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        MpsStandIn.WithAnswer("getPrinterRules", Rule(200, 260, "{0}://{1}/DevMgmt/ProductUsageDyn.xml",
            "//pudyn:ProductUsageDyn/pudyn:ConsumableSubunit/pudyn:Consumable/dd:ConsumableRawPercentageLevelRemaining", UsageNamespaces),
            () => new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent());

        var data = Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        var rule = data["printerRuleResults"][0];
        Assert.Equal(2, (int)rule["printerRuleInfo"]["protocol"]);
        // Each node the XPath matches becomes one result, keyed "0", "1" and so on in match order.
        Assert.Equal(("80", "15"), ((string)rule["result"]["0"], (string)rule["result"]["1"]));
    }

    [Fact]
    public async Task PagesBehindBasicAuthenticationGetTheCredentials()
    {
        var service = new PrinterXmlService();
        const string Url = "http://10.77.0.2/DevMgmt/ProductStatusDyn.xml";
        const string Namespaces = "psdyn@http://www.hp.com/schemas/imaging/con/ledm/productstatusdyn/2007/10/31,pscat@http://www.hp.com/schemas/imaging/con/ledm/productstatuscategories/2007/10/31";

        // With the right credentials the page yields one matched node. A wrong password must make
        // the call throw rather than return an empty list.
        var values = await service.GetXmlValue(Url, "//psdyn:Status/pscat:StatusCategory", Namespaces, true, 1, "admin", "printer-pw");
        Assert.Equal("ready", Assert.Single(values).Value);
        await Assert.ThrowsAnyAsync<Exception>(() => service.GetXmlValue(Url, "//psdyn:Status/pscat:StatusCategory", Namespaces, true, 1, "admin", "wrong"));
    }

    [Fact]
    public void Ptl2710PagesLogInAndPostTheSbid()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        MpsStandIn.WithAnswer("getPrinterRules", Rule(2710, 7, "{0}://{1}/rui/index.html", "//counter[@id='total']"),
            () => new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent());

        var data = Assert.Single(MpsStandIn.Received("sendMonitoringData"));
        Assert.Equal("23456", (string)data["printerRuleResults"][0]["result"]["0"]);
        // The counter comes from the page after login. The record of rui/index.html shows the SBID
        // value was posted back.
        Assert.Contains("SBID=sbid-2710-test", File.ReadAllText(Path.Combine(PrinterRecord, "rui_index.html.txt")));
    }

    [Fact]
    public void OfflinePrinterIsReportedAndFoundAgainAtItsNewAddress()
    {
        // First confirms the printer answers at its real address and that ARP gives its MAC. Then
        // it is stored at an unused address with that MAC.
        Assert.NotNull(new SnmpService().GetSysDesc("10.77.0.2"));
        string mac = Utils.GetMACAddressFromARP("10.77.0.2");
        Assert.Matches("^([0-9a-f]{2}:){5}[0-9a-f]{2}$", mac);
        var moved = MpsStandIn.Printer();
        moved.IpAddress = "10.77.0.9";
        moved.MacAddress = mac;
        MpsStandIn.Install(moved);

        new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent();

        // WaitFor blocks until MpsStandIn gets the call, since the offline report and the re-sync
        // can follow the pass.
        var offline = Assert.Single(MpsStandIn.WaitFor("setOffPrinterStatus"));
        Assert.Equal(("10.77.0.9", 10), ((string)offline["ipAddress"], (int)offline["status"]));
        Assert.Empty(MpsStandIn.Received("sendMonitoringData"));
        Assert.Equal("10.77.0.2", Assert.Single(MpsConfigurationManager.GetPrinterInfos()).IpAddress);
        Assert.Equal("10.77.0.2", (string)MpsStandIn.WaitFor("syncRegisteredPrinter")[0][0]["ipAddress"]);
    }

    [Fact]
    public async Task ScanFindsThePrinterOfTheSubnet()
    {
        MpsStandIn.Install();
        // With nothing stored, the scan finds the printer on the /24, sends its sysDesc to
        // getFindPrinterRule and syncs what it found.
        await new MpsMonitoringManager(NullLogger.Instance).ScanAndSyncToServer();

        var found = Assert.Single(Assert.Single(MpsStandIn.Received("syncSearchedPrinter")).AsArray());
        Assert.Equal(("TestJet", "TestJet Pro 9000", "SN12345678", "10.77.0.2", "DEV-TEST-0001"),
            ((string)found["manufacturerName"], (string)found["modelName"], (string)found["serial"], (string)found["ipAddress"], (string)found["deviceSerial"]));
        Assert.Matches("^([0-9a-f]{2}:){5}[0-9a-f]{2}$", (string)found["macAddress"]);
        Assert.Contains("Galrotix Test Printer 9000", (string)MpsStandIn.Received("getFindPrinterRule")[0]["sysDesc"]);

        MpsStandIn.Install(MpsStandIn.Printer());
        // Once the printer is stored, Scan returns nothing for it, so printers already known are
        // left out.
        Assert.Empty(new MpsMonitoringManager(NullLogger.Instance).Scan());
    }

    [Fact]
    public void ExceptionInAPassIsSentAsErrorData()
    {
        MpsStandIn.Install(MpsStandIn.Printer());
        // An answer that is not JSON makes the pass throw. The exception is reported with the
        // device serial.
        MpsStandIn.WithAnswer("getPrinterRules", "not json", () => new MpsMonitoringManager(NullLogger.Instance).MpsMonitoringServiceEvent());

        var error = Assert.Single(MpsStandIn.WaitFor("sendMpsErrorData"));
        Assert.Equal("DEV-TEST-0001", (string)error["deviceSerial"]);
        Assert.False(string.IsNullOrEmpty((string)error["exceptionMessage"]));
    }
}
