// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader (ODP.NET Core), built with
// -p:DbStandIn=true, over Npgsql's reader. Column names match without regard to case (PostgreSQL
// folds unquoted names to lower case, Oracle to upper case); GetDateTime and GetFloat convert the
// PostgreSQL value to the type the caller asks for, as ODP.NET does for DATE and NUMBER columns.
using System;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : IDisposable
    {
        private readonly NpgsqlDataReader _reader;
        private readonly OracleConnection _connection;

        internal OracleDataReader(NpgsqlDataReader reader, OracleConnection connection)
        {
            _reader = reader;
            _connection = connection;
        }

        public object this[string name] => _reader[name];
        public object this[int i] => _reader[i];

        public async Task<bool> ReadAsync(CancellationToken token = default)
        {
            try { return await _reader.ReadAsync(token); }
            catch (Exception e) when (OracleException.IsDbError(e)) { throw OracleException.From(e, _connection); }
        }

        public int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public bool IsDBNull(int i) => _reader.IsDBNull(i);
        public DateTime GetDateTime(int i) => _reader.GetValue(i) is DateTimeOffset d ? d.DateTime : Convert.ToDateTime(_reader.GetValue(i));
        public float GetFloat(int i) => Convert.ToSingle(_reader.GetValue(i));
        public void Close() => _reader.Close();
        public void Dispose() => _reader.Dispose();
    }
}
