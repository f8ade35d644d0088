/*
 * Prints each command name with its help text from Commands, which CommandRegistry fills after
 * creating all commands; arguments are ignored and the session continues.
 */
using System;
using System.Collections.Generic;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class HelpCommand : IDebugCommand
    {
        public string Name => "help";
        public string Help => "help  -> Commands list";

        // подставляем заранее
        public Dictionary<string, string> Commands { get; set; }

        public CommandResult Execute(string[] args)
        {
            foreach (var cmd in Commands)
                Console.WriteLine($" [{cmd.Key}]> {cmd.Value}");
            return CommandResult.Continue;
        }
    }
}
