/*
 * Walks the printer's SNMP tree once when the window loads and shows the resulting string pairs in
 * mibListView. Send posts that same list, together with the printer, to the server and reports the
 * outcome in a message box.
 */
using System.Windows;
using System.Windows.Input;
using QuavoFen.Models;
using TalraVia.Biz;

namespace TalraVia
{
    /// <summary>
    /// Shows the whole SNMP tree of a printer and sends it to the server.
    /// </summary>
    public partial class MibViewer : Window
    {
        private readonly PrinterInfo _printerInfo;
        private List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public MibViewer(PrinterInfo printerInfo)
        {
            InitializeComponent();
            _printerInfo = printerInfo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_printerInfo.IpAddress))
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("selectPrinter"), "GalroTix");
                Close();
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            // The walk runs synchronously on the UI thread, so the window does not respond until
            // it ends; the wait cursor covers that time.
            _items = new Snmp().GetLexTmSnmpWalk(_printerInfo.IpAddress);
            Mouse.OverrideCursor = null;
            mibListView.ItemsSource = _items;
        }

        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {
            var result = await PrinterUtils.SendMIBToServer(_printerInfo, _items);
            // Status "S" shows OK. Otherwise the header's StatusMessage is shown, which is null
            // when the result or its header is missing.
            MessageBox.Show(result?.header?.Status == "S" ? "OK" : result?.header?.StatusMessage, "GalroTix");
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
