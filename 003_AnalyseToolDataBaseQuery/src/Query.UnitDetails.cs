/*
 * Reads unit, carrier, build, material and test-plan records for the Query class and turns each
 * result row into a result object. Each public method fetches a stored query text from
 * QuerySelector by group and name, passing a map from placeholder names to the caller's values. It
 * then runs that text through ExecuteMesQuery with an Oracle command, or, for one material lookup,
 * through ExecuteProductAnalyseQuery with a SqlClient command, and fills the result inside the
 * callback. Array methods add one object per row, while the others read only the first row.
 * Failures are sent to DebugTerminal and then either rethrown or turned into a null result,
 * depending on DebugTerminal.IgnoreThrow.
 */
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace AnalyseTool.DataBase.Query
{
    public partial class Query
    {
        #region GetTestPlan
        /// <summary>
        /// Returns every row of the TestSteps query as a TestPlanTestStep, in the order the reader
        /// delivers them. key fills the :keyPrt placeholder and seq fills :seqKey. When no rows
        /// come back, nothing is added to Values and the array object is still returned.
        /// </summary>
        public async Task<ArrayResult<TestPlanTestStep>> GetTestPlanTestSteps(string key, string seq)
        {
            // The dictionary keys carry the leading colon as written in the placeholder names.
            // Every method in this file passes true as the last argument.
            string query = QuerySelector.Get(nameof(QueryObject.TestPlanQueries), nameof(Files.TestPlanQueries.TestSteps), new Dictionary<string, string>
            {
                { ":keyPrt", key },
                { ":seqKey", seq }
            }, true);

            // The result object is created outside the callback and captured by it, so the
            // callback fills and returns this same instance.
            ArrayResult<TestPlanTestStep> rtn = new ArrayResult<TestPlanTestStep>() { Name = "TestPlanTestSteps query array" };
            try
            {
                // Exceptions thrown inside the callback, including cancellation through
                // CancelToken, surface at this await and reach the catch below.
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Each column read with the indexer and ToString turns a database NULL into an
                    // empty string, because DBNull.Value.ToString returns "".
                    while (await reader.ReadAsync(CancelToken))
                    {
                        TestPlanTestStep test = new TestPlanTestStep() { Name = $"TestPlanTestStep" };
                        test.Sequence = reader["TR_ORDER"].ToString();
                        test.Id = reader["TR_ID"].ToString();
                        test.StepName = reader["TR_NAME"].ToString();
                        test.SubSequence = reader["TR_SUB_ID"].ToString();
                        test.Description = reader["TR_DESCRIPTION"].ToString();
                        test.DataType = reader["TR_DATATYPE"].ToString();
                        test.Format = reader["TR_FORMAT"].ToString();
                        test.Unit = reader["TR_UNIT"].ToString();
                        // A missing limit becomes float.NaN rather than 0, which keeps an absent
                        // limit distinct from a real zero. For example, a NULL TR_LOW_LIMIT with
                        // TR_HIGH_LIMIT 5 gives MinValue NaN and MaxValue 5. Any comparison with
                        // NaN is false, so a check such as value < MinValue never trips on a
                        // missing limit.
                        test.MinValue = reader.IsDBNull(reader.GetOrdinal("TR_LOW_LIMIT")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("TR_LOW_LIMIT"));
                        test.MaxValue = reader.IsDBNull(reader.GetOrdinal("TR_HIGH_LIMIT")) ? float.NaN : reader.GetFloat(reader.GetOrdinal("TR_HIGH_LIMIT"));

                        // Each row object gets SetEndTime as soon as its fields are filled. The
                        // array gets its own call only after the loop, once all rows are read.
                        test.SetEndTime();
                        rtn.Values.Add(test);
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                // Only the exception message is sent, without the stack trace.
                DebugTerminal.Send($"QueryException : {ex.Message}");
                // With IgnoreThrow set, the caller receives null instead of a result object, so
                // callers have to handle null as well as an empty result. Otherwise throw;
                // rethrows the same exception with its stack trace kept.
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion

        #region GetTestPlan
        /// <summary>
        /// Works like GetTestPlanTestSteps but reads the AttributeValues query, using the same
        /// :keyPrt and :seqKey placeholders. Each row becomes a TestPlanAttribute carrying its
        /// group name and group description.
        /// </summary>
        public async Task<ArrayResult<TestPlanAttribute>> GetTestPlanAttributes(string key, string seq)
        {
            string query = QuerySelector.Get(nameof(QueryObject.TestPlanQueries), nameof(Files.TestPlanQueries.AttributeValues), new Dictionary<string, string>
            {
                { ":keyPrt", key },
                { ":seqKey", seq },
            }, true);

            ArrayResult<TestPlanAttribute> rtn = new ArrayResult<TestPlanAttribute>() { Name = "TestPlanAttributes query array" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        TestPlanAttribute attribute = new TestPlanAttribute() { Name = $"TestPlanAttribute" };
                        // Sequence keeps the text of AT_ORDER; it is not parsed to a number here.
                        attribute.Sequence = reader["AT_ORDER"].ToString();
                        attribute.Description = reader["AT_DESCRIPTION"].ToString();
                        attribute.Result = reader["AT_RESULT"].ToString();
                        attribute.GroupName = reader["GROUP_NAME"].ToString();
                        attribute.GroupDescription = reader["GROUP_DESCRIPTION"].ToString();

                        attribute.SetEndTime();
                        rtn.Values.Add(attribute);
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion

        #region Get MATERIAL
        /// <summary>
        /// Looks up a material name in the MES database through the WipMaterialName query, with the
        /// material argument filling :num.
        /// </summary>
        public async Task<StringResult> GetWipMaterialName(string material)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.WipMaterialName), new Dictionary<string, string>
            {
                { ":num", material }
            }, true);

            StringResult rtn = new StringResult() { Name = "WipMaterialName query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Because this is an if and not a while, only the first row is used and any
                    // further rows are ignored. With no row, RawValue is left as constructed, and
                    // the object is still returned after SetEndTime.
                    if (await reader.ReadAsync(CancelToken))
                    {
                        // RawValue takes the column object as it is, without ToString, so a NULL
                        // column arrives as DBNull.Value rather than an empty string.
                        rtn.RawValue = reader["MATERIAL_NAME"];
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }

        /// <summary>
        /// Performs the same lookup as GetWipMaterialName against the other database. The
        /// PaMaterialName query runs through ExecuteProductAnalyseQuery with a
        /// System.Data.SqlClient command and reader instead of Oracle types.
        /// </summary>
        public async Task<StringResult> GetProductAnalyseMaterialName(string material)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.PaMaterialName), new Dictionary<string, string>
            {
                { ":num", material }
            }, true);

            StringResult rtn = new StringResult() { Name = "ProductAnalyseMaterialName query" };
            try
            {
                // SqlClient types are written with full names because only the Oracle client
                // namespace is imported at the top of the file.
                return await ExecuteProductAnalyseQuery(async (System.Data.SqlClient.SqlCommand cmd) =>
                {
                    using System.Data.SqlClient.SqlDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    if (await reader.ReadAsync(CancelToken))
                    {
                        rtn.RawValue = reader["MATERIAL_NAME"];
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion

        #region Unit query
        /// <summary>
        /// Reads the first row of the MamaInfo query for one unit. When that unit carries a lock,
        /// it attaches a LockInfoShort built from the same row.
        /// </summary>
        public async Task<MamaInfo> GetMamaInfo(string unitId)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.MamaInfo), new Dictionary<string, string>
            {
                { ":unitId", unitId }
            }, true);

            MamaInfo rtn = new MamaInfo() { Name = "MamaInfo query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    if (await reader.ReadAsync(CancelToken))
                    {
                        rtn.UnitId = reader["UNIT_ID"].ToString();
                        rtn.UnitIdType = reader["UNIT_ID_TYPE"].ToString();
                        rtn.Material = reader["MATERIAL"].ToString();
                        rtn.LockId = reader["LOCK_ID"].ToString();

                        // A lock counts only when LOCK_ID is neither blank nor the text "0". A
                        // NULL LOCK_ID (read as "") or "0" both leave LockInfo unset, while "17"
                        // creates a LockInfo with Id "17". The LOCK_ columns are read only in that
                        // case.
                        if (!string.IsNullOrWhiteSpace(rtn.LockId) && rtn.LockId != "0")
                        {
                            // StepId is fixed to "MAMA" for every lock found by this query instead
                            // of being read from the row. A NULL LOCK_CREATED gives a null
                            // Created.
                            rtn.LockInfo = new LockInfoShort()
                            {
                                Name = "Order LockInfo",
                                Id = rtn.LockId,
                                StepId = "MAMA",
                                Operator = reader["LOCK_OPERATOR"].ToString(),
                                Comment = reader["LOCK_COMMENT"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED")),
                            };

                            rtn.LockInfo?.SetEndTime();
                        }
                    }

                    // This runs whether or not a row was found, so an unknown unit still yields a
                    // MamaInfo object with only Name set here.
                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion

        #region Build query
        /// <summary>
        /// Returns every row of the BuildInfo query for a unit as a BuildInfo.
        /// </summary>
        public async Task<ArrayResult<BuildInfo>> GetBuildInfo(string unitId)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.BuildInfo), new Dictionary<string, string>
            {
                { ":unitId", unitId }
            }, true);

            ArrayResult<BuildInfo> rtn = new ArrayResult<BuildInfo>() { Name = "BuildInfo query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        // BUILD_TYPE text is converted through the StringToBuildType extension.
                        // Each of the three date columns becomes a null DateTime when the column
                        // is NULL.
                        BuildInfo build = new BuildInfo()
                        {
                            Name = "BuildInfo",
                            Type = reader["BUILD_TYPE"].ToString().StringToBuildType(),
                            UnitId = reader["UNIT_ID"].ToString(),
                            UnitIdType = reader["UNIT_ID_TYPE"].ToString(),
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                            Removed = reader.IsDBNull(reader.GetOrdinal("REMOVED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("REMOVED")),
                            Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("UPDATED")),
                            Material = reader["MATERIAL"].ToString(),
                            Description = reader["DESCRIPTION"].ToString(),
                        };

                        build.SetEndTime();
                        rtn.Values.Add(build);
                    }

                    // SetEndTime on the array runs after the loop, so it follows the calls on
                    // every row object.
                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion

        #region Carrier query
        /// <summary>
        /// Reads only the first row of the CarrierInfo query for a unit. With no row, the returned
        /// object keeps its fields as constructed apart from Name.
        /// </summary>
        public async Task<CarrierSubUnitInfo> GetCarrierSubUnitInfo(string unitId)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.CarrierInfo), new Dictionary<string, string>
            {
                { ":unitId", unitId }
            }, true);

            CarrierSubUnitInfo rtn = new CarrierSubUnitInfo() { Name = "Carrier SubUnitInfo query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    if (await reader.ReadAsync(CancelToken))
                    {
                        // UnitId comes from SUBUNIT_ID, and CarrierId and CarrierIdType describe
                        // the carrier that holds this unit.
                        rtn.UnitId = reader["SUBUNIT_ID"].ToString();
                        rtn.CarrierId = reader["CAR_ID"].ToString();
                        rtn.CarrierIdType = reader["CAR_ID_TYPE"].ToString();
                        rtn.Position = reader["POS_ID"].ToString();
                        rtn.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                        rtn.Deleted = reader.IsDBNull(reader.GetOrdinal("DELETED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DELETED"));
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }

        /// <summary>
        /// Returns each row of the CarriersInfo query as a CarrierInfo. Besides the fields
        /// GetCarrierSubUnitInfo reads, it adds carrier type, capacities, status, location,
        /// supplier and use counter. Deleted comes from the DELETED_DATE column here, not DELETED.
        /// </summary>
        public async Task<ArrayResult<CarrierInfo>> GetCarriersInfo(string unitId)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.CarriersInfo), new Dictionary<string, string>
            {
                { ":unitId", unitId }
            }, true);

            ArrayResult<CarrierInfo> rtn = new ArrayResult<CarrierInfo>() { Name = "CarrierInfo query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        CarrierInfo info = new CarrierInfo() { Name = "CarrierInfo" };
                        info.UnitId = reader["SUBUNIT_ID"].ToString();
                        info.CarrierId = reader["CAR_ID"].ToString();
                        info.CarrierIdType = reader["CAR_ID_TYPE"].ToString();
                        info.Position = reader["POS_ID"].ToString();
                        info.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                        info.Deleted = reader.IsDBNull(reader.GetOrdinal("DELETED_DATE")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DELETED_DATE"));
                        info.CarrierType = reader["CAR_TYPE"].ToString();
                        // HasDeleted is true only when the column text parses as a boolean true.
                        // "True" or "true" give true, while "1", "Y", the "" from a NULL, or any
                        // other unparsable text give false.
                        info.HasDeleted = bool.TryParse(reader["HAS_DELETED"].ToString(), out bool hasDeleted) && hasDeleted;
                        // LockId is filled from the LOCK_DESCRIPT column.
                        info.LockId = reader["LOCK_DESCRIPT"].ToString();
                        // Numeric columns go through text and int.TryParse, so a NULL (read as "")
                        // and any text that is not a whole number both give null. For example,
                        // "12" gives 12 and "12.5" gives null. The same rule applies to
                        // ActualCapacity and UseCount.
                        info.MaxCapacity = int.TryParse(reader["POS_MAX"].ToString(), out int maxCapacity) ? maxCapacity : (int?)null;
                        info.ActualCapacity = int.TryParse(reader["POS_ACTUAL"].ToString(), out int actualCapacity) ? actualCapacity : (int?)null;
                        info.ShortDescription = reader["DESCRIPTION_SHORT"].ToString();
                        info.LongDescription = reader["DESCRIPTION_LONG"].ToString();
                        info.LocationId = reader["LOCATION_ID"].ToString();
                        info.Status = reader["STATUS"].ToString();
                        info.SupplierId = reader["SUPPLIER_ID"].ToString();
                        info.UseCount = int.TryParse(reader["USE_COUNTER"].ToString(), out int uses) ? uses : (int?)null;

                        info.SetEndTime();
                        rtn.Values.Add(info);
                    }

                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }

        /// <summary>
        /// Lists every sub-unit row for one carrier, with carrierId filling :carrierId and
        /// carrierIdType filling :idType. Each row also reads SUBUNIT_ID_TYPE into UnitIdType.
        /// </summary>
        public async Task<ArrayResult<CarrierSubUnitInfo>> GetCarrierSubUnitsInfo(string carrierId, string carrierIdType)
        {
            string query = QuerySelector.Get(nameof(QueryObject.DefaultQueries), nameof(Files.DefaultQueries.OpCarrierSubunitInfo), new Dictionary<string, string>
            {
                { ":carrierId", carrierId },
                { ":idType", carrierIdType },
            }, true);

            ArrayResult<CarrierSubUnitInfo> rtn = new ArrayResult<CarrierSubUnitInfo>() { Name = "Carrier SubUnitsInfo query" };
            try
            {
                return await ExecuteMesQuery(async (OracleCommand cmd) =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // One CarrierSubUnitInfo is added per row, so a carrier with no sub-units
                    // returns an array with nothing added to Values.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        CarrierSubUnitInfo info = new CarrierSubUnitInfo() { Name = "Carrier SubUnitInfo" };
                        info.UnitId = reader["SUBUNIT_ID"].ToString();
                        info.UnitIdType = reader["SUBUNIT_ID_TYPE"].ToString();
                        info.CarrierId = reader["CAR_ID"].ToString();
                        info.CarrierIdType = reader["CAR_ID_TYPE"].ToString();
                        info.Position = reader["POS_ID"].ToString();
                        info.Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                        info.Deleted = reader.IsDBNull(reader.GetOrdinal("DELETED")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DELETED"));

                        info.SetEndTime();
                        rtn.Values.Add(info);
                    }

                    // The array's SetEndTime follows the per-row calls, as in the other array
                    // queries.
                    rtn.SetEndTime();
                    return rtn;
                }, query);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send($"QueryException : {ex.Message}");
                if (DebugTerminal.IgnoreThrow) return null;
                throw;
            }
        }
        #endregion
    }
}
