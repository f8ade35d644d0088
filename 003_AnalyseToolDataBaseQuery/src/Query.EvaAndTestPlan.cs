/*
 * Reads a unit's transaction history, its test runs, each run's test steps and text notes, and
 * test-plan headers and parameters from a database, turning each row into a result object. Every
 * method follows the same path: QuerySelector.Get builds the query text from a section, a query
 * name and placeholder values, and ExecuteMesQuery runs it with a callback. The callback reads
 * rows with the shared CancelToken, copies columns into one new object per row, stamps it with
 * SetEndTime and returns the container. The run-detail queries take a unit id plus key and seq
 * strings, the same kind of values EvaInfo rows carry as RunKey and RunSeq. Errors go to
 * DebugTerminal and are either swallowed as a null result or rethrown, depending on IgnoreThrow.
 */
using AnalyseTool.DataBase.Query.Objects;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Converters = AnalyseTool.DataBase.Query.Objects.Converters;

namespace AnalyseTool.DataBase.Query
{
    public partial class Query
    {
        #region Default queries

        /// <summary>
        /// Loads the transaction history of one unit, with one WipHistoryLog per row in the order
        /// the reader returns them. Every row's BaseUnitId is set from the unitId argument rather
        /// than read from a column.
        /// </summary>
        public async Task<ArrayResult<WipHistoryLog>> GetWipHistoryLog(string unitId)
        {
            // The dictionary binds the caller's value under the ':unitId' placeholder name, and
            // "DefaultQueries" with "WipHistoryLog" selects which query text QuerySelector.Get
            // returns.
            string query = QuerySelector.Get("DefaultQueries", "WipHistoryLog",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                }, true
            );

