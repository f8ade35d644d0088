/*
 * Matches a scanned code against a list of regex schemas and pulls one capture group out of the
 * first schema that yields a non-empty value. Parse returns a result object in every case rather
 * than throwing: success carries the extracted value and schema name, and failure carries a
 * message. IsPatternValid checks a single pattern on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AnalyseTool.Services
{
    /// <summary>
    /// Success tells which of the other fields are set: ExtractedValue on success, ErrorMessage on
    /// failure, and SchemaName on success or on a regex error.
    /// </summary>
    public class CodeSchemaParseResult
    {
        public bool Success { get; set; }
        public string? ExtractedValue { get; set; }
        public string? SchemaName { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public class CodeSchema
    {
        /// <summary>
        /// Parse does not sort by this value; schemas are tried in the order the caller enumerates
        /// them.
        /// </summary>
        public int Priority { get; set; }
        public string? Name { get; set; }
        public string? Pattern { get; set; }         // Regex minta
        /// <summary>
        /// Numeric text is read as a group index and any other text as a group name; when it is
        /// empty, group 1 is used.
        /// </summary>
        public string? ReturnGroup { get; set; }     // Név vagy index
        public bool IsEnabled { get; set; }          // Engedélyezve
        public bool IgnoreCase { get; set; }         // Kis-/nagybetű kezelés
    }

    public static class CodeSchemaParser
    {
        /// <summary>
        /// Kiértékeli a beolvasott azonosítót a sémák alapján.
        /// </summary>
        public static CodeSchemaParseResult Parse(string input, IEnumerable<CodeSchema> schemas)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return new CodeSchemaParseResult
                {
                    Success = false,
                    ErrorMessage = "Kód nincs megadva"
                };
            }

            if (schemas == null)
            {
                return new CodeSchemaParseResult
                {
                    Success = false,
                    ErrorMessage = "Séma nincs megadva"
                };
            }

            // Csak engedélyezett sémákat veszünk figyelembe
            foreach (var schema in schemas.Where(x => x != null && x.IsEnabled))
            {
                // Ha a régex minta üres, kihagyjuk
                if (string.IsNullOrWhiteSpace(schema.Pattern))
                {
                    continue;
                }

                try
                {
                    // CultureInvariant makes IgnoreCase comparisons independent of the current
                    // culture.
                    var options = RegexOptions.CultureInvariant;
                    if (schema.IgnoreCase)
                    {
                        options |= RegexOptions.IgnoreCase;
                    }

                    var regex = new Regex(schema.Pattern, options);
                    var match = regex.Match(input);

                    if (!match.Success)
                    {
                        continue;
                    }

                    string? extractedValue = null;

                    // Extraktálás csoport név vagy index alapján
                    if (!string.IsNullOrWhiteSpace(schema.ReturnGroup))
                    {
                        // Index 0 returns the whole match. For pattern "^ID-(\d+)$" and input
                        // "ID-42", "0" gives "ID-42" and "1" gives "42"; an index out of range
                        // leaves the value null.
                        if (int.TryParse(schema.ReturnGroup, out var groupIndex))
                        {
                            // Csoport index alapján
                            if (groupIndex >= 0 && groupIndex < match.Groups.Count)
                            {
                                var group = match.Groups[groupIndex];
                                if (group.Success)
                                {
                                    extractedValue = group.Value;
                                }
                            }
                        }
                        else
                        {
                            // Csoport név alapján
                            var group = match.Groups[schema.ReturnGroup];
                            // An unknown group name yields an unsuccessful group, so the value
                            // stays null and the next schema is tried.
                            if (group != null && group.Success)
                            {
                                extractedValue = group.Value;
                            }
                        }
                    }
                    // Ha nincs megadva ReturnGroup, az első csoport értéke kell
                    else if (match.Groups.Count > 1)
                    {
                        // A pattern with no capturing group leaves the value null here, so a plain
                        // match without a ReturnGroup does not count as success.
                        extractedValue = match.Groups[1].Value;
                    }

                    if (!string.IsNullOrEmpty(extractedValue))
                    {
                        return new CodeSchemaParseResult
                        {
                            Success = true,
                            ExtractedValue = extractedValue,
                            SchemaName = schema.Name
                        };
                    }
                }
                catch (ArgumentException ex)
                {
                    // A pattern that fails to compile ends the whole search at once with this
                    // error; later schemas are not tried.
                    return new CodeSchemaParseResult
                    {
                        Success = false,
                        SchemaName = schema.Name,
                        ErrorMessage = $"Hibás regex a(z) '{schema.Name}' sémában: {ex.Message}"
                    };
                }
            }

            // Reached when no enabled schema produced a non-empty value, including when the list
            // is empty.
            return new CodeSchemaParseResult
            {
                Success = false,
                ErrorMessage = "Hiányos vagy nem megfelelő séma"
            };
        }

        /// <summary>
        /// Regex minta érvényesítése
        /// </summary>
        public static bool IsPatternValid(string pattern, out string? error)
        {
            try
            {
                // Compiles with default options only. A null pattern throws ArgumentNullException,
                // which derives from ArgumentException, so it is reported as invalid instead of
                // escaping.
                new Regex(pattern);
                error = null;
                return true;
            }
            catch (ArgumentException ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
