// Stand-in for SQL Server: BACKUP DATABASE and RESTORE DATABASE, and SERVERPROPERTY, on the
// stand-in's own SQLite file.
using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// BACKUP DATABASE [name] TO DISK = 'file' | @param copies the database into the file;
    /// RESTORE DATABASE [name] FROM DISK = ... puts the file's copy back over the database. The
    /// name must be the database of the connection; the WITH options are taken as given.
    /// </summary>
    internal static class BackupRestore
    {
        private static readonly Regex mStatement = new Regex(@"^\s*(BACKUP|RESTORE)\s+DATABASE\s+\[?([^\]\s]+)\]?\s+(TO|FROM)\s+DISK\s*=\s*(N?'((?:[^']|'')*)'|@\w+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs pCommand when it is a backup or a restore; false (nothing done) for any other statement.
        /// </summary>
        internal static bool TryRun(StandInCommand pCommand, StandInConnection pConnection)
        {
            Match match = mStatement.Match(pCommand.CommandText ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }
            if (!string.Equals(match.Groups[2].Value, pConnection.Database, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("SQL Server stand-in: " + match.Groups[1].Value + " of the database " + match.Groups[2].Value + " on a connection to " + pConnection.Database + ": " + pCommand.CommandText);
            }
            string file = match.Groups[5].Success ? match.Groups[5].Value.Replace("''", "'") : Convert.ToString(pCommand.Parameters[match.Groups[4].Value].Value);
            if (match.Groups[1].Value.Equals("BACKUP", StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.Delete(file);
                using (SqliteConnection target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
                {
                    target.Open();
                    pConnection.Inner.BackupDatabase(target);
                    using (SqliteCommand journal = target.CreateCommand())
                    {
                        // The backup is then one file, whole without a write-ahead log beside it.
                        journal.CommandText = "PRAGMA journal_mode=DELETE";
                        journal.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException("SQL Server stand-in: RESTORE DATABASE: no backup file " + file, file);
                }
                using (SqliteConnection source = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, Mode = SqliteOpenMode.ReadOnly }.ToString()))
                {
                    source.Open();
                    source.BackupDatabase(pConnection.Inner);
                }
            }
            return true;
        }

        /// <summary>
        /// SERVERPROPERTY('ProductMajorVersion') and SERVERPROPERTY('ProductVersion'): those of the
        /// SQLite engine underneath; other properties are NULL, as SQL Server answers an unknown one.
        /// </summary>
        internal static void Register(SqliteConnection pConnection)
        {
            pConnection.CreateFunction("SERVERPROPERTY", (object[] a) =>
            {
                string property = Convert.ToString(a[0]);
                Version version = new Version(pConnection.ServerVersion);
                if (property.Equals("ProductMajorVersion", StringComparison.OrdinalIgnoreCase)) return (object)(long)version.Major;
                if (property.Equals("ProductVersion", StringComparison.OrdinalIgnoreCase)) return version.ToString();
                return null;
            }, false);
        }
    }
}
