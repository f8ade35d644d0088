/*
 * Controls the query logging settings under Log.Query.* in DebugOptions: on/off switches and
 * detail levels for MES and PA, and a maximum SQL length. The first argument selects a subcommand
 * case-insensitively. Values are normalized before they are stored, and show reads them back with
 * defaults for unset keys. No argument or an unknown subcommand prints the help, and every path
 * returns CommandResult.Continue.
 */
using AnalyseTool.DebugTooling;
using System;
using System.Globalization;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class QCommand : IDebugCommand
    {
        public string Name => "q";
        public string Help =>
            "q show | q mes on/off | q pa on/off | q mesdetail off/basic/timing/sql | q padetail off/basic/timing/sql | q maxlen <N>";

        public CommandResult Execute(string[] args)
        {
            if (args.Length == 0)
            {
                PrintUsage();
                return CommandResult.Continue;
            }

            var sub = args[0].ToLowerInvariant();
            switch (sub)
            {
                case "show":
                    Show();
                    return CommandResult.Continue;

                case "mes":
                    if (args.Length < 2) return Fail("q mes on/off");
                    SetBool("Log.Query.Mes", ParseOnOff(args[1]), "MES");
                    return CommandResult.Continue;

                case "pa":
                    if (args.Length < 2) return Fail("q pa on/off");
                    SetBool("Log.Query.Pa", ParseOnOff(args[1]), "PA");
                    return CommandResult.Continue;

                case "mesdetail":
                    if (args.Length < 2) return Fail("q mesdetail off/basic/timing/sql");
                    SetDetail("Log.Query.Mes.Detail", args[1], "MES");
                    return CommandResult.Continue;

                case "padetail":
                    if (args.Length < 2) return Fail("q padetail off/basic/timing/sql");
                    SetDetail("Log.Query.Pa.Detail", args[1], "PA");
                    return CommandResult.Continue;

                case "maxlen":
                    if (args.Length < 2) return Fail("q maxlen <N>");
                    // Parsed with the invariant culture and rejected when not an integer or
                    // negative: "q maxlen -5" or "q maxlen 1e3" prints the usage and leaves the
                    // stored value unchanged, while 0 is accepted.
                    if (!int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n < 0)
                        return Fail("q maxlen <N>  (N >= 0)");
                    // Written with the invariant culture, matching the culture used to parse it.
                    DebugOptions.Set("Log.Query.MaxSqlLen", n.ToString(CultureInfo.InvariantCulture));
                    SafeConsole.WriteLine($"Query SQL MaxLen = {n}");
                    return CommandResult.Continue;

                default:
                    PrintUsage();
                    return CommandResult.Continue;
            }
        }
        private static void Show()
        {
            // Defaults for keys never set: both sources off, detail Basic, SQL length 2000.
            var mesOn = DebugOptions.GetBool("Log.Query.Mes", false);
            var mesDetail = DebugOptions.GetString("Log.Query.Mes.Detail", "Basic");
            var paOn = DebugOptions.GetBool("Log.Query.Pa", false);
            var paDetail = DebugOptions.GetString("Log.Query.Pa.Detail", "Basic");
            var max = DebugOptions.GetInt("Log.Query.MaxSqlLen", 2000);

            SafeConsole.WriteLine($"MES: {(mesOn ? "ON" : "OFF")}, detail={mesDetail}");
            SafeConsole.WriteLine($"PA : {(paOn ? "ON" : "OFF")}, detail={paDetail}");
            SafeConsole.WriteLine($"SQL MaxLen: {max}");
        }

        private static void SetBool(string key, bool value, string label)
        {
            DebugOptions.Set(key, value ? "true" : "false");
            SafeConsole.WriteLine($"{label} Query log: {(value ? "ON" : "OFF")}");
        }

        private static void SetDetail(string key, string val, string label)
        {
            // Stores the normalized name rather than the raw input, so the echo and later reads
            // see the canonical form.
            var norm = NormalizeDetail(val);
            DebugOptions.Set(key, norm);
            SafeConsole.WriteLine($"{label} Query detail: {norm}");
        }

        /// <summary>
        /// Same accepted words as LogCommand's parser: on, true, 1, yes and y mean on, and
        /// everything else, including null, means off.
        /// </summary>
        private static bool ParseOnOff(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            return s == "on" || s == "true" || s == "1" || s == "yes" || s == "y";
        }

        /// <summary>
        /// Maps off, basic, timing and sql to capitalized forms; anything else, including null or
        /// empty, becomes Basic, e.g. "TIMING" gives "Timing" and "full" gives "Basic".
        /// </summary>
        private static string NormalizeDetail(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            switch (s)
            {
                case "off": return "Off";
                case "basic": return "Basic";
                case "timing": return "Timing";
                case "sql": return "Sql";
                default: return "Basic"; // Defaults to safe side
            }
        }

        private static CommandResult Fail(string usage)
        {
            SafeConsole.WriteLine("Usage: " + usage);
            return CommandResult.Continue;
        }

        private static void PrintUsage()
        {
            // Creates a new instance because Help is an instance property and this method is
            // static.
            SafeConsole.WriteLine("Usage: " + new QCommand().Help);
        }
    }
}
