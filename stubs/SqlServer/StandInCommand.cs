// Stand-in for SQL Server: a command, run as a T-SQL batch over SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs its T-SQL batch statement by statement: IF blocks and DECLARE/SET of variables are
    /// worked out here, the other statements run on SQLite in their rewritten form.
    /// </summary>
    public sealed partial class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection mParameters = new StandInParameterCollection();

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => mParameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing in this stub, where SqlCommand.Cancel asks the server to stop the command
        /// that is running.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing in this stub, where SqlCommand.Prepare prepares the statement on the server
        /// before it runs.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new StandInParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Run(false, out _);
        }

        public override object ExecuteScalar()
        {
            Run(true, out DbDataReader reader);
            using (reader)
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// pBehavior is ignored here, so flags such as CloseConnection or SingleRow have no effect,
        /// unlike SqlCommand, which honours them.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior pBehavior)
        {
            Run(true, out DbDataReader reader);
            return reader;
        }

        #region The batch

        private int Run(bool pReader, out DbDataReader rReader)
        {
            if (CommandType == CommandType.TableDirect)
            {
                throw new NotSupportedException("SQL Server stand-in: CommandType.TableDirect: " + CommandText);
            }
            StandInConnection connection = Connection as StandInConnection;
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("SQL Server stand-in: the command's connection is not open.");
            }
            if (BackupRestore.TryRun(this, connection)) { rReader = new DataTableReader(new DataTable()); return -1; }

            List<TSql.Node> nodes;
            try
            {
                if (CommandType == CommandType.Text && StandInProcedures.Define(connection, (Transaction as StandInTransaction)?.Inner, CommandText))
                {
                    rReader = pReader ? new DataTableReader(new DataTable()) : null;
                    return -1;
                }
                nodes = CommandType == CommandType.StoredProcedure ? CallOfCommand() : Parse(CommandText);
            }
            catch (Exception e) when (!(e is InvalidOperationException))
            {
                throw new InvalidOperationException("SQL Server stand-in can't run this T-SQL (" + e.Message + "): " + CommandText, e);
            }

            mInner = connection.Inner;
            mInnerTransaction = (Transaction as StandInTransaction)?.Inner;
            mVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            mPending = new StringBuilder();
            mAffected = -1;
            mReturned = false;
            mCaught = null;
            mTables = pReader && nodes.Exists(n => n.Sql == null || n.Variable != null || n.Return) ? new List<DataTable>() : null;
            RunNodes(nodes);
            if (CommandType == CommandType.StoredProcedure)
            {
                SetOutputs();
            }
            if (mTables != null)
            {
                Flush();
                // Every row of such a batch is read into tables before the reader comes back,
                // where a SqlDataReader reads rows from the server as it goes.
                rReader = new DataTableReader(mTables.Count > 0 ? mTables.ToArray() : new[] { new DataTable() });
                return -1;
            }

            rReader = null;
            if (!pReader)
            {
                Flush();
                return mAffected;
            }
            // With no statement left to run, the reader gets one column and no rows, where
            // SqlCommand gives a reader with no columns at all.
            string sql = mPending.Length > 0 ? mPending.ToString() : "SELECT NULL WHERE 0";
            SqliteCommand command = Make(sql);
            try
            {
                rReader = new StandInReader(command.ExecuteReader(), command);
            }
            catch (SqliteException e)
            {
                command.Dispose();
                throw Fail(e, sql);
            }
            return -1;
        }

        private SqliteConnection mInner;
        private SqliteTransaction mInnerTransaction;
        private Dictionary<string, object> mVariables;
        private StringBuilder mPending;
        private int mAffected;
        private bool mReturned;
        private List<DataTable> mTables;
        private Exception mCaught;

        private void RunNodes(List<TSql.Node> pNodes)
        {
            foreach (TSql.Node node in pNodes)
            {
                if (mReturned)
                {
                    return;
                }
                if (node.Return)
                {
                    if (node.Sql != null)
                    {
                        Flush();
                        mReturnValue = Scalar("SELECT " + node.Sql);
                    }
                    mReturned = true;
                }
                else if (node.Call != null)
                {
                    RunCall(node);
                }
                else if (node.Throw)
                {
                    throw mCaught ?? new InvalidOperationException("SQL Server stand-in: THROW in " + CommandText);
                }
                else if (node.Try)
                {
                    try
                    {
                        RunNodes(node.Then);
                        Flush();
                    }
                    catch (InvalidOperationException e)
                    {
                        mPending.Clear();
                        mCaught = e;
                        Caught(e);
                        RunNodes(node.Else);
                        Flush();
                        mCaught = null;
                    }
                }
                else if (node.Execute != null)
                {
                    Flush();
                    RunNodes(Parse(Convert.ToString(Scalar("SELECT " + node.Execute), CultureInfo.InvariantCulture)));
                }
                else if (node.Loop)
                {
                    while (!mReturned && Holds(node.Condition))
                    {
                        RunNodes(node.Then);
                    }
                }
                else if (node.Condition != null)
                {
                    RunNodes(Holds(node.Condition) ? node.Then : node.Else);
                }
                else if (node.Variable != null)
                {
                    Flush();
                    mVariables[node.Variable] = node.Sql == null ? DBNull.Value : Scalar("SELECT " + node.Sql) ?? DBNull.Value;
                }
                else
                {
                    mPending.Append(node.Sql).Append(";\n");
                }
            }
        }

        private bool Holds(string pCondition)
        {
            Flush();
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + pCondition + " THEN 1 ELSE 0 END")) == 1;
        }

        /// <summary>
        /// Runs the statements gathered so far: when a batch with IF, WHILE or variables is read,
        /// their rows are kept as tables, which the reader hands back in order.
        /// </summary>
        private void Flush()
        {
            if (mTables != null && mPending.Length > 0)
            {
                string text = mPending.ToString();
                mPending.Clear();
                SqliteCommand reading = Make(text);
                try
                {
                    using (StandInReader reader = new StandInReader(reading.ExecuteReader(), reading))
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                            {
                                continue;
                            }
                            DataTable table = new DataTable();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                // A repeated column name becomes Column plus its position, so a
                                // second Id in the third place reads as Column3, unlike a
                                // SqlDataReader, which keeps both names.
                                table.Columns.Add(table.Columns.Contains(name) ? "Column" + (i + 1) : name, reader.GetFieldType(i));
                            }
                            object[] values = new object[reader.FieldCount];
                            while (reader.Read())
                            {
                                reader.GetValues(values);
                                table.Rows.Add(values);
                            }
                            mTables.Add(table);
                        }
                        while (reader.NextResult());
                    }
                }
                catch (SqliteException e)
                {
                    throw Fail(e, text);
                }
                return;
            }
            if (mPending.Length == 0)
            {
                return;
            }
            string sql = mPending.ToString();
            mPending.Clear();
            using (SqliteCommand command = Make(sql))
            {
                int affected;
                try
                {
                    affected = command.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw Fail(e, sql);
                }
                if (affected >= 0)
                {
                    mAffected = Math.Max(mAffected, 0) + affected;
                }
            }
        }

        private object Scalar(string pSql)
        {
            using (SqliteCommand command = Make(pSql))
            {
                try
                {
                    object value = command.ExecuteScalar();
                    return value is DBNull ? null : value;
                }
                catch (SqliteException e)
                {
                    throw Fail(e, pSql);
                }
            }
        }

        private SqliteCommand Make(string pSql)
        {
            SqliteCommand command = mInner.CreateCommand();
            command.Transaction = mInnerTransaction;
            command.CommandText = pSql;
            command.CommandTimeout = CommandTimeout == 0 ? int.MaxValue / 1000 : CommandTimeout;
            foreach (DbParameter parameter in mDepth > 0 ? new StandInParameterCollection() : mParameters)
            {
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                command.Parameters.AddWithValue(name, ToSqlite(parameter.Value, parameter.DbType));
            }
            foreach (KeyValuePair<string, object> variable in mVariables)
            {
                if (!command.Parameters.Contains(variable.Key))
                {
                    command.Parameters.AddWithValue(variable.Key, variable.Value);
                }
            }
            // SQL Server matches parameter names without case; SQLite matches them exactly.
            foreach (Match name in Regex.Matches(pSql, @"@\w+"))
            {
                if (!command.Parameters.Contains(name.Value))
                {
                    foreach (SqliteParameter given in command.Parameters.Cast<SqliteParameter>().ToList())
                    {
                        if (string.Equals(given.ParameterName, name.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            command.Parameters.AddWithValue(name.Value, given.Value);
                            break;
                        }
                    }
                }
            }
            return command;
        }

        private Exception Fail(SqliteException pError, string pSql)
        {
            // Failures come out as InvalidOperationException wrapping the SQLite error, where
            // SqlCommand throws SqlException carrying the server's error number.
            return new InvalidOperationException("SQL Server stand-in could not run the statement (" + pError.Message + ").\nT-SQL: " + CommandText + "\nAs SQLite: " + pSql, pError);
        }

        /// <summary>
        /// A value in the form that the stand-in stores: dates as text, bits as 0/1, money as
        /// real, unique identifiers as upper-case text.
        /// </summary>
        internal static object ToSqlite(object pValue, DbType pType)
        {
            if (pValue == null || pValue is DBNull)
            {
                return DBNull.Value;
            }
            switch (pType)
            {
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.Date:
                case DbType.DateTimeOffset:
                    if (pValue is string text)
                    {
                        pValue = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    }
                    break;
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.Double:
                    if (pValue is string number)
                    {
                        return double.Parse(number, CultureInfo.InvariantCulture);
                    }
                    break;
            }
            switch (pValue)
            {
                case DateTime date:
                    return TSqlFunctions.FormatDate(date);
                case DateTimeOffset offset:
                    return TSqlFunctions.FormatDate(offset.DateTime);
                case bool flag:
                    return flag ? 1L : 0L;
                case decimal amount:
                    // Passing through double keeps only about 15 to 17 significant digits, where a
                    // SQL Server decimal keeps its full precision.
                    return (double)amount;
                case Guid guid:
                    return guid.ToString().ToUpperInvariant();
                case TimeSpan time:
                    // Only whole hours, minutes and seconds are kept, so days and fractions of a
                    // second are dropped, where SQL Server time keeps fractions down to 100
                    // nanoseconds.
                    return time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                case Enum value:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case char letter:
                    return letter.ToString();
            }
            return pValue;
        }

        #endregion
    }
}
