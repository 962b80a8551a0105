// Stand-in for SQL Server Compact's SqlCeTransaction and CommitMode (Windows-only, served by no
// registry here). It commits SQLite's transaction, which is on disk when Commit returns.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum CommitMode
    {
        Deferred,
        Immediate
    }

    public class SqlCeTransaction
    {
        private readonly SqliteTransaction transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit(CommitMode mode)
        {
            SqlCeException.Run(() => { transaction.Commit(); });
        }

        public void Dispose()
        {
            transaction.Dispose();
        }
    }
}
