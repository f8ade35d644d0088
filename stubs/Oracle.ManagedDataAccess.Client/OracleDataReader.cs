// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader (ODP.NET Core), built with
// -p:DbStandIn=true. It holds the rows that Npgsql's reader gave (read to the end and closed, so the
// connection is free for the next command while these are read). Column names match without regard to
// case (PostgreSQL folds unquoted names to lower case, Oracle to upper case); GetDateTime and GetFloat
// convert the PostgreSQL value to the type the caller asks for, as ODP.NET does for DATE and NUMBER columns.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : IDisposable
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows = new();
        private int _row = -1;

        private OracleDataReader(string[] names)
        {
            _names = names;
        }

        internal static async Task<OracleDataReader> Load(NpgsqlDataReader reader, CancellationToken token)
        {
            await using (reader)
            {
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++) names[i] = reader.GetName(i);
                var rtn = new OracleDataReader(names);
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
        public float GetFloat(int i) => Convert.ToSingle(this[i]);
        public void Close() { }
        public void Dispose() { }
    }
}
