using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace DatabaseHandlers.DatabaseInterface
{
    /// <summary>
    /// One connection to a database and the command being built on it: create a command, add its
    /// parameters, run it, and read the columns of its rows with the SQLGet readers.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        #region Commands

        /// <summary>
        /// Starts a new text command, inside pTransaction when one is given.
        /// </summary>
        void CreateCommand(string pSQL, DbTransaction pTransaction = null);

        /// <summary>
        /// Adds a parameter to the current command.
        /// </summary>
        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input);

        /// <summary>
        /// Sets the current command's timeout in seconds; 0 means no limit.
        /// </summary>
        void SetCommandTimeout(int pSeconds = 0);

        /// <summary>
        /// Sets whether the current command is text or a stored procedure.
        /// </summary>
        void SetCommandType(CommandType pType);

        /// <summary>
        /// The parameters of the current command, only the output ones when pOutputOnly is set.
        /// </summary>
        List<DbParameter> GetParameters(bool pOutputOnly);

        Task<int> ExecuteNonQuery();

        /// <summary>
        /// Runs the current command and returns its reader; with pClearParameters the command's
        /// parameters are cleared once it has run.
        /// </summary>
        Task<DbDataReader> ExecuteReader(bool pClearParameters = false);

        Task<object> ExecuteScalar();

        /// <summary>
        /// An adapter whose select command is the current command.
        /// </summary>
        Task<DbDataAdapter> CreateAdapter();

        Task<DbTransaction> BeginTransaction();

        #endregion

        #region Readers

        /// <summary>
        /// The readers return 0, false, an empty string, Guid.Empty or SqlDateTime.MinValue for a
        /// NULL column.
        /// </summary>
        Task<int> SQLGetId(DbDataReader pReader, int pIndex = 0);

        Task<long> SQLGetLongId(DbDataReader pReader, int pIndex);

        Task<int> SQLGetInt(DbDataReader pReader, int pIndex);

        Task<int> SQLGetInt32(DbDataReader pReader, int pIndex);

        Task<string> SQLGetString(DbDataReader pReader, int pIndex);

        /// <summary>
        /// The string, or pDefault for a NULL column.
        /// </summary>
        Task<string> SQLGetString(DbDataReader pReader, int pIndex, string pDefault);

        /// <summary>
        /// The string cut to at most pMaxLength characters.
        /// </summary>
        Task<string> SQLGetStringMax(DbDataReader pReader, int pIndex, int pMaxLength);

        Task<decimal> SQLGetDecimal(DbDataReader pReader, int pIndex);

        Task<decimal> SQLGetDecimalTwoDecimalPlaces(DbDataReader pReader, int pIndex);

        Task<DateTime> SQLGetDateTime(DbDataReader pReader, int pIndex);

        Task<bool> SQLGetBoolean(DbDataReader pReader, int pIndex);

        Task<Guid> SQLGetGuid(DbDataReader pReader, int pIndex);

        #endregion
    }
}
