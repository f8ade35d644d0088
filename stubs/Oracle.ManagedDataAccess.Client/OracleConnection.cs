// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection and OracleConfiguration (ODP.NET Core,
// package Oracle.ManagedDataAccess.Core), built with -p:DbStandIn=true. It hands on to PostgreSQL
// through Npgsql. The connection string is an Npgsql one; a vendor string that names an Oracle server
// ("Data Source=...", as in MesDataBaseClient) is resolved to the PostgreSQL that the setting
// MES_DB_CONNECTION names (default below), so no run reaches the hosts named in the code.
// PostgreSQL runs one command at a time on a connection, ODP.NET lets them overlap: the commands of one
// connection take turns (Gate), and a reader holds its rows, so the next command need not wait for it.
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public static class OracleConfiguration
    {
        public static string Program { get; set; }
    }

    public sealed class OracleConnection : IDisposable
    {
        internal const string DefaultConnectionString = "Host=127.0.0.1;Port=5432;Database=analysetool_mes;Username=analysetool;Password=analysetool";
        internal readonly NpgsqlConnection Npgsql;
        internal readonly SemaphoreSlim Gate = new(1, 1);

        public OracleConnection(string connectionString)
        {
            if (connectionString.Contains("Data Source", StringComparison.OrdinalIgnoreCase))
                connectionString = Environment.GetEnvironmentVariable("MES_DB_CONNECTION") ?? DefaultConnectionString;
            Npgsql = new NpgsqlConnection(connectionString);
        }

        public string ModuleName { get; set; }
        public string ActionName { get; set; }
        public string Database => Npgsql.Database;
        public string DatabaseName => Npgsql.Database;
        public int ConnectionId => Npgsql.ProcessID;
        public string ServerVersion => Npgsql.ServerVersion;
        public string HostName => Npgsql.Host;
        public string DataSource => Npgsql.DataSource;
        // No token authentication is used against the stand-in, so there is no token.
        public object AccessToken => null;

        public async Task OpenAsync()
        {
            try { await Npgsql.OpenAsync(); }
            catch (Exception e) when (OracleException.IsDbError(e)) { throw OracleException.From(e, this); }
        }

        // Request boundaries only matter to ODP.NET's pool; Npgsql has no such call.
        public void BeginRequest() { }
        public void EndRequest() { }

        public OracleCommand CreateCommand() => new OracleCommand(this);
        public void Close() => Npgsql.Close();
        public void Dispose() => Npgsql.Dispose();
        public static void ClearAllPools() => NpgsqlConnection.ClearAllPools();

        internal bool IsOpen => Npgsql.FullState.HasFlag(ConnectionState.Open);
    }
}
