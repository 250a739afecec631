// Stand-in for SQL Server: the connection, a SQLite database file (README).
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// A connection to a SQLite file: "Data Source" names the file; an "Initial Catalog" names
    /// another database of the same server, the file of that name beside it.
    /// </summary>
    public sealed class StandInConnection : DbConnection
    {
        private string mConnectionString = string.Empty;
        private SqliteConnection mInner;

        internal SqliteConnection Inner
        {
            get { return mInner; }
        }

        public override string ConnectionString
        {
            get { return mConnectionString; }
            set { mConnectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            get { return Path.GetFileNameWithoutExtension(FilePath()); }
        }

        public override string DataSource
        {
            get { return FilePath(); }
        }

        public override string ServerVersion
        {
            get { return "SQLite " + (mInner?.ServerVersion ?? string.Empty); }
        }

        public override ConnectionState State
        {
            get { return mInner?.State ?? ConnectionState.Closed; }
        }

        /// <summary>
        /// This stub throws on every call; SqlConnection instead switches the open connection to
        /// the named database.
        /// </summary>
        public override void ChangeDatabase(string pDatabaseName)
        {
            throw new NotSupportedException("SQL Server stand-in: ChangeDatabase; name the database in GetDatabaseHandler.");
        }

        public override void Open()
        {
            // Opening an already open connection returns quietly here, whereas SqlConnection.Open
            // throws InvalidOperationException.
            if (State == ConnectionState.Open)
            {
                return;
            }
            string file = FilePath();
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            mInner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            mInner.Open();
            // A statement that another connection's write holds up waits for it, as on the server
            // (the sequences' own updates included).
            SQLitePCL.raw.sqlite3_busy_timeout(mInner.Handle, 30000);
            using (SqliteCommand journal = mInner.CreateCommand())
            {
                // Readers and a writer then do not wait for each other.
                journal.CommandText = "PRAGMA journal_mode=WAL";
                journal.ExecuteNonQuery();
            }
            TSqlFunctions.Register(mInner);
            StandInProcedures.RegisterFunctions(this);
        }

        public override void Close()
        {
            mInner?.Close();
            mInner?.Dispose();
            mInner = null;
        }

        /// <summary>
        /// This stub ignores the isolation level and opens a closed connection itself;
        /// SqlConnection applies the level and throws when the connection is not open.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel pIsolationLevel)
        {
            Open();
            Current = new StandInTransaction(this, mInner.BeginTransaction());
            return Current;
        }

        /// <summary>
        /// The transaction that is open on the connection, in which a function's SQL runs.
        /// </summary>
        internal StandInTransaction Current { get; set; }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                Close();
            }
            base.Dispose(pDisposing);
        }

        private string FilePath()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = mConnectionString };
            string file = builder.TryGetValue("Data Source", out object source) ? Convert.ToString(source) : string.Empty;
            if (string.IsNullOrEmpty(file))
            {
                throw new InvalidOperationException("SQL Server stand-in: the connection string names no Data Source file: " + mConnectionString);
            }
            if (builder.TryGetValue("Initial Catalog", out object catalog) && !string.IsNullOrEmpty(Convert.ToString(catalog)))
            {
                file = Path.Combine(Path.GetDirectoryName(file) ?? string.Empty, Convert.ToString(catalog) + ".db");
            }
            return file;
        }
    }

    /// <summary>
    /// A transaction on the stand-in's connection.
    /// </summary>
    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection mConnection;

        internal StandInTransaction(StandInConnection pConnection, SqliteTransaction pInner)
        {
            mConnection = pConnection;
            Inner = pInner;
        }

        internal SqliteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel
        {
            get { return Inner.IsolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return mConnection; }
        }

        public override void Commit()
        {
            Inner.Commit();
            End();
        }

        public override void Rollback()
        {
            Inner.Rollback();
            End();
        }

        private void End()
        {
            if (mConnection.Current == this)
            {
                mConnection.Current = null;
            }
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                End();
                Inner.Dispose();
            }
            base.Dispose(pDisposing);
        }
    }
}
