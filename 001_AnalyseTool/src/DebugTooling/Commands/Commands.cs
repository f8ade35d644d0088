/*
 * Console debug commands that read and change the shared key/value settings in DebugOptions, apply
 * named presets through DebugProfiles, save or list presets through DebugToolStorage, and launch
 * the UI. Each command parses its own argument array and reports back through the console. Some
 * commands write straight to Console, others through SafeConsole, which swallows any exception the
 * write throws. Every command returns CommandResult.Continue except start, which applies log
 * settings, invokes the supplied callback and returns StartUi.
 */
using System;
using System.Linq;
using AnalyseTool.DebugTooling.Commands;

namespace AnalyseTool.DebugTooling.Commands
{
    internal sealed class SetCommand : IDebugCommand
    {
        public string Name => "set";
        public string Help => "set Key Value | set Key=Value";
        public CommandResult Execute(string[] args)
        {
            if (args.Length == 0) { System.Console.WriteLine("Use: set Key Value   or: set Key=Value"); return CommandResult.Continue; }
            // A single token containing '=' is the Key=Value form; a single token without '='
            // falls through to the invalid message below.
            if (args.Length == 1 && args[0].Contains("="))
            {
                // Splits into at most two parts, so only the first '=' separates key from value:
                // "a=b=c" sets key "a" to "b=c", and "Key=" stores an empty value.
                var parts = args[0].Split(new[] { '=' }, 2);
                DebugOptions.Set(parts[0], parts[1]);
                return CommandResult.Continue;
            }
            if (args.Length >= 2)
            {
                var key = args[0];
                // Tokens after the key are rejoined with single spaces, so "set Title My Graph"
                // stores "My Graph"; the spacing the user originally typed between tokens is not
                // kept.
                var val = string.Join(" ", args.Skip(1));
                DebugOptions.Set(key, val);
                return CommandResult.Continue;
            }
            System.Console.WriteLine("Invalid set command.");
            return CommandResult.Continue;
        }
    }

    internal sealed class ProfileCommand : IDebugCommand
    {
        public string Name => "profile";
        public string Help => "profile Name -> Apply preset";

        public CommandResult Execute(string[] args)
        {
            if (args.Length < 1)
            {
                System.Console.WriteLine("Use: profile {key}");
                return CommandResult.Continue;
            }

            // Apply's result is not checked here, so an unknown name prints nothing; the "profiles
            // apply" form reports unknown names.
            DebugProfiles.Apply(args[0]);
            return CommandResult.Continue;
        }
    }

    internal sealed class SaveCommand : IDebugCommand
    {
        public string Name => "save";
        public string Help => "save -> save settings";
        public CommandResult Execute(string[] args)
        {
            string path;
            // The first argument, or null when none is given, is passed as the save name; TrySave
            // returns the written path through the out parameter.
            if (DebugToolStorage.TrySave(args != null && args.Length > 0 ? args[0] : null, out path))
                SafeConsole.WriteLine("Saved: " + path);
            else
                SafeConsole.WriteLine("Save failed.");
            return CommandResult.Continue;
        }
    }

    internal sealed class SavesCommand : IDebugCommand
    {
        public string Name => "saves";
        public string Help => "saves -> list saved debugtool presets";
        public CommandResult Execute(string[] args)
        {
            // Names are sorted case-insensitively so the list order does not depend on the order
            // storage returns them in.
            var saves = DebugToolStorage.ListSaves().OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            if (saves.Count == 0)
            {
                SafeConsole.WriteLine("No saves found.");
                return CommandResult.Continue;
            }

            SafeConsole.WriteLine("Saved presets:");
            foreach (var s in saves)
                SafeConsole.WriteLine(" - " + s);
            return CommandResult.Continue;
        }
    }

    internal sealed class ShowCommand : IDebugCommand
    {
        public string Name => "show";
        public string Help => "show -> Actual settings";
        public CommandResult Execute(string[] args)
        {
            // Prints "(No settings)" when there are no values, otherwise one "Key = Value" line
            // per entry, ordered by key.
            if (!DebugOptions.Values.Any()) { System.Console.WriteLine("(No settings)"); }
            else foreach (var kv in DebugOptions.Values.OrderBy(x => x.Key)) System.Console.WriteLine($"{kv.Key} = {kv.Value}");
            return CommandResult.Continue;
        }
    }

    internal sealed class StartCommand : IDebugCommand
    {
        /// <summary>
        /// Callback that opens the UI; when it is null, start still applies log settings and
        /// returns StartUi.
        /// </summary>
        private readonly System.Action _startUi;
        public StartCommand(System.Action startUi) { _startUi = startUi; }
        public string Name => "start";
        public string Help => "start -> Launch UI (if KeepConsole=true, the console stays open)";
        public CommandResult Execute(string[] args)
        {
            // Reflect log settings
            LogBootstrap.Apply();

            SafeConsole.WriteLine("Launching UI...");
            _startUi?.Invoke();
            return CommandResult.StartUi;
        }
    }

    /// <summary>
    /// Writes a line and ignores any exception Console.WriteLine throws, so a failing console write
    /// cannot abort the command that called it.
    /// </summary>
    internal static class SafeConsole
    {
        public static void WriteLine(string text)
        {
            try { Console.WriteLine(text); }
            catch { }
        }
    }

    internal sealed class ToggleCommand : IDebugCommand
    {
        public string Name => "toggle";
        public string Help => "toggle Key -> bool switch change";
        public CommandResult Execute(string[] args)
        {
            if (args.Length < 1) { System.Console.WriteLine("Use: toggle Key"); return CommandResult.Continue; }
            // The stored value is read back as a string with an empty default, so the printed line
            // shows what Toggle actually stored.
            DebugOptions.Toggle(args[0], false);
            System.Console.WriteLine(args[0] + " = " + DebugOptions.GetString(args[0], ""));
            return CommandResult.Continue;
        }
    }

    internal sealed class RemoveCommand : IDebugCommand
    {
        public string Name => "remove";
        public string Help => "remove Key -> delete Key from settings";
        public CommandResult Execute(string[] args)
        {
            if (args.Length < 1) { System.Console.WriteLine("Use: remove Key"); return CommandResult.Continue; }
            // Remove reports whether the key existed, and that result picks the message.
            System.Console.WriteLine(DebugOptions.Remove(args[0]) ? "OK" : "There is no such key.");
            return CommandResult.Continue;
        }
    }
}
