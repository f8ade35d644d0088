/*
 * Loads the option file named by the first argument, or the default file without one, replacing
 * all current options, then prints how many keys were read and the file path.
 */
namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class LoadCommand : IDebugCommand
    {
        public string Name => "load";
        public string Help => "load -> load settings";

        public CommandResult Execute(string[] args)
        {
            if (DebugToolStorage.TryLoad(args != null && args.Length > 0 ? args[0] : null, out var path, out var count))
                SafeConsole.WriteLine($"Loaded ({count}): {path}");
            else
                SafeConsole.WriteLine("Load failed (file not found or invalid).");

            return CommandResult.Continue;
        }
    }
}
