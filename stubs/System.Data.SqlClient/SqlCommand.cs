// Stand-in for System.Data.SqlClient.SqlCommand, SqlDataReader and SqlException (package
// System.Data.SqlClient), built with -p:DbStandIn=true. The SQL passes through to PostgreSQL (Npgsql)
// as written; a PostgreSQL error surfaces as SqlException with its message. The reader reads the rows HeldRows
// holds (Npgsql's reader read to the end and closed, so the connection is free for the next command), matches
// column names without regard to case, and GetDateTime/GetInt32 convert the value to the type asked for.
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using StandIn.Db;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        private readonly SqlConnection _connection;
        private readonly NpgsqlCommand _command;

        internal SqlCommand(SqlConnection connection)
        {
            _connection = connection;
            _command = connection.Npgsql.CreateCommand();
        }

        public string CommandText { get; set; }

        public async Task<SqlDataReader> ExecuteReaderAsync(CancellationToken token = default)
        {
            _command.CommandText = CommandText;
            await _connection.Gate.WaitAsync(token);
            try { return new SqlDataReader(await HeldRows.Load(await _command.ExecuteReaderAsync(token), token)); }
            catch (Exception e) when (e is DbException || e is InvalidOperationException) { throw new SqlException(e); }
            finally { _connection.Gate.Release(); }
        }

        public void Dispose() => _command.Dispose();
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly HeldRows _rows;

        internal SqlDataReader(HeldRows rows)
        {
            _rows = rows;
        }

        public object this[string name] => _rows[_rows.GetOrdinal(name)];
        public object this[int i] => _rows[i];
        public Task<bool> ReadAsync(CancellationToken token = default) => _rows.ReadAsync(token);
        public int GetOrdinal(string name) => _rows.GetOrdinal(name);
        public bool IsDBNull(int i) => this[i] is DBNull;
        public DateTime GetDateTime(int i) => this[i] is DateTimeOffset d ? d.DateTime : Convert.ToDateTime(this[i]);
        public int GetInt32(int i) => Convert.ToInt32(this[i]);
        public void Dispose() { }
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(Exception inner) : base(inner.Message, inner) { }
    }
}
