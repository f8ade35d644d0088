/*
 * Splits one console line into arguments: whitespace outside double quotes separates tokens, and
 * the quotes only switch quoting on and off without reaching the output.
 */
using System.Collections.Generic;

namespace AnalyseTool.DebugTooling
{
    internal static class CommandLineTokenizer
    {
        public static IEnumerable<string> Split(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                yield break;

            var sb = new System.Text.StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                // A quote toggles the mode and is dropped, so ab"c d"e gives the single token abc
                // de, and an empty pair "" yields no token.
                if (c == '\"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }

                if (!inQuotes && char.IsWhiteSpace(c))
                {
                    if (sb.Length > 0)
                    {
                        yield return sb.ToString();
                        sb.Clear();
                    }
                    continue;
                }

                sb.Append(c);
            }

            if (sb.Length > 0)
                yield return sb.ToString();
        }
    }
}
