/*
 * Runs the debug console when the arguments ask for it: after enabling a console it either starts
 * the UI at once for -start or reads commands line by line until one ends the session. Each line
 * is split into tokens, the first picks a command from the registry, and the rest become that
 * command's arguments.
 */
using AnalyseTool.DebugTooling.Commands;
using System;
using System.Linq;

namespace AnalyseTool.DebugTooling
{
    internal static class DebugToolHost
    {
        /// <summary>
        /// Only an argument equal to -debugtool, in any case, counts; null arguments give false.
        /// </summary>
        public static bool ShouldRun(string[] args) => args?.Any(a => a.Equals("-debugtool", StringComparison.OrdinalIgnoreCase)) == true;

        public static  void Run(string[] args, Action startUi)
        {
            // App_Startup has already applied the arguments, before the console is enabled, so
            // PauseOnExit from them takes effect.
            args ??= [];

            ConsoleRuntime.Enable(pauseOnExit: DebugOptions.GetBool("PauseOnExit", false));

            if (args.Any(a => a.Equals("-start", StringComparison.OrdinalIgnoreCase)))
            {
                startUi?.Invoke();
                return;
            }

            SafeConsole.WriteLine("=== DebugTool ===");
            SafeConsole.WriteLine("help -> commands, start -> start UI, exit -> exit without UI");

            var registry = CommandRegistry.CreateDefault(startUi);

            while (true)
            {
                SafeConsole.Write("debugtool> ");
                string? line = Console.ReadLine();
                // ReadLine returns null when input ends, which closes the session as exit does.
                if (line is null) break;

                var parts = CommandLineTokenizer.Split(line).ToArray();
                if (parts.Length == 0) continue;

                if (!registry.TryGetValue(parts[0], out var cmd))
                {
                    SafeConsole.WriteLine("Unknown command");
                    continue;
                }

                // StartUi and ExitTool both leave Run; any other result keeps the loop going.
                var result = cmd.Execute([.. parts.Skip(1)]);
                if (result == CommandResult.StartUi) return;
                if (result == CommandResult.ExitTool) break;
            }
        }

        private static class SafeConsole
        {
            public static void Write(string text) { try { Console.Write(text); } catch { } }
            public static void WriteLine(string text) { try { Console.WriteLine(text); } catch { } }
        }
    }
}
