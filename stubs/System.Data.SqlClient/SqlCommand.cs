// Stand-in for System.Data.SqlClient.SqlCommand, SqlDataReader and SqlException (package
// System.Data.SqlClient), built with -p:DbStandIn=true. The SQL passes through to PostgreSQL (Npgsql)
// as written; a PostgreSQL error surfaces as SqlException with its message. The reader holds the rows
// that Npgsql's reader gave (read to the end and closed, so the connection is free for the next command),
// matches column names without regard to case, and GetDateTime/GetInt32 convert the value to the type asked for.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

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
            try { return await SqlDataReader.Load(await _command.ExecuteReaderAsync(token), token); }
            catch (Exception e) when (e is DbException || e is InvalidOperationException) { throw new SqlException(e); }
            finally { _connection.Gate.Release(); }
        }

        public void Dispose() => _command.Dispose();
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows = new();
        private int _row = -1;

        private SqlDataReader(string[] names)
        {
            _names = names;
        }

        internal static async Task<SqlDataReader> Load(NpgsqlDataReader reader, CancellationToken token)
        {
            await using (reader)
            {
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++) names[i] = reader.GetName(i);
                var rtn = new SqlDataReader(names);
                while (await reader.ReadAsync(token))
                {
                    var row = new object[names.Length];
                    reader.GetValues(row);
                    rtn._rows.Add(row);
                }
                return rtn;
            }
        }

        public object this[string name] => this[GetOrdinal(name)];
        public object this[int i] => _rows[_row][i];

        public Task<bool> ReadAsync(CancellationToken token = default) =>
            token.IsCancellationRequested ? Task.FromCanceled<bool>(token) : Task.FromResult(++_row < _rows.Count);

        public int GetOrdinal(string name)
        {
            int i = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException($"Field not found in row: {name}");
        }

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
