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
            string qry1 = QuerySelector.Get("DefaultQueries", "OrderOperationFlow",
                                            new Dictionary<string, string>() { { ":jobId", order } }, true);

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
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var tmp = new OrderStep()
                            {
                                Job = reader["JOB"].ToString(),
                                StepIndex = int.TryParse(reader["PROCESS_STEP_ID"].ToString(), out int tmp1) ? tmp1 : (int?)null,
                                ProcessPlan = reader["PROCESS_PLAN"].ToString(),
                                ProcessGroup = reader["PROCESS_GROUP"].ToString(),
                                StepName = reader["DESCRIPTION_SHORT"].ToString(),
                                StepId = reader["PROCESS_STEP"].ToString(),
                                StepDescription = reader["DESCRIPTION_LONG"].ToString(),
                                RepeatCounter = int.TryParse(reader["STEP_REPEAT_COUNTER"].ToString(), out int tmp2) ? tmp2 : (int?)null,
                                SubsetCounter = int.TryParse(reader["SUBSET_COUNTER"].ToString(), out int tmp3) ? tmp3 : (int?)null,
                                IsOptionalStep = reader["MANDATORY"]?.ToString() == "N" ? true : false,
                                Equipment = reader["EQUIPMENT_LIST"].ToString(),
                                ProcessStart = reader.IsDBNull(reader.GetOrdinal("PROCESS_START")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_START")),
                                ProcessEnd = reader.IsDBNull(reader.GetOrdinal("PROCESS_END")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_END")),
                                QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int tmp4) ? tmp4 : (int?)null,
                                QtyCheckIn = int.TryParse(reader["QTY_CHECKIN"].ToString(), out int tmp5) ? tmp5 : (int?)null,
                                QtyProcessStart = int.TryParse(reader["QTY_PROCESS_START"].ToString(), out int tmp6) ? tmp6 : (int?)null,
                                QtyProcessEnd = int.TryParse(reader["QTY_PROCESS_END"].ToString(), out int tmp7) ? tmp7 : (int?)null,
                                QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int tmp8) ? tmp8 : (int?)null,
                                QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int tmp9) ? tmp9 : (int?)null,
                                QtyStartTotal = int.TryParse(reader["QTY_START_TOTAL"].ToString(), out int tmp10) ? tmp10 : (int?)null,
                                QtyYieldTotal = int.TryParse(reader["QTY_YIELD_TOTAL"].ToString(), out int tmp11) ? tmp11 : (int?)null,
                                UserStringId = reader["USER_STR_ID"].ToString(),
                                LockId = reader["LOCK_ID"].ToString(),
                                AttachId = reader["ATTACH_ID"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                                Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED"))
                            };
                            tmp.SetEndTime();
                            rtn.Values.Add(tmp);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, qry1);
                //Flow part
                string qry2 = QuerySelector.Get("DefaultQueries", "OrderStepMap",
                                                new Dictionary<string, string>() { { ":jobId", order } }, true);

                return await ExecuteMesQuery(async (cmd) =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var tmpFlow = new OrderStepFlow()
                            {
                                CurrentStep = (int.TryParse(reader["PROCESS_STEP_ID"].ToString(), out int tmp3)) ? tmp3 : -1,
                                NextStep = (int.TryParse(reader["NEXT_PROCESS_STEP"].ToString(), out int tmp4)) ? tmp4 : -1,
                                FlowType = Converters.StringToFlowType(reader["SUCCESSOR_TYPE"].ToString())
                            };

                            tmpFlow.SetEndTime();

                            flowBase.Values.Find(x => x.StepIndex == tmp3)?.Flow?.Add(tmpFlow);
                        }
                        rtn.SetEndTime();
                        return flowBase;
                    }
                }, qry2);
            }
            catch (Exception ex)
            {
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
            string qry = QuerySelector.Get("DefaultQueries", "OrderInventoryInfo",
                                           new Dictionary<string, string>() { { ":jobId", order } }, true);
            if (page == null)
            { page = new QueryPage(); }

            // 1) Count
            string countSql = "WITH INV AS ( " + qry + " ) SELECT COUNT(1) FROM INV " + whereSql;

            int totalCount;
            try
            {
                totalCount = await ExecuteMesQuery(async (cmd) =>
                {
                    //Parameter per call
                    foreach (var p in ps)
                    {
                        cmd.Parameters.Add(new OracleParameter(p.ParameterName, p.Value));
                    }

                    return Convert.ToInt32(await cmd.ExecuteScalarAsync(CancelToken));
                }, countSql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                { return (0, null); }
                else
                { throw; }
            }

            // 2) Page
            string pageSql = "WITH INV AS ( " + qry + " ) \r\n" +
                             "                              SELECT * FROM INV " + whereSql + " \r\n" +
                             "                              " + ((orderBy == null) ? "" : string.Format("ORDER BY {0}", orderBy)) + " \r\n" +
                             "                              OFFSET :off ROWS FETCH NEXT :psize ROWS ONLY";
            ps.Add(new OracleParameter(":off", (page.PageIndex - 1) * page.PageSize));
            ps.Add(new OracleParameter(":psize", page.PageSize));

            var orderList = new ArrayResult<OrderInventoryUnit>()
            {
                Name = "OrderInventoryUnit list query"
            };

            try
            {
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
                            var tmp = new OrderInventoryUnit()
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
                                RepeatCounter = int.TryParse(reader["STEP_REPEAT_COUNTER"].ToString(), out int tmp1) ? tmp1 : (int?)null,
                                QtyCheckIn = int.TryParse(reader["QTY_CHECKIN"].ToString(), out int tmp2) ? tmp2 : (int?)null,
                                QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int tmp3) ? tmp3 : (int?)null,
                                QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int tmp4) ? tmp4 : (int?)null,
                                QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int tmp5) ? tmp5 : (int?)null,
                                Result = Converters.ResArrayToUnitState(reader["QTY_CHECKIN"].ToString(), reader["QTY_FAIL"].ToString(), reader["QTY_YIELD"].ToString(), reader["QTY_LOSS"].ToString()),
                                UserStringId = reader["USER_STR_DESCRIPT"].ToString(),
                                LockId = reader["LOCK_DESCRIPT"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                                Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED"))
                            };
                            if (!string.IsNullOrWhiteSpace(tmp.LockId) && tmp.LockId != "0")
                            {
                                tmp.LockInfo = new LockInfoShort()
                                {
                                    Name = "Unit LockInfo",
                                    Id = tmp.LockId,
                                    StepId = reader["LOCK_STEP_ID"].ToString(),
                                    Operator = reader["LOCK_OPERATOR"].ToString(),
                                    Comment = reader["LOCK_COMMENT"].ToString(),
                                    Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED"))
                                };
                                tmp.LockInfo?.SetEndTime();
                            }

                            tmp.SetEndTime();
                            rtn.Add(tmp);
                        }

                        return rtn;
                    }
                }, pageSql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                { return (0, null); }
                else
                { throw; }
            }

            orderList.SetEndTime();
            return (totalCount, orderList);


        }
    }
}
