using QuavoFen.Modules;
using QuavoFen.Services;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>004's SNMP and USB readers: SnmpService against snmpd (through the SnmpSharpNet and Lextm
/// stand-ins), UsbDeviceHPPrinter through the device stand-in.</summary>
public class SnmpServiceTests
{
    private const string Printer = "10.77.0.2";
    private readonly SnmpService _snmp = new SnmpService();

    [Fact]
    public void ReadsThePrintersIdentity()
    {
        Assert.Equal("Galrotix Test Printer 9000", _snmp.GetSysDesc(Printer));
        Assert.Equal("test-printer", _snmp.GetVendorName(Printer));
        Assert.Equal("TestJet Pro 9000", _snmp.GetModelName(Printer, new[] { "1.3.6.1.2.1.25.3.2.1.3.9", "1.3.6.1.2.1.25.3.2.1.3.1" }));
        Assert.Equal("SN12345678", _snmp.GetSerialNumber(Printer, new[] { "1.3.6.1.2.1.43.5.1.1.17.1" }));
    }

    [Fact]
    public void ReadsCommonSupplyAndAlertData()
    {
        var common = _snmp.GetCommonSnmpData(Printer).ToDictionary(r => r.PrinterRuleInfo.RuleCd, r => r.Result);
        Assert.Equal("7", common[10]["1.3.6.1.2.1.43.10.2.1.2.1.1"]);
        Assert.Equal("3", common[21]["1.3.6.1.2.1.25.3.5.1.1.1"]);

        var supplies = _snmp.GetSupplySnmpData(Printer).ToDictionary(r => r.PrinterRuleInfo.RuleCd, r => r.Result);
        Assert.Equal(new[] { "80", "15" }, supplies[260].Values);
        Assert.Equal(new[] { "Black Toner", "Cyan Toner" }, supplies[380].Values);
        Assert.Equal(new[] { "black", "cyan" }, supplies[300].Values);

        var alert = Assert.Single(_snmp.GetAlertSnmpData(Printer));
        Assert.Equal(100, alert.PrinterRuleInfo.RuleCd);
        Assert.Equal("Cyan toner low", alert.Result["1.3.6.1.2.1.43.18.1.1.8.1.1"]);
    }

    [Fact]
    public void WalksTheWholeTree()
    {
        var walk = _snmp.GetLexTmSnmpWalk(Printer);
        Assert.True(walk.Count > 1000);
        Assert.Contains(new KeyValuePair<string, string>("1.3.6.1.2.1.1.5.0", "test-printer"), walk);
        Assert.Contains(new KeyValuePair<string, string>("1.3.6.1.2.1.43.10.2.1.4.1.1", "12345"), walk);
    }

    [Fact]
    public void AnAddressWithoutAgentGivesNull()
    {
        Assert.Null(_snmp.GetSysDesc("10.77.0.3"));
    }

    [Fact]
    public async Task FindsTheUsbHpPrinter()
    {
        var devices = Directory.CreateTempSubdirectory();
        Environment.SetEnvironmentVariable("GALROTIX_USB_DEVICES", devices.FullName);
        try
        {
            PrinterInfoCallback none = new();
            Assert.Null(await new UsbDeviceHPPrinter().GetHpUsbPrinterInfo(none.Found));
            Assert.True(none.Called && none.Printer == null);

            var page = Directory.CreateDirectory(Path.Combine(devices.FullName, "usb#vid_03f0&pid_0c17#TH123#{a5dcbf10}", "DevMgmt"));
            File.WriteAllText(Path.Combine(page.FullName, "ProductConfigDyn.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<prdcfgdyn2:ProductConfigDyn xmlns:prdcfgdyn2=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16\" " +
                "xmlns:prdcfgdyn=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05\" " +
                "xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">\n" +
                // A page of several reads, with empty reads between them.
                "  <!-- " + new string('x', 1500) + " -->\n" +
                "  <prdcfgdyn:ProductInformation>\n    <dd:MakeAndModel>HP OfficeJet Test 8000</dd:MakeAndModel>\n" +
                "    <dd:SerialNumber>TH123</dd:SerialNumber>\n  </prdcfgdyn:ProductInformation>\n</prdcfgdyn2:ProductConfigDyn>\n");

            PrinterInfoCallback found = new();
            var printer = await new UsbDeviceHPPrinter().GetHpUsbPrinterInfo(found.Found);

            Assert.Same(printer, found.Printer);
            Assert.Equal(("HP OfficeJet Test 8000", "TH123", "USB", true, "Connected"), (printer.ModelName, printer.SerialNumber, printer.IpAddress, printer.IsLocal, printer.Status));
            Assert.Equal("usb#vid_03f0&pid_0c17#TH123#{a5dcbf10}", printer.UsbPath);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GALROTIX_USB_DEVICES", null);
            devices.Delete(true);
        }
    }

    private class PrinterInfoCallback
    {
        public bool Called;
        public QuavoFen.Models.PrinterInfo Printer;

        public void Found(QuavoFen.Models.PrinterInfo printer)
        {
            Called = true;
            Printer = printer;
        }
    }
}
