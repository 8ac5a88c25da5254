/*
 * Code-behind for the login window. It creates a LoginViewModel and binds the company, login,
 * account and department boxes two-way to the view model's AppGlobal.LoginInfo, and binds the
 * version text to the view model itself. Both the login button and the Enter key send the password
 * box contents to LoginCommand. At startup the current culture sets the language, and a change in
 * the language combo box does the same through SetLanguageDictionary, which loads strings via
 * MainApp; a combo change also refreshes the version text. The view model's CloseRequest closes
 * the window, while Cancel closes it and exits the process.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using TalraVia.ViewModels;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TalraVia
{
    /// <summary>
    /// login.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ILogger _logger;
        public MainWindow(ILogger logger)
        {
            InitializeComponent();

            _logger = logger;

            // The view model must be in DataContext before the language is set, because selecting
            // a combo item can reach SetLanguageDynamic, which casts DataContext to
            // LoginViewModel.
            BindingViewModel();

            // CurrentCulture.ToString() yields a name such as "ko-KR", which SetLanguageDictionary
            // normalises.
            SetLanguageDictionary(Thread.CurrentThread.CurrentCulture.ToString());
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // When a login ID is already filled in from LoginInfo, focus goes straight to the
            // password box.
            if (idTextBox.Text.Length > 0)
            {
                passwordTextBox.Focus();
            }
        }

        private void BindingViewModel() {
            var loginViewModel = new LoginViewModel(_logger);
            DataContext = loginViewModel;

            var binding = new Binding("RentalCompanyId");
            binding.Source = loginViewModel.AppGlobal.LoginInfo;
            binding.Mode = BindingMode.TwoWay;
            rentalcompanyIdTextBox.SetBinding(TextBox.TextProperty, binding);

            var loginIdBinding = new Binding("LoginId");
            loginIdBinding.Source = loginViewModel.AppGlobal.LoginInfo;
            loginIdBinding.Mode = BindingMode.TwoWay;
            idTextBox.SetBinding(TextBox.TextProperty, loginIdBinding);

            var accountIdBinding = new Binding("AccountId");
            accountIdBinding.Source = loginViewModel.AppGlobal.LoginInfo;
            accountIdBinding.Mode = BindingMode.TwoWay;
            accountIdTextBox.SetBinding(TextBox.TextProperty, accountIdBinding);

            var installDeptBinding = new Binding("InstallDept");
            installDeptBinding.Source = loginViewModel.AppGlobal.LoginInfo;
            installDeptBinding.Mode = BindingMode.TwoWay;
            installDeptTextBox.SetBinding(TextBox.TextProperty, installDeptBinding);

            var versionInfoBinding = new Binding("VersionInfoText");
            versionInfoBinding.Source = loginViewModel;
            versionInfoBinding.Mode = BindingMode.TwoWay;
            versionInfo.SetBinding(TextBlock.TextProperty, versionInfoBinding);

            // The version text turns bold red while IsOldVersion is true and returns to normal
            // black when it becomes false.
            loginViewModel.PropertyChanged += (sender, args) => {
                if (args.PropertyName.Equals("IsOldVersion"))
                {
                    if (loginViewModel.IsOldVersion)
                    {
                        versionInfo.Foreground = new SolidColorBrush(Colors.Red);
                        versionInfo.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        versionInfo.Foreground = new SolidColorBrush(Colors.Black);
                        versionInfo.FontWeight = FontWeights.Normal;
                    }
                }
            };

            login.Click += (sender, args) => {
                // The password is passed as the command parameter rather than bound, since
                // PasswordBox.Password is not a dependency property.
                loginViewModel.LoginCommand.Execute(passwordTextBox.Password);
            };

            loginViewModel.CloseRequest += (sender, args) => {
                this.Close();
            };
        }

        private void SetLanguageDictionary(string langName, bool bWillSel = true)
        {
            MainApp.SetLanguageDictionary(langName);

            // The combo items are looked up by the element names ko_KR and en_US, so any
            // non-Korean culture selects English.
            if (langName.Replace("-", "_") == "ko_KR")
            {
                if (bWillSel)
                {
                    cbLang.SelectedItem = cbLang.FindName("ko_KR");
                }
            }
            else
            {
                if (bWillSel)
                {
                    cbLang.SelectedItem = cbLang.FindName("en_US");
                }
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Environment.Exit(0);
        }

        private void passwordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                var vm = (LoginViewModel)DataContext;
                vm.LoginCommand.Execute(passwordTextBox.Password);
            }
        }

        private void cbLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;
            // Passing false stops the helper from setting SelectedItem again while this selection
            // is being handled.
            SetLanguageDictionary(item.Name, false);

            SetLanguageDynamic();
        }
        private void SetLanguageDynamic()
        {
            var vm = (LoginViewModel)DataContext;
            // Asks the view model to rebuild its version text after the dictionary switch.
            vm.getVersionInfoText();
        }

        private void rentalcompanyIdTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // A text of "0" is treated as empty and cleared; focusing the company box also clears
            // a "0" in the account box.
            if (rentalcompanyIdTextBox.Text == "0")
            {
                rentalcompanyIdTextBox.Text = "";
            }

            if (accountIdTextBox.Text == "0")
            {
                accountIdTextBox.Text = "";
            }
        }
    }
}
