/*
 * Reads an order's data from the MES database through ExecuteMesQuery, each time loading SQL text
 * from QuerySelector with the order name put in for :jobId. GetOrderOperationFlow runs two queries
 * one after the other: the first builds one OrderStep per row, and the second reads step-to-step
 * links and attaches each link to the step whose StepIndex matches. GetOrderInventoryPageAsync
 * wraps the inventory query in a WITH clause twice, first to count the rows that pass the optional
 * filters and then to fetch one page with OFFSET/FETCH. Both queries of that method bind the same
 * filter parameters. Any exception is sent to DebugTerminal and then either rethrown or turned
 * into a null result, depending on DebugTerminal.IgnoreThrow.
 */
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Class for common Queries
    /// </summary>
    public partial class Query
    {
        /// <summary>
        /// Return the complete route of a order with all operations and datas
        /// </summary>
        /// <param name="order">Name of the order</param>
        /// <returns>Returns an object of OrderStep</returns>
        public async Task<ArrayResult<OrderStep>> GetOrderOperationFlow(string order)
        {
            //Load queries
            string flowQuery = QuerySelector.Get("DefaultQueries", "OrderOperationFlow",
                                            new Dictionary<string, string>() { { ":jobId", order } }, true);

            // The first query's lambda fills and returns this object, and the second lambda calls
            // SetEndTime on it again once the flow links are attached.
            var rtn = new ArrayResult<OrderStep>()
            {
                Name = "OrderOperationFlow query"
            };
            //Exec and Repeat
            try
            {
                //Information part
                var flowBase = await ExecuteMesQuery(async (cmd) =>
                {
                    // The using block disposes the reader when the lambda ends, whether it ends
                    // normally or by an exception.
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            // Integer columns are read as text and run through TryParse, so a
                            // DBNull value (whose text is empty) or non-numeric text becomes null
                            // instead of throwing. For example, an empty STEP_REPEAT_COUNTER gives
                            // RepeatCounter = null. A step counts as optional only when MANDATORY
                            // is exactly "N"; any other value counts as mandatory. Date columns
                            // are checked with IsDBNull first because GetDateTime cannot read a
                            // null column.
                            var step = new OrderStep()
                            {
                                Job = reader["JOB"].ToString(),
                                StepIndex = int.TryParse(reader["PROCESS_STEP_ID"].ToString(), out int stepIndex) ? stepIndex : (int?)null,
                                ProcessPlan = reader["PROCESS_PLAN"].ToString(),
                                ProcessGroup = reader["PROCESS_GROUP"].ToString(),
                                StepName = reader["DESCRIPTION_SHORT"].ToString(),
                                StepId = reader["PROCESS_STEP"].ToString(),
                                StepDescription = reader["DESCRIPTION_LONG"].ToString(),
                                RepeatCounter = int.TryParse(reader["STEP_REPEAT_COUNTER"].ToString(), out int repeatCounter) ? repeatCounter : (int?)null,
                                SubsetCounter = int.TryParse(reader["SUBSET_COUNTER"].ToString(), out int subsetCounter) ? subsetCounter : (int?)null,
                                IsOptionalStep = reader["MANDATORY"]?.ToString() == "N" ? true : false,
                                Equipment = reader["EQUIPMENT_LIST"].ToString(),
                                ProcessStart = reader.IsDBNull(reader.GetOrdinal("PROCESS_START")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_START")),
                                ProcessEnd = reader.IsDBNull(reader.GetOrdinal("PROCESS_END")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_END")),
                                QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int qtyYield) ? qtyYield : (int?)null,
                                QtyCheckIn = int.TryParse(reader["QTY_CHECKIN"].ToString(), out int qtyCheckIn) ? qtyCheckIn : (int?)null,
                                QtyProcessStart = int.TryParse(reader["QTY_PROCESS_START"].ToString(), out int qtyProcessStart) ? qtyProcessStart : (int?)null,
                                QtyProcessEnd = int.TryParse(reader["QTY_PROCESS_END"].ToString(), out int qtyProcessEnd) ? qtyProcessEnd : (int?)null,
                                QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int qtyLoss) ? qtyLoss : (int?)null,
                                QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int qtyFail) ? qtyFail : (int?)null,
                                QtyStartTotal = int.TryParse(reader["QTY_START_TOTAL"].ToString(), out int qtyStartTotal) ? qtyStartTotal : (int?)null,
                                QtyYieldTotal = int.TryParse(reader["QTY_YIELD_TOTAL"].ToString(), out int qtyYieldTotal) ? qtyYieldTotal : (int?)null,
                                UserStringId = reader["USER_STR_ID"].ToString(),
                                LockId = reader["LOCK_ID"].ToString(),
                                AttachId = reader["ATTACH_ID"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                                Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED"))
                            };
                            step.SetEndTime();
                            rtn.Values.Add(step);
                        }
                        // Runs after the read loop, so a valid result with an empty Values list
                        // still comes back when the order has no steps.
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, flowQuery);
                //Flow part
                string stepMapQuery = QuerySelector.Get("DefaultQueries", "OrderStepMap",
                                                new Dictionary<string, string>() { { ":jobId", order } }, true);

                // The step-map query runs only after the step list above is complete, because each
                // link needs the steps to attach to; its return value is the method's result.
                return await ExecuteMesQuery(async (cmd) =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            // A step ID or next-step ID that cannot be parsed is stored as -1
                            // instead of null, unlike the nullable fields of OrderStep.
                            var stepFlow = new OrderStepFlow()
                            {
                                CurrentStep = (int.TryParse(reader["PROCESS_STEP_ID"].ToString(), out int currentStep)) ? currentStep : -1,
                                NextStep = (int.TryParse(reader["NEXT_PROCESS_STEP"].ToString(), out int nextStep)) ? nextStep : -1,
                                FlowType = Converters.StringToFlowType(reader["SUCCESSOR_TYPE"].ToString())
                            };

                            stepFlow.SetEndTime();

                            // Find returns only the first step whose StepIndex equals the parsed
                            // step ID, so steps that share an index get no link. If no step
                            // matches, or that step's Flow list is null, the ?. operators drop the
                            // link without an error.
                            flowBase.Values.Find(x => x.StepIndex == currentStep)?.Flow?.Add(stepFlow);
                        }
                        rtn.SetEndTime();
                        return flowBase;
                    }
                }, stepMapQuery);
            }
            catch (Exception ex)
            {
                // With IgnoreThrow set, the caller gets null instead of a partly filled result;
                // otherwise throw rethrows the exception and keeps its stack trace.
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                { return null; }
                else
                { throw; }
            }
        }
        /// <summary>
        /// Get the inventory of a specific order -> With Page options!
        /// </summary>
        /// <param name="order">Name of the order</param>
        /// <param name="filters">Enumerable of QueryFilter objects. UseAnalyseTool.DataBase.Query.Invariants.FilterColumnHandler to get the right values.</param>
        /// <param name="page">Page info with the length of the results. If left unchanged, the function will return all rows.</param>
        /// <param name="orderBy">Order the results by column</param>
        /// <returns>Tuple with Item1: int for the total row count and Item2: List containing the informations in OrderInventory</returns>
        public async Task<(int totalCount, ArrayResult<OrderInventoryUnit> result)> GetOrderInventoryPageAsync(string order,
                                                                                                                IEnumerable<QueryFilter> filters = null,
                                                                                                                QueryPage page = null,
                                                                                                                QueryOrder orderBy = null)
        {
            //Build filter conditions
            var (whereSql, ps) = (filters == null) ? (null, new List<OracleParameter>()) : BuildWhere(filters);
            //Load base query
            string inventoryQuery = QuerySelector.Get("DefaultQueries", "OrderInventoryInfo",
                                           new Dictionary<string, string>() { { ":jobId", order } }, true);
            // Giving the page a default value here lets the offset and size below always read from
            // a page object.
            if (page == null)
            { page = new QueryPage(); }

            // 1) Count
            string countSql = "WITH INV AS ( " + inventoryQuery + " ) SELECT COUNT(1) FROM INV " + whereSql;

            // The count runs on its own first, so the caller gets the total number of filtered
            // rows no matter which page is asked for.
            int totalCount;
            try
            {
                totalCount = await ExecuteMesQuery(async (cmd) =>
                {
                    //Parameter per call
                    foreach (var p in ps)
                    {
                        // Each command gets new parameter objects built from the name and value of
                        // each entry in ps, so the ps list can be used again when the page command
                        // is built.
                        cmd.Parameters.Add(new OracleParameter(p.ParameterName, p.Value));
                    }

                    // Convert.ToInt32 turns the numeric value Oracle returns for COUNT into an
                    // int.
                    return Convert.ToInt32(await cmd.ExecuteScalarAsync(CancelToken));
                }, countSql);
            }
            catch (Exception ex)
            {
                // Returning (0, null) here means the page query is never run after a failed count.
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                { return (0, null); }
                else
                { throw; }
            }

            // 2) Page
            string pageSql = "WITH INV AS ( " + inventoryQuery + " ) \r\n" +
                             "                              SELECT * FROM INV " + whereSql + " \r\n" +
                             "                              " + ((orderBy == null) ? "" : string.Format("ORDER BY {0}", orderBy)) + " \r\n" +
                             "                              OFFSET :off ROWS FETCH NEXT :psize ROWS ONLY";
            // The paging binds are added only after the count query is done, so the count command
            // does not bind :off or :psize. PageIndex is treated as 1-based: PageIndex 3 with
            // PageSize 50 gives an offset of (3 - 1) * 50 = 100, and the query then fetches the
            // next 50 rows. The ORDER BY text is the string form of orderBy. When orderBy is null
            // no ORDER BY is written, so the query itself sets no row order between pages.
            ps.Add(new OracleParameter(":off", (page.PageIndex - 1) * page.PageSize));
            ps.Add(new OracleParameter(":psize", page.PageSize));

            var orderList = new ArrayResult<OrderInventoryUnit>()
            {
                Name = "OrderInventoryUnit list query"
            };

            try
            {
                // The list returned by the lambda replaces orderList.Values, so Values holds only
                // the rows of this page.
                orderList.Values = await ExecuteMesQuery(async (cmd) =>
                {
                    //Parameter per call
                    foreach (var p in ps)
                    {
                        cmd.Parameters.Add(new OracleParameter(p.ParameterName, p.Value));
                    }

                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        var rtn = new List<OrderInventoryUnit>();

                        while (await reader.ReadAsync(CancelToken))
                        {
                            // Result is worked out from the raw text of the four quantity columns,
                            // not from the parsed nullable values set just above.
                            var unit = new OrderInventoryUnit()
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
                                RepeatCounter = int.TryParse(reader["STEP_REPEAT_COUNTER"].ToString(), out int repeatCounter) ? repeatCounter : (int?)null,
                                QtyCheckIn = int.TryParse(reader["QTY_CHECKIN"].ToString(), out int qtyCheckIn) ? qtyCheckIn : (int?)null,
                                QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int qtyFail) ? qtyFail : (int?)null,
                                QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int qtyYield) ? qtyYield : (int?)null,
                                QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int qtyLoss) ? qtyLoss : (int?)null,
                                Result = Converters.ResArrayToUnitState(reader["QTY_CHECKIN"].ToString(), reader["QTY_FAIL"].ToString(), reader["QTY_YIELD"].ToString(), reader["QTY_LOSS"].ToString()),
                                UserStringId = reader["USER_STR_DESCRIPT"].ToString(),
                                LockId = reader["LOCK_DESCRIPT"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                                Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED"))
                            };
                            // Lock details are read only when LOCK_DESCRIPT is neither blank nor
                            // "0"; otherwise LockInfo is left unset and the LOCK_* columns of that
                            // row are ignored.
                            if (!string.IsNullOrWhiteSpace(unit.LockId) && unit.LockId != "0")
                            {
                                unit.LockInfo = new LockInfoShort()
                                {
                                    Name = "Unit LockInfo",
                                    Id = unit.LockId,
                                    StepId = reader["LOCK_STEP_ID"].ToString(),
                                    Operator = reader["LOCK_OPERATOR"].ToString(),
                                    Comment = reader["LOCK_COMMENT"].ToString(),
                                    Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED"))
                                };
                                unit.LockInfo?.SetEndTime();
                            }

                            unit.SetEndTime();
                            rtn.Add(unit);
                        }

                        // The list is returned even when it is empty, which happens for a page
                        // past the last row.
                        return rtn;
                    }
                }, pageSql);
            }
            catch (Exception ex)
            {
                // As in the count step, IgnoreThrow gives (0, null), which drops the count that
                // was already read.
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                { return (0, null); }
                else
                { throw; }
            }

            // totalCount is the number of filtered rows across all pages, while orderList holds
            // only this page, so the caller can work out the number of pages from the two.
            orderList.SetEndTime();
            return (totalCount, orderList);


        }
    }
}
