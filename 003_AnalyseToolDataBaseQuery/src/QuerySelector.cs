/*
 * Loads SQL text embedded as assembly resources under Resources.Queries and optionally substitutes
 * placeholders in it. The out-parameter Get reads a whole resource; the other overloads build on
 * it, one replacing placeholders across the full text and one first extracting a named block
 * between -- BLS and -- BLE markers. QueryNames lists the embedded query resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AnalyseTool.DataBase.Query
{
    public static class QuerySelector
    {
        public static void Get(string query, out string data)
        {
            if (String.IsNullOrEmpty(query))
            {
                data = null;
                return;
            }

            // Removes every ".sql" occurrence, so callers may pass the name with or without the
            // extension, which is then added back.
            query = query.Replace(".sql", "");
            var file = $"{Assembly.GetExecutingAssembly().GetName().Name}.Resources.Queries.{query}.sql";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file))
            {
                // A missing resource is written to the console and returns null instead of
                // throwing.
                if (stream is null)
                {
                    Console.WriteLine($"Resource not found! Time : {DateTime.Now} | File : {file} | Query : {query}");
                    data = null;
                    return;
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    data = reader.ReadToEnd();
                }
            }
        }

        public static string Get(string query, Dictionary<string, string> properties = null, bool useStringSeparator = true)
        {
            if (string.IsNullOrEmpty(query)) return null;
            Get(query, out string data);

            // Each key is replaced literally; with useStringSeparator the value is quoted and its
            // quotes doubled, e.g. O'Neil becomes 'O''Neil'.
            if (properties != null && properties.Count > 0)
                properties.Keys.ToList().ForEach(ps => data = data?.Replace(ps, useStringSeparator ? $"'{properties[ps]?.Replace("'", "''")}'" : properties[ps]));

            return data;
        }

        public static string Get(string query, string blockName, Dictionary<string, string> properties = null, bool useStringSeparator = true)
        {
            if (string.IsNullOrEmpty(query)) return null;
            Get(query, out string data);

            // The lazy capture takes the text up to the first -- BLE after the matching -- BLS
            // header, ignoring case.
            var rx = new Regex(@"-- BLS\s*" + blockName + @"\s*([\s\S]*?)-- BLE", RegexOptions.IgnoreCase);
            var m = rx.Match(data ?? "");
            // A missing block throws, whereas a missing resource only yields null from the first
            // overload.
            if (!m.Success) throw new Exception($"Lekérdezés '{blockName}' nem található.");

            // Every semicolon in the block is removed, not only a trailing one.
            var outStr = m.Groups[1].Value.Trim().Replace(";", "");

            if (properties != null && properties.Count > 0)
                properties.Keys.ToList().ForEach(ps => outStr = outStr.Replace(ps, useStringSeparator ? $"'{properties[ps]?.Replace("'", "''")}'" : properties[ps]));

            return outStr;
        }

        public static List<string> QueryNames()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Returns full manifest names that include the assembly prefix, which Get adds itself.
            var names = assembly.GetManifestResourceNames().Where(r => r.StartsWith($"{assembly.GetName().Name}.Resources.Queries") && r.EndsWith(".sql")).ToList();
            return names;
        }
    }
}
