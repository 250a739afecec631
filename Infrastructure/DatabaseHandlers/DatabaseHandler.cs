using System;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers.MSSQLServer;

namespace DatabaseHandlers
{
    /// <summary>
    /// Hands out database handlers over the provider and connection string that the host
    /// configures from its settings, and the SQL Server fragments that the queries are built of.
    /// </summary>
    public static class DatabaseHandler
    {
        #region Fields

        private static DbProviderFactory mFactory;
        private static string mConnectionString;

        #endregion

        #region Configuration

        /// <summary>
        /// Called by the host at start with its settings: pProviderName is the invariant name of
        /// a registered ADO.NET provider (System.Data.SqlClient by default).
        /// </summary>
        public static void Configure(string pProviderName, string pConnectionString)
        {
            mFactory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(pProviderName) ? "System.Data.SqlClient" : pProviderName);
            mConnectionString = pConnectionString;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// A handler on the configured database, or on the database pDatabaseName of the same
        /// server when one is named.
        /// </summary>
        public static IDatabase GetDatabaseHandler(string pDatabaseName = "")
        {
            if (mFactory == null)
            {
                throw new InvalidOperationException("The database is not configured: the host calls DatabaseHandler.Configure with its settings.");
            }

            DbConnectionStringBuilder builder = mFactory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            builder.ConnectionString = mConnectionString;
            if (!string.IsNullOrEmpty(pDatabaseName))
            {
                builder["Initial Catalog"] = pDatabaseName;
            }

            DbConnection connection = mFactory.CreateConnection();
            connection.ConnectionString = builder.ConnectionString;
            return new MSSQLDatabase(mFactory, connection);
        }

        #endregion

        #region SQL fragments

        /// <summary>
        /// The literal of a bit value.
        /// </summary>
        public static string SQLBoolean(bool pValue)
        {
            return pValue ? "1" : "0";
        }

        /// <summary>
        /// The condition pLeft = pRight, each side flagged compared in the database's default
        /// collation, so that columns of temporary tables compare with the database's own.
        /// </summary>
        public static string DoCollateString(string pLeft, string pRight, bool pCollateLeft = true, bool pCollateRight = true)
        {
            return pLeft + (pCollateLeft ? " COLLATE DATABASE_DEFAULT" : "") + " = " + pRight + (pCollateRight ? " COLLATE DATABASE_DEFAULT" : "");
        }

        #endregion
    }
}
