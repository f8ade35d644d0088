/*
 * Deletes the saved option file named by the first argument, printing usage when none is given and
 * ignoring any further arguments.
 */
namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class DeleteSaveCommand : IDebugCommand
    {
        public string Name => "del";
        public string Help => "del <name> -> delete saved preset (example: del dev-query-sql)";

        public CommandResult Execute(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                SafeConsole.WriteLine("Usage: " + Help);
                return CommandResult.Continue;
            }

            // The name maps to a file as in DebugToolStorage, so del debugtool removes the default
            // file.
            if (DebugToolStorage.TryDelete(args[0], out var path))
                SafeConsole.WriteLine("Deleted: " + path);
            else
                SafeConsole.WriteLine("Delete failed (not found).");

            return CommandResult.Continue;
        }
    }
}
