/*
 * Provides string extensions that split text into lines, trim trailing whitespace from each line,
 * drop blank lines at the start and end, and rejoin what remains with Environment.NewLine.
 */
using System;
using System.Linq;

namespace AnalyseTool.Services
{
    public static class CleanText
    {
        /// <summary>
        /// Blank lines between non-blank lines are kept. For example, "  \r\nabc  \n\n" splits into
        /// four lines; after trimming and dropping the leading and trailing blanks only "abc"
        /// remains. Because the result is joined with Environment.NewLine, the original line breaks
        /// are replaced by that sequence.
        /// </summary>
        public static string Clean(this string? text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // 1. Sorok tisztítása jobb oldalon + széttördelés
            var lines = text
                .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                .Select(line => line.TrimEnd())
                .ToList();

            // 2. Üres sorok eltávolítása az elején
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines.First()))
                lines.RemoveAt(0);

            // 3. Üres sorok eltávolítása a végén
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines.Last()))
                lines.RemoveAt(lines.Count - 1);

            // 4. Visszafűzés
            return string.Join(Environment.NewLine, lines);
        }


        /// <summary>
        /// Splits only at the given separators rather than at line breaks. The null check comes
        /// before the text check, so a null separator throws even for empty text.
        /// </summary>
        public static string Clean(this string? text, string[] separator)
        {
            if (separator == null)
                throw new ArgumentNullException(nameof(separator));

            // An empty separator array returns the input unchanged, including null.
            if (separator.Length == 0)
                return text!;
            
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // 1. Sorok tisztítása jobb oldalon + széttördelés
            var lines = text
                .Split(separator, StringSplitOptions.None)
                .Select(line => line.TrimEnd())
                .ToList();

            // 2. Üres sorok eltávolítása az elején
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines.First()))
                lines.RemoveAt(0);

            // 3. Üres sorok eltávolítása a végén
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines.Last()))
                lines.RemoveAt(lines.Count - 1);

            // 4. Visszafűzés
            return string.Join(Environment.NewLine, lines);
        }
    }
}
