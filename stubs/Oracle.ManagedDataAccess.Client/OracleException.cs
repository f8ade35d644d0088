// Stand-in for Oracle.ManagedDataAccess.Client.OracleException (ODP.NET Core), built with
// -p:DbStandIn=true. A PostgreSQL (Npgsql) error surfaces with its message. When the session is not
// open after the error (lost, closed or never opened), the number is 3114, ORA-03114 "not connected
// to ORACLE", which MesDataBaseClient.IsFatalError reads as a lost connection; otherwise it is 0.
using System;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        private const int NotConnectedNumber = 3114;

        private OracleException(int number, string message, Exception inner) : base(message, inner)
        {
            Number = number;
        }

        public int Number { get; }

        internal static bool IsDbError(Exception e) => e is DbException || e is InvalidOperationException;

        internal static OracleException From(Exception e, OracleConnection connection) =>
            new(connection.IsOpen ? 0 : NotConnectedNumber, e.Message, e);

        internal static OracleException NotConnected() =>
            new(NotConnectedNumber, "Connection is not open", null);
    }
}
