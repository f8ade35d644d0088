// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader (ODP.NET Core), built with
// -p:DbStandIn=true. It reads the rows HeldRows holds (Npgsql's reader read to the end and closed, so the
// connection is free for the next command); column names match without regard to case. GetDateTime and GetFloat
// convert the PostgreSQL value to the type the caller asks for, as ODP.NET does for DATE and NUMBER columns.
using System;
using System.Threading;
using System.Threading.Tasks;
using StandIn.Db;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : IDisposable
    {
        private readonly HeldRows _rows;

        internal OracleDataReader(HeldRows rows)
        {
            _rows = rows;
        }

        public object this[string name] => _rows[_rows.GetOrdinal(name)];
        public object this[int i] => _rows[i];
        public Task<bool> ReadAsync(CancellationToken token = default) => _rows.ReadAsync(token);
        public int GetOrdinal(string name) => _rows.GetOrdinal(name);
        public bool IsDBNull(int i) => this[i] is DBNull;
        public DateTime GetDateTime(int i) => this[i] is DateTimeOffset d ? d.DateTime : Convert.ToDateTime(this[i]);
        public float GetFloat(int i) => Convert.ToSingle(this[i]);
        public void Close() { }
        public void Dispose() { }
    }
}
