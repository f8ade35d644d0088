using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Threading.Tasks;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Query controller
    /// </summary>
    public partial class Query
    {
        /// <summary>
        /// Search Wip's on string and filter and settings
        /// </summary>
        /// <param name="search">String to query and search on</param>
        /// <param name="determinator">Search determinator to use</param>
        /// <param name="settings"><see cref="QuerySettings"/> to use in query</param>
        /// <returns>Array of <see cref="WipInfo"/> found</returns>
        public async Task<ArrayResult<WipInfo>> GetWipInfo(string search, string determinator, QuerySettings settings = null)
        {
            // Get the query
            var query = QuerySelector.Get("DefaultQueries", $"WipInformation-{determinator}", new()
            {
                { ":order", settings?.OrderBy ?? "CREATED" },
            }, false);

            // Check if query has filters
            if (settings?.ResultCount > 0)
            {
                query = QuerySelector.Get("DefaultQueries", $"WipInformationTest-{determinator}", new()
                {
                    { ":where", $"{settings.CustomWhere}" },
                    { ":order", settings?.OrderBy ?? "CREATED" },
                    { ":pageNumber", $"{(settings.Page < 1 ? 1 : settings.Page)}" },
                    { ":pageSize", $"{settings.ResultCount}" },
                }, false);
            }

            // Extract the pagination from query search
            if (search.ToUpper().Contains("ORDER BY"))
            {
                search = search[..search.ToUpper().IndexOf("ORDER BY")].TrimEnd();
            }

            // Create the return item
            var rtn = new ArrayResult<WipInfo>() { Name = "WipInfo Query" };

            // Execute the query
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    // The search is bound to the block's placeholder, named as the determinator (:job, :board, ...)
                    cmd.Parameters.Add(new OracleParameter($":{determinator}", search));
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        var itm = new WipInfo()
                        {
                            Name = "Wip",
                            Job = reader["JOB"].ToString(),
                            Material = reader["PART_NUMBER"].ToString(),
                            AssemblyCount = int.TryParse(reader["PROD_ORDER_QTY"].ToString(), out int val) ? val : null,
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                            Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? null : reader.GetDateTime(reader.GetOrdinal("UPDATED"))
                        };

                        // Finish Item
                        itm.SetEndTime();
                        rtn.Values.Add(itm);
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }
    }
}
