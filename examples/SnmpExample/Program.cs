// Example for 003 NetUtility.SNMPMessenger: a v2c get of a printer's description and a walk of its
// supply table. Usage: SnmpExample [printer address] [community]
using NetUtility.SNMPMessenger;

string printer = args.Length > 0 ? args[0] : "10.77.0.2";
using var manager = new SnmpV2cManager(printer, 161, args.Length > 1 ? args[1] : "public");

var description = manager.Get("1.3.6.1.2.1.1.1.0");
if (description == null)
{
    Console.WriteLine("no answer from " + printer);
    return 1;
}
Console.WriteLine("sysDescr: " + description.VariableBindings["1.3.6.1.2.1.1.1.0"]);

foreach (var supply in manager.Walk("1.3.6.1.2.1.43.11.1.1"))
{
    Console.WriteLine($"{supply.Key} = {supply.Value} ({supply.Value.ValueType})");
}
return 0;
