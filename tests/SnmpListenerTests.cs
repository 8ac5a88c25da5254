/*
 * Checks the SNMP library's listeners and senders against net-snmp's command-line tools. The tests
 * cover v1 and v2c traps, v2c informs in both directions, and a v2c agent answering get, getnext
 * and getbulk. They also cover v3 requests, traps and informs with MD5 authentication and DES or
 * TripleDES privacy. Listen makes the library bind UDP 161 and 162 before any tool sends. Handlers
 * are static events, so each test adds its handler, waits on a TaskCompletionSource or the tool's
 * output, and removes the handler in finally so later tests get no stray callbacks.
 */
using System.Diagnostics;
using NetUtility.SNMPMessenger;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>
/// 003's listeners on UDP 161/162 inside the agent namespace: traps, informs and requests sent by
/// net-snmp's tools, answered by the library; informs to snmptrapd in the printer namespace.
/// </summary>
public class SnmpListenerTests
{
    /// <summary>
    /// sysName, used as the binding OID in the traps and informs.
    /// </summary>
    private const string SysName = "1.3.6.1.2.1.1.5.0";
    /// <summary>
    /// Limit for each awaited trap, so a lost packet fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Runs a tool to completion and returns its stdout followed by stderr, so error text such as a
    /// timeout reaches the asserts.
    /// </summary>
    private static string Tool(string name, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(name, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
        // Both streams are read to the end before WaitForExit, so the call returns only after the
        // tool has closed them.
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private static void Listen()
    {
        // Using the managers hooks their handlers to the dispatcher, which binds UDP 161 and 162.
        new SnmpV1Manager("127.0.0.1").Dispose();
        // The v3 entity is created the same way for its dispatcher hooks; the empty strings and
        // None modes give it no credentials.
        new SnmpV3Entity("127.0.0.1", 161, 1000, "", SnmpV3AuthenticateMode.None, "", SnmpV3PrivacyMode.None, "").Dispose();
    }

    [Fact]
    public async Task ReceivesV1AndV2cTraps()
    {
        Listen();
        var v1 = new TaskCompletionSource<SnmpV1TrapArg>();
        EventHandler<SnmpV1TrapArg> onV1 = (s, e) => v1.TrySetResult(e);
        var v2 = new TaskCompletionSource<SnmpV2TrapArg>();
        using var manager = new SnmpV2cManager("127.0.0.1");
        // This is an instance event on the manager, which the using declaration disposes. The v1
        // handler is static, so the finally block removes it.
        manager.OnReceiveTrap += (s, e) => v2.TrySetResult(e);
        SnmpV1Manager.OnReceiveEveryTrap += onV1;
        try
        {
            // v1 arguments: enterprise, agent address, generic type 6 (enterpriseSpecific),
            // specific 17, uptime 1234, then one string binding. The assert reads each back.
            Tool("snmptrap", "-v1 -c public 127.0.0.1:162 1.3.6.1.4.1.99 10.77.0.2 6 17 1234 " + SysName + " s hello");
            var trap = await v1.Task.WaitAsync(Wait);
            Assert.Equal(("1.3.6.1.4.1.99", "10.77.0.2", SnmpTrapType.EnterpriseSpecific, 17L, 1234L),
                (trap.Enterprise, trap.AgentAddr, trap.GenericTrap, trap.SpecificTrap, trap.TimeTicks));
            Assert.Equal("hello", trap.VariableBindings[SysName].ToString());

            // For v2c the first argument 4321 is sysUpTime, followed by the trap OID; the
            // community comes from -c.
            Tool("snmptrap", "-v2c -c public 127.0.0.1:162 4321 1.3.6.1.6.3.1.1.5.3 1.3.6.1.2.1.2.2.1.1.1 i 1");
            var trapV2 = await v2.Task.WaitAsync(Wait);
            Assert.Equal((4321L, "1.3.6.1.6.3.1.1.5.3", "public"), (trapV2.SysUpTime, trapV2.SnmpTrapOid, trapV2.Community));
            Assert.Equal("1", trapV2.VariableBindings["1.3.6.1.2.1.2.2.1.1.1"].ToString());
        }
        finally
        {
            SnmpV1Manager.OnReceiveEveryTrap -= onV1;
        }
    }

    [Fact]
    public void V2cInformsAreAnsweredBothWays()
    {
        Listen();
        // Acknowledges each inform with error status and index 0, echoing its request id, uptime
        // and trap OID.
        EventHandler<SnmpV2InformArg> answer = (s, e) =>
            SnmpV2cManager.InformResponse(e.SenderIP, e.SenderPort, e.RequestID, e.Community, 0, 0, e.SysUpTime, e.SnmpTrapOid, null);
        SnmpV2cManager.OnReceiveInform += answer;
        try
        {
            // -t 3 -r 0 gives a single three-second try, so an unanswered inform prints Timeout
            // instead of retrying.
            string output = Tool("snmpinform", "-v2c -c public -On -t 3 -r 0 127.0.0.1:161 555 1.3.6.1.6.3.1.1.5.1 " + SysName + " s hi");
            Assert.DoesNotContain("Timeout", output);
        }
        finally
        {
            SnmpV2cManager.OnReceiveInform -= answer;
        }

        var values = new SnmpParameters();
        values.AddOctetString(SysName, "inform");
        var response = SnmpV2cManager.Inform("10.77.0.2", 162, "public", 3000, 777, "1.3.6.1.6.3.1.1.5.1", values);
        Assert.Equal((SnmpResponseType.Response, 0L), (response.ResponseType, response.ErrorStatus));
    }

    [Fact]
    public void V2cAgentAnswersNetSnmpTools()
    {
        Listen();
        EventHandler<SnmpV2RequestArg> answer = (s, e) =>
        {
            var values = new SnmpParameters();
            foreach (string oid in e.VariableBindings.Oids)
                values.AddOctetString(e.RequestType == SnmpV2RequestType.Get ? oid : oid + ".0", "agent " + e.RequestType);
            // The community "report" makes the agent send a Report instead of a Response; the
            // library's own Get below checks that.
            if (e.Community == "report")
                SnmpV2cAgent.SendReport(e.SenderIP, e.SenderPort, e.RequestID, 0, 0, e.Community, values);
            else
                SnmpV2cAgent.SendResponse(e.SenderIP, e.SenderPort, e.RequestID, 0, 0, e.Community, values);
        };
        SnmpV2cAgent.OnReceiveRequest += answer;
        try
        {
            Assert.Contains(".1.3.6.1.4.1.99.1 = STRING: \"agent Get\"", Tool("snmpget", "-v2c -c public -On -t 3 -r 0 127.0.0.1 1.3.6.1.4.1.99.1"));
            Assert.Contains(".1.3.6.1.4.1.99.1.0 = STRING: \"agent GetNext\"", Tool("snmpgetnext", "-v2c -c public -On -t 3 -r 0 127.0.0.1 1.3.6.1.4.1.99.1"));
            // -Cn0 -Cr1 means no non-repeaters and one repetition, so one binding comes back.
            Assert.Contains(".1.3.6.1.4.1.99.2.0 = STRING: \"agent GetBulk\"", Tool("snmpbulkget", "-v2c -c public -On -t 3 -r 0 -Cn0 -Cr1 127.0.0.1 1.3.6.1.4.1.99.2"));
            Assert.Equal(SnmpResponseType.Report, SnmpV2cManager.Get("127.0.0.1", 161, "report", 3000, "1.3.6.1.4.1.99.1").ResponseType);
        }
        finally
        {
            SnmpV2cAgent.OnReceiveRequest -= answer;
        }
    }

    [Fact]
    public async Task V3RequestsTrapsAndInforms()
    {
        Listen();
        // net-snmp options for user md5des with MD5 authentication and DES privacy; the handler
        // checks with the same passphrases.
        const string Auth = "-l authPriv -u md5des -a MD5 -A md5authpass -x DES -X md5privpass";
        EventHandler<SnmpV3RequestArg> answer = (s, e) =>
        {
            var values = new SnmpParameters();
            if (e.AuthoritativeEngineID.Length == 0)
            {
                // Discovery: a report of usmStatsUnknownEngineIDs carries this engine's id, boots and time.
                values.AddCounter32("1.3.6.1.6.3.15.1.1.4.0", "1");
                // Sent unauthenticated, echoing the request's message id and request id so
                // net-snmp pairs it with its probe.
                SnmpV3Entity.SendResponse(e.SenderIP, e.SenderPort, e.UserName, SnmpV3AuthenticateMode.None, "", SnmpV3PrivacyMode.None, "",
                    new byte[0], e.GlobalDataID, e.GlobalDataMaxSize, e.RequestID, 0, 0, SnmpResponseType.Report, values);
            }
            else if (SnmpV3Entity.CheckRequestMsgAuthCode(e, SnmpV3AuthenticateMode.MD5, "md5authpass") &&
                     SnmpV3Entity.DecryptRequest(e, SnmpV3AuthenticateMode.MD5, SnmpV3PrivacyMode.DES, "md5privpass"))
            {
                values.AddOctetString(e.VariableBindings.Oids[0], "v3 agent");
                // The response uses the same user and passphrases so net-snmp can verify and
                // decrypt it.
                SnmpV3Entity.SendResponse(e.SenderIP, e.SenderPort, "md5des", SnmpV3AuthenticateMode.MD5, "md5authpass", SnmpV3PrivacyMode.DES, "md5privpass",
                    new byte[0], e.GlobalDataID, e.GlobalDataMaxSize, e.RequestID, 0, 0, SnmpResponseType.Response, values);
            }
        };
        var trap = new TaskCompletionSource<SnmpV3TrapArg>();
        EventHandler<SnmpV3TrapArg> onTrap = (s, e) => trap.TrySetResult(e);
        SnmpV3Entity.OnReceiveEveryRequest += answer;
        SnmpV3Entity.OnReceiveEveryTrap += onTrap;
        try
        {
            Assert.Contains(".1.3.6.1.4.1.99.1 = STRING: \"v3 agent\"", Tool("snmpget", "-v3 " + Auth + " -On -t 3 -r 0 127.0.0.1 1.3.6.1.4.1.99.1"));

            // -e sets the sender's engine id, since a v3 trap is sent without a discovery
            // exchange.
            Tool("snmptrap", "-v3 -e 0x80001f8880aabbccdd " + Auth + " 127.0.0.1:162 99 1.3.6.1.6.3.1.1.5.1 " + SysName + " s v3trap");
            var received = await trap.Task.WaitAsync(Wait);
            // The trap arrives still encrypted. It is verified against the right and a wrong
            // passphrase and decrypted before its trap OID and bindings are read.
            Assert.True(received.IsEncrypted);
            Assert.True(SnmpV3Entity.CheckTrapMsgAuthCode(received, SnmpV3AuthenticateMode.MD5, "md5authpass"));
            Assert.False(SnmpV3Entity.CheckTrapMsgAuthCode(received, SnmpV3AuthenticateMode.MD5, "wrongpass"));
            Assert.True(SnmpV3Entity.DecryptTrap(received, SnmpV3AuthenticateMode.MD5, SnmpV3PrivacyMode.DES, "md5privpass"));
            Assert.Equal(("1.3.6.1.6.3.1.1.5.1", "v3trap"), (received.SnmpTrapOid, received.VariableBindings[SysName].ToString()));
        }
        finally
        {
            SnmpV3Entity.OnReceiveEveryRequest -= answer;
            SnmpV3Entity.OnReceiveEveryTrap -= onTrap;
        }

        // A v3 inform with the same user and passphrases to the receiver at 10.77.0.2.
        var response = SnmpV3Entity.Inform("10.77.0.2", 162, 3000, "md5des", SnmpV3AuthenticateMode.MD5, "md5authpass",
            SnmpV3PrivacyMode.DES, "md5privpass", 888, "1.3.6.1.6.3.1.1.5.1", null);
        Assert.Equal((SnmpResponseType.Response, 0L), (response.ResponseType, response.ErrorStatus));
    }

    [Fact]
    public async Task SentTrapsReachTheReceiver()
    {
        Listen();
        var v2 = new TaskCompletionSource<SnmpV2TrapArg>();
        EventHandler<SnmpV2TrapArg> onV2 = (s, e) => v2.TrySetResult(e);
        var v3 = new TaskCompletionSource<SnmpV3TrapArg>();
        EventHandler<SnmpV3TrapArg> onV3 = (s, e) => v3.TrySetResult(e);
        SnmpV2cManager.OnReceiveEveryTrap += onV2;
        SnmpV3Entity.OnReceiveEveryTrap += onV3;
        try
        {
            var values = new SnmpParameters();
            values.AddOctetString(SysName, "sent");
            // Sent to port 162 and caught by this process's own listener, so sending and receiving
            // are checked together.
            SnmpV2cAgent.SendTrap(162, "1.3.6.1.6.3.1.1.5.4", 100, "public", values);
            var trapV2 = await v2.Task.WaitAsync(Wait);
            Assert.Equal(("1.3.6.1.6.3.1.1.5.4", "sent"), (trapV2.SnmpTrapOid, trapV2.VariableBindings[SysName].ToString()));

            SnmpV3Entity.SendTrap(162, "md5des", SnmpV3AuthenticateMode.MD5, "md5authpass", SnmpV3PrivacyMode.DES, "md5privpass", "1.3.6.1.6.3.1.1.5.2", 200, values);
            var trapV3 = await v3.Task.WaitAsync(Wait);
            Assert.True(SnmpV3Entity.CheckTrapMsgAuthCode(trapV3, SnmpV3AuthenticateMode.MD5, "md5authpass"));
            Assert.True(SnmpV3Entity.DecryptTrap(trapV3, SnmpV3AuthenticateMode.MD5, SnmpV3PrivacyMode.DES, "md5privpass"));
            Assert.Equal(("1.3.6.1.6.3.1.1.5.2", 200L, "sent"), (trapV3.SnmpTrapOid, trapV3.SysUpTime, trapV3.VariableBindings[SysName].ToString()));

            // A completed TaskCompletionSource cannot be set again, so a fresh one catches the
            // TripleDES trap. The handler reads the captured variable v3 when it runs, so it
            // completes the new one.
            v3 = new TaskCompletionSource<SnmpV3TrapArg>();
            SnmpV3Entity.SendTrap(162, "md5des", SnmpV3AuthenticateMode.MD5, "md5authpass", SnmpV3PrivacyMode.TripleDES, "md5privpass", "1.3.6.1.6.3.1.1.5.2", 300, values);
            var trap3Des = await v3.Task.WaitAsync(Wait);
            Assert.True(SnmpV3Entity.DecryptTrap(trap3Des, SnmpV3AuthenticateMode.MD5, SnmpV3PrivacyMode.TripleDES, "md5privpass"));
            Assert.Equal((300L, "sent"), (trap3Des.SysUpTime, trap3Des.VariableBindings[SysName].ToString()));
        }
        finally
        {
            SnmpV2cManager.OnReceiveEveryTrap -= onV2;
            SnmpV3Entity.OnReceiveEveryTrap -= onV3;
        }
    }
}
