// Stand-in for SQL Server Compact's SqlCeConnection (Windows-only, served by no registry here).
// It opens the same file through SQLite, by way of Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal readonly SqliteConnection Inner;
        internal readonly string FilePath;

        /// <summary>
        /// Only "Data Source" is read. A backslash in the path is a separator, as on Windows,
        /// since SQLite opens the path itself, outside Mono's path mapping. The file is kept in
        /// write-ahead log mode, so readers and one writer work at once, as SQL Server Compact
        /// allows.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            FilePath = builder["Data Source"].ToString().Replace('\\', Path.DirectorySeparatorChar);
            DbConnectionStringBuilder sqlite = new DbConnectionStringBuilder();
            sqlite.Add("Data Source", FilePath);
            sqlite.Add("FailIfMissing", "True");
            sqlite.Add("Journal Mode", "WAL");
            Inner = new SqliteConnection(sqlite.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        /// <summary>
        /// Like SQL Server Compact, refuses a file whose ReadOnly attribute is set.
        /// </summary>
        public void Open()
        {
            if (File.Exists(FilePath) && (File.GetAttributes(FilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                throw new SqlCeException(String.Format("The database file \"{0}\" is read-only.", FilePath), null);
            }
            SqlCeException.Run(() => { Inner.Open(); });
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }

        /// <summary>
        /// ReadCommitted gives a transaction that takes its locks at the first statement, so other
        /// connections can still work on the file until then.
        /// </summary>
        public SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            SqliteTransaction transaction = null;
            SqlCeException.Run(() => { transaction = Inner.BeginTransaction(isolationLevel); });
            return new SqlCeTransaction(transaction);
        }

        public void Close()
        {
            Inner.Close();
        }
    }
}
