using System;

namespace AnalyseTool.DebugTooling.Commands;

public class LocalizationCommand : IDebugCommand
{
    public string Name => "MisLoc";
    public string Help => "MisLoc -> Show missing localization strings";
    public CommandResult Execute(string[] args)
    {
        // A null args array would throw here; the host always passes an array.
        if (args.Length == 0)
        {
            Console.WriteLine("Use: MisLoc on|off");
            return CommandResult.Continue;
        }

        if (args.Length == 1)
        {
            // Only "on" and "off" are accepted, in any case; this sets the Log.MisLoc option that
            // App.StartUi reads and prints nothing on success.
            switch (args[0].ToLowerInvariant())
            {
                case "on":
                    DebugOptions.Set("Log.MisLoc", "true");
                    return CommandResult.Continue;

                case "off":
                    DebugOptions.Set("Log.MisLoc", "false");
                    return CommandResult.Continue;
            }
        }

        Console.WriteLine("Invalid Localization command.");
        return CommandResult.Continue;
    }
}
