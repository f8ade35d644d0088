/*
 * Holds the lookup queries of Query: order material, unit history, row counts, WIP and SAP
 * material details and material installations. It also holds a helper that turns QueryFilter
 * objects into a WHERE clause with Oracle parameters. The lookups fetch a named template from
 * QuerySelector with its placeholders filled, then pass a callback to ExecuteMesQuery or
 * ExecuteProductAnalyseQuery. That callback reads rows using the shared CancelToken and returns
 * the filled result. Failures are logged to DebugTerminal, then either rethrown or turned into a
 * default return according to IgnoreThrow.
 */
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Query controller
    /// </summary>
    public partial class Query
    {
        /// <summary>
        /// Token to control Query execution
        /// </summary>
        private CancellationToken CancelToken;

        /// <summary>
        /// Get the MES material value if the order
        /// </summary>
        /// <param name="order">Order string</param>
        /// <returns>Material value from the order</returns>
        public async Task<StringResult> GetOrderMaterial(string order)
        {
            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "OrderInfo", new() { { ":jobId", order } });

            // Create the return item
            var rtn = new StringResult() { Name = "Order material query" };

            // Execute the query
            try
            {
                // The value ExecuteMesQuery returns is handed back unchanged, and the callback
                // builds it from the StringResult created above.
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Only the first row is used. When the query returns none, Value stays as the
                    // new StringResult left it, and the object is still stamped and returned
                    // rather than null.
                    if (await reader.ReadAsync(CancelToken))
                        rtn.Value = reader["MATERIAL"].ToString();

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }

        /// <summary>
        /// Creates a collection of OrderUnitHistory based on the provided source collection.
        /// </summary>
        /// <param name="unitId">Unit ID to use as filter</param>
        /// <returns>ArrayResult of OrderUnitHistory objects.</returns>
        public async Task<ArrayResult<OrderUnitHistory>> GetOrderUnitHistory(string unitId)
        {
            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "OrderUnitHistory", new() { { ":unitId", unitId } });

            // Create the return item
            var rtn = new ArrayResult<OrderUnitHistory>() { Name = "Order unit history query" };

            // Execute the query
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Every returned row becomes one OrderUnitHistory, and no rows give an empty
                    // Values list, not null.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        // A single int, val, is reused for the four counters; each TryParse
                        // overwrites it, and a column whose text isn't an integer (a database null
                        // prints as empty) yields null. IsHistory uses bool.TryParse, which
                        // accepts only "True" or "False" in any letter case, so a stored 1 or Y
                        // reads as false.
                        var itm = new OrderUnitHistory()
                        {
                            Name = "Order unit history",
                            Job = reader["JOB"].ToString(),
                            IdType = reader["UNIT_TYPE"].ToString(),
                            Material = reader["MATERIAL"].ToString(),
                            StationGroup = reader["STATION_GROUP"].ToString(),
                            Station = reader["STATION"].ToString(),
                            StationName = reader["STATION_NAME"].ToString(),
                            CheckIn = int.TryParse(reader["CHECKIN"].ToString(), out int val) ? val : null,
                            Fail = int.TryParse(reader["FAIL"].ToString(), out val) ? val : null,
                            Pass = int.TryParse(reader["PASS"].ToString(), out val) ? val : null,
                            Scrap = int.TryParse(reader["SCRAP"].ToString(), out val) ? val : null,
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                            Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? null : reader.GetDateTime(reader.GetOrdinal("UPDATED")),
                            Terminated = reader.IsDBNull(reader.GetOrdinal("TERMINATED")) ? null : reader.GetDateTime(reader.GetOrdinal("TERMINATED")),
                            LockId = reader["LOCK_ID"].ToString(),
                            LockComment = reader["LOCK_COMMENT"].ToString(),
                            IsHistory = bool.TryParse(reader["IS_HISTORY"].ToString(), out bool isHistory) && isHistory
                        };

                        // Each item is stamped before it is added, and the collection gets its own
                        // stamp once all rows are read.
                        itm.SetEndTime();
                        rtn.Values.Add(itm);
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }

        /// <summary>
        /// Count the Entrys in a table
        /// </summary>
        /// <param name="table">Table to use in query</param>
        /// <param name="column">Column to use in query</param>
        /// <param name="value">Value to use in query</param>
        /// <returns>Result as int if exist</returns>
        public async Task<int?> GetResultCount(string table, string column, string value)
        {
            // A null value is replaced by an empty string before substitution, so the :value slot
            // never receives null.
            var query = QuerySelector.Get("DefaultQueries", "ResultCounter", new() { { ":table", table }, { ":column", column }, { ":value", value ?? "" } }, false);
            // Stays null when no row comes back or the first column isn't an integer. For example,
            // text "42" gives 42 and an empty cell gives null.
            int? rtn = null;

            // If DebugTerminal.IgnoreThrow is set, a failure returns default, which for int? is
            // null. That is the same value as an empty result, so callers can't tell the two
            // apart.
            try
            {
                // Execute query
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Reads only the first column of the first row.
                    if (await reader.ReadAsync(CancelToken))
                        rtn = int.TryParse(reader[0].ToString(), out int val) ? val : null;

                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }

        /// <summary>
        /// Build the where query based on list of QueryFilters
        /// </summary>
        /// <param name="filters">List of QueryFilters</param>
        /// <returns>Tuple with where query and Oracle Parameters</returns>
        private static (string Where, List<OracleParameter> Parameters) BuildWhere(IEnumerable<QueryFilter> filters)
        {
            // Clause texts and their bind parameters are collected in separate lists, each in
            // filter order.
            var rtnWheres = new List<string>();
            var rtnParameters = new List<OracleParameter>();

            // Starts at zero and is incremented before use, so the first filter is given
            // identifier 1.
            int filterIndex = 0;
            foreach (var filter in filters)
            {
                filterIndex++; // Used as identifier only

                // Check if this is a query filter group
                if (filter is QueryFilterGroup group)
                {
                    // The group receives the current identifier and hands back, through the out
                    // argument, the value the count continues from. The next loop pass increments
                    // that value, so identifiers after a group don't restart.
                    var groupResult = group.GetWhere(filterIndex, out filterIndex);
                    // A group is kept only when it produced clause text and a non-null parameter
                    // list. Otherwise it is dropped entirely, but the identifiers it used stay
                    // consumed.
                    if (!string.IsNullOrEmpty(groupResult.Where) && groupResult.WhereParam != null)
                    {
                        rtnWheres.Add(groupResult.Where);
                        rtnParameters.AddRange(groupResult.WhereParam);
                    }
                    continue;
                }

                // A plain filter is kept whenever its clause isn't null, and an empty string still
                // counts. Its single parameter is added only when present, so a clause may carry
                // no bind value.
                var itm = filter.GetWhere(filterIndex);
                if (itm.Where != null)
                {
                    rtnWheres.Add(itm.Where);
                    if (itm.WhereParam != null) rtnParameters.Add(itm.WhereParam);
                }
            }

            // Clauses are joined with AND and prefixed with a space so the string can be appended
            // directly to query text. For example, "A = :p1" and "B = :p2" give " WHERE A = :p1
            // AND B = :p2", and no clauses give an empty string.
            string where = rtnWheres.Count > 0 ? " WHERE " + string.Join(" AND ", rtnWheres) : string.Empty;
            return (where, rtnParameters);
        }

        /// <summary>
        /// Query the WIP Material info
        /// </summary>
        /// <param name="job">Job value and the filter</param>
        /// <returns>MaterialInfo Found</returns>
        public async Task<WipMaterialInfo> GetWipMaterialInfo(string job)
        {
            // Get the query, which has both OrderData and MaterialData combined
            var query = QuerySelector.Get("DefaultQueries", "WipMaterialInfo", new() { { ":job", job } });

            // Create the return item
            var rtn = new WipMaterialInfo() { Name = "Wip Material info", };

            // Execute the query
            try
            {
                // Same single-row pattern as the order material lookup, so a job with no match
                // gives an object with only Name set, still stamped and returned.
                return await ExecuteMesQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Only the first row is mapped; with no rows every field keeps its default.
                    if (await reader.ReadAsync(CancelToken))
                    {
                        rtn.DefinitionId = reader["MAT_DEF_ID"].ToString();
                        rtn.Material = reader["PART_NUMBER"].ToString();
                        rtn.PartName = reader["PART_NAME"].ToString();
                        rtn.PartType = reader["PART_TYPE"].ToString();
                        rtn.PartGroup = reader["PART_GROUP"].ToString();
                        rtn.Description = reader["DESCRIPTION_SHORT"].ToString();
                        // CREATED and UPDATED are tested with IsDBNull because GetDateTime throws
                        // on a database null.
                        rtn.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                        rtn.Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? null : reader.GetDateTime(reader.GetOrdinal("UPDATED"));
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }

        /// <summary>
        /// Query the WIP Material BOM info
        /// </summary>
        /// <param name="material">material value</param>
        /// <param name="sapData">Use sap data ? false = WIP data</param>
        /// <returns>MaterialInfo with installations</returns>
        public async Task<ArrayResult<MaterialInfoBase>> GetMaterialInstallations(string material, bool sapData = false)
        {
            // Check mate source using MMS or SAP
            if (sapData)
            {
                // Get the query, which has both OrderData and MaterialData combined
                var query = QuerySelector.Get("DefaultQueries", "OrderBomInstallations", new() { { ":material", material } });

                // Create the return item
                var rtn = new ArrayResult<MaterialInfoBase>() { Name = "SAP Material installations" };

                // Execute the query
                try
                {
                    // The SAP branch runs through ExecuteProductAnalyseQuery and the
                    // OrderBomInstallations template. The else branch uses ExecuteMesQuery and
                    // MaterialAllInstallations, and both fill the same MaterialInfoBase shape.
                    return await ExecuteProductAnalyseQuery(async cmd =>
                    {
                        using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var itm = new MaterialInfoBase()
                            {
                                Name = "Material info",
                                Material = reader["PART_NUMBER"].ToString(),
                                PartType = reader["PART_TYPE"].ToString(),
                                PartName = reader["PART_NAME"].ToString()
                            };

                            itm.SetEndTime();
                            rtn.Values.Add(itm);
                        }

                        // The list is stamped even when it ended empty.
                        rtn.SetEndTime();
                        return rtn;
                    }, query);
                }
                catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
            }
            else
            {
                // Get the query, which has both OrderData and MaterialData combined
                var query = QuerySelector.Get("DefaultQueries", "MaterialAllInstallations", new() { { ":material", material } });

                // Create the return item
                var rtn = new ArrayResult<MaterialInfoBase>() { Name = "WIP Material installations" };

                // Execute the query
                try
                {
                    return await ExecuteMesQuery(async cmd =>
                    {
                        using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                        while (await reader.ReadAsync(CancelToken))
                        {
                            // This source names its columns differently, so PRODUCT_DEFINITION
                            // fills Material and PRODUCT_TYPE fills PartType, giving callers one
                            // shape for either branch.
                            var itm = new MaterialInfoBase()
                            {
                                Name = "Material info",
                                Material = reader["PRODUCT_DEFINITION"].ToString(),
                                PartType = reader["PRODUCT_TYPE"].ToString(),
                                PartName = reader["PART_NAME"].ToString()
                            };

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

        /// <summary>
        /// Query the SAP Material info
        /// </summary>
        /// <param name="material">material value</param>
        /// <returns>MaterialInfo Found</returns>
        public async Task<SapMaterialInfo> GetSapMaterialInfo(string material)
        {
            // Get the query
            var query = QuerySelector.Get("DefaultQueries", "SapMaterialInfo", new() { { ":material", material } });

            // Create the return item
            var rtn = new SapMaterialInfo() { Name = "SAP Material info" };

            // Execute the query
            try
            {
                // Unlike the WIP lookups, this one goes through ExecuteProductAnalyseQuery.
                return await ExecuteProductAnalyseQuery(async cmd =>
                {
                    using var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    if (await reader.ReadAsync(CancelToken))
                    {
                        // SapId is taken from the argument, not from a column, and only when a row
                        // was found; with no row the object comes back with SapId unset.
                        rtn.SapId = material;
                        rtn.Plant = reader["Plant"].ToString();
                        rtn.FocusFactory = reader["FocusFactory"].ToString();
                        rtn.ProductFamily = reader["ProductFamily"].ToString();
                        rtn.Type = reader["Type"].ToString();
                        rtn.Description = reader["Description"].ToString();
                        rtn.Customer = reader["Customer"].ToString();
                        rtn.ProductType = reader["ProductType"].ToString();
                        rtn.SubGroup = reader["Subgroup"].ToString();
                        // double.TryParse here uses the current culture; empty or non-numeric text
                        // gives a null Price.
                        rtn.Price = double.TryParse(reader["Price"].ToString(), out double val) ? val : null;
                        rtn.StorageLocation = reader["StorageLocation"].ToString();
                        rtn.SaMag = reader["SAMAG"].ToString();
                    }

                    // Stamped whether or not a row was found.
                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex) { DebugTerminal.Send($"QueryException : {ex.Message}"); if (DebugTerminal.IgnoreThrow) return default; else throw; }
        }
    }
}
