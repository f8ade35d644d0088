using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;

namespace AnalyseTool.DataBase.Query
{
    public partial class Query
    {
        #region ctor

        /// <summary>
        /// The two databases use separate semaphores, so a backlog on one never holds up queries on
        /// the other.
        /// </summary>
        private readonly SemaphoreSlim _mesQueryLock;
        private readonly SemaphoreSlim _productAnalyseQueryLock;

        /// <summary>
        /// The token is kept for the whole instance. It cancels both the wait for a query slot and
        /// the reader calls of every query.
        /// </summary>
        public Query(CancellationToken token = default)
        {
            CancelToken = token;
            // At most three MES queries run at once on this instance, and further callers wait
            // here. The maxCount of 10 only caps how high Release may raise the count.
            _mesQueryLock = new SemaphoreSlim(initialCount: 3, maxCount: 10);
            _productAnalyseQueryLock = new SemaphoreSlim(initialCount: 3, maxCount: 10);
        }

        /// <summary>
        /// Same as the named overload, with "MES" as the query name in the log lines.
        /// </summary>
        public Task<T> ExecuteMesQuery<T>(
            Func<OracleCommand, Task<T>> queryFunc,
            string sql)
        {
            return ExecuteMesQuery(queryFunc, sql, "MES");
        }

