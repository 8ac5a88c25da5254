using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace QuavoFen.Models
{
    /// <summary>
    /// 타이머 정보
    /// </summary>
    public class TimerInfo
    {
        /// <summary>
        /// Backdating by one hour makes a new timer look overdue, so a job with an interval of an
        /// hour or less runs on its first check instead of waiting a full interval.
        /// </summary>
        public TimerInfo()
        {
            LastExecuteTime = DateTime.UtcNow.AddHours(-1);
        }

        /// <summary>
        /// 타이머 이름
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 타이머
        /// </summary>
        public Timer Timer { get; set; }
        /// <summary>
        /// 타이머 주기(초)
        /// </summary>
        public int? CurrentInterval { get; set; }
        /// <summary>
        /// 작업수행 시간
        /// </summary>
        public DateTime LastExecuteTime { get; set; }
        /// <summary>
        /// 현재 작업중 여부
        /// </summary>
        public bool IsBusy { get; set; }
    }

    /// <summary>
    /// Base hosted service whose start, stop and dispose do nothing. Subclasses override them.
    /// IsRunning is a plain field and is never set here.
    /// </summary>
    public class GalrotixBackgroundService : IHostedService, IDisposable
    {
        public bool IsRunning;
        public virtual Task StartAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public virtual Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public virtual void Dispose()
        {
        }
    }
}
