/*
 * Shows the printers saved in configuration, mirrored into the shared AppGlobal.PrinterInfos
 * collection, and lets the user add network or USB printers, sync printers with the server, view
 * their usage and delete them. It also binds the login details to read-only text boxes. Before
 * each server call, the text of serialTextBox is copied onto the chosen printer as its
 * DeviceSerial. Selecting or syncing a printer fetches its monitoring record and shows that record
 * alone in the second list. Deleting changes the shared collection first, then reports to the
 * server, and saves the result only when the server returns status "S".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using QuavoFen;
using QuavoFen.Models;
using QuavoFen.Modules;
using QuavoFen.Services;
using TalraVia.Biz;
using TalraVia.ViewModels;

namespace TalraVia
{
    /// <summary>
    /// Interaction logic for AddedPrinterList.xaml
    /// </summary>
    public partial class AddedPrinterList : Window
    {
        private ILogger _logger;
        private List<PrinterInfo> items = new List<PrinterInfo>();
        private List<MonitoringPrinter> monitoringPrinters = new List<MonitoringPrinter>();
        private DeviceService deviceService = new DeviceService();
        private PrinterXmlService xmlService = new PrinterXmlService();
        /// <summary>
        /// Used only to look up USB printer details before the USB dialog opens.
        /// </summary>
        private UsbDeviceHPPrinter hpPrinter = new UsbDeviceHPPrinter();

        private AppGlobal _appGlobal;

        /// <summary>
        /// Read only in Window_Loaded, so the caller must set it before the window is shown for the
        /// highlight to apply.
        /// </summary>
        public bool isOldVersion { get; set; }

        private PrinterListViewModel _viewModel;

        public AddedPrinterList(ILogger logger)
        {
            InitializeComponent();
            _logger = logger;

            addedPrinterListView.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(addedPrinterListView_MouseDoubleClick));

            // The view model must exist before any handler runs, because every handler reads
            // _appGlobal, which is set here.
            BindingViewModel();
        }

        /// <summary>
        /// Each saved printer is appended to the AppGlobal collection. The list view then shows
        /// that same collection, so the delete handler and the list work on one set of objects.
        /// </summary>
        private void BindingViewModel()
        {
            _viewModel = new PrinterListViewModel(_logger);
            DataContext = _viewModel;

            _appGlobal = _viewModel.AppGlobal;

            //기존에 PrinterInfos가 있는지 체크, 있으면 등록 된 프린터 목록 표시
            MpsConfigurationManager.GetPrinterInfos().ForEach(p => {
                _appGlobal.PrinterInfos.Add(p);
            });
            addedPrinterListView.ItemsSource = _appGlobal.PrinterInfos;

            // These three bindings are one-way, so edits in the text boxes never write back to
            // LoginInfo. Even so, whatever serialTextBox holds is what later gets stamped onto
            // printers as DeviceSerial.
            Binding myBinding = new Binding("RentalCompanyId");
            myBinding.Source = _viewModel.AppGlobal.LoginInfo;
            myBinding.Mode = BindingMode.OneWay;
            rentalcompanyIdTextBox.SetBinding(TextBox.TextProperty, myBinding);

            Binding deviceSerialProperty = new Binding("AccountId");
            deviceSerialProperty.Source = _viewModel.AppGlobal.LoginInfo;
            deviceSerialProperty.Mode = BindingMode.OneWay;
            accountIdTextBox.SetBinding(TextBox.TextProperty, deviceSerialProperty);

            Binding deviceSerialName = new Binding("DeviceSerial");
            deviceSerialName.Source = _viewModel.AppGlobal.LoginInfo;
            deviceSerialName.Mode = BindingMode.OneWay;
            serialTextBox.SetBinding(TextBox.TextProperty, deviceSerialName);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (isOldVersion)
            {
                versionInfo.Foreground = Brushes.Red;
                versionInfo.FontWeight = FontWeights.Bold;
            }
        }

        private void addNetworkPrinter_Click(object sender, RoutedEventArgs e)
        {
            var addNetworkPrintersWindow = new AddNetworkPrinters(_logger);
            addNetworkPrintersWindow.Owner = this;
            // The owner is dimmed while the modal dialog is open. ShowDialog blocks until the
            // dialog closes, and only then is full opacity restored.
            this.Opacity = 0.88;
            addNetworkPrintersWindow.ShowDialog();
            this.Opacity = 1.0;
        }

        /// <summary>
        /// Every selected printer gets the current serial before the upload. Each one is then
        /// looked up in turn, and each lookup replaces the monitoring list. As a result, only the
        /// last printer with a record stays on screen.
        /// </summary>
        private void syncPrinterListButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();

            if (selectedItems.Count > 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    selectedItems.ForEach(printer =>
                    {
                        printer.DeviceSerial = this.serialTextBox.Text;
                    });

                    PrinterUtils.MpsMonitoringServiceSync(selectedItems, _logger);

                    foreach (var printerInfo in selectedItems)
                    {
                        GetMonitoringPrinter(printerInfo);
                    }
                }
                finally
                {
                    // Resetting the cursor in finally restores it even if the sync or a lookup
                    // throws.
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// With several printers selected, only the first one is looked up.
        /// </summary>
        private void getMonitoringPrinterButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
            if (selectedItems.Count > 0)
            {
                var printerInfo = selectedItems[0];
                printerInfo.DeviceSerial = this.serialTextBox.Text;
                GetMonitoringPrinter(printerInfo);
            }
        }

        /// <summary>
        /// A saved entry is removed when both its IpAddress and SerialNumber equal those of a
        /// selected printer. Matches are collected first and removed afterwards, so the collection
        /// is not changed while it is being enumerated.
        /// </summary>
        private async void deletePrinterListButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();

            if (selectedItems.Count > 0)
            {
                if (MessageBox.Show(MainApp.GetDynamicResourceString("askDeletePrinter"), "GalroTix", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    List<PrinterInfo> printerInfos = new List<PrinterInfo>();

                    foreach (var oriPrinter in _appGlobal.PrinterInfos)
                    {
                        foreach (var seltectedPrinter in selectedItems)
                        {
                            if (oriPrinter.IpAddress == seltectedPrinter.IpAddress && oriPrinter.SerialNumber == seltectedPrinter.SerialNumber)
                                printerInfos.Add(oriPrinter);
                        }
                    }

                    foreach (var prtDel in printerInfos)
                    {
                        this._appGlobal.PrinterInfos.Remove(prtDel);
                    }

                    MPSApiResponse result = new MPSApiResponse();

                    // If nothing is left, the server is told to clear the printers for the device
                    // serial of the first selected printer. Otherwise the full remaining list is
                    // sent. For example, deleting one printer out of three sends the other two.
                    if (_appGlobal.PrinterInfos.Count == 0)
                    {
                        string deviceSerial = selectedItems[0].DeviceSerial;

                        result = await this.deviceService.SyncClearedPrinters(deviceSerial);
                    }
                    else
                    {
                        var items = _appGlobal.PrinterInfos.ToList();

                        result = await this.deviceService.SyncRegisteredPrinters(items);
                    }

                    // When the status is not "S", the local collection has already lost the
                    // printers but the saved configuration has not. The next load from
                    // configuration therefore lists them again.
                    if (!"S".Equals(result.header.Status))
                    {
                        MessageBox.Show(MainApp.GetDynamicResourceString("failToDelete"), "GalroTix");
                    }
                    else
                    {
                        MpsConfigurationManager.SetPrinterInfos(_appGlobal.PrinterInfos.ToList());
                    }
                }
            }
            else
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("selectDeletePrinter"), "GalroTix");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Answering No sets Cancel, which keeps the window open.
            if (MessageBox.Show(MainApp.GetDynamicResourceString("askExit"), "GalroTix", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Any checkbox change saves the entire collection, not just the printer that changed. This
        /// relies on the binding having already updated that item.
        /// </summary>
        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            MpsConfigurationManager.SetPrinterInfos(_appGlobal.PrinterInfos.ToList());

            return;
        }

        /// <summary>
        /// The window stays dimmed during the USB lookup as well as while the dialog is open. If
        /// the lookup returns null, the dialog opens without a preset PrinterInfo.
        /// </summary>
        private async void addUsbPrinter_Click(object sender, RoutedEventArgs e)
        {
            var addUsbPrinters = new AddUsbPrinters(_logger);

            addUsbPrinters.Owner = this;
            this.Opacity = 0.88;

            await hpPrinter.GetHpUsbPrinterInfo(p => {
                if (p != null)
                {
                    addUsbPrinters.PrinterInfo = p;
                }
            });

            addUsbPrinters.ShowDialog();
            this.Opacity = 1.0;
        }

        private void isUseIBlock_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;

            // The flag is saved only when login info already exists. Otherwise the change is
            // dropped.
            var loginInfo = MpsConfigurationManager.GetLoginInfo();
            if (loginInfo != null)
            {
                loginInfo.IsUseIBlock = checkbox.IsChecked.Value;
                MpsConfigurationManager.SetLoginInfo(loginInfo);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole process with exit code 0, which also closes any
            // other open windows.
            Environment.Exit(0);
        }

        /// <summary>
        /// The lookup runs on the thread pool while the caller waits for its result, so the calling
        /// thread is held until the server answers. On success the printer is marked Sync "S", and
        /// a new one-item list replaces the displayed one.
        /// </summary>
        public void GetMonitoringPrinter(PrinterInfo printerInfo)
        {
            List<MonitoringPrinter> printers = new List<MonitoringPrinter>();

            var monitoringPrinter = Task.Run(async () => {
                return await PrinterUtils.GetMonitoringPrinter(deviceService, printerInfo);
            }).GetAwaiter().GetResult();

            if (monitoringPrinter != null)
            {
                monitoringPrinter.PrinterModelName = printerInfo.ModelName;
                printerInfo.Sync = "S";

                printers.Add(monitoringPrinter);

                monitoringPrinterListView.ItemsSource = printers;
                monitoringPrinterListView.Items.Refresh();
            }
            else
            {
                // With no record, the message is shown and the previous monitoring list stays as
                // it was.
                MessageBox.Show("서버에 사용량 정보가 없습니다. 사용량 업로드 버튼을 클릭해주세요");
            }
        }

        /// <summary>
        /// Selection changes trigger a server lookup for the first selected printer, using the
        /// current serial.
        /// </summary>
        private void AddedPrinterListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = ((ListView)e.Source).SelectedItems.Cast<PrinterInfo>().ToList();
            if (selectedItems.Count > 0)
            {
                var printerInfo = selectedItems[0];
                printerInfo.DeviceSerial = this.serialTextBox.Text;
                GetMonitoringPrinter(printerInfo);
            }
        }

        private void addedPrinterListView_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // A double-clicked printer's usage opens in its own window. The list raises the event
            // too (the handler added in the constructor); only the item's opens the window.
            if (sender is ListViewItem { DataContext: PrinterInfo printerInfo })
            {
                printerInfo.DeviceSerial = this.serialTextBox.Text;
                var monitoringSyncView = new MonitoringSyncView(_logger, printerInfo);
                monitoringSyncView.Owner = this;
                monitoringSyncView.ShowDialog();
            }
        }

        private void MibButton_OnClick(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, the viewer receives a new PrinterInfo that carries only
            // the serial.
            PrinterInfo printerInfo = null;
            var selectedItems = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
            if (selectedItems.Count > 0)
            {
                printerInfo = selectedItems[0];
            }
            else
            {
                printerInfo = new PrinterInfo();
            }

            printerInfo.DeviceSerial = this.serialTextBox.Text;

            var mibViewer = new MibViewer(printerInfo);
            mibViewer.Owner = this;
            mibViewer.ShowDialog();
        }

    }
}
