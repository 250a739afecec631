// Stand-in for SQL Server: stored procedures and scalar functions. CREATE PROCEDURE and CREATE
// FUNCTION keep their definition in the table __Procedures of the database file; a command of
// CommandType.StoredProcedure, EXEC name .. and a function named in SQL run that T-SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static partial class TSql
    {
        /// <summary>
        /// A procedure or scalar function: its parameters in order and its body's T-SQL.
        /// </summary>
        internal sealed class Routine
        {
            public string Name;
            public bool Function;
            public List<Argument> Parameters = new List<Argument>();
            public string Body;
        }

        /// <summary>
        /// The routine that a CREATE [OR ALTER] or ALTER PROCEDURE/FUNCTION batch defines; null for
        /// any other batch. A parameter's Expression is its default, null for none.
        /// </summary>
        internal static Routine ReadDefinition(string pSql)
        {
            List<Token> tokens = Tokenize(pSql);
            int i = NextWord(tokens, 0);
            if (i >= tokens.Count || !(tokens[i].Is("CREATE") || tokens[i].Is("ALTER")))
            {
                return null;
            }
            i = NextWord(tokens, i + 1);
            if (i < tokens.Count && tokens[i].Is("OR"))
            {
                i = NextWord(tokens, NextWord(tokens, i + 1) + 1);
            }
            if (i >= tokens.Count || !(tokens[i].Is("PROCEDURE") || tokens[i].Is("PROC") || tokens[i].Is("FUNCTION")))
            {
                return null;
            }
            Routine routine = new Routine { Function = tokens[i].Is("FUNCTION") };
            i = NextWord(tokens, i + 1);
            int dot = NextWord(tokens, i + 1);
            if (dot < tokens.Count && tokens[dot].Value == ".")
            {
                i = NextWord(tokens, dot + 1);
            }
            // Any schema prefix is dropped, so dbo.X and sales.X share one definition here, unlike
            // SQL Server, which keeps routines of different schemas apart.
            routine.Name = tokens[i].Value.Trim('"');
            int end = FindTop(tokens, i + 1, routine.Function ? "RETURNS" : "AS");
            if (end < 0)
            {
                throw new NotSupportedException("a definition without " + (routine.Function ? "RETURNS" : "AS") + ": " + pSql);
            }
            List<Token> head = tokens.GetRange(i + 1, end - i - 1);
            int open = NextWord(head, 0);
            if (open < head.Count && head[open].Value == "(")
            {
                head = head.GetRange(open + 1, Close(head, open) - open - 1);
            }
            foreach (List<Token> item in SplitTop(head, ","))
            {
                List<Token> words = item.Where(t => t.Kind != Kind.Space).ToList();
                if (words.Count == 0) continue;
                Argument parameter = new Argument { Name = words[0].Value };
                parameter.Output = words.Any(t => t.Is("OUTPUT") || t.Is("OUT"));
                int equals = item.FindIndex(t => t.Value == "=");
                if (equals >= 0)
                {
                    List<Token> value = Rewrite(item.Skip(equals + 1).Where(t => !t.Is("OUTPUT") && !t.Is("OUT") && !t.Is("READONLY")).ToList());
                    parameter.Expression = Expression(value);
                }
                routine.Parameters.Add(parameter);
            }
            int body = routine.Function ? FindTop(tokens, end, "AS") : end;
            routine.Body = Join(tokens.Skip(body + 1));
            return routine;
        }
    }

    public sealed partial class StandInCommand
    {
        private int mDepth;
        private object mReturnValue;

        /// <summary>
        /// Runs the procedure that pCall names with its arguments' values; its result sets join
        /// those of the batch, and an OUTPUT argument that is a variable takes the value back.
        /// </summary>
        private void RunCall(TSql.Node pCall)
        {
            Flush();
            TSql.Routine routine = StandInProcedures.Load(mInner, mInnerTransaction, pCall.Call);
            if (routine == null || routine.Function)
            {
                throw new InvalidOperationException("SQL Server stand-in: no stored procedure " + pCall.Call + ": " + CommandText);
            }
            Dictionary<string, object> values = Bind(routine, pCall.Arguments.Select(a => Tuple.Create(a.Name, a.Expression == null ? DBNull.Value : Scalar("SELECT " + a.Expression) ?? DBNull.Value)).ToList());
            List<DataTable> outerTables = mTables;
            if (pCall.Into != null)
            {
                mTables = new List<DataTable>();
            }
            Dictionary<string, object> after;
            try
            {
                after = RunBody(routine, values);
            }
            finally
            {
                if (pCall.Into != null)
                {
                    List<DataTable> rows = mTables;
                    mTables = outerTables;
                    outerTables = rows;
                }
            }
            if (pCall.Into != null)
            {
                Insert(pCall.Into, outerTables);
            }
            foreach (TSql.Argument argument in pCall.Arguments.Where(a => a.Output && (a.Expression == null || a.Expression.StartsWith("@"))))
            {
                string name = argument.Name ?? routine.Parameters[pCall.Arguments.IndexOf(argument)].Name;
                mVariables[argument.Expression ?? name] = after.TryGetValue(name, out object value) ? value : DBNull.Value;
            }
        }

        /// <summary>
        /// ERROR_MESSAGE(), ERROR_SEVERITY() and ERROR_STATE() in a CATCH block: the fault caught, a
        /// user error's severity and state.
        /// </summary>
        private void Caught(Exception pError)
        {
            // ERROR_SEVERITY and ERROR_STATE always answer 16 and 1 here, whatever fault was
            // caught; SQL Server reports the severity and state of the actual error.
            mInner.CreateFunction("ERROR_MESSAGE", (object[] a) => pError.Message, false);
            mInner.CreateFunction("ERROR_SEVERITY", (object[] a) => 16L, false);
            mInner.CreateFunction("ERROR_STATE", (object[] a) => 1L, false);
        }

        /// <summary>
        /// INSERT INTO t [(columns)] EXEC ..: the rows of the procedure's result sets go into t.
        /// </summary>
        private void Insert(string pInto, List<DataTable> pTables)
        {
            foreach (DataTable table in pTables)
            {
                string sql = pInto + " VALUES (" + string.Join(", ", Enumerable.Range(0, table.Columns.Count).Select(i => "@__Value" + i)) + ")";
                foreach (DataRow row in table.Rows)
                {
                    using (SqliteCommand command = Make(sql))
                    {
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            command.Parameters.AddWithValue("@__Value" + i, ToSqlite(row[i], DbType.Object));
                        }
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqliteException e)
                        {
                            throw Fail(e, sql);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The values of a routine's parameters from the arguments given by name or by place;
        /// one not given takes its default.
        /// </summary>
        private Dictionary<string, object> Bind(TSql.Routine pRoutine, List<Tuple<string, object>> pArguments)
        {
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pArguments.Count; i++)
            {
                string name = pArguments[i].Item1 ?? (i < pRoutine.Parameters.Count ? pRoutine.Parameters[i].Name : null);
                if (name == null || !pRoutine.Parameters.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("SQL Server stand-in: " + pRoutine.Name + " has no parameter " + (name ?? "at " + (i + 1)) + ": " + CommandText);
                }
                values[name] = pArguments[i].Item2;
            }
            foreach (TSql.Argument parameter in pRoutine.Parameters.Where(p => !values.ContainsKey(p.Name)))
            {
                // An OUTPUT parameter without a default may be left out here and starts as NULL,
                // whereas SQL Server demands it like any other parameter without a default.
                if (parameter.Expression == null && !parameter.Output)
                {
                    throw new InvalidOperationException("SQL Server stand-in: " + pRoutine.Name + " expects the parameter " + parameter.Name + ", which was not supplied.");
                }
                values[parameter.Name] = parameter.Expression == null ? DBNull.Value : Scalar("SELECT " + parameter.Expression) ?? DBNull.Value;
            }
            return values;
        }

        /// <summary>
        /// Runs a routine's body with its parameters as the variables; answers the variables as
        /// the body leaves them.
        /// </summary>
        private Dictionary<string, object> RunBody(TSql.Routine pRoutine, Dictionary<string, object> pValues)
        {
            Dictionary<string, object> outer = mVariables;
            bool returned = mReturned;
            mVariables = pValues;
            mReturned = false;
            mReturnValue = null;
            mDepth++;
            try
            {
                RunNodes(Parse(pRoutine.Body));
                Flush();
                return mVariables;
            }
            finally
            {
                mDepth--;
                mVariables = outer;
                mReturned = returned;
            }
        }

        /// <summary>
        /// The procedure that a StoredProcedure command names, called with the command's
        /// parameters by name.
        /// </summary>
        private List<TSql.Node> CallOfCommand()
        {
            TSql.Node call = new TSql.Node { Call = CommandText.Trim().Replace("[", string.Empty).Replace("]", string.Empty) };
            if (call.Call.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
            {
                call.Call = call.Call.Substring(4);
            }
            foreach (DbParameter parameter in mParameters)
            {
                if (parameter.Direction == ParameterDirection.ReturnValue) continue;
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                call.Arguments.Add(new TSql.Argument { Name = name, Expression = parameter.Direction == ParameterDirection.Output ? null : name, Output = parameter.Direction != ParameterDirection.Input });
            }
            return new List<TSql.Node> { call };
        }

        /// <summary>
        /// Hands the values that the procedure left in its OUTPUT parameters to the command's
        /// output parameters, typed as they were declared.
        /// </summary>
        private void SetOutputs()
        {
            foreach (DbParameter parameter in mParameters)
            {
                // A ReturnValue parameter is skipped and never receives the procedure's RETURN
                // status, which SqlCommand would set.
                if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.ReturnValue) continue;
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                object value = mVariables.TryGetValue(name, out object given) ? given : DBNull.Value;
                parameter.Value = value == null || value is DBNull ? DBNull.Value : Typed(value, parameter.DbType);
            }
        }

        private static object Typed(object pValue, DbType pType)
        {
            switch (pType)
            {
                case DbType.Decimal:
                case DbType.Currency:
                    return Convert.ToDecimal(pValue, CultureInfo.InvariantCulture);
                case DbType.Int32:
                    return Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
                case DbType.Int64:
                    return Convert.ToInt64(pValue, CultureInfo.InvariantCulture);
                case DbType.Boolean:
                    return Convert.ToDouble(pValue, CultureInfo.InvariantCulture) != 0;
                case DbType.DateTime:
                case DbType.Date:
                    return pValue is string text ? DateTime.Parse(text, CultureInfo.InvariantCulture) : pValue;
                case DbType.String:
                    return Convert.ToString(pValue, CultureInfo.InvariantCulture);
            }
            return pValue;
        }

        /// <summary>
        /// The value of the scalar function pRoutine for the arguments that SQLite hands over.
        /// </summary>
        internal object CallFunction(TSql.Routine pRoutine, object[] pArguments)
        {
            mInner = ((StandInConnection)Connection).Inner;
            mInnerTransaction = (Transaction as StandInTransaction)?.Inner;
            mVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            mPending = new StringBuilder();
            mTables = null;
            // Arguments bind by place, so a function called with fewer arguments than it declares
            // gives the trailing ones their defaults, whereas SQL Server requires every argument
            // and the DEFAULT keyword for a default.
            RunBody(pRoutine, Bind(pRoutine, pArguments.Select(a => Tuple.Create((string)null, a ?? DBNull.Value)).ToList()));
            return mReturnValue is DBNull ? null : mReturnValue;
        }
    }

    /// <summary>
    /// Where the stand-in keeps the definitions: a table of the database file, read again by each
    /// connection that opens it.
    /// </summary>
    internal static class StandInProcedures
    {
        private const string Table = "__Procedures";

        /// <summary>
        /// Keeps the definition when pSql is a CREATE or ALTER of a procedure or function, and
        /// makes a function callable on this connection; false for any other batch.
        /// </summary>
        internal static bool Define(StandInConnection pConnection, SqliteTransaction pTransaction, string pSql)
        {
            TSql.Routine routine = pSql.IndexOf("PROC", StringComparison.OrdinalIgnoreCase) < 0 && pSql.IndexOf("FUNCTION", StringComparison.OrdinalIgnoreCase) < 0 ? null : TSql.ReadDefinition(pSql);
            if (routine == null)
            {
                return false;
            }
            Run(pConnection.Inner, pTransaction, "CREATE TABLE IF NOT EXISTS " + Table + " (Name TEXT PRIMARY KEY COLLATE NOCASE, IsFunction INTEGER, Definition TEXT)", null, null);
            // INSERT OR REPLACE lets a CREATE overwrite a routine of the same name and lets an
            // ALTER define one that does not exist; on SQL Server the first fails because the
            // object exists and the second because it does not.
            Run(pConnection.Inner, pTransaction, "INSERT OR REPLACE INTO " + Table + " (Name, IsFunction, Definition) VALUES (@Name, " + (routine.Function ? "1" : "0") + ", @Definition)", routine.Name, pSql);
            if (routine.Function)
            {
                Register(pConnection, routine);
            }
            return true;
        }

        internal static TSql.Routine Load(SqliteConnection pInner, SqliteTransaction pTransaction, string pName)
        {
            using (SqliteCommand command = pInner.CreateCommand())
            {
                command.Transaction = pTransaction;
                command.CommandText = "SELECT Definition FROM " + Table + " WHERE Name = @Name AND EXISTS (SELECT 1 FROM sqlite_master WHERE name = '" + Table + "')";
                command.Parameters.AddWithValue("@Name", pName);
                object definition;
                try
                {
                    definition = command.ExecuteScalar();
                }
                catch (SqliteException)
                {
                    return null;
                }
                return definition is string text ? TSql.ReadDefinition(text) : null;
            }
        }

        /// <summary>
        /// Makes the kept functions callable on a connection that has just opened.
        /// </summary>
        internal static void RegisterFunctions(StandInConnection pConnection)
        {
            List<string> definitions = new List<string>();
            using (SqliteCommand command = pConnection.Inner.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = '" + Table + "'";
                if (command.ExecuteScalar() == null)
                {
                    return;
                }
                command.CommandText = "SELECT Definition FROM " + Table + " WHERE IsFunction = 1";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        definitions.Add(reader.GetString(0));
                    }
                }
            }
            foreach (TSql.Routine routine in definitions.Select(TSql.ReadDefinition).Where(r => r.Function))
            {
                Register(pConnection, routine);
            }
        }

        private static void Register(StandInConnection pConnection, TSql.Routine pRoutine)
        {
            pConnection.Inner.CreateFunction(pRoutine.Name, (object[] pArguments) =>
            {
                // Each call of the function builds its own command, and that command joins the
                // connection's open transaction if there is one, so the body's statements see that
                // transaction's uncommitted writes.
                StandInCommand command = new StandInCommand { Connection = pConnection, Transaction = pConnection.Current, CommandText = "SELECT " + pRoutine.Name + "(..)" };
                return command.CallFunction(pRoutine, pArguments);
            }, false);
        }

        private static void Run(SqliteConnection pInner, SqliteTransaction pTransaction, string pSql, string pName, string pDefinition)
        {
            using (SqliteCommand command = pInner.CreateCommand())
            {
                command.Transaction = pTransaction;
                command.CommandText = pSql;
                if (pName != null)
                {
                    command.Parameters.AddWithValue("@Name", pName);
                    command.Parameters.AddWithValue("@Definition", pDefinition);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
