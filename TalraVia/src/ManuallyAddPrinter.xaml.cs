/*
 * Builds a PrinterInfo from the four address boxes and the vendor, model and serial fields, and
 * hands it to PrinterUtils.AddPrinter with a new DeviceService. When the result is not null, the
 * global PrinterInfos list is made to hold exactly the returned printers and the window closes.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging.Abstractions;
using QuavoFen.Models;
using QuavoFen.Services;
using TalraVia.Biz;
using TalraVia.ViewModels;

namespace TalraVia
{
    /// <summary>
    /// Registers a printer entered by hand (status "Manual") as AddNetworkPrinters registers the
    /// ones it finds, and shows it in the added-printer list.
    /// </summary>
    public partial class ManuallyAddPrinter : Window
    {
        public ManuallyAddPrinter()
        {
            InitializeComponent();
        }

        private async void addButton_Click(object sender, RoutedEventArgs e)
        {
            string[] octets = { ipAddressTextBox.FirstBox.Text, ipAddressTextBox.SecondBox.Text, ipAddressTextBox.ThirdBox.Text, ipAddressTextBox.FourthBox.Text };
            // Only emptiness is checked: each octet box and the serial must be filled, while
            // vendor and model may stay empty. The octets are joined as typed, so 192, 168, 0 and
            // 5 give 192.168.0.5.
            if (octets.Any(o => o == "") || serialTextBox.Text == "")
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("enterIP"), "GalroTix");
                return;
            }

            var printer = new PrinterInfo
            {
                VendorName = vendorTextBox.Text,
                ModelName = modelTextBox.Text,
                SerialNumber = serialTextBox.Text,
                IpAddress = string.Join(".", octets),
                MacAddress = "",
                Status = "Manual"
            };
            Mouse.OverrideCursor = Cursors.Wait;
            var addedPrinters = await PrinterUtils.AddPrinter(new DeviceService(), new List<PrinterInfo> { printer }, PrinterUtils.GetLogger() ?? NullLogger.Instance);
            Mouse.OverrideCursor = null;
            if (addedPrinters != null)
            {
                var printerInfos = AppGlobal.GetAppGlobal().PrinterInfos;
                // The list is replaced rather than appended to. A null result leaves it unchanged
                // and keeps the window open.
                printerInfos.Clear();
                addedPrinters.ForEach(printerInfos.Add);
                Close();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
