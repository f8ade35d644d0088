/*
 * Holds further log sinks. One appends lines to a file from a background thread, one writes to the
 * debugger output, and one writes straight to the Win32 console through kernel32 calls, with
 * Console.WriteLine as a fallback.
 */
using AnalyseTool.DebugTooling;
using System;
using System.Collections.Concurrent;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SD = System.Diagnostics;
using SIO = System.IO;
namespace AnalyseTool.Logging.Sinks
{
    public sealed class AsyncFileSink : ILogSink
    {
        private readonly string _dir;
        private readonly BlockingCollection<string> _queue;
        private readonly Thread _worker;

        /// <summary>
        /// Creates the directory and starts the single writer thread at once. Callers only enqueue,
        /// so Write never waits on the disk.
        /// </summary>
        public AsyncFileSink(string logDirectory)
        {
            _dir = logDirectory;
            Directory.CreateDirectory(_dir);

            _queue = new BlockingCollection<string>(new ConcurrentQueue<string>());
            _worker = new Thread(WorkerLoop) { IsBackground = true, Name = "AsyncFileSink" };
            _worker.Start();
        }

        public void Write(LogEvent e, string formattedLine)
        {
            if (_queue.IsAddingCompleted) return;
            _queue.Add(formattedLine);
        }

        /// <summary>
        /// Polls every 10 ms until the writer has taken all queued lines; it has no timeout.
        /// </summary>
        public void Flush()
        {
            // minimalis: üres-e volt már a queue?
            while (_queue.Count > 0) Thread.Sleep(10);
        }

        /// <summary>
        /// After CompleteAdding, the writer drains the remaining lines and its loop ends. The join
        /// waits at most 1.5 seconds, and as a background thread the writer does not keep the
        /// process alive.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                _queue.CompleteAdding();
                _worker.Join(1500);
            }
            catch { }
        }

        private void WorkerLoop()
        {
            foreach (var line in _queue.GetConsumingEnumerable())
            {
                try
                {
                    // The file is picked per line from the time of writing, so a line written
                    // after midnight goes to the next day's file; each append opens and closes the
                    // file.
                    var path = Path.Combine(_dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    File.AppendAllText(path, line + Environment.NewLine);
                }
                catch
                {
                    // ha logger elszáll, ne dobjuk ki appból
                }
            }
        }
    }

    public sealed class DebugOutputSink : ILogSink
    {
        public void Write(LogEvent e, string formattedLine)
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so this sink writes nothing from
            // a build without that symbol.
            SD.Debug.WriteLine(formattedLine);
        }

        public void Flush() { }
        public void Shutdown() { }
    }

    public sealed class NativeConsoleSink : ILogSink
    {
        public void Write(LogEvent e, string formattedLine)
        {
            NativeConsole.WriteLine(formattedLine);
        }

        public void Flush() { }
        public void Shutdown() { }
    }

    internal static class NativeConsole
    {
        private const int STD_OUTPUT_HANDLE = -11;
        private const uint FILE_TYPE_CHAR = 0x0002;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        private static extern uint GetFileType(IntPtr hFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WriteConsoleW(
            IntPtr hConsoleOutput,
            string lpBuffer,
            uint nNumberOfCharsToWrite,
            out uint lpNumberOfCharsWritten,
            IntPtr lpReserved);

        /// <summary>
        /// Writes only when standard output is a real console. An invalid handle (zero or -1) or a
        /// redirected one (not a character device) goes to Console.WriteLine instead. If
        /// WriteConsoleW fails, the console is ensured and the handle fetched again for one more
        /// try before falling back.
        /// </summary>
        public static void WriteLine(string text)
        {
            ConsoleHelper.EnsureConsole();

            IntPtr h = GetStdHandle(STD_OUTPUT_HANDLE);
            if (h == IntPtr.Zero || h == new IntPtr(-1))
            {
                SafeFallback(text);
                return;
            }

            // spool / nem console handle -> nem ír
            var t = GetFileType(h);
            if (t != FILE_TYPE_CHAR)
            {
                SafeFallback(text);
                return;
            }

            // The length is counted in UTF-16 characters, which is what the wide-character call
            // expects.
            var s = (text ?? string.Empty) + Environment.NewLine;
            if (!WriteConsoleW(h, s, (uint)s.Length, out var written, IntPtr.Zero))
            {
                // retry egyszer, attach újra
                ConsoleHelper.EnsureConsole();
                h = GetStdHandle(STD_OUTPUT_HANDLE);
                if (!WriteConsoleW(h, s, (uint)s.Length, out written, IntPtr.Zero))
                    SafeFallback(text);
            }
        }

        private static void SafeFallback(string text)
        {
            try { Console.WriteLine(text); } catch { }
        }
    }


}
