/*
 * Runs four periodic jobs for a hosted service on System.Threading timers: an update check,
 * monitoring, command retrieval and keeping an updater service or process running. StartAsync
 * creates the timers, each carrying its own list index as callback state, and StopAsync stops,
 * disposes and clears them; callbacks look up their entry by that index and return once the list
 * is empty. Each callback first asks CheckPerformInterval whether enough time has passed since its
 * last run under the monitoring settings, then does its work, then lets CheckAndApplyInterval
 * reschedule the timer if the configured interval has changed. The _timers list is the state
 * shared between callback threads and the start and stop path.
 */
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using QuavoFen;
using QuavoFen.Models;

namespace TelraVo;

public class GalrotixMonitorTimerWorker : GalrotixBackgroundService
{
    #region private variables

    private readonly ILogger<GalrotixMonitorTimerWorker> _logger;
    private UpdateManager _updateManager;
    private MpsMonitoringManager _mpsMonitoringManager;
    /// <summary>
    /// An entry's position in this list is the timer's identity: each callback receives it as
    /// state, so entries must stay in the order SetupTimers adds them.
    /// </summary>
    private List<TimerInfo> _timers = new List<TimerInfo>();

    /// <summary>
    /// Serializes CheckPerformInterval across all timer threads; it is separate from the lock on
    /// _timers.
    /// </summary>
    private readonly object _performCheckLock = new object();

    #endregion

    public GalrotixMonitorTimerWorker(ILogger<GalrotixMonitorTimerWorker> logger)
    {
        _logger = logger;

        _updateManager = new UpdateManager("GalroTixMpsSvc", _logger);
        _mpsMonitoringManager = new MpsMonitoringManager(_logger);

        _logger.LogInformation("*** MONITORING RELEASE ***");
    }

    #region public methods

    /// <summary>
    /// Each timer's state is _timers.Count at construction, which equals the index its entry is
    /// about to take: 0 UPDATE, 1 MONITORING, 2 CMD_GET_TIMER, 3 ACTIVATE_UPDATER_SERVICE_TIMER.
    /// Periods are read as minutes, and every timer first fires after 10 minutes, so no callback
    /// runs before its entry is in the list.
    /// </summary>
    public void SetupTimers()
    {
        //Section to setup timers.
        _timers.Add(new TimerInfo
                    {
                        Name = "UPDATE",
                        Timer = new Timer(UpdateTimer,
                                          _timers.Count,
                                          TimeSpan.FromMinutes(10),
                                          TimeSpan.FromMinutes(Period.DAY)),
                        CurrentInterval = Period.DAY
                    });
        _timers.Add(new TimerInfo
                    {
                        Name = "MONITORING",
                        Timer = new Timer(MonitoringTimer,
                                          _timers.Count,
                                          TimeSpan.FromMinutes(10),
                                          TimeSpan.FromMinutes(Period.MonitoringDefault)),
                        CurrentInterval = Period.MonitoringDefault
                    });
        _timers.Add(new TimerInfo
                    {
                        Name = "CMD_GET_TIMER",
                        Timer = new Timer(CmdGetTimer,
                                          _timers.Count,
                                          TimeSpan.FromMinutes(10),
                                          TimeSpan.FromMinutes(10)),
                        CurrentInterval = 10
                    });
        _timers.Add(new TimerInfo
                    {
                        Name = "ACTIVATE_UPDATER_SERVICE_TIMER",
                        Timer = new Timer(ActivateUpdateServiceTimer,
                                          _timers.Count,
                                          TimeSpan.FromMinutes(10),
                                          TimeSpan.FromMinutes(60))
                    });
    }

