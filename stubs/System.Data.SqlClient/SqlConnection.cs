// Stand-in for System.Data.SqlClient.SqlConnection (package System.Data.SqlClient), built with
// -p:DbStandIn=true. It hands on to PostgreSQL through Npgsql. The connection string is an Npgsql
// one; a vendor string that names a SQL Server ("Data Source=...", as in
// ProductAnalyseDataBaseClient) is resolved to the PostgreSQL that the setting PA_DB_CONNECTION
// names (default below), so no run reaches the hosts named in the code.
// PostgreSQL runs one command at a time on a connection, SqlClient with MultipleActiveResultSets lets them
// overlap: the commands of one connection take turns (Gate), and a reader holds its rows (SqlCommand.cs).
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal const string DefaultConnectionString = "Host=127.0.0.1;Port=5432;Database=analysetool_pa;Username=analysetool;Password=analysetool";
        internal readonly NpgsqlConnection Npgsql;
        internal readonly SemaphoreSlim Gate = new(1, 1);

        public SqlConnection(string connectionString)
        {
            if (connectionString.Contains("Data Source", StringComparison.OrdinalIgnoreCase))
                connectionString = Environment.GetEnvironmentVariable("PA_DB_CONNECTION") ?? DefaultConnectionString;
            Npgsql = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State => Npgsql.State;
        public string Database => Npgsql.Database;
        public string DataSource => Npgsql.DataSource;
        public string ServerVersion => Npgsql.ServerVersion;
        // Like SqlClient: the client's own id of the connection, and the machine name when the
        // connection string names no workstation.
        public Guid ClientConnectionId { get; } = Guid.NewGuid();
        public string WorkstationId => Environment.MachineName;
        public string AccessToken { get; set; }

        public async Task OpenAsync()
        {
            try { await Npgsql.OpenAsync(); }
            catch (Exception e) when (e is DbException || e is InvalidOperationException) { throw new SqlException(e); }
        }

        public SqlCommand CreateCommand() => new SqlCommand(this);
        public void Close() => Npgsql.Close();
        public void Dispose() => Npgsql.Dispose();
    }
}
