/*
 * Holds process-wide logging switches for two query sources, MES and PA, in one static config that
 * Configure replaces as a whole.
 */
using System;

namespace AnalyseTool.DataBase.Query
{
    public sealed class QueryLogConfig
    {
        public bool MesEnabled { get; set; }

        public bool PaEnabled { get; set; }

        public QueryLogDetail MesDetail { get; set; } = QueryLogDetail.Basic;

        public QueryLogDetail PaDetail { get; set; } = QueryLogDetail.Basic;

        /// <summary>
        /// TrimSql cuts longer text to this length; zero or less turns cutting off.
        /// </summary>
        public int MaxSqlLen { get; set; } = 2000;
    }

    public static class QueryLogging
    {
        private static QueryLogConfig _cfg = new QueryLogConfig();

        public static void Configure(QueryLogConfig cfg)
        {
            // Null resets to defaults, so the getters never read a null config.
            _cfg = cfg ?? new QueryLogConfig();
        }

        // MES
        public static bool MesOn => _cfg.MesEnabled && _cfg.MesDetail != QueryLogDetail.Off;

        // PA
        public static bool PaOn => _cfg.PaEnabled && _cfg.PaDetail != QueryLogDetail.Off;

        public static QueryLogDetail MesDetail => _cfg.MesDetail;

        public static QueryLogDetail PaDetail => _cfg.PaDetail;

        public static string TrimSql(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return "";
            // Line breaks become spaces so the SQL logs on one line; with the default 2000, a
            // 2500-character query keeps its first 2000 characters plus a truncation marker.
            var s = sql.Replace("\r", " ").Replace("\n", " ").Trim();
            if (_cfg.MaxSqlLen > 0 && s.Length > _cfg.MaxSqlLen)
                return s.Substring(0, _cfg.MaxSqlLen) + " ...[truncated]";
            return s;
        }
    }
}
