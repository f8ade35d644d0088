/*
 * Lists profile names from DebugProfiles, or applies one by name and reports the outcome; for an
 * unknown name it prints the available profiles instead. Any other argument shape, including
 * "apply" without a name, prints the help. Every path returns Continue.
 */
using System;
using System.Linq;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class ProfilesCommand : IDebugCommand
    {
        public string Name => "profiles";
        public string Help => "profiles | profiles apply <name>";

        public CommandResult Execute(string[] args)
        {
            // 1) "profiles" only -> list
            if (args.Length == 0)
            {
                List();
                return CommandResult.Continue;
            }

            // 2) "profiles apply <name>"
            if (args.Length >= 2 && args[0].Equals("apply", StringComparison.OrdinalIgnoreCase))
            {
                var key = args[1];
                // Apply returns false for an unknown name; any tokens after the name are ignored.
                if (!DebugProfiles.Apply(key))
                {
                    SafeConsole.WriteLine("Unknown profile: " + key);
                    List(); // Unknown profile: show the available ones.
                }
                else
                {
                    SafeConsole.WriteLine("Applied profile: " + key);
                }
                return CommandResult.Continue;
            }

            // Invalid Usage
            SafeConsole.WriteLine("Usage: " + Help);
            return CommandResult.Continue;
        }

        private static void List()
        {
            SafeConsole.WriteLine("Available profiles:");
            // Names are ordered with the default string comparer before printing.
            foreach (var name in DebugProfiles.Names.OrderBy(x => x))
                SafeConsole.WriteLine(" - " + name);
        }
    }
}
