/*
 * Enables a console for the process at most once: the flag is set before any other step, so later
 * calls return at once. It asks ConsoleHelper for a console without checking the result and prints
 * a confirmation, ignoring write errors.
 */
using System;
using System.Diagnostics;
using AnalyseTool.DebugTooling;

namespace AnalyseTool.DebugTooling
{
    public static class ConsoleRuntime
    {
        private static bool _enabled;

        public static bool IsEnabled => _enabled;

        public static void Enable(bool pauseOnExit = false)
        {
            if (_enabled) return;
            _enabled = true;

            // Allocate console (WinExe-safe)
            ConsoleHelper.EnsureConsole();

            // Opt-in pause on process exit (double-click scenarios)
            if (pauseOnExit)
            {
                // The handler holds exit until a key is pressed, without echoing it; if reading
                // fails, exit goes on.
                AppDomain.CurrentDomain.ProcessExit += (_, __) =>
                {
                    try { Console.ReadKey(intercept: true); } catch { }
                };
            }

            try { Console.WriteLine("ConsoleRuntime enabled."); } catch { }
        }

        private static void AddListenerIfMissing(TraceListenerCollection col, TraceListener listener)
        {
            // Avoid duplicate listeners of the same type
            foreach (var l in col)
                if (l.GetType() == listener.GetType())
                    return;

            col.Add(listener);
        }
    }
}
