// Stand-in for SQL Server: reads a T-SQL batch and rewrites it into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Splits a T-SQL batch into statements, IF blocks and variable assignments, and rewrites each
    /// statement for SQLite: table hints, TOP, ISNULL, the date functions, CONVERT and CAST,
    /// string +, N'..', #temp tables, SELECT INTO, UPDATE .. FROM, CREATE TABLE and SEQUENCE,
    /// identity values. Anything else is left to SQLite, which rejects what it can't run.
    /// </summary>
    internal static partial class TSql
    {
        #region Tokens

        internal enum Kind { Space, Word, Text, Number, Symbol }

        internal sealed class Token
        {
            public Kind Kind;
            public string Value;
            public string Upper => Kind == Kind.Word ? Value.ToUpperInvariant() : Value;
            public bool Is(string pUpper) => Kind != Kind.Space && Kind != Kind.Text && string.Equals(Value, pUpper, StringComparison.OrdinalIgnoreCase);
            public override string ToString() => Value;
        }

        private static Token T(Kind pKind, string pValue) => new Token { Kind = pKind, Value = pValue };

        internal static List<Token> Tokenize(string pSql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < pSql.Length)
            {
                char c = pSql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < pSql.Length && char.IsWhiteSpace(pSql[i])) i++;
                    tokens.Add(T(Kind.Space, " "));
                }
                else if (c == '-' && At(pSql, i + 1) == '-')
                {
                    while (i < pSql.Length && pSql[i] != '\n') i++;
                    tokens.Add(T(Kind.Space, " "));
                }
                else if (c == '/' && At(pSql, i + 1) == '*')
                {
                    int end = pSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? pSql.Length : end + 2;
                    tokens.Add(T(Kind.Space, " "));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(pSql, i + 1) == '\''))
                {
                    i = c == '\'' ? i + 1 : i + 2;
                    while (i < pSql.Length)
                    {
                        if (pSql[i] == '\'' && At(pSql, i + 1) == '\'') i += 2;
                        else if (pSql[i] == '\'') break;
                        else i++;
                    }
                    i++;
                    string literal = pSql.Substring(start, Math.Min(i, pSql.Length) - start);
                    tokens.Add(T(Kind.Text, literal[0] == '\'' ? literal : literal.Substring(1)));
                }
                else if (c == '[')
                {
                    int end = pSql.IndexOf(']', i);
                    i = end < 0 ? pSql.Length : end + 1;
                    tokens.Add(T(Kind.Word, Name(pSql.Substring(start + 1, i - start - 2))));
                }
                else if (c == '"')
                {
                    int end = pSql.IndexOf('"', i + 1);
                    i = end < 0 ? pSql.Length : end + 1;
                    tokens.Add(T(Kind.Word, pSql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(pSql, i + 1))))
                {
                    while (i < pSql.Length && (char.IsDigit(pSql[i]) || pSql[i] == '.' || ((pSql[i] == 'e' || pSql[i] == 'E') && char.IsDigit(At(pSql, i + 1))))) i++;
                    tokens.Add(T(Kind.Number, pSql.Substring(start, i - start)));
                    if (i < pSql.Length && char.IsLetter(pSql[i]))
                    {
                        tokens.Add(T(Kind.Space, " "));
                    }
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#' || c == '$')
                {
                    while (i < pSql.Length && (char.IsLetterOrDigit(pSql[i]) || pSql[i] == '_' || pSql[i] == '@' || pSql[i] == '#' || pSql[i] == '$')) i++;
                    string word = pSql.Substring(start, i - start);
                    tokens.Add(T(Kind.Word, word[0] == '#' ? Name(word) : word));
                }
                else
                {
                    string two = i + 1 < pSql.Length ? pSql.Substring(i, 2) : string.Empty;
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||")
                    {
                        i += 2;
                        tokens.Add(T(Kind.Symbol, two));
                    }
                    else
                    {
                        i++;
                        tokens.Add(T(Kind.Symbol, c.ToString()));
                    }
                }
            }
            return tokens;
        }

        private static char At(string pText, int pIndex) => pIndex < pText.Length ? pText[pIndex] : '\0';

        /// <summary>
        /// A bracketed or temporary name, quoted for SQLite.
        /// </summary>
        private static string Name(string pName)
        {
            return pName.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && !char.IsDigit(pName[0]) ? pName : "\"" + pName.Replace("\"", "\"\"") + "\"";
        }

        private static string Join(IEnumerable<Token> pTokens) => string.Concat(pTokens.Select(t => t.Value)).Trim();

        #endregion

        #region Statements

        /// <summary>
        /// A statement (Sql), an IF (Condition, Then, Else) or WHILE (Loop, Condition, Then), a variable's value (Variable, Sql the
        /// expression, null for none), a RETURN, or an EXEC of the SQL that the expression Execute
        /// gives.
        /// </summary>
        internal sealed class Node
        {
            public string Sql;
            public string Condition;
            public List<Node> Then = new List<Node>();
            public List<Node> Else = new List<Node>();
            public string Variable;
            public bool Return;
            public bool Loop;
            public bool Try;
            public bool Throw;
            public string Execute;
            public string Call;
            public string Into;
            public List<Argument> Arguments = new List<Argument>();
        }

        /// <summary>
        /// An argument of a procedure's call: the parameter that it names (null for one given by
        /// its place), its value's expression, and whether it takes the parameter's value back.
        /// </summary>
        internal sealed class Argument
        {
            public string Name;
            public string Expression;
            public bool Output;
        }

        private static readonly HashSet<string> mStarts = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "TRUNCATE", "IF", "ELSE", "BEGIN", "END",
            "DECLARE", "SET", "EXEC", "EXECUTE", "PRINT", "RETURN", "WITH", "MERGE", "WHILE", "THROW", "RAISERROR"
        };

        internal static List<Node> Parse(string pSql)
        {
            List<Token> tokens = Rewrite(Tokenize(pSql));
            int i = 0;
            return ParseBlock(tokens, ref i, false);
        }

        private static List<Node> ParseBlock(List<Token> pTokens, ref int i, bool pUntilEnd)
        {
            List<Node> nodes = new List<Node>();
            while (true)
            {
                Skip(pTokens, ref i);
                if (i >= pTokens.Count)
                {
                    if (pUntilEnd) throw new NotSupportedException("BEGIN without END");
                    return nodes;
                }
                if (pUntilEnd && pTokens[i].Is("END"))
                {
                    i++;
                    return nodes;
                }
                nodes.AddRange(ParseOne(pTokens, ref i));
            }
        }

        private static void Skip(List<Token> pTokens, ref int i)
        {
            while (i < pTokens.Count && (pTokens[i].Kind == Kind.Space || pTokens[i].Value == ";")) i++;
        }

        private static List<Node> ParseOne(List<Token> pTokens, ref int i)
        {
            Skip(pTokens, ref i);
            Token first = pTokens[i];
            if (first.Is("BEGIN"))
            {
                int next = NextWord(pTokens, i + 1);
                if (next < pTokens.Count && (pTokens[next].Is("TRAN") || pTokens[next].Is("TRANSACTION")))
                {
                    throw new NotSupportedException("BEGIN TRANSACTION inside a batch; the stand-in runs transactions from ADO.NET");
                }
                if (next < pTokens.Count && pTokens[next].Is("TRY"))
                {
                    // BEGIN TRY .. END TRY BEGIN CATCH .. END CATCH
                    i = next + 1;
                    Node node = new Node { Try = true, Then = ParseBlock(pTokens, ref i, true) };
                    i = NextWord(pTokens, i) + 1;
                    int begin = NextWord(pTokens, i);
                    int catchWord = NextWord(pTokens, begin + 1);
                    if (catchWord >= pTokens.Count || !pTokens[begin].Is("BEGIN") || !pTokens[catchWord].Is("CATCH")) throw new NotSupportedException("BEGIN TRY without BEGIN CATCH");
                    i = catchWord + 1;
                    node.Else = ParseBlock(pTokens, ref i, true);
                    i = NextWord(pTokens, i) + 1;
                    return new List<Node> { node };
                }
                i++;
                return ParseBlock(pTokens, ref i, true);
            }
            // THROW and RAISERROR both become a bare Throw node that carries no number, message or
            // state. SQL Server raises the given error. It also treats RAISERROR with a severity
            // of 10 or less as an informational message that does not stop the batch or enter a
            // CATCH block, but this stub treats every RAISERROR as an error.
            if (first.Is("THROW") || first.Is("RAISERROR"))
            {
                i = StatementEnd(pTokens, i);
                return new List<Node> { new Node { Throw = true } };
            }
            if (first.Is("IF") || first.Is("WHILE"))
            {
                int start = i + 1;
                int j = start;
                int depth = 0;
                while (j < pTokens.Count)
                {
                    Token token = pTokens[j];
                    if (token.Value == "(") depth++;
                    else if (token.Value == ")") depth--;
                    else if (depth == 0 && token.Kind == Kind.Word && mStarts.Contains(token.Upper) && !token.Is("ELSE") && !token.Is("END")) break;
                    j++;
                }
                Node node = new Node { Condition = Expression(pTokens.GetRange(start, j - start)), Loop = first.Is("WHILE") };
                i = j;
                node.Then = ParseOne(pTokens, ref i);
                if (node.Loop)
                {
                    return new List<Node> { node };
                }
                int after = i;
                Skip(pTokens, ref after);
                if (after < pTokens.Count && pTokens[after].Is("ELSE"))
                {
                    i = after + 1;
                    node.Else = ParseOne(pTokens, ref i);
                }
                return new List<Node> { node };
            }
            int end = StatementEnd(pTokens, i);
            List<Token> statement = pTokens.GetRange(i, end - i);
            i = end;
            if (first.Is("INSERT") && end < pTokens.Count && (pTokens[end].Is("EXEC") || pTokens[end].Is("EXECUTE")))
            {
                i = StatementEnd(pTokens, end);
                List<Node> call = Execute(pTokens.GetRange(end, i - end));
                if (call.Count != 1 || call[0].Call == null) throw new NotSupportedException("INSERT .. EXEC of other than a procedure: " + Join(pTokens.GetRange(end, i - end)));
                call[0].Into = Join(statement);
                return call;
            }
            if (first.Is("DECLARE"))
            {
                return Declare(statement);
            }
            if (first.Is("SET"))
            {
                int name = NextWord(statement, 1);
                if (name < statement.Count && statement[name].Value.StartsWith("@"))
                {
                    int equals = statement.FindIndex(name, t => t.Value == "=");
                    return new List<Node> { new Node { Variable = statement[name].Value, Sql = Expression(statement.Skip(equals + 1).ToList()) } };
                }
                // SET with no variable after it, such as SET NOCOUNT ON or SET XACT_ABORT ON,
                // gives no node here. SQL Server changes that session option for the rest of the
                // batch.
                return new List<Node>();
            }
            if (first.Is("SELECT"))
            {
                int target = NextWord(statement, 1);
                if (target < statement.Count && statement[target].Value.StartsWith("@") && NextEquals(statement, target + 1))
                {
                    return Assignments(statement, target);
                }
            }
            if (first.Is("PRINT"))
            {
                // PRINT yields nothing in this stub. SQL Server sends the text to the client as an
                // informational message.
                return new List<Node>();
            }
            if (first.Is("RETURN"))
            {
                string value = Expression(statement.Skip(1).ToList());
                return new List<Node> { new Node { Return = true, Sql = value.Length > 0 ? value : null } };
            }
            if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                return Execute(statement);
            }
            if (first.Is("MERGE"))
            {
                throw new NotSupportedException(first.Upper + " is not run by the stand-in: " + Join(statement));
            }
            return Statement(statement).Select(s => new Node { Sql = s }).ToList();
        }

        /// <summary>
        /// EXEC sp_executesql @sql, EXEC (@sql), EXEC sp_rename 'table.column', 'name', 'COLUMN' and
        /// EXEC sp_refreshview, which SQLite needs not (its views are read afresh each time).
        /// </summary>
        private static List<Node> Execute(List<Token> pStatement)
        {
            List<Token> words = pStatement.Where(t => t.Kind != Kind.Space).ToList();
            if (words.Count > 1 && words[1].Value == "(")
            {
                return new List<Node> { new Node { Execute = Join(pStatement.GetRange(pStatement.IndexOf(words[1]) + 1, Close(pStatement, pStatement.IndexOf(words[1])) - pStatement.IndexOf(words[1]) - 1)) } };
            }
            if (words.Count > 2 && words[1].Is("sp_executesql"))
            {
                List<List<Token>> args = SplitTop(pStatement.Skip(pStatement.IndexOf(words[1]) + 1).ToList(), ",");
                // Only the first argument of sp_executesql is kept. Its parameter list and the
                // values bound to those parameters are dropped, whereas SQL Server declares them
                // inside the executed SQL and passes the values in.
                return new List<Node> { new Node { Execute = Join(args[0]) } };
            }
            if (words.Count > 1 && words[1].Is("sp_refreshview"))
            {
                return new List<Node>();
            }
            if (words.Count > 5 && words[1].Is("sp_rename") && (words.Count < 7 || words[6].Value.Trim('\'').Equals("COLUMN", StringComparison.OrdinalIgnoreCase)))
            {
                string[] column = words[2].Value.Trim('\'').Split('.');
                return new List<Node> { new Node { Sql = "ALTER TABLE " + column[0] + " RENAME COLUMN " + column[1] + " TO " + words[4].Value.Trim('\'') } };
            }
            if (words.Count > 1 && words[1].Kind == Kind.Word && !words[1].Value.StartsWith("@") && !words[1].Value.StartsWith("sp_", StringComparison.OrdinalIgnoreCase))
            {
                Node call = new Node { Call = words[1].Value.Trim('"') };
                foreach (List<Token> item in SplitTop(pStatement.Skip(pStatement.IndexOf(words[1]) + 1).ToList(), ","))
                {
                    List<Token> argument = item.Where(t => t.Kind != Kind.Space).ToList();
                    if (argument.Count == 0) continue;
                    Argument given = new Argument();
                    if (argument[argument.Count - 1].Is("OUTPUT") || argument[argument.Count - 1].Is("OUT"))
                    {
                        given.Output = true;
                        argument.RemoveAt(argument.Count - 1);
                    }
                    if (argument.Count > 2 && argument[0].Value.StartsWith("@") && argument[1].Value == "=")
                    {
                        given.Name = argument[0].Value;
                        argument.RemoveRange(0, 2);
                    }
                    given.Expression = Expression(item.SkipWhile(t => t != argument[0]).TakeWhile(t => !t.Is("OUTPUT") && !t.Is("OUT")).ToList());
                    call.Arguments.Add(given);
                }
                return new List<Node> { call };
            }
            throw new NotSupportedException("EXEC is not run by the stand-in: " + Join(pStatement));
        }

        private static int NextWord(List<Token> pTokens, int i)
        {
            while (i < pTokens.Count && pTokens[i].Kind == Kind.Space) i++;
            return i;
        }

        private static int PreviousWord(List<Token> pTokens, int i)
        {
            while (i >= 0 && pTokens[i].Kind == Kind.Space) i--;
            return i;
        }

        /// <summary>
        /// Where the statement that starts at pStart ends: at a ';' or where the next one starts.
        /// </summary>
        private static int StatementEnd(List<Token> pTokens, int pStart)
        {
            string first = pTokens[pStart].Upper;
            bool seenSelect = first == "SELECT";
            bool seenMain = false;
            int depth = 0;
            int cases = 0;
            for (int j = pStart + 1; j < pTokens.Count; j++)
            {
                Token token = pTokens[j];
                if (token.Value == "(") { depth++; continue; }
                if (token.Value == ")") { depth--; continue; }
                if (depth > 0 || token.Kind != Kind.Word)
                {
                    if (depth == 0 && token.Value == ";") return j;
                    continue;
                }
                string word = token.Upper;
                if (word == "CASE") { cases++; continue; }
                if (word == "ELSE" && cases > 0) continue;
                if (word == "END" && cases > 0) { cases--; continue; }
                if (!mStarts.Contains(word)) continue;
                int previous = PreviousWord(pTokens, j - 1);
                string before = previous >= 0 ? pTokens[previous].Upper : string.Empty;
                if (first == "WITH" && !seenMain && (word == "SELECT" || word == "INSERT" || word == "UPDATE" || word == "DELETE"))
                {
                    seenMain = true;
                    first = word;
                    seenSelect = word == "SELECT";
                    continue;
                }
                switch (word)
                {
                    case "SELECT":
                        if (before == "UNION" || before == "ALL" || before == "EXCEPT" || before == "INTERSECT" || ((first == "INSERT" || first == "WITH" || first == "CREATE") && !seenSelect))
                        {
                            seenSelect = true;
                            continue;
                        }
                        return j;
                    case "INSERT":
                    case "UPDATE":
                    case "DELETE":
                        if (before == "ON" || before == "THEN") continue;
                        return j;
                    case "SET":
                        if (first == "UPDATE" || before == "DELETE" || before == "UPDATE") continue;
                        return j;
                    case "WITH":
                        continue;
                    case "DROP":
                        if (first == "ALTER") continue;
                        return j;
                    default:
                        return j;
                }
            }
            return pTokens.Count;
        }

        private static List<Node> Declare(List<Token> pStatement)
        {
            List<Node> nodes = new List<Node>();
            List<List<Token>> parts = SplitTop(pStatement.Skip(1).ToList(), ",");
            foreach (List<Token> part in parts)
            {
                int name = NextWord(part, 0);
                if (name >= part.Count || !part[name].Value.StartsWith("@"))
                {
                    throw new NotSupportedException("DECLARE " + Join(part));
                }
                int type = NextWord(part, name + 1);
                if (type < part.Count && part[type].Is("AS")) type = NextWord(part, type + 1);
                if (type < part.Count && (part[type].Is("TABLE") || part[type].Is("CURSOR")))
                {
                    throw new NotSupportedException("table and cursor variables: DECLARE " + Join(part));
                }
                int equals = part.FindIndex(t => t.Value == "=");
                nodes.Add(new Node { Variable = part[name].Value, Sql = equals < 0 ? null : Expression(part.Skip(equals + 1).ToList()) });
            }
            return nodes;
        }

        /// <summary>
        /// SELECT @a = e, @b = f FROM .. sets each variable to (SELECT e FROM ..).
        /// </summary>
        private static List<Node> Assignments(List<Token> pStatement, int pFirst)
        {
            int from = FindTop(pStatement, pFirst, "FROM");
            List<Token> rest = from >= 0 ? pStatement.Skip(from).ToList() : new List<Token>();
            List<Node> nodes = new List<Node>();
            foreach (List<Token> item in SplitTop(pStatement.GetRange(pFirst, (from >= 0 ? from : pStatement.Count) - pFirst), ","))
            {
                int name = NextWord(item, 0);
                int equals = item.FindIndex(t => t.Value == "=");
                List<Token> query = new List<Token> { T(Kind.Symbol, "("), T(Kind.Word, "SELECT"), T(Kind.Space, " ") };
                query.AddRange(item.Skip(equals + 1));
                query.Add(T(Kind.Space, " "));
                query.AddRange(rest);
                query.Add(T(Kind.Symbol, ")"));
                nodes.Add(new Node { Variable = item[name].Value, Sql = Expression(query) });
            }
            return nodes;
        }

        private static List<List<Token>> SplitTop(List<Token> pTokens, string pSeparator)
        {
            List<List<Token>> parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            foreach (Token token in pTokens)
            {
                if (token.Value == "(") depth++;
                if (token.Value == ")") depth--;
                if (depth == 0 && token.Value == pSeparator && token.Kind == Kind.Symbol)
                {
                    parts.Add(new List<Token>());
                    continue;
                }
                parts[parts.Count - 1].Add(token);
            }
            return parts;
        }

        #endregion

        #region Statement rewrites

        private static string Expression(List<Token> pTokens)
        {
            Top(pTokens);
            return Join(pTokens);
        }

        /// <summary>
        /// One statement in SQLite's dialect; some become several.
        /// </summary>
        private static List<string> Statement(List<Token> pTokens)
        {
            List<Token> tokens = pTokens.ToList();
            int first = NextWord(tokens, 0);
            string word = tokens[first].Upper;
            if (word == "WITH")
            {
                Apply(tokens);
                int main = FindTop(tokens, first + 1, "SELECT");
                foreach (string other in new[] { "UPDATE", "DELETE", "INSERT" })
                {
                    int at = FindTop(tokens, first + 1, other);
                    if (at >= 0 && (main < 0 || at < main)) main = at;
                }
                if (main > 0)
                {
                    List<string> rest = Statement(tokens.Skip(main).ToList());
                    rest[0] = Expression(tokens.Take(main).ToList()) + " " + rest[0];
                    return rest;
                }
            }
            if (word == "ALTER" && tokens[NextWord(tokens, first + 1)].Is("SEQUENCE"))
            {
                List<Token> words = tokens.Where(t => t.Kind != Kind.Space).ToList();
                int restart = words.FindIndex(t => t.Is("RESTART"));
                string value = restart >= 0 && restart + 2 < words.Count && words[restart + 1].Is("WITH") ? Join(words.Skip(restart + 2)) : null;
                // SQL Server also accepts RESTART with no WITH, which restarts the sequence at its
                // start value. This stub requires RESTART WITH and throws otherwise.
                if (value == null) throw new NotSupportedException("ALTER SEQUENCE without RESTART WITH");
                return new List<string> { "UPDATE __Sequences SET Value = (" + value + ") - Increment WHERE Name = '" + words[2].Value.Trim('"') + "'" };
            }
            if (word == "TRUNCATE")
            {
                // TRUNCATE TABLE becomes a plain DELETE, so an AUTOINCREMENT counter in SQLite
                // keeps its last value. SQL Server's TRUNCATE TABLE resets an identity column to
                // its seed.
                int table = NextWord(tokens, NextWord(tokens, first + 1) + 1);
                return new List<string> { "DELETE FROM " + Join(tokens.Skip(table)) };
            }
            if (word == "CREATE")
            {
                int what = NextWord(tokens, first + 1);
                if (tokens[what].Is("SEQUENCE"))
                {
                    return Sequence(tokens.Skip(what + 1).ToList());
                }
                if (tokens[what].Is("SYNONYM"))
                {
                    return Synonym(tokens.Skip(what + 1).ToList());
                }
                if (tokens[what].Is("TABLE"))
                {
                    List<string> dates = new List<string>();
                    List<string> made = new List<string> { CreateTable(tokens, what, dates) };
                    made.AddRange(dates.SelectMany(c => DateTriggers(tokens[NextWord(tokens, what + 1)].Value, c)));
                    return made;
                }
                List<Token> index = tokens.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList();
                int include = FindTop(index, 0, "INCLUDE");
                if (include >= 0)
                {
                    index.RemoveRange(include, Close(index, NextWord(index, include + 1)) - include + 1);
                }
                int indexWord = index.FindIndex(t => t.Is("INDEX"));
                if (indexWord >= 0 && indexWord <= NextWord(index, NextWord(index, first + 1) + 1))
                {
                    int on = FindTop(index, indexWord, "ON");
                    int columns = NextWord(index, NextWord(index, on + 1) + 1);
                    return new List<string> { Join(index.Take(Close(index, columns) + 1)) };
                }
            }
            if (word == "ALTER")
            {
                return AlterTable(tokens);
            }
            Apply(tokens);
            Top(tokens);
            Having(tokens);
            OuterAggregates(tokens);
            if (word == "SELECT")
            {
                SelectInto(tokens);
            }
            if (word == "UPDATE")
            {
                UpdateFrom(tokens);
            }
            if (word == "DELETE")
            {
                DeleteFrom(tokens);
            }
            return new List<string> { Join(tokens) };
        }

        /// <summary>
        /// TOP n becomes LIMIT n at the end of its SELECT (its parentheses or the statement).
        /// </summary>
        private static void Top(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("TOP")) continue;
                int count = NextWord(pTokens, i + 1);
                int last = count;
                string limit;
                if (pTokens[count].Value == "(")
                {
                    last = Close(pTokens, count);
                    limit = Join(pTokens.GetRange(count, last - count + 1));
                }
                else
                {
                    limit = pTokens[count].Value;
                }
                int percent = NextWord(pTokens, last + 1);
                bool isPercent = percent < pTokens.Count && pTokens[percent].Is("PERCENT");
                if (isPercent) last = percent;
                pTokens.RemoveRange(i, last - i + 1);
                // TOP n PERCENT is removed and no LIMIT is added, so every row comes back. SQL
                // Server returns only that percentage of the rows.
                if (isPercent) continue;
                int depth = 0;
                int end = pTokens.Count;
                for (int j = i; j < pTokens.Count; j++)
                {
                    if (pTokens[j].Value == "(") depth++;
                    else if (pTokens[j].Value == ")" && depth-- == 0)
                    {
                        end = j;
                        break;
                    }
                }
                pTokens.InsertRange(end, new[] { T(Kind.Space, " "), T(Kind.Word, "LIMIT"), T(Kind.Space, " "), T(Kind.Word, limit), T(Kind.Space, " ") });
            }
        }

        /// <summary>
        /// HAVING without GROUP BY groups the whole SELECT as one (GROUP BY NULL), which SQLite
        /// needs when the select list has no aggregate.
        /// </summary>
        private static void Having(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("HAVING")) continue;
                int depth = 0;
                bool grouped = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (pTokens[j].Value == ")") depth++;
                    else if (pTokens[j].Value == "(" && depth-- == 0) break;
                    else if (depth == 0 && pTokens[j].Is("GROUP")) grouped = true;
                    else if (depth == 0 && pTokens[j].Is("SELECT")) break;
                }
                if (!grouped)
                {
                    pTokens.Insert(i, T(Kind.Word, "GROUP BY NULL "));
                    i++;
                }
            }
        }

        /// <summary>
        /// OUTER/CROSS APPLY (SELECT [TOP n] e AS c, .. FROM ..) A: each A.c becomes the scalar
        /// subquery (SELECT e FROM .. LIMIT 1); a CROSS APPLY also keeps only the rows for which
        /// the subquery has a row.
        /// </summary>
        private static void Apply(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("OUTER") && !pTokens[i].Is("CROSS")) continue;
                int apply = NextWord(pTokens, i + 1);
                if (apply >= pTokens.Count || !pTokens[apply].Is("APPLY")) continue;
                bool cross = pTokens[i].Is("CROSS");
                int open = NextWord(pTokens, apply + 1);
                if (open >= pTokens.Count || pTokens[open].Value != "(") throw new NotSupportedException("APPLY of a function");
                int close = Close(pTokens, open);
                int aliasAt = NextWord(pTokens, close + 1);
                if (aliasAt < pTokens.Count && pTokens[aliasAt].Is("AS")) aliasAt = NextWord(pTokens, aliasAt + 1);
                string alias = pTokens[aliasAt].Value;
                List<Token> inner = pTokens.GetRange(open + 1, close - open - 1);
                int select = NextWord(inner, 0);
                int from = FindTop(inner, select + 1, "FROM");
                if (!inner[select].Is("SELECT") || from < 0) throw new NotSupportedException("APPLY of " + Join(inner));
                int items = NextWord(inner, select + 1);
                if (inner[items].Is("TOP"))
                {
                    int count = NextWord(inner, items + 1);
                    items = NextWord(inner, (inner[count].Value == "(" ? Close(inner, count) : count) + 1);
                }
                List<Token> restTokens = inner.Skip(from).ToList();
                Top(restTokens);
                string rest = Join(restTokens);
                Dictionary<string, string> columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                bool star = false;
                foreach (List<Token> item in SplitTop(inner.GetRange(items, from - items), ","))
                {
                    List<Token> words = item.Where(t => t.Kind != Kind.Space).ToList();
                    if (words.Count == 0) continue;
                    if (words[words.Count - 1].Value == "*")
                    {
                        star = true;
                        continue;
                    }
                    int asWord = -1;
                    for (int k = FindTop(item, 0, "AS"); k >= 0; k = FindTop(item, k + 1, "AS")) asWord = k;
                    List<Token> expression = item;
                    string name;
                    if (asWord >= 0)
                    {
                        name = item[NextWord(item, asWord + 1)].Value;
                        expression = item.Take(asWord).ToList();
                    }
                    else if (words.Count >= 3 && words[words.Count - 2].Value == ".")
                    {
                        name = words[words.Count - 1].Value;
                    }
                    else if (words.Count == 1)
                    {
                        name = words[0].Value;
                    }
                    else
                    {
                        continue;
                    }
                    Top(expression);
                    columns[name.Trim('"')] = Join(expression);
                }
                pTokens.RemoveRange(i, aliasAt - i + 1);
                if (cross)
                {
                    Condition(pTokens, i, "EXISTS (SELECT 1 " + rest + ")");
                }
                // A.c is replaced only in the SELECT that holds the APPLY: in its parentheses, else in its statement.
                int scope = i, scopeEnd = i, depth = 0;
                while (scope > 0 && !(depth == 0 && (pTokens[scope - 1].Value == "(" || pTokens[scope - 1].Value == ";")))
                {
                    scope--;
                    depth += pTokens[scope].Value == ")" ? 1 : pTokens[scope].Value == "(" ? -1 : 0;
                }
                for (depth = 0; scopeEnd < pTokens.Count && !(depth == 0 && (pTokens[scopeEnd].Value == ")" || pTokens[scopeEnd].Value == ";")); scopeEnd++)
                {
                    depth += pTokens[scopeEnd].Value == "(" ? 1 : pTokens[scopeEnd].Value == ")" ? -1 : 0;
                }
                for (int j = scope; j + 2 < scopeEnd; j++)
                {
                    if (pTokens[j].Kind != Kind.Word || !string.Equals(pTokens[j].Value, alias, StringComparison.OrdinalIgnoreCase) || pTokens[j + 1].Value != "." || pTokens[j + 2].Kind != Kind.Word) continue;
                    string column = pTokens[j + 2].Value;
                    if (!columns.TryGetValue(column.Trim('"'), out string expression))
                    {
                        if (!star) throw new NotSupportedException("APPLY " + alias + " has no column " + column);
                        expression = column;
                    }
                    bool named = SelectItem(pTokens, j, j + 3);
                    pTokens.RemoveRange(j, 3);
                    pTokens.Insert(j, T(Kind.Word, "(SELECT " + expression + " " + rest + " LIMIT 1)" + (named ? " AS " + column : string.Empty)));
                    scopeEnd -= 2;
                }
                i = -1;
            }
        }

        /// <summary>
        /// Whether the tokens pAt to pEnd stand alone, unnamed, as an item of a SELECT's list (so
        /// that a replacement keeps the column's name).
        /// </summary>
        private static bool SelectItem(List<Token> pTokens, int pAt, int pEnd)
        {
            int previous = PreviousWord(pTokens, pAt - 1), next = NextWord(pTokens, pEnd);
            if (previous < 0 || next >= pTokens.Count || !(pTokens[next].Value == "," || pTokens[next].Is("FROM"))) return false;
            int depth = 0;
            for (int k = previous; k >= 0; k--)
            {
                if (pTokens[k].Value == ")") depth++;
                else if (pTokens[k].Value == "(" && depth-- == 0) return false;
                else if (depth == 0 && (pTokens[k].Is("SELECT") || pTokens[k].Is("BY") || pTokens[k].Is("WHERE") || pTokens[k].Is("ON") || pTokens[k].Is("SET"))) return pTokens[k].Is("SELECT") && (pTokens[previous].Value == "," || k == previous || pTokens[previous].Is("DISTINCT"));
            }
            return false;
        }

        /// <summary>
        /// Adds pCondition to the WHERE of the SELECT that holds position pAt.
        /// </summary>
        private static void Condition(List<Token> pTokens, int pAt, string pCondition)
        {
            int depth = 0;
            for (int j = pAt; j < pTokens.Count; j++)
            {
                if (pTokens[j].Value == "(") depth++;
                else if (pTokens[j].Value == ")" && depth-- == 0 || depth == 0 && (pTokens[j].Is("GROUP") || pTokens[j].Is("ORDER") || pTokens[j].Is("HAVING") || pTokens[j].Is("UNION")))
                {
                    pTokens.Insert(j, T(Kind.Word, " WHERE " + pCondition + " "));
                    return;
                }
                else if (depth == 0 && pTokens[j].Is("WHERE"))
                {
                    pTokens.Insert(j + 1, T(Kind.Word, " " + pCondition + " AND "));
                    return;
                }
            }
            pTokens.Add(T(Kind.Word, " WHERE " + pCondition));
        }

        private static int Close(List<Token> pTokens, int pOpen)
        {
            int depth = 0;
            for (int j = pOpen; j < pTokens.Count; j++)
            {
                if (pTokens[j].Value == "(") depth++;
                else if (pTokens[j].Value == ")" && --depth == 0) return j;
            }
            throw new NotSupportedException("unbalanced parentheses");
        }

        /// <summary>
        /// SELECT .. INTO #t FROM .. becomes CREATE TEMP TABLE #t AS SELECT .. FROM ..
        /// </summary>
        private static void SelectInto(List<Token> pTokens)
        {
            int depth = 0;
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (pTokens[i].Value == "(") depth++;
                else if (pTokens[i].Value == ")") depth--;
                else if (depth == 0 && pTokens[i].Is("INTO"))
                {
                    int name = NextWord(pTokens, i + 1);
                    string table = pTokens[name].Value;
                    pTokens.RemoveRange(i, name - i + 1);
                    pTokens.Insert(0, T(Kind.Word, (table.StartsWith("\"#") ? "CREATE TEMP TABLE " : "CREATE TABLE ") + table + " AS "));
                    return;
                }
            }
        }

        /// <summary>
        /// UPDATE A SET .. FROM Table A JOIN .. ON c WHERE w becomes UPDATE Table AS A SET .. FROM ..
        /// WHERE c AND w; SET columns lose their qualifier.
        /// </summary>
        private static void UpdateFrom(List<Token> pTokens)
        {
            int target = NextWord(pTokens, NextWord(pTokens, 0) + 1);
            string alias = pTokens[target].Value;
            int set = NextWord(pTokens, target + 1);
            if (set >= pTokens.Count || !pTokens[set].Is("SET")) return;
            int from = FindTop(pTokens, set, "FROM");
            int where = FindTop(pTokens, set, "WHERE");
            int setEnd = from >= 0 ? from : where >= 0 ? where : pTokens.Count;
            for (int i = set + 1; i < setEnd; i++)
            {
                if (pTokens[i].Value == "." && i >= 1 && pTokens[i - 1].Kind == Kind.Word && (i < 2 || pTokens[PreviousWord(pTokens, i - 2)].Value == "," || PreviousWord(pTokens, i - 2) == set) && NextEquals(pTokens, i + 2))
                {
                    pTokens.RemoveRange(i - 1, 2);
                    setEnd -= 2;
                    if (from >= 0) from -= 2;
                    if (where >= 0) where -= 2;
                    i -= 2;
                }
            }
            if (from < 0) return;
            int fromEnd = where >= 0 ? where : pTokens.Count;
            List<Token> source = pTokens.GetRange(from + 1, fromEnd - from - 1);
            List<List<Token>> items = SplitJoins(source);
            int own = items.FindIndex(item => ItemNames(item).Contains(alias, StringComparer.OrdinalIgnoreCase));
            if (own < 0) return;
            List<Token> ownItem = items[own];
            string table = Join(ItemTable(ownItem));
            if (source.Any(t => t.Is("LEFT") || t.Is("RIGHT") || t.Is("FULL") || t.Is("OUTER")))
            {
                UpdateByRow(pTokens, set, from, where, table, alias);
                return;
            }
            string condition = null;
            if (own == 0)
            {
                items.RemoveAt(0);
                if (items.Count > 0)
                {
                    condition = Unjoin(items[0]);
                }
            }
            else
            {
                condition = Unjoin(ownItem);
                items.RemoveAt(own);
            }
            string rest = string.Join(" ", items.Select(Join));
            string whereText = where >= 0 ? Join(pTokens.Skip(where + 1)) : null;
            string sets = Join(pTokens.GetRange(set, from - set));
            string clauses = sets + (rest.Length > 0 ? " FROM " + rest : string.Empty);
            List<string> conditions = new List<string>();
            if (!string.IsNullOrEmpty(condition)) conditions.Add("(" + condition + ")");
            if (!string.IsNullOrEmpty(whereText)) conditions.Add("(" + whereText + ")");
            string text = "UPDATE " + table + (string.Equals(table, alias, StringComparison.OrdinalIgnoreCase) ? "" : " AS " + alias) + " " + clauses + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty);
            pTokens.Clear();
            pTokens.Add(T(Kind.Word, text));
        }

        /// <summary>
        /// UPDATE A SET c = e FROM .. (outer joins) WHERE w becomes UPDATE Table AS __target SET c = (SELECT e
        /// FROM .. WHERE A.rowid = __target.rowid AND w) WHERE rowid IN (SELECT A.rowid FROM .. WHERE w).
        /// </summary>
        private static void UpdateByRow(List<Token> pTokens, int pSet, int pFrom, int pWhere, string pTable, string pAlias)
        {
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            foreach (List<Token> assignment in SplitTop(pTokens.GetRange(pSet + 1, pFrom - pSet - 1), ","))
            {
                int equals = assignment.FindIndex(t => t.Value == "=");
                columns.Add(pTokens.Count > 0 ? assignment[PreviousWord(assignment, equals - 1)].Value : string.Empty);
                values.Add(Join(assignment.Skip(equals + 1)));
            }
            string source = Join(pTokens.GetRange(pFrom, (pWhere >= 0 ? pWhere : pTokens.Count) - pFrom));
            string where = pWhere >= 0 ? Join(pTokens.Skip(pWhere + 1)) : null;
            string row = pAlias + ".rowid";
            string text = "UPDATE " + pTable + " AS __target SET " + (columns.Count == 1 ? columns[0] : "(" + string.Join(", ", columns) + ")") + " = (SELECT " + string.Join(", ", values) + " " + source + " WHERE " + row + " = __target.rowid" + (where != null ? " AND (" + where + ")" : string.Empty) + " LIMIT 1) WHERE rowid IN (SELECT " + row + " " + source + (where != null ? " WHERE " + where : string.Empty) + ")";
            pTokens.Clear();
            pTokens.Add(T(Kind.Word, text));
        }

        private static bool NextEquals(List<Token> pTokens, int i)
        {
            i = NextWord(pTokens, i);
            return i < pTokens.Count && pTokens[i].Value == "=";
        }

        /// <summary>
        /// DELETE A FROM Table A JOIN .. becomes DELETE FROM Table WHERE rowid IN (SELECT A.rowid ..).
        /// </summary>
        private static void DeleteFrom(List<Token> pTokens)
        {
            int target = NextWord(pTokens, NextWord(pTokens, 0) + 1);
            if (target >= pTokens.Count || pTokens[target].Is("FROM")) return;
            string alias = pTokens[target].Value;
            int from = FindTop(pTokens, target, "FROM");
            if (from < 0)
            {
                pTokens.Insert(target, T(Kind.Word, "FROM "));
                return;
            }
            string rest = Join(pTokens.Skip(from));
            int where = FindTop(pTokens, from, "WHERE");
            List<List<Token>> items = SplitJoins(pTokens.GetRange(from + 1, (where >= 0 ? where : pTokens.Count) - from - 1));
            List<Token> own = items.FirstOrDefault(item => ItemNames(item).Contains(alias, StringComparer.OrdinalIgnoreCase));
            if (own == null) return;
            string text = "DELETE FROM " + Join(ItemTable(own)) + " WHERE rowid IN (SELECT " + alias + ".rowid " + rest + ")";
            pTokens.Clear();
            pTokens.Add(T(Kind.Word, text));
        }

        private static int FindTop(List<Token> pTokens, int pFrom, string pWord)
        {
            int depth = 0;
            for (int i = pFrom; i < pTokens.Count; i++)
            {
                if (pTokens[i].Value == "(") depth++;
                else if (pTokens[i].Value == ")") depth--;
                else if (depth == 0 && pTokens[i].Is(pWord)) return i;
            }
            return -1;
        }

        private static readonly string[] mJoinWords = { "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN", "OUTER" };

        /// <summary>
        /// The items of a FROM clause: the first, then each join with its words and ON condition.
        /// </summary>
        private static List<List<Token>> SplitJoins(List<Token> pTokens)
        {
            List<List<Token>> items = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            bool inJoinWords = false;
            foreach (Token token in pTokens)
            {
                if (token.Value == "(") depth++;
                if (token.Value == ")") depth--;
                bool joinWord = depth == 0 && token.Kind == Kind.Word && mJoinWords.Contains(token.Upper);
                if (joinWord && !inJoinWords && items[items.Count - 1].Any(t => t.Kind != Kind.Space))
                {
                    items.Add(new List<Token>());
                }
                inJoinWords = joinWord || (inJoinWords && token.Kind == Kind.Space);
                items[items.Count - 1].Add(token);
            }
            return items;
        }

        private static List<Token> ItemTable(List<Token> pItem)
        {
            List<Token> words = pItem.Where(t => t.Kind != Kind.Space).SkipWhile(t => mJoinWords.Contains(t.Upper)).ToList();
            return words.Take(1).ToList();
        }

        private static List<string> ItemNames(List<Token> pItem)
        {
            List<Token> words = pItem.Where(t => t.Kind != Kind.Space).SkipWhile(t => mJoinWords.Contains(t.Upper)).ToList();
            List<string> names = words.Take(1).Select(t => t.Value).ToList();
            int next = words.Count > 1 && words[1].Is("AS") ? 2 : 1;
            if (words.Count > next && !words[next].Is("ON")) names.Add(words[next].Value);
            return names;
        }

        /// <summary>
        /// The ON condition of a join item, which becomes a WHERE condition.
        /// </summary>
        private static string Unjoin(List<Token> pItem)
        {
            int on = FindTop(pItem, 0, "ON");
            if (pItem.Any(t => t.Is("LEFT") || t.Is("RIGHT") || t.Is("FULL")))
            {
                throw new NotSupportedException("UPDATE .. FROM with an outer join on its own table");
            }
            if (on < 0) return null;
            string condition = Join(pItem.Skip(on + 1));
            pItem.RemoveRange(on, pItem.Count - on);
            int keep = pItem.FindIndex(t => t.Kind != Kind.Space && !mJoinWords.Contains(t.Upper));
            pItem.RemoveRange(0, keep);
            return condition;
        }

        /// <summary>
        /// CREATE TABLE in SQLite's form: #tables temporary, IDENTITY as AUTOINCREMENT, text
        /// compared without case as SQL Server's default collation does, money, decimal and real
        /// kept as reals (their type names get _REAL, so that a read tells them from a computed value), the storage options gone.
        /// The names of its date columns go to rDates.
        /// </summary>
        private static string CreateTable(List<Token> pTokens, int pTable, List<string> rDates = null)
        {
            int name = NextWord(pTokens, pTable + 1);
            string table = pTokens[name].Value;
            int open = NextWord(pTokens, name + 1);
            if (open >= pTokens.Count || pTokens[open].Value != "(")
            {
                return Join(pTokens);
            }
            int close = Close(pTokens, open);
            List<List<Token>> columns = SplitTop(pTokens.GetRange(open + 1, close - open - 1), ",");
            bool identity = columns.Any(c => c.Any(t => t.Is("IDENTITY")));
            List<string> parts = new List<string>();
            foreach (List<Token> column in columns)
            {
                List<Token> words = column.Where(t => t.Kind != Kind.Space).ToList();
                if (words.Count == 0) continue;
                if (words[0].Is("CONSTRAINT") || words[0].Is("PRIMARY") || words[0].Is("UNIQUE") || words[0].Is("FOREIGN") || words[0].Is("INDEX"))
                {
                    int primary = words.FindIndex(t => t.Is("PRIMARY"));
                    // When any column has IDENTITY, every table-level PRIMARY KEY constraint is
                    // dropped, even one that names other columns. SQL Server keeps the key as it
                    // is declared.
                    if (primary >= 0 && identity) continue;
                    if (primary >= 0 || words.Any(t => t.Is("UNIQUE")))
                    {
                        int list = words.FindIndex(t => t.Value == "(");
                        int end = words.FindIndex(list, t => t.Value == ")");
                        parts.Add((primary >= 0 ? "PRIMARY KEY " : "UNIQUE ") + string.Join(" ", words.Skip(list).Take(end - list + 1).Where(t => !t.Is("ASC") && !t.Is("DESC"))));
                    }
                    continue;
                }
                StringBuilder text = new StringBuilder(words[0].Value);
                string type = words.Count > 1 ? words[1].Upper.ToLowerInvariant() : string.Empty;
                for (int k = 1; k < words.Count; k++)
                {
                    Token word = words[k];
                    if (word.Is("IDENTITY"))
                    {
                        // The seed and increment inside IDENTITY(seed, increment) are skipped, so
                        // the column starts at 1 and steps by 1. SQL Server starts at the seed and
                        // adds the increment each time; for example, IDENTITY(100, 10) gives 100,
                        // 110, 120.
                        if (k + 1 < words.Count && words[k + 1].Value == "(") k = words.FindIndex(k, t => t.Value == ")");
                        text.Clear().Append(words[0].Value).Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
                        type = "identity";
                        continue;
                    }
                    if (type == "identity" && (word.Is("PRIMARY") || word.Is("KEY") || word.Is("CLUSTERED") || word.Is("NONCLUSTERED"))) continue;
                    if (word.Is("CLUSTERED") || word.Is("NONCLUSTERED") || word.Is("ROWGUIDCOL") || word.Is("SPARSE")) continue;
                    if (word.Is("COLLATE")) { k++; continue; }
                    if (word.Is("CONSTRAINT")) { k++; continue; }
                    if (word.Is("max")) { text.Append("max"); continue; }
                    if (k == 1 && (type == "money" || type == "smallmoney" || type == "decimal" || type == "numeric" || type == "real"))
                    {
                        // The type name gains _REAL, so SQLite gives the column REAL affinity and
                        // stores binary floating-point values. SQL Server keeps money, decimal and
                        // numeric as exact values with a fixed scale; money holds four decimal
                        // places.
                        text.Append(" " + word.Value + "_REAL");
                        continue;
                    }
                    text.Append(word.Kind == Kind.Symbol && (word.Value == "(" || word.Value == ")" || word.Value == ",") ? word.Value : " " + word.Value);
                }
                if (type == "date" || type == "datetime" || type == "datetime2" || type == "smalldatetime")
                {
                    rDates?.Add(words[0].Value);
                }
                string definition = text.ToString().Replace("(max)", string.Empty);
                if (type.Contains("char") || type == "text" || type == "ntext" || type == "xml")
                {
                    // SQLite's NOCASE folds only the ASCII letters A to Z. A case-insensitive SQL
                    // Server collation also treats other letters, such as É and é, as equal.
                    definition += " COLLATE NOCASE";
                }
                parts.Add(definition);
            }
            string head = table.StartsWith("\"#") ? "CREATE TEMP TABLE " : "CREATE TABLE ";
            return head + table + " (" + string.Join(", ", parts) + ")";
        }

        /// <summary>
        /// ALTER TABLE t ADD c type, d type becomes one ADD COLUMN each; DROP CONSTRAINT goes,
        /// as SQLite keeps no named defaults.
        /// </summary>
        private static List<string> AlterTable(List<Token> pTokens)
        {
            int table = NextWord(pTokens, NextWord(pTokens, NextWord(pTokens, 0) + 1) + 1);
            string name = pTokens[table].Value;
            int action = NextWord(pTokens, table + 1);
            List<Token> rest = pTokens.Skip(action + 1).ToList();
            if (pTokens[action].Is("ADD"))
            {
                List<string> dates = new List<string>();
                List<string> added = SplitTop(rest, ",").Select(c => "ALTER TABLE " + name + " ADD COLUMN " + CreateTable(Tokenize("CREATE TABLE x (" + Join(c) + ")"), 2, dates).Split('(', 2)[1][..^1]).ToList();
                return added.Concat(dates.SelectMany(c => DateTriggers(name, c))).ToList();
            }
            if (pTokens[action].Is("DROP"))
            {
                int what = NextWord(rest, 0);
                if (what < rest.Count && rest[what].Is("COLUMN"))
                {
                    return SplitTop(rest.Skip(what + 1).ToList(), ",").SelectMany(c => DateTriggers(name, Join(c), true).Append("ALTER TABLE " + name + " DROP COLUMN " + Join(c))).ToList();
                }
                return new List<string>();
            }
            return new List<string> { Join(pTokens) };
        }

        /// <summary>
        /// The triggers that keep a date written to a date column (a literal such as '2026-12-14'
        /// too) in the form of a date parameter, as SQL Server converts it to the column's type;
        /// when pDrop, the statements that drop them, which a dropped column needs first.
        /// </summary>
        private static IEnumerable<string> DateTriggers(string pTable, string pColumn, bool pDrop = false)
        {
            // A date column gets the full form with time and milliseconds, such as '2026-12-14
            // 00:00:00.000'. SQL Server's date type holds only the date, and its datetime type
            // rounds to steps of about three milliseconds.
            string form = "strftime('%Y-%m-%d %H:%M:%f', NEW." + pColumn + ")";
            foreach (string change in new[] { "INSERT", "UPDATE OF " + pColumn })
            {
                string name = "\"__Date_" + (pTable + "_" + pColumn + "_" + change.Split(' ')[0]).Replace("\"", string.Empty) + "\"";
                yield return pDrop ? "DROP TRIGGER IF EXISTS " + name : "CREATE TRIGGER IF NOT EXISTS " + name + " AFTER " + change + " ON " + pTable +
                    " WHEN NEW." + pColumn + " GLOB '[0-9][0-9][0-9][0-9]-*' AND NEW." + pColumn + " <> " + form +
                    " BEGIN UPDATE " + pTable + " SET " + pColumn + " = " + form + " WHERE rowid = NEW.rowid; END";
            }
        }

        /// <summary>
        /// CREATE SEQUENCE s [AS type] [START WITH n] [INCREMENT BY m] becomes a row of __Sequences,
        /// which NEXT VALUE FOR reads.
        /// </summary>
        private static List<string> Sequence(List<Token> pTokens)
        {
            List<Token> words = pTokens.Where(t => t.Kind != Kind.Space).ToList();
            string name = words[0].Value.Trim('"');
            // Start defaults to 1 here, and AS type, MINVALUE, MAXVALUE and CYCLE are read past
            // without effect. SQL Server starts an ascending sequence at its type's minimum value
            // by default and enforces its bounds.
            long start = 1;
            long increment = 1;
            for (int k = 1; k + 1 < words.Count; k++)
            {
                if (words[k].Is("START") && words[k + 1].Is("WITH")) start = Signed(words, k + 2);
                if (words[k].Is("INCREMENT") && words[k + 1].Is("BY")) increment = Signed(words, k + 2);
            }
            return new List<string>
            {
                "CREATE TABLE IF NOT EXISTS __Sequences (Name TEXT PRIMARY KEY COLLATE NOCASE, Value INTEGER, Increment INTEGER)",
                "INSERT INTO __Sequences (Name, Value, Increment) VALUES ('" + name.Replace("'", "''") + "', " + (start - increment).ToString(CultureInfo.InvariantCulture) + ", " + increment.ToString(CultureInfo.InvariantCulture) + ")"
            };
        }

        private static long Signed(List<Token> pWords, int k)
        {
            return pWords[k].Value == "-" ? -long.Parse(pWords[k + 1].Value, CultureInfo.InvariantCulture) : long.Parse(pWords[k].Value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Token rewrites

        private static readonly HashSet<string> mHints = new HashSet<string>
        {
            "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "PAGLOCK", "TABLOCK", "TABLOCKX",
            "XLOCK", "NOWAIT", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD", "INDEX", "FORCESEEK", "NOEXPAND"
        };

        private static readonly HashSet<string> mDateParts = new HashSet<string> { "DATEADD", "DATEDIFF", "DATEPART", "DATENAME" };

        private static readonly HashSet<string> mStringFunctions = new HashSet<string>
        {
            "SUBSTR", "LTRIM", "RTRIM", "TRIM", "REPLACE", "UPPER", "LOWER", "SQLLEFT", "SQLRIGHT", "NEWID"
        };

        /// <summary>
        /// The rewrites that need no statement around them.
        /// </summary>
        private static List<Token> Rewrite(List<Token> pTokens)
        {
            List<Token> tokens = new List<Token>();
            for (int i = 0; i < pTokens.Count; i++)
            {
                Token token = pTokens[i];
                int next = NextWord(pTokens, i + 1);
                bool call = next < pTokens.Count && pTokens[next].Value == "(";
                if (token.Kind == Kind.Word)
                {
                    string word = token.Upper;
                    if (word == "WITH" && call && IsHint(pTokens, next))
                    {
                        i = Close(pTokens, next);
                        continue;
                    }
                    if (word == "OPTION" && call)
                    {
                        i = Close(pTokens, next);
                        continue;
                    }
                    // COLLATE and its collation name are dropped, so a comparison uses the
                    // column's own collation, which is NOCASE for text columns made here. SQL
                    // Server compares with the named collation, so for example a case-sensitive
                    // collation tells 'a' from 'A'.
                    if (word == "COLLATE")
                    {
                        i = NextWord(pTokens, i + 1);
                        continue;
                    }
                    if ((word == "DBO" || word == "\"DBO\"") && next < pTokens.Count && pTokens[next].Value == ".")
                    {
                        i = next;
                        continue;
                    }
                    int qualified = next + 1 < pTokens.Count && pTokens[next].Value == "." ? NextWord(pTokens, next + 1) : -1;
                    if (qualified >= 0 && qualified < pTokens.Count && pTokens[qualified].Is("DBO"))
                    {
                        i = qualified - 1;
                        continue;
                    }
                    if (next + 1 < pTokens.Count && pTokens[next].Value == "." && pTokens[next + 1].Value == "." )
                    {
                        i = next + 1;
                        continue;
                    }
                    // SQL Server's ISNULL gives the type of its first argument, so a longer
                    // replacement is cut to that length. SQLite's IFNULL returns the replacement
                    // whole.
                    if (word == "ISNULL" && call) { tokens.Add(T(Kind.Word, "IFNULL")); continue; }
                    if (word == "SUBSTRING" && call) { tokens.Add(T(Kind.Word, "SUBSTR")); continue; }
                    if ((word == "LEFT" || word == "RIGHT") && call) { tokens.Add(T(Kind.Word, "SQL" + word)); continue; }
                    if ((word == "SCOPE_IDENTITY" || word == "@@IDENTITY") )
                    {
                        // last_insert_rowid() gives the last rowid inserted on the connection, and
                        // 0 when nothing has been inserted yet. SCOPE_IDENTITY() in SQL Server
                        // gives the identity made in the current scope, and NULL when there is
                        // none.
                        tokens.Add(T(Kind.Word, "last_insert_rowid()"));
                        if (call) i = Close(pTokens, next);
                        continue;
                    }
                    // changes() counts only the rows changed by the last INSERT, UPDATE or DELETE.
                    // SQL Server's @@ROWCOUNT also counts the rows that a SELECT returned.
                    if (word == "@@ROWCOUNT") { tokens.Add(T(Kind.Word, "changes()")); continue; }
                    if (word == "@@SERVERNAME") { tokens.Add(T(Kind.Word, "SERVERNAME()")); continue; }
                    if (word == "SYS" && next + 1 < pTokens.Count && pTokens[next].Value == "." && pTokens[NextWord(pTokens, next + 1)].Is("VIEWS"))
                    {
                        tokens.Add(T(Kind.Word, "(SELECT name FROM sqlite_master WHERE type = 'view')"));
                        i = NextWord(pTokens, next + 1);
                        continue;
                    }
                    if (word == "INFORMATION_SCHEMA" && next + 1 < pTokens.Count && pTokens[next].Value == ".")
                    {
                        int view = NextWord(pTokens, next + 1);
                        if (pTokens[view].Is("TABLES"))
                        {
                            tokens.Add(T(Kind.Word, "(SELECT name COLLATE NOCASE AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table')"));
                            i = view;
                            continue;
                        }
                        if (pTokens[view].Is("COLUMNS"))
                        {
                            tokens.Add(T(Kind.Word, "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.type AS DATA_TYPE, COLLENGTH(p.type) AS CHARACTER_MAXIMUM_LENGTH, p.cid + 1 AS ORDINAL_POSITION FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table')"));
                            i = view;
                            continue;
                        }
                    }
                    if (mDateParts.Contains(word) && call)
                    {
                        int part = NextWord(pTokens, next + 1);
                        tokens.Add(token);
                        tokens.Add(T(Kind.Symbol, "("));
                        tokens.Add(T(Kind.Text, "'" + pTokens[part].Value + "'"));
                        i = part;
                        continue;
                    }
                    if (word == "CONVERT" && call)
                    {
                        int comma = FindTopSymbol(pTokens, next + 1, ",");
                        tokens.Add(token);
                        tokens.Add(T(Kind.Symbol, "("));
                        tokens.Add(T(Kind.Text, "'" + Join(pTokens.GetRange(next + 1, comma - next - 1)) + "'"));
                        i = comma - 1;
                        continue;
                    }
                    if (word == "CAST" && call)
                    {
                        int close = Close(pTokens, next);
                        int asWord = FindTopWord(pTokens, next + 1, close, "AS");
                        string type = Join(pTokens.GetRange(asWord + 1, close - asWord - 1)).ToLowerInvariant();
                        List<Token> inner = Rewrite(pTokens.GetRange(next + 1, asWord - next - 1));
                        Top(inner);
                        if (type.StartsWith("date") || type.StartsWith("smalldatetime") || type.StartsWith("time"))
                        {
                            tokens.Add(T(Kind.Word, "CONVERT('" + type + "', " + Join(inner) + ")"));
                        }
                        else
                        {
                            // decimal, numeric and money casts become REAL, with no rounding to
                            // the declared scale. SQL Server's CAST(1.005 AS decimal(5,2)) gives
                            // 1.01. A char type becomes TEXT with no length, so CAST('abcdef' AS
                            // varchar(3)) keeps all six characters where SQL Server gives 'abc'. A
                            // bit cast becomes INTEGER, so 5 stays 5 where SQL Server gives 1.
                            string target = type.Contains("char") ? "TEXT" : type.StartsWith("int") || type.StartsWith("bigint") || type.StartsWith("smallint") || type.StartsWith("tinyint") || type.StartsWith("bit") ? "INTEGER" : type.StartsWith("uniqueidentifier") ? "TEXT" : "REAL";
                            tokens.Add(T(Kind.Word, "CAST(" + Join(inner) + " AS " + target + ")"));
                        }
                        i = close;
                        continue;
                    }
                    if (word == "NEXT" && next < pTokens.Count && pTokens[next].Is("VALUE"))
                    {
                        int forWord = NextWord(pTokens, next + 1);
                        int sequence = NextWord(pTokens, forWord + 1);
                        if (pTokens[sequence].Is("dbo")) sequence = NextWord(pTokens, NextWord(pTokens, sequence + 1) + 1);
                        tokens.Add(T(Kind.Word, "NEXTVAL('" + pTokens[sequence].Value.Trim('"') + "')"));
                        i = sequence;
                        continue;
                    }
                    if ((word == "OBJECT_ID" || word == "COL_LENGTH") && call)
                    {
                        int close = Close(pTokens, next);
                        List<Token> args = pTokens.GetRange(next + 1, close - next - 1).Where(t => t.Kind == Kind.Text).ToList();
                        string table = args.Count > 0 ? args[0].Value.Trim('\'') : string.Empty;
                        table = table.Substring(table.LastIndexOf('.') + 1).Trim('[', ']');
                        if (word == "OBJECT_ID")
                        {
                            // This gives 1 when a table, view or other schema object has the name,
                            // and NULL when none does. SQL Server's OBJECT_ID returns the object's
                            // id number and honours its second, object-type argument, which this
                            // stub ignores.
                            tokens.Add(T(Kind.Word, "(SELECT 1 FROM (SELECT name FROM sqlite_master UNION ALL SELECT name FROM sqlite_temp_master) WHERE name = '" + table + "' COLLATE NOCASE)"));
                        }
                        else
                        {
                            string column = args.Count > 1 ? args[1].Value.Trim('\'') : string.Empty;
                            // This gives 1 when the column exists, and NULL when it does not. SQL
                            // Server's COL_LENGTH returns the column's length in bytes, and -1 for
                            // max types.
                            tokens.Add(T(Kind.Word, "(SELECT 1 FROM pragma_table_info('" + table + "') WHERE name = '" + column + "' COLLATE NOCASE)"));
                        }
                        i = close;
                        continue;
                    }
                }
                if (token.Value == "(" && IsHint(pTokens, i) && tokens.Count > 0 && PreviousIsName(tokens))
                {
                    i = Close(pTokens, i);
                    continue;
                }
                tokens.Add(token);
            }
            ForXmlPath(tokens);
            DateArithmetic(tokens);
            Concatenation(tokens);
            return tokens;
        }

        private static bool PreviousIsName(List<Token> pTokens)
        {
            int previous = PreviousWord(pTokens, pTokens.Count - 1);
            return previous >= 0 && pTokens[previous].Kind == Kind.Word && !mStarts.Contains(pTokens[previous].Upper) && !pTokens[previous].Is("IN") && !pTokens[previous].Is("EXISTS");
        }

        private static bool IsHint(List<Token> pTokens, int pOpen)
        {
            int word = NextWord(pTokens, pOpen + 1);
            return word < pTokens.Count && pTokens[word].Kind == Kind.Word && mHints.Contains(pTokens[word].Upper);
        }

        private static int FindTopSymbol(List<Token> pTokens, int pFrom, string pSymbol)
        {
            int depth = 0;
            for (int j = pFrom; j < pTokens.Count; j++)
            {
                if (pTokens[j].Value == "(") depth++;
                else if (pTokens[j].Value == ")") depth--;
                else if (depth == 0 && pTokens[j].Value == pSymbol) return j;
            }
            throw new NotSupportedException("CONVERT without a value");
        }

        private static int FindTopWord(List<Token> pTokens, int pFrom, int pTo, string pWord)
        {
            int depth = 0;
            for (int j = pFrom; j < pTo; j++)
            {
                if (pTokens[j].Value == "(") depth++;
                else if (pTokens[j].Value == ")") depth--;
                else if (depth == 0 && pTokens[j].Is(pWord)) return j;
            }
            throw new NotSupportedException("CAST without AS");
        }

        /// <summary>
        /// (SELECT e [AS [text()]] FROM .. FOR XML PATH('')), which joins the rows' e, becomes
        /// (SELECT group_concat(__x, '') FROM (SELECT e AS __x FROM ..)).
        /// </summary>
        private static void ForXmlPath(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (!pTokens[i].Is("FOR")) continue;
                int xml = NextWord(pTokens, i + 1);
                if (xml >= pTokens.Count || !pTokens[xml].Is("XML")) continue;
                int path = NextWord(pTokens, xml + 1);
                int open = NextWord(pTokens, path + 1);
                if (!pTokens[path].Is("PATH") || open >= pTokens.Count || pTokens[open].Value != "(") throw new NotSupportedException("FOR XML other than PATH('')");
                int close = Close(pTokens, open);
                int start = Open(pTokens, FindEnclosingClose(pTokens, i));
                int select = NextWord(pTokens, start + 1);
                if (!pTokens[select].Is("SELECT")) throw new NotSupportedException("FOR XML outside a subquery");
                int from = -1;
                int depth = 0;
                for (int j = select + 1; j < i; j++)
                {
                    if (pTokens[j].Value == "(") depth++;
                    else if (pTokens[j].Value == ")") depth--;
                    else if (depth == 0 && pTokens[j].Is("FROM")) { from = j; break; }
                }
                List<Token> items = pTokens.GetRange(select + 1, (from >= 0 ? from : i) - select - 1);
                int alias = -1;
                for (int k = FindTop(items, 0, "AS"); k >= 0; k = FindTop(items, k + 1, "AS")) alias = k;
                if (alias >= 0) items = items.Take(alias).ToList();
                // group_concat joins the values as they are. FOR XML PATH('') in SQL Server
                // escapes XML special characters, so a value with & comes back as &amp; unless the
                // query adds TYPE and .value().
                List<Token> replacement = new List<Token> { T(Kind.Word, "SELECT group_concat(__x, '') FROM "), T(Kind.Symbol, "("), T(Kind.Word, "SELECT"), T(Kind.Space, " ") };
                replacement.AddRange(items);
                replacement.Add(T(Kind.Word, " AS __x "));
                if (from >= 0) replacement.AddRange(pTokens.GetRange(from, i - from));
                replacement.Add(T(Kind.Symbol, ")"));
                pTokens.RemoveRange(select, close - select + 1);
                pTokens.InsertRange(select, replacement);
                i = select;
            }
        }

        private static int FindEnclosingClose(List<Token> pTokens, int pFrom)
        {
            int depth = 0;
            for (int j = pFrom; j < pTokens.Count; j++)
            {
                if (pTokens[j].Value == "(") depth++;
                else if (pTokens[j].Value == ")" && depth-- == 0) return j;
            }
            throw new NotSupportedException("FOR XML outside a subquery");
        }

        /// <summary>
        /// A date column or variable plus or minus a number of days (DateValue + 1), as SQL Server
        /// adds to a datetime, becomes DATEADD.
        /// </summary>
        private static void DateArithmetic(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                Token token = pTokens[i];
                // Whether an operand is a date is judged only by "Date" in its name. SQL Server
                // decides by the value's type, so a datetime column with another name still gets
                // the days added. An integer column named, say, DateCount is turned into a DATEADD
                // here, whereas SQL Server would add to its number.
                if (token.Kind != Kind.Word || token.Value.IndexOf("Date", StringComparison.OrdinalIgnoreCase) < 0) continue;
                int sign = NextWord(pTokens, i + 1);
                if (sign >= pTokens.Count || (pTokens[sign].Value != "+" && pTokens[sign].Value != "-") || (i + 1 < pTokens.Count && pTokens[i + 1].Value == ".")) continue;
                int number = NextWord(pTokens, sign + 1);
                if (number >= pTokens.Count || pTokens[number].Kind != Kind.Number) continue;
                int after = NextWord(pTokens, number + 1);
                if (after < pTokens.Count && (pTokens[after].Value == "*" || pTokens[after].Value == "/")) continue;
                int start = i;
                while (start >= 2 && pTokens[start - 1].Value == "." && pTokens[start - 2].Kind == Kind.Word) start -= 2;
                string operand = string.Concat(pTokens.GetRange(start, i - start + 1).Select(t => t.Value));
                string days = (pTokens[sign].Value == "-" ? "-" : string.Empty) + pTokens[number].Value;
                pTokens.RemoveRange(start, number - start + 1);
                pTokens.Insert(start, T(Kind.Word, "DATEADD('dd', " + days + ", " + operand + ")"));
                i = start;
            }
        }

        /// <summary>
        /// A '+' chain that holds a string literal or a string function joins strings: ||.
        /// </summary>
        private static void Concatenation(List<Token> pTokens)
        {
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = 0; i < pTokens.Count; i++)
                {
                    if (pTokens[i].Kind != Kind.Symbol || pTokens[i].Value != "+") continue;
                    int left = PreviousWord(pTokens, i - 1);
                    int right = NextWord(pTokens, i + 1);
                    if (left < 0 || right >= pTokens.Count) continue;
                    if (IsStringOperand(pTokens, left, false) || IsStringOperand(pTokens, right, true) || NeighbourJoins(pTokens, left, false) || NeighbourJoins(pTokens, right, true))
                    {
                        pTokens[i] = T(Kind.Symbol, "||");
                        changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Whether the operand that ends (or starts) at pIndex is a string.
        /// </summary>
        private static bool IsStringOperand(List<Token> pTokens, int pIndex, bool pForward)
        {
            Token token = pTokens[pIndex];
            if (token.Kind == Kind.Text) return true;
            if (pForward)
            {
                if (token.Value == "(" && NextWord(pTokens, pIndex + 1) < pTokens.Count && pTokens[NextWord(pTokens, pIndex + 1)].Is("CASE"))
                {
                    // (CASE WHEN .. THEN 'text' ..): a CASE whose first result is a string.
                    int then = pTokens.FindIndex(pIndex, t => t.Is("THEN"));
                    return then >= 0 && NextWord(pTokens, then + 1) < pTokens.Count && pTokens[NextWord(pTokens, then + 1)].Kind == Kind.Text;
                }
                return token.Kind == Kind.Word && mStringFunctions.Contains(token.Upper) || token.Kind == Kind.Word && token.Value.EndsWith(" AS TEXT)") || token.Is("CONVERT") && NextText(pTokens, pIndex);
            }
            if (token.Value == ")")
            {
                int open = Open(pTokens, pIndex);
                int name = PreviousWord(pTokens, open - 1);
                return name >= 0 && (pTokens[name].Kind == Kind.Word && mStringFunctions.Contains(pTokens[name].Upper) || pTokens[name].Is("CONVERT") && NextText(pTokens, name));
            }
            return token.Kind == Kind.Word && token.Value.EndsWith(" AS TEXT)");
        }

        private static bool NextText(List<Token> pTokens, int pName)
        {
            int open = NextWord(pTokens, pName + 1);
            int type = NextWord(pTokens, open + 1);
            return type < pTokens.Count && pTokens[type].Kind == Kind.Text && pTokens[type].Value.Contains("char", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the operator beyond the operand at pIndex is a string join already.
        /// </summary>
        private static bool NeighbourJoins(List<Token> pTokens, int pIndex, bool pForward)
        {
            int beyond;
            if (pForward)
            {
                int end = pIndex;
                if (pTokens[end].Kind == Kind.Word)
                {
                    int after = NextWord(pTokens, end + 1);
                    while (after + 1 < pTokens.Count && pTokens[after].Value == ".") { end = after + 1; after = NextWord(pTokens, end + 1); }
                    if (after < pTokens.Count && pTokens[after].Value == "(") end = Close(pTokens, after);
                }
                else if (pTokens[end].Value == "(") end = Close(pTokens, end);
                beyond = NextWord(pTokens, end + 1);
            }
            else
            {
                int start = pIndex;
                if (pTokens[start].Value == ")")
                {
                    start = Open(pTokens, start);
                    int name = PreviousWord(pTokens, start - 1);
                    if (name >= 0 && pTokens[name].Kind == Kind.Word) start = name;
                }
                while (start >= 2 && pTokens[start - 1].Value == ".") start -= 2;
                beyond = PreviousWord(pTokens, start - 1);
            }
            return beyond >= 0 && beyond < pTokens.Count && pTokens[beyond].Value == "||";
        }

        private static int Open(List<Token> pTokens, int pClose)
        {
            int depth = 0;
            for (int j = pClose; j >= 0; j--)
            {
                if (pTokens[j].Value == ")") depth++;
                else if (pTokens[j].Value == "(" && --depth == 0) return j;
            }
            return 0;
        }

        #endregion
    }
}
