using AnalyseTool.DataBase.Query.Objects;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Threading;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// Query controller
    /// </summary>
    public partial class Query
    {
    }
}
