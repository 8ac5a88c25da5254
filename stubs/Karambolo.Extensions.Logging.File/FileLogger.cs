// Stand-in for the Karambolo.Extensions.Logging.File package, which NuGet does not serve here:
// a small file logger with only the members this project calls (AddFile and its options).
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Karambolo.Extensions.Logging.File
{
    public enum LogFileAccessMode
    {
        KeepOpenAndAutoFlush
    }

    public class LogFileOptions
    {
        public string Path { get; set; }
    }

    public class FileLoggerOptions
    {
        public string RootPath { get; set; } = AppContext.BaseDirectory;
        public string BasePath { get; set; } = "";
        public LogFileAccessMode FileAccessMode { get; set; }
        public string FileEncodingName { get; set; } = "utf-8";
        public string DateFormat { get; set; } = "yyyyMMdd";
        public string CounterFormat { get; set; } = "0";
        public long MaxFileSize { get; set; }
        public bool IncludeScopes { get; set; }
        /// <summary>
        /// This option is never read in this stub, and Write appends synchronously on the calling
        /// thread. The package instead queues entries for a background writer bounded by this size.
        /// </summary>
        public int MaxQueueSize { get; set; }
        public LogFileOptions[] Files { get; set; } = Array.Empty<LogFileOptions>();
    }

    public static class FileLoggerFactoryExtensions
    {
        public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
        {
            var options = new FileLoggerOptions();
            configure(options);
            return builder.AddProvider(new FileLoggerProvider(options));
        }
    }

    public sealed class FileLoggerProvider : ILoggerProvider, ISupportExternalScope
    {
        private readonly FileLoggerOptions _options;
        private readonly LogFile[] _files;
        private IExternalScopeProvider _scopes = new LoggerExternalScopeProvider();

        public FileLoggerProvider(FileLoggerOptions options)
        {
            _options = options;
            _files = Array.ConvertAll(options.Files, f => new LogFile(options, f.Path));
        }

        public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

        public void SetScopeProvider(IExternalScopeProvider scopeProvider) => _scopes = scopeProvider;

        public void Dispose()
        {
            foreach (var file in _files)
            {
                file.Dispose();
            }
        }

        private sealed class FileLogger : ILogger
        {
            private readonly FileLoggerProvider _provider;
            private readonly string _category;

            public FileLogger(FileLoggerProvider provider, string category)
            {
                _provider = provider;
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => _provider._scopes.Push(state);

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                {
                    return;
                }
                var entry = new StringBuilder();
                entry.Append($"{logLevel}: {_category}[{eventId.Id}] @ {DateTimeOffset.Now:o}");
                if (_provider._options.IncludeScopes)
                {
                    _provider._scopes.ForEachScope((scope, sb) => sb.Append(" => ").Append(scope), entry);
                }
                entry.AppendLine().Append("      ").AppendLine(formatter(state, exception));
                if (exception != null)
                {
                    entry.AppendLine(exception.ToString());
                }
                string text = entry.ToString();
                foreach (var file in _provider._files)
                {
                    file.Write(text);
                }
            }
        }
    }

    /// <summary>
    /// One log file pattern: &lt;date:format&gt; (or &lt;date&gt;) and &lt;counter&gt; are expanded, and a
    /// file that has reached MaxFileSize moves the entry on to the next counter value.
    /// </summary>
    internal sealed class LogFile : IDisposable
    {
        private static readonly Regex DatePattern = new Regex("<date(?::([^>]+))?>");

        private readonly FileLoggerOptions _options;
        private readonly string _pattern;
        private readonly Encoding _encoding;
        private FileStream _stream;

        public LogFile(FileLoggerOptions options, string pattern)
        {
            _options = options;
            _pattern = pattern;
            _encoding = Encoding.GetEncoding(options.FileEncodingName);
        }

        private string GetPath(DateTime now, int counter)
        {
            var name = DatePattern.Replace(_pattern, m => now.ToString(m.Groups[1].Success ? m.Groups[1].Value : _options.DateFormat))
                                  .Replace("<counter>", counter.ToString(_options.CounterFormat));
            return Path.Combine(_options.RootPath, _options.BasePath, name);
        }

        public void Write(string text)
        {
            lock (this)
            {
                var now = DateTime.Now;
                var counter = 0;
                var path = GetPath(now, counter);
                while (_options.MaxFileSize > 0 && new FileInfo(path) is { Exists: true } info && info.Length >= _options.MaxFileSize)
                {
                    path = GetPath(now, ++counter);
                }
                if (_stream == null || _stream.Name != path)
                {
                    _stream?.Dispose();
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    _stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                }
                var bytes = _encoding.GetBytes(text);
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                _stream?.Dispose();
                _stream = null;
            }
        }
    }
}
