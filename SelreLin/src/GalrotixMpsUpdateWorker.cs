/*
 * Runs a hosted background worker with two periodic timers. One timer asks the update manager to
 * run its scheduled update; the other makes sure the monitoring and update-core Windows services,
 * or the monitoring process on other platforms, are running. Each callback finds its TimerInfo by
 * the list index passed as timer state, runs only once the server-supplied interval has elapsed,
 * and then may re-time its own timer to that interval. StartAsync creates the timers; StopAsync
 * disposes them and clears the list, so later callbacks find no entry and return.
 */
using Microsoft.Extensions.Logging;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using QuavoFen.Models;
using QuavoFen;
using QuavoFen.Services;

namespace SelreLin
{
    public class GalrotixMpsUpdateWorker : GalrotixBackgroundService
    {
        private readonly ILogger<GalrotixMpsUpdateWorker> _logger;
        /// <summary>
        /// Serializes CheckPerformInterval, so callbacks from both timers do not fetch the
        /// monitoring settings at the same moment.
        /// </summary>
        private readonly object _performCheckLock = new object();
        private UpdateManager _updateManager;
        private DeviceService _deviceService;
        private List<TimerInfo> _timers = new List<TimerInfo>();
        /// <summary>
        /// Cached monitoring settings. They stay null until login info exists and a fetch returns a
        /// value, so every check retries until then. CheckAndApplyInterval reads them without
        /// taking the lock.
        /// </summary>
        private MonitoringSettings? monitoringSettings;


        public GalrotixMpsUpdateWorker(ILogger<GalrotixMpsUpdateWorker> logger)
        {
            _logger = logger;
            _updateManager = new UpdateManager("GalroTixUpdateSvc", _logger);
            _deviceService = new DeviceService();
            _logger.LogInformation("*** UPDATE RELEASE ***");
        }

        public void SetupTimers()
        {
            // Each timer's state is _timers.Count taken before its Add, so it is the index the
            // entry will occupy: 0 for UPDATE and 1 for the activation timer. Both fire first
            // after 10 minutes, then every 60.
            _timers.Add(new TimerInfo()
            {
                Name = "UPDATE",
                Timer = new System.Threading.Timer(UpdateTimer, _timers.Count, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(60)),
                CurrentInterval = 60
            });
            _timers.Add(new TimerInfo()
            {
                Name = "ACTIVATE_MONITORING_SERVICE_TIMER",
                Timer = new System.Threading.Timer(ActivateMonitoringServiceTimer, _timers.Count, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(60)),
                CurrentInterval = 60
            });
        }

        private bool CheckPerformInterval(DateTime lastTime, int intervalCode)
        {
            lock (_performCheckLock)
            {
                try
                {
                    if (monitoringSettings == null)
                    {
                        // Reached only while nothing is cached. Without login info nothing is
                        // fetched, and the method falls through to return true.
                        var loginInfo = MpsConfigurationManager.GetLoginInfo();
                        if (loginInfo != null)
                        {
                            // The async call runs on the thread pool and is waited on
                            // synchronously, so the timer thread blocks and the lock is held for
                            // the whole request. A failure lands in the catch below.
                            monitoringSettings = Task.Run(async () =>
                            {
                                return await _deviceService.GetMonitoringSettings(new MonitoringSettingsRequest() { DeviceSerial = loginInfo.DeviceSerial });
                            }).GetAwaiter().GetResult();
                        }
                    }
                    var interval = monitoringSettings?.Intervals?.FirstOrDefault(i => i.Code == intervalCode);
                    if (interval != null)
                    {
                        // Interval is in minutes. For example, with 30 and a current time of 12:00
                        // the threshold is 11:30: a last run at 11:20 proceeds, while one at 11:40
                        // is skipped.
                        DateTime intervalUtcNow = DateTime.UtcNow - TimeSpan.FromMinutes(interval.Interval);
                        _logger.LogInformation($"CheckPerformInterval...:LastExecuteTime|{lastTime.ToString("s")}|IntervalUtcNow|{intervalUtcNow.ToString("s")}");
                        return interval == null || lastTime < intervalUtcNow;
                    }

                }
                catch (Exception ex)
                {
                    _logger.LogError($"CheckPerformInterval:{ex.Message}=>{ex.StackTrace}");
                }
                // Missing settings, no matching code, or a failed fetch all let the callback run.
                return true;
            }
        }

