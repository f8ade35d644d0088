// Stand-in for System.Data.SqlClient.SqlCommand, SqlDataReader and SqlException (package
// System.Data.SqlClient), built with -p:DbStandIn=true. The SQL passes through to PostgreSQL (Npgsql)
// as written; a PostgreSQL error surfaces as SqlException with its message. The reader matches column
// names without regard to case, and GetDateTime/GetInt32 convert the value to the type asked for.
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        private readonly NpgsqlCommand _command;

        internal SqlCommand(SqlConnection connection)
        {
            _command = connection.Npgsql.CreateCommand();
        }

        public string CommandText { get; set; }

        public async Task<SqlDataReader> ExecuteReaderAsync(CancellationToken token = default)
        {
            _command.CommandText = CommandText;
            try { return new SqlDataReader(await _command.ExecuteReaderAsync(token)); }
            catch (Exception e) when (e is DbException || e is InvalidOperationException) { throw new SqlException(e); }
        }

        public void Dispose() => _command.Dispose();
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader _reader;

        internal SqlDataReader(NpgsqlDataReader reader)
        {
            _reader = reader;
        }

        public object this[string name] => _reader[name];
        public object this[int i] => _reader[i];

        public async Task<bool> ReadAsync(CancellationToken token = default)
        {
            try { return await _reader.ReadAsync(token); }
            catch (Exception e) when (e is DbException || e is InvalidOperationException) { throw new SqlException(e); }
        }

        public int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public bool IsDBNull(int i) => _reader.IsDBNull(i);
        public DateTime GetDateTime(int i) => _reader.GetValue(i) is DateTimeOffset d ? d.DateTime : Convert.ToDateTime(_reader.GetValue(i));
        public int GetInt32(int i) => Convert.ToInt32(_reader.GetValue(i));
        public void Dispose() => _reader.Dispose();
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(Exception inner) : base(inner.Message, inner) { }
    }
}
