/*
 * Backs the login screen: it compares the installed agent version with the latest installer
 * version and performs the device login. The constructor starts the version check, which finishes
 * asynchronously, and loads the saved login info into the shared AppGlobal object that the view
 * edits. The login command validates the fields, builds a new LoginInfo with the local MAC, IPv4
 * address, OS and service version, and blocks on DeviceService.DeviceLogin. On success it merges
 * the server's identifiers, encrypts the password, saves and reloads the record, opens the printer
 * list window and raises CloseRequest.
 */
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Input;
using QuavoFen;
using QuavoFen.Models;
using QuavoFen.Services;
using TalraVia;
using TalraVia.Biz;

namespace TalraVia.ViewModels
{
    public class LoginViewModel : NotifyPropertyChanged, ICloseable
    {
        private readonly DeviceService _deviceService;
        private string _pcAgentVersion;
        private string? _latestInstallerVersion;

        private ILogger _logger;
        /// <summary>
        /// Setting this recomputes the version text at once; the setter raises no change
        /// notification for this property itself.
        /// </summary>
        public string LatestInstallerVersion
        {
            get { return _latestInstallerVersion; }
            set
            {
                _latestInstallerVersion = value;
                getVersionInfoText();
            }
        }
        private string _versionInfoText;
        private bool _isOldVersion;
        public bool IsOldVersion
        {
            get { return _isOldVersion; }
            set
            {
                _isOldVersion = value;
                OnPropertyChanged("IsOldVersion");
            }
        }

        readonly AppGlobal _appGlobal;

        public LoginViewModel(ILogger logger)
        {
            _logger = logger;
            _deviceService = new DeviceService();
            _appGlobal = AppGlobal.GetAppGlobal();
            // CheckVersion is async void, so the constructor continues once it reaches its first
            // await; failures there are shown in a message box, not thrown.
            CheckVersion();
            LoadSavedLoginInfo();

        }
        public AppGlobal AppGlobal
        {
            get { return _appGlobal; }
        }
        /// <summary>
        /// Replaces AppGlobal.LoginInfo with the stored record, or with an empty LoginInfo when
        /// none is stored, so later code reads its fields without a null check.
        /// </summary>
        private void LoadSavedLoginInfo()
        {
            _appGlobal.LoginInfo = MpsConfigurationManager.GetLoginInfo();
            if (_appGlobal.LoginInfo == null)
                _appGlobal.LoginInfo = new LoginInfo();
        }

        public string VersionInfoText
        {
            get { return _versionInfoText; }
            set
            {
                _versionInfoText = value;
                OnPropertyChanged("VersionInfoText");
            }
        }
        private async void CheckVersion()
        {
            var versionList = MpsConfigurationManager.GetCurrentVersionInfos();
            // Takes the agent entry from the recorded version list and falls back to the constant
            // when the list or the entry is missing.
            _pcAgentVersion = versionList?.FirstOrDefault(pca => "GalroTixAgentV3".Equals(pca.AppName))?.Version;
            if (_pcAgentVersion == null)
            {
                _pcAgentVersion = MpsAppsConstants.latestVersion;
            }

            try
            {
                // Fetches the latest version from the server only if LatestInstallerVersion was
                // not already set.
                if (_latestInstallerVersion == null)
                {
                    _latestInstallerVersion = await _deviceService.GetLatestInstallerVersion();
                }
                getVersionInfoText();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void getVersionInfoText()
        {
            if (_latestInstallerVersion == null)
                return;
            if (versionCompare(_pcAgentVersion, _latestInstallerVersion) < 0)
            {
                string oldVersionInfo = MainApp.GetDynamicResourceString("installVersionInformation");
                VersionInfoText = oldVersionInfo.Replace("{pcAgentVersion}", _pcAgentVersion).Replace("{latestInstallerVersion}", _latestInstallerVersion);
                IsOldVersion = true;
            }
            else
            {
                String currentVersionInfo = MainApp.GetDynamicResourceString("versionInformation");
                VersionInfoText = currentVersionInfo.Replace("{pcAgentVersion}", _pcAgentVersion);
                IsOldVersion = false;
            }
        }
        /// <summary>
        /// Compares dotted versions part by part as integers, so "3.0.10" sorts above "3.0.9"; a
        /// part that fails to parse, or that one version lacks, counts as 0.
        /// </summary>
        private int versionCompare(string v1, string v2)
        {
            var parts1 = v1.Split('.');
            var parts2 = v2.Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                int.TryParse(i < parts1.Length ? parts1[i] : "0", out var part1);
                int.TryParse(i < parts2.Length ? parts2[i] : "0", out var part2);
                if (part1.CompareTo(part2) != 0)
                {
                    return part1.CompareTo(part2);
                }
            }
            return 0;
        }

        //login button click evet
        ICommand _loginCommand;
        public ICommand LoginCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _loginCommand ?? (_loginCommand = new DelegateCommand(LoginClickEvent));
            }
        }

