/*
 * Runs the update worker on a generic host that works as a console app, Windows service or systemd
 * unit, logging to files in a Logs folder under the executable's folder.
 */
using Karambolo.Extensions.Logging.File;

namespace SelreLin
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Build and Run block until the host shuts down.
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// As TelraVo's: one builder for a console run, a Windows service or a systemd unit. The
        /// log files start with "updator", the name command 412 reads.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .UseSystemd()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddLogging(loggingBuilder =>
                    {
                        loggingBuilder.AddFile(o =>
                        {
                            // Logs are placed relative to the executable's folder, not the working
                            // directory.
                            o.RootPath = AppContext.BaseDirectory;
                            o.BasePath = "Logs";
                            o.FileAccessMode = LogFileAccessMode.KeepOpenAndAutoFlush;
                            o.FileEncodingName = "utf-8";
                            o.DateFormat = "yyyyMMdd";
                            o.CounterFormat = "000";
                            // When a file reaches 1 MB the counter advances, so one day's logs run
                            // updator, the date as yyyyMMdd, then -000.log, -001.log and so on.
                            o.MaxFileSize = 1024 * 1024;
                            o.IncludeScopes = true;
                            o.MaxQueueSize = 100;
                            o.Files = new[] { new LogFileOptions { Path = "updator<date:yyyyMMdd>-<counter>.log" } };
                        });
                    });
                    // As a hosted service the worker is started when the host runs and stopped
                    // when it shuts down.
                    services.AddHostedService<GalrotixMpsUpdateWorker>();
                });
    }
}
