/*
 * Holds app-wide state for data binding: the current login and the list of printers. Both raise
 * change notifications. One lazily created instance is shared through GetAppGlobal.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using QuavoFen.Models;

namespace TalraVia.ViewModels
{
    public class AppGlobal : NotifyPropertyChanged
    {
        private static AppGlobal? _appGlobal = null;
        /// <summary>
        /// The first call creates the instance, and later calls return the same one.
        /// </summary>
        public static AppGlobal GetAppGlobal() => _appGlobal is null ? _appGlobal = new AppGlobal() : _appGlobal;

        private ObservableCollection<PrinterInfo> _printerInfos = new ObservableCollection<PrinterInfo>();
        private LoginInfo _loginInfo;

        public LoginInfo LoginInfo
        {
            get { return _loginInfo; }
            set 
            {
                _loginInfo = value;
                OnPropertyChanged();

                // The new LoginInfo is also announced under each of its property names, so
                // bindings to those names refresh after a swap.
                foreach(var pinfo in typeof(LoginInfo).GetProperties())
                {
                    OnPropertyChanged (pinfo.Name);
                }
            }
        }

        public ObservableCollection<PrinterInfo> PrinterInfos
        {
            get { return _printerInfos; }
            // Only replacing the whole collection raises this event. Adding or removing items
            // notifies through the ObservableCollection itself.
            set { _printerInfos = value; OnPropertyChanged(); }
        }
 
    }
}