        public async Task<T> ExecuteMesQuery<T>(
            Func<OracleCommand, Task<T>> queryFunc,
            string sql,
            string queryName)
        {
            // The wait sits outside the try, so a wait cancelled by CancelToken throws before a
            // slot is taken and the finally never releases a slot this call does not hold.
            await _mesQueryLock.WaitAsync(CancelToken);

            // Logging settings are read once per call, so the SQL line and the END line of one
            // query follow the same settings even if they change while it runs.
            bool logOn = QueryLogging.MesOn;
            QueryLogDetail detail = QueryLogging.MesDetail;
            // A null, empty or whitespace name falls back to "MES" in the log lines.
            string name = string.IsNullOrWhiteSpace(queryName) ? "MES" : queryName;

            try
            {
                // The levels are compared by order, so any detail at or above Verbose also logs
                // the SQL text, and the END line below depends on Timing or Basic.
                if (logOn && detail >= QueryLogDetail.Verbose)
                {
                    DebugTerminal.Log(TerminalLevel.Debug, "MesQuery", "SQL " + name + ": " + QueryLogging.TrimSql(sql));
                }

                // Only the command is disposed in this method. The connection stays with
                // MesDataBaseClient.
                var connection = await MesDataBaseClient.GetConnection();

                using var cmd = connection.CreateCommand();

                cmd.CommandText = sql;
                cmd.FetchSize = 1000;
                // A value of -1 has the Oracle provider fetch the whole LONG or LONG RAW value
                // with each row, so the reader gets the full column without a separate fetch.
                cmd.InitialLONGFetchSize = -1;

                var response = await queryFunc(cmd);

                // Only QueryResult responses are stamped with the end time, pool entry and
                // session. Any other T is returned untouched and logged under the query name.
                if (response is QueryResult result)
                {
                    // Keeps an end time the callback already set, so the timing stops where the
                    // callback chose. Otherwise the time is stamped here, after the callback
                    // returns.
                    if (!result.EndTime.HasValue)
                    {
                        result.SetEndTime();
                    }

                    result.PoolEntry = connection.Database;
                    result.SessionId = connection.AccessToken?.ToString();

                    if (logOn && detail >= QueryLogDetail.Timing)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "MesQuery", "END " + result.Name + " ms=" + result.GetMs);
                    }
                    else if (logOn && detail >= QueryLogDetail.Basic)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "MesQuery", "END " + result.Name);
                    }
                }
                else
                {
                    if (logOn && detail >= QueryLogDetail.Timing)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "MesQuery", "END " + name + " (non-QueryResult)");
                    }
                    else if (logOn && detail >= QueryLogDetail.Basic)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "MesQuery", "END " + name);
                    }
                }

                return response;
            }
            catch (OracleException ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MesQuery", "FAIL " + name, ex);
                throw;
            }
            finally
            {
                // Released in finally so a failed, cancelled or throwing callback still frees its
                // slot; each call that got past the wait releases exactly once.
                _mesQueryLock.Release();
            }
        }

        public async Task<T> ExecuteProductAnalyseQuery<T>(
            Func<SqlCommand, Task<T>> queryFunc,
            string sql)
        {
            await _productAnalyseQueryLock.WaitAsync(CancelToken);

            bool logOn = QueryLogging.PaOn;
            QueryLogDetail detail = QueryLogging.PaDetail;

            string name = "ProductAnalyse";

            try
            {
                if (logOn && detail >= QueryLogDetail.Verbose)
                {
                    DebugTerminal.Log(TerminalLevel.Debug, "PaQuery", "SQL " + name + ": " + QueryLogging.TrimSql(sql));
                }

                var connection = await ProductAnalyseDataBaseClient.GetConnection();

                using var cmd = connection.CreateCommand();

                // SqlCommand is used with its default fetch behaviour. Unlike the MES path, no
                // fetch sizes are set.
                cmd.CommandText = sql;

                var response = await queryFunc(cmd);

                if (response is QueryResult result)
                {
                    if (!result.EndTime.HasValue)
                    {
                        result.SetEndTime();
                    }

                    result.SessionId = connection.AccessToken;
                    result.PoolEntry = connection.Database;

                    if (logOn && detail >= QueryLogDetail.Timing)
                    {
                        // The "0.0" format logs one decimal, so 12.34 ms is written as "12.3".
                        DebugTerminal.Log(TerminalLevel.Info, "PaQuery", "END " + result.Name + " ms=" + result.GetMs.ToString("0.0"));
                    }
                    else if (logOn && detail >= QueryLogDetail.Basic)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "PaQuery", "END " + result.Name);
                    }
                }
                else
                {
                    if (logOn && detail >= QueryLogDetail.Timing)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "PaQuery", "END " + name + " (non-QueryResult)");
                    }
                    else if (logOn && detail >= QueryLogDetail.Basic)
                    {
                        DebugTerminal.Log(TerminalLevel.Info, "PaQuery", "END " + name);
                    }
                }

                return response;
            }
            catch (SqlException ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "PaQuery", "FAIL " + name, ex);
                throw;
            }
            finally
            {
                _productAnalyseQueryLock.Release();
            }
        }

        #endregion

        /// <summary>
        /// Retrieves information about the specified unit from the database.
        /// </summary>
        /// <remarks>The returned UnitInfo object reflects the current state of the specified unit. If the
        /// unit does not exist, the result may be null. This method is asynchronous and should be awaited.</remarks>
        /// <param name="unitId">The unique identifier of the unit to retrieve information for. Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the UnitInfo for the specified
        /// unit, or null if no unit with the given ID is found.</returns>
        public async Task<UnitInfo> GetUnitBaseInfo(string unitId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "UnitInfo", new()
            {
                {":unitId", unitId},
            });

            // The result object is created before the query and filled by the callback, so the
            // wrapper receives and stamps the same instance.
            UnitInfo rtn = new()
            {
                Name = "Unit query",
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
            {
                using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                // The loop returns inside its first pass, so only the first row is used. With no
                // rows the method returns null, not the empty rtn.
                while (await reader.ReadAsync(CancelToken))
                {
                    rtn.UnitId = cmd.Parameters.Add(":unitId", unitId).Value.ToString();
                    rtn.UnitIdType = Converters.ResArrayToUnitIdType(reader["BITRAG_STATUS"].ToString(), reader["SERIALIZED"].ToString());
                    rtn.Product = reader["PROD"].ToString();
                    rtn.ProductDesc = reader["PROD_DESC"].ToString();
                    rtn.Material = reader["MATERIAL_ID"].ToString();
                    rtn.LastStatus = Converters.ResToUnitStatus(reader["STATUS"].ToString());
                    rtn.LastHistMainline = reader["HIST_MAINLINE"].ToString();
                    rtn.LastHistStep = reader["HIST_STEP"].ToString();
                    rtn.LastStepId = reader["STEP_ID"].ToString();
                    // A NULL HIST_DATE becomes null instead of making GetDateTime throw.
                    rtn.LastHistDate = reader.IsDBNull(reader.GetOrdinal("HIST_DATE")) ? null : reader.GetDateTime(reader.GetOrdinal("HIST_DATE"));
                    rtn.LastDate = reader.IsDBNull(reader.GetOrdinal("DATED")) ? null : reader.GetDateTime(reader.GetOrdinal("DATED"));
                    rtn.Bitrag = reader["BITRAG_STATUS"].ToString();
                    rtn.BitragState = Converters.ResToBitragState(reader["BITRAG_STATUS"].ToString());
                    // The parse ignores case, and empty or unknown text gives null. A numeric
                    // string also parses, even when it names no defined UnitLocation member.
                    rtn.Location = Enum.TryParse(reader["LOCATION_ID"].ToString(), true, out UnitLocation location) ? location : null;

                    // The end time is set before returning, so the wrapper keeps it rather than
                    // stamping its own.
                    rtn.SetEndTime();
                    return rtn;
                }
                return null;
            }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MES", "GetUnitInfo", ex);
                // With IgnoreThrow set, errors are logged and null is returned, so callers must
                // handle a null result as well as a thrown exception.
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Asynchronously retrieves the previous unit ID for the specified unit.
        /// </summary>
        /// <remarks>If the unit does not exist or there is no previous unit ID, the returned result
        /// will contain a null value for the unit ID. This method may throw an exception if the underlying data access
        /// fails.</remarks>
        /// <param name="unitId">The unique identifier of the unit for which to retrieve the previous unit ID. Cannot be null or empty.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a StringResult with the previous
        /// unit ID if available; otherwise, its value is not set.</returns>
        public async Task<StringResult> GetBeforeUnitId(string unitId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "BeforeUnitId", new()
            {
                {":unitId", unitId},
            });

            StringResult rtn = new()
            {
                Name = "Before UnitId query",
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Only the first row is read. With no row, RawValue stays unset but the result
                    // is still returned, with its end time set.
                    if (await reader.ReadAsync(CancelToken))
                    {
                        // RawValue holds the raw column object, so a NULL column arrives as DBNull
                        // rather than null.
                        rtn.RawValue = reader["UNIT_ID_IN"];
                    }
                    rtn.SetEndTime();
                    return rtn;
                }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MES", "GetBeforeUnitId", ex);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Retrieves a list of unit ID change records that occurred before the specified unit ID.
        /// </summary>
        /// <remarks>The returned list may be empty if no matching records are found. This method performs
        /// asynchronous database access and should be awaited.</remarks>
        /// <param name="unitId">The unit ID to use as the reference point when searching for previous unit ID changes. Cannot be null or
        /// empty.</param>
        /// <returns>An ArrayResult containing one or more UnitIdChangeInfo objects representing unit ID changes that took place
        /// before the specified unit ID. Returns an empty list if no such records are found.</returns>
        public async Task<ArrayResult<UnitIdChangeInfo>> GetBeforeAllUnitId(string unitId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "BeforeAllUnitId", new()
            {
                {":unitId", unitId},
            });

            ArrayResult<UnitIdChangeInfo> rtn = new()
            {
                Name = "Before UnitId list query",
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Every row is added in reader order. With no rows the result is returned with
                    // an empty Values list.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        UnitIdChangeInfo unit = new()
                        {
                            Name = "UnitIdChangeInfo",
                            OutUnitId = reader["UNIT_ID_OUT"].ToString(),
                            OutUnitIdType = reader["UNIT_ID_OUT_TYPE"].ToString(),
                            InUnitId = reader["UNIT_ID_IN"].ToString(),
                            InUnitIdType = reader["UNIT_ID_IN_TYPE"].ToString(),
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                        };
                        unit.SetEndTime();
                        rtn.Values.Add(unit);
                    }
                    rtn.SetEndTime();
                    return rtn;
                }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MES", "GetBeforeUnitId", ex);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Asynchronously retrieves the subsequent unit ID for the specified unit, optionally excluding a specified
        /// prior unit ID.
        /// </summary>
        /// <remarks>If no subsequent unit ID is found, the returned result will contain a null RawValue.
        /// The method may return null if an error occurs and error suppression is enabled.</remarks>
        /// <param name="unitId">The unique identifier of the unit for which to retrieve the subsequent unit ID. Cannot be null or empty.</param>
        /// <param name="beforeUnitId">The unique identifier of the unit to exclude from the search, or <see langword="null"/> to indicate that no
        /// unit should be excluded.</param>
        /// <returns>A StringResult containing the subsequent unit ID for the specified unit, or null if an error occurs and
        /// error suppression is enabled.</returns>
        public async Task<StringResult> GetAfterUnitId(string unitId, string beforeUnitId = null)
        {
            // Unlike the other lookups, the SQL is built inside the try, so a failure in
            // QuerySelector is also logged and subject to IgnoreThrow.
            try
            {
                // A whitespace-only beforeUnitId counts as absent, the same as null.
                if (string.IsNullOrWhiteSpace(beforeUnitId))
                {
                    beforeUnitId = null;
                }
                string sql = QuerySelector.Get("DefaultQueries", "AfterUnitId", new()
                {
                    {":unitId", unitId},
                    {":beforeId", beforeUnitId ?? string.Empty},
                });

                StringResult rtn = new()
                {
                    Name = "After UnitId query"
                };

                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    if (await reader.ReadAsync(CancelToken))
                    {
                        rtn.RawValue = reader["UNIT_ID_OUT"];
                    }
                    rtn.SetEndTime();
                    return rtn;

                }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MES", "GetAfterUnitId", ex);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Asynchronously retrieves all unit ID changes that occurred after the specified unit ID.
        /// </summary>
        /// <remarks>The returned result may contain an empty list if no matching records are found. Each
        /// item in the result describes a change event for a unit, including identifiers and types for both previous
        /// and new unit IDs, as well as the time of the change.</remarks>
        /// <param name="unitId">The unit ID to use as the reference point for retrieving subsequent unit ID changes. The result will include
        /// changes that occurred after this unit ID. Cannot be null or empty.</param>
        /// <returns>An ArrayResult containing UnitIdChangeInfo objects representing changes to unit IDs that occurred after the
        /// specified unit ID. Returns an empty list if no such changes are found.</returns>
        public async Task<ArrayResult<UnitIdChangeInfo>> GetAfterAllUnitId(string unitId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "AfterAllUnitId", new()
            {
                {":unitId", unitId},
            });

            ArrayResult<UnitIdChangeInfo> rtn = new()
            {
                Name = "Before UnitId list query"
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Each row becomes its own entry with its own end time. The list end time is
                    // set once after the last row.
                    while (await reader.ReadAsync(CancelToken))
                    {
                        UnitIdChangeInfo unit = new()
                        {
                            Name = "UnitIdChangeInfo",
                            OutUnitId = reader["UNIT_ID_OUT"].ToString(),
                            OutUnitIdType = reader["UNIT_ID_OUT_TYPE"].ToString(),
                            InUnitId = reader["UNIT_ID_IN"].ToString(),
                            InUnitIdType = reader["UNIT_ID_IN_TYPE"].ToString(),
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                        };
                        unit.SetEndTime();
                        rtn.Values.Add(unit);
                    }
                    rtn.SetEndTime();
                    return rtn;

                }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Log(TerminalLevel.Error, "MES", "GetBeforeUnitId", ex);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Retrieves a collection of WIP (Work In Process) information for the specified unit ID.
        /// </summary>
        /// <remarks>This method performs an asynchronous database query and should typically be awaited.
        /// If an error occurs during retrieval, the method may return null or throw an exception, depending on the
        /// error suppression setting.</remarks>
        /// <param name="unitId">The unique identifier of the unit whose WIP information is to be retrieved. Cannot be null or empty.</param>
        /// <returns>An ArrayResult containing WipInfo objects for the specified unit ID. The collection may be empty if no WIP
        /// information is found.</returns>
        public async Task<ArrayResult<WipInfo>> GetWipInfo(string unitId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "WipInfo", new()
            {
                {":unitId", unitId},
            });

            ArrayResult<WipInfo> rtn = new()
            {
                Name = "WipInfo query",
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    while (await reader.ReadAsync(CancelToken))
                    {
                        WipInfo unit = new()
                        {
                            Name = "WipInfo",
                            Order = reader["ORDER_INFO"].ToString(),
                            OrderTerminated = reader.IsDBNull(reader.GetOrdinal("ORDER_TERM")) ? null : reader.GetDateTime(reader.GetOrdinal("ORDER_TERM")),
                            UnitId = reader["UNIT_ID"].ToString(),
                            LockId = reader["LOCK_ID"].ToString(),
                            SubsetId = reader["SUBSET_ID"].ToString(),
                            Process = reader["PROCESS"].ToString(),
                            UnitIdType = reader["ID_TYPE"].ToString(),
                            Material = reader["MATERIAL"].ToString(),
                            Equipment = reader["EQUIPMENT"].ToString(),
                            Station = reader["STATION"].ToString(),
                            StationDescription = reader["DESC_SHORT"].ToString(),
                            Result = Converters.ResArrayToUnitState(
                                    reader["CHECKIN"].ToString(),
                                    reader["FAIL"].ToString(),
                                    reader["YIELD"].ToString(),
                                    reader["LOSS"].ToString()),
                            Created = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED")),
                            Updated = reader.IsDBNull(reader.GetOrdinal("UPDATED")) ? null : reader.GetDateTime(reader.GetOrdinal("UPDATED")),
                            OrderLockId = reader["ORDER_LOCK_DESC"].ToString(),
                            IsHistory = reader["IS_HISTORY"].ToString() == "TRUE",
                        };
                        // A blank LockId or "0" means the row has no lock, so LockInfo stays null.
                        // The LOCK_* columns are read only for a real lock id.
                        if (!string.IsNullOrWhiteSpace(unit.LockId) && unit.LockId != "0")
                        {
                            unit.LockInfo = new LockInfoShort()
                            {
                                Name = "Order LockInfo",
                                Id = unit.LockId,
                                StepId = reader["LOCK_STEP_ID"].ToString(),
                                Operator = reader["LOCK_OPERATOR"].ToString(),
                                Comment = reader["LOCK_COMMENT"].ToString(),
                                Created = reader.IsDBNull(reader.GetOrdinal("LOCK_CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("LOCK_CREATED")),
                            };
                            unit.LockInfo?.SetEndTime();
                        }
                        unit.SetEndTime();
                        rtn.Values.Add(unit);
                    }
                    // No end time is set on the list here. If ArrayResult is a QueryResult, the
                    // wrapper stamps it after this callback returns.
                    return rtn;
                }, sql);
            }
            catch (Exception ex)
            {
                // This handler passes only the exception message to DebugTerminal.Send, not the
                // exception object as the other lookups do.
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }
                throw;
            }
        }

        /// <summary>
        /// Looks up a single lock by its id. With no matching row it returns the LockInfo with only
        /// Name set, and any end time comes from the wrapper.
        /// </summary>
        public async Task<LockInfo> GetWipLockInfo(string lockId)
        {
            string sql = QuerySelector.Get("DefaultQueries", "WipLockInfo", new()
            {
                {":lockId", lockId},
            });

            LockInfo rtn = new()
            {
                Name = "LockInfo query",
            };

            try
            {
                return await ExecuteMesQuery(async cmd =>
                {
                    using OracleDataReader reader = await cmd.ExecuteReaderAsync(CancelToken);
                    // Only the first row is used. Further rows are ignored.
                    if (await reader.ReadAsync(CancelToken))
                    {
                        rtn.Order = reader["JOB"].ToString();
                        rtn.LockId = reader["LOCK_DESCRIPT"].ToString();
                        rtn.LockOperator = reader["OPERATOR"].ToString();
                        rtn.LockComment = reader["USER_COMMENT"].ToString();
                        rtn.LockFrom = reader["UNIT_ID_IN"].ToString();
                        // NULL CREATED or DELETED columns become null dates instead of making
                        // GetDateTime throw.
                        rtn.LockCreated = reader.IsDBNull(reader.GetOrdinal("CREATED")) ? null : reader.GetDateTime(reader.GetOrdinal("CREATED"));
                        rtn.LockDeleted = reader.IsDBNull(reader.GetOrdinal("DELETED")) ? null : reader.GetDateTime(reader.GetOrdinal("DELETED"));
                        rtn.UnlockOperator = reader["UNLOCK_OPERATOR"].ToString();
                        rtn.UnlockComment = reader["UNLOCK_USER_COMMENT"].ToString();
                        rtn.SetEndTime();
                    }
                    return rtn;
                }, sql);
            }
            catch (Exception ex)
            {
                DebugTerminal.Send("QueryException : " + ex.Message);
                if (DebugTerminal.IgnoreThrow)
                {
                    return null;
                }
                throw;
            }
        }
    }
}
