/*
 * Loads the inventory rows of one order through the OrderInventoryInfoEvaMatch templates, using
 * the same row mapping as GetOrderInventory. The order is quoted for SQL and CustomWhere is
 * appended, and a positive ResultCount swaps in the paged template. Each row becomes an
 * OrderInventoryUnit, with a lock record when it is locked. Unlike the plain inventory lookup, it
 * sets no InitialCount.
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
        /// Search only for Wip with corresponding EVA's
        /// </summary>
        /// <param name="order">Order to use as filter</param>
        /// <param name="settings"><see cref="QuerySettings"/> to use in query</param>
        /// <returns>Array of <see cref="OrderInventoryUnit"/> found with EVA's</returns>
        public async Task<ArrayResult<OrderInventoryUnit>> GetOrderInventoryEvaMatch(string order, QuerySettings settings = null)
        {
            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "OrderInventoryInfoEvaMatch", new() { { ":jobId", $"'{order?.Replace("'", "''")}' {settings?.CustomWhere}" }, { ":order", settings?.OrderBy ?? "CREATED" } }, false);

            // Check if this query has custom filters
            if (settings?.ResultCount > 0)
            {
                // Reached only when settings is non-null with a positive ResultCount, and a Page
                // below 1 is sent as 1. Single quotes in the order are doubled before the
                // CustomWhere text is appended, so A'B becomes 'A''B'.
                query = QuerySelector.Get("DefaultQueries", "OrderInventoryInfoEvaMatchTest", new()
                {
                    { ":jobId", $"'{order?.Replace("'", "''")}' {settings.CustomWhere}" },
                    { ":order", settings?.OrderBy ?? "CREATED" },
                    { ":pageNumber", $"{(settings.Page < 1 ? 1 : settings.Page)}" },
                    { ":pageSize", $"{settings.ResultCount}" },
                }, false);
            }

            // Create the return item
            var rtn = new ArrayResult<OrderInventoryUnit>() { Name = "Order Inventory EVA Match" };

            // Execute the query
            try
            {
                // The value returned by ExecuteMesQuery is handed back unchanged, and the callback
                // builds it from the reader.
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Each row read becomes one unit, and every read observes CancelToken.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        // Numeric columns use TryParse on their text and dates use IsDBNull, so a
                        // null column yields a null property instead of an exception.
                        var itm = new OrderInventoryUnit()
                        {
                            Name = "OrderInventoryUnit",
                            Job = reader["JOB"].ToString(),
                            Equipment = reader["EQUIPMENT"].ToString(),
                            SubDevice = reader["SUB_DEVICE"].ToString(),
                            UnitId = reader["UNIT_ID_IN"].ToString(),
                            UnitIdType = reader["UNIT_ID_IN_TYPE"].ToString(),
                            ProcessStepId = reader["PROCESS_STEP_ID"].ToString(),
                            ProcessStep = reader["PROCESS_STEP"].ToString(),
                            SubsetId = reader["SUBSET_ID_L"].ToString(),
                            RepeatCounter = int.TryParse(reader["STEP_REPEAT_COUNTER"].ToString(), out int repeatCounter) ? repeatCounter : null,
                            QtyCheckIn = int.TryParse(reader["QTY_CHECKIN"].ToString(), out int qtyCheckIn) ? qtyCheckIn : null,
                            QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int qtyFail) ? qtyFail : null,
                            QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int qtyYield) ? qtyYield : null,
                            QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int qtyLoss) ? qtyLoss : null,
                            UserStringId = reader["USER_STR_DESCRIPT"].ToString(),
                            LockId = reader["LOCK_DESCRIPT"].ToString(),
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                            Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? null : reader.GetDateTime(reader.GetOrdinal("UPDATED")),
                        };

                        // Check if this item has lock info
                        if (!string.IsNullOrWhiteSpace(itm.LockId) && itm.LockId != "0")
                        {
                            // Created only for a LockId that is neither blank nor "0". The
                            // LOCK_STEP_ID, LOCK_OPERATOR, LOCK_COMMENT and LOCK_CREATED columns
                            // are read only here.
                            itm.LockInfo = new LockInfoShort()
                            {
                                Name = "Order LockInfo",
                                Id = itm.LockId,
                                StepId = reader["LOCK_STEP_ID"].ToString(),
                                Operator = reader["LOCK_OPERATOR"].ToString(),
                                Comment = reader["LOCK_COMMENT"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED"))
                            };

                            // Finish Item
                            itm.LockInfo.SetEndTime();
                        }

                        // Finish Item
                        itm.SetEndTime();
                        // Rows are appended in reader order, so the template's :order value
                        // (CREATED by default) decides the list order.
                        rtn.Values.Add(itm);
                    }

                    // Stamped after the loop, also when no row matched.
                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }
    }
}
