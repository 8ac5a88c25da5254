/*
 * A WPF window for finding one USB printer and adding it to the shared printer list. Find clears
 * the list and asks hpPrinter for a printer through a callback. A found printer is stored through
 * the PrinterInfo setter, which queues InitPrinterInfo to show it as the list's single entry. Add
 * sends the listed printers to PrinterUtils.AddPrinter, replaces AppGlobal.PrinterInfos with the
 * returned list, then closes the window. Window_Loaded also runs InitPrinterInfo, so a printer set
 * before the window loads still appears.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using QuavoFen.Models;
using QuavoFen.Modules;
using QuavoFen.Services;
using TalraVia.Biz;
using TalraVia.ViewModels;

namespace TalraVia
{
    /// <summary>
    /// AddUsbPrinters.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddUsbPrinters : Window
    {
        PrinterXmlService xmlService = new PrinterXmlService();
        UsbDeviceHPPrinter hpPrinter = new UsbDeviceHPPrinter();
        public PrinterInfo PrinterInfo
        {
            get { return _printerInfo; }
            set { 
                _printerInfo = value;
                // The refresh is queued on the list view's dispatcher, so the list is updated on
                // the UI thread whichever thread sets the property.
                usbPrinterListView.Dispatcher.BeginInvoke(new System.Action(InitPrinterInfo));
            }
        }

        private PrinterListViewModel _printerListViewModel;

        private PrinterInfo _printerInfo;

        private ILogger _logger;
        public AddUsbPrinters(ILogger logger)
        {
            InitializeComponent();
            _logger = logger;
            // The view model is only used in add_Click, to reach AppGlobal.PrinterInfos.
            _printerListViewModel = new PrinterListViewModel(_logger);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitPrinterInfo();
        }

        private void InitPrinterInfo()
        {

            // A null printer leaves the list as it is.
            if (_printerInfo != null)
            {
                // A fresh one-item list is built, so each found printer replaces the one shown
                // before.
                List<PrinterInfo> prinetrInfos = new List<PrinterInfo>();
                prinetrInfos.Add(PrinterInfo);
                usbPrinterListView.ItemsSource = prinetrInfos;
                usbPrinterListView.Items.Refresh();
            }
        }

        private void findPrinter_Click(object sender, RoutedEventArgs e)
        {

            // The list is emptied first, so a failed search leaves nothing for Add to register.
            usbPrinterListView.ItemsSource = null;
            usbPrinterListView.Items.Refresh();

            hpPrinter.GetHpUsbPrinterInfo(p =>
            {
                if (p != null)
                {
                    this.PrinterInfo = p;
                }
                else
                {
                    MessageBox.Show("프린터를 찾을 수 없습니다.");
                }
            });
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void add_Click(object sender, RoutedEventArgs e)
        {
            if(usbPrinterListView.Items.Count > 0)
            {
                // If AddPrinter throws, the window stays open.
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    List<PrinterInfo> printerInfos = usbPrinterListView.Items.Cast<PrinterInfo>().ToList();
                    List<PrinterInfo> crtPrinterInfos = await PrinterUtils.AddPrinter(new DeviceService(), printerInfos, _logger);
                    // Clearing and refilling keeps the same collection object and swaps only its
                    // contents.
                    _printerListViewModel.AppGlobal.PrinterInfos.Clear();
                    crtPrinterInfos.ForEach(p => { _printerListViewModel.AppGlobal.PrinterInfos.Add(p); });
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
                this.Close();
            }
            else
            {
                MessageBox.Show("추가할 프린터를 선택하세요", "GalroTix");
            }
        }
    }
}
