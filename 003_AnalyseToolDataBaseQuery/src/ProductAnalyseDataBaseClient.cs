using System;
using System.Threading.Tasks;


namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Holds one shared SQL Server connection for the process; members replace the same static
    /// field.
    /// </summary>
    public static class ProductAnalyseDataBaseClient
    {
        private static System.Data.SqlClient.SqlConnection? _connection;
        private const string ConString = "Data Source=sqlserver.example;Initial Catalog=ProductionAnalyze;Persist Security Info=False;User ID=<user>;Password=<password>;TrustServerCertificate=True;MultipleActiveResultSets=True";


        /// <summary>
        /// Connects to the database using the provided connection string or the default connection string.
        /// </summary>
        /// <param name="customConnectionString">Optional custom connection string. If not provided, the default connection string will be used.</param>
        public static async Task Connect(string? customConnectionString = null)
        {
            // Any existing connection is closed before a new one is created.
            if (_connection != null) await Disconnect();

            _connection = new System.Data.SqlClient.SqlConnection(string.IsNullOrEmpty(customConnectionString) ? ConString : customConnectionString);

            try
            {
                DebugTerminal.Log(TerminalLevel.Info, $"ProductAnalyse", $"Connecting...");
                await _connection.OpenAsync();
                DebugTerminal.Log(TerminalLevel.Info, $"ProductAnalyse", $"Connection successful");
            }
            catch (Exception e)
            {
                // Open failures are logged, the field is cleared and the caller gets the exception.
                DebugTerminal.Error("ProductAnalyse", e);
                await Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Disconnects from the database.
        /// </summary>
        public static Task Disconnect()
        {
            try
            {
                DebugTerminal.Log(TerminalLevel.Info, $"ProductAnalyse", $"Disconnecting...");

                // Logs "Disconnecting..." even when there is nothing to close.
                if (_connection is null) return Task.CompletedTask;

                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
            catch (Exception e)
            {
                DebugTerminal.Error("ProductAnalyse", e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Asynchronously gets a valid connection, performing checks and reconnects if needed. Returns null on failure; a failed reconnect throws its error.
        /// </summary>
        /// <param name="autoReconnect">Whether to attempt to auto reconnect if no connection</param>
        /// <param name="rawConnection">If true, bypasses validation and returns the raw connection (even if null).</param>
        /// <returns>A task representing the connection.</returns>
        public static async Task<System.Data.SqlClient.SqlConnection?> GetConnection(bool autoReconnect = true,
            bool rawConnection = false)
        {
            // The raw path skips the state check and never reconnects.
            if (rawConnection) return _connection; // Raw connection retrieval

            if (_connection == null && autoReconnect) await Connect();
            if (_connection == null && !autoReconnect) return null;

            try
            {
                // Relies on State alone, with no round trip, so a broken connection reported as
                // Open is returned as is.
                if (_connection?.State == System.Data.ConnectionState.Open) return _connection;

                if (autoReconnect)
                {
                    DebugTerminal.Log(TerminalLevel.Warn, $"ProductAnalyse", $"Connection lost. Trying to reconnect...");
                    await Connect();
                    DebugTerminal.Log(TerminalLevel.Warn, $"ProductAnalyse", $"Reconnected");
                    return _connection;
                }

                DebugTerminal.Log(TerminalLevel.Error, $"ProductAnalyse", $"Connection lost");
                return null;
            }
            catch (Exception e)
            {
                DebugTerminal.Error("ProductAnalyse", e);
                
                if (autoReconnect)
                {
                    DebugTerminal.Log(TerminalLevel.Warn, $"ProductAnalyse", $"Connection lost. Trying to reconnect...");
                    await Disconnect();
                    await Connect();
                    DebugTerminal.Log(TerminalLevel.Warn, $"ProductAnalyse", $"Reconnected");
                    return _connection;
                }
            }

            return null;
        }
    }
}
