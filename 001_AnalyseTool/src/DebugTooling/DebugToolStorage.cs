/*
 * Stores the current debug options as files in a folder under the user's application data and
 * reads them back. MakeFileName turns a given name into a file name, Serialize writes a sorted
 * JSON object with one entry per line, and Deserialize reads that same layout line by line.
 * Loading replaces every option through DebugOptions.ReplaceAll rather than merging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AnalyseTool.DebugTooling
{
    internal static class DebugToolStorage
    {
        private const string DefaultName = "debugtool";

        public static string StorageFolder
        {
            get
            {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(root, "AnalyseTool", "DebugStorage");
            }
        }

        public static bool TrySave(string name, out string path)
        {
            Directory.CreateDirectory(StorageFolder);

            var fileName = MakeFileName(name);
            path = Path.Combine(StorageFolder, fileName);

            try
            {
                var snapshot = DebugOptions.Snapshot();
                var json = Serialize(snapshot);
                File.WriteAllText(path, json, Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryLoad(string name, out string path, out int count)
        {
            Directory.CreateDirectory(StorageFolder);

            var fileName = MakeFileName(name);
            path = Path.Combine(StorageFolder, fileName);
            count = 0;

            // A missing file returns false with count 0 and leaves the options untouched.
            if (!File.Exists(path))
                return false;

            try
            {
                var json = File.ReadAllText(path, Encoding.UTF8);
                var dict = Deserialize(json);
                // Options not in the file are dropped; count is the number of entries parsed, so a
                // file with no readable lines clears everything and reports 0.
                DebugOptions.ReplaceAll(dict);
                count = dict.Count;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static IEnumerable<string> ListSaves()
        {
            if (!Directory.Exists(StorageFolder))
                yield break;

            // Names come back without .json, so the default file is listed as debugtool and a save
            // named dev as debugtool.dev.
            foreach (var f in Directory.GetFiles(StorageFolder, "*.json"))
                yield return Path.GetFileNameWithoutExtension(f);
        }

        public static bool TryDelete(string name, out string path)
        {
            Directory.CreateDirectory(StorageFolder);
            var fileName = MakeFileName(name);
            path = Path.Combine(StorageFolder, fileName);

            if (!File.Exists(path))
                return false;

            try
            {
                File.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Examples: null, blank or Debugtool give debugtool.json; dev-query-sql gives
        /// debugtool.dev-query-sql.json; a/b gives debugtool.ab.json after Sanitize.
        /// </summary>
        private static string MakeFileName(string name)
        {
            // если name не задан — дефолт
            var safe = string.IsNullOrWhiteSpace(name) ? DefaultName : name.Trim();

            // дефолт оставляем строго
            if (string.Equals(safe, DefaultName, StringComparison.OrdinalIgnoreCase))
                return "debugtool.json";

            // иначе debugtool.<name>.json
            safe = Sanitize(safe);
            return $"{DefaultName}.{safe}.json";
        }

        private static string Sanitize(string s)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Removes characters the platform forbids in file names, then trims; a name made only
            // of such characters, like //, becomes unnamed.
            var cleaned = new string(s.Where(ch => !invalid.Contains(ch)).ToArray()).Trim();

            // чтобы не было "debugtool._(&"
            if (string.IsNullOrWhiteSpace(cleaned))
                return "unnamed";

            return cleaned;
        }

        private static string Serialize(IReadOnlyDictionary<string, string> dict)
        {
            var sb = new StringBuilder();
            sb.Append("{\n");
            bool first = true;

            // Sorting keys ignoring case gives the same file for the same options whatever order
            // they were set in.
            foreach (var kv in dict.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (!first) sb.Append(",\n");
                first = false;

                // Each entry gets its own line, like "Log.File": "true", which is the layout
                // Deserialize expects.
                sb.Append("  \"").Append(Escape(kv.Key)).Append("\": \"")
                  .Append(Escape(kv.Value)).Append("\"");
            }

            sb.Append("\n}");
            return sb.ToString();
        }

        private static Dictionary<string, string> Deserialize(string json)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(json))
                return map;

            using var r = new StringReader(json);
            string line;

            while ((line = r.ReadLine()) != null)
            {
                line = line.Trim();
                if (!line.StartsWith("\"", StringComparison.Ordinal))
                    continue;

                // The key ends at the first quote followed by a colon, and the value runs from the
                // first to the last quote of the rest, so a trailing comma is skipped: "Log.File":
                // "true", yields Log.File and true.
                int keyEnd = line.IndexOf("\":", StringComparison.Ordinal);
                if (keyEnd < 0) continue;

                string key = Unescape(line.Substring(1, keyEnd - 1));

                string rest = line.Substring(keyEnd + 2).Trim();
                if (!rest.StartsWith("\"", StringComparison.Ordinal)) continue;

                int lastQuote = rest.LastIndexOf("\"", StringComparison.Ordinal);
                // A value with only its opening quote has lastQuote 0 and the line is skipped.
                if (lastQuote <= 0) continue;

                string val = Unescape(rest.Substring(1, lastQuote - 1));
                map[key] = val;
            }

            return map;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        /// not doubled; a"b becomes a\"b and Unescape turns it back.
        /// </summary>
        private static string Escape(string s) =>
            (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");

        private static string Unescape(string s) =>
            (s ?? "").Replace("\\\"", "\"").Replace("\\\\", "\\");
    }
}
