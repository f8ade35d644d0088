/*
 * Provides a small logging pipeline. Callers get an ILogger for a source name, and each call goes
 * through LogManager.Emit. Emit filters by the global config, formats one text line, keeps it in a
 * bounded in-memory history and hands it to every configured sink. Configure swaps the
 * configuration as a whole, and Emit reads it as a snapshot under one lock, so an emit in progress
 * keeps the config it started with. CrashReporter hooks the process-wide unhandled-exception
 * events, writes a crash file that includes the remembered log history, then flushes the sinks.
 */
using AnalyseTool.DebugTooling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AnalyseTool.Logging
{
    /// <summary>Ordered from least to most severe; MinLevel filters with &lt;.</summary>
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Critical }

    public interface ILogger
    {
        void Log(LogLevel level, string category, string message, Exception ex = null);
    }

    public interface ILogSink
    {
        void Write(LogEvent e, string formattedLine);
        void Flush();
        void Shutdown();
    }

    /// <summary>
    /// Shortcuts that fix the level; only Error and Critical carry an exception.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Trace(this ILogger log, string category, string message) => log.Log(LogLevel.Trace, category, message, null);
        public static void Debug(this ILogger log, string category, string message) => log.Log(LogLevel.Debug, category, message, null);
        public static void Info(this ILogger log, string category, string message) => log.Log(LogLevel.Info, category, message, null);
        public static void Warn(this ILogger log, string category, string message) => log.Log(LogLevel.Warn, category, message, null);
        public static void Error(this ILogger log, string category, string message, Exception ex = null) => log.Log(LogLevel.Error, category, message, ex);
        public static void Critical(this ILogger log, string category, string message, Exception ex = null) => log.Log(LogLevel.Critical, category, message, ex);
        /// <summary>"App".For() is LogManager.For("App").</summary>
        public static ILogger For(this string source) => LogManager.For(source);
    }

    public sealed class LogConfig
    {
        public bool Enabled { get; set; } = true;
        public LogLevel MinLevel { get; set; } = LogLevel.Info;

        // Kategóriák kapcsolói
        public Dictionary<string, bool> CategoryEnabled { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Number of formatted lines LogManager remembers for crash reports; zero or less keeps
        /// none.
        /// </summary>
        public int KeepLastEvents { get; set; } = 300; // crash reporthoz
        public List<ILogSink> Sinks { get; } = new();

        /// <summary>
        /// Blank names are ignored and the key is trimmed. The table compares names
        /// case-insensitively, and a category missing from it is logged, so only an explicit false
        /// suppresses a category.
        /// </summary>
        public void SetCategory(string category, bool enabled)
        {
            if (string.IsNullOrWhiteSpace(category)) return;
            CategoryEnabled[category.Trim()] = enabled;
        }
    }

    public sealed class LogEvent
    {
        public DateTime Timestamp { get; set; }
        public int ThreadId { get; set; }
        public LogLevel Level { get; set; }
        public Exception Exception { get; set; }
        public string Category { get; set; } = "General";
        public string Source { get; set; } = "App";
        public string Message { get; set; } = "";
    }

    internal static class LogFormatter
    {
        /// <summary>
        /// Builds one line of bracketed fields: the timestamp to milliseconds, then the thread id
        /// padded to two digits (7 becomes T07, 123 stays T123), then the short level, category and
        /// source, then the message. When asked for, the exception text follows on new lines.
        /// </summary>
        public static string Format(LogEvent e, bool includeException)
        {
            var sb = new StringBuilder(256);
            sb.Append('[').Append(e.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(']');
            sb.Append("[T").Append(e.ThreadId.ToString("00")).Append(']');
            sb.Append('[').Append(LevelShort(e.Level)).Append(']');
            sb.Append('[').Append(e.Category ?? "General").Append(']');
            sb.Append('[').Append(e.Source ?? "App").Append(']');
            sb.Append(' ').Append(e.Message ?? "");

            if (includeException && e.Exception != null)
            {
                sb.AppendLine();
                sb.Append(e.Exception.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// An out-of-range enum value maps to UNK instead of throwing.
        /// </summary>
        private static string LevelShort(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace: return "TRC";
                case LogLevel.Debug: return "DBG";
                case LogLevel.Info: return "INF";
                case LogLevel.Warn: return "WRN";
                case LogLevel.Error: return "ERR";
                case LogLevel.Critical: return "CRT";
                default: return "UNK";
            }
        }
    }

    public static class LogManager
    {
        private static readonly object _lock = new();
        private static LogConfig _cfg = new();
        /// <summary>
        /// History of formatted lines, trimmed in Emit to the config's KeepLastEvents; 512 is only
        /// the starting capacity.
        /// </summary>
        private static readonly Queue<string> _lastLines = new(512);

        public static ILogger For(string source) => new Logger(source);

        /// <summary>
        /// Builds a fresh LogConfig and passes it to the delegate, so every setting, sinks
        /// included, must be given again on each call. LogManager no longer writes to or flushes
        /// the sinks of the replaced config.
        /// </summary>
        public static void Configure(Action<LogConfig> configure)
        {
            lock (_lock)
            {
                var cfg = new LogConfig();
                configure?.Invoke(cfg);
                _cfg = cfg;
            }
        }

        /// <summary>
        /// Filtering happens before any formatting: logging that is disabled, a level below
        /// MinLevel, or a category switched off ends the call. Example: with MinLevel Info, Debug
        /// is dropped and Warn passes. A blank category becomes General and a blank source becomes
        /// App.
        /// </summary>
        public static void Emit(string source, LogLevel level, string category, string message, Exception ex)
        {
            LogConfig cfgSnapshot;
            lock (_lock) cfgSnapshot = _cfg;

            if (!cfgSnapshot.Enabled) return;
            if (level < cfgSnapshot.MinLevel) return;

            if (!string.IsNullOrWhiteSpace(category) &&
                cfgSnapshot.CategoryEnabled.TryGetValue(category, out var en) && !en)
                return;

            var e = new LogEvent
            {
                Timestamp = DateTime.Now,
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                Level = level,
                Category = string.IsNullOrWhiteSpace(category) ? "General" : category,
                Source = string.IsNullOrWhiteSpace(source) ? "App" : source,
                Message = message ?? "",
                Exception = ex
            };

            var line = LogFormatter.Format(e, includeException: true);

            // The history is updated under the lock, but the sinks are called after the lock is
            // released, on the caller's thread. Example: with KeepLastEvents 300, the 301st line
            // pushes the oldest one out.
            lock (_lock)
            {
                if (cfgSnapshot.KeepLastEvents > 0)
                {
                    _lastLines.Enqueue(line);
                    while (_lastLines.Count > cfgSnapshot.KeepLastEvents)
                        _lastLines.Dequeue();
                }
            }

            foreach (var sink in cfgSnapshot.Sinks)
            {
                // A sink that throws is skipped, so the other sinks still get the line and the
                // caller never sees a logging error.
                try { sink.Write(e, line); } catch { /* swallow */ }
            }
        }

        public static string[] GetLastLinesSnapshot()
        {
            lock (_lock) return _lastLines.ToArray();
        }

        /// <summary>
        /// Every sink is flushed before any sink is shut down, so queued lines are written while
        /// all sinks are still running.
        /// </summary>
        public static void FlushAndShutdown()
        {
            LogConfig cfgSnapshot;
            lock (_lock) cfgSnapshot = _cfg;

            foreach (var s in cfgSnapshot.Sinks) { try { s.Flush(); } catch { } }
            foreach (var s in cfgSnapshot.Sinks) { try { s.Shutdown(); } catch { } }
        }

        /// <summary>Writes out queued lines and leaves every sink running.</summary>
        public static void Flush()
        {
            LogConfig cfgSnapshot;
            lock (_lock) cfgSnapshot = _cfg;

            foreach (var s in cfgSnapshot.Sinks) { try { s.Flush(); } catch { } }
        }
    }

    /// <summary>
    /// Only carries its normalized source name; all the work happens in LogManager.Emit.
    /// </summary>
    internal sealed class Logger : ILogger
    {
        public string Source { get; }

        public Logger(string source)
        {
            Source = string.IsNullOrWhiteSpace(source) ? "App" : source;
        }

        public void Log(LogLevel level, string category, string message, Exception ex = null)
        {
            LogManager.Emit(Source, level, category, message, ex);
        }
    }

    // ---------------------------
    // Crash reporter
    // ---------------------------
    public static class CrashReporter
    {
        private static string _dir = "";

        /// <summary>
        /// Creates the crash directory and hooks up to three events. The dispatcher hook is added
        /// only if a WPF Application exists at the time of the call, so calling Install before the
        /// Application is created leaves that hook out.
        /// </summary>
        public static void Install(string crashDirectory)
        {
            _dir = crashDirectory;
            Directory.CreateDirectory(_dir);

            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                var ex = e.ExceptionObject as Exception;
                WriteCrash("AppDomain.UnhandledException", ex);
                LogManager.FlushAndShutdown();
            };

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                WriteCrash("TaskScheduler.UnobservedTaskException", e.Exception);
                // Marks the task exception as observed, so the runtime does not escalate it under
                // its unobserved-exception policy. The application keeps running, so the sinks
                // are only flushed, not shut down.
                e.SetObserved();
                LogManager.Flush();
            };

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.DispatcherUnhandledException += (_, e) =>
                {
                    WriteCrash("DispatcherUnhandledException", e.Exception);
                    LogManager.FlushAndShutdown();
                    // Leaves the exception unhandled, so it keeps propagating after the report is
                    // written.
                    e.Handled = false;
                };
            }
        }

        /// <summary>
        /// Swallows every error, so the crash handlers themselves never throw. The file name has
        /// one-second resolution, so reports within the same second are appended to one file.
        /// </summary>
        private static void WriteCrash(string source, Exception ex)
        {
            try
            {
                var fileName = $"crash_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt";
                using var sw = new StreamWriter(Path.Combine(_dir, fileName), append: true);

                sw.WriteLine($"Source: {source}");
                sw.WriteLine($"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
                sw.WriteLine($"Machine: {Environment.MachineName}");
                sw.WriteLine($"User: {Environment.UserName}");
                sw.WriteLine($"OS: {Environment.OSVersion}");
                sw.WriteLine($".NET: {Environment.Version}");
                sw.WriteLine();

                sw.WriteLine("Exception:");
                sw.WriteLine(ex?.ToString() ?? "(null)");
                sw.WriteLine();

                // Lines come oldest first, each followed by a separator, because one formatted
                // line can span several text lines when it includes an exception.
                sw.WriteLine("Last logs:");
                foreach (var line in LogManager.GetLastLinesSnapshot())
                {
                    sw.WriteLine(line);
                    sw.WriteLine("----");
                }
            }
            catch { }
        }
    }

    public sealed class ConsoleSink : ILogSink
    {
        /// <summary>
        /// If the write fails, it tries once more after ConsoleHelper.EnsureConsole; a second
        /// failure is dropped, so logging never throws into the caller.
        /// </summary>
        public void Write(LogEvent e, string formattedLine)
        {
            try
            {
                Console.WriteLine(formattedLine);
            }
            catch
            {
                try
                {
                    ConsoleHelper.EnsureConsole();
                    Console.WriteLine(formattedLine);
                }
                catch
                {
                    // végén tényleg ennyire fallback
                }
            }
        }

        public void Flush()
        {
            // Console.WriteLine esetén nincs külön flush szükség
        }

        public void Shutdown()
        {
            // nincs külön erőforrás a ConsoleSinkhez
        }
    }
}