            // The result is created outside the callback and captured by it, so the callback fills
            // and returns this same instance.
            var rtn = new ArrayResult<WipHistoryLog> { Name = "WipHistoryLog query" };
            try
            {
                // ExecuteMesQuery receives the query text and a callback that gets a command, and
                // whatever the callback returns becomes this method's result.
                return await ExecuteMesQuery(async cmd =>
                {
                    // The using block disposes the reader when the callback returns, which is
                    // after every row has been copied into plain objects that no longer depend on
                    // it.
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        // CancelToken is passed to each ReadAsync, so a cancellation between rows
                        // ends the loop with an OperationCanceledException that lands in the catch
                        // below.
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new WipHistoryLog { Name = "WipInfo" };
                            data.BaseUnitId = unitId;
                            // Indexing by column name throws if the query's result set lacks that
                            // column, and a DBNull value becomes an empty string through ToString.
                            data.TransactionType = reader["TRANSACTION_TYPE"].ToString();
                            data.SrcOrder = reader["SRC_JOB"].ToString();
                            data.DstOrder = reader["DST_JOB"].ToString();
                            data.SrcProcessId = reader["SRC_STEP_ID"].ToString();
                            data.DstProcessId = reader["DST_STEP_ID"].ToString();
                            data.SrcProcessStep = reader["SRC_STEP"].ToString();
                            data.DstProcessStep = reader["DST_STEP"].ToString();
                            data.SrcStepDescription = reader["SRC_STEP_DESC"].ToString();
                            data.DstStepDescription = reader["DST_STEP_DESC"].ToString();
                            data.SrcEquipment = reader["SRC_EQ"].ToString();
                            data.DstEquipment = reader["DST_EQ"].ToString();
                            data.UnitIdIn = reader["UNIT_ID_IN"].ToString();
                            data.UnitIdInType = reader["UNIT_ID_IN_TYPE"].ToString();
                            data.UnitIdOut = reader["UNIT_ID_OUT"].ToString();
                            data.UnitIdOutType = reader["UNIT_ID_OUT_TYPE"].ToString();
                            data.Operator = reader["OPERATOR"].ToString();
                            data.Comment = reader["USER_COMMENT"].ToString();
                            // Quantities go through text and int.TryParse. "12" gives 12, while a
                            // NULL (an empty string) or a non-integer such as "12.5" gives 0, so 0
                            // does not tell a missing value from a real zero.
                            data.Qty = int.TryParse(reader["QTY"].ToString(), out int qty) ? qty : 0;
                            data.QtyLoss = int.TryParse(reader["QTY_LOSS"].ToString(), out int lossqty) ? lossqty : 0;
                            data.QtyFail = int.TryParse(reader["QTY_FAIL"].ToString(), out int failqty) ? failqty : 0;
                            // Checking IsDBNull first keeps GetDateTime from failing on a NULL
                            // timestamp, and such a row gets a null Created.
                            data.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                            data.CreatedSub = int.TryParse(reader["CREATED_SUB"].ToString(), out int createdsub) ? createdsub : 0;
                            // Each row is stamped only after all its fields are filled and before
                            // it is added to the list.
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                // Failures from building the query, running it or reading rows all arrive here.
                // With IgnoreThrow set, the caller receives null instead of a result and must
                // check for it. Otherwise throw; rethrows the original exception with its stack
                // trace intact.
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Reads the test-run records for a unit, one EvaInfo per row, keeping the KEY and SEQ
        /// columns as strings in RunKey and RunSeq.
        /// </summary>
        public async Task<ArrayResult<EvaInfo>> GetEvaInfo(string unitId)
        {
            string query = QuerySelector.Get("DefaultQueries", "EvaInfo",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                }, true
            );

            var rtn = new ArrayResult<EvaInfo> { Name = "EvaInfo query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new EvaInfo { Name = "EvaInfo" };
                            data.UnitId = reader["RUNID"].ToString();
                            data.RunDate = reader.IsDBNull(reader.GetOrdinal("RUN_DATE")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("RUN_DATE"));
                            data.UnitIdType = reader["ID_TYPE"].ToString();
                            data.Material = reader["MATERIAL"].ToString();
                            // The RESULT text is turned into a unit result by
                            // Converters.StringToUnitResult rather than kept as a string.
                            data.Result = Converters.StringToUnitResult(reader["RESULT"].ToString());
                            data.TestPlan = reader["TESTPLAN"].ToString();
                            data.TestPlanVersion = reader["TESTPLAN_VERSION"].ToString();
                            data.Station = reader["STATION"].ToString();
                            data.TestSoftware = reader["TSW"].ToString();
                            data.TestSoftwareVersion = reader["TSW_VERSION"].ToString();
                            data.TestSoftwareType = reader["TSW_TYPE"].ToString();
                            data.Order = reader["JOB"].ToString();
                            data.RunKey = reader["KEY"].ToString();
                            data.RunSeq = reader["SEQ"].ToString();
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        // The container is stamped once after the loop, so a query with no rows
                        // still returns a stamped, empty array rather than null.
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Uses the same mapping as GetEvaInfo but runs the "EvaInfoHistory" query, producing the
        /// same EvaInfo type, so callers can handle both lists with one code path.
        /// </summary>
        public async Task<ArrayResult<EvaInfo>> GetEvaInfoHistory(string unitId)
        {
            string query = QuerySelector.Get("DefaultQueries", "EvaInfoHistory",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                }, true
            );

            var rtn = new ArrayResult<EvaInfo> { Name = "EvaInfoHistory query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new EvaInfo { Name = "EvaInfo" };
                            data.UnitId = reader["RUNID"].ToString();
                            data.RunDate = reader.IsDBNull(reader.GetOrdinal("RUN_DATE")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("RUN_DATE"));
                            data.UnitIdType = reader["ID_TYPE"].ToString();
                            data.Material = reader["MATERIAL"].ToString();
                            data.Result = Converters.StringToUnitResult(reader["RESULT"].ToString());
                            data.TestPlan = reader["TESTPLAN"].ToString();
                            // This query's result set names the test-plan version column
                            // TESTPLAN_VER, not TESTPLAN_VERSION as in GetEvaInfo, and the name
                            // here must match what the EvaInfoHistory query selects.
                            data.TestPlanVersion = reader["TESTPLAN_VER"].ToString();
                            data.Station = reader["STATION"].ToString();
                            data.TestSoftware = reader["TSW"].ToString();
                            data.TestSoftwareVersion = reader["TSW_VERSION"].ToString();
                            data.TestSoftwareType = reader["TSW_TYPE"].ToString();
                            data.Order = reader["JOB"].ToString();
                            data.RunKey = reader["KEY"].ToString();
                            data.RunSeq = reader["SEQ"].ToString();
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Returns the individual test steps of one run, identified by the unit id plus the run's
        /// key and seq, each row becoming one EvaTestRunInfo.
        /// </summary>
        public async Task<ArrayResult<EvaTestRunInfo>> GetEvaTestRunInfo(string unitId, string key, string seq)
        {
            string query = QuerySelector.Get("DefaultQueries", "EvaTestRunInfo",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                    { ":key", key },
                    { ":seq", seq }
                }, true
            );

            var rtn = new ArrayResult<EvaTestRunInfo> { Name = "EvaTestRunInfo query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new EvaTestRunInfo { Name = "EvaTestRunInfo" };
                            // Sequence and SubSequence stay strings, so ordering by them compares
                            // text: "10" sorts before "9".
                            data.Sequence = reader["ORDER_ID"].ToString();
                            data.SubSequence = reader["SUB_ORDER_ID"].ToString();
                            data.Id = reader["TEST_ID"].ToString();
                            data.Description = reader["DESCRIPTION"].ToString();
                            // NULL numeric columns become float.NaN rather than 0, so a missing
                            // limit stays distinct from a limit of zero. Every comparison with NaN
                            // is false, so code that checks Value against MinValue or MaxValue
                            // needs float.IsNaN first.
                            data.Value = reader.IsDBNull(reader.GetOrdinal("VALUE")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("VALUE"));
                            data.MinValue = reader.IsDBNull(reader.GetOrdinal("MIN_VAL")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("MIN_VAL"));
                            data.MaxValue = reader.IsDBNull(reader.GetOrdinal("MAX_VAL")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("MAX_VAL"));
                            data.Result = Converters.StringToUnitResult(reader["RESULT"].ToString());
                            data.ValueType = reader["VALUE_TYPE"].ToString();
                            data.Attribute = reader["ATTRIBUTE"].ToString();
                            data.TextInfo = reader["TEST_TEXTINFO"].ToString();
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Uses the same row mapping as GetEvaTestRunInfo but runs the "EvaFailTestRunInfo" query
        /// with the same three placeholders. The array keeps the name "EvaTestRunInfo query array".
        /// </summary>
        public async Task<ArrayResult<EvaTestRunInfo>> GetEvaFailTestRunInfo(string unitId, string key, string seq)
        {
            string query = QuerySelector.Get("DefaultQueries", "EvaFailTestRunInfo",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                    { ":key", key },
                    { ":seq", seq }
                }, true
            );

            var rtn = new ArrayResult<EvaTestRunInfo> { Name = "EvaTestRunInfo query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new EvaTestRunInfo { Name = "EvaTestRunInfo" };
                            data.Sequence = reader["ORDER_ID"].ToString();
                            data.SubSequence = reader["SUB_ORDER_ID"].ToString();
                            data.Id = reader["TEST_ID"].ToString();
                            data.Description = reader["DESCRIPTION"].ToString();
                            data.Value = reader.IsDBNull(reader.GetOrdinal("VALUE")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("VALUE"));
                            data.MinValue = reader.IsDBNull(reader.GetOrdinal("MIN_VAL")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("MIN_VAL"));
                            data.MaxValue = reader.IsDBNull(reader.GetOrdinal("MAX_VAL")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("MAX_VAL"));
                            data.Result = Converters.StringToUnitResult(reader["RESULT"].ToString());
                            data.ValueType = reader["VALUE_TYPE"].ToString();
                            // Attribute and TextInfo are not read from the reader in this query.
                            // Both get the fixed text "N/A", so consumers see that text instead of
                            // an empty string.
                            data.Attribute = "N/A";
                            data.TextInfo = "N/A";
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Fetches a single text for a run: only the first row is read and any further rows are
        /// ignored.
        /// </summary>
        public async Task<StringResult> GetEvaGlobalTextInfo(string unitId, string key, string seq)
        {
            string query = QuerySelector.Get("DefaultQueries", "EvaGlobalTextInfo",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                    { ":key", key },
                    { ":seq", seq }
                }, true
            );

            var rtn = new StringResult { Name = "EvaGlobalTextInfo query" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        // With no row, RawValue keeps whatever StringResult sets by default, and
                        // the result is still stamped and returned.
                        if (await reader.ReadAsync(CancelToken))
                        {
                            rtn.RawValue = reader["TXT_INFO"].ToString();
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Reads the per-step comments of a run as EvaTestInfoText items, each holding a step id,
        /// description and comment.
        /// </summary>
        public async Task<ArrayResult<EvaTestInfoText>> GetEvaTestInfoText(string unitId, string key, string seq)
        {
            // The placeholders here are ':runKey' and ':runSeq', unlike the ':key' and ':seq' of
            // the other run queries, so the same key and seq arguments are bound under these
            // names.
            string query = QuerySelector.Get("DefaultQueries", "EvaTestInfoText",
                new Dictionary<string, string>
                {
                    { ":unitId", unitId },
                    { ":runKey", key },
                    { ":runSeq", seq }
                }, true
            );

            var rtn = new ArrayResult<EvaTestInfoText> { Name = "EvaTestInfoText query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new EvaTestInfoText { Name = "EvaTestInfoText" };
                            data.Id = reader["STEP_ID"].ToString();
                            data.Description = reader["STEP_DESCRIPTION"].ToString();
                            data.TextInfo = reader["STEP_COMMENT"].ToString();
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        #endregion Default queries

        #region Test plan queries

        /// <summary>
        /// Reads the header fields of a test plan identified by key and seq into the single
        /// TestPlanHeader that is returned.
        /// </summary>
        public async Task<TestPlanHeader> GetTestPlanHeader(string key, string seq)
        {
            // This query and GetTestPlanParameters take their text from the "TestPlanQueries"
            // section and bind key and seq under ':keyPrt' and ':seqKey'.
            string query = QuerySelector.Get("TestPlanQueries", "Header",
                new Dictionary<string, string>
                {
                    { ":keyPrt", key },
                    { ":seqKey", seq }
                }, true
            );

            var rtn = new TestPlanHeader { Name = "TestPlanHeader query" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        // Only the first row is used. When a row exists, Name is overwritten with
                        // TP_NAME; when none does, Name stays "TestPlanHeader query" and the other
                        // fields keep their defaults.
                        if (await reader.ReadAsync(CancelToken))
                        {
                            rtn.Release = reader["TP_RELEASE"].ToString();
                            rtn.Version = reader["TP_VERSION"].ToString();
                            rtn.Name = reader["TP_NAME"].ToString();
                            rtn.Description = reader["TP_DESCRIPTION"].ToString();
                            rtn.AccessGroup = reader["ACCESS_GROUP"].ToString();
                            rtn.Group = reader["TP_GROUP"].ToString();
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        /// <summary>
        /// Lists the parameters of a test plan, one TestPlanParameter per row, with order number,
        /// value, description and format all kept as text.
        /// </summary>
        public async Task<ArrayResult<TestPlanParameter>> GetTestPlanParameters(string key, string seq)
        {
            string query = QuerySelector.Get("TestPlanQueries", "ParameterValues",
                new Dictionary<string, string>
                {
                    { ":keyPrt", key },
                    { ":seqKey", seq }
                }, true
            );

            var rtn = new ArrayResult<TestPlanParameter> { Name = "TestPlanParameters query array" };
            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using (var reader = await cmd.ExecuteReaderAsync(CancelToken))
                    {
                        while (await reader.ReadAsync(CancelToken))
                        {
                            var data = new TestPlanParameter { Name = "TestPlanParameter" };
                            // TPP_ORDER is stored as a string, so sorting on Nr compares text, and
                            // "10" comes before "9" unless it is parsed first.
                            data.Nr = reader["TPP_ORDER"].ToString();
                            data.Value = reader["TPP_VALUE"].ToString();
                            data.Parameter = reader["TPP_DESCRIPTION"].ToString();
                            data.Format = reader["TPP_FORMAT"].ToString();
                            data.SetEndTime();
                            rtn.Values.Add(data);
                        }
                        rtn.SetEndTime();
                        return rtn;
                    }
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow)
                    return null;
                throw;
            }
        }

        #endregion Test plan queries
    }
}
