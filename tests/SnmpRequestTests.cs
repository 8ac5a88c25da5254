using NetUtility.SNMPMessenger;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>003's v1 and v2c requests against snmpd in the printer namespace (run-tests.sh).</summary>
public class SnmpRequestTests
{
    private const string Printer = "10.77.0.2";
    private const string SysName = "1.3.6.1.2.1.1.5.0";
    private const string SysLocation = "1.3.6.1.2.1.1.6.0";
    private const string Supplies = "1.3.6.1.2.1.43.11.1.1.6";
    // Nothing lies under this root; its textual prefix matches the sibling ipAdEntAddr.10.77.0.2.
    private const string RootWithPrefixSibling = "1.3.6.1.2.1.4.20.1.1.1";

    [Fact]
    public void V1GetGetNextWalkAndSet()
    {
        Assert.Equal("test-printer", SnmpV1Manager.Get(Printer, 161, "public", 3000, SysName).VariableBindings[SysName].ToString());

        using var manager = new SnmpV1Manager(Printer);
        var next = manager.GetNext("1.3.6.1.2.1.1.4");
        Assert.Equal("1.3.6.1.2.1.1.4.0", next.VariableBindings.Oids[0]);

        var walk = manager.Walk(Supplies);
        Assert.Equal(new[] { Supplies + ".1.1", Supplies + ".1.2" }, walk.Oids);
        Assert.Equal("Cyan Toner", walk[Supplies + ".1.2"].ToString());

        var values = new SnmpParameters();
        values.AddOctetString(SysLocation, "room v1");
        Assert.Equal(0, new SnmpV1Manager(Printer, 161, "private").Set(values).ErrorStatus);
        Assert.Equal("room v1", manager.Get(SysLocation).VariableBindings[SysLocation].ToString());
    }

    [Fact]
    public void V1RawBytesAreSentAndTheirReplyReturned()
    {
        byte[] request = SnmpV1Manager.GetMessageToSend(Printer, 161, "public", 3000, "1.3.6.1.2.1.1.4");
        var reply = SnmpV1Manager.GetResponseMessage(Printer, 161, "public", 3000, request, "1.3.6.1.2.1.1.4");
        Assert.Equal("1.3.6.1.2.1.1.4.0", reply.VariableBindings.Oids[0]);

        SnmpV1Manager.GetToSendBytes(Printer, 161, "public", 3000, out byte[] getRequest, SysName);
        Assert.Equal("test-printer", SnmpV1Manager.Get(Printer, 161, "public", 3000, getRequest, SysName).VariableBindings[SysName].ToString());
        // No reply bytes: no response.
        Assert.Null(SnmpV1Manager.Get_DebugGet(Printer, 161, "public", 3000, null, null, SysName));
    }

    [Fact]
    public void V2cGetGetNextGetBulkWalkAndSet()
    {
        Assert.Equal("test-printer", SnmpV2cManager.Get(Printer, 161, "public", 3000, SysName).VariableBindings[SysName].ToString());

        using var manager = new SnmpV2cManager(Printer);
        Assert.Equal("1.3.6.1.2.1.1.4.0", manager.GetNext("1.3.6.1.2.1.1.4").VariableBindings.Oids[0]);

        var bulk = manager.GetBulk(0, 3, Supplies);
        Assert.Equal(new[] { Supplies + ".1.1", Supplies + ".1.2", "1.3.6.1.2.1.43.11.1.1.7.1.1" }, bulk.VariableBindings.Oids);

        var walk = SnmpV2cManager.Walk(Printer, 161, "public", 3000, "1.3.6.1.2.1.43.11.1.1");
        Assert.Equal(12, walk.Count);
        Assert.Equal("15", walk["1.3.6.1.2.1.43.11.1.1.9.1.2"].ToString());
        Assert.Equal(0, SnmpV2cManager.Walk(Printer, 161, "public", 3000, RootWithPrefixSibling).Count);

        var values = new SnmpParameters();
        values.AddOctetString(SysLocation, "room v2c");
        Assert.Equal(0, SnmpV2cManager.Set(Printer, 161, "private", 3000, values).ErrorStatus);
        Assert.Equal("room v2c", manager.Get(SysLocation).VariableBindings[SysLocation].ToString());

        var raw = SnmpV2cManager.GetMessageToSend(Printer, 161, "public", 3000, "1.3.6.1.2.1.1.4");
        Assert.Equal("1.3.6.1.2.1.1.4.0", SnmpV2cManager.GetResponseMessage(Printer, 161, "public", 3000, raw).VariableBindings.Oids[0]);
    }

    [Fact]
    public void V2cMissingOidAndWrongCommunity()
    {
        var missing = SnmpV2cManager.Get(Printer, 161, "public", 3000, "1.3.6.1.2.1.1.99.0");
        Assert.Equal(SnmpValueType.NoSuchObject, missing.VariableBindings["1.3.6.1.2.1.1.99.0"].ValueType);

        Assert.Null(SnmpV2cManager.Get(Printer, 161, "wrong", 500, SysName));
    }

    [Fact]
    public void ValuesKeepTheirTypesAndText()
    {
        var response = SnmpV2cManager.Get(Printer, 161, "public", 3000,
            "1.3.6.1.2.1.1.1.0", "1.3.6.1.2.1.43.10.2.1.2.1.1", "1.3.6.1.2.1.43.10.2.1.4.1.1", "1.3.6.1.2.1.2.2.1.5.1",
            "1.3.6.1.2.1.1.3.0", "1.3.6.1.2.1.4.20.1.1.10.77.0.2", "1.3.6.1.2.1.1.2.0");
        var values = response.VariableBindings;

        Assert.Equal((SnmpValueType.OctetString, "Galrotix Test Printer 9000"), (values["1.3.6.1.2.1.1.1.0"].ValueType, values["1.3.6.1.2.1.1.1.0"].ToString()));
        Assert.Equal((SnmpValueType.Integer, "7"), (values["1.3.6.1.2.1.43.10.2.1.2.1.1"].ValueType, values["1.3.6.1.2.1.43.10.2.1.2.1.1"].ToString()));
        Assert.Equal((SnmpValueType.Counter32, "12345"), (values["1.3.6.1.2.1.43.10.2.1.4.1.1"].ValueType, values["1.3.6.1.2.1.43.10.2.1.4.1.1"].ToString()));
        Assert.Equal((SnmpValueType.Gauge32, "10000000"), (values["1.3.6.1.2.1.2.2.1.5.1"].ValueType, values["1.3.6.1.2.1.2.2.1.5.1"].ToString()));
        Assert.Equal(SnmpValueType.TimeTicks, values["1.3.6.1.2.1.1.3.0"].ValueType);
        Assert.True(uint.Parse(values["1.3.6.1.2.1.1.3.0"].ToString()) > 0);
        Assert.Equal((SnmpValueType.IpAddress, "10.77.0.2"), (values["1.3.6.1.2.1.4.20.1.1.10.77.0.2"].ValueType, values["1.3.6.1.2.1.4.20.1.1.10.77.0.2"].ToString()));
        Assert.Equal((SnmpValueType.ObjectIdentifier, "1.3.6.1.4.1.8072.3.2.10"), (values["1.3.6.1.2.1.1.2.0"].ValueType, values["1.3.6.1.2.1.1.2.0"].ToString()));
    }
}
