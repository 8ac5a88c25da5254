/*
 * Builds and runs the generic host for GalrotixCoreUpdateWorker, with a file logger that writes
 * under the application's base directory in a Logs folder.
 */
using Karambolo.Extensions.Logging.File;

namespace ZenneRo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            var hostBuilder = Host.CreateDefaultBuilder(args);
            // UseWindowsService and UseSystemd, chained after this configuration, let the same
            // binary run under the Windows service manager or systemd.
            hostBuilder.ConfigureServices((hostContext, services) =>
                {
                    services.AddLogging(builder =>
                    {
                        builder.AddFile(options =>
                        {
                            options.RootPath = AppContext.BaseDirectory;
                            options.BasePath = "Logs";
                            options.FileAccessMode = LogFileAccessMode.KeepOpenAndAutoFlush;
                            options.FileEncodingName = "utf-8";
                            options.DateFormat = "yyyyMMdd";
                            options.CounterFormat = "000"; // 3자리 숫자 카운터 설정
                            // A file reaching 1048576 bytes moves the counter on, for example from
                            // -000 to -001 for the same date.
                            options.MaxFileSize = 1 * 1024 * 1024; // 파일 하나의 최대 크기를 1MB로 설정
                            options.MaxQueueSize = 100;
                            options.IncludeScopes = true;

                            options.Files = new[]
                            {
                                new LogFileOptions
                                {
                                    // This name pattern gives the date and three-digit counter
                                    // digits that the worker's log pruning compares against its
                                    // threshold.
                                    Path = "coreupdator<date:yyyyMMdd>-<counter>.log",
                                }
                            };
                        });
                    });
                    // As a hosted service, its ExecuteAsync starts with the host and receives the
                    // host's stopping token.
                    services.AddHostedService<GalrotixCoreUpdateWorker>();                  
                }
            ).UseWindowsService().UseSystemd();
            return hostBuilder;
        }
    }
}
