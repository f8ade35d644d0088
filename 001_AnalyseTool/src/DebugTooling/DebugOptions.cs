/*
 * Holds the process-wide debug options as string pairs whose keys ignore case. Set, Remove,
 * Snapshot, ReplaceAll and Clear take the lock; the typed getters parse the stored text and return
 * their fallback when a key is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AnalyseTool.DebugTooling
{
    public static class DebugOptions
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, string> _values =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static bool DebugToolInitialized { set; get; } = false;
        public static bool DebugToolMode { get; internal set; } = false;
        public static IReadOnlyDictionary<string, string> Values => _values;

        public static void Set(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;

            // Keys are trimmed and a null value is stored as an empty string; a blank key is
            // ignored.
            lock (_lock) _values[key.Trim()] = value ?? string.Empty;
        }

        public static bool Remove(string key)
        {
            lock (_lock) return _values.Remove(key);
        }

        public static bool TryGet(string key, out string value)
        {
            return _values.TryGetValue(key, out value);
        }

        public static string GetString(string key, string fallback = "")
        {
            if (!_values.TryGetValue(key, out var v))
                return fallback;
            return v;
        }

        public static bool GetBool(string key, bool fallback = false)
        {
            if (!_values.TryGetValue(key, out var raw))
                return fallback;

            // bool.TryParse takes true or false in any case; other text is matched against the
            // word list, so Yes or 1 gives true while 2 gives the fallback.
            if (bool.TryParse(raw, out var b))
                return b;

            raw = raw.Trim().ToLowerInvariant();
            if (raw == "1" || raw == "yes" || raw == "y" || raw == "on" || raw == "true")
                return true;
            if (raw == "0" || raw == "no" || raw == "n" || raw == "off" || raw == "false")
                return false;

            return fallback;
        }

        public static int GetInt(string key, int fallback = 0)
        {
            if (!_values.TryGetValue(key, out var raw))
                return fallback;

            // Invariant culture with integer style only, so 300 and -5 parse while 1,000 or 3.5
            // return the fallback.
            return int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var x)
                ? x
                : fallback;
        }

        public static void Toggle(string key, bool defaultIfMissing = false)
        {
            // The result is written as True or False, which GetBool reads back; a missing key with
            // default false becomes True.
            var cur = GetBool(key, defaultIfMissing);
            Set(key, (!cur).ToString());
        }

        public static IReadOnlyDictionary<string, string> Snapshot()
        {
            // Returns a separate copy, so later changes to the store don't show up in it.
            lock (_lock)
                return new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase);
        }

        public static void ReplaceAll(IDictionary<string, string> values)
        {
            lock (_lock)
            {
                // The store is emptied first, so a null argument leaves no options; keys are
                // stored as given, without the trimming Set applies.
                _values.Clear();

                if (values == null)
                    return;

                foreach (var kv in values)
                    _values[kv.Key] = kv.Value ?? "";
            }
        }

        public static void Clear()
        {
            lock (_lock) _values.Clear();
        }
    }
}