    public void StopTimers()
    {
        //Section to stop Timers
        lock (_timers)
        {
            _timers.ForEach(ti =>
                            {
                                // Stops further callbacks before disposal; a callback that starts
                                // after Clear finds no entry and returns.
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
            // An index past the end yields null, which is how a late callback sees that StopTimers
            // has already run.
            return _timers.ElementAtOrDefault((int)state);
        }
    }

    /// <summary>
    /// Only creates the timers and returns at once; all work happens later in timer callbacks on
    /// thread-pool threads.
    /// </summary>
    public override Task StartAsync(CancellationToken cancellationToken)
    {
        //Setup Timers
        SetupTimers();
        IsRunning = true;
        return Task.CompletedTask;
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        StopTimers();
        IsRunning = false;

        _logger.LogDebug("OnStop");
        return Task.CompletedTask;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Returns true, meaning run, when the settings, their interval list or an entry with this code
    /// is missing (First throws and the catch falls through to true), or when lastTime is older
    /// than now minus the interval in minutes. Example: interval 30 and a last run 20 minutes ago
    /// put lastTime after the cutoff, so it returns false and the callback skips.
    /// </summary>
    private bool CheckPerformInterval(DateTime lastTime,
                                      int intervalCode)
    {
        lock (_performCheckLock)
        {
            try
            {
                var interval = _mpsMonitoringManager.MonitoringSettings?.Intervals?.First(i => i.Code == intervalCode);

                if (interval != null)
                {
                    var intervalUtcNow = DateTime.UtcNow - TimeSpan.FromMinutes(interval.Interval);
                    _logger.LogInformation($"CheckPerformInterval...:LastExecuteTime|{lastTime:s}|IntervalUtcNow|{intervalUtcNow:s}");

                    return interval is null || lastTime < intervalUtcNow;
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError($"CheckPerformInterval:{e.Message}=>{e.StackTrace}");
            }
            return true;
        }
    }

    /// <summary>
    /// Reschedules the timer at timerIndex when the configured interval for code differs from its
    /// current one. A missing code makes First throw, and an index no longer in the list after
    /// StopTimers makes the indexer throw; both land in the catch and leave the timer unchanged.
    /// </summary>
    private void CheckAndApplyInterval(int code,
                                       int timerIndex)
    {
        try
        {
            var interval = _mpsMonitoringManager.MonitoringSettings?.Intervals?.First(i => i.Code == code)?.Interval;
            if (interval != null)
            {
                if (_timers[timerIndex].CurrentInterval != interval)
                {
                    _logger.LogInformation($"***** Now check and applying interval: {code} <=> {timerIndex} ===>    {interval}");
                    _timers[timerIndex].CurrentInterval = interval;
                    // Next tick comes one minute from now, then every interval minutes; for
                    // example, a configured 15 makes the timer fire in one minute and then every
                    // 15 minutes.
                    _timers[timerIndex].Timer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(interval.Value));
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogInformation($"##### timer code: {code}, timer index: {timerIndex} => No timer settings to be applied... {e.Message}:{e.StackTrace}");
        }
    }

    #endregion

    #region Timers

    private void UpdateTimer(object state)
    {
        TimerInfo? timer = GetTimer(state);
        if (timer == null)
        {
            return;
        }
        const int intervalCode = IntervalConstants.UpdateTimer;
        if (!CheckPerformInterval(timer.LastExecuteTime, intervalCode))
        {
            return;
        }

        // Stamped before the work runs, so a tick arriving while this run is still going sees a
        // recent LastExecuteTime and skips when an interval is configured.
        timer.LastExecuteTime = DateTime.UtcNow;
        var startTime = DateTime.Now;
        try
        {
            _updateManager.OnScheduledTimedEvent();

            // Reached only when the update did not throw, so a failed run leaves the timer's
            // schedule as it was.
            CheckAndApplyInterval(intervalCode, (int)state);
        }
        catch (Exception )
        {
            _logger.LogError($"UpdateTimer Error");
        }

        _logger.LogInformation($"UpdateTimer...: {(DateTime.Now - startTime).TotalMilliseconds}");
    }

    private void MonitoringTimer(object state)
    {
        TimerInfo? timer = GetTimer(state);
        if (timer == null)
        {
            return;
        }

        const int intervalCode = IntervalConstants.MonitoringTimer;

        // IsBusy stops a second tick from starting while a run is in progress, even when no
        // interval is configured and CheckPerformInterval would return true.
        if (timer.IsBusy || !CheckPerformInterval(timer.LastExecuteTime, intervalCode))
        {
            return;
        }

        timer.LastExecuteTime = DateTime.UtcNow;
        timer.IsBusy = true;

        var startTime = DateTime.Now;

        try
        {
            _mpsMonitoringManager.MpsMonitoringServiceEvent(null);

            CheckAndApplyInterval(intervalCode, (int)state);
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message + " ==> " + e.StackTrace);
        }

        // Reset after the catch, so a run that threw does not leave later ticks skipped.
        timer.IsBusy = false;
        _logger.LogInformation($"MonitoringTimer...: {(DateTime.Now - startTime).TotalMilliseconds}");

    }

    private void CmdGetTimer(object state)
    {
        TimerInfo? timer = GetTimer(state);
        if (timer == null)
        {
            return;
        }
        const int intervalCode = IntervalConstants.CmdGet;
        if (!CheckPerformInterval(timer.LastExecuteTime, intervalCode))
        {
            return;
        }

        timer.LastExecuteTime = DateTime.UtcNow;

        var startTime = DateTime.Now;

        try
        {
            // Blocks this timer thread until ProcessCommand finishes; a failure inside it arrives
            // wrapped in an AggregateException and is logged below.
            Task.Run(async () => { await _mpsMonitoringManager.ProcessCommand(); }).Wait();

            CheckAndApplyInterval(intervalCode, (int)state);
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message + " ==> " + e.StackTrace);
        }

        _logger.LogInformation($"CmdGetTimer...: {(DateTime.Now - startTime).TotalMilliseconds}");
    }

    private void ActivateUpdateServiceTimer(object state)
    {
        TimerInfo? timer = GetTimer(state);
        if (timer == null)
        {
            return;
        }
        // Throttled and rescheduled by the CmdGet interval code, the same one CmdGetTimer uses, so
        // that single setting drives both timers.
        const int intervalCode = IntervalConstants.CmdGet;
        if (!CheckPerformInterval(timer.LastExecuteTime, intervalCode))
        {
            return;
        }

        timer.LastExecuteTime = DateTime.UtcNow;

        var startTime = DateTime.Now;

        // On Windows the updater is a service controlled through ServiceController; on other
        // systems ProcessManager is asked to activate it by process name and executable path.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {

            using ServiceController sc = new ServiceController
                                   {
                                       ServiceName = MpsConstants.UPDATE_SVC_NAME
                                   };

            //check service status 
            try
            {
                // A service that is already Running, or in any pending state, is left alone.
                if ((sc.Status.Equals(ServiceControllerStatus.Stopped)) ||
                    (sc.Status.Equals(ServiceControllerStatus.Paused)))
                {
                    // A paused service is resumed; a stopped one is started.
                    if (sc.Status.Equals(ServiceControllerStatus.Paused))
                        sc.Continue();
                    else
                        sc.Start();
                    // Waits at most a minute, so a service that never reaches Running does not
                    // hold this timer thread.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                }
            }
            catch (Exception )
            {
                _logger.LogError($"Could not start the GalrotixMpsUpdatorService service.");
            }
        }
        else
        {
            ProcessManager.ActivateService(MpsConstants.LINUX_UPDATE_PROCESS_NAME, MpsConstants.LINUX_UPDATE_EXEC_PATH);
        }

        // Runs outside the try on both platforms, so the interval is re-read even when starting
        // the service failed.
        CheckAndApplyInterval(intervalCode, (int)state);

        _logger.LogInformation($"ActivateUpdatorServiceTimer...: {(DateTime.Now - startTime).TotalMilliseconds}");

    }

    #endregion


    public override void Dispose()
    {
    }

}
