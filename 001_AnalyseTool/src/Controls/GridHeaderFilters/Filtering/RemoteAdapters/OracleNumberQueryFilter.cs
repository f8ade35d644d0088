/*
 * Builds an Oracle WHERE fragment and its single bind parameter for a numeric column. The six
 * comparison modes bind NumberValue with an SQL operator. Every other mode compares the number as
 * text through TO_CHAR and a LIKE pattern built from the trimmed TextValue. A missing number or
 * blank text yields (null, null), so no condition is added.
 */
using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Utils;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters
{
    using Oracle.ManagedDataAccess.Client;
    using global::AnalyseTool.DataBase.Query.Objects;

    public sealed class OracleNumberQueryFilter : QueryFilter
    {
        public NumberMatchMode Mode { get; set; }

        public string TextValue { get; set; } = "";
        public int? NumberValue { get; set; }

        public override (string Where, OracleParameter WhereParam) GetWhere(int parmIndex)
        {
            // The parameter name comes from parmIndex, so the caller must pass an index that is
            // unique within the query; for example, 3 gives :p3.
            var p = $":p{parmIndex}";

            // numérique
            if (Mode is NumberMatchMode.Equals or NumberMatchMode.NotEquals
                or NumberMatchMode.Greater or NumberMatchMode.GreaterOrEqual
                or NumberMatchMode.Less or NumberMatchMode.LessOrEqual)
            {
                if (NumberValue == null) return (null, null);

                var op = Mode switch
                {
                    NumberMatchMode.Equals => "=",
                    NumberMatchMode.NotEquals => "<>",
                    NumberMatchMode.Greater => ">",
                    NumberMatchMode.GreaterOrEqual => ">=",
                    NumberMatchMode.Less => "<",
                    NumberMatchMode.LessOrEqual => "<=",
                    _ => "="
                };

                return ($"{Column} {op} {p}", new OracleParameter(p, NumberValue.Value));
            }

            // Starts/Contains/EndsWith sur TO_CHAR(Column)
            if (string.IsNullOrWhiteSpace(TextValue)) return (null, null);

            var raw = TextValue.Trim();

            // Any mode other than StartsWith or EndsWith becomes Contains. For example, 12 with
            // EndsWith gives %12, which matches 112 and 4512.
            string pattern = Mode switch
            {
                NumberMatchMode.StartsWith => OracleLike.Escape(raw) + "%",
                NumberMatchMode.EndsWith => "%" + OracleLike.Escape(raw),
                _ => "%" + OracleLike.Escape(raw) + "%",
            };

            return (
                $"TO_CHAR({Column}) LIKE {p} ESCAPE '\\'",
                new OracleParameter(p, pattern)
            );
        }
    }
}
