/*
 * Starts a WPF application from a generic host: Main builds the host, and its
 * service-configuration callback registers MainApp and a rolling file logger. The callback then
 * builds its own service provider, resolves MainApp and runs the WPF message loop. OnStartup opens
 * the login window with the injected logger. The static language helpers swap the first merged
 * resource dictionary between a Korean and a default string set and read strings from it, so
 * lookups depend on SetLanguageDictionary having run first.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Hosting;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using Karambolo.Extensions.Logging.File;

namespace TalraVia
{
    class MainApp : Application
    {
        private readonly ILogger _logger;

        [STAThread]
        static void Main()
        {
            // Building the host runs the configuration callback below, which blocks in the WPF
            // message loop until the application shuts down.
            CreateHostBuilder().Build().Run();
        }

        public static IHostBuilder CreateHostBuilder() => Host.CreateDefaultBuilder()
            .ConfigureServices(async (hostContext, services) => {

                services.AddSingleton<MainApp>();

                services.AddLogging(loggingBuilder => {

                    loggingBuilder.AddFile(o => {

                        o.RootPath = AppContext.BaseDirectory;
                        o.BasePath = "Logs";
                        o.FileAccessMode = LogFileAccessMode.KeepOpenAndAutoFlush;
                        o.FileEncodingName = "utf-8";
                        o.DateFormat = "yyyyMMdd";
                        o.CounterFormat = "000";
                        // A new log file is started with the next counter value after 1,048,576
                        // bytes; with CounterFormat "000" the counter is written with three
                        // digits, for example 001.
                        o.MaxFileSize = 1024 * 1024;
                        o.Files = new[] { new LogFileOptions { Path = "app<date:yyyyMMdd>-<counter>.log" } };
                        o.IncludeScopes = true;
                        o.MaxQueueSize = 100;
                    });
                });

                await using (ServiceProvider serviceProvider = services.BuildServiceProvider())
                {
                    MainApp main = serviceProvider.GetRequiredService<MainApp>();
                    main.Run();
                }
            });

        public MainApp(ILogger<MainApp> logger)
        {
            _logger = logger;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow m = new MainWindow(_logger);
            m.Show();
        }

        public static void SetLanguageDictionary(string langName)
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Hyphens are mapped to underscores, so both "ko-KR" and "ko_KR" select Korean, and
            // every other culture name falls back to the default strings.
            if (langName.Replace("-", "_") == "ko_KR")
            {
                dict.Source = new Uri(@"..\Resources\StringResource.ko-KR.xaml", UriKind.Relative);
            }
            else
            {
                dict.Source = new Uri(@"..\Resources\StringResources.xaml", UriKind.Relative);
            }

            // Replacing the Source of slot 0 keeps any other merged dictionaries in place; the
            // dictionary is added only when none exists yet.
            if (Current.Resources.MergedDictionaries.Count > 0)
            {
                Current.Resources.MergedDictionaries[0].Source = dict.Source;
            }
            else
            {
                Current.Resources.MergedDictionaries.Add(dict);
            }
        }

        public static String GetDynamicResourceString(string key)
        {
            return Current.Resources.MergedDictionaries[0][key].ToString();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Environment.Exit(0);
        }
    }
}
