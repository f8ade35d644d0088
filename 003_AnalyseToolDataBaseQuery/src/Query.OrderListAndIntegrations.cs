/*
 * Reads order data from the MES and product analysis databases and maps each row into OrderInfo,
 * OrderIntegration or OrderLog objects. Every public method takes its SQL text from QuerySelector
 * under the "DefaultQueries" group and hands a callback to ExecuteMesQuery or
 * ExecuteProductAnalyseQuery. That callback reads the rows with the shared CancelToken and fills
 * an ArrayResult. The paged order query runs twice over the same base SELECT, wrapped as JOBS:
 * first a count that uses only the filter parameters, then the page itself once the offset and
 * size parameters have been added, so these steps must stay in that order. Failures inside each
 * query call are sent to DebugTerminal, and DebugTerminal.IgnoreThrow decides whether they are
 * rethrown or turned into an empty or null result.
 */
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Provides methods for querying MES and product analysis data.
    /// </summary>
    public partial class Query
    {
        #region Normal operations

        /// <summary>
        /// Retrieve the orederInfo of every job that matches the provided filter.
        /// </summary>
        /// <param name="filters">Collection of filters</param>
        /// <param name="page">Query result position</param>
        /// <param name="orderBy">Query result order</param>
        /// <param name="queryID">Where to search</param>
        /// <returns>Count, OrderIInfo collection array</returns>
        public async Task<(int Count, ArrayResult<OrderInfo> List)> GetOrderInfoPageAsync(
            IEnumerable<QueryFilter> filters = null,
            QueryPage page = null,
            QueryOrder orderBy = null,
            QueryLocator queryID = QueryLocator.All)
        {
            // Compose filter portion of select statement
            List<OracleParameter> queryParameters;
            // filterClause stays null when no filters are given; string concatenation treats null
            // as empty text, so both the count and the page SQL then end at "FROM JOBS" with no
            // filter text after it.
            string filterClause = null;
            // An empty parameter list is still created when there are no filters, because the
            // paging parameters are appended to this same list later; otherwise BuildWhere
            // supplies both the clause and the parameters its placeholders need.
            if (filters == null) queryParameters = new List<OracleParameter>();
            else (filterClause, queryParameters) = BuildWhere(filters);

            // combine where clause
            string sql;
            // Choose the base SELECT by where to search; its text becomes the JOBS common table
            // expression that both the count query and the page query read from.
            switch (queryID)
            {
                // Online searches read the "OrderInfoOnline" query text.
                case QueryLocator.Online:
                    sql = QuerySelector.Get("DefaultQueries",
                        "OrderInfoOnline", null, true);
                    break;

                // History and Offline fall through to the same "OrderInfoHistory" query, so both
                // locators give identical results.
                case QueryLocator.History:
                case QueryLocator.Offline:
                    sql = QuerySelector.Get("DefaultQueries",
                        "OrderInfoHistory", null, true);
                    break;

                // default shares this branch with None and All, so any QueryLocator value not
                // listed above also reads "OrderInfoBaseJoin".
                default:
                case QueryLocator.None:
                case QueryLocator.All:
                    sql = QuerySelector.Get("DefaultQueries",
                        "OrderInfoBaseJoin", null, true);
                    break;
            }

            // ********* NOTE *********** //
            // each module must have a fall back for page selection to avoid
            // one clause overriding another.
            // The reason for this is that pages will adjust the sql statement
            // AFTER this location.
            if (page == null) page = new QueryPage();

            // Compose page total count sql
            var countSql = "WITH JOBS AS ( " + sql + " ) " +
                            "SELECT COUNT(1) " +
                            "FROM JOBS " + filterClause;

            // Compose sql statement for page
            var pageSql = "WITH JOBS AS ( " + sql + " ) " +
                              "SELECT * " +
                              "FROM JOBS " + filterClause + " " +
                              (orderBy == null
                                  ? ""
                                  : string.Format("ORDER BY {0}", orderBy)) + " " +
                              $"OFFSET :off ROWS FETCH NEXT :psize ROWS ONLY";

            // Get total count for page selection
            int? totalCount;
            // The count runs first, against countSql, while queryParameters still holds only the
            // filter parameters; countSql has no :off or :psize placeholders, so the paging
            // parameters must not be added before this call.
            try
            {
                // The integer the callback returns becomes totalCount, the number of matching jobs
                // across all pages rather than the size of the page returned below.
                totalCount = await ExecuteMesQuery(
                    async (cmd) =>
                    {
                        // New OracleParameter objects are built from each stored name and value
                        // for this command; the same list is bound again, with the paging entries
                        // added, for the page query.
                        foreach (var p in queryParameters)
                            cmd.Parameters.Add(
                                new OracleParameter(p.ParameterName,
                                    p.Value));

                        // COUNT(1) yields a single scalar, which Convert.ToInt32 turns into an
                        // int; for example, 57 matching jobs give 57.
                        return Convert.ToInt32(
                            await cmd.ExecuteScalarAsync(CancelToken));
                    },
                    countSql);
            }
            catch (Exception err)
            {
                // A failed count stops the method here, so the page query never runs.
                DebugTerminal.Send("QueryException : " + err.Message);

                // With IgnoreThrow set, the caller gets a zero count and a null list instead of an
                // exception, so callers must check the list for null as well as the count for
                // zero.
                if (DebugTerminal.IgnoreThrow) return (0, null);
                else throw;
            }



            // add paging statement
            queryParameters.Add(new OracleParameter(":off",
                (page.PageIndex - 1) * page.PageSize));
            // Together with :off added just above, this selects one page. OFFSET skips (PageIndex
            // - 1) * PageSize rows and FETCH NEXT takes PageSize rows, so PageIndex 3 with
            // PageSize 20 skips 40 rows and returns rows 41 to 60 of the filtered JOBS set.
            queryParameters.Add(new OracleParameter(":psize",
                page.PageSize));

            // Prepare results list
            var orderList = new ArrayResult<OrderInfo>() { Name = "OrderInfo list query" };

            // Execute SQL statement
            try
            {

                // pageSql adds ORDER BY, using orderBy's string form, only when orderBy is given;
                // without it the row order that the offset counts through is left to the database.
                orderList.Values = await ExecuteMesQuery(
                    async (cmd) =>
                    {

                        // At this point the list holds the filter parameters plus :off and :psize,
                        // which matches the placeholders in pageSql.
                        foreach (var p in queryParameters)
                            cmd.Parameters.Add(
                                new OracleParameter(p.ParameterName,
                                    p.Value));

                        //Execute query
                        var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        // The try/finally disposes the reader even when mapping a row throws, for
                        // example when a column named below is missing from the chosen base query.
                        try
                        {
                            // Create new order list
                            var orderInfoList = new List<OrderInfo>();

                            // Iterate result
                            while (await reader.ReadAsync(CancelToken))
                            {

                                // convert results to OrderInfo
                                var order = new OrderInfo()
                                {
                                    Job = reader["JOB"].ToString(),
                                    JobType = reader["JOB_TYPE"].ToString(),
                                    OrderNumber = reader["ORDER_NUMBER"].ToString(),
                                    Material = reader["PRODUCT_DEFINITION"].ToString(),
                                    MaterialType = reader["PRODUCT_TYPE"].ToString(),
                                    MaterialGroup = reader["PRODUCT_GROUP"].ToString(),
                                    MaterialVersion = reader["PRODUCT_VERSION"].ToString(),
                                    PPlan = reader["PPLAN_NAME"].ToString(),
                                    PPlanVersion = reader["PPLAN_VERSION"].ToString(),
                                    PPlanReleased = reader.IsDBNull(
                                        reader.GetOrdinal("PPLAN_RELEASED"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("PPLAN_RELEASED")),
                                    PPlanComplete = reader["PPLAN_COMPLETE"].ToString() == "Y",
                                    HistoryUpdated = reader.IsDBNull(
                                        reader.GetOrdinal("HISTORY_UPDATED"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("HISTORY_UPDATED")),
                                    Terminated = reader.IsDBNull(
                                        reader.GetOrdinal("TERMINATED"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("TERMINATED")),
                                    ProductionArea = reader["PRODUCTION_AREA"].ToString(),
                                    Priority = reader["PRIORITY"].ToString(),
                                    UserComment = reader["USER_COMMENT"].ToString(),
                                    CreationComplete = reader.IsDBNull(
                                        reader.GetOrdinal("CREATION_COMPLETE"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("CREATION_COMPLETE")),
                                    TargetStart = reader.IsDBNull(
                                        reader.GetOrdinal("TARGET_START"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("TARGET_START")),
                                    TargetEnd = reader.IsDBNull(
                                        reader.GetOrdinal("TARGET_END"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("TARGET_END")),
                                    ProcessStart = reader.IsDBNull(
                                        reader.GetOrdinal("PROCESS_START"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("PROCESS_START")),
                                    ProcessEnd = reader.IsDBNull(
                                        reader.GetOrdinal("PROCESS_END"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("PROCESS_END")),
                                    QtyTotal = int.TryParse(
                                        reader["QTY_TOTAL"].ToString(), out var qtyTotal)
                                        ? qtyTotal : (int?)null,
                                    QtyStarted = int.TryParse(
                                        reader["QTY_STARTED"].ToString(), out var qtyStarted)
                                        ? qtyStarted : (int?)null,
                                    QtyYield = int.TryParse(
                                        reader["QTY_YIELD"].ToString(), out var qtyYield)
                                        ? qtyYield : (int?)null,
                                    QtyLoss = int.TryParse(
                                        reader["QTY_LOSS"].ToString(), out var qtyLoss)
                                        ? qtyLoss : (int?)null,
                                    QtyRemoved = int.TryParse(
                                        reader["QTY_REMOVED"].ToString(), out var qtyRemoved)
                                        ? qtyRemoved : (int?)null,
                                    QtyReceived = int.TryParse(
                                        reader["QTY_RECEIVED"].ToString(), out var qtyReceived)
                                        ? qtyReceived : (int?)null,
                                    QtyYieldTotal = int.TryParse(
                                        reader["QTY_YIELD_TOTAL"].ToString(), out var qtyYieldTotal)
                                        ? qtyYieldTotal : (int?)null,
                                    QtyYieldTarget = int.TryParse(
                                        reader["QTY_YIELD_TARGET"].ToString(), out var qtyYieldTarget)
                                        ? qtyYieldTarget : (int?)null,
                                    LockId = reader["LOCK_DESCRIPT"].ToString(),
                                    Created = reader.IsDBNull(
                                        reader.GetOrdinal("CREATED"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("CREATED")),
                                    Updated = reader.IsDBNull(
                                        reader.GetOrdinal("UPDATED"))
                                        ? (DateTime?)null
                                        : reader.GetDateTime(
                                            reader.GetOrdinal("UPDATED")),
                                    IsHistory = bool.TryParse(
                                        reader["IS_HISTORY"].ToString(), out var isHistory) && isHistory

                                };
                                // Before this call each row is mapped by fixed rules. Nullable
                                // date columns become null on DBNull. Quantity columns go through
                                // int.TryParse of their text, so "12" gives 12, while DBNull
                                // (empty text) or "12.5" gives null. PPLAN_COMPLETE is true only
                                // for exactly "Y". IS_HISTORY is true only for text that
                                // bool.TryParse reads as true, such as "True", so "Y" or "1" gives
                                // false. SetEndTime is then called on the finished record.
                                order.SetEndTime();

                                // add to list
                                orderInfoList.Add(order);
                            }

                            // The list built here becomes orderList.Values once ExecuteMesQuery
                            // returns it.
                            return orderInfoList;
                        }
                        finally
                        {
                            // The reader is disposed here on both the success path and the failure
                            // path.
                            reader?.Dispose();
                        }
                    },
                    pageSql
                );

            }
            catch (Exception err)
            {
                // Failures of the page query are reported the same way; the count already obtained
                // is discarded when IgnoreThrow returns (0, null).
                DebugTerminal.Send("QueryException : " + err.Message);

                if (DebugTerminal.IgnoreThrow) return (0, null);
                else throw;

            }

            // Cascade page end
            orderList.SetEndTime();
            // A null count is reported as 0; the list is returned even when the page holds no
            // rows.
            return (totalCount ?? 0, orderList);

        }



        /// <summary>
        /// Retrieves all material integrations for the specified order.
        /// </summary>
        /// <param name="order">Order number</param>
        /// <returns>List of material integration belonging to the order.</returns>
        public async Task<ArrayResult<OrderIntegration>> GetOrderAllIntegrations(string order)
        {
            // Compose sql statement
            var sql = QuerySelector.Get("DefaultQueries", "OrderAllIntegrations",
                new Dictionary<string, string>()
                {
                    {":jobId",order}
                }
                , true);


            // Prepare results list
            var rtn = new ArrayResult<OrderIntegration>() { Name = "OrderAllIntegrations query" };

            // The job number is handed to QuerySelector keyed by its ":jobId" placeholder, and the
            // rows are read through ExecuteMesQuery.
            try
            {

                // Execute SQL statement
                return await ExecuteMesQuery<ArrayResult<OrderIntegration>>(
                    async (cmd) =>
                    {

                        // Execute sql statement
                        var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        // Rows are added straight to rtn.Values, so this relies on ArrayResult
                        // creating its own Values list, unlike the page query, which assigns a new
                        // list.
                        try
                        {
                            // Iterate result
                            while (await reader.ReadAsync(CancelToken))
                            {

                                // convert results to OrderIntegration
                                var integration = new OrderIntegration() { Name = "OrderIntegration" };

                                // Text columns are read with ToString, so a DBNull value becomes
                                // an empty string rather than null.
                                integration.Job = reader["JOB"].ToString();
                                integration.ProcessStep = reader["PROCESS_STEP"].ToString();
                                integration.ProcessStepId = reader["PROCESS_STEP_ID"].ToString();
                                integration.Material = reader["PART_NUMBER"].ToString();
                                integration.MaterialType = reader["PART_TYPE"].ToString();
                                integration.MaterialGroup = reader["PART_GROUP"].ToString();
                                integration.MaterialName = reader["PART_NAME"].ToString();
                                // PART_QTY_DOUBLE is parsed as a double from its text using the
                                // current culture; DBNull or unparseable text gives 0 rather than
                                // null, so a missing quantity looks the same as a zero quantity.
                                integration.Qty = double.TryParse(reader["PART_QTY_DOUBLE"].ToString(), out var qty) ? qty : 0d;
                                // SetEndTime is called on each integration once its fields are
                                // filled, and on rtn after the last row.
                                integration.SetEndTime();

                                // add to list
                                rtn.Values.Add(integration);
                            }
                            rtn.SetEndTime();
                            // The rtn instance created outside the callback is returned through
                            // ExecuteMesQuery; when there are no rows it comes back without
                            // values, not as null.
                            return rtn;
                        }
                        finally
                        {
                            reader?.Dispose();
                        }
                    }, sql);
            }
            catch (Exception err)
            {
                DebugTerminal.Send("QueryException : " + err.Message);
                // A null return means the query failed while IgnoreThrow was set, whereas an empty
                // result means the order has no integrations.
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }

        /// <summary>
        /// Retrieves all material integrations for the specified process step
        /// for the specified order.
        /// </summary>
        /// <param name="order">Order number</param>
        /// <param name="step">Process step name</param>
        /// <param name="stepId">Process step  identifier</param>
        /// <returns>List of material integration belonging to the order.</returns>
        public async Task<ArrayResult<OrderIntegration>>
            GetOrderStepIntegrations(string order, string step, string stepId)
        {
            // Compose sql statement
            var sql = QuerySelector.Get("DefaultQueries", "OrderStepIntegrations",
                new Dictionary<string, string>()
                {
                    { ":jobId", order },
                    { ":stepName", step },
                    { ":stepId", stepId }
                }
                , true);
            // Prepare results list
            var rtn = new ArrayResult<OrderIntegration>() { Name = "OrderStepIntegrations query" };

            // Same flow as GetOrderAllIntegrations, but QuerySelector also receives the step name
            // and step identifier under ":stepName" and ":stepId", alongside ":jobId".
            try
            {

                // Execute SQL statement
                return await ExecuteMesQuery<ArrayResult<OrderIntegration>>(
                    async (cmd) =>
                    {
                        var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        try
                        {
                            // Iterate result
                            while (await reader.ReadAsync(CancelToken))
                            {

                                // convert results to OrderIntegration
                                var integration = new OrderIntegration() { Name = "OrderIntegration" };

                                // Text columns become empty strings on DBNull, as in the other
                                // integration queries.
                                integration.Job = reader["JOB"].ToString();
                                integration.ProcessStep = reader["PROCESS_STEP"].ToString();
                                integration.ProcessStepId = reader["PROCESS_STEP_ID"].ToString();
                                integration.Material = reader["PART_NUMBER"].ToString();
                                integration.MaterialType = reader["PART_TYPE"].ToString();
                                integration.MaterialGroup = reader["PART_GROUP"].ToString();
                                integration.MaterialName = reader["PART_NAME"].ToString();
                                // The same quantity rule applies here: a null or unparseable value
                                // becomes 0.
                                integration.Qty = double.TryParse(reader["PART_QTY_DOUBLE"].ToString(), out var qty) ? qty : 0d;
                                integration.SetEndTime();

                                // add to list
                                rtn.Values.Add(integration);
                            }
                            // SetEndTime on rtn follows the last row, so it is also called when
                            // the step has no integrations.
                            rtn.SetEndTime();
                            return rtn;
                        }
                        finally
                        {
                            reader?.Dispose();
                        }
                    }, sql);
            }
            catch (Exception err)
            {
                DebugTerminal.Send("QueryException : " + err.Message);
                // Here too, null signals a suppressed failure, not an empty step.
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }

        /// <summary>
        /// Retrieves all log refrences for the order.
        /// </summary>
        /// <param name="order">Order number</param>
        /// <returns>List of logs refrences belonging to the order.</returns>
        public async Task<ArrayResult<OrderLog>> GetOrderLog(string order)
        {
            // Compose sql statement
            var sql = QuerySelector.Get("DefaultQueries", "OrderLog",
                new Dictionary<string, string>()
                {
                    {":jobId",order}
                }
                , true);


            // Prepare results list
            var rtn = new ArrayResult<OrderLog>() { Name = "OrderLog query" };

            // The "OrderLog" query receives the job number under ":jobId" and runs through
            // ExecuteMesQuery; each row becomes one OrderLog.
            try
            {

                // Execute SQL statement
                return await ExecuteMesQuery<ArrayResult<OrderLog>>(
                    async (cmd) =>
                    {

                        // Execute sql statement
                        var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        try
                        {
                            // Iterate result
                            while (await reader.ReadAsync(CancelToken))
                            {

                                // convert results to OrderLog
                                var log = new OrderLog() { Name = "OrderLog" };

                                // Text columns such as JOB, TRANSACTION_TYPE and OPERATOR become
                                // empty strings when the column is DBNull.
                                log.Job = reader["JOB"].ToString();
                                log.Transaction = reader["TRANSACTION_TYPE"].ToString();
                                log.Comment = reader["USER_COMMENT"].ToString();
                                log.Operator = reader["OPERATOR"].ToString();
                                // CREATED is read as a date only when it is not DBNull, so a log
                                // entry without a creation time keeps Created null.
                                log.Created = reader.IsDBNull(
                                            reader.GetOrdinal("CREATED"))
                                            ? (DateTime?)null
                                            : reader.GetDateTime(
                                                reader.GetOrdinal("CREATED"));
                                log.Log = reader["LOG_TEXT"].ToString();
                                // SetEndTime is called per log entry once all its fields are set,
                                // and on rtn after the loop.
                                log.SetEndTime();

                                // add to list
                                rtn.Values.Add(log);
                            }
                            rtn.SetEndTime();
                            return rtn;
                        }
                        finally
                        {
                            reader?.Dispose();
                        }
                    }, sql);
            }
            catch (Exception err)
            {
                DebugTerminal.Send("QueryException : " + err.Message);
                // As in the other lookups, null means a suppressed failure, while an empty result
                // means no logs were found.
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }
        #endregion

        /// <summary>
        /// Retrieve the bill of materials for a product,
        /// for components at the specified work centers
        /// </summary>
        /// <param name="material">The product material</param>
        /// <param name="workCenters">An arrau of work center names, for 
        /// components to be returned</param>
        /// <returns>An array of order integrations</returns>
        public async Task<ArrayResult<OrderIntegration>> GetOrderBomIntegrations(string material, string[] workCenters)
        {
            // Compose sql statement
            var sql = QuerySelector.Get("DefaultQueries",
                "OrderBomIntegrations",
                new Dictionary<string, string>()
                    {
                        { ":material",  "'" + material?.Replace("'", "''") + "'"},
                        { ":workcenter",  "'" + string.Join("','", workCenters.Select(w => w?.Replace("'", "''"))) + "'"},
                    }
                , false);

            // Prepare results list
            var rtn = new ArrayResult<OrderIntegration>() { Name = "OrderAllIntegrations query" };

            // Unlike the other queries, the replacement values above are finished SQL string
            // literals: single quotes are doubled and each value is wrapped in quotes. So material
            // AB'C becomes 'AB''C', work centers A and B become 'A','B', a null material or an
            // empty array gives '', and a null center gives an empty '' entry. They are built
            // before this try, so a null workCenters array makes Select throw before DebugTerminal
            // can report it.
            try
            {

                // Execute SQL statement
                return await ExecuteProductAnalyseQuery<ArrayResult<OrderIntegration>>(
                    async (cmd) =>
                    {

                        // Execute sql statement
                        var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        // These rows come through ExecuteProductAnalyseQuery rather than the
                        // ExecuteMesQuery used by the other lookups.
                        try
                        {
                            // Iterate result
                            while (await reader.ReadAsync(CancelToken))
                            {

                                // convert results to OrderIntegration
                                var integration = new OrderIntegration() { Name = "OrderIntegration" };

                                // Job and ProcessStepId are not set here, because this query is
                                // keyed by material and work centers rather than by a job.
                                integration.ProcessStep = reader["PROCESS_STEP"].ToString();
                                integration.Material = reader["PART_NUMBER"].ToString();
                                integration.MaterialType = reader["PART_TYPE"].ToString();
                                integration.MaterialGroup = reader["PART_GROUP"].ToString();
                                integration.MaterialName = reader["PART_NAME"].ToString();
                                // The same quantity rule applies: a null or unparseable
                                // PART_QTY_DOUBLE becomes 0.
                                integration.Qty = double.TryParse(reader["PART_QTY_DOUBLE"].ToString(), out var qty) ? qty : 0d;
                                integration.SetEndTime();

                                // add to list
                                rtn.Values.Add(integration);
                            }
                            // SetEndTime on rtn runs after the last row, even when no components
                            // match.
                            rtn.SetEndTime();
                            return rtn;
                        }
                        finally
                        {
                            reader?.Dispose();
                        }
                    }, sql);
            }
            catch (Exception err)
            {
                DebugTerminal.Send("QueryException : " + err.Message);
                // A null result means the query failed with IgnoreThrow set; an empty result means
                // no components matched.
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }
    }

}
