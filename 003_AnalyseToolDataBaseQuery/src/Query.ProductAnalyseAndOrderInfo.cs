/*
 * Reads product analysis records and MES order details from a database and maps each row onto
 * typed result objects. Each public method follows the same path: it asks QuerySelector for a
 * named query with its argument placed under a placeholder key, creates the result object, then
 * hands a row-reading delegate and the query to an executor helper that supplies the command. The
 * delegate reads rows with the shared CancelToken, fills the result and stamps it with SetEndTime
 * before returning it. Any exception is sent to DebugTerminal, and then either rethrown or turned
 * into a null return, depending on DebugTerminal.IgnoreThrow.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.DataBase.Query
{
    public partial class Query
    {

        #region Public Methods

        /// <summary>
        /// Gets essential analyze info about product
        /// </summary>
        /// <param name="unitId">subassembly id for which info should be acquired</param>
        /// <returns>Info about subassembly</returns>
        public async Task<ArrayResult<ProductAnalyzeInfo>> GetProductAnalyseInfo(string unitId)
        {
            // The ":unitId" key must match the placeholder in the named "ProductAnalyseInfo" query
            // text, or the unit id never reaches the query.
            var query = QuerySelector.Get("DefaultQueries", "ProductAnalyseInfo", new Dictionary<string, string> { { ":unitId", unitId } }, true);
            // Created outside the delegate and captured by it, so the rows read inside the
            // executor call land in this object. It is the object returned when the query
            // succeeds.
            var rtn = new ArrayResult<ProductAnalyzeInfo> { Name = "ProductAnalyseInfo" };
            try
            {
                // The executor runs the delegate against the command built for the query, and its
                // return value becomes this method's result. No rows is not an error: rtn comes
                // back with nothing added to Values.
                return await ExecuteProductAnalyseQuery(async cmd =>
                {
                    // CancelToken is passed to both ExecuteReaderAsync and ReadAsync, so
                    // cancelling it can stop the query mid-read; the partly filled rtn is then
                    // discarded because the exception propagates.
                    var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // The reader is disposed in the finally block, so a failed read or a failed
                    // column conversion still closes it before the exception reaches the catch
                    // below.
                    try
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var info = new ProductAnalyzeInfo { Name = "ProductAnalyseInfo" };
                            // Text columns go through the indexer and ToString(), so a database
                            // NULL (DBNull.Value) becomes an empty string rather than null. A
                            // column alias missing from the query's result makes the indexer
                            // throw.
                            info.RecordUser = reader["FullName"].ToString();
                            // GetDateTime throws on a NULL column, so IsDBNull is checked first
                            // and a missing detection date is stored as null.
                            info.RecordDate = reader.IsDBNull(reader.GetOrdinal("DetectionDate")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DetectionDate"));
                            info.RecordStation = reader["DetectionStation"].ToString();
                            info.RecordFault = reader["DetectedFault"].ToString();
                            info.RecordStatus = reader["Status"].ToString();
                            info.AnalyzeUser = reader["FullName2"].ToString();
                            info.AnalyzeDate = reader.IsDBNull(reader.GetOrdinal("Date2")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("Date2"));
                            info.AnalyzeStatus = reader["Status2"].ToString();
                            info.AnalyzeState = reader["AnalyzeState"].ToString();
                            info.AnalyzeDescription = reader["Message"].ToString();
                            // Called only after every field of the record is set, so each record's
                            // end stamp follows its own mapping work.
                            info.SetEndTime();
                            rtn.Values.Add(info);
                        }
                        // Stamped after the loop has ended, so the array's end time comes after
                        // the last row was read and mapped.
                        rtn.SetEndTime();
                        return rtn;
                    }
                    finally
                    {
                        reader?.Dispose();
                    }
                }, query);
            }
            catch (Exception e)
            {
                // Only the message is sent to the terminal, not the stack trace. The bare throw
                // below keeps the original stack when the exception is rethrown.
                DebugTerminal.Send($"QueryException : {e.Message}");
                // When IgnoreThrow is set, a failure gives null while an empty result gives an
                // array with no values, so callers must handle both cases.
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }


        /// <summary>
        /// Gets all available analyze info about product
        /// </summary>
        /// <param name="unitId">subassembly id for which info should be acquired</param>
        /// <returns>Info about subassembly</returns>
        public async Task<ArrayResult<ProductAnalyzeAllInfo>> GetProductAnalyseAllInfo(string unitId)
        {
            // Same lookup pattern as GetProductAnalyseInfo, but with the wider
            // "ProductAnalyseAllInfo" query. That query must return every column alias read below.
            var query = QuerySelector.Get("DefaultQueries", "ProductAnalyseAllInfo", new Dictionary<string, string> { { ":unitId", unitId } }, true);
            var rtn = new ArrayResult<ProductAnalyzeAllInfo> { Name = "ProductAnalyseAllInfo array" };
            try
            {
                // Uses the same product-analysis executor as GetProductAnalyseInfo. Only the
                // column mapping in the delegate differs.
                return await ExecuteProductAnalyseQuery(async cmd =>
                {
                    var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    try
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var info = new ProductAnalyzeAllInfo { Name = "ProductAnalyseAllInfo" };
                            info.Plant = reader["Plant"].ToString();
                            info.Building = reader["Building"].ToString();
                            info.FocusFactory = reader["FocusFactory"].ToString();
                            info.ProductFamily = reader["ProductFamily"].ToString();
                            info.AccountingProductFamily = reader["AccountingProductFamily"].ToString();
                            info.UnitId = reader["UnitId"].ToString();
                            info.UnitIdType = reader["UnitIdType"].ToString();
                            info.SubsetId = reader["SubsetId"].ToString();
                            // The SAP_ID column is stored in Material. The property names do not
                            // always follow the column aliases, so a new field must be mapped by
                            // its alias.
                            info.Material = reader["SAP_ID"].ToString();
                            info.Location = reader["Location"].ToString();
                            info.Order = reader["OrderName"].ToString();
                            info.ProductionVersion = reader["ProductionVersion"].ToString();
                            info.Customer = reader["Customer"].ToString();
                            info.ProductType = reader["ProductType"].ToString();
                            info.Subgroup = reader["Subgroup"].ToString();
                            info.DetectionProduction = reader["DetectionProduction"].ToString();
                            info.DetectionLine = reader["DetectionLine"].ToString();
                            info.DetectionStation = reader["DetectionStation"].ToString();
                            info.DetectionOperationNumber = reader["DetectionOperationNumber"].ToString();
                            info.DetectionWorkCenterGroup = reader["DetectionWorkCenterGroup"].ToString();
                            info.DetectedFault = reader["DetectedFault"].ToString();
                            info.DetectionParms = reader["DetectionParams"].ToString();
                            info.Status = reader["Status"].ToString();
                            info.AnalyzeState = reader["AnalyzeState"].ToString();
                            // Each nullable date or number column is checked with IsDBNull first.
                            // A NULL stays null instead of making the typed getter throw.
                            info.DetectionDate = reader.IsDBNull(reader.GetOrdinal("DetectionDate")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DetectionDate"));
                            // GetInt32 needs the provider's value for Week to be readable as a
                            // 32-bit integer. A value of another type makes the getter throw, and
                            // the whole query result is lost.
                            info.Week = reader.IsDBNull(reader.GetOrdinal("Week")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("Week"));
                            info.Shift = reader["Shift"].ToString();
                            info.Message = reader["Message"].ToString();
                            info.CauserBuilding = reader["CauserBuilding"].ToString();
                            info.CauserProduction = reader["CauserProduction"].ToString();
                            info.CauserLine = reader["CauserLine"].ToString();
                            info.CauserStation = reader["CauserStation"].ToString();
                            info.CauserFault = reader["CauserFault"].ToString();
                            info.CauserParams = reader["CauserParams"].ToString();
                            info.Status2 = reader["Status2"].ToString();
                            info.Date2 = reader.IsDBNull(reader.GetOrdinal("Date2")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("Date2"));
                            info.Protocol = reader["Protocol"].ToString();
                            info.ProtocolType = reader["ProtocolType"].ToString();
                            info.CostCollector = reader["CostCollector"].ToString();
                            // Price is kept as text, in whatever form ToString gives for the
                            // provider's value. It is not parsed into a number here.
                            info.Price = reader["Price"].ToString();
                            info.ComputerName = reader["ComputerName"].ToString();
                            info.UserName = reader["UserName"].ToString();
                            info.UserFullName = reader["FullName"].ToString();
                            info.UserName2 = reader["UserName2"].ToString();
                            info.UserFullName2 = reader["FullName2"].ToString();
                            info.MesStation = reader["MESStation"].ToString();
                            info.MesDate = reader.IsDBNull(reader.GetOrdinal("MESDate")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("MESDate"));
                            info.PredictedPrice = reader["PredictedPrice"].ToString();
                            info.CarrierId = reader["CarrierID"].ToString();
                            // The alias "CarrirerPosition" must be spelled exactly as the query
                            // returns it. Changing it on only one side makes the indexer throw for
                            // every row.
                            info.CarrierPosition = reader["CarrirerPosition"].ToString();
                            info.TransactionType = reader["TransactionType"].ToString();

                            // Each record is stamped after its many column reads, the same as in
                            // GetProductAnalyseInfo.
                            info.SetEndTime();
                            rtn.Values.Add(info);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                    finally
                    {
                        // Runs whether the loop finished or threw, so the reader never outlives
                        // this delegate.
                        reader?.Dispose();
                    }

                }, query);
            }
            catch (Exception e)
            {
                // Same error policy as the other methods: log the message, then return null or
                // rethrow, depending on IgnoreThrow.
                DebugTerminal.Send($"QueryException : {e.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }

        /// <summary>
        /// Gets MES OrderInfo
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public async Task<OrderInfo> GetOrderInfo(string order)
        {
            // Here the order argument goes under the ":jobId" placeholder of the "OrderInfo"
            // query.
            var query = QuerySelector.Get("DefaultQueries", "OrderInfo", new Dictionary<string, string> { { ":jobId", order } }, true);
            // A single object, not an array: the order query is treated as returning at most one
            // row of interest.
            var rtn = new OrderInfo { Name = "OrderInfo query" };
            try
            {
                // Runs through ExecuteMesQuery rather than the product-analysis executor. The
                // delegate has the same shape, though.
                return await ExecuteMesQuery(async cmd =>
                {
                    var reader = await cmd.ExecuteReaderAsync(CancelToken);
                    try
                    {
                        // Only the first row is read; any further rows are ignored. With no rows,
                        // rtn is still returned, stamped and carrying only its Name, never null
                        // from this branch.
                        if (await reader.ReadAsync(CancelToken))
                        {
                            rtn.Job = reader["JOB"].ToString();
                            rtn.JobType = reader["JOB_TYPE"].ToString();
                            rtn.OrderNumber = reader["ORDER_NUMBER"].ToString();
                            rtn.Material = reader["MATERIAL"].ToString();
                            rtn.MaterialType = reader["MATERIAL_TYPE"].ToString();
                            rtn.MaterialGroup = reader["MATERIAL_GROUP"].ToString();
                            rtn.MaterialVersion = reader["MATERIAL_VERSION"].ToString();
                            rtn.PPlan = reader["PPLAN_NAME"].ToString();
                            rtn.PPlanVersion = reader["PPLAN_VERSION"].ToString();
                            rtn.PPlanReleased = reader.IsDBNull(reader.GetOrdinal("PPLAN_RELEASED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PPLAN_RELEASED"));
                            // True only when the text is exactly "Y". "y", "N" or a NULL column
                            // (which becomes "") all give false.
                            rtn.PPlanComplete = reader["PPLAN_COMPLETE"].ToString() == "Y";
                            rtn.HistoryUpdated = reader.IsDBNull(reader.GetOrdinal("HISTORY_UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("HISTORY_UPDATED"));
                            rtn.Terminated = reader.IsDBNull(reader.GetOrdinal("TERMINATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("TERMINATED"));
                            rtn.ProductionArea = reader["PRODUCTION_AREA"].ToString();
                            rtn.Priority = reader["PRIORITY"].ToString();
                            rtn.UserComment = reader["USER_COMMENT"].ToString();
                            rtn.CreationComplete = reader.IsDBNull(reader.GetOrdinal("CREATION_COMPLETE")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATION_COMPLETE"));
                            rtn.TargetStart = reader.IsDBNull(reader.GetOrdinal("TARGET_START")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("TARGET_START"));
                            rtn.TargetEnd = reader.IsDBNull(reader.GetOrdinal("TARGET_END")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("TARGET_END"));
                            rtn.ProcessStart = reader.IsDBNull(reader.GetOrdinal("PROCESS_START")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_START"));
                            rtn.ProcessEnd = reader.IsDBNull(reader.GetOrdinal("PROCESS_END")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("PROCESS_END"));
                            // Parsing the text form turns a NULL ("") or text that is not an
                            // integer into null rather than an exception. For example, "12" gives
                            // 12, "" gives null and "12.5" gives null.
                            rtn.QtyTotal = int.TryParse(reader["QTY_TOTAL"].ToString(),out int qtyTotal) ? qtyTotal : (int?)null;
                            rtn.QtyStarted = int.TryParse(reader["QTY_STARTED"].ToString(), out int qtyStarted) ? qtyStarted : (int?)null;
                            rtn.QtyYield = int.TryParse(reader["QTY_YIELD"].ToString(), out int qtyYield) ? qtyYield : (int?)null;
                            rtn.QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int qtyLoss) ? qtyLoss : (int?)null;
                            rtn.QtyRemoved = int.TryParse(reader["QTY_REMOVED"].ToString(), out int qtyRemoved) ? qtyRemoved : (int?)null;
                            rtn.QtyReceived = int.TryParse(reader["QTY_RECEIVED"].ToString(), out int qtyReceived) ? qtyReceived : (int?)null;
                            // Values outside the int range also fail TryParse and become null, the
                            // same as unparsable text.
                            rtn.QtyYieldTotal = int.TryParse(reader["QTY_YIELD_TOTAL"].ToString(), out int qtyYieldTotal) ? qtyYieldTotal : (int?)null;
                            rtn.QtyYieldTarget = int.TryParse(reader["QTY_YIELD_TARGET"].ToString(), out int qtyYieldTarget) ? qtyYieldTarget : (int?)null;
                            rtn.UserStringId = reader["USER_STR_ID"].ToString();
                            rtn.LockId = reader["LOCK_ID"].ToString();
                            rtn.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                            rtn.Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED"));
                            // A lock is recognised only when LockId is neither blank nor "0". For
                            // example, "0" or "" leaves LockInfo unset, and the LOCK_* columns are
                            // then never read.
                            if (!string.IsNullOrWhiteSpace(rtn.LockId) && rtn.LockId != "0")
                            {
                                // The lock details come from the same row as the order, so the
                                // query must return the LOCK_STEP_ID, LOCK_OPERATOR, LOCK_COMMENT
                                // and LOCK_CREATED columns whenever a lock is set.
                                rtn.LockInfo = new LockInfoShort {
                                    Name = "Order LockInfo",
                                    Id=rtn.LockId,
                                    StepId = reader["LOCK_STEP_ID"].ToString(),
                                    Operator = reader["LOCK_OPERATOR"].ToString(),
                                    Comment = reader["LOCK_COMMENT"].ToString(),
                                    Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED"))
                                };
                                rtn.LockInfo?.SetEndTime();
                            }
                        }
                        // Stamped whether or not a row was found, so even an empty result carries
                        // an end time.
                        rtn.SetEndTime();
                        return rtn;
                    }
                    finally
                    {
                        // Disposes the reader before the executor call returns, even if a parse or
                        // getter threw while the row was being mapped.
                        reader?.Dispose();
                    }

                }, query);
            }
            catch (Exception e)
            {
                // The same catch policy as in the product-analysis methods. With IgnoreThrow a
                // failed order lookup gives null, while an order that was not found gives a mostly
                // empty OrderInfo.
                DebugTerminal.Send($"QueryException : {e.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                else throw;
            }
        }
        #endregion
    }
}
