/*
 * Extracts a zip archive into a target directory and reports progress through a callback. When any
 * entry has a positive length, progress counts uncompressed bytes; otherwise it counts entries.
 * Cancellation is checked before each entry and during each read and write, and files that were
 * already written stay on disk if extraction stops.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AnalyseTool.Workers;
public static class ZipExtractor
{
    public static async Task ExtractWithProgressAsync(
        string zipPath,
        string targetDir,
        CancellationToken cancel,
        Action<long, long, string> onProgress)
    {
        if (!File.Exists(zipPath))
            throw new FileNotFoundException(zipPath);

        Directory.CreateDirectory(targetDir);

        var baseDir = Path.GetFullPath(targetDir);
        // The trailing separator keeps the prefix check below from accepting a sibling directory
        // such as "out2" for "out".
        if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            baseDir += Path.DirectorySeparatorChar;

        using var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var za = new ZipArchive(fs, ZipArchiveMode.Read);

        // összes méret (ha van info), vagy fájlszám
        long total = 0;
        bool anySizes = false;
        foreach (var e in za.Entries)
        {
            // Zero-length files add nothing to the byte total, so in byte mode they produce no
            // progress calls. For entries of 100 and 0 bytes, total is 100.
            if (e.Length > 0) { total += e.Length; anySizes = true; }
        }
        if (!anySizes) total = za.Entries.LongCount(); // fájlszám alapján

        long processed = 0;

        foreach (var entry in za.Entries)
        {
            cancel.ThrowIfCancellationRequested();

            var dest = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
            // Entries that resolve outside the target directory, for example through "..", abort
            // the whole extraction with an IOException.
            if (!dest.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Zip entry is outside the target directory: {entry.FullName}");
            // Directory entries have an empty Name. They count toward progress only in entry-count
            // mode.
            if (string.IsNullOrEmpty(entry.Name)) // mappa
            {
                Directory.CreateDirectory(dest);
                if (!anySizes) { processed += 1; onProgress?.Invoke(processed, total, entry.FullName); }
                continue;
            }

            // fájlok
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            using (var inStream = entry.Open())
            using (var outStream = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true))
            {
                var buf = new byte[8192];
                int read;
                while ((read = await inStream.ReadAsync(buf, 0, buf.Length, cancel).ConfigureAwait(false)) > 0)
                {
                    await outStream.WriteAsync(buf, 0, read, cancel).ConfigureAwait(false);
                    if (anySizes)
                    {
                        processed += read;
                        onProgress?.Invoke(processed, total, entry.FullName);
                    }
                }
            }

            if (!anySizes) { processed += 1; onProgress?.Invoke(processed, total, entry.FullName); }
        }
    }
}
