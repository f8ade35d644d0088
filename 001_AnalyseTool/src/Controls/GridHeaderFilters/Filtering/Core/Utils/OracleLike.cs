/*
 * Escapes LIKE wildcards with backslashes. Backslashes are doubled first so that the added escapes
 * stay single, and null yields an empty string.
 */
#nullable enable
using System;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Utils;

public static class OracleLike
{
    // Escape for: like :p escape '\'
    public static string Escape(string input)
    {
        return (input ?? "")
            .Replace("\\", "\\\\")
            .Replace("%", "\\%")
            .Replace("_", "\\_");
    }
}
