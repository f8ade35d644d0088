using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters
{
    using Oracle.ManagedDataAccess.Client;
    using global::AnalyseTool.DataBase.Query.Objects;

    /// <summary>
    /// Filtre texte SQL (Oracle) qui retourne (Where, WhereParam) comme ton builder.
    /// </summary>
    public sealed class OracleTextMatchQueryFilter : QueryFilter
    {
        public string SrcText { get; set; } = "";
        public TextMatchMode MatchMode { get; set; } = TextMatchMode.Contains;

        /// <summary>
        /// Si true : comparaison case-sensitive.
        /// Sinon : comparaison insensible casse via UPPER(...) LIKE UPPER(...)
        /// (pas de NLS_SORT requis)
        /// </summary>
        public bool CaseSensitive { get; set; } = false;

        public override (string Where, OracleParameter WhereParam) GetWhere(int parmIndex)
        {
            // Blank or whitespace-only text means no filter. Other text is not trimmed, so its
            // spaces take part in the match.
            if (string.IsNullOrWhiteSpace(SrcText))
                return (null, null);

            // nom de paramètre dérivé de parmIndex (doit être unique dans la query)
            var paramName = $":p{parmIndex}";

            // Equals / NotEquals
            if (MatchMode == TextMatchMode.Equals || MatchMode == TextMatchMode.NotEquals)
            {
                // In SQL, <> never matches NULL, so NotEquals also excludes rows where the column
                // is NULL.
                string op = MatchMode == TextMatchMode.Equals ? "=" : "<>";

                // The insensitive branch applies UPPER to both sides, so it works without any
                // NLS_SORT session setting.
                if (CaseSensitive)
                {
                    return (
                        $"{Column} {op} {paramName}",
                        new OracleParameter(paramName, SrcText)
                    );
                }

                // insensible casse, hors NLS_SORT
                return (
                    $"UPPER({Column}) {op} UPPER({paramName})",
                    new OracleParameter(paramName, SrcText)
                );
            }

            // StartsWith / Contains / EndsWith => LIKE
            var pattern = MatchMode switch
            {
                TextMatchMode.StartsWith => EscapeLike(SrcText) + "%",
                TextMatchMode.EndsWith => "%" + EscapeLike(SrcText),
                _ => "%" + EscapeLike(SrcText) + "%"
            };

            // The text is escaped before the wildcards are added, so only the added % act as
            // wildcards. Contains "50%" gives "%50\%%".
            if (CaseSensitive)
            {
                return (
                    $"{Column} LIKE {paramName} ESCAPE '\\'",
                    new OracleParameter(paramName, pattern)
                );
            }

            // UPPER on the pattern does not change backslashes or %, so the escapes still hold.
            return (
                $"UPPER({Column}) LIKE UPPER({paramName}) ESCAPE '\\'",
                new OracleParameter(paramName, pattern)
            );
        }

        /// <summary>
        /// Escape des caractères LIKE (%, _, \)
        /// </summary>
        private static string EscapeLike(string input)
        {
            // Backslash must be doubled first. Otherwise the backslashes added for % and _ would
            // themselves be doubled.
            if (input == null) return "";
            return input
                .Replace("\\", "\\\\")
                .Replace("%", "\\%")
                .Replace("_", "\\_");
        }
    }
}
