using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters
{
    using Oracle.ManagedDataAccess.Client;
    using global::AnalyseTool.DataBase.Query.Objects;

    /// <summary>
    /// Filtre date côté SQL, avec le même contrat que Where/WhereParam.
    /// </summary>
    public sealed class OracleDateTimeQueryFilter : QueryFilter
    {
        public DateTimeFilterMode Mode { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }

        /// <summary>
        /// Returning (null, null) means no condition is added.
        /// </summary>
        public override (string Where, OracleParameter WhereParam) GetWhere(int parmIndex)
        {
            // same
            if (Mode is DateTimeFilterMode.Exact or DateTimeFilterMode.Same)
            {
                // Exact and Same use only From, with exact equality, so a value with a time part
                // matches only that exact instant.
                if (From == null) return (null, null);

                // The parameter name comes from parmIndex and must be unique within the query.
                var p = $":p{parmIndex}";
                return (
                    $"{Column} = {p}",
                    new OracleParameter(p, From.Value)
                );
            }

            // range (une seule borne)
            if (From != null && To == null)
            {
                var p = $":p{parmIndex}";
                return ($"{Column} >= {p}", new OracleParameter(p, From.Value));
            }

            if (From == null && To != null)
            {
                var p = $":p{parmIndex}";
                return ($"{Column} <= {p}", new OracleParameter(p, To.Value));
            }

            // Reached when neither bound is set, or when both are set.
            return (null, null);
        }
    }
}
