/*
 * Runs MesDataBaseClient, ProductAnalyseDataBaseClient and QueryTerminal against the PostgreSQL
 * databases Db names. Each test starts from Db.Reset, which empties the tables and connects both
 * process-wide clients, so the tests run one at a time in the Db collection. They pin down how
 * GetConnection behaves: rawConnection returns the held connection as it is, the default call
 * probes it first, a fatal error with auto reconnect connects again, and a failed Connect rethrows
 * and leaves no connection held.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace AnalyseTool.Tests;

[Collection(Db.Collection)]
public class DataBaseClientTests : IAsyncLifetime
{
    public Task InitializeAsync() => Db.Reset();
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Same server and database, but port 1, so opening the connection fails with a connection
    /// error.
    /// </summary>
    private static string WrongPort(string db) => new NpgsqlConnectionStringBuilder(db) { Port = 1 }.ConnectionString;

    [Fact]
    public async Task QueryTerminalConnectsBothDatabasesAsMainWindowDoes()
    {
        // MainWindowViewModel: one QueryTerminal per database, no connection string, so each client uses its
        // own server string, which the stand-ins resolve to the setting.
        await new QueryTerminal(new TerminalOptions { AutoReconnect = true }).Connect(ConnectionType.MesDataBase);
        await new QueryTerminal(new TerminalOptions { AutoReconnect = true }).Connect(ConnectionType.ProductAnalyseDataBase);

        var mes = await MesDataBaseClient.GetConnection();
        Assert.Equal(new NpgsqlConnectionStringBuilder(Db.Mes).Database, mes?.DatabaseName);
        var pa = await ProductAnalyseDataBaseClient.GetConnection();
        Assert.Equal(ConnectionState.Open, pa.State);
        Assert.Equal(new NpgsqlConnectionStringBuilder(Db.Pa).Database, pa.Database);
    }

    [Fact]
    public async Task MesGetConnectionProbesDualAndGivesNullOnANonFatalError()
    {
        // A session that cannot see DUAL: the probe fails with a non-fatal error, so no reconnect either.
        await MesDataBaseClient.Connect(Db.Mes + ";Search Path=wip");
        var connection = await MesDataBaseClient.GetConnection(rawConnection: true);
        // The probe fails on the unseen DUAL, so the checked call gives null, yet the raw
        // connection is kept rather than replaced.
        Assert.Null(await MesDataBaseClient.GetConnection());
        Assert.Same(connection, await MesDataBaseClient.GetConnection(rawConnection: true));
    }

    [Fact]
    public async Task MesConnectToAWrongPortRethrowsAndClearsTheConnection()
    {
        await Assert.ThrowsAsync<OracleException>(() => MesDataBaseClient.Connect(WrongPort(Db.Mes)));
        // After the failed Connect, no connection is held at all.
        Assert.Null(await MesDataBaseClient.GetConnection(rawConnection: true));
    }

    [Fact]
    public async Task ProductAnalyseConnectToAWrongPortRethrowsAndClearsTheConnection()
    {
        await Assert.ThrowsAsync<SqlException>(() => ProductAnalyseDataBaseClient.Connect(WrongPort(Db.Pa)));
        Assert.Null(await ProductAnalyseDataBaseClient.GetConnection(rawConnection: true));
        Assert.Null(await ProductAnalyseDataBaseClient.GetConnection(autoReconnect: false));
        // With auto reconnect, GetConnection connects again from the client's own string (the setting here).
        Assert.Equal(ConnectionState.Open, (await ProductAnalyseDataBaseClient.GetConnection()).State);
    }

    [Fact]
    public async Task ConnectAllConnectsTheAnalysisDatabaseWhenTheMesConnectFails()
    {
        await ProductAnalyseDataBaseClient.Disconnect();
        var mes = Environment.GetEnvironmentVariable("MES_DB_CONNECTION");
        // The MES connection string is read from the setting when the connection is made, so a
        // dead port makes only the MES connect fail; the finally block restores the setting even
        // if ConnectAll throws.
        Environment.SetEnvironmentVariable("MES_DB_CONNECTION", WrongPort(Db.Mes));
        try { await new QueryTerminal().ConnectAll(); }
        finally { Environment.SetEnvironmentVariable("MES_DB_CONNECTION", mes); }

        Assert.Null(await MesDataBaseClient.GetConnection(rawConnection: true));
        // The analysis client was disconnected beforehand, so an open connection here shows that
        // ConnectAll went on past the MES failure.
        Assert.Equal(ConnectionState.Open, (await ProductAnalyseDataBaseClient.GetConnection(rawConnection: true))?.State);
    }

    [Fact]
    public async Task MesGetConnectionReconnectsAfterAFatalError()
    {
        var lost = await MesDataBaseClient.GetConnection();
        object pid;
        using (var cmd = lost.CreateCommand())
        {
            cmd.CommandText = "SELECT pg_backend_pid()";
            pid = await cmd.ExecuteScalarAsync();
        }
        // The server ends the session: the probe now fails as 'not connected', a fatal error.
        await Db.Exec(Db.Mes, "SELECT pg_terminate_backend($1, 5000)", pid);

        // Without auto reconnect the fatal probe gives null; with it, a new connection object is
        // made.
        Assert.Null(await MesDataBaseClient.GetConnection(autoReconnect: false));
        var renewed = await MesDataBaseClient.GetConnection();
        Assert.NotNull(renewed);
        Assert.NotSame(lost, renewed);
    }
}
