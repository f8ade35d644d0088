namespace AnalyseTool.DataBase.Query;

/// <summary>
/// Level of a DebugTerminal message; the order matters, Log lets Info and Debug through only when enabled.
/// </summary>
public enum TerminalLevel { Trace, Debug, Info, Warn, Error, Critical }

/// <summary>
/// How much a query logs; compared with >=. Sql is the name the program stores for Verbose.
/// </summary>
public enum QueryLogDetail { Off, Basic, Timing, Verbose, Sql = Verbose }

/// <summary>
/// The database QueryTerminal.Connect connects to.
/// </summary>
public enum ConnectionType { MesDataBase, ProductAnalyseDataBase }

/// <summary>
/// Options of a QueryTerminal.
/// </summary>
public class TerminalOptions
{
    public bool AutoReconnect { get; set; }
}
