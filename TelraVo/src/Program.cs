/*
 * Runs the monitoring worker under the .NET generic host, as a Windows service or a systemd unit,
 * with rolling file logging. The worker is registered once as a singleton and handed to the host
 * as its hosted service, so the host's start and stop calls reach the same instance any other
 * consumer resolves.
 */
using Karambolo.Extensions.Logging.File;
using QuavoFen.Models;
using Microsoft.Extensions.Hosting;

namespace TelraVo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // Build and Run block until the host shuts down.
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
                // An exception escaping startup or shutdown goes to standard error, and the exit
                // code says the run failed.
                Console.Error.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// UseWindowsService and UseSystemd each take effect only when the process is launched by
        /// that service manager, so one build serves both platforms and still runs from a console.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .UseSystemd()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddLogging(
                                        loggingBuilder =>
                                        {
                                            loggingBuilder.AddFile(o =>
                                            {
                                                // Logs sit in a Logs folder under the application's
                                                // own directory rather than the working directory,
                                                // which for a service need not be the install
                                                // folder.
                                                o.RootPath = AppContext.BaseDirectory;
                                                o.BasePath = "Logs";
                                                o.FileAccessMode = LogFileAccessMode.KeepOpenAndAutoFlush;
                                                o.FileEncodingName = "utf-8";
                                                o.DateFormat = "yyyyMMdd";
                                                o.CounterFormat = "000";
                                                // A file is rolled at 1,048,576 bytes; the next file
                                                // of the same day gets the next three-digit counter
                                                // in its name, and a new date starts a new name.
                                                o.MaxFileSize = 1024 * 1024;
                                                o.IncludeScopes = true;
                                                o.MaxQueueSize = 100;
                                                o.Files = new[]
                                                          {
                                                              new LogFileOptions
                                                              {
                                                                  Path = "monitoring<date:yyyyMMdd>-<counter>.log"
                                                              }
                                                          };
                                            });
                                        });
                    services.AddSingleton<GalrotixMonitorTimerWorker>();
                    // Resolving the registered singleton here, instead of letting AddHostedService
                    // create the worker, keeps a single instance.
                    services.AddHostedService(p => p.GetRequiredService<GalrotixMonitorTimerWorker>());
                });
    }
}
