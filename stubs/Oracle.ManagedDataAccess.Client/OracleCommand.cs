// Stand-in for Oracle.ManagedDataAccess.Client.OracleCommand, OracleParameter and
// OracleParameterCollection (ODP.NET Core), built with -p:DbStandIn=true. The SQL passes through to
// PostgreSQL (Npgsql) as written; Oracle-style :name binds become Npgsql's @name outside string
// literals, quoted names and comments ('::' casts stay). An anonymous PL/SQL block (BEGIN ... END;)
// is session setup that means nothing to PostgreSQL: it is accepted without running.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameter
    {
        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Items = new();

        public OracleParameter Add(OracleParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string parameterName, object value) => Add(new OracleParameter(parameterName, value));
    }

    public sealed class OracleCommand : IDisposable
    {
        private static readonly Regex Binds = new(@"'(?:[^']|'')*'|""[^""]*""|--[^\n]*|/\*[\s\S]*?\*/|(?<!:):(?=[A-Za-z_])");
        private static readonly Regex PlSqlBlock = new(@"^\s*BEGIN\b[\s\S]*\bEND\s*;\s*$", RegexOptions.IgnoreCase);
        private readonly OracleConnection _connection;
        private readonly NpgsqlCommand _command;

        internal OracleCommand(OracleConnection connection)
        {
            _connection = connection;
            _command = connection.Npgsql.CreateCommand();
        }

        public string CommandText { get; set; }
        public long FetchSize { get; set; }
        public int InitialLONGFetchSize { get; set; }
        public OracleParameterCollection Parameters { get; } = new();

        public Task<int> ExecuteNonQueryAsync()
        {
            if (PlSqlBlock.IsMatch(CommandText ?? ""))
                return _connection.IsOpen ? Task.FromResult(-1) : throw OracleException.NotConnected();
            return Run(ct => Prepare().ExecuteNonQueryAsync(ct), default);
        }

        /// <summary>
        /// Every row is read into memory before the reader is returned, so FetchSize and
        /// InitialLONGFetchSize, which ODP.NET uses to size its fetches, are stored here and never
        /// used.
        /// </summary>
        public Task<OracleDataReader> ExecuteReaderAsync(CancellationToken token = default) =>
            Run(async ct => new OracleDataReader(await StandIn.Db.HeldRows.Load(await Prepare().ExecuteReaderAsync(ct), ct)), token);

        public Task<object> ExecuteScalarAsync(CancellationToken token = default) =>
            Run(ct => Prepare().ExecuteScalarAsync(ct), token);

        public void Dispose() => _command.Dispose();

        private NpgsqlCommand Prepare()
        {
            _command.Parameters.Clear();
            _command.CommandText = Parameters.Items.Count == 0 ? CommandText : Binds.Replace(CommandText, m => m.Value == ":" ? "@" : m.Value);
            // Parameters bind by name to the binds of the same name, whatever order they were
            // added in, while ODP.NET's OracleCommand binds by position unless BindByName is set.
            foreach (var p in Parameters.Items)
                _command.Parameters.AddWithValue(p.ParameterName.TrimStart(':'), p.Value ?? DBNull.Value);
            return _command;
        }

        private async Task<T> Run<T>(Func<CancellationToken, Task<T>> action, CancellationToken token)
        {
            await _connection.Gate.WaitAsync(token);
            try { return await action(token); }
            catch (Exception e) when (OracleException.IsDbError(e)) { throw OracleException.From(e, _connection); }
            finally { _connection.Gate.Release(); }
        }
    }
}
