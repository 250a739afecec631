// Stand-in for SQL Server: synonyms. CREATE SYNONYM keeps the name and its target in the table
// __Synonyms of the database file; a statement that names a synonym as a table, or in OBJECT_ID,
// runs on its target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static partial class TSql
    {
        /// <summary>
        /// CREATE SYNONYM s FOR t becomes a row of __Synonyms.
        /// </summary>
        private static List<string> Synonym(List<Token> pTokens)
        {
            List<Token> words = pTokens.Where(t => t.Kind != Kind.Space && t.Value != ".").ToList();
            if (words.Count < 3 || !words[1].Is("FOR"))
            {
                throw new NotSupportedException("CREATE SYNONYM without FOR");
            }
            return new List<string>
            {
                "CREATE TABLE IF NOT EXISTS " + StandInCommand.SynonymTable + " (Name TEXT PRIMARY KEY COLLATE NOCASE, Target TEXT)",
                "INSERT OR REPLACE INTO " + StandInCommand.SynonymTable + " (Name, Target) VALUES ('" + words[0].Value.Trim('"').Replace("'", "''") + "', '" + words[words.Count - 1].Value.Trim('"').Replace("'", "''") + "')"
            };
        }
    }

    public sealed partial class StandInCommand
    {
        internal const string SynonymTable = "__Synonyms";

        // A string, a comment, or a name (bracketed, quoted or plain) of a T-SQL batch.
        private static readonly Regex Part = new Regex(@"'(?:[^']|'')*'|--[^\n]*|/\*.*?\*/|\[[^\]]*\]|""[^""]*""|[\w@#$]+", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex ObjectId = new Regex(@"OBJECT_ID\s*\(\s*N?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Reads the batch pSql with each synonym that it names as a table or in OBJECT_ID turned
        /// into its target.
        /// </summary>
        private List<TSql.Node> Parse(string pSql)
        {
            Dictionary<string, string> synonyms = Synonyms();
            if (synonyms.Count > 0)
            {
                string before = null;
                pSql = Part.Replace(pSql, m =>
                {
                    string text = m.Value;
                    string previous = before;
                    if (text[0] != '\'' && text[0] != '-' && text[0] != '/')
                    {
                        string name = text.Trim('[', ']', '"');
                        before = string.Equals(name, "dbo", StringComparison.OrdinalIgnoreCase) ? previous : text;
                        return !string.Equals(previous, "SYNONYM", StringComparison.OrdinalIgnoreCase) && synonyms.TryGetValue(name, out string target) ? text.Replace(name, target) : text;
                    }
                    string named = text[0] == '\'' ? text.Trim('\'') : string.Empty;
                    named = named.Substring(named.LastIndexOf('.') + 1).Trim('[', ']');
                    return synonyms.TryGetValue(named, out string table) && ObjectId.IsMatch(pSql.Substring(Math.Max(0, m.Index - 40), Math.Min(40, m.Index))) ? text.Replace(named, table) : text;
                });
            }
            return TSql.Parse(pSql);
        }

        /// <summary>
        /// The synonyms of the database file, by name.
        /// </summary>
        private Dictionary<string, string> Synonyms()
        {
            Dictionary<string, string> synonyms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand command = ((StandInConnection)Connection).Inner.CreateCommand())
            {
                command.Transaction = (Transaction as StandInTransaction)?.Inner;
                command.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = '" + SynonymTable + "'";
                if (command.ExecuteScalar() == null)
                {
                    return synonyms;
                }
                command.CommandText = "SELECT Name, Target FROM " + SynonymTable;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        synonyms[reader.GetString(0)] = reader.GetString(1);
                    }
                }
            }
            return synonyms;
        }
    }
}
