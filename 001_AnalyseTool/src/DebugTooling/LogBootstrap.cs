/*
 * Turns the current DebugOptions into logging setup: it configures LogManager with level,
 * categories and output sinks, installs the crash reporter once per process, routes DebugTerminal
 * messages into a QueryExtension logger and sets query logging detail. Defaults apply for each key
 * that is missing or unparseable.
 */
using System;
using System.IO;

using AnalyseTool.DataBase.Query;
using AnalyseTool.Logging;
using AnalyseTool.Logging.Sinks;
using AnalyseTool.Workers;

namespace AnalyseTool.DebugTooling
{
    internal static class LogBootstrap
    {
        private static bool _crashInstalled;

        public static void Apply()
        {
            // ВСЕГДА все в папку пользователя
            string logDir = Path.Combine(ApplicationDirectories.AppDataFolder, "Logs");
            string crashDir = Path.Combine(ApplicationDirectories.AppDataFolder, "Crash");

            // 1) Конфигурация логгера (минимум — берём из DebugOptions)
            LogManager.Configure(cfg =>
            {
                // Without options, logging is on at Info with the UI, API and Query categories
                // off, file output on and console output off.
                cfg.Enabled = DebugOptions.GetBool("Log.Enabled", true);
                cfg.MinLevel = ParseLevel(DebugOptions.GetString("Log.MinLevel", "Info"));

                // Категории UI/API/Query (управляются отдельными флагами)
                cfg.SetCategory("UI", DebugOptions.GetBool("Log.Ui", false));
                cfg.SetCategory("API", DebugOptions.GetBool("Log.Api", false));
                cfg.SetCategory("Query", DebugOptions.GetBool("Log.Query", false));

                // Log.KeepLast defaults to 300 and falls back to it when the text is not a plain
                // integer.
                cfg.KeepLastEvents = DebugOptions.GetInt("Log.KeepLast", 300);

                // Sinks
                if (DebugOptions.GetBool("Log.Console", false))
                    cfg.Sinks.Add(new NativeConsoleSink());

                if (DebugOptions.GetBool("Log.File", true))
                    cfg.Sinks.Add(new AsyncFileSink(logDir));

                if (DebugOptions.GetBool("Log.DebugOutput", false))
                    cfg.Sinks.Add(new DebugOutputSink());
            });

            // 2) Crash handler (отдельная папка)
            if (!_crashInstalled)
            {
                CrashReporter.Install(crashDir);
                _crashInstalled = true;
            }

            // 3) Привязка QueryExtension OnDebugMessage -> общий логгер
            var dbLog = LogManager.For("QueryExtension");

            // The terminal follows the same Log.Query flag as the Query category, so both turn on
            // and off together.
            DebugTerminal.IsEnabled = DebugOptions.GetBool("Log.Query", false);
            DebugTerminal.TimeVisible = false;

            // Each terminal message is passed on with its level mapped by MapLevel and its
            // category, text and exception unchanged.
            DebugTerminal.Bind((lvl, category, msg, ex) =>
            {
                dbLog.Log(MapLevel(lvl), category, msg, ex);
            });

            // тестовая нулевая запись
            DebugTerminal.Send("DB-TERMINAL", "Terminal attached");

            // Mes and Pa query logs are off by default at Basic detail; the dev-query profiles
            // turn them on with Timing or Sql.
            QueryLogging.Configure(new QueryLogConfig
            {
                MesEnabled = DebugOptions.GetBool("Log.Query.Mes", false),
                MesDetail = ParseDetail(DebugOptions.GetString("Log.Query.Mes.Detail", "Basic")),

                PaEnabled = DebugOptions.GetBool("Log.Query.Pa", false),
                PaDetail = ParseDetail(DebugOptions.GetString("Log.Query.Pa.Detail", "Basic")),

                MaxSqlLen = DebugOptions.GetInt("Log.Query.MaxSqlLen", 2000),
            });

            // покажем пользовательский лог информацию
            LogManager.For("App").Info("General", "Logging applied.");
        }

        private static LogLevel ParseLevel(string s)
        {
            if (Enum.TryParse<LogLevel>(s, ignoreCase: true, out var lvl))
                return lvl;
            return LogLevel.Info;
        }

        /// <summary>
        /// A terminal level outside the six listed maps to Info.
        /// </summary>
        private static LogLevel MapLevel(TerminalLevel l) => l switch
        {
            TerminalLevel.Trace => LogLevel.Trace,
            TerminalLevel.Debug => LogLevel.Debug,
            TerminalLevel.Info => LogLevel.Info,
            TerminalLevel.Warn => LogLevel.Warn,
            TerminalLevel.Error => LogLevel.Error,
            TerminalLevel.Critical => LogLevel.Critical,
            _ => LogLevel.Info
        };

        /// <summary>
        /// Names parse ignoring case; unrecognised text falls back to Basic.
        /// </summary>
        private static QueryLogDetail ParseDetail(string s)
        {
            if (Enum.TryParse<QueryLogDetail>(s, ignoreCase: true, out var d))
                return d;
            return QueryLogDetail.Basic;
        }
    }
}
