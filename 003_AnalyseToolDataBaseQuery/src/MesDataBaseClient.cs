using System;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Holds one shared Oracle connection for the whole process; every member reads and replaces
    /// the same static field.
    /// </summary>
    public static class MesDataBaseClient
    {
        static private OracleConnection? _connection;
        private const string ConString = "User Id=<user>;Password=<password>;Data Source=mesdb.example:1521/reporting;Max Pool Size=50;Min Pool Size=5;Pooling=true;Statement Cache Size=20;Connection Timeout=60;Connection Lifetime=120;Self Tuning=false;Statement Cache Purge=true;Incr Pool Size=2;Decr Pool Size=1";
        static private string? _programName;

        /// <summary>
        /// Tries to set or get the program name for Oracle configuration. If the connection exists, no changes are made.
        /// </summary>
        public static string ProgramName
        {
            get => _programName!;
            set
            {
                // Once a connection exists the program name is frozen; it can only change between
                // Disconnect and the next Connect.
                if (_connection is not null) return;
                // A null value writes the fallback name to the Oracle configuration, but the
                // getter then returns null.
                OracleConfiguration.Program = value ?? "AnalyseTool 2.X";
                _programName = value;
            }
        }

        /// <summary>
        /// Connects to the database using the provided connection string or the default connection string.
        /// </summary>
        /// <param name="customConnectionString">Optional custom connection string. If not provided, the default connection string will be used.</param>
        public static async Task Connect(string? customConnectionString = null)
        {
            // Connecting again always tears down the previous connection first, so there is at
            // most one open connection.
            if (_connection != null) await Disconnect();
            _connection = new OracleConnection(string.IsNullOrEmpty(customConnectionString) ? ConString : customConnectionString);
            try
            {
                DebugTerminal.Log(TerminalLevel.Info, $"MES", $"Connecting...");
                await _connection.OpenAsync();

                _connection.ModuleName = "AnalyseTool 2.X";
                _connection.ActionName = "AnalyseTool 2.X";
                // The session setup below runs between BeginRequest and EndRequest on the same
                // connection.
                _connection.BeginRequest();

                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = """

                                    BEGIN
                                        EXECUTE IMMEDIATE 'ALTER SESSION SET CURSOR_SHARING = FORCE';
                                        EXECUTE IMMEDIATE 'ALTER SESSION SET SESSION_CACHED_CURSORS = 20';
                                    END;
                    """;
                    await cmd.ExecuteNonQueryAsync();
                    DebugTerminal.Log(TerminalLevel.Info, $"MES", $"Connection successful");
                }

                // Skipped if the session setup throws; the catch goes straight to Disconnect,
                // which calls EndRequest itself.
                _connection.EndRequest();
            }
            catch (Exception e)
            {
                DebugTerminal.Log(TerminalLevel.Error, $"MES", e.Message, e);
                // Clears the static field before rethrowing, so after a failed connect
                // GetConnection sees null and tries again.
                await Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Disconnects from the current database connection.
        /// </summary>
        public static async Task Disconnect()
        {
            if (_connection is null) return;

            // Ending the request and closing cursors is best effort; an unopened or dead session
            // makes this throw, and teardown carries on regardless.
            try
            {
                _connection.EndRequest();
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = "BEGIN DBMS_SESSION.CLOSE_ALL_CURSORS; END;";
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                _connection.Close();
                _connection.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Cleared in finally so a failed Close or Dispose cannot leave a stale connection
                // behind.
                _connection = null;
            }

            DebugTerminal.Log(TerminalLevel.Info, $"MES", $"Disconnected");
        }

        /// <summary>
        /// Asynchronously gets a valid connection, performing checks and reconnects if needed. Returns null on failure.
        /// </summary>
        /// <param name="autoReconnect">Whether to attempt to auto reconnect if no connection</param>
        /// <param name="rawConnection">If true, bypasses validation and returns the raw connection (even if null).</param>
        /// <returns>A task representing the connection.</returns>
        public static async Task<OracleConnection?> GetConnection(bool autoReconnect = true, bool rawConnection = false)
        {
            // Each call overwrites the public AutoReconnect flag with the value passed this time.
            AutoReconnect = autoReconnect;

            // The raw path skips all checks and never reconnects.
            if (rawConnection) return _connection; // Raw connection retrieval

            try
            {
                // Reconnects only when no connection exists; an existing one is probed below
                // instead.
                if (autoReconnect && _connection is null)
                {
                    DebugTerminal.Log(TerminalLevel.Warn, $"MES", $"Auto reconnecting");
                    DebugTerminal.Log(TerminalLevel.Warn, $"MES", $"Pool clearing");
                    OracleConnection.ClearAllPools();
                    _connection?.Close();
                    _connection?.Dispose();

                    await Connect();
                }

                // Probes the session with a round trip on DUAL, so a connection that looks open
                // but is dead fails here.
                using var cmd = _connection?.CreateCommand();
                if (cmd != null)
                {
                    cmd.CommandText = "SELECT * FROM DUAL";
                    (await cmd.ExecuteReaderAsync()).Close();
                    return _connection;
                }
            }
            catch (OracleException ex)
            {
                DebugTerminal.Log(TerminalLevel.Warn, $"MES", $"Connection exception", ex);
                // Non-fatal Oracle errors return null without reconnecting; only errors matched by
                // IsFatalError trigger a rebuild.
                if (!ex.IsFatalError()) return null;

                try
                {
                    if (!autoReconnect) return null;

                    DebugTerminal.Log(TerminalLevel.Warn, $"MES", $"Pool clearing");
                    // Clears every pool so the reconnect cannot reuse a broken pooled session.
                    OracleConnection.ClearAllPools();
                    _connection?.Close();
                    _connection?.Dispose();
                    _connection = null;

                    await Connect();

                    using var cmd = _connection?.CreateCommand();
                    if (cmd != null)
                    {
                        cmd.CommandText = "SELECT * FROM DUAL";
                        (await cmd.ExecuteReaderAsync()).Close();
                        DebugTerminal.Log(TerminalLevel.Info, $"MES", $"Reconnected");
                        return _connection;
                    }
                }
                catch (Exception e)
                {
                    DebugTerminal.Error(e.Message, e);
                }

                return null;
            }

            // Also reached when the connection is still null after an auto reconnect, or when
            // autoReconnect is false and none exists.
            return null;
        }

        public static bool AutoReconnect { get; private set; } = true;

        public static Task SelfDestruct()
        {
            try
            {
                _connection = null;
                return Task.FromResult<OracleConnection?>(null);
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>
        /// Matches by error number and also by message text, since some failures arrive with the
        /// code only inside the message. Any message containing "timeout" counts as fatal.
        /// </summary>
        internal static bool IsFatalError(this OracleException ex) =>
            ex.Number == 3113 || // ORA-03113: end-of-file on communication channel
            ex.Number == 3114 || // ORA-03114: not connected to Oracle
            ex.Number == 12545 || // ORA-12545: Connect failed because target host or object does not exist
            ex.Number == 12571 || // ORA-12571: TNS:packet writer failure
            ex.Number == 12170 || // ORA-12170: Connect timeout occurred
            ex.Message.ToLower().Contains("timeout") || // Timeout errors
            ex.Number == 1012 || // ORA-01012: Not logged on
            ex.Number == 2396 || // ORA-02396: Exceeded maximum idle time, please connect again
            ex.Number == 3135 || // ORA-03135: Connection lost contact
            ex.Message.ToLower().Contains("3113") || // ORA-03113: End-of-file on communication channel
            ex.Message.ToLower().Contains("3114") || // ORA-03114: Not connected to Oracle
            ex.Message.ToLower().Contains("12545") || // ORA-12545: Connect failed due to target host or object does not exist
            ex.Message.ToLower().Contains("12571") || // ORA-12571: TNS Packet writer failure
            ex.Message.ToLower().Contains("12170") || // ORA-12170: Connection Attempt Timed Out
            ex.Message.ToLower().Contains("12537") || // ORA-12537: TNS:connection closed
            ex.Message.ToLower().Contains("01012") || // ORA-01012: Not logged on
            ex.Message.ToLower().Contains("02396") || // ORA-02396: Exceeded maximum idle time
            ex.Message.ToLower().Contains("03135") || // ORA-03135: Connection lost contact
            ex.Message.ToLower().Contains("02399"); // ORA-02399: Exceeded maximum connect time, please connect again
    }
}
