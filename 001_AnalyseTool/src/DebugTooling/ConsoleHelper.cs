/*
 * Makes sure the process has a console through Win32 calls, then points the Console streams at it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AnalyseTool.DebugTooling
{
    internal static class ConsoleHelper
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        public static bool EnsureConsole()
        {
            if (GetConsoleWindow() != IntPtr.Zero)
            {
                ResetStreams();
                return true;
            }

            // Attaching to the parent process's console comes first, so output shows in the
            // launching terminal; a new console is created only if that fails.
            if (!AttachConsole(ATTACH_PARENT_PROCESS) && !AllocConsole())
                return false;

            ResetStreams();
            return true;
        }

        private static void ResetStreams()
        {
            try
            {
                // Fresh auto-flushing writers on the current standard handles send later Console
                // output to the console just obtained; any failure here is ignored.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
                Console.SetIn(new StreamReader(Console.OpenStandardInput()));
            }
            catch { }
        }
    }
}
