using System;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query;
using Npgsql;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The PostgreSQL databases that stand in for the MES and ProductAnalyse servers (made by tests/run-tests.sh).
/// The connection strings come from MES_DB_CONNECTION / PA_DB_CONNECTION, as in the stand-ins. Tests that use
/// them share the process-wide clients, so they go in <c>[Collection(Db.Collection)]</c> and run one at a time.
/// </summary>
public static class Db
{
    public const string Collection = "Database";
    public static readonly string Mes = Environment.GetEnvironmentVariable("MES_DB_CONNECTION") ?? "Host=127.0.0.1;Port=5432;Database=analysetool_mes;Username=analysetool;Password=analysetool";
    public static readonly string Pa = Environment.GetEnvironmentVariable("PA_DB_CONNECTION") ?? "Host=127.0.0.1;Port=5432;Database=analysetool_pa;Username=analysetool;Password=analysetool";

    /// <summary>Empties every table but DUAL in both databases and connects both clients afresh.</summary>
    public static async Task Reset()
    {
        NpgsqlConnection.ClearAllPools();
        foreach (var db in new[] { Mes, Pa })
            await Exec(db, "DO $$DECLARE t record; BEGIN FOR t IN SELECT schemaname, tablename FROM pg_tables WHERE tableowner = current_user AND tablename <> 'dual' LOOP EXECUTE format('TRUNCATE %I.%I', t.schemaname, t.tablename); END LOOP; END$$");
        await MesDataBaseClient.Connect(Mes);
        await ProductAnalyseDataBaseClient.Connect(Pa);
    }

    /// <summary>Runs SQL on one database (Db.Mes or Db.Pa), the values bound to $1, $2, ...; for test rows.</summary>
    public static async Task Exec(string db, string sql, params object[] values)
    {
        await using var connection = new NpgsqlConnection(db);
        await connection.OpenAsync();
        await using var cmd = new NpgsqlCommand(sql, connection);
        foreach (var value in values) cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
        await cmd.ExecuteNonQueryAsync();
    }
}

[CollectionDefinition(Db.Collection, DisableParallelization = true)]
public class DbCollection { }
