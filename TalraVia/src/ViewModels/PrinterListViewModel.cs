/*
 * Exposes the object from AppGlobal.GetAppGlobal to its view along with the CloseRequest event
 * from ICloseable; the constructor only stores the logger and fetches that shared object.
 */
using QuavoFen.Services;
using Microsoft.Extensions.Logging;

namespace TalraVia.ViewModels
{
    public class PrinterListViewModel : NotifyPropertyChanged, ICloseable
    {
        private readonly DeviceService _deviceService;
        private ILogger _logger;
        readonly AppGlobal _appGlobal;

        public event EventHandler CloseRequest;

        public PrinterListViewModel(ILogger logger)
        {
            _logger = logger;
            _appGlobal = AppGlobal.GetAppGlobal();

        }
        public AppGlobal AppGlobal
        {
            get { return _appGlobal; }
        }
    }



}
