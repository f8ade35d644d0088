/*
 * Reads a page of rows from the test table into TestUnit items, built the same way as the fail
 * query. The Where template takes CustomWhere, and the Test template takes that clause plus order,
 * page and page size. The reader callback then maps each row. Execution failures are logged, then
 * either rethrown or turned into a null result by IgnoreThrow.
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
        /// Query the Test table using filter and settings
        /// </summary>
        /// <param name="settings"><see cref="QuerySettings"/> to use in query</param>
        /// <returns>Array of <see cref="TestUnit"/> found</returns>
        public async Task<ArrayResult<TestUnit>> QueryTest(QuerySettings settings)
        {
            // Get the Query
            var where = QuerySelector.Get("DefaultQueries", "Where", null, true);
            where = $"{where.Replace(":where", settings.CustomWhere)}";

            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "Test", new() {
                { ":where", where }, { ":order", settings.OrderBy },
                { ":pageNumber", $"{(settings.Page < 1 ? 1 : settings.Page)}" },
                { ":pageSize", $"{settings.ResultCount}" }
            }, false);

            // Create the return item
            var rtn = new ArrayResult<TestUnit>() { Name = "Test query" };

            // Execute the query
            try
            {
                // settings must be non-null, because CustomWhere, OrderBy, Page and ResultCount
                // are read above without null checks, outside the try. A Page below 1 is sent as
                // 1.
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // An empty result set gives an empty Values list.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        // ID and COLLECTION_ORDER become null when their text isn't a number.
                        // TEST_TIMESTAMP is checked with IsDBNull since GetDateTime throws on
                        // null, and PASS_FAIL is kept as text.
                        var itm = new TestUnit()
                        {
                            Name = "Test",
                            EquipmentService = reader["EQUIPMENT_SERVICE"].ToString(),
                            Id = long.TryParse(reader["ID"].ToString(), out long id) ? id : null,
                            TestTimeStamp = reader.IsDBNull(reader.GetOrdinal("TEST_TIMESTAMP")) ? null : reader.GetDateTime(reader.GetOrdinal("TEST_TIMESTAMP")),
                            PassFail = reader["PASS_FAIL"].ToString(),
                            IdType = reader["ID_TYPE"].ToString(),
                            StateId = reader["STATE_ID"].ToString(),
                            TestType = reader["TEST_TYPE"].ToString(),
                            CollectionOrder = int.TryParse(reader["COLLECTION_ORDER"].ToString(), out int col) ? col : null,
                            TestStepId = reader["TEST_STEP_ID"].ToString(),
                            Station = reader["STATION"].ToString(),
                            Hardware = reader["HARDWARE"].ToString(),
                            Resource = reader["RESOURCE"].ToString(),
                            SoftwareRevision = reader["SOFTWARE_REVISION"].ToString(),
                            DataCollector = reader["DATA_COLLECTOR"].ToString(),
                            SubstrateId = reader["SUBSTRATE_ID"].ToString(),
                            SubstrateType = reader["SUBSTRATE_TYPE"].ToString(),
                        };

                        // Finish Item
                        itm.SetEndTime();
                        // Each item is stamped before it is added, and the list is stamped once
                        // after the last row.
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
