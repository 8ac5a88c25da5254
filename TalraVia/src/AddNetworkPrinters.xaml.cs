/*
 * Finds network printers and passes the chosen ones to the app's global printer list. Three
 * sources fill the shared searchedPrinters list: a BackgroundWorker scan that pings hosts 1 to 254
 * on the selected local subnet, a lookup of one typed address, and the account's registered
 * printers checked against what answers on the network. Each live host is identified by reading
 * its SNMP system and vendor descriptions, asking DeviceService for a rule with the model and
 * serial OIDs, then reading those values and the MAC from ARP. Each source clears the list first.
 * The list view is re-bound and refreshed after each change, because List<T> raises no change
 * notifications.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using QuavoFen.Models;
using QuavoFen.Services;
using TalraVia.Biz;
using TalraVia.ViewModels;

namespace TalraVia
{
    /// <summary>
    /// AddNetworkPrinters.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddNetworkPrinters : Window, INotifyPropertyChanged
    {
        private DeviceService deviceService = new DeviceService();

        /// <summary>
        /// Backing list for searchedPrinterListView. An entry is keyed by SerialNumber plus
        /// IpAddress, and the view only shows changes after Items.Refresh.
        /// </summary>
        public List<PrinterInfo> searchedPrinters = new List<PrinterInfo>();
        /// <summary>
        /// The scan worker supports cancellation, so every handler that clears the list or closes
        /// the window calls CancelAsync first. The loop checks the flag once per address.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _bgWorker = new BackgroundWorker();
        private Snmp snmp = new Snmp();
        private int _searchProgress;
        private PrinterListViewModel _printerListViewModel;
        /// <summary>
        /// Set the first time the scan starts. It keeps DoWork from getting a second handler, which
        /// would run the whole scan twice for each RunWorkerAsync.
        /// </summary>
        private bool _doWorkHandlerAdded;

        public event PropertyChangedEventHandler PropertyChanged;

        private string currentIp;
        private ILogger _logger;

        public AddNetworkPrinters(ILogger logger)
        {
            InitializeComponent();
            _logger = logger;
            _printerListViewModel = new PrinterListViewModel(_logger);
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.WorkerReportsProgress = true;
            // Bindings resolve against the window's own properties, such as SearchProgress.
            this.DataContext = this;
        }

        /// <summary>
        /// Holds the last octet being probed (1 to 254), so it doubles as scan progress. The setter
        /// runs on the worker thread and raises PropertyChanged each time.
        /// </summary>
        public int SearchProgress
        {
            set
            {
                _searchProgress = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SearchProgress"));
                }
            }
            get
            {
                return _searchProgress;
            }
        }

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetLocalIPs();
            // With no local address nothing is selected and the box is not prefilled.
            localIPCombo.SelectedIndex = 0;

            string[] ips = (localIPCombo.SelectedItem?.ToString() ?? "").Split('.');
            if (ips.Length == 4)
            {
                ipAddressTextBox.FirstBox.Text = ips[0];
                ipAddressTextBox.SecondBox.Text = ips[1];
                ipAddressTextBox.ThirdBox.Text = ips[2];
                ipAddressTextBox.FourthBox.Text = "1";
            }
        }
        private void GetLocalIPs()
        {
            PrinterUtils.GetLocalIPs().ForEach(ips =>
            {
                localIPCombo.Items.Add(ips);
            });
        }


        #endregion Window Events

        #region Button Events
        private void AutoSearchButton_Click(object sender, RoutedEventArgs e)
        {

            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
                // Blocks the UI thread for a second so the running loop can see the cancellation.
                // If the worker is still busy after that, the check further down skips
                // RunWorkerAsync and no new scan starts.
                Thread.Sleep(1000);
            }
            searchedPrinters.Clear();
            SearchProgress = 0;
            // Read on every loop pass, so the scan always uses the address selected at the last
            // click.
            currentIp = localIPCombo.SelectedItem.ToString();
            Ping myPing = new Ping();
            if (!_doWorkHandlerAdded)
            {
                _doWorkHandlerAdded = true;
                // The handler runs to the end on the worker thread, so IsBusy and cancellation
                // cover the whole scan.
                _bgWorker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs evt) =>
                {
                    for (int i = 1; i < 255; i++)
                    {
                        if (_bgWorker.CancellationPending)
                        {
                            break;
                        }

                        SearchProgress = i;
                        string ipAddress = currentIp.Substring(0, currentIp.LastIndexOf(".")) + "." + i;
                        var reply = myPing.Send(ipAddress, 80);
                        if (reply.Status == IPStatus.Success)
                        {
                            // Blocking on the result makes each responding host finish its SNMP
                            // and rule lookup before the next address is pinged.
                            var addPrinter = AddSearchedPrinterToListView(ipAddress).GetAwaiter().GetResult();
                        }

                    }
                });
            }
            if (!_bgWorker.IsBusy)
            {
                _bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs the identification, then re-binds and refreshes the view synchronously on the UI
        /// thread at Background priority. It returns true whether or not a printer was added.
        /// </summary>
        public async Task<Boolean> AddSearchedPrinterToListView(string ipAddress)
        {
            var printerinfo = await AddSearchedPrinter(ipAddress);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate ()
                {
                    searchedPrinterListView.ItemsSource = searchedPrinters;
                    searchedPrinterListView.Items.Refresh();
                })
            );
            return true;
        }


        /// <summary>
        /// Returns true only when a new entry was added. It returns false when sysDesc is empty,
        /// when no rule matches (after showing a message box), or when the same serial and IP are
        /// already listed.
        /// </summary>
        public async Task<Boolean> AddSearchedPrinter(string ipAddress)
        {
            string printerSysDesc = snmp.GetSysDesc(ipAddress);
            String vendorName = snmp.GetVendorName(ipAddress);
            // An empty sysDesc ends the lookup before the rule service is called. The vendor name
            // read just above is then never used.
            if ("".Equals(printerSysDesc)) return false;
            FindPrinterRuleResponse printerRule = await deviceService.GetFindPrinterRule(
                                                            new Dictionary<string, string>
                                                            {
                                                                { "sysDesc", printerSysDesc},
                                                                { "vendorName", vendorName}
                                                            });

            if (printerRule == null)
            {
                //search failed, notify to support service team.
                MessageBox.Show($"We have not collecting rules for this printer model\r\nlet us know with this information " +
                    $"\r\nvendor:{vendorName}, sysDesc:{printerSysDesc}");
                return false;
            }

            String ventorName = printerRule.VendorName;
            String modelName = null;
            modelName = snmp.GetModelName(ipAddress, printerRule.ModelNameOID.ToArray());
            // For vendors whose names start with fuji or samsung, a model name not found in
            // sysDesc (case-insensitive) is replaced by the first ';'-separated field of sysDesc,
            // trimmed. For example, "Alpha 200; v1.2" gives "Alpha 200".
            if (ventorName.ToLower().StartsWith("fuji") || ventorName.ToLower().StartsWith("samsung"))
            {
                if (!printerSysDesc.ToLower().Contains(modelName.ToLower()))
                {
                    modelName = printerSysDesc.Split(';')[0].Trim();
                }
            }

            String serialNumber = snmp.GetSerialNumber(ipAddress, printerRule.SerialOID.ToArray());
            String macAddress = PrinterUtils.GetMACAddressFromARP(ipAddress);
            // An entry is identified by serial and IP together. The same serial at another IP is
            // listed as a separate printer. The list is only read and changed on the UI thread,
            // which also clears and refreshes it.
            return this.Dispatcher.Invoke(() =>
            {
                if (searchedPrinters.Where(sp => sp.SerialNumber == serialNumber && sp.IpAddress == ipAddress).Count() == 0)
                {
                    searchedPrinters.Add(new PrinterInfo { VendorName = ventorName, ModelName = modelName, SerialNumber = serialNumber, IpAddress = ipAddress, MacAddress = macAddress, Status = "Connected" });
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Same probe as AddSearchedPrinter, but it pings first, leaves the model field untrimmed
        /// and returns the record instead of adding it. It returns null when there is no reply,
        /// sysDesc is empty, no rule matches, or the serial and IP pair is already listed.
        /// </summary>
        public async Task<PrinterInfo> GetPrinterInfo(string ipAddress)
        {
            using Ping myPing = new Ping();
            // The 80 ms timeout means a slow host is treated as offline.
            if (myPing.Send(ipAddress, 80).Status != IPStatus.Success) return null;
            string printerSysDesc = snmp.GetSysDesc(ipAddress);
            String vendorName = snmp.GetVendorName(ipAddress);
            if ("".Equals(printerSysDesc)) return null;
            FindPrinterRuleResponse printerRule = await deviceService.GetFindPrinterRule(
                                                            new Dictionary<string, string>
                                                            {
                                                                { "sysDesc", printerSysDesc},
                                                                { "vendorName", vendorName}
                                                            });

            if (printerRule == null)
            {
                //search failed, notify to support service team.
                MessageBox.Show($"We have not collecting rules for this printer model\r\nlet us know with this information " +
                    $"\r\nvendor:{vendorName}, sysDesc:{printerSysDesc}");
                return null;
            }

            String ventorName = printerRule.VendorName;
            String modelName = null;
            modelName = snmp.GetModelName(ipAddress, printerRule.ModelNameOID.ToArray());
            if (ventorName.ToLower().StartsWith("fuji") || ventorName.ToLower().StartsWith("samsung"))
            {
                if (!printerSysDesc.ToLower().Contains(modelName.ToLower()))
                {
                    modelName = printerSysDesc.Split(';')[0];
                }
            }

            String serialNumber = snmp.GetSerialNumber(ipAddress, printerRule.SerialOID.ToArray());
            String macAddress = PrinterUtils.GetMACAddressFromARP(ipAddress);

            if (searchedPrinters.Where(sp => sp.SerialNumber == serialNumber && sp.IpAddress == ipAddress).Count() == 0)
            {
                return new PrinterInfo { VendorName = ventorName, ModelName = modelName, SerialNumber = serialNumber, IpAddress = ipAddress, MacAddress = macAddress, Status = "Connected" };
            }
            return null;
        }

        private async void findByIpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
                autoSearchProgressBar.Value = 0;
            }
            searchedPrinters.Clear();
            String _firstNo = ipAddressTextBox.FirstBox.Text;
            String _secondNo = ipAddressTextBox.SecondBox.Text;
            String _thirdNo = ipAddressTextBox.ThirdBox.Text;
            String _fourthNo = ipAddressTextBox.FourthBox.Text;
            // Only emptiness is checked. The four parts are joined with dots as typed.
            if (_firstNo == "" || _secondNo == "" || _thirdNo == "" || _fourthNo == "")
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("enterIP"), "GalroTix");
                return;
            }

            String ipAddress = $"{_firstNo}.{_secondNo}.{_thirdNo}.{_fourthNo}";
            // Runs on the UI thread; the awaited lookup adds the entry itself through the
            // dispatcher.
            Boolean isPrinter = await AddSearchedPrinter(ipAddress);
            if (!isPrinter)
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("noPrinter"), "GalroTix");
            }

            searchedPrinterListView.ItemsSource = searchedPrinters;
            searchedPrinterListView.Items.Refresh();
        }

        private async void addPrinter_Click(object sender, RoutedEventArgs e)
        {
            // With a selection only the selected rows are sent. With no selection but a non-empty
            // list, every listed printer is sent.
            if (searchedPrinterListView.SelectedItems.Count > 0 || searchedPrinterListView.Items.Count > 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                List<PrinterInfo> selectedPrinters;
                if (searchedPrinterListView.SelectedItems.Count > 0)
                {
                    selectedPrinters = searchedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
                }
                else
                {
                    selectedPrinters = searchedPrinterListView.Items.Cast<PrinterInfo>().ToList();
                }

                List<PrinterInfo> addedPrinters = await PrinterUtils.AddPrinter(deviceService, selectedPrinters, _logger);

                // The global list is replaced, not merged, by what PrinterUtils.AddPrinter
                // returns, and then the window closes.
                _printerListViewModel.AppGlobal.PrinterInfos.Clear();
                addedPrinters.ForEach(p =>
                {
                    _printerListViewModel.AppGlobal.PrinterInfos.Add(p);
                });

                Close();
            }
            else
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("selectPrinter"), "GalroTix");
            }
            // Reached in both branches, so the wait cursor set above is always cleared.
            Mouse.OverrideCursor = null;
        }

        private void delPrinter_Click(object sender, RoutedEventArgs e)
        {
            List<PrinterInfo> selectedPrinters = searchedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
            if (selectedPrinters.Count > 0)
            {
                List<PrinterInfo> deletePrinters = new List<PrinterInfo>();
                foreach (PrinterInfo dl in selectedPrinters)
                {
                    // Rows are matched back to the list by IP and serial, and all matches are
                    // collected before anything is removed. Removing inside this loop would change
                    // searchedPrinters while its Where query is being enumerated.
                    var inPrinters = searchedPrinters.Where(
                                p => p.IpAddress == dl.IpAddress && p.SerialNumber == dl.SerialNumber);
                    if (inPrinters != null && inPrinters.Any())
                    {
                        deletePrinters.AddRange(inPrinters);
                    }
                }
                foreach (PrinterInfo dl in deletePrinters)
                {
                    searchedPrinters.Remove(dl);
                }
                searchedPrinterListView.ItemsSource = searchedPrinters;
                searchedPrinterListView.Items.Refresh();
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            closeWindow();
        }
        #endregion Button Events

        private void Window_Closed(object sender, EventArgs e)
        {
            closeWindow();
        }
        /// <summary>
        /// Shared by the close button and the Closed event, so a running scan is told to stop
        /// however the window goes away.
        /// </summary>
        private void closeWindow()
        {
            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
            }
            Close();
        }

        private void ipAddressTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                // Marking the key handled stops Enter from reaching other handlers once it has
                // started the lookup.
                e.Handled = true;
                this.findByIpButton_Click(this, e);
            }
        }

        private void manuallyAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
                autoSearchProgressBar.Value = 0;
            }
            searchedPrinters.Clear();
            searchedPrinterListView.Items.Refresh();

            ManuallyAddPrinter window = new ManuallyAddPrinter();
            window.Owner = this;
            // ShowDialog blocks until the manual-add window closes. This window stays dimmed for
            // that time and is restored afterwards.
            this.Opacity = 0.88;
            window.ShowDialog();
            this.Opacity = 1;

        }

        private async void accountPrintersButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
                // Gives the scan half a second to stop before the list is cleared. Unlike the scan
                // button, nothing checks whether it actually stopped.
                Thread.Sleep(500);
            }

            searchedPrinters.Clear();
            searchedPrinterListView.Items.Refresh();
            Mouse.OverrideCursor = Cursors.Wait;

            var loginInfo = ViewModels.AppGlobal.GetAppGlobal().LoginInfo;

            List<SearchedPrinter> accountDeviceList = await deviceService.GetRegisteredAccountPrinters(new DeviceInfo()
            {
                accountId = loginInfo.AccountId.ToString(),
                deviceSerialNumber = loginInfo.DeviceSerial,
                rentalcompanyId = loginInfo.RentalCompanyId.ToString(),
                rentalcompanyName = loginInfo.RentalCompanyName,
            });

            // An empty result shows a message and clears the cursor, then falls through. The loop
            // below has nothing to do, and the list is still re-bound.
            if (accountDeviceList.Count == 0)
            {
                MessageBox.Show("등록된 프린터가 없습니다.");
                Mouse.OverrideCursor = null;
            }
            // Each element is a new object, so Distinct removes repeats only as far as
            // PrinterInfo's own equality allows.
            List<PrinterInfo> distinctPrinterInfo = accountDeviceList.Select(prt => new PrinterInfo()
            {
                VendorName = prt.ManufactorName,
                ModelName = prt.ModelName,
                SerialNumber = prt.SerialNo,
                IpAddress = prt.Ip,
                MacAddress = "",
                Status = ""
            }).Distinct().ToList();

            foreach (var distinctPrinter in distinctPrinterInfo)
            {
                // Skips a registered printer whose serial and IP are already listed, so repeats
                // from the account list are probed only once.
                if (!searchedPrinters.Any(p => p.SerialNumber == distinctPrinter.SerialNumber && p.IpAddress == distinctPrinter.IpAddress))
                {
                    PrinterInfo printer = await GetPrinterInfo(distinctPrinter.IpAddress);
                    if (printer != null)
                    {
                        // The probe is made at the registered IP and copies that IP into its
                        // result, so the IP always matches here. This branch is therefore chosen
                        // by whether the serial read from the device equals the registered one.
                        if (printer.SerialNumber == distinctPrinter.SerialNumber && printer.IpAddress == distinctPrinter.IpAddress)
                        {
                            searchedPrinters.Add(printer);
                        }
                        else
                        {
                            // When another serial answers at the registered address, both records
                            // are listed: the registered one as "Different IP and Serial" and the
                            // live one as "New Printer".
                            distinctPrinter.Status = "Different IP and Serial";
                            searchedPrinters.Add(distinctPrinter);
                            printer.Status = "New Printer";
                            searchedPrinters.Add(printer);
                        }
                    }
                    else
                    {
                        // A null probe result covers no ping reply, empty sysDesc and no matching
                        // rule. In each case the registered data is listed as "Disconnected", with
                        // no MAC.
                        searchedPrinters.Add(new PrinterInfo()
                        {
                            VendorName = distinctPrinter.VendorName,
                            ModelName = distinctPrinter.ModelName,
                            SerialNumber = distinctPrinter.SerialNumber,
                            IpAddress = distinctPrinter.IpAddress,
                            MacAddress = "",
                            Status = "Disconnected"
                        });

                    }
                }
            }
            Mouse.OverrideCursor = null;
            searchedPrinterListView.ItemsSource = searchedPrinters;
            searchedPrinterListView.Items.Refresh();
        }
    }
}
