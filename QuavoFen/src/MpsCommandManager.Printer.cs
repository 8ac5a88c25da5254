using QuavoFen.Models;

namespace QuavoFen
{
    public partial class MpsCommandManager
    {
        /// <summary>
        /// Commands 100 (add), 101 (delete) and 102 (update) on the stored printers, keyed by the
        /// command's printer serial. A change is saved and the list sent with SendRegList; a
        /// command that changes nothing does neither.
        /// </summary>
        private async Task UpdatePrinterCommand(CommandResponse commandResponse, string? ip)
        {
            var printerSerial = commandResponse.CmdData.PrinterSerial;
            var storedPrinters = _mPrinters!.Where(p => p.SerialNumber == printerSerial).ToList();
            switch (commandResponse.CmdData.CommandType)
            {
                case CMD_PRINTER_ADD:
                    // As command 305: the printer at the address is read by SNMP and added only
                    // when it reports the command's serial and is not stored at that address yet.
                    if (ip == null || storedPrinters.Any(p => p.IpAddress == ip)) return;
                    var printer = await GetPrinter(ip);
                    if (printer == null || printer.SerialNumber != printerSerial) return;
                    _mPrinters!.Add(printer);
                    break;
                case CMD_PRINTER_DEL:
                    if (storedPrinters.Count == 0) return;
                    _mPrinters!.RemoveAll(storedPrinters.Contains);
                    break;
                case CMD_PRINTER_UPT:
                    // The stored printer moves to the command's address.
                    if (ip == null || storedPrinters.Count == 0) return;
                    storedPrinters.ForEach(p => p.IpAddress = ip);
                    break;
            }
            MpsConfigurationManager.SetPrinterInfos(_mPrinters);
            await _mpsMonitoringManager.SendRegList();
        }
    }
}
