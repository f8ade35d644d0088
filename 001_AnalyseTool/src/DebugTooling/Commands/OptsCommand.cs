/*
 * Lists DebugOptions entries from a snapshot, sorted case-insensitively by key and optionally
 * filtered by a case-insensitive substring of the key, then prints a count line that names the
 * filter when one was used.
 */
using System;
using System.Linq;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class OptsCommand : IDebugCommand
    {
        public string Name => "opts";
        public string Help => "opts [filter]  -> list current DebugOptions. Optional filter (substring).";

        public CommandResult Execute(string[] args)
        {
            // All arguments are rejoined with spaces into one filter, so "opts Log Query" searches
            // for the substring "Log Query"; a whitespace-only filter shows every entry.
            string filter = (args != null && args.Length > 0) ? string.Join(" ", args) : null;

            var items = DebugOptions.Snapshot()
                .OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase)
                .Where(kv => string.IsNullOrWhiteSpace(filter) || kv.Key.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);

            int count = 0;
            foreach (var kv in items)
            {
                SafeConsole.WriteLine($"{kv.Key} = {kv.Value}");
                count++;
            }

            SafeConsole.WriteLine($"-- {count} option(s){(string.IsNullOrWhiteSpace(filter) ? "" : " (filter: " + filter + ")")} --");
            return CommandResult.Continue;
        }
    }
}
