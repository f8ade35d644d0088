/*
 * Keeps named option presets, each an action that writes a fixed set of keys into DebugOptions.
 * Applying a profile overwrites only its own keys, so earlier values for keys it does not list
 * stay in place. The two query profiles build on dev by running it first and then overriding the
 * query keys.
 */
using System;
using System.Collections.Generic;

namespace AnalyseTool.DebugTooling
{
    internal static class DebugProfiles
    {
        /// <summary>
        /// Names ignore case; the query profiles look up dev in this dictionary when they run, so
        /// they depend on that entry keeping its name.
        /// </summary>
        private static readonly Dictionary<string, Action> _profiles =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["dev"] = () =>
                {
                    DebugOptions.Set("KeepConsole", "true");
                    DebugOptions.Set("Log.Enabled", "true");
                    DebugOptions.Set("Log.Console", "true");
                    DebugOptions.Set("Log.File", "true");
                    DebugOptions.Set("Log.MinLevel", "Debug");
                    DebugOptions.Set("Log.Ui", "true");
                    DebugOptions.Set("Log.Api", "true");
                    DebugOptions.Set("Log.Query", "true");
                    // dev turns the Query category on but keeps the Mes and Pa query logs off at
                    // Basic detail, which the query profiles then change.
                    DebugOptions.Set("Log.Query.Mes", "false");
                    DebugOptions.Set("Log.Query.Pa", "false");
                    DebugOptions.Set("Log.Query.Mes.Detail", "Basic");
                    DebugOptions.Set("Log.Query.Pa.Detail", "Basic");
                },

                ["dev-query-timing"] = () =>
                {
                    // The lookup happens when the profile is applied, after the dictionary is
                    // built, so dev exists by then; its Basic detail is then replaced, ending with
                    // Timing for both.
                    _profiles["dev"].Invoke();
                    DebugOptions.Set("Log.Query.Mes", "true");
                    DebugOptions.Set("Log.Query.Pa", "true");
                    DebugOptions.Set("Log.Query.Mes.Detail", "Timing");
                    DebugOptions.Set("Log.Query.Pa.Detail", "Timing");
                },

                ["dev-query-sql"] = () =>
                {
                    _profiles["dev"].Invoke();
                    DebugOptions.Set("Log.Query.Mes", "true");
                    DebugOptions.Set("Log.Query.Pa", "true");
                    DebugOptions.Set("Log.Query.Mes.Detail", "Sql");
                    DebugOptions.Set("Log.Query.Pa.Detail", "Sql");
                    // 2000 equals the default LogBootstrap uses when Log.Query.MaxSqlLen is
                    // missing.
                    DebugOptions.Set("Log.Query.MaxSqlLen", "2000");
                },

                ["silent"] = () =>
                {
                    // silent does not touch Log.Query or the detail keys, so their earlier values
                    // remain.
                    DebugOptions.Set("KeepConsole", "false");
                    DebugOptions.Set("Log.Enabled", "true");
                    DebugOptions.Set("Log.Console", "false");
                    DebugOptions.Set("Log.File", "true");
                    DebugOptions.Set("Log.MinLevel", "Info");
                    DebugOptions.Set("Log.Ui", "true");
                    DebugOptions.Set("Log.Api", "true");
                    DebugOptions.Set("Log.Query.Mes", "false");
                    DebugOptions.Set("Log.Query.Pa", "false");
                },

                ["api-debug"] = () =>
                {
                    // api-debug and ui-debug differ only in which of Log.Api and Log.Ui is on;
                    // neither sets any query keys.
                    DebugOptions.Set("KeepConsole", "true");
                    DebugOptions.Set("Log.Enabled", "true");
                    DebugOptions.Set("Log.Console", "true");
                    DebugOptions.Set("Log.File", "true");
                    DebugOptions.Set("Log.MinLevel", "Debug");
                    DebugOptions.Set("Log.Api", "true");
                    DebugOptions.Set("Log.Ui", "false");
                },

                ["ui-debug"] = () =>
                {
                    DebugOptions.Set("KeepConsole", "true");
                    DebugOptions.Set("Log.Enabled", "true");
                    DebugOptions.Set("Log.Console", "true");
                    DebugOptions.Set("Log.File", "true");
                    DebugOptions.Set("Log.MinLevel", "Debug");
                    DebugOptions.Set("Log.Ui", "true");
                    DebugOptions.Set("Log.Api", "false");
                }
            };

        public static IEnumerable<string> Names => _profiles.Keys;

        public static bool Apply(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            // The name is trimmed and matched ignoring case, so " DEV " applies dev; blank or
            // unknown names return false.
            if (!_profiles.TryGetValue(name.Trim(), out var act))
                return false;

            act();
            return true;
        }
    }
}
