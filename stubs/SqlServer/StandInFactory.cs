// Stand-in for SQL Server (the server can't be had here): an ADO.NET provider over SQLite that
// runs the T-SQL the parts send, rewritten where SQLite lacks a form, and hands values back typed
// as SQL Server would. What it can't run fails with the statement in the message.
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// The provider's factory, registered by the host under the name that its settings give.
    /// </summary>
    public sealed class StandInFactory : DbProviderFactory
    {
        public const string ProviderName = "SqlServerStandIn";

        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new StandInParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new StandInDataAdapter();
        }
    }

    /// <summary>
    /// Fills data sets through the stand-in's commands.
    /// </summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }
}
