using System;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;

namespace AnalyseTool.DataBase.Query;

/// <summary>
/// The QueryTerminal class provides methods for managing database connections and executing queries.
/// </summary>
public class QueryTerminal
{
    /// <summary>
    /// Stored by both constructors but never read by any member here.
    /// </summary>
    private TerminalOptions _options;

    /// <summary>
    /// Constructor for the QueryTerminal class.
    /// </summary>
    public QueryTerminal()
    {
        _options = new TerminalOptions();
    }

    /// <summary>
    /// <inheritdoc cref="QueryTerminal()"/>
    /// </summary>
    public QueryTerminal(TerminalOptions options)
    {
        _options = options;
    }

    #region Connection stuff

    /// <summary>
    /// Connects to all databases.
    /// </summary>
    public async Task ConnectAll()
    {
        // Each connect has its own try, so a failure on the MES connect does not skip the
        // analysis database.
        try
        {
            await MesDataBaseClient.Connect();
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed; callers cannot tell from the returned task
            // whether either connection opened.
            DebugTerminal.Error("ConnectAll", e);
        }
        try
        {
            await ProductAnalyseDataBaseClient.Connect();
        }
        catch (Exception e)
        {
            DebugTerminal.Error("ConnectAll", e);
        }
    }

    /// <summary>
    /// Establishes a connection to the specified database type.
    /// </summary>
    /// <param name="type">The type of database to connect to.</param>
    /// <param name="programName">The name of the program to connect as.</param>
    public async Task Connect(ConnectionType type, string? programName = null)
    {
        try
        {
            switch (type)
            {
                case ConnectionType.MesDataBase:
                    await MesDataBaseClient.Connect();
                    // Set after Connect, so the ProgramName setter sees a live connection and
                    // returns without changing anything.
                    MesDataBaseClient.ProgramName = programName;
                    break;
                case ConnectionType.ProductAnalyseDataBase:
                    await ProductAnalyseDataBaseClient.Connect();
                    break;
            }
        }
        catch (Exception e)
        {
            DebugTerminal.Error("Connect", e);
        }
    }

    /// <summary>
    /// Disconnects from all databases.
    /// </summary>
    public async void DisconnectAll()
    {
        // async void: callers cannot await completion, and the disconnects may still be running
        // when this returns.
        try
        {
            await MesDataBaseClient.Disconnect();
            await ProductAnalyseDataBaseClient.Disconnect();
        }
        catch (Exception e)
        {
            DebugTerminal.Error("DisconnectAll", e);
        }
    }

    #endregion
}