        private void CheckAndApplyInterval(int code, int timerIndex)
        {
            try
            {
                var newInterval = monitoringSettings?.Intervals?.FirstOrDefault(i => i.Code == code)?.Interval;
                if (newInterval != null)
                {
                    // Re-times only on a change, so the timer is not reset on every run. For
                    // example, going from 60 to 15 makes the next fire one minute later, then
                    // every 15 minutes.
                    if (this._timers[timerIndex].CurrentInterval != newInterval)
                    {
                        _logger.LogInformation($"***** Now check and applying interval: {code} <=> {timerIndex} ===>  {newInterval}");
                        this._timers[timerIndex].CurrentInterval = newInterval;
                        this._timers[timerIndex].Timer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(newInterval.Value));
                    }
                }
            }
            catch
            {
                _logger.LogInformation($"##### timer code: {code}, timer index: {timerIndex} => No timer settings to be applied...");
            }
        }

        private void UpdateTimer(object state)
        {
            _logger.LogInformation("UpdateTimer_Elapsed Start.....");
            // The index comes from SetupTimers; once StopTimers has cleared the list there is no
            // entry and the callback ends.
            var timerInfo = GetTimer(state);
            if (timerInfo == null)
                return;
            int intervalCode = IntervalConstants.UpdateTimer;
            if (!CheckPerformInterval(timerInfo.LastExecuteTime, intervalCode))
                return;
            // Stamped before the work, so a slow or failing update still counts as a run for the
            // next interval check.
            timerInfo.LastExecuteTime = DateTime.UtcNow;

            try
            {
                this._updateManager.OnScheduledTimedEvent();
                // Skipped when the update throws, because the exception jumps to the catch.
                CheckAndApplyInterval(intervalCode, (int)state);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateTimer error: " + ex.Message);
            }
            _logger.LogInformation("UpdateTimer_Elapsed End.....");
        }

        private void ActivateWindowsService(string serviceName)
        {
            using var sc = new ServiceController
            {
                ServiceName = serviceName
            };

            try
            {
                // Running and pending states are left alone; only stopped or paused services are
                // acted on.
                if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.Paused)
                {
                    // Start the service if the current status is stopped, resume it if paused.
                    if (sc.Status == ServiceControllerStatus.Paused)
                        sc.Continue();
                    else
                        sc.Start();
                    // Waits at most a minute, so a service that never reaches Running does not
                    // hold this callback and the next service is still activated.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                }
            }
            catch (Exception)
            {
                _logger.LogError($"Could not start the GalrotixMpsMonitoringService service.");
            }
        }

        private void ActivateMonitoringServiceTimer(object state)
        {
            _logger.LogInformation("ActivateMonitoringServiceTimer_Elapsed Start.....");
            var timerInfo = GetTimer(state);
            if (timerInfo == null)
                return;
            int intervalCode = IntervalConstants.CmdGet;
            if (!CheckPerformInterval(timerInfo.LastExecuteTime, intervalCode))
                return;
            timerInfo.LastExecuteTime = DateTime.UtcNow;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Monitoring is started first, then update-core. Each call catches its own
                // failure, so a failure in the first does not prevent the second.
                this.ActivateWindowsService(MpsConstants.MONITORING_SVC_NAME);
                this.ActivateWindowsService(MpsConstants.UPDATE_CORE_SVC_NAME);
            }
            else
            {
                // linux use Process manager instead of Windows Service Manager...
                ProcessManager.ActivateService(MpsConstants.LINUX_MONITORING_PROCESS_NAME, MpsConstants.LINUX_MONITORING_EXEC_PATH);
            }

            // Needs no surrounding try, since CheckAndApplyInterval catches its own errors.
            CheckAndApplyInterval(intervalCode, (int)state);
            _logger.LogInformation("ActivateMonitoringServiceTimer_Elapsed End.....");
        }

        public void StopTimers()
        {
            // Takes the same lock as GetTimer, so a callback cannot read the list while it is
            // being cleared.
            lock (_timers)
            {
                _timers.ForEach(ti =>
                {
                    // Stops further firing before disposal; a callback already in progress may
                    // still finish.
                    ti.Timer.Change(Timeout.Infinite, Timeout.Infinite);
                    ti.Timer.Dispose();
                });
                _timers.Clear();
            }
        }

        /// <summary>
        /// The timer's entry, or null once StopTimers has cleared the list.
        /// </summary>
        private TimerInfo? GetTimer(object state)
        {
            lock (_timers)
            {
                // ElementAtOrDefault returns null instead of throwing when the index is at or past
                // the count.
                return _timers.ElementAtOrDefault((int)state);
            }
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            // Perform post-startup activities here
            SetupTimers();
            IsRunning = true;
            _logger.LogDebug("OnStart");

            return Task.CompletedTask;
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            StopTimers();
            IsRunning = false;
            _logger.LogDebug("OnStop");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing; the timers are released only through StopAsync.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
