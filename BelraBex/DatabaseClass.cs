using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// A connection to a named database that runs queries whose parameters are the properties of
    /// an object.
    /// </summary>
    public class DatabaseClass : IDisposable
    {
        private readonly IDatabase mDB;

        /// <summary>
        /// Opens the database pConnectionName of the configured server.
        /// </summary>
        public DatabaseClass(string pConnectionName)
        {
            mDB = DatabaseHandler.GetDatabaseHandler(pConnectionName);
        }

        /// <summary>
        /// Runs pSQL with a parameter for each property of pParameters and returns its reader.
        /// </summary>
        public async Task<DbDataReader> LoadDataReaderfinal(string pSQL, object pParameters)
        {
            mDB.CreateCommand(pSQL);
            foreach (PropertyInfo lProperty in pParameters?.GetType().GetProperties() ?? new PropertyInfo[0])
            {
                object lValue = lProperty.GetValue(pParameters);
                mDB.AddParameter("@" + lProperty.Name, TypeOf(lProperty.PropertyType), lValue);
            }
            return await mDB.ExecuteReader();
        }

        private static DbType TypeOf(Type pType)
        {
            Type lType = Nullable.GetUnderlyingType(pType) ?? pType;
            if (lType == typeof(int)) return DbType.Int32;
            if (lType == typeof(long)) return DbType.Int64;
            if (lType == typeof(decimal)) return DbType.Decimal;
            if (lType == typeof(double)) return DbType.Double;
            if (lType == typeof(bool)) return DbType.Boolean;
            if (lType == typeof(DateTime)) return DbType.DateTime;
            if (lType == typeof(Guid)) return DbType.Guid;
            return DbType.String;
        }

        public void Dispose()
        {
            mDB.Dispose();
        }
    }
}
