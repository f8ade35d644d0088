/*
 * Reads a page of rows from the fail table and turns each into a FailUnit. The stored Where
 * template takes the caller's CustomWhere, then fills the :where slot of the Fail template
 * together with the sort order, page number and page size. The finished text goes to
 * ExecuteMesQuery, with a callback that reads the rows and returns the filled ArrayResult.
 * Exceptions raised while it runs are logged to DebugTerminal, then either rethrown or turned into
 * a null result, depending on IgnoreThrow.
 */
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
        /// Query the Fail table using filter and settings
        /// </summary>
        /// <param name="settings"><see cref="QuerySettings"/> to use in query</param>
        /// <returns>Array of <see cref="FailUnit"/> found</returns>
        public async Task<ArrayResult<FailUnit>> QueryFail(QuerySettings settings)
        {
            // Get the Query
            var where = QuerySelector.Get("DefaultQueries", "Where", null, true);
            where = $"{where.Replace(":where", settings.CustomWhere)}";

            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "Fail", new() {
                { ":where", where }, { ":order", settings.OrderBy },
                { ":pageNumber", $"{(settings.Page < 1 ? 1 : settings.Page)}" },
                { ":pageSize", $"{settings.ResultCount}" }
            }, false);

            // Create the return item
            var rtn = new ArrayResult<FailUnit>() { Name = "Fail query" };

            // Execute the query
            try
            {
                // Whatever ExecuteMesQuery returns becomes this method's result. The query text is
                // built above and outside the try, so a null settings fails there without being
                // logged.
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        // Numeric columns go through TryParse on their text, so a database null
                        // (empty text) or a non-numeric value becomes null instead of throwing.
                        // FAIL_TIMESTAMP is checked with IsDBNull first because GetDateTime throws
                        // on a database null.
                        var itm = new FailUnit()
                        {
                            Name = "Fail",
                            StateId = reader["STATE_ID"].ToString(),
                            Description = reader["DESCRIPTION"].ToString(),
                            FailType1 = reader["FAIL_TYPE_1"].ToString(),
                            FailType2 = reader["FAIL_TYPE_2"].ToString(),
                            CollectionOrder = int.TryParse(reader["COLLECTION_ORDER"].ToString(), out int col) ? col : null,
                            FailId = long.TryParse(reader["ID"].ToString(), out long id) ? id : null,
                            IdType = reader["ID_TYPE"].ToString(),
                            TestStepId = reader["TEST_STEP_ID"].ToString(),
                            FailTimeStamp = reader.IsDBNull(reader.GetOrdinal("FAIL_TIMESTAMP")) ? null : reader.GetDateTime(reader.GetOrdinal("FAIL_TIMESTAMP")),
                            Station = reader["STATION"].ToString(),
                            Hardware = reader["HARDWARE"].ToString(),
                            Resource = reader["RESOURCE"].ToString(),
                            SoftwareRevision = reader["SOFTWARE_REVISION"].ToString(),
                            DataCollector = reader["DATA_COLLECTOR"].ToString(),
                            SubstrateId = reader["SUBSTRATE_ID"].ToString(),
                            SubstrateType = reader["SUBSTRATE_TYPE"].ToString(),
                            TestId = long.TryParse(reader["TEST_ID"].ToString(), out long ti) ? ti : null
                        };

                        // Finish Item
                        itm.SetEndTime();
                        rtn.Values.Add(itm);
                    }

                    // Stamped once after the last row, so it follows every item's own SetEndTime
                    // call.
                    rtn.SetEndTime();
                    return rtn;

                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }
    }
}
