using System.Text.Json.Nodes;
using QuavoFen;
using QuavoFen.Models;
using QuavoFen.Services;

namespace GalrotixMps.Tests;

/// <summary>
/// The MPS server stand-in that run-tests.sh starts (its answers in GALROTIX_MPS_DATA, the bodies it
/// received in GALROTIX_MPS_RECORD), and the agent's stored login and printers.
/// </summary>
internal static class MpsStandIn
{
    public const string DeviceSerial = "DEV-TEST-0001";
    public static readonly string Data = Environment.GetEnvironmentVariable("GALROTIX_MPS_DATA");
    public static readonly string Record = Environment.GetEnvironmentVariable("GALROTIX_MPS_RECORD");

    public static PrinterInfo Printer() => new PrinterInfo
    {
        VendorName = "TestJet", ModelName = "TestJet Pro 9000", SerialNumber = "SN12345678",
        IpAddress = "10.77.0.2", MacAddress = "", DeviceSerial = DeviceSerial
    };

    /// <summary>
    /// Stores loginInfo.json as 001 writes it (password encrypted) and printerInfos.json in the
    /// configuration folder of the program at baseDirectory, with the built-in versions, and forgets
    /// what the stand-in received.
    /// </summary>
    public static void Install(string baseDirectory, params PrinterInfo[] printers)
    {
        string conf = Path.Combine(baseDirectory, "galrotix", "conf");
        Directory.CreateDirectory(conf);
        var login = new LoginInfo
        {
            RentalCompanyId = 7, AccountId = 11, LoginId = "agent01", Password = EncryptService.encrypt("secret-pw"),
            DeviceSerial = DeviceSerial, PgVersion = "3.0.0.2"
        };
        File.WriteAllText(Path.Combine(conf, "loginInfo.json"), Newtonsoft.Json.JsonConvert.SerializeObject(login));
        File.WriteAllText(Path.Combine(conf, "printerInfos.json"), Newtonsoft.Json.JsonConvert.SerializeObject(printers));
        File.Delete(Path.Combine(conf, "versions.json"));
        foreach (string file in Directory.GetFiles(Record))
            File.Delete(file);
    }

    public static void Install(params PrinterInfo[] printers) => Install(AppContext.BaseDirectory, printers);

    public static List<JsonNode> Received(string name)
    {
        string file = Path.Combine(Record, name + ".json");
        return File.Exists(file) ? File.ReadAllLines(file).Select(l => JsonNode.Parse(l)).ToList() : new List<JsonNode>();
    }

    /// <summary>
    /// Waits until the stand-in has received count bodies at the path.
    /// </summary>
    public static List<JsonNode> WaitFor(string name, int count = 1, int seconds = 15)
    {
        var deadline = DateTime.Now.AddSeconds(seconds);
        while (Received(name).Count < count && DateTime.Now < deadline)
            Thread.Sleep(100);
        return Received(name);
    }

    /// <summary>
    /// Replaces the stand-in's answer for a path while the action runs (a path without a file of
    /// its own answers apiResponse.json again after it).
    /// </summary>
    public static void WithAnswer(string name, string answer, Action action)
    {
        string file = Path.Combine(Data, name + ".json");
        string before = File.Exists(file) ? File.ReadAllText(file) : null;
        File.WriteAllText(file, answer);
        try
        {
            action();
        }
        finally
        {
            if (before == null)
                File.Delete(file);
            else
                File.WriteAllText(file, before);
        }
    }

    public static Dictionary<int, JsonNode> ResultsByRule(JsonNode monitoringData) =>
        monitoringData["printerRuleResults"].AsArray().GroupBy(r => (int)r["printerRuleInfo"]["ruleCd"]).ToDictionary(g => g.Key, g => g.First()["result"]);
}
