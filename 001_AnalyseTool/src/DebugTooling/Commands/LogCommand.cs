/*
 * Edits the Log.* settings in DebugOptions from the console. The first argument picks a subcommand
 * case-insensitively; on/off, level and per-output switches write normalized strings such as
 * "true"/"false" or a capitalized level name through DebugOptions.Set. With no argument, or with
 * "show", it prints current values, using fallback defaults for keys never set. Every path returns
 * CommandResult.Continue: a missing value prints that subcommand's usage, and an unknown
 * subcommand prints the full help.
 */
using System;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class LogCommand : IDebugCommand
    {
        public string Name => "log";
        public string Help => "log show | log on/off | log level <trace|debug|info|warn|error|critical> | log console on/off | log file on/off | log ui on/off | log api on/off";

        public CommandResult Execute(string[] args)
        {
            if (args.Length == 0)
            {
                Show();
                return CommandResult.Continue;
            }

            var sub = args[0].ToLowerInvariant();
            switch (sub)
            {
                case "show":
                    Show();
                    return CommandResult.Continue;

                case "on":
                case "off":
                    // "on" and "off" share one case; the stored value is "true"/"false", while the
                    // echo shows ON/OFF.
                    DebugOptions.Set("Log.Enabled", sub == "on" ? "true" : "false");
                    SafeConsole.WriteLine("Log.Enabled = " + (sub == "on" ? "ON" : "OFF"));
                    return CommandResult.Continue;

                case "level":
                    if (args.Length < 2) return Fail("log level <trace|debug|info|warn|error|critical>");
                    // The level is normalized first, so an unrecognized word is stored as "Info"
                    // rather than rejected; reading it back echoes what was actually stored.
                    DebugOptions.Set("Log.MinLevel", NormalizeLevel(args[1]));
                    SafeConsole.WriteLine("Log.MinLevel = " + DebugOptions.GetString("Log.MinLevel", "Info"));
                    return CommandResult.Continue;

                case "console":
                    if (args.Length < 2) return Fail("log console on/off");
                    // ParseOnOff treats anything outside its accepted words as off, so "log
                    // console maybe" sets Log.Console to false.
                    SetBool("Log.Console", ParseOnOff(args[1]), "Log.Console");
                    return CommandResult.Continue;

                case "file":
                    if (args.Length < 2) return Fail("log file on/off");
                    SetBool("Log.File", ParseOnOff(args[1]), "Log.File");
                    return CommandResult.Continue;

                case "ui":
                    if (args.Length < 2) return Fail("log ui on/off");
                    SetBool("Log.Ui", ParseOnOff(args[1]), "Log.Ui");
                    return CommandResult.Continue;

                case "api":
                    if (args.Length < 2) return Fail("log api on/off");
                    SetBool("Log.Api", ParseOnOff(args[1]), "Log.Api");
                    return CommandResult.Continue;

                default:
                    SafeConsole.WriteLine("Usage: " + Help);
                    return CommandResult.Continue;
            }
        }

        private static void Show()
        {
            // These defaults are what the log settings show when a key was never set; they match
            // what LogBootstrap assumes.
            SafeConsole.WriteLine($"Log.Enabled   = {DebugOptions.GetBool("Log.Enabled", true)}");
            SafeConsole.WriteLine($"Log.MinLevel  = {DebugOptions.GetString("Log.MinLevel", "Info")}");
            SafeConsole.WriteLine($"Log.Console   = {DebugOptions.GetBool("Log.Console", false)}");
            SafeConsole.WriteLine($"Log.File      = {DebugOptions.GetBool("Log.File", true)}");
            SafeConsole.WriteLine($"Log.Ui        = {DebugOptions.GetBool("Log.Ui", false)}");
            SafeConsole.WriteLine($"Log.Api       = {DebugOptions.GetBool("Log.Api", false)}");
        }

        /// <summary>
        /// Stores the bool as lowercase "true"/"false"; the echo interpolates the bool itself and
        /// so prints "True"/"False".
        /// </summary>
        private static void SetBool(string key, bool val, string label)
        {
            DebugOptions.Set(key, val ? "true" : "false");
            SafeConsole.WriteLine($"{label} = {val}");
        }

        /// <summary>
        /// Accepts on, true, 1, yes or y after trimming and lowercasing; null, empty or any other
        /// text yields false.
        /// </summary>
        private static bool ParseOnOff(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            return s == "on" || s == "true" || s == "1" || s == "yes" || s == "y";
        }

        /// <summary>
        /// Maps input to capitalized level names, with warning and crit as aliases; null, empty or
        /// unrecognized input becomes Info, e.g. " ERROR " gives "Error" and "verbose" gives
        /// "Info".
        /// </summary>
        private static string NormalizeLevel(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            switch (s)
            {
                case "trace": return "Trace";
                case "debug": return "Debug";
                case "info": return "Info";
                case "warn":
                case "warning": return "Warn";
                case "error": return "Error";
                case "critical":
                case "crit": return "Critical";
                default: return "Info";
            }
        }

        /// <summary>
        /// Prints the given usage and returns Continue, so a bad argument ends the command the same
        /// way a successful one does.
        /// </summary>
        private static CommandResult Fail(string usage)
        {
            SafeConsole.WriteLine("Usage: " + usage);
            return CommandResult.Continue;
        }
    }
}
