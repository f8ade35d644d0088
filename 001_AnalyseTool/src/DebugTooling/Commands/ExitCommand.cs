/*
 * Prints a message and returns ExitTool, which makes DebugToolHost leave its command loop without
 * starting the UI.
 */
using System;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class ExitCommand : IDebugCommand
    {
        public string Name => "exit";
        public string Help => "exit -> Exit without UI";

        public CommandResult Execute(string[] args)
        {
            Console.WriteLine("Exiting.");
            return CommandResult.ExitTool;
        }
    }
}