        /// <summary>
        /// The command parameter is taken as the password string.
        /// </summary>
        private void LoginClickEvent(object parameter)
        {
            LoginInfo loginInfo;
            try
            {
                // A zero id or an empty string counts as missing; the login id is trimmed, but the
                // password and department are not.
                var isRentalCompanyIdEmpty = _appGlobal.LoginInfo.RentalCompanyId == 0;
                var isLoginIdEmpty = _appGlobal.LoginInfo.LoginId.Trim() == "";

                _appGlobal.LoginInfo.Password = parameter as string;
                var isPasswordEmpty = _appGlobal.LoginInfo.Password == "";

                var isAccountIdEmpty = _appGlobal.LoginInfo.AccountId == 0;
                var isLocationEmpty = _appGlobal.LoginInfo.InstallDept == "";

                if (isRentalCompanyIdEmpty || isLoginIdEmpty || isPasswordEmpty)
                {
                    MessageBox.Show(MainApp.GetDynamicResourceString("checkLogin"), "GalroTix");
                    return;
                }

                // Either a customer number or an install department must be given; one of them is
                // enough.
                if (isAccountIdEmpty && isLocationEmpty)
                {
                    MessageBox.Show(MainApp.GetDynamicResourceString("needCustomerNumOrLocation"), "GalroTix");
                    return;
                }

                var versionList = MpsConfigurationManager.GetCurrentVersionInfos();

                string deviceSerial = _appGlobal.LoginInfo?.DeviceSerial != null ? _appGlobal.LoginInfo.DeviceSerial : "";
                // First throws if no GalroTixMpsSvcV3 entry is recorded, and the catch below
                // reports that as a login error.
                string ver = versionList.First(p => p.AppName.Equals("GalroTixMpsSvcV3"))?.Version;
                // A separate object is built, so the shared AppGlobal.LoginInfo keeps its values
                // unless the login succeeds. Ip is the first IPv4 address of the chosen interface,
                // or null if there is none.
                loginInfo = new LoginInfo()
                {
                    RentalCompanyId = _appGlobal.LoginInfo.RentalCompanyId,
                    AccountId = _appGlobal.LoginInfo.AccountId,
                    InstallDept = _appGlobal.LoginInfo.InstallDept,
                    LoginId = _appGlobal.LoginInfo.LoginId,
                    Password = _appGlobal.LoginInfo.Password,
                    Mac = MakeMaskedMacAddress(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()),
                    Ip = PrinterUtils.GetLocalIPs().FirstOrDefault(),
                    OsVersion = Environment.OSVersion.VersionString,
                    PgVersion = ver,
                    DeviceSerial = deviceSerial,
                    ManualYn = "Y"
                };
                // An empty MAC means MakeMaskedMacAddress already showed its own message, so this
                // check stops the login.
                if (loginInfo.Mac.Length == 0)
                {
                    MessageBox.Show("Cannot get MAC Information", "GalroTix");
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;

                // Runs the async login on a thread-pool thread and blocks the UI thread until it
                // finishes, with the wait cursor showing meanwhile.
                LoginAgentResponse loginResult = Task.Run(async () =>
                {
                    return await _deviceService.DeviceLogin(loginInfo);
                }).GetAwaiter().GetResult();
                if (isLoginSuccessful(loginResult))
                {
                    SetLoginInfoByLoginResult(loginInfo, loginResult);
                    // Encrypts the plain password still held in AppGlobal before saving;
                    // LoadSavedLoginInfo then replaces AppGlobal.LoginInfo with this saved record.
                    loginInfo.Password = EncryptService.encrypt(_appGlobal.LoginInfo.Password);
                    loginInfo.IsUseIBlock = false;
                    MpsConfigurationManager.SetLoginInfo(loginInfo);
                    LoadSavedLoginInfo();

                    new AddedPrinterList(_logger).Show();
                    RaiseCloseRequest();
                }
                else
                {
                    MessageBox.Show(MainApp.GetDynamicResourceString("checkLogin"), "GalroTix");
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Resets the cursor here too, because an exception skips the reset at the end of
                // the try block.
                Mouse.OverrideCursor = null;
                MessageBox.Show(MainApp.GetDynamicResourceString("loginError") + ": " + ex.Message, "Error");
                _logger.LogError("Exception : " + ex.Message + " : " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Success requires a non-null response that carries a device serial.
        /// </summary>
        private bool isLoginSuccessful(LoginAgentResponse? loginResult)
        {
            if (loginResult == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(loginResult.DeviceSerial);
        }

        /// <summary>
        /// Overwrites the typed-in ids with the server-assigned company, account and device serial,
        /// and also copies the company name and block flag.
        /// </summary>
        private void SetLoginInfoByLoginResult(LoginInfo loginInfo, LoginAgentResponse loginResult)
        {
            loginInfo.RentalCompanyId = loginResult.RentalCompanyId;
            loginInfo.RentalCompanyName = loginResult.RentalCompanyName;
            loginInfo.AccountId = loginResult.AccountId;
            loginInfo.DeviceSerial = loginResult.DeviceSerial;
            loginInfo.IsUseIBlockRentalCompany = loginResult.IsUseIBlockRentalCompany;
        }

        /// <summary>
        /// Returns the chosen interface's physical address as six colon-separated pairs, or an
        /// empty string after showing a message. When the address has fewer than 12 characters, it
        /// is replaced by the sum of the company and account ids followed by the login id; for
        /// example, 100 + 25 and "operator01" give "125operator01".
        /// </summary>
        private string MakeMaskedMacAddress(System.Net.NetworkInformation.NetworkInterface[] networkInterfaces)
        {
            var networkInterface = PrinterUtils.IsNetworkAvailable();
            if (networkInterface == null)
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("noNetwork"), "GalroTix");
                return "";
            }
            var macAddress = networkInterface.GetPhysicalAddress().ToString();
            if (macAddress.Length < 12 && _appGlobal.LoginInfo != null)
            {
                var idBasedAddress = (_appGlobal.LoginInfo.RentalCompanyId + _appGlobal.LoginInfo.AccountId).ToString() + _appGlobal.LoginInfo.LoginId;
                if (idBasedAddress.Length < 12)
                {
                    MessageBox.Show(MainApp.GetDynamicResourceString("noValidMac"), "GalroTix");
                    return "";
                }
                else
                    macAddress = idBasedAddress;
            }

            // Only the first 12 characters are used. "001A2B3C4D5E" becomes "00:1A:2B:3C:4D:5E",
            // and "125operator01" becomes "12:5o:pe:ra:to:r0".
            return macAddress.Substring(0, 2) + ":" + macAddress.Substring(2, 2) + ":" + macAddress.Substring(4, 2)
                + ":" + macAddress.Substring(6, 2) + ":" + macAddress.Substring(8, 2) + ":" + macAddress.Substring(10, 2);
        }

        public event EventHandler CloseRequest;
        /// <summary>
        /// Raised only after a successful login, once the printer list window has been shown.
        /// </summary>
        protected void RaiseCloseRequest()
        {
            CloseRequest?.Invoke(this, EventArgs.Empty);
        }

    }



}
