// The tests drive the console through DebugToolHost and CommandRegistry, which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AnalyseTool.Tests")]

namespace AnalyseTool.DebugTooling
{
    /// <summary>
    /// One console command of the debug tool, looked up by Name in CommandRegistry.
    /// </summary>
    public interface IDebugCommand
    {
        string Name { get; }
        string Help { get; }
        CommandResult Execute(string[] args);
    }

    /// <summary>
    /// What the host loop does after a command: read on, hand over to the UI, or end the tool.
    /// </summary>
    public enum CommandResult
    {
        Continue,
        StartUi,
        ExitTool
    }
}
