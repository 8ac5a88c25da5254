/*
 * Shows the monitoring status of one printer in a list view. When the window loads, it fetches a
 * monitoring record for the printer given to the constructor, stamps the printer's model name on
 * it and binds it to the list. The fetch runs on a thread-pool task while the UI thread waits for
 * it to finish.
 */
using System.Windows;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using TalraVia.Biz;
using QuavoFen.Services;
using QuavoFen.Models;
using System.Threading.Tasks;

namespace TalraVia
{
    /// <summary>
    /// Interaction logic for MonitoringSyncView.xaml
    /// </summary>
    public partial class MonitoringSyncView : Window
    {
        ILogger _logger;
        PrinterInfo _printerInfo;

        DeviceService deviceService = new DeviceService();

        List<MonitoringPrinter> items = new List<MonitoringPrinter>();

        public MonitoringSyncView(ILogger logger, PrinterInfo printerInfo)
        {
            InitializeComponent();

            _logger = logger;
            _printerInfo = printerInfo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first means reloading the window does not add a second row.
            items.Clear();
            // GetResult blocks the UI thread until the async lookup completes. A null result
            // leaves the list empty.
            MonitoringPrinter? item = Task.Run(async() => await PrinterUtils.GetMonitoringPrinter(deviceService, _printerInfo)).GetAwaiter().GetResult();
            if(item != null)
            {
                item.PrinterModelName = _printerInfo.ModelName;
                items.Add(item);
            }

            monitoringPrinterListView.ItemsSource = items;
            // The same plain List is reassigned and raises no change events, so Refresh is what
            // redraws the rows.
            monitoringPrinterListView.Items.Refresh();
        }
    }
}
