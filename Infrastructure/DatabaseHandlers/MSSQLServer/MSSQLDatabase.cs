/*
 * Wraps one ADO.NET connection and one current command for SQL Server style access. A caller
 * creates a command, may add parameters, a timeout and a type, and then runs it through one of the
 * Execute methods. Each Execute method opens the connection through Open on first use and leaves
 * it open until Dispose. Columns of the resulting rows are read through the SQLGet readers, which
 * turn a NULL column into a fixed default instead of throwing. Every command method acts on the
 * single mCommand field, so a second CreateCommand replaces the command that all later calls use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers.MSSQLServer
{
    /// <summary>
    /// The database handler on plain ADO.NET: one connection, opened when first used, and the
    /// command being built on it.
    /// </summary>
    public class MSSQLDatabase : IDatabase
    {
        #region Fields

        /// <summary>
        /// Used only by CreateAdapter to make the adapter.
        /// </summary>
        private readonly DbProviderFactory mFactory;
        /// <summary>
        /// Given by the caller but disposed by this handler's Dispose.
        /// </summary>
        private readonly DbConnection mConnection;
        /// <summary>
        /// Null until the first CreateCommand, and the Command property throws while it is.
        /// </summary>
        private DbCommand mCommand;

        #endregion

        public MSSQLDatabase(DbProviderFactory pFactory, DbConnection pConnection)
        {
            mFactory = pFactory;
            mConnection = pConnection;
        }

        #region Commands

        /// <summary>
        /// The previous command is left to its reader, which may still be open.
        /// </summary>
        public void CreateCommand(string pSQL, DbTransaction pTransaction = null)
        {
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSQL;
            mCommand.Transaction = pTransaction;
        }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input)
        {
            DbParameter parameter = Command.CreateParameter();
            parameter.ParameterName = pName;
            parameter.DbType = pType;
            parameter.Direction = pDirection;
            // A null value is sent as DBNull.Value, that is SQL NULL.
            parameter.Value = pValue ?? DBNull.Value;
            // Only parameters that carry a value back get a fixed shape: non-input decimal and
            // currency parameters take precision 18 and scale 2, so a returned value keeps two
            // decimal places.
            if (pDirection != ParameterDirection.Input && (pType == DbType.Decimal || pType == DbType.Currency))
            {
                parameter.Precision = 18;
                parameter.Scale = 2;
            }
            else if (pDirection != ParameterDirection.Input && pType == DbType.String)
            {
                // A non-input string parameter needs a size, and -1 lets the returned string be of
                // any length.
                parameter.Size = -1;
            }
            Command.Parameters.Add(parameter);
        }

        public void SetCommandTimeout(int pSeconds = 0)
        {
            Command.CommandTimeout = pSeconds;
        }

        public void SetCommandType(CommandType pType)
        {
            Command.CommandType = pType;
        }

        public List<DbParameter> GetParameters(bool pOutputOnly)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            foreach (DbParameter parameter in Command.Parameters)
            {
                // With pOutputOnly false every parameter passes; with it true, InputOutput and
                // ReturnValue parameters pass as well as Output ones. Output values are filled
                // only after the command has run (for a reader, only once it is closed), and after
                // ExecuteReader(true) the list is empty.
                if (!pOutputOnly || parameter.Direction != ParameterDirection.Input)
                {
                    parameters.Add(parameter);
                }
            }
            return parameters;
        }

        public async Task<int> ExecuteNonQuery()
        {
            await Open();
            return await Command.ExecuteNonQueryAsync();
        }

        public async Task<DbDataReader> ExecuteReader(bool pClearParameters = false)
        {
            await Open();
            DbDataReader reader = await Command.ExecuteReaderAsync();
            // Clearing happens only after the reader has started, so the command has already been
            // sent with its parameters; any output parameters are lost with them.
            if (pClearParameters)
            {
                Command.Parameters.Clear();
            }
            return reader;
        }

        public async Task<object> ExecuteScalar()
        {
            await Open();
            return await Command.ExecuteScalarAsync();
        }

        public async Task<DbDataAdapter> CreateAdapter()
        {
            await Open();
            DbDataAdapter adapter = mFactory.CreateDataAdapter();
            adapter.SelectCommand = Command;
            return adapter;
        }

        public async Task<DbTransaction> BeginTransaction()
        {
            await Open();
            // The transaction is not kept here: the caller passes it to CreateCommand for each
            // command that should run inside it, and commits or rolls it back.
            return await mConnection.BeginTransactionAsync();
        }

        private DbCommand Command
        {
            get
            {
                if (mCommand == null)
                {
                    throw new InvalidOperationException("No command: CreateCommand comes first.");
                }
                return mCommand;
            }
        }

        private async Task Open()
        {
            // Any state other than Open, such as Closed, leads to OpenAsync, so the first Execute
            // opens the connection and later ones reuse it.
            if (mConnection.State != ConnectionState.Open)
            {
                await mConnection.OpenAsync();
            }
        }

        #endregion

        #region Readers

        public async Task<int> SQLGetId(DbDataReader pReader, int pIndex = 0)
        {
            // Convert.ToInt32 accepts any numeric column type: a decimal 3.7 becomes 4, and a
            // bigint outside the int range throws OverflowException.
            return await pReader.IsDBNullAsync(pIndex) ? 0 : Convert.ToInt32(pReader.GetValue(pIndex));
        }

        public async Task<long> SQLGetLongId(DbDataReader pReader, int pIndex)
        {
            return await pReader.IsDBNullAsync(pIndex) ? 0 : Convert.ToInt64(pReader.GetValue(pIndex));
        }

        public Task<int> SQLGetInt(DbDataReader pReader, int pIndex)
        {
            return SQLGetId(pReader, pIndex);
        }

        public Task<int> SQLGetInt32(DbDataReader pReader, int pIndex)
        {
            return SQLGetId(pReader, pIndex);
        }

        public async Task<string> SQLGetString(DbDataReader pReader, int pIndex)
        {
            return await pReader.IsDBNullAsync(pIndex) ? string.Empty : Convert.ToString(pReader.GetValue(pIndex));
        }

        public async Task<string> SQLGetString(DbDataReader pReader, int pIndex, string pDefault)
        {
            return await pReader.IsDBNullAsync(pIndex) ? pDefault : Convert.ToString(pReader.GetValue(pIndex));
        }

        public async Task<string> SQLGetStringMax(DbDataReader pReader, int pIndex, int pMaxLength)
        {
            string value = await SQLGetString(pReader, pIndex);
            // A NULL column comes back from SQLGetString as an empty string, which is never cut.
            // For example, "Lordalia" with pMaxLength 5 becomes "Lorda", and pMaxLength must not
            // be negative.
            return value.Length > pMaxLength ? value.Substring(0, pMaxLength) : value;
        }

        public async Task<decimal> SQLGetDecimal(DbDataReader pReader, int pIndex)
        {
            return await pReader.IsDBNullAsync(pIndex) ? 0m : Convert.ToDecimal(pReader.GetValue(pIndex));
        }

        public async Task<decimal> SQLGetDecimalTwoDecimalPlaces(DbDataReader pReader, int pIndex)
        {
            // Math.Round uses banker's rounding here: 2.345 becomes 2.34 and 2.355 becomes 2.36.
            return Math.Round(await SQLGetDecimal(pReader, pIndex), 2);
        }

        public async Task<DateTime> SQLGetDateTime(DbDataReader pReader, int pIndex)
        {
            // A NULL column gives the smallest value that SQL Server's datetime type holds, not
            // DateTime.MinValue.
            return await pReader.IsDBNullAsync(pIndex) ? SqlDateTime.MinValue.Value : Convert.ToDateTime(pReader.GetValue(pIndex));
        }

        public async Task<bool> SQLGetBoolean(DbDataReader pReader, int pIndex)
        {
            // The && stops at NULL, so the column is not read and false is returned. A numeric
            // column gives true for any non-zero value.
            return !await pReader.IsDBNullAsync(pIndex) && Convert.ToBoolean(pReader.GetValue(pIndex));
        }

        public async Task<Guid> SQLGetGuid(DbDataReader pReader, int pIndex)
        {
            if (await pReader.IsDBNullAsync(pIndex))
            {
                return Guid.Empty;
            }
            object value = pReader.GetValue(pIndex);
            // A uniqueidentifier column arrives as a Guid; any other value is read as text, and
            // Guid.Parse throws FormatException if it is not a GUID.
            return value is Guid guid ? guid : Guid.Parse(Convert.ToString(value));
        }

        #endregion

        public void Dispose()
        {
            // Only the current command is disposed; commands already replaced by CreateCommand are
            // not.
            mCommand?.Dispose();
            mConnection.Dispose();
        }
    }
}
