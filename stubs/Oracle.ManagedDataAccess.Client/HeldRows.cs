// Part of the PostgreSQL stand-ins (Oracle.ManagedDataAccess.Client, and linked into System.Data.SqlClient), built with
// -p:DbStandIn=true: the rows that Npgsql's reader gave, read to the end and closed, so the connection is free for the
// next command while these are read. Column names match without regard to case (PostgreSQL folds unquoted names to
// lower case, Oracle to upper case). OracleDataReader and SqlDataReader read through it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace StandIn.Db
{
    internal sealed class HeldRows
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows = new();
        private int _row = -1;

        private HeldRows(string[] names)
        {
            _names = names;
        }

        internal static async Task<HeldRows> Load(NpgsqlDataReader reader, CancellationToken token)
        {
            await using (reader)
            {
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++) names[i] = reader.GetName(i);
                var rtn = new HeldRows(names);
                while (await reader.ReadAsync(token))
                {
                    var row = new object[names.Length];
                    reader.GetValues(row);
                    rtn._rows.Add(row);
                }
                return rtn;
            }
        }

        internal object this[int i] => _rows[_row][i];

        internal Task<bool> ReadAsync(CancellationToken token) =>
            token.IsCancellationRequested ? Task.FromCanceled<bool>(token) : Task.FromResult(++_row < _rows.Count);

        internal int GetOrdinal(string name)
        {
            int i = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException($"Field not found in row: {name}");
        }
    }
}
